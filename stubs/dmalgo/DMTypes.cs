// Stand-ins for the server's plain data types: a GUID, a prediction, a table result's column
// info, one cluster membership, and the progress notification kinds.
using System;
using Microsoft.SqlServer.DataMining.PluginAlgorithms;

public unsafe struct _GUID
{
    internal uint Data1;
    internal ushort Data2;
    internal ushort Data3;
    internal fixed byte Data4[8];
}

/// <summary>One predicted attribute: its statistics (states allocated by the callee) and node id.</summary>
public struct DMPrediction
{
    internal __MIDL___MIDL_itf_dmalgo_0000_0005 AttStat;
    // string handle of the node id, 0 when none
    internal int NodeId;
}

/// <summary>A column of a table result: its name (string handle) and its VARTYPE.</summary>
public struct _DM_COLUMN_INFO
{
    internal int Name;
    internal ushort DataType;
}

/// <summary>One cluster membership of a case; caption and node name are string handles.</summary>
public struct __MIDL___MIDL_itf_dmalgo_0218_0001
{
    internal ulong ClusterId;
    internal int Caption;
    internal int NodeUniqueName;
    internal double Distance;
    internal double Membership;
}

public enum DM_PROGRESS_NOTIFICATION_ENUM
{
    DM_PROGRESS_START = 0,
    DM_PROGRESS_PROGRESS = 1,
    DM_PROGRESS_END = 2,
}

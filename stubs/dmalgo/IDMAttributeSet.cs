// Stand-in for the server's IDMAttributeSet: the attributes of a mining model, their flags,
// modeling flags and state counts. Discrete state 0 is the missing state.
using System;
using System.Runtime.InteropServices;

public sealed class DMAttribute
{
    public string Name;
    public uint Flags;
    public int[] ModelingFlags = new int[0];
    // discrete states; index 0 is the missing state, so a discrete attribute has States.Count >= 1
    public System.Collections.Generic.List<string> States = new System.Collections.Generic.List<string> { "Missing" };
}

public unsafe struct IDMAttributeSet
{
    internal IntPtr m_hObject;

    public IDMAttributeSet(DMAttribute[] attributes)
    {
        m_hObject = DMHandle.Alloc(attributes);
    }

    internal static DMAttribute[] Of(IDMAttributeSet* p)
    {
        return DMHandle.Target<DMAttribute[]>(p->m_hObject);
    }

    private static DMAttribute At(IDMAttributeSet* p, uint in_iAtt)
    {
        DMAttribute[] atts = Of(p);
        return in_iAtt < atts.Length ? atts[in_iAtt] : null;
    }

    public static int GetAttributeCount(IDMAttributeSet* p, uint* out_pcAtts)
    {
        *out_pcAtts = (uint)Of(p).Length;
        return DMHandle.S_OK;
    }

    public static int GetAttributeFlags(IDMAttributeSet* p, uint in_iAtt, uint* out_pFlags)
    {
        DMAttribute att = At(p, in_iAtt);
        if (att == null) return DMHandle.E_INVALIDARG;
        *out_pFlags = att.Flags;
        return DMHandle.S_OK;
    }

    public static int GetModelingFlags(IDMAttributeSet* p, uint in_iAtt, int** out_prgFlags, uint* out_pcFlags)
    {
        DMAttribute att = At(p, in_iAtt);
        if (att == null) return DMHandle.E_INVALIDARG;
        int* rg = (int*)Marshal.AllocCoTaskMem(Math.Max(1, att.ModelingFlags.Length) * sizeof(int));
        for (int i = 0; i < att.ModelingFlags.Length; i++) rg[i] = att.ModelingFlags[i];
        *out_prgFlags = rg;
        *out_pcFlags = (uint)att.ModelingFlags.Length;
        return DMHandle.S_OK;
    }

    public static int GetAttributeStateCount(IDMAttributeSet* p, uint in_iAtt, uint* out_pcStates)
    {
        DMAttribute att = At(p, in_iAtt);
        if (att == null) return DMHandle.E_INVALIDARG;
        // continuous attributes (flag 1) have no states
        *out_pcStates = (att.Flags & 1) != 0 ? 0u : (uint)att.States.Count;
        return DMHandle.S_OK;
    }
}

/// <summary>Stand-in for the server's IDMAttributeGroup: the attributes asked for in a prediction.</summary>
public unsafe struct IDMAttributeGroup
{
    internal IntPtr m_hObject;

    public IDMAttributeGroup(uint[] attributes)
    {
        m_hObject = DMHandle.Alloc(attributes);
    }
}

/*
 * Declares a COM interface for stepping through a node graph by changing a current node held on
 * the native side. Its thirteen members, in order, match the leading slots of
 * ICLR_DMAlgorithmNavigation. Unlike that interface, none of them takes a context pointer, and it
 * has no property or name queries.
 */
using System.Runtime.InteropServices;

/// <summary>
/// This Guid identifies the interface on its own, so code must query for it separately from
/// ICLR_DMAlgorithmNavigation.
/// </summary>
[System.Runtime.InteropServices.ComImport, System.Security.SuppressUnmanagedCodeSecurity, Guid("97861AA0-2E48-11d3-8C76-00600832DCED"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
internal interface ICLR_DMDAGNavigation
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    int ExportedMoveToNextTree();
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetNodeID([Out] int* out_pNodeID);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    int ExportedLocateNode([In] int in_NodeID);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    int ExportedValidateNodeID([In] int in_NodeID);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetParentCount([Out] uint* out_pulParents);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    int ExportedMoveToParent([In] uint in_ParentIndex);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetParentNodeID([In] uint in_ParentIndex, [Out] int* out_pNodeID);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetChildCount([Out] uint* out_pulChilds);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    int ExportedMoveToChild([In] uint in_ChildIndex);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetChildNodeID([In] uint in_ChildIndex, [Out] int* out_pNodeID);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    int ExportedMoveToNextLeaf([In] int in_ScopeNodeID);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    int ExportedAddRefNodeID([In] int in_NodeID);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    int ExportedReleaseNodeID([In] int in_NodeID);
}

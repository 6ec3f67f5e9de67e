/*
 * Declares a COM interface for walking a node structure through positional state kept by the
 * implementer. Move and Locate calls change the current node. ExportedGetNodeID and the count and
 * property queries then describe whichever node is current. Node IDs can also be pinned and
 * released, and converted to and from unique names. The first thirteen members match
 * ICLR_DMDAGNavigation slot for slot.
 */
using System.Runtime.InteropServices;

/// <summary>
/// This Guid differs from ICLR_DMDAGNavigation's, so QueryInterface treats the two as separate
/// interfaces even though their leading slots agree.
/// </summary>
[System.Runtime.InteropServices.ComImport, System.Security.SuppressUnmanagedCodeSecurity, Guid("F1481077-58C8-40d3-9F53-D72878D63686"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
internal interface ICLR_DMAlgorithmNavigation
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
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetNodeProperty([In] IDMContextServices* in_pContext, [In] uint in_PropID, [In] int io_pValue);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetNodeArrayProperty([In] IDMContextServices* in_pContext, [In] uint in_PropID, [Out] uint* out_pulArraySize, [Out] void** out_prgArrayBuffer);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetNodeUniqueName([In] IDMContextServices* in_pContext, [Out] int* io_pstrUniqueName);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetNodeIDFromUniqueName([In] IDMContextServices* in_pContext, [In] int* in_pstrUniqueName, [Out] int* out_pNodeID);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetUniqueNameFromNodeID([In] IDMContextServices* in_pContext, [In] int in_NodeID, [Out] int* out_pstrUniqueName);
}

/*
 * Declares the COM interfaces through which the server drives a managed algorithm and asks a
 * factory for new ones. As ComImport interfaces based on IUnknown, their method order is their
 * vtable order, so it must stay matched to the native definitions. The PreserveSig methods return
 * the HRESULT as their int result, so a failure comes back as a value rather than being turned
 * into an exception by the interop layer.
 */
using System.Runtime.InteropServices;

/// <summary>
/// The algorithm's life for the server: initialize, train, predict, browse, and the optional
/// drill-through, feature selection, training parameter and PMML calls.
/// </summary>
[System.Runtime.InteropServices.ComImport, System.Security.SuppressUnmanagedCodeSecurity, Guid("B4A3C1E2-7D5F-4E8A-9C21-6F0D3A8B5E17"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
internal interface ICLR_DMAlgorithm
{
    /// <summary>
    /// Without PreserveSig, a failing HRESULT from these two methods is raised as an exception, and
    /// the int of ExportedReservedMemoryEstimate is the call's returned value rather than a status.
    /// </summary>
    void ExportedUpdateMemoryEstimate([In] int in_lEstimateChange);
    int ExportedReservedMemoryEstimate();
    /// <summary>
    /// Hands the algorithm its context, attribute set and marginal statistics as raw native
    /// interface pointers.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedInitialize([In] IDMContextServices* in_pContext, [In] IDMAttributeSet* in_pAttributeSet, [In] IDMMarginalStat* in_pMarginalStat);
    /// <summary>
    /// The parameters the server was given: names as string handles, parsed values as value handles.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedInsertCases([In] IDMContextServices* in_pContext, [In] IDMPushCaseSet* in_pCaseSet, [In] uint in_ulParameters, [In] int* in_rgParameterNames, [In] int* in_rgParameterValues);
    /// <summary>
    /// io_prgPredictions points to a preallocated array, or to null for the callee to allocate one.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedPredict([In] IDMContextServices* in_pContext, [In] uint in_Flags, [In] IDMAttributeGroup* in_pPredAttGroup, [In] int in_CaseID, [In] uint in_ulInputAtts, [In] DMInputAtt* in_rgInputAtts, [In] uint in_ulMaxPredictions, [In] uint in_ulMaxStates, [In, Out] DMPrediction** io_prgPredictions, [Out] uint* out_pcPredictions);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetNavigator([In] IDMContextServices* in_pContext, [In] int in_fForDMDimensionContent, [Out] out ICLR_DMAlgorithmNavigation out_pNavigator);
    /// <summary>
    /// The case arrives as a count and a raw value array; the node IDs go back as string handles
    /// through out_prgNodeIDs, with their number in out_pcNodeIDs.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetNodeIDsForCase([In] IDMContextServices* in_pContext, [In] int in_NodeFlags, [In] int in_CaseID, [In] uint in_ulCaseValues, [In] __MIDL___MIDL_itf_dmalgo_0000_0004* in_rgValues, [In] uint in_ulMaxNodeIDs, [Out] int** out_prgNodeIDs, [Out] uint* out_pcNodeIDs);
    /// <summary>
    /// io_pParameterValue is a value handle passed by value as an int, in the same way as the
    /// parameter values in ExportedInsertCases.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetTrainingParameterActualValue([In] IDMContextServices* in_pContext, [In] uint in_iParameter, [In] int io_pParameterValue);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedHasFeatureSelection([In] IDMContextServices* in_pContext, [Out] int* out_pfHasFeatureSelection);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetAllFeatureSelectionInfo([In] IDMContextServices* in_pContext, [Out] uint* out_pcAttributes, [Out] uint** out_prgAttributes, [Out] int** out_prgFlags);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetAttributeFeatureSelectionInfo([In] IDMContextServices* in_pContext, [In] uint in_iAttribute, [Out] int* out_pFlags);
    /// <summary>
    /// PMML text crosses as string handles, written through io_pstrPMML when rendering and read
    /// from in_pstrPMML when loading.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedRenderPMMLContent([In] IDMContextServices* in_pContext, [Out] int* io_pstrPMML);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedLoadPMMLContent([In] IDMContextServices* in_pContext, [In] int* in_pstrPMML);
}

/// <summary>
/// The server creates an algorithm for a model through the metadata object.
/// </summary>
[System.Runtime.InteropServices.ComImport, System.Security.SuppressUnmanagedCodeSecurity, Guid("5E9F2A64-1C3B-4D7E-8F06-2B9A4C6D8E31"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
internal interface ICLR_DMAlgorithmFactory
{
    /// <summary>
    /// The int is the HRESULT; the new algorithm comes back as a managed interface through the out
    /// parameter.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedCreateAlgorithm([In] IDMContextServices* in_pContext, [In] IDMModelServices* in_pModelServices, [Out] out ICLR_DMAlgorithm out_pAlgorithm);
}

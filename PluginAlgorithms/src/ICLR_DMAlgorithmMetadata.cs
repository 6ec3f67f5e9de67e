/*
 * Declares the COM interface through which an algorithm reports its fixed properties: service
 * type, name and GUID, supported content types, distribution and modeling flags, parameters, and
 * capability switches. Each method takes the caller's IDMContextServices pointer and writes its
 * answer through the out pointers it is given. The int return is the status, not the answer. No
 * method depends on another having been called first, although the parameter queries share one
 * index space and the modeling-flag name lookup uses values from the modeling-flag list. The
 * declaration order fixes each method's vtable slot.
 */
using System.Runtime.InteropServices;

/// <summary>
/// The Guid is the interface ID that QueryInterface matches, so changing it stops the interface
/// being found. InterfaceIsIUnknown means only IUnknown's three methods come before the first
/// member here, with no IDispatch slots. SuppressUnmanagedCodeSecurity skips the runtime's
/// unmanaged-code permission stack walk on each call.
/// </summary>
[System.Runtime.InteropServices.ComImport, System.Security.SuppressUnmanagedCodeSecurity, Guid("FF7AD869-61ED-4da4-8318-1836DA620DF7"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
internal interface ICLR_DMAlgorithmMetadata
{
    /// <summary>
    /// PreserveSig keeps the raw HRESULT as the int return rather than turning failures into
    /// exceptions, so every caller must test it: zero or positive is success, negative is failure.
    /// The same holds for every member in these interfaces.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetServiceType([In] IDMContextServices* in_pContext, [Out] uint* out_pServiceTypeID);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetServiceName([In] IDMContextServices* in_pContext, [Out] int* io_pstrServiceName);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetDisplayName([In] IDMContextServices* in_pContext, [Out] int* io_pstrDescription);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetServiceGuid([In] IDMContextServices* in_pContext, [Out] _GUID* out_pguidServiceGUID);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetDescription([In] IDMContextServices* in_pContext, [Out] int* io_pstrDescription);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetPredictionLimit([In] IDMContextServices* in_pContext, [Out] int* out_pPredictionLimit);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetSupDistributionFlags([In] IDMContextServices* in_pContext, [Out] uint** out_prgFlags, [Out] uint* out_pcFlags);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetSupInputContentTypes([In] IDMContextServices* in_pContext, [Out] uint** out_prgTypes, [Out] uint* out_pcTypes);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetSupPredictContentTypes([In] IDMContextServices* in_pContext, [Out] uint** out_prgTypes, [Out] uint* out_pcTypes);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetSupModelingFlags([In] IDMContextServices* in_pContext, [Out] int** out_prgFlags, [Out] uint* out_pcFlags);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetModelingFlagName([In] IDMContextServices* in_pContext, [In] int in_Flag, [Out] int* io_pstrFlagName);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetTrainingComplexity([In] IDMContextServices* in_pContext, [Out] int* out_pTrainingComplexity);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetPredictionComplexity([In] IDMContextServices* in_pContext, [Out] int* out_pPredictionComplexity);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetExpectedQuality([In] IDMContextServices* in_pContext, [Out] int* out_pExpectedQuality);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetScaling([In] IDMContextServices* in_pContext, [Out] int* out_pScaling);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetAllowIncrementalInsert([In] IDMContextServices* in_pContext, [Out] int* out_pfIncrementalInsert);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetAllowDuplicateKey([In] IDMContextServices* in_pContext, [Out] int* out_pfDuplicateKey);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetControl([In] IDMContextServices* in_pContext, [Out] int* out_pControl);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetViewerType([In] IDMContextServices* in_pContext, [Out] int* io_pstrViewerType);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetSupportsDMDimensions([In] IDMContextServices* in_pContext, [Out] int* out_pfSupportsDMDimensions);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetSupportsDrillthrough([In] IDMContextServices* in_pContext, [Out] int* out_pfSupportsDrillthrough, [Out] int* out_pfMustIncludeChildren);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetSupportedFunctions([In] IDMContextServices* in_pContext, [Out] int** out_prgFuncs, [Out] uint* out_cFuncs);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetNumParameters([In] IDMContextServices* in_pContext, [Out] uint* out_pcParameters);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetParameterName([In] IDMContextServices* in_pContext, [In] uint in_iParameter, [Out] int* io_pstrParameterName);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetParameterType([In] IDMContextServices* in_pContext, [In] uint in_iParameter, [Out] int* io_pstrParameterType);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetParameterIsRequired([In] IDMContextServices* in_pContext, [In] uint in_iParameter, [Out] int* out_pfIsRequired);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetParameterIsExposed([In] IDMContextServices* in_pContext, [In] uint in_iParameter, [Out] int* out_pfIsExposed);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetParameterFlags([In] IDMContextServices* in_pContext, [In] uint in_iParameter, [Out] uint* out_pulParameterFlags);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetParameterDescription([In] IDMContextServices* in_pContext, [In] uint in_iParameter, [In] uint in_LocaleID, [Out] int* io_pstrDescription);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetParameterDefaultValue([In] IDMContextServices* in_pContext, [In] uint in_iParameter, [Out] int* io_pstrDefaultValue);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetParameterValueEnumeration([In] IDMContextServices* in_pContext, [In] uint in_iParameter, [Out] int* io_pstrValueEnumeration);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedParseParameterValue([In] IDMContextServices* in_pContext, [In] uint in_iParameter, [In] int* in_pstrParameterStrValue, [In] int io_pParameterMappedValue);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetMarginalRequirements([In] IDMContextServices* in_pContext, [Out] uint* out_pReq);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetCaseIDModelled([In] IDMContextServices* in_pContext, [Out] int* out_pfIsModelled);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedValidateAttributeSet([In] IDMContextServices* in_pContext, [In] IDMAttributeSet* in_pAttributeSet);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetSupportsPMML([In] IDMContextServices* in_pContext, [Out] int* out_pfSupportsPMML);
}

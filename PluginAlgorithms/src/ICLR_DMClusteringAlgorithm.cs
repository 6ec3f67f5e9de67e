/*
 * Declares a COM interface for scoring a single case against clusters, by membership or by
 * likelihood. Both methods take the context, flags, case ID and a counted value array.
 */
using System.Runtime.InteropServices;

[System.Runtime.InteropServices.ComImport, System.Security.SuppressUnmanagedCodeSecurity, Guid("1B41EFC0-3E15-11d3-8C7A-00600832DCED"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
internal interface ICLR_DMClusteringAlgorithm
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedClusterMembership([In] IDMContextServices* in_pContext, [In] uint in_Flags, [In] int* in_strClusterCaption, [In] int in_CaseID, [In] uint in_ulCaseValues, [In] __MIDL___MIDL_itf_dmalgo_0000_0004* in_rgValues, [In] uint in_ulMaxClusters, [Out] __MIDL___MIDL_itf_dmalgo_0218_0001** io_prgClusters, [Out] uint* out_pulClusters);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedCaseLikelihood([In] IDMContextServices* in_pContext, [In] uint in_Flags, [In] int in_CaseID, [In] uint in_ulCaseValues, [In] __MIDL___MIDL_itf_dmalgo_0000_0004* in_rgValues, [Out] double* out_pdblCaseLikelihood);
}

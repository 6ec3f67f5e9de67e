/*
 * Declares a COM interface that describes an algorithm's custom functions, one function at a time.
 * Every method takes the context and an int in_Function selecting the function. The parameter and
 * flag methods add a uint index, which the counts from ExportedGetNumParameters and
 * ExportedGetNumFlags accompany.
 */
using System.Runtime.InteropServices;

[System.Runtime.InteropServices.ComImport, System.Security.SuppressUnmanagedCodeSecurity, Guid("2FF40BAF-AAAD-4a67-91AC-B0D70A9EEFA0"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
internal interface ICLR_DMCustomFunctionInfo
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetName([In] IDMContextServices* in_pContext, [In] int in_Function, [Out] int* io_pstrName);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetSignature([In] IDMContextServices* in_pContext, [In] int in_Function, [Out] int* io_pstrSignature);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetReturnsTable([In] IDMContextServices* in_pContext, [In] int in_Function, [Out] int* out_pfReturnsTable);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetDescription([In] IDMContextServices* in_pContext, [In] int in_Function, [Out] int* io_pstrDescription);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetHelpFile([In] IDMContextServices* in_pContext, [In] int in_Function, [Out] int* io_pstrHelpFile);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetHelpContext([In] IDMContextServices* in_pContext, [In] int in_Function, [Out] int* io_pHelpContext);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetNumParameters([In] IDMContextServices* in_pContext, [In] int in_Function, [Out] uint* out_pcParameters);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetNumFlags([In] IDMContextServices* in_pContext, [In] int in_Function, [Out] uint* out_pcFlags);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetParameterType([In] IDMContextServices* in_pContext, [In] int in_Function, [In] uint in_iParameter, [Out] int* out_pType);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetParameterDataType([In] IDMContextServices* in_pContext, [In] int in_Function, [In] uint in_iParameter, [Out] ushort* out_pDataType);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetParameterIsRequired([In] IDMContextServices* in_pContext, [In] int in_Function, [In] uint in_iParameter, [Out] int* out_pfIsRequired);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedGetFlagName([In] IDMContextServices* in_pContext, [In] int in_Function, [In] uint in_iFlag, [Out] int* io_pstrName);
}

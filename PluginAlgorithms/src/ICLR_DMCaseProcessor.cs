/*
 * Declares a COM interface that takes training cases one at a time. It has a capacity request and
 * a per-case call.
 */
using System.Runtime.InteropServices;

[System.Runtime.InteropServices.ComImport, System.Security.SuppressUnmanagedCodeSecurity, Guid("FA8606DA-7462-4a33-8A3D-5CFB774DEE7B"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
internal interface ICLR_DMCaseProcessor
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    int ExportedRequestCapacity([In] uint in_cCapacity);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe int ExportedProcessCase([In] int in_CaseID, [In] uint in_cAttributes, [In] uint* in_rgValues);
}

// Stand-in for the server's COM object identity: each server interface below is a struct
// whose only field is a GCHandle (as IntPtr) to the managed object behind it.
using System;
using System.Runtime.InteropServices;

internal static class DMHandle
{
    internal const int S_OK = 0;
    internal const int S_FALSE = 1;
    internal const int E_FAIL = unchecked((int)0x80004005);
    internal const int E_INVALIDARG = unchecked((int)0x80070057);

    internal static IntPtr Alloc(object target)
    {
        return GCHandle.ToIntPtr(GCHandle.Alloc(target));
    }

    internal static T Target<T>(IntPtr handle)
    {
        return (T)GCHandle.FromIntPtr(handle).Target;
    }
}

/// <summary>
/// Stand-in for COM's per-thread error info (SetErrorInfo / GetErrorInfo), where the server reads
/// the description of the last failure.
/// </summary>
public static class DMErrorInfo
{
    [ThreadStatic]
    private static string s_description;

    public static void SetErrorInfo(string description)
    {
        s_description = description;
    }

    public static string GetErrorInfo()
    {
        string description = s_description;
        s_description = null;
        return description;
    }
}

// Stand-in for the server's IDMContextServices: the execution context of one call. It owns the
// string table and the value (VARIANT) table through which strings and values cross as int handles.
using System;
using System.Collections.Generic;

public sealed class DMContext
{
    // handle 0 is never given out, so a zero slot means "no string/value yet"
    internal readonly List<string> Strings = new List<string> { null };
    internal readonly List<object> Values = new List<object> { null };

    public int NewString(string text)
    {
        Strings.Add(text);
        return Strings.Count - 1;
    }

    public int NewValue(object value)
    {
        Values.Add(value);
        return Values.Count - 1;
    }

    public string GetString(int handle)
    {
        return Strings[handle];
    }

    public object GetValue(int handle)
    {
        return Values[handle];
    }
}

public unsafe struct IDMContextServices
{
    internal IntPtr m_hObject;

    public IDMContextServices(DMContext context)
    {
        m_hObject = DMHandle.Alloc(context);
    }

    internal static DMContext Of(IDMContextServices* p)
    {
        return DMHandle.Target<DMContext>(p->m_hObject);
    }

    /// <summary>Writes the string into the slot's handle, allocating one when the slot is 0.</summary>
    public static int SetString(IDMContextServices* p, int* io_pstr, string text)
    {
        if (io_pstr == null) return DMHandle.E_INVALIDARG;
        DMContext ctx = Of(p);
        if (*io_pstr <= 0 || *io_pstr >= ctx.Strings.Count)
            *io_pstr = ctx.NewString(text);
        else
            ctx.Strings[*io_pstr] = text;
        return DMHandle.S_OK;
    }

    public static int GetString(IDMContextServices* p, int* in_pstr, out string text)
    {
        text = null;
        DMContext ctx = Of(p);
        if (in_pstr == null || *in_pstr < 0 || *in_pstr >= ctx.Strings.Count) return DMHandle.E_INVALIDARG;
        text = ctx.Strings[*in_pstr];
        return DMHandle.S_OK;
    }

    public static int SetValue(IDMContextServices* p, int in_hValue, object value)
    {
        DMContext ctx = Of(p);
        if (in_hValue <= 0 || in_hValue >= ctx.Values.Count) return DMHandle.E_INVALIDARG;
        ctx.Values[in_hValue] = value;
        return DMHandle.S_OK;
    }

    public static int GetValue(IDMContextServices* p, int in_hValue, out object value)
    {
        value = null;
        DMContext ctx = Of(p);
        if (in_hValue < 0 || in_hValue >= ctx.Values.Count) return DMHandle.E_INVALIDARG;
        value = ctx.Values[in_hValue];
        return DMHandle.S_OK;
    }
}

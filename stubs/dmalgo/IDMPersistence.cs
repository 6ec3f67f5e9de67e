// Stand-ins for the server's IDMPersistenceWriter and IDMPersistenceReader: the model's content
// stream, a sequence of scopes and values that the server keeps (and writes to disk).
using System;
using System.Collections.Generic;

public sealed class DMPersistStream
{
    // items: a scope start (int[] { tag }), a scope end (null), a double or a long
    public readonly List<object> Items = new List<object>();
    internal int m_iPosition;
}

public unsafe struct IDMPersistenceWriter
{
    internal IntPtr m_hObject;

    public IDMPersistenceWriter(DMPersistStream stream)
    {
        m_hObject = DMHandle.Alloc(stream);
    }

    private static int Add(IDMPersistenceWriter* p, object item)
    {
        DMHandle.Target<DMPersistStream>(p->m_hObject).Items.Add(item);
        return DMHandle.S_OK;
    }

    public static int OpenScope(IDMPersistenceWriter* p, int in_Tag) { return Add(p, new int[] { in_Tag }); }
    public static int CloseScope(IDMPersistenceWriter* p) { return Add(p, null); }
    public static int SetDouble(IDMPersistenceWriter* p, double in_dbl) { return Add(p, in_dbl); }
    public static int SetLong(IDMPersistenceWriter* p, long in_l) { return Add(p, in_l); }
}

public unsafe struct IDMPersistenceReader
{
    internal IntPtr m_hObject;

    public IDMPersistenceReader(DMPersistStream stream)
    {
        m_hObject = DMHandle.Alloc(stream);
    }

    /// <summary>Reads the next item; fails when the stream ends or holds another kind of item.</summary>
    private static int Next(IDMPersistenceReader* p, Predicate<object> isKind, out object item)
    {
        DMPersistStream stream = DMHandle.Target<DMPersistStream>(p->m_hObject);
        item = null;
        if (stream.m_iPosition >= stream.Items.Count || !isKind(stream.Items[stream.m_iPosition]))
            return DMHandle.E_FAIL;
        item = stream.Items[stream.m_iPosition++];
        return DMHandle.S_OK;
    }

    public static int OpenScope(IDMPersistenceReader* p, int in_Tag)
    {
        object item;
        return Next(p, o => o is int[] && ((int[])o)[0] == in_Tag, out item);
    }

    public static int CloseScope(IDMPersistenceReader* p)
    {
        object item;
        return Next(p, o => o == null, out item);
    }

    public static int GetDouble(IDMPersistenceReader* p, double* out_pdbl)
    {
        object item;
        int hr = Next(p, o => o is double, out item);
        if (hr == DMHandle.S_OK) *out_pdbl = (double)item;
        return hr;
    }

    public static int GetLong(IDMPersistenceReader* p, long* out_pl)
    {
        object item;
        int hr = Next(p, o => o is long, out item);
        if (hr == DMHandle.S_OK) *out_pl = (long)item;
        return hr;
    }
}

// Stand-ins for the server's case types: one attribute's value in a case, the case iterator over
// those values, an input attribute of a prediction, and the push case set that feeds training cases.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.DataMining.PluginAlgorithms;

/// <summary>One attribute's value in a case.</summary>
public struct __MIDL___MIDL_itf_dmalgo_0000_0004
{
    internal uint Attribute;
    internal __MIDL___MIDL_itf_dmalgo_0000_0002 Value;

    public static __MIDL___MIDL_itf_dmalgo_0000_0004 Index(uint attribute, uint state)
    {
        __MIDL___MIDL_itf_dmalgo_0000_0004 v = new __MIDL___MIDL_itf_dmalgo_0000_0004();
        v.Attribute = attribute;
        unsafe { StateValue.SetIndex(&v.Value, state); }
        return v;
    }

    public static __MIDL___MIDL_itf_dmalgo_0000_0004 Double(uint attribute, double value)
    {
        __MIDL___MIDL_itf_dmalgo_0000_0004 v = new __MIDL___MIDL_itf_dmalgo_0000_0004();
        v.Attribute = attribute;
        unsafe { StateValue.SetDouble(&v.Value, value); }
        return v;
    }
}

/// <summary>An input attribute's value in the case to predict (same layout as a case value).</summary>
public struct DMInputAtt
{
    internal uint Attribute;
    internal __MIDL___MIDL_itf_dmalgo_0000_0002 Value;
}

/// <summary>The server's iterator over the values of one case; the index is the first field.</summary>
public unsafe struct DMCaseItr
{
    internal int m_iCurrent;
    internal uint m_cValues;
    internal __MIDL___MIDL_itf_dmalgo_0000_0004* m_rgValues;

    public DMCaseItr(__MIDL___MIDL_itf_dmalgo_0000_0004* rgValues, uint cValues)
    {
        m_iCurrent = -1;
        m_cValues = cValues;
        m_rgValues = rgValues;
    }

    /// <summary>Moves to the next value, skipping missing ones when asked; S_FALSE past the end.</summary>
    public static int MoveNext(DMCaseItr* p, bool in_fSkipMissing)
    {
        while (++p->m_iCurrent < p->m_cValues)
        {
            if (!in_fSkipMissing || !StateValue.IsSVMissing(&p->m_rgValues[p->m_iCurrent].Value))
                return DMHandle.S_OK;
        }
        p->m_iCurrent = (int)p->m_cValues;
        return DMHandle.S_FALSE;
    }
}

/// <summary>Stand-in for the server's IDMPushCaseSet: pushes its cases to a case processor.</summary>
public unsafe struct IDMPushCaseSet
{
    internal IntPtr m_hObject;

    public IDMPushCaseSet(List<__MIDL___MIDL_itf_dmalgo_0000_0004[]> cases)
    {
        m_hObject = DMHandle.Alloc(cases);
    }

    internal static int StartCases(IDMPushCaseSet* p, ICLR_DMCaseProcessor in_pCaseProcessor)
    {
        List<__MIDL___MIDL_itf_dmalgo_0000_0004[]> cases = DMHandle.Target<List<__MIDL___MIDL_itf_dmalgo_0000_0004[]>>(p->m_hObject);
        for (int i = 0; i < cases.Count; i++)
        {
            fixed (__MIDL___MIDL_itf_dmalgo_0000_0004* rg = cases[i])
            {
                int hr = in_pCaseProcessor.ExportedProcessCase(i, (uint)cases[i].Length, (uint*)rg);
                if (hr < 0) return hr;
            }
        }
        return DMHandle.S_OK;
    }
}

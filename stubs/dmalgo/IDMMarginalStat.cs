// Stand-in for the server's IDMMarginalStat: the marginal statistics of the training cases.
using System;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.DataMining.PluginAlgorithms;

public sealed class DMMarginalStat
{
    public ulong TotalCases;
    // per attribute: minimum, maximum and count of cases with a (non-missing) value
    public double[] Min, Max, ExistingSupport;
    // per attribute: support of each discrete state (state 0 is missing); empty for continuous
    public double[][] StateSupport;
}

public unsafe struct IDMMarginalStat
{
    internal IntPtr m_hObject;

    public IDMMarginalStat(DMMarginalStat stat)
    {
        m_hObject = DMHandle.Alloc(stat);
    }

    public static int GetTotalCasesCount(IDMMarginalStat* p, ulong* out_pcCases)
    {
        *out_pcCases = DMHandle.Target<DMMarginalStat>(p->m_hObject).TotalCases;
        return DMHandle.S_OK;
    }

    /// <summary>Fills the attribute statistic; its state array is allocated here and freed by the caller.</summary>
    internal static int GetAttributeStats(IDMMarginalStat* p, uint in_iAtt, __MIDL___MIDL_itf_dmalgo_0000_0005* out_pStat)
    {
        DMMarginalStat stat = DMHandle.Target<DMMarginalStat>(p->m_hObject);
        if (in_iAtt >= stat.Min.Length) return DMHandle.E_INVALIDARG;
        double total = stat.TotalCases;
        double[] states = stat.StateSupport[in_iAtt];
        out_pStat->Attribute = in_iAtt;
        out_pStat->dblMin = stat.Min[in_iAtt];
        out_pStat->dblMax = stat.Max[in_iAtt];
        out_pStat->dblExistingSupport = stat.ExistingSupport[in_iAtt];
        out_pStat->dblExistingProbability = total > 0 ? stat.ExistingSupport[in_iAtt] / total : 0;
        out_pStat->ulStates = (uint)states.Length;
        out_pStat->rgStateStats = (__MIDL___MIDL_itf_dmalgo_0000_0003*)Marshal.AllocCoTaskMem(
            Math.Max(1, states.Length) * sizeof(__MIDL___MIDL_itf_dmalgo_0000_0003));
        for (int i = 0; i < states.Length; i++)
        {
            __MIDL___MIDL_itf_dmalgo_0000_0003* s = out_pStat->rgStateStats + i;
            *s = new __MIDL___MIDL_itf_dmalgo_0000_0003();
            StateValue.SetIndex(&s->Value, (uint)i);
            s->dblSupport = states[i];
            s->dblProbability = total > 0 ? states[i] / total : 0;
            s->dblAdjustedProbability = s->dblProbability;
        }
        return DMHandle.S_OK;
    }
}

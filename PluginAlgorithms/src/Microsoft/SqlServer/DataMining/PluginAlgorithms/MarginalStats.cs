/*
 * Wraps the server's marginal statistics and the attribute set they describe, answering the total
 * case count and per-attribute statistics through server calls whose results pass through
 * Global.Check.
 */
using System;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    public sealed class MarginalStats
    {
        private unsafe IDMMarginalStat* m_wpMarginalStat;
        private unsafe IDMAttributeSet* m_wpAttrSet;

        internal unsafe MarginalStats(
            IDMMarginalStat* in_pMarginalStat,
            IDMAttributeSet* in_pAttrSet)
        {
            m_wpMarginalStat = in_pMarginalStat;
            m_wpAttrSet = in_pAttrSet;
        }

        public unsafe UInt64 GetTotalCasesCount()
        {
            UInt64 cCases;
            Global.Check(IDMMarginalStat.GetTotalCasesCount(m_wpMarginalStat, &cCases));
            return cCases;
        }

        /// <summary>
        /// The attribute's marginal statistics: minimum, maximum, support and its states.
        /// </summary>
        public unsafe AttributeStatistics GetAttributeStats(UInt32 attribute)
        {
            __MIDL___MIDL_itf_dmalgo_0000_0005 attStat;
            // The server fills the struct, including a state array it allocates; the
            // AttributeStatistics constructor copies the states and frees that array.
            Global.Check(IDMMarginalStat.GetAttributeStats(m_wpMarginalStat, attribute, &attStat));
            return new AttributeStatistics(&attStat);
        }
    }
}

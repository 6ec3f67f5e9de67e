namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    /// <summary>
    /// Keeps both native pointers without taking references to them.
    /// </summary>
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
    }
}

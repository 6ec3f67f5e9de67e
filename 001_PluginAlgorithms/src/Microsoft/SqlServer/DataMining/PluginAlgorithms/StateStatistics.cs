namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    unsafe partial struct __MIDL___MIDL_itf_dmalgo_0000_0003
    {
    };
};

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    public sealed class StateStatistics
    {
        internal __MIDL___MIDL_itf_dmalgo_0000_0003 m_StateStat;

        /// <summary>
        /// Each read builds a new StateValue from this statistic, so changes to the result do not
        /// write back.
        /// </summary>
        public StateValue Value
        {
            get
            {
                StateValue infoStateValue = new StateValue();
                infoStateValue.Set(this);
                return infoStateValue;
            }
        }
    }
}

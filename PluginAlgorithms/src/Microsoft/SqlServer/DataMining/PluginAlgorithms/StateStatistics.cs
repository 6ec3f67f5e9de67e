/*
 * Mirrors the server's record for one state statistic and wraps it in a class whose properties
 * read and write the record's fields directly. AttributeStatistics copies whole records between
 * this class and native arrays sized by this struct.
 */
using System;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    unsafe partial struct __MIDL___MIDL_itf_dmalgo_0000_0003
    {
        internal __MIDL___MIDL_itf_dmalgo_0000_0002 Value;
        internal double dblSupport;
        internal double dblProbability;
        /// <summary>
        /// Variance and adjusted probability have no public property here, and they travel only
        /// when AttributeStatistics copies whole records.
        /// </summary>
        internal double dblVariance;
        internal double dblAdjustedProbability;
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
            set
            {
                // Only the raw value is copied, so later changes to the StateValue don't reach
                // this statistic.
                m_StateStat.Value = value.m_val;
            }
        }

        public Double Support
        {
            get { return m_StateStat.dblSupport; }
            set { m_StateStat.dblSupport = value; }
        }

        public Double Probability
        {
            get { return m_StateStat.dblProbability; }
            set { m_StateStat.dblProbability = value; }
        }
    }
}

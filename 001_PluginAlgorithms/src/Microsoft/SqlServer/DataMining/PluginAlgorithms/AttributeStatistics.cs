using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

using Microsoft.SqlServer.DataMining.PluginAlgorithms;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    unsafe partial struct __MIDL___MIDL_itf_dmalgo_0000_0005
    {
    };
};

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    /// <summary>
    /// Holds the state statistics for one attribute. The collection returned by StateStatistics is
    /// only a view over m_mrgStateStats.
    /// </summary>
    public sealed class AttributeStatistics : IDisposable
    {
        private StateStatisticsCollection m_pStatesColl;

        internal __MIDL___MIDL_itf_dmalgo_0000_0005 m_attStat;

        internal ArrayList m_mrgStateStats;

        internal String m_mstrNodeID;

        internal UInt32 m_dmaf;

        void Dispose(Boolean i)
        {
            if (i)
            {
                this.ReleaseReferences();
            }
        }

        private void ReleaseReferences()
        {
            m_pStatesColl = null;
            m_mstrNodeID = null;
        }

        /// <summary>
        /// The index is unsigned, so only the upper bound needs checking.
        /// </summary>
        internal StateStatistics GetStateStatistics(UInt32 nIndex)
        {
            if (nIndex >= m_mrgStateStats.Count)
            {
                throw new IndexOutOfRangeException();
            }

            return m_mrgStateStats[(int)nIndex] as StateStatistics;
        }

        internal UInt32 GetStateStatisticsCount()
        {
            return (UInt32)m_mrgStateStats.Count;
        }

        internal void Add(StateStatistics stateStatistics)
        {
            m_mrgStateStats.Add(stateStatistics);
        }

        internal void ClearStatistics()
        {
            m_mrgStateStats.Clear();
        }

        /// <summary>
        /// Created on first use and then cached, so every read returns the same collection.
        /// </summary>
        public StateStatisticsCollection StateStatistics
        {
            get
            {
                if (m_pStatesColl == null)
                {
                    StateStatisticsCollection stateStatCollection = new StateStatisticsCollection();
                    m_pStatesColl = stateStatCollection;
                    stateStatCollection.SetAttributeStatistics(this);
                }

                return m_pStatesColl;
            }
        }

        /// <summary>
        /// Write-only from plugins; the node ID is only read inside this assembly.
        /// </summary>
        public String NodeId
        {
            set { m_mstrNodeID = value; }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

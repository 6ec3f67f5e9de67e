/*
 * Holds one attribute's marginal statistics as the native struct plus a managed list of
 * StateStatistics, and moves them across the server boundary. The pointer constructor copies a
 * server struct, wraps each native state entry and frees the server's state array. CopyTo writes
 * the other way, from a caller-chosen list of states into native memory. StateStatistics exposes
 * the same list through a lazily created collection that adds and reads through this object.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using Microsoft.SqlServer.DataMining.PluginAlgorithms;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    unsafe partial struct __MIDL___MIDL_itf_dmalgo_0000_0005
    {
        internal UInt32 Attribute;
        internal double dblMin;
        internal double dblMax;
        internal double dblExistingSupport;
        internal double dblExistingProbability;
        internal UInt32 ulStates;
        /// <summary>
        /// Points to ulStates native entries. In the copy held by AttributeStatistics it is set to
        /// null once the entries have moved into the managed list.
        /// </summary>
        internal __MIDL___MIDL_itf_dmalgo_0000_0003* rgStateStats;
    };
};

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    public sealed class AttributeStatistics : IDisposable
    {
        /// <summary>
        /// Null until the StateStatistics getter first runs; Dispose sets it back to null.
        /// </summary>
        private StateStatisticsCollection m_pStatesColl;

        internal __MIDL___MIDL_itf_dmalgo_0000_0005 m_attStat;

        /// <summary>
        /// The managed states. CopyTo does not read this list; it writes whichever list it is
        /// passed.
        /// </summary>
        internal ArrayList m_mrgStateStats;

        internal String m_mstrNodeID;

        internal UInt32 m_dmaf;

        public AttributeStatistics()
        {
            m_mrgStateStats = new ArrayList();
        }

        /// <summary>
        /// Takes a statistic from the server and frees its state array.
        /// </summary>
        internal unsafe AttributeStatistics(__MIDL___MIDL_itf_dmalgo_0000_0005* pAttStat) : this()
        {
            m_attStat = *pAttStat;
            for (UInt32 i = 0; i < pAttStat->ulStates; i++)
            {
                StateStatistics stateStat = new StateStatistics();
                stateStat.m_StateStat = pAttStat->rgStateStats[i];
                Add(stateStat);
            }
            // The native array is freed after every entry is copied out, and the copied struct's
            // pointer is cleared so nothing keeps the freed address.
            Marshal.FreeCoTaskMem((IntPtr)pAttStat->rgStateStats);
            m_attStat.rgStateStats = null;
        }

        public UInt32 Attribute
        {
            get { return m_attStat.Attribute; }
            set { m_attStat.Attribute = value; }
        }

        public Double Min
        {
            get { return m_attStat.dblMin; }
        }

        public Double Max
        {
            get { return m_attStat.dblMax; }
        }

        /// <summary>
        /// Writes the statistic with the given states for the server. The state array is allocated
        /// here unless the server preallocated it; without statistics only the values are kept.
        /// </summary>
        internal unsafe void CopyTo(__MIDL___MIDL_itf_dmalgo_0000_0005* pAttStat, ArrayList states,
                                    Boolean includeStatistics, Boolean statesAllocated)
        {
            // With statesAllocated the server's array is reused and must already hold states.Count
            // entries. Otherwise at least one element is allocated, so an empty list still gets a
            // one-slot block.
            __MIDL___MIDL_itf_dmalgo_0000_0003* rgStates = statesAllocated ? pAttStat->rgStateStats
                : (__MIDL___MIDL_itf_dmalgo_0000_0003*)Marshal.AllocCoTaskMem(Math.Max(1, states.Count) * sizeof(__MIDL___MIDL_itf_dmalgo_0000_0003));
            *pAttStat = includeStatistics ? m_attStat : new __MIDL___MIDL_itf_dmalgo_0000_0005();
            pAttStat->Attribute = m_attStat.Attribute;
            for (Int32 i = 0; i < states.Count; i++)
            {
                StateStatistics stateStat = (StateStatistics)states[i];
                rgStates[i] = includeStatistics ? stateStat.m_StateStat : new __MIDL___MIDL_itf_dmalgo_0000_0003();
                rgStates[i].Value = stateStat.m_StateStat.Value;
            }
            pAttStat->rgStateStats = rgStates;
            // The state count comes from the list passed in, not from the count saved in
            // m_attStat.
            pAttStat->ulStates = (UInt32)states.Count;
        }

        /// <summary>
        /// Releases only the collection and node id references; the state list stays filled.
        /// </summary>
        void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                this.ReleaseReferences();
            }
        }

        private void ReleaseReferences()
        {
            m_pStatesColl = null;
            m_mstrNodeID = null;
        }

        internal StateStatistics GetStateStatistics(UInt32 nIndex)
        {
            // An index at or past the count throws IndexOutOfRangeException, so index 3 on three
            // states fails.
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

        public StateStatisticsCollection StateStatistics
        {
            get
            {
                // Created once and tied back to this object, so adding through the collection adds
                // to m_mrgStateStats.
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
        /// Write-only; Dispose clears the stored id.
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

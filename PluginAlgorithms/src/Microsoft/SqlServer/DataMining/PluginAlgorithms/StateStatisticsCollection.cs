/*
 * A view over one AttributeStatistics object's state list: Add, the indexer and Count forward to
 * it, so the collection holds no states itself. SetAttributeStatistics creates the link, and
 * Dispose drops it.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    public sealed class StateStatisticsCollection : ICollection, IDisposable
    {
        /// <summary>
        /// Null until linked and again after Dispose; any forwarding member then throws
        /// NullReferenceException.
        /// </summary>
        private AttributeStatistics m_attrStats;

        internal StateStatisticsCollection()
        {
            m_attrStats = null;
        }

        void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                this.ReleaseReferences();

            }
        }

        private void ReleaseReferences()
        {
            m_attrStats = null;
        }

        internal void SetAttributeStatistics(AttributeStatistics attrStats)
        {
            m_attrStats = attrStats;
        }

        public void Add(StateStatistics stateStatistics)
        {
            m_attrStats.Add(stateStatistics);
        }

        [SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
        public StateStatistics this[UInt32 index]
        {
            // An index at or past Count throws IndexOutOfRangeException from the owner.
            get { return m_attrStats.GetStateStatistics(index); }
        }

        public Int32 Count
        {
            get { return (int)m_attrStats.GetStateStatisticsCount(); }
        }

        public Boolean IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return null; }
        }

        public IEnumerator GetEnumerator()
        {
            // Enumeration and CopyTo are not supported, so foreach over this collection throws;
            // walk it with Count and the indexer instead.
            throw new NotSupportedException();
        }

        public void CopyTo(Array array, Int32 index)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

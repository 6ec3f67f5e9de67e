/*
 * Carries one flag to the algorithm, ExecuteForPrepare, which starts false and can be set only
 * from inside this assembly while any caller can read it.
 */
using System;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    public sealed class ContextServices
    {
        bool m_fExecuteForPrepare;

        internal ContextServices()
        {
            m_fExecuteForPrepare = false;
        }

        public Boolean ExecuteForPrepare
        {
            get
            {
                return m_fExecuteForPrepare;
            }

            internal set
            {
                m_fExecuteForPrepare = value;
            }
        }
    }
}

/*
 * Exception carrying a server result code as Result; creating one also passes the code to
 * Global.TraceCOMError.
 */
using System;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    class DMEngineException : Exception
    {
        protected Int32 m_hRet;

	    public DMEngineException(Int32 hRet)
        {
            Global.TraceCOMError(hRet);
            m_hRet = hRet;
        }

        public Int32 Result
        {
            get { return m_hRet; }
        }
    }
}

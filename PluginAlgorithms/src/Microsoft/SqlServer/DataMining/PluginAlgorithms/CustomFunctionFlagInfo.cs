/*
 * Holds the name of a Boolean flag parameter of a mining function and its position among the
 * method's parameters. FindFunctions fills both, and the index stays -1 until set.
 */
using System;


namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    class CustomFunctionFlagInfo
    {
        internal String m_strFlagName;

        internal Int32 m_nParamIndex;

        internal CustomFunctionFlagInfo()
        {
            m_strFlagName = null;
            m_nParamIndex = -1;
        }

        internal String Name
        {
            get { return m_strFlagName; }

            set
            {
                m_strFlagName = value;

            }
        }

        internal int ParamIndex
        {
            get { return m_nParamIndex; }

            set { m_nParamIndex = value; }
        }
    }
}

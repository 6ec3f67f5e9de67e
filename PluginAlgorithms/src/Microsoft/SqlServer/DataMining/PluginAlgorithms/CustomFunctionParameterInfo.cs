/*
 * Holds what is known about one parameter of a custom function: its kind, its data type code,
 * whether it is required, its position in the method's parameter list and its managed type.
 * CustomFunctionInfo.FindFunctions fills one of these for each ordinary parameter and for the
 * MiningCase parameter, and the properties store values unchecked.
 */
using System;


namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    class CustomFunctionParameterInfo
    {
        /// <summary>
        /// 0 for a plain parameter, 1 for a MiningScalarColumnRef parameter and 2 for a
        /// MiningTableColumnRef one, as FindFunctions sets it.
        /// </summary>
        internal int m_paramType;

        /// <summary>
        /// Holds the code from CustomFunctionInfo.VarType, for example 3 for Int32, and 0 makes
        /// FindFunctions mark the function invalid.
        /// </summary>
        internal ushort m_varType;

        internal bool m_fIsRequired;

        internal int m_nParamIndex;

        internal Type m_ManagedType;

        internal CustomFunctionParameterInfo()
        {
            m_paramType = 0;
            // The data type starts at 1 rather than 0.
            m_varType = 1;
            m_fIsRequired = false;
            // -1 means no position has been assigned yet.
            m_nParamIndex = -1;
            m_ManagedType = null;
        }

        internal Int32 ParamType
        {
            get
            {
                return m_paramType;
            }

            set
            {
                m_paramType = value;
            }
        }

        internal UInt16 DataType
        {
            get
            {
                return m_varType;
            }

            set
            {
                m_varType = value;
            }
        }

        internal Boolean IsRequired
        {
            get
            {
                return m_fIsRequired;
            }

            set
            {
                m_fIsRequired = value;
            }
        }

        internal Int32 ParamIndex
        {
            get
            {
                return m_nParamIndex;
            }

            set
            {
                m_nParamIndex = value;
            }
        }

        internal Type ManagedType
        {
            get
            {
                return m_ManagedType;
            }

            set
            {
                m_ManagedType = value;
            }
        }
    }
}

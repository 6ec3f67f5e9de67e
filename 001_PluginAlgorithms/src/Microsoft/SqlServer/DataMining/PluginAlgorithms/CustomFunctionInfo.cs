using System;
using System.Reflection;
using System.Data;
using System.Runtime.CompilerServices;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    /// <summary>
    /// Describes one custom function. m_rgUsageTypes records the order in which parts were added: a
    /// value above 0 is a 1-based parameter number, 0 marks the current case, and a value below 0
    /// marks a flag.
    /// </summary>
    class CustomFunctionInfo
    {
        internal bool m_fValid;

        internal String m_strErrorMessage;

        internal MethodInfo m_methodInfo;

        internal String m_strSignature;

        internal bool m_fReturnsTable;

        internal String m_strDescription;

        internal String m_strHelpFile;

        internal Int32 m_HelpContext;

        internal CustomFunctionParameterInfo[] m_rgParameters;

        internal CustomFunctionFlagInfo[] m_rgFlags;

        internal Type m_ReturnType;

        internal CustomFunctionParameterInfo m_CurrentCase;

        internal Int32[] m_rgUsageTypes;

        internal CustomFunctionInfo(MethodInfo mi)
        {
            m_fValid = false;
            // Starts invalid with a message, so an info object that is never filled in explains
            // itself.
            m_strErrorMessage = "Function info was not initialized";
            m_methodInfo = mi;

            m_strSignature = String.Empty;
            m_fReturnsTable = false;

            m_strDescription = String.Empty;
            m_strHelpFile = String.Empty;
            m_HelpContext = -1;
            m_ReturnType = null;

            // Arrays start empty, not null. Each Add grows them by exactly one, so adding n items
            // copies the array n times.
            m_rgUsageTypes = new int[0];
            m_rgParameters = new CustomFunctionParameterInfo[0];
            m_rgFlags = new CustomFunctionFlagInfo[0];
        }

        internal void SetInvalid(String reason)
        {
            m_fValid = false;
            m_strErrorMessage = reason;
        }

        internal void SetValid()
        {
            m_fValid = true;
            m_strErrorMessage = String.Empty;
        }

        internal void AddParameter(CustomFunctionParameterInfo param)
        {
            Array.Resize<CustomFunctionParameterInfo>(ref m_rgParameters, m_rgParameters.Length + 1);
            m_rgParameters[m_rgParameters.Length-1] = param;

            Int32 index;
            Int32 ParameterIndex = m_rgParameters.Length - 1;
            index = m_rgUsageTypes.Length;
            Array.Resize<Int32>(ref m_rgUsageTypes, index+1);
            // Stored 1-based so the first parameter, 1, is not confused with the case marker, 0.
            // For example, the third parameter is stored as 3.
            m_rgUsageTypes[index] = ParameterIndex + 1;
        }

        internal void AddFlag(CustomFunctionFlagInfo flag)
        {
            Array.Resize<CustomFunctionFlagInfo>(ref m_rgFlags, m_rgFlags.Length + 1);
            m_rgFlags[m_rgFlags.Length-1]= flag;

            Int32 index;
            // This index is taken from the parameter array, not the flag array. For example, with
            // two parameters added, any flag is stored as -2, whatever its own position.
            Int32 FlagIndex = m_rgParameters.Length - 1;
            index = m_rgUsageTypes.Length;
            Array.Resize<Int32>(ref m_rgUsageTypes, index + 1);
            m_rgUsageTypes[index] = -1 - FlagIndex;
        }

        internal MethodInfo Info
        {
            get { return m_methodInfo; }
        }

        internal String Name
        {
            get { return m_methodInfo.Name; }
        }

        internal String Error
        {
            get { return m_strErrorMessage; }
        }

        internal String Signature
        {
            get { return m_strSignature; }

            set { m_strSignature = value; }
        }

        internal Boolean ReturnsTable
        {
            get { return m_fReturnsTable; }
        }

        // Function return type is determined at reading -- DataTable maps to rowset, other naturally to variant.  Mark as returns table for lack of better bundling.
        internal Type ReturnType
        {
            get { return m_ReturnType; }
            set
            {
                m_ReturnType = value;
                // Setting the type back to a non-table type does not clear the returns-table flag.
                if (value == typeof(DataTable))
                {
                    m_fReturnsTable = true;
                }
            }
        }

        internal string Description
        {
            get
            {
                return m_strDescription;
            }

            set
            {
                // Null is ignored, so the description stays an empty string rather than becoming
                // null.
                if (null != value)
                {
                    m_strDescription = value;
                }
            }
        }

        internal String HelpFile
        {
            get
            {
                return m_strHelpFile;
            }
            set
            {
                if (null != value)
                {
                    m_strHelpFile = value;
                }
            }
        }

        internal int HelpContext
        {
            get
            {
                return m_HelpContext;
            }

            set
            {
                m_HelpContext = value;
            }
        }

        internal Int32 ParametersCount
        {
            get
            {
                CustomFunctionParameterInfo[] rgParameters = m_rgParameters;
                if (null == rgParameters)
                {
                    return 0;
                }

                return rgParameters.Length;
            }
        }

        internal Int32 FlagsCount
        {
            get
            {
                CustomFunctionFlagInfo[] rgFlags = m_rgFlags;
                if (null == rgFlags)
                {
                    return 0;
                }

                return rgFlags.Length;
            }
        }

        internal CustomFunctionParameterInfo GetParameter(Int32 i)
        {
            return m_rgParameters[i];
        }

        /// <summary>
        /// IndexerName makes this indexer appear as "Flag" to other languages.
        /// </summary>
        [IndexerName("Flag")]
        internal CustomFunctionFlagInfo this[Int32 i]
        {
            get
            {
                return m_rgFlags[i];
            }
        }

        internal Boolean Valid
        {
            get
            {
                return m_fValid;
            }
        }

        internal CustomFunctionParameterInfo CurrentCase
        {
            get
            {
                return m_CurrentCase;
            }
            // Each assignment appends another 0 entry to the usage list, so assigning twice
            // records the case twice.
            set
            {
                Int32 index;
                index = m_rgUsageTypes.Length;
                Array.Resize<Int32>(ref m_rgUsageTypes, index + 1);
                m_rgUsageTypes[index] = 0;
                m_CurrentCase = value;
            }
        }
    }
}

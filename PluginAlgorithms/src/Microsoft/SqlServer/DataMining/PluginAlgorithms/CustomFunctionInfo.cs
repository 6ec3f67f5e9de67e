/*
 * Describes one [MiningFunction] method of an algorithm class so the server can call it by id.
 * FindFunctions reflects over the class and builds one description per marked method. It sorts the
 * method's parameters into a case argument, Boolean flags and typed value parameters, builds a
 * display signature, and marks the description valid or records why it is not. m_rgUsageTypes
 * keeps the kind of each method parameter in order, linking it to the parameter or flag arrays.
 * Find maps a server function id to a description and throws the stored reason for an invalid one.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Data;
using System.Runtime.CompilerServices;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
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

        /// <summary>
        /// One entry per method parameter, in order: 0 for the MiningCase, k+1 for the k-th value
        /// parameter, and -(k+1) for the k-th flag. For example, F(MiningCase c, Double x, [Flag]
        /// Boolean b) gives {0, 1, -1}.
        /// </summary>
        internal Int32[] m_rgUsageTypes;

        internal CustomFunctionInfo(MethodInfo mi)
        {
            m_fValid = false;
            // Starts invalid with a placeholder reason until FindFunctions calls SetValid or
            // SetInvalid.
            m_strErrorMessage = "Function info was not initialized";
            m_methodInfo = mi;

            m_strSignature = String.Empty;
            m_fReturnsTable = false;

            m_strDescription = String.Empty;
            m_strHelpFile = String.Empty;
            m_HelpContext = -1;
            m_ReturnType = null;

            // Empty arrays rather than null, so the Add methods can resize them and the count
            // properties return 0.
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

        /// <summary>
        /// The usage entry is the parameter's 1-based position among value parameters; for example,
        /// the second value parameter adds 2.
        /// </summary>
        internal void AddParameter(CustomFunctionParameterInfo param)
        {
            Array.Resize<CustomFunctionParameterInfo>(ref m_rgParameters, m_rgParameters.Length + 1);
            m_rgParameters[m_rgParameters.Length-1] = param;

            Int32 index;
            Int32 ParameterIndex = m_rgParameters.Length - 1;
            index = m_rgUsageTypes.Length;
            Array.Resize<Int32>(ref m_rgUsageTypes, index+1);
            m_rgUsageTypes[index] = ParameterIndex + 1;
        }

        internal void AddFlag(CustomFunctionFlagInfo flag)
        {
            Array.Resize<CustomFunctionFlagInfo>(ref m_rgFlags, m_rgFlags.Length + 1);
            m_rgFlags[m_rgFlags.Length-1]= flag;

            Int32 index;
            // The flag's own position in the flag array: the first flag is stored as -1, the
            // second as -2.
            Int32 FlagIndex = m_rgFlags.Length - 1;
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

            // A null description leaves the previous value, which starts empty, so an attribute
            // without a description gives String.Empty.
            set
            {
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
        /// IndexerName gives the indexer the metadata name Flag instead of Item; it reads
        /// m_rgFlags, not the parameters.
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

        /// <summary>
        /// The VARTYPE a managed type crosses to the server as; 0 for a type it can't take.
        /// </summary>
        internal static UInt16 VarType(Type type)
        {
            Type[] types = { typeof(Int16), typeof(Int32), typeof(Single), typeof(Double), typeof(DateTime), typeof(String), typeof(Boolean), typeof(Object), typeof(Decimal), typeof(SByte), typeof(Byte), typeof(UInt16), typeof(UInt32), typeof(Int64), typeof(UInt64) };
            UInt16[] varTypes = { 2, 3, 4, 5, 7, 8, 11, 12, 14, 16, 17, 18, 19, 20, 21 };
            Int32 i = Array.IndexOf(types, type);
            return (i < 0) ? (UInt16)0 : varTypes[i];
        }

        /// <summary>
        /// The function with a server function id (numbered from CustomFunctionBase); a function
        /// found invalid answers with the reason it was refused.
        /// </summary>
        internal static CustomFunctionInfo Find(CustomFunctionInfo[] functions, Int32 function)
        {
            // Ids start at CustomFunctionBase, so id CustomFunctionBase + 2 selects the third
            // description. An id outside the array throws IndexOutOfRangeException before the
            // validity check.
            CustomFunctionInfo info = functions[function - (int)SupportedFunction.CustomFunctionBase];
            if (!info.Valid)
            {
                throw new InvalidOperationException(info.Error);
            }
            return info;
        }

        /// <summary>
        /// Describes each [MiningFunction] method of the algorithm class, in the order of the
        /// method's parameters; a method the server can't call is kept with the reason.
        /// </summary>
        internal static CustomFunctionInfo[] FindFunctions(Type algorithmClass)
        {
            ArrayList functions = new ArrayList();
            // Only instance methods are searched, public and non-public, so a static method
            // carrying the attribute is never described.
            foreach (MethodInfo mi in algorithmClass.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                MiningFunctionAttribute attr = (MiningFunctionAttribute)Attribute.GetCustomAttribute(mi, typeof(MiningFunctionAttribute));
                if (attr == null)
                {
                    continue;
                }

                CustomFunctionInfo info = new CustomFunctionInfo(mi);
                info.Description = attr.Description;
                info.HelpFile = attr.HelpFile;
                info.HelpContext = attr.HelpContext;
                info.ReturnType = mi.ReturnType;
                // Each failed check overwrites this, so the recorded reason is the last problem
                // found; the method is still described and still added to the list.
                String reason = null;
                ArrayList signature = new ArrayList();
                ParameterInfo[] rgParams = mi.GetParameters();
                for (Int32 i = 0; i < rgParams.Length; i++)
                {
                    ParameterInfo pi = rgParams[i];
                    if (pi.ParameterType == typeof(MiningCase))
                    {
                        // A second MiningCase sets the reason, yet it still replaces CurrentCase
                        // and adds another 0 usage entry.
                        if (info.CurrentCase != null)
                        {
                            reason = "only one MiningCase parameter is allowed";
                        }
                        CustomFunctionParameterInfo caseParam = new CustomFunctionParameterInfo();
                        caseParam.ParamIndex = i;
                        caseParam.ManagedType = pi.ParameterType;
                        info.CurrentCase = caseParam;
                    }
                    else if (pi.IsDefined(typeof(FlagAttribute), false))
                    {
                        // A [Flag] parameter of another type is still recorded as a flag and still
                        // gets a usage entry.
                        if (pi.ParameterType != typeof(Boolean))
                        {
                            reason = "flag " + pi.Name + " must be Boolean";
                        }
                        CustomFunctionFlagInfo flag = new CustomFunctionFlagInfo();
                        flag.Name = pi.Name;
                        flag.ParamIndex = i;
                        info.AddFlag(flag);
                        // Flags show in brackets in the signature; the MiningCase parameter does
                        // not appear in it at all.
                        signature.Add("[" + pi.Name + "]");
                    }
                    else
                    {
                        CustomFunctionParameterInfo param = new CustomFunctionParameterInfo();
                        param.DataType = VarType(pi.ParameterType);
                        if (param.DataType == 0)
                        {
                            reason = "parameter " + pi.Name + " has an unsupported type " + pi.ParameterType;
                        }
                        // 1 for a scalar column reference, 2 for a table column reference and 0
                        // otherwise; a parameter carrying both attributes gets 1.
                        param.ParamType = pi.IsDefined(typeof(MiningScalarColumnRefAttribute), false) ? 1
                                        : pi.IsDefined(typeof(MiningTableColumnRefAttribute), false) ? 2 : 0;
                        // A parameter with a default value is optional, and so not required.
                        param.IsRequired = !pi.IsOptional;
                        param.ParamIndex = i;
                        param.ManagedType = pi.ParameterType;
                        info.AddParameter(param);
                        signature.Add(pi.Name);
                    }
                }
                // A DataTable return was already marked by the ReturnType setter, so it skips the
                // VarType check. A void method gets a VarType of 0 and is refused.
                if (!info.ReturnsTable && VarType(mi.ReturnType) == 0)
                {
                    reason = "the return type " + mi.ReturnType + " is not supported";
                }
                // For example, Predict(MiningCase c, Double x, [Flag] Boolean b) gives "Predict(x,
                // [b])".
                info.Signature = mi.Name + "(" + String.Join(", ", (String[])signature.ToArray(typeof(String))) + ")";
                if (reason == null)
                {
                    info.SetValid();
                }
                else
                {
                    // The stored reason starts with the method name, for example "Predict: flag b
                    // must be Boolean".
                    info.SetInvalid(mi.Name + ": " + reason);
                }
                functions.Add(info);
            }
            return (CustomFunctionInfo[])functions.ToArray(typeof(CustomFunctionInfo));
        }

        internal CustomFunctionParameterInfo CurrentCase
        {
            get
            {
                return m_CurrentCase;
            }
            // Each assignment appends another 0 to the usage types, so this setter adds one entry
            // per call rather than replacing the earlier case entry.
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

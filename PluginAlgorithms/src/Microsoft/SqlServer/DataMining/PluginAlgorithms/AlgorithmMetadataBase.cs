/*
 * Bridges a plug-in's managed description of its algorithm to the server's COM calls. The plug-in
 * overrides the abstract getters, and each Exported method wraps one of them in a lambda and
 * passes it to a Global helper, whose int result goes back to the server as the HRESULT. Training
 * parameters are looked up by position in whatever GetParametersCollection returns, and custom
 * functions are found once by reflection and then kept. The factory method builds the algorithm
 * object, gives it its model services and custom function table, and returns it to the server.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    /// <summary>
    /// The base class of a plug-in's metadata class: it describes the algorithm to the server and
    /// creates its algorithm objects. It wraps and exports the ICLR_DMAlgorithmMetadata interface.
    /// </summary>
    public abstract class AlgorithmMetadataBase : ICLR_DMAlgorithmMetadata, ICLR_DMAlgorithmFactory,
                                                  ICLR_DMCustomFunctionInfo, ICLR_SupportErrorInfo
    {
        /// <summary>
        /// Built on first use from the [MiningFunction] methods of the algorithm class.
        /// </summary>
        private CustomFunctionInfo[] m_rgCustomFunctionInfo;

        /// <summary>
        /// null marks the custom function table as not yet built; GetCustomFunctions fills it on
        /// its first call.
        /// </summary>
        protected AlgorithmMetadataBase()
        {
            m_rgCustomFunctionInfo = null;
        }

        /// <summary>
        /// The abstract members below are the plug-in's answers; each Exported method reads one of
        /// them when the server calls it.
        /// </summary>
        public abstract String GetServiceName();
        public abstract String GetDisplayName();
        public abstract String GetServiceDescription();
        public abstract PlugInServiceType GetServiceType();
        public abstract String GetViewerType();
        public abstract MiningScaling GetScaling();
        public abstract MiningTrainingComplexity GetTrainingComplexity();
        public abstract MiningPredictionComplexity GetPredictionComplexity();
        public abstract MiningExpectedQuality GetExpectedQuality();
        /// <summary>
        /// U1 marshalling makes each of these bools a single byte when it crosses to native code.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool GetSupportsDMDimensions();
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool GetSupportsDrillThrough();
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool GetDrillThroughMustIncludeChildren();
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool GetCaseIdModeled();
        public abstract MarginalRequirements GetMarginalRequirements();
        public abstract MiningModelingFlag[] GetSupModelingFlags();
        public abstract String GetModelingFlagName(MiningModelingFlag flag);
        public abstract MiningColumnContent[] GetSupInputContentTypes();
        public abstract MiningColumnContent[] GetSupPredictContentTypes();
        public abstract SupportedFunction[] GetSupportedStandardFunctions();
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool SupportsPMML();
        public abstract MiningParameterCollection GetParametersCollection();
        public abstract Object ParseParameterValue(int parameterIndex, String parameterValue);
        public abstract void ValidateAttributeSet(AttributeSet attributeSet);
        public abstract AlgorithmBase CreateAlgorithm(ModelServices model);

        private MiningParameter GetParameter(UInt32 parameterIndex)
        {
            // The server's unsigned index becomes a position in the collection, so the order of
            // GetParametersCollection defines the parameter numbers.
            return GetParametersCollection()[(int)parameterIndex];
        }

        // ------------------ ICLR_DMAlgorithmMetadata ------------------
        unsafe public int ExportedGetServiceType(IDMContextServices* in_pContext, UInt32* out_pServiceTypeID)
        {
            // Enum answers are sent as their numeric values: service type, content types and
            // marginal requirements as unsigned, complexities, quality, scaling and modeling flags
            // as int.
            return Global.ExportValue(out_pServiceTypeID, () => (UInt32)GetServiceType());
        }

        unsafe public int ExportedGetServiceName(IDMContextServices* in_pContext, int* io_pstrServiceName)
        {
            return Global.ExportString(in_pContext, io_pstrServiceName, GetServiceName);
        }

        unsafe public int ExportedGetDisplayName(IDMContextServices* in_pContext, int* io_pstrDescription)
        {
            return Global.ExportString(in_pContext, io_pstrDescription, GetDisplayName);
        }

        /// <summary>
        /// The service GUID is the COM GUID of the metadata class.
        /// </summary>
        unsafe public int ExportedGetServiceGuid(IDMContextServices* in_pContext, _GUID* out_pguidServiceGUID)
        {
            // GetType() is the concrete plug-in class, so its own Guid attribute, not this base
            // class's, identifies the service.
            return Global.ExportValue((Guid*)out_pguidServiceGUID, () => GetType().GUID);
        }

        unsafe public int ExportedGetDescription(IDMContextServices* in_pContext, int* io_pstrDescription)
        {
            return Global.ExportString(in_pContext, io_pstrDescription, GetServiceDescription);
        }

        /// <summary>
        /// No limit on the number of predictions.
        /// </summary>
        unsafe public int ExportedGetPredictionLimit(IDMContextServices* in_pContext, int* out_pPredictionLimit)
        {
            return Global.ExportValue(out_pPredictionLimit, () => 0);
        }

        unsafe public int ExportedGetSupDistributionFlags(IDMContextServices* in_pContext, UInt32** out_prgFlags, UInt32* out_pcFlags)
        {
            // An empty array: no distribution flags are offered.
            return Global.ExportArray(out_prgFlags, out_pcFlags, () => new UInt32[0]);
        }

        unsafe public int ExportedGetSupInputContentTypes(IDMContextServices* in_pContext, UInt32** out_prgTypes, UInt32* out_pcTypes)
        {
            return Global.ExportArray(out_prgTypes, out_pcTypes, () => Array.ConvertAll(GetSupInputContentTypes(), c => (UInt32)c));
        }

        unsafe public int ExportedGetSupPredictContentTypes(IDMContextServices* in_pContext, UInt32** out_prgTypes, UInt32* out_pcTypes)
        {
            return Global.ExportArray(out_prgTypes, out_pcTypes, () => Array.ConvertAll(GetSupPredictContentTypes(), c => (UInt32)c));
        }

        unsafe public int ExportedGetSupModelingFlags(IDMContextServices* in_pContext, int** out_prgFlags, UInt32* out_pcFlags)
        {
            return Global.ExportArray(out_prgFlags, out_pcFlags, () => Array.ConvertAll(GetSupModelingFlags(), f => (int)f));
        }

        unsafe public int ExportedGetModelingFlagName(IDMContextServices* in_pContext, int in_Flag, int* io_pstrFlagName)
        {
            return Global.ExportString(in_pContext, io_pstrFlagName, () => GetModelingFlagName((MiningModelingFlag)in_Flag));
        }

        unsafe public int ExportedGetTrainingComplexity(IDMContextServices* in_pContext, int* out_pTrainingComplexity)
        {
            return Global.ExportValue(out_pTrainingComplexity, () => (int)GetTrainingComplexity());
        }

        unsafe public int ExportedGetPredictionComplexity(IDMContextServices* in_pContext, int* out_pPredictionComplexity)
        {
            return Global.ExportValue(out_pPredictionComplexity, () => (int)GetPredictionComplexity());
        }

        unsafe public int ExportedGetExpectedQuality(IDMContextServices* in_pContext, int* out_pExpectedQuality)
        {
            return Global.ExportValue(out_pExpectedQuality, () => (int)GetExpectedQuality());
        }

        unsafe public int ExportedGetScaling(IDMContextServices* in_pContext, int* out_pScaling)
        {
            return Global.ExportValue(out_pScaling, () => (int)GetScaling());
        }

        /// <summary>
        /// Managed algorithms are trained in one pass and take no incremental inserts.
        /// </summary>
        unsafe public int ExportedGetAllowIncrementalInsert(IDMContextServices* in_pContext, int* out_pfIncrementalInsert)
        {
            return Global.ExportValue(out_pfIncrementalInsert, () => 0);
        }

        unsafe public int ExportedGetAllowDuplicateKey(IDMContextServices* in_pContext, int* out_pfDuplicateKey)
        {
            // Duplicate keys and the control value are always reported as 0.
            return Global.ExportValue(out_pfDuplicateKey, () => 0);
        }

        unsafe public int ExportedGetControl(IDMContextServices* in_pContext, int* out_pControl)
        {
            return Global.ExportValue(out_pControl, () => 0);
        }

        unsafe public int ExportedGetViewerType(IDMContextServices* in_pContext, int* io_pstrViewerType)
        {
            return Global.ExportString(in_pContext, io_pstrViewerType, GetViewerType);
        }

        unsafe public int ExportedGetSupportsDMDimensions(IDMContextServices* in_pContext, int* out_pfSupportsDMDimensions)
        {
            // Each bool becomes 1 or 0 for the COM side.
            return Global.ExportValue(out_pfSupportsDMDimensions, () => GetSupportsDMDimensions() ? 1 : 0);
        }

        unsafe public int ExportedGetSupportsDrillthrough(IDMContextServices* in_pContext, int* out_pfSupportsDrillthrough, int* out_pfMustIncludeChildren)
        {
            // The must-include-children flag is written only after the first export succeeds;
            // otherwise the first failure HRESULT is returned unchanged.
            int hr = Global.ExportValue(out_pfSupportsDrillthrough, () => GetSupportsDrillThrough() ? 1 : 0);
            return hr < 0 ? hr : Global.ExportValue(out_pfMustIncludeChildren, () => GetDrillThroughMustIncludeChildren() ? 1 : 0);
        }

        /// <summary>
        /// The standard functions, then one function id from CustomFunctionBase up for each custom
        /// function.
        /// </summary>
        unsafe public int ExportedGetSupportedFunctions(IDMContextServices* in_pContext, int** out_prgFuncs, UInt32* out_cFuncs)
        {
            return Global.ExportArray(out_prgFuncs, out_cFuncs, () =>
            {
                SupportedFunction[] standard = GetSupportedStandardFunctions();
                int[] funcs = new int[standard.Length + GetCustomFunctions().Length];
                for (int i = 0; i < funcs.Length; i++)
                {
                    // Example: 3 standard functions and 2 custom ones give [s0, s1, s2,
                    // CustomFunctionBase, CustomFunctionBase + 1], and the custom ids follow the
                    // order of GetCustomFunctions.
                    funcs[i] = i < standard.Length ? (int)standard[i] : (int)SupportedFunction.CustomFunctionBase + i - standard.Length;
                }
                return funcs;
            });
        }

        unsafe public int ExportedGetNumParameters(IDMContextServices* in_pContext, UInt32* out_pcParameters)
        {
            // The count and the index-based getters below each call GetParametersCollection, so it
            // must return the same parameters in the same order every time.
            return Global.ExportValue(out_pcParameters, () => (UInt32)GetParametersCollection().Count);
        }

        unsafe public int ExportedGetParameterName(IDMContextServices* in_pContext, UInt32 in_iParameter, int* io_pstrParameterName)
        {
            return Global.ExportString(in_pContext, io_pstrParameterName, () => GetParameter(in_iParameter).Name);
        }

        unsafe public int ExportedGetParameterType(IDMContextServices* in_pContext, UInt32 in_iParameter, int* io_pstrParameterType)
        {
            return Global.ExportString(in_pContext, io_pstrParameterType, () => GetParameter(in_iParameter).DbTypeName);
        }

        unsafe public int ExportedGetParameterIsRequired(IDMContextServices* in_pContext, UInt32 in_iParameter, int* out_pfIsRequired)
        {
            return Global.ExportValue(out_pfIsRequired, () => GetParameter(in_iParameter).IsRequired ? 1 : 0);
        }

        unsafe public int ExportedGetParameterIsExposed(IDMContextServices* in_pContext, UInt32 in_iParameter, int* out_pfIsExposed)
        {
            return Global.ExportValue(out_pfIsExposed, () => GetParameter(in_iParameter).IsExposed ? 1 : 0);
        }

        unsafe public int ExportedGetParameterFlags(IDMContextServices* in_pContext, UInt32 in_iParameter, UInt32* out_pulParameterFlags)
        {
            return Global.ExportValue(out_pulParameterFlags, () => (UInt32)GetParameter(in_iParameter).Flags);
        }

        /// <summary>
        /// in_LocaleID is not consulted, so every locale gets the same description.
        /// </summary>
        unsafe public int ExportedGetParameterDescription(IDMContextServices* in_pContext, UInt32 in_iParameter, UInt32 in_LocaleID, int* io_pstrDescription)
        {
            return Global.ExportString(in_pContext, io_pstrDescription, () => GetParameter(in_iParameter).Description);
        }

        unsafe public int ExportedGetParameterDefaultValue(IDMContextServices* in_pContext, UInt32 in_iParameter, int* io_pstrDefaultValue)
        {
            return Global.ExportString(in_pContext, io_pstrDefaultValue, () => GetParameter(in_iParameter).DefaultValue);
        }

        unsafe public int ExportedGetParameterValueEnumeration(IDMContextServices* in_pContext, UInt32 in_iParameter, int* io_pstrValueEnumeration)
        {
            return Global.ExportString(in_pContext, io_pstrValueEnumeration, () => GetParameter(in_iParameter).ValueEnumeration);
        }

        /// <summary>
        /// The parsed value goes into the server's value handle; a refused value comes back as a
        /// failure HRESULT with the plug-in's message.
        /// </summary>
        unsafe public int ExportedParseParameterValue(IDMContextServices* in_pContext, UInt32 in_iParameter, int* in_pstrParameterStrValue, int io_pParameterMappedValue)
        {
            String text;
            // The server's string handle is read first; if that fails, its HRESULT is returned
            // before the plug-in's parser runs.
            int hr = IDMContextServices.GetString(in_pContext, in_pstrParameterStrValue, out text);
            if (hr < 0)
            {
                return hr;
            }
            Object result = null;
            // The lambda stores the parsed object in result so it outlives the helper call; it
            // goes into the value handle only if parsing succeeded.
            hr = Global.Export(() => result = ParseParameterValue((int)in_iParameter, text));
            return hr < 0 ? hr : IDMContextServices.SetValue(in_pContext, io_pParameterMappedValue, result);
        }

        unsafe public int ExportedGetMarginalRequirements(IDMContextServices* in_pContext, UInt32* out_pReq)
        {
            // The requirements go out as an unsigned integer, so the server receives the enum's
            // numeric value.
            return Global.ExportValue(out_pReq, () => (UInt32)GetMarginalRequirements());
        }

        unsafe public int ExportedGetCaseIDModelled(IDMContextServices* in_pContext, int* out_pfIsModelled)
        {
            return Global.ExportValue(out_pfIsModelled, () => GetCaseIdModeled() ? 1 : 0);
        }

        /// <summary>
        /// The attribute set is limited for validation: only the attributes' flags can be read.
        /// </summary>
        unsafe public int ExportedValidateAttributeSet(IDMContextServices* in_pContext, IDMAttributeSet* in_pAttributeSet)
        {
            // The wrapper is built and limited outside the Export helper, before any plug-in code
            // sees it.
            AttributeSet attributeSet = new AttributeSet(in_pAttributeSet);
            attributeSet.LimitForValidation();
            return Global.Export(() => ValidateAttributeSet(attributeSet));
        }

        unsafe public int ExportedGetSupportsPMML(IDMContextServices* in_pContext, int* out_pfSupportsPMML)
        {
            return Global.ExportValue(out_pfSupportsPMML, () => SupportsPMML() ? 1 : 0);
        }

        // ------------------ ICLR_DMAlgorithmFactory ------------------
        /// <summary>
        /// Creates the algorithm for a model and gives it the model services and the custom
        /// function table.
        /// </summary>
        unsafe int ICLR_DMAlgorithmFactory.ExportedCreateAlgorithm(IDMContextServices* in_pContext, IDMModelServices* in_pModelServices, out ICLR_DMAlgorithm out_pAlgorithm)
        {
            AlgorithmBase algorithm = null;
            // ModelServices is built before the helper runs and is given this metadata object.
            ModelServices model = new ModelServices(in_pModelServices, this);
            int hr = Global.Export(() =>
            {
                // The model services and the custom function table are attached right after
                // creation, before the object is handed to the server.
                algorithm = CreateAlgorithm(model);
                algorithm.SetModelServices(model);
                algorithm.CustomFunctions = GetCustomFunctions();
            });
            // Assigned whatever the lambda left, which is null if CreateAlgorithm did not return.
            out_pAlgorithm = algorithm;
            return hr;
        }

        // ------------------ ICLR_DMCustomFunctionInfo ------------------
        /// <summary>
        /// The [MiningFunction] methods of the class that [MiningAlgorithmClass] names, found once.
        /// </summary>
        internal CustomFunctionInfo[] GetCustomFunctions()
        {
            if (m_rgCustomFunctionInfo == null)
            {
                // Reads [MiningAlgorithmClass] from the concrete metadata class; without that
                // attribute there are no custom functions.
                MiningAlgorithmClassAttribute algorithmClass = (MiningAlgorithmClassAttribute)Attribute.GetCustomAttribute(GetType(), typeof(MiningAlgorithmClassAttribute));
                // The table is kept after the first call, so every later call returns the same
                // array and the custom function ids handed out by ExportedGetSupportedFunctions
                // stay tied to one order.
                m_rgCustomFunctionInfo = (algorithmClass == null) ? new CustomFunctionInfo[0] : CustomFunctionInfo.FindFunctions(algorithmClass.AlgorithmClass);
            }
            return m_rgCustomFunctionInfo;
        }

        private CustomFunctionInfo GetCustomFunction(int function)
        {
            // The server passes an id it received from ExportedGetSupportedFunctions; the lookup
            // is done by CustomFunctionInfo.Find over the kept table.
            return CustomFunctionInfo.Find(GetCustomFunctions(), function);
        }

        unsafe public int ExportedGetName(IDMContextServices* in_pContext, int in_Function, int* io_pstrName)
        {
            return Global.ExportString(in_pContext, io_pstrName, () => GetCustomFunction(in_Function).Name);
        }

        unsafe public int ExportedGetSignature(IDMContextServices* in_pContext, int in_Function, int* io_pstrSignature)
        {
            return Global.ExportString(in_pContext, io_pstrSignature, () => GetCustomFunction(in_Function).Signature);
        }

        unsafe public int ExportedGetReturnsTable(IDMContextServices* in_pContext, int in_Function, int* out_pfReturnsTable)
        {
            // As with the other flags, true goes out as 1 and false as 0.
            return Global.ExportValue(out_pfReturnsTable, () => GetCustomFunction(in_Function).ReturnsTable ? 1 : 0);
        }

        unsafe public int ExportedGetDescription(IDMContextServices* in_pContext, int in_Function, int* io_pstrDescription)
        {
            return Global.ExportString(in_pContext, io_pstrDescription, () => GetCustomFunction(in_Function).Description);
        }

        unsafe public int ExportedGetHelpFile(IDMContextServices* in_pContext, int in_Function, int* io_pstrHelpFile)
        {
            return Global.ExportString(in_pContext, io_pstrHelpFile, () => GetCustomFunction(in_Function).HelpFile);
        }

        unsafe public int ExportedGetHelpContext(IDMContextServices* in_pContext, int in_Function, int* io_pHelpContext)
        {
            return Global.ExportValue(io_pHelpContext, () => GetCustomFunction(in_Function).HelpContext);
        }

        unsafe public int ExportedGetNumParameters(IDMContextServices* in_pContext, int in_Function, UInt32* out_pcParameters)
        {
            return Global.ExportValue(out_pcParameters, () => (UInt32)GetCustomFunction(in_Function).ParametersCount);
        }

        unsafe public int ExportedGetNumFlags(IDMContextServices* in_pContext, int in_Function, UInt32* out_pcFlags)
        {
            return Global.ExportValue(out_pcFlags, () => (UInt32)GetCustomFunction(in_Function).FlagsCount);
        }

        unsafe public int ExportedGetParameterType(IDMContextServices* in_pContext, int in_Function, UInt32 in_iParameter, int* out_pType)
        {
            // A custom function's parameters and flags are addressed by their position within that
            // function.
            return Global.ExportValue(out_pType, () => GetCustomFunction(in_Function).GetParameter((int)in_iParameter).ParamType);
        }

        unsafe public int ExportedGetParameterDataType(IDMContextServices* in_pContext, int in_Function, UInt32 in_iParameter, UInt16* out_pDataType)
        {
            return Global.ExportValue(out_pDataType, () => GetCustomFunction(in_Function).GetParameter((int)in_iParameter).DataType);
        }

        unsafe public int ExportedGetParameterIsRequired(IDMContextServices* in_pContext, int in_Function, UInt32 in_iParameter, int* out_pfIsRequired)
        {
            return Global.ExportValue(out_pfIsRequired, () => GetCustomFunction(in_Function).GetParameter((int)in_iParameter).IsRequired ? 1 : 0);
        }

        unsafe public int ExportedGetFlagName(IDMContextServices* in_pContext, int in_Function, UInt32 in_iFlag, int* io_pstrName)
        {
            // The CustomFunctionInfo indexer selects the flag by position, and its Name is sent as
            // a string.
            return Global.ExportString(in_pContext, io_pstrName, () => GetCustomFunction(in_Function)[(int)in_iFlag].Name);
        }

        // ------------------ ICLR_SupportErrorInfo ------------------
        unsafe public int ExportedInterfaceSupportsErrorInfo(_GUID* riid)
        {
            // Handed to Global together with this object and the queried interface id.
            return Global.InterfaceSupportsErrorInfo(this, riid);
        }
    }
}

/*
 * Bridges the server's native algorithm interfaces to a managed plug-in. Each Exported method
 * takes raw pointers and handles from the server, wraps them in managed objects, and calls an
 * abstract or virtual member that the derived algorithm supplies. It then turns the result back
 * into native buffers, string handles and an HRESULT. ExportedInitialize builds the attribute set
 * and marginal statistics that later calls read, and SetModelServices must run before
 * ExportedInsertCases reads the model's metadata. Case data reaches the plug-in as a MiningCase
 * pointed at a DMCaseItr on the exported method's stack, so it is valid only during that call, and
 * plug-in exceptions leave as error codes through try blocks or the Global export helpers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    /// <summary>
    /// The main base class to derive the managed algorithm off.
    /// It wraps and exports the unmanaged dmalgo.h interface functions.
    /// </summary>
    ///
    public abstract partial class AlgorithmBase : ICLR_DMAlgorithm, ICLR_DMPersist, ICLR_DMDispatch,
                                          ICLR_DMClusteringAlgorithm, ICLR_SupportErrorInfo,
                                          IDisposable
    {
        /// <summary>
        /// Created in the constructor and kept until the object goes away; ExportedPrepareFunction
        /// switches its ExecuteForPrepare flag on only around a custom function call.
        /// </summary>
        private ContextServices m_context;
        /// <summary>
        /// Set by SetModelServices and null before that and after Dispose; ExportedInsertCases
        /// reads the algorithm metadata and its declared parameters from it.
        /// </summary>
        private ModelServices m_model;
        /// <summary>
        /// Built by ExportedInitialize from the server's marginal statistics and attribute set
        /// pointers.
        /// </summary>
        private MarginalStats m_marginalStats;
        /// <summary>
        /// Built by ExportedInitialize; ExportedPredict and GetAllFeatureSelectionInfo take the
        /// attribute count from it, so both need initialization first.
        /// </summary>
        private AttributeSet m_attrSet;
        /// <summary>
        /// Table that InvokeCustomFunction searches to map a server function id to the method to
        /// invoke.
        /// </summary>
        private CustomFunctionInfo[] m_rgCustomFunctionInfo;
        // for passing state information through to the navigator object
        private XmlWriter m_pmmlRecorder;
        /// <summary>
        /// Target stream of the recorder during ExportedRenderPMMLContent; its bytes become the
        /// returned PMML string, and ReleaseResources disposes it.
        /// </summary>
        private MemoryStream m_pmmlStream;
        /// <summary>
        /// Depth recorded by SavePMMLParsingState, starting at 0.
        /// </summary>
        private int m_pmmlSwitchDepth;

        /// <summary>
        /// The NotifyCaseInsertionsBegin, NotifyCaseInsertionsEnd, InsertCases
        /// functions of ICLR_DMAlgorithm interface
        /// </summary>
        /// <param name="caseSet">the PushCaseSet instance</param>
        /// <param name="trainingParameters">the training parameters</param>
        /// <returns> void </returns>
        protected abstract void InsertCases(PushCaseSet caseSet,
                                            MiningParameterCollection trainingParameters);

        /// <summary>
        /// The Predict function of ICLR_DMAlgorithm interface
        /// </summary>
        /// <param name="inputCase">an input case for prediction</param>
        /// <param name="predictionResult">the prediction result to fill in</param>
        /// <returns> void </returns>
        protected abstract void Predict(MiningCase inputCase, PredictionResult predictionResult);

        /// <summary>
        /// Called by wrapper code to get associated navigation services object
        /// </summary>
        /// <returns> object </returns>
        protected abstract AlgorithmNavigationBase GetNavigator([MarshalAs(UnmanagedType.U1)] bool forDMDimensionContent);

        /// <summary>
        /// Save the model content to the stream in the IPersistenceWriter
        /// </summary>
        /// <param name="writer">persistence writer object</param>
        protected abstract void SaveContent(PersistenceWriter writer);

        /// <summary>
        /// Load the model content from the stream of IPersistenceReader
        /// </summary>
        /// <param name="reader">persistence reader object</param>
        protected abstract void LoadContent(PersistenceReader reader);

        internal void SetModelServices (ModelServices model)
        {
            this.m_model = model;
        }

        internal CustomFunctionInfo[] CustomFunctions
        {
            set
            {
                this.m_rgCustomFunctionInfo = value;
            }
        }

        /// <summary>
        /// Gives the recorder, which is non-null only while ExportedRenderPMMLContent is running
        /// RenderPMMLContent.
        /// </summary>
        internal XmlWriter GetPMMLWriter ()
        {
            return this.m_pmmlRecorder;
        }

        internal void SavePMMLParsingState (int nDepth)
        {
            this.m_pmmlSwitchDepth = nDepth;
        }

        /// <summary>
        /// After construction only the context exists; the attribute set and marginal statistics
        /// wait for ExportedInitialize, the model for SetModelServices.
        /// </summary>
        protected AlgorithmBase ()
        {
            this.m_context = new ContextServices ();
            this.m_model = null;
            this.m_pmmlSwitchDepth = 0;
        }

        /// <summary>
        /// expose outside the model properites
        /// </summary>
        public ModelServices Model
        {
            get 
            { 
                return this.m_model; 
            }
        }
        public AttributeSet AttributeSet
        {
            get 
            { 
                return this.m_attrSet; 
            }
        }
        public MarginalStats MarginalStats
        {
            get 
            { 
                return this.m_marginalStats; 
            }
        }
        public ContextServices Context
        {
            get 
            { 
                return this.m_context; 
            }
        }

        /// <summary>
        /// The ICLR_DMAlgorithm interface wrapper functions
        /// </summary>
        public void ExportedUpdateMemoryEstimate(int in_lEstimateChange)
        {
            return ;
        }

        public int ExportedReservedMemoryEstimate()
        {
            return 0;
        }

        /// <summary>
        /// The following properties are to hold and set on the wrapper object,
        /// not on the algorithm object. These are about the parts of algorithm:
        /// training attributes, scalar attributes, marginal statistics, custom
        /// functions, model services, prediction input attributes etc..
        /// </summary>
        protected virtual void Initialize()
        {
            // Runs from ExportedInitialize after the attribute set and marginal statistics are
            // built, so an override can read both.
            return;
        }
        ///
        /// pure managed functions to be overriden by the derived class
        /// Contains some default implementations: most of data mining engine standard
        /// algorithms don't need to implement these
        protected virtual object GetTrainingParameterActualValue(int parameterOrdinal)
        {
            // The default null is passed on to the server as the parameter's value by
            // ExportedGetTrainingParameterActualValue.
            return null;
        }

        protected virtual String[] GetNodeIDsForCase(DrillThroughNodeFlags nodeFlags, long caseId, MiningCase inputCase, ulong maxNodes)
        {
            return null; // descendants can override to implement real functionality
        }

        /// <summary>
        /// The standard algorithms don't need the followings
        /// </summary>    
        [SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased")]
        protected virtual void RenderPMMLContent (PMMLWriter pmmlWriter)
        {
            // ExportedRenderPMMLContent calls this inside its export wrapper, so this default
            // reaches the server as an error code rather than an exception.
            throw new NotSupportedException ();
        }

        [SuppressMessage ("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased")]
        [SuppressMessage ("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes")]
        protected virtual void LoadPMMLContent(XmlElement algorithmContent)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The followings functions wrap the functions defined in 
        /// dmalgo.h interface of ICLR_DMClusteringAlgorithm,
        /// ICLR_DMAlgorithmNavigation.
        /// </summary>
        protected virtual ClusterMembershipInfo[] ClusterMembership(long caseId, MiningCase inputCase, String targetCluster)
        {
            throw new NotSupportedException();
        }

        protected virtual double CaseLikelihood(long caseId, MiningCase inputCase, [MarshalAs(UnmanagedType.U1)] bool normalized)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Feature selection related virtual functions    
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected virtual bool HasFeatureSelection()
        {
            // With false, ExportedHasFeatureSelection writes 0 to the server.
            return false;
        }

        protected virtual void GetAllFeatureSelectionInfo(
            out uint[] attributes, out AttributeFlags[] selectionFlags)
        {
            // Needs ExportedInitialize to have built m_attrSet. Attribute numbers are just 0 to
            // count-1, so with 3 attributes the arrays are [0, 1, 2] and three Input|Output flags.
            uint cAtt = this.m_attrSet.GetAttributeCount();
            attributes = new uint[cAtt];
            selectionFlags = new AttributeFlags[cAtt];

            for (uint iAtt = 0; iAtt < cAtt; ++iAtt)
            {
                attributes[iAtt] = iAtt;                                    // att number
                selectionFlags[iAtt] = AttributeFlags.Output |
                                       AttributeFlags.Input;                // default - both input/output
            }
        }

        protected virtual AttributeFlags GetAttributeFeatureSelectionInfo(uint attribute)
        {
            return AttributeFlags.Output | AttributeFlags.Input;  // default - both input/output
        }

        // -------------------- ICLR_DMAlgorithm ---------------------
        unsafe public int ExportedInitialize(IDMContextServices* in_pContext, IDMAttributeSet* in_pAttributeSet,
                                             IDMMarginalStat* in_pMarginalStat)
        {
            // Both wrappers are built before Initialize runs so that an override can already use
            // them.
            this.m_attrSet = new AttributeSet(in_pAttributeSet);
            this.m_marginalStats = new MarginalStats(in_pMarginalStat, in_pAttributeSet);
            return Global.Export(Initialize);
        }

        /// <summary>
        /// Each of the metadata's parameters is valued by the server or else by its default,
        /// parsed by the plug-in.
        /// </summary>
        unsafe public int ExportedInsertCases(IDMContextServices* in_pContext, IDMPushCaseSet* in_pCaseSet,
                                              uint in_ulParameters, int* in_rgParameterNames, int* in_rgParameterValues)
        {
            Int32 hr = 0;
            try
            {
                // Needs SetModelServices to have run; with a null model this dereference throws
                // and the catch below returns it as an error code.
                AlgorithmMetadataBase metadata = this.m_model.Metadata;
                MiningParameterCollection declared = metadata.GetParametersCollection();
                MiningParameterCollection trainingParameters = new MiningParameterCollection();
                // One training parameter per declared parameter, in declared order, whether or not
                // the server sent a value; server values whose names match no declared parameter
                // are dropped.
                for (int iParam = 0; iParam < declared.Count; iParam++)
                {
                    MiningParameter decl = declared[iParam];
                    // A fresh copy, so setting its value leaves the declared collection untouched.
                    MiningParameter param = new MiningParameter(decl.Name, decl.Description, decl.DefaultValue,
                                                                decl.ValueEnumeration, decl.IsRequired, decl.IsExposed, decl.Type);
                    Object value = null;
                    bool fGiven = false;
                    // Names compare ordinally and ignoring case, and the scan does not stop at a
                    // match, so if the server sends the same name twice the later value wins.
                    for (uint i = 0; i < in_ulParameters; i++)
                    {
                        if (String.Compare(Global.GetString(in_pContext, &in_rgParameterNames[i]), decl.Name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // A failing result makes Global.Check throw, which ends the whole call
                            // through the catch below.
                            Global.Check(IDMContextServices.GetValue(in_pContext, in_rgParameterValues[i], out value));
                            fGiven = true;
                        }
                    }
                    // Without a server value, the metadata parses the declared default by the
                    // parameter's ordinal.
                    param.SetParameterValue(fGiven ? value : metadata.ParseParameterValue(iParam, decl.DefaultValue));
                    trainingParameters.Add(param);
                }
                // The PushCaseSet wraps the server's case set pointer for this call only.
                InsertCases(new PushCaseSet(in_pCaseSet), trainingParameters);
            }
            catch (Exception e)
            {
                hr = Global.DMHRESULTFromException(e);
            }
            return hr;
        }

        unsafe public int ExportedPredict(IDMContextServices* in_pContext, uint in_Flags, IDMAttributeGroup* in_pPredAttGroup,
                                          int in_CaseID, uint in_ulInputAtts, DMInputAtt* in_rgInputAtts,
                                          uint in_ulMaxPredictions, uint in_ulMaxStates,
                                          DMPrediction** io_prgPredictions, uint* out_pcPredictions)
        {
            Int32 hr = 0;
            // The iterator is a stack local whose address the MiningCase keeps, so inputCase must
            // not be used after this method returns.
            DMCaseItr caseItr = new DMCaseItr((__MIDL___MIDL_itf_dmalgo_0000_0004*)in_rgInputAtts, in_ulInputAtts);
            try
            {
                PredictionResult predictionResult = new PredictionResult();
                // SetUp records flags and limits, sizes the prediction heap and checks the output
                // buffers; a failing result returns before Predict runs.
                hr = predictionResult.SetUp(in_Flags, in_pPredAttGroup, in_rgInputAtts, in_ulInputAtts, in_ulMaxPredictions,
                                            in_ulMaxStates, this.m_attrSet.GetAttributeCount(), io_prgPredictions, out_pcPredictions);
                if (hr < 0)
                {
                    return hr;
                }
                MiningCase inputCase = new MiningCase();
                inputCase.SetCaseIterator(&caseItr);
                // Predict adds predictions to the result; WriteResults then copies the kept ones
                // into the server's buffers.
                Predict(inputCase, predictionResult);
                predictionResult.WriteResults(in_pContext);
            }
            catch (Exception e)
            {
                hr = Global.DMHRESULTFromException(e);
            }
            return hr;
        }

        unsafe int ICLR_DMAlgorithm.ExportedGetNavigator(IDMContextServices* in_pContext, int in_fForDMDimensionContent,
                                               out ICLR_DMAlgorithmNavigation out_pNavigator)
        {
            AlgorithmNavigationBase navigator = null;
            int hr = Global.Export(() => navigator = GetNavigator(in_fForDMDimensionContent != 0));
            // If GetNavigator threw, navigator is still null and the server gets null along with
            // the error code.
            out_pNavigator = navigator;
            return hr;
        }

        /// <summary>
        /// The node ids go back as string handles, no more than the server asks for.
        /// </summary>
        unsafe public int ExportedGetNodeIDsForCase(IDMContextServices* in_pContext, int in_NodeFlags, int in_CaseID,
                                                    uint in_ulCaseValues, __MIDL___MIDL_itf_dmalgo_0000_0004* in_rgValues,
                                                    uint in_ulMaxNodeIDs, int** out_prgNodeIDs, uint* out_pcNodeIDs)
        {
            DMCaseItr caseItr = new DMCaseItr(in_rgValues, in_ulCaseValues);
            MiningCase inputCase = new MiningCase();
            inputCase.SetCaseIterator(&caseItr);
            String[] nodeIds = null;
            // A null list from the plug-in becomes an empty one, so the server then gets a zero
            // count.
            int hr = Global.Export(() => nodeIds = GetNodeIDsForCase((DrillThroughNodeFlags)in_NodeFlags, in_CaseID, inputCase, in_ulMaxNodeIDs) ?? new String[0]);
            if (hr < 0)
            {
                return hr;
            }
            // Cut to the server's limit: 5 ids with in_ulMaxNodeIDs 3 give handles for the first 3
            // only.
            int[] handles = new int[Math.Min((uint)nodeIds.Length, in_ulMaxNodeIDs)];
            for (int i = 0; i < handles.Length; i++)
            {
                // Each id becomes a string handle created in the server's context.
                handles[i] = Global.NewString(in_pContext, nodeIds[i]);
            }
            *out_prgNodeIDs = Global.AllocArray(handles);
            *out_pcNodeIDs = (uint)handles.Length;
            return hr;
        }

        unsafe public int ExportedGetTrainingParameterActualValue(IDMContextServices* in_pContext, uint in_iParameter, int io_pParameterValue)
        {
            Object value = null;
            int hr = Global.Export(() => value = GetTrainingParameterActualValue((int)in_iParameter));
            // The value goes to the server only when the call succeeded; otherwise the error code
            // is returned unchanged.
            return (hr < 0) ? hr : IDMContextServices.SetValue(in_pContext, io_pParameterValue, value);
        }

        unsafe public int ExportedHasFeatureSelection(IDMContextServices* in_pContext, int* out_pfHasFeatureSelection)
        {
            // The bool is passed on as 1 or 0.
            return Global.ExportValue(out_pfHasFeatureSelection, () => HasFeatureSelection() ? 1 : 0);
        }

        unsafe public int ExportedGetAllFeatureSelectionInfo(IDMContextServices* in_pContext, uint* out_pcAttributes,
                                                             uint** out_prgAttributes, int** out_prgFlags)
        {
            uint[] attributes = null;
            AttributeFlags[] selectionFlags = null;
            int hr = Global.Export(() => GetAllFeatureSelectionInfo(out attributes, out selectionFlags));
            if (hr < 0)
            {
                return hr;
            }
            *out_prgAttributes = Global.AllocArray(attributes);
            *out_prgFlags = Global.AllocArray(Array.ConvertAll(selectionFlags, f => (int)f));
            *out_pcAttributes = (uint)attributes.Length;
            return hr;
        }

        unsafe public int ExportedGetAttributeFeatureSelectionInfo(IDMContextServices* in_pContext, uint in_iAttribute, int* out_pFlags)
        {
            return Global.ExportValue(out_pFlags, () => (int)GetAttributeFeatureSelectionInfo(in_iAttribute));
        }

        /// <summary>
        /// The plug-in writes its PMML through the recorder, which the server gets as one string.
        /// </summary>
        unsafe public int ExportedRenderPMMLContent(IDMContextServices* in_pContext, int* io_pstrPMML)
        {
            return Global.ExportString(in_pContext, io_pstrPMML, () =>
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                // Fragment conformance lets the plug-in write several top-level elements, or none,
                // without a single root.
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                // UTF-8 without a byte-order mark, so the decoded string does not begin with a BOM
                // character.
                settings.Encoding = new UTF8Encoding(false);
                this.m_pmmlStream = new MemoryStream();
                // The recorder is set only while RenderPMMLContent runs, which is when
                // GetPMMLWriter returns it; leaving the using block flushes it before the stream
                // is read.
                using (this.m_pmmlRecorder = XmlWriter.Create(this.m_pmmlStream, settings))
                {
                    RenderPMMLContent(new PMMLWriter(this));
                }
                this.m_pmmlRecorder = null;
                // The bytes are decoded with the same UTF-8 encoding the writer used.
                return Encoding.UTF8.GetString(this.m_pmmlStream.ToArray());
            });
        }

        unsafe public int ExportedLoadPMMLContent(IDMContextServices* in_pContext, int* in_pstrPMML)
        {
            String pmml;
            // The string handle is read first; if that fails its code is returned and no parsing
            // happens.
            int hr = IDMContextServices.GetString(in_pContext, in_pstrPMML, out pmml);
            return (hr < 0) ? hr : Global.Export(() =>
            {
                XmlDocument document = new XmlDocument();
                // LoadXml needs well-formed XML with a single root, and that root element is what
                // LoadPMMLContent receives.
                document.LoadXml(pmml);
                LoadPMMLContent(document.DocumentElement);
            });
        }

        // -------------------- ICLR_DMPersist ---------------------
        unsafe public int ExportedLoad(IDMContextServices* in_pContext, IDMPersistenceReader* in_pReader)
        {
            // The reader wraps the server's pointer for this call only; ExportedSave does the same
            // with the writer.
            PersistenceReader reader = new PersistenceReader(in_pReader);
            return Global.Export(() => LoadContent(reader));
        }

        unsafe public int ExportedSave(IDMContextServices* in_pContext, IDMPersistenceWriter* in_pWriter)
        {
            PersistenceWriter writer = new PersistenceWriter(in_pWriter);
            return Global.Export(() => SaveContent(writer));
        }

        // -------------------- ICLR_DMDispatch ---------------------
        /// <summary>
        /// The function runs with ExecuteForPrepare set; a table result's columns describe the
        /// rowset it will return.
        /// </summary>
        unsafe public int ExportedPrepareFunction(IDMContextServices* in_pContext, int in_Function, uint in_ulFlags, uint* in_rgFlags,
                                                  uint in_ulParams, int* in_rgParams,
                                                  _DM_COLUMN_INFO** out_prgColumnInfo, uint* out_pulColumnInfo)
        {
            Object result;
            // The flag is on only around this call; InvokeCustomFunction catches every exception
            // and returns a code, so the reset below always runs.
            this.m_context.ExecuteForPrepare = true;
            // Prepare has no case: case id 0 and a null iterator, which InvokeCustomFunction
            // replaces with an empty one.
            int hr = InvokeCustomFunction(in_pContext, in_Function, 0, null, in_ulFlags, in_rgFlags, in_ulParams, in_rgParams, out result);
            this.m_context.ExecuteForPrepare = false;
            if (hr < 0)
            {
                return hr;
            }
            DataTable table = result as DataTable;
            // A scalar or null result gives zero columns; a DataTable with 3 columns gives 3
            // entries, each with a name handle and a type from CustomFunctionInfo.VarType.
            _DM_COLUMN_INFO[] columns = new _DM_COLUMN_INFO[(table == null) ? 0 : table.Columns.Count];
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i].Name = Global.NewString(in_pContext, table.Columns[i].ColumnName);
                columns[i].DataType = CustomFunctionInfo.VarType(table.Columns[i].DataType);
            }
            *out_prgColumnInfo = Global.AllocArray(columns);
            *out_pulColumnInfo = (uint)columns.Length;
            return hr;
        }

        /// <summary>
        /// A scalar result goes into the result handle; a table result as a cursor over its rows.
        /// </summary>
        unsafe public int ExportedInvokeFunction(IDMContextServices* in_pContext, int in_Function, int in_CaseID, uint in_ulCaseValues,
                                                 __MIDL___MIDL_itf_dmalgo_0000_0004* in_rgValues, uint in_ulFlags, uint* in_rgFlags,
                                                 uint in_ulParams, int* in_rgParams, int io_pResult)
        {
            DMCaseItr caseItr = new DMCaseItr(in_rgValues, in_ulCaseValues);
            Object result;
            int hr = InvokeCustomFunction(in_pContext, in_Function, in_CaseID, &caseItr, in_ulFlags, in_rgFlags, in_ulParams, in_rgParams, out result);
            if (hr < 0)
            {
                return hr;
            }
            DataTable table = result as DataTable;
            // A DataTable is wrapped as an InternalTableResult so the server gets a cursor over
            // its rows; any other value, null included, is set directly.
            return IDMContextServices.SetValue(in_pContext, io_pResult, (table == null) ? result : new InternalTableResult(table));
        }

        /// <summary>
        /// The arguments follow the function's usage list: parameters from the server's values
        /// converted to their types, the current case, and each flag as whether the server set it.
        /// </summary>
        unsafe private int InvokeCustomFunction(IDMContextServices* in_pContext, int in_Function, int in_CaseID, DMCaseItr* in_pCaseItr,
                                                uint in_ulFlags, uint* in_rgFlags, uint in_ulParams, int* in_rgParams, out Object result)
        {
            // Stays null on every failure path.
            result = null;
            try
            {
                // Looks up the server's function id in the table set through CustomFunctions.
                CustomFunctionInfo info = CustomFunctionInfo.Find(this.m_rgCustomFunctionInfo, in_Function);
                MiningCase currentCase = new MiningCase();
                // Used when the caller passes no iterator, so the function's case argument then
                // has zero values.
                DMCaseItr emptyItr = new DMCaseItr(null, 0);
                currentCase.SetCaseIterator((in_pCaseItr != null) ? in_pCaseItr : &emptyItr);
                // One argument per usage entry: a positive entry k takes server parameter k-1,
                // zero takes the current case, and a negative entry u tells whether flag -1-u was
                // set.
                Object[] args = new Object[info.m_rgUsageTypes.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    int usage = info.m_rgUsageTypes[i];
                    if (usage > 0)
                    {
                        Type type = info.GetParameter(usage - 1).ManagedType;
                        Object value = null;
                        // A usage beyond the parameters the server sent leaves the argument null,
                        // e.g. usage 3 when only 2 parameters came.
                        if (usage <= in_ulParams)
                        {
                            Global.Check(IDMContextServices.GetValue(in_pContext, in_rgParams[usage - 1], out value));
                        }
                        // Null and Object-typed arguments pass unconverted; others go through
                        // Convert.ChangeType with the invariant culture, so a string "1.5" for a
                        // double parameter parses with a period as the decimal separator.
                        args[i] = (value == null || type == typeof(Object)) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    }
                    else if (usage == 0)
                    {
                        args[i] = currentCase;
                    }
                    else
                    {
                        bool fSet = false;
                        for (uint iFlag = 0; iFlag < in_ulFlags; iFlag++)
                        {
                            // Usage -1 tests for flag 0 and usage -3 for flag 2; the argument is
                            // true if any of the server's flags equals that number.
                            fSet |= (in_rgFlags[iFlag] == (uint)(-1 - usage));
                        }
                        args[i] = fSet;
                    }
                }
                // Reflection call on this instance; exceptions thrown inside the method arrive
                // wrapped in TargetInvocationException.
                result = info.Info.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                // Unwrapped so the error code comes from the plug-in's own exception.
                return Global.DMHRESULTFromException(e.InnerException);
            }
            catch (Exception e)
            {
                return Global.DMHRESULTFromException(e);
            }
            return 0;
        }

        // -------------------- ICLR_DMClusteringAlgorithm ---------------------
        /// <summary>
        /// At most in_ulMaxClusters memberships go back; captions and node names as string handles.
        /// </summary>
        unsafe public int ExportedClusterMembership(IDMContextServices* in_pContext, uint in_Flags, int* in_strClusterCaption, int in_CaseID,
                                                    uint in_ulCaseValues, __MIDL___MIDL_itf_dmalgo_0000_0004* in_rgValues, uint in_ulMaxClusters,
                                                    __MIDL___MIDL_itf_dmalgo_0218_0001** io_prgClusters, uint* out_pulClusters)
        {
            DMCaseItr caseItr = new DMCaseItr(in_rgValues, in_ulCaseValues);
            MiningCase inputCase = new MiningCase();
            inputCase.SetCaseIterator(&caseItr);
            String caption = null;
            // A null caption pointer reaches the plug-in as a null targetCluster.
            if (in_strClusterCaption != null)
            {
                int hrCaption = IDMContextServices.GetString(in_pContext, in_strClusterCaption, out caption);
                if (hrCaption < 0)
                {
                    return hrCaption;
                }
            }
            ClusterMembershipInfo[] memberships = null;
            // A null array from the plug-in becomes an empty one, giving the server a zero count.
            int hr = Global.Export(() => memberships = ClusterMembership(in_CaseID, inputCase, caption) ?? new ClusterMembershipInfo[0]);
            if (hr < 0)
            {
                return hr;
            }
            // Cut to in_ulMaxClusters: 4 memberships with a limit of 2 return the first 2.
            __MIDL___MIDL_itf_dmalgo_0218_0001[] clusters = new __MIDL___MIDL_itf_dmalgo_0218_0001[Math.Min((uint)memberships.Length, in_ulMaxClusters)];
            for (int i = 0; i < clusters.Length; i++)
            {
                clusters[i].ClusterId = memberships[i].ClusterId;
                // Caption and node name become string handles in the server's context.
                clusters[i].Caption = Global.NewString(in_pContext, memberships[i].Caption);
                clusters[i].NodeUniqueName = Global.NewString(in_pContext, memberships[i].NodeUniqueName);
                clusters[i].Distance = memberships[i].Distance;
                clusters[i].Membership = memberships[i].Membership;
            }
            *io_prgClusters = Global.AllocArray(clusters);
            *out_pulClusters = (uint)clusters.Length;
            return hr;
        }

        /// <summary>
        /// Flag 1 asks for the normalized likelihood.
        /// </summary>
        unsafe public int ExportedCaseLikelihood(IDMContextServices* in_pContext, uint in_Flags, int in_CaseID, uint in_ulCaseValues,
                                                 __MIDL___MIDL_itf_dmalgo_0000_0004* in_rgValues, double* out_pdblCaseLikelihood)
        {
            DMCaseItr caseItr = new DMCaseItr(in_rgValues, in_ulCaseValues);
            MiningCase inputCase = new MiningCase();
            inputCase.SetCaseIterator(&caseItr);
            // Only bit 0 is read: flags 1 and 3 both ask for the normalized value, flags 2 does
            // not.
            return Global.ExportValue(out_pdblCaseLikelihood, () => CaseLikelihood(in_CaseID, inputCase, (in_Flags & 1) != 0));
        }

        // -------------------- ICLR_SupportErrorInfo ---------------------
        unsafe public int ExportedInterfaceSupportsErrorInfo(_GUID* riid)
        {
            return Global.InterfaceSupportsErrorInfo(this, riid);
        }

        /// <summary>
        /// Drops the server's objects and the PMML recorder.
        /// </summary>
        private void ReleaseResources()
        {
            // Disposes and clears the PMML recorder and stream when either is still held.
            if (this.m_pmmlRecorder != null)
            {
                ((IDisposable)this.m_pmmlRecorder).Dispose();
                this.m_pmmlRecorder = null;
            }
            if (this.m_pmmlStream != null)
            {
                this.m_pmmlStream.Dispose();
                this.m_pmmlStream = null;
            }
            // Only references are dropped here; the context is kept.
            this.m_attrSet = null;
            this.m_marginalStats = null;
            this.m_model = null;
            this.m_rgCustomFunctionInfo = null;
        }

        // -------------------- Dispose interface ---------------------
        protected virtual void Dispose(
            [MarshalAs(UnmanagedType.U1)]
            bool disposing)
        {
            // With false nothing is released.
            if (disposing)
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            // Finalization is suppressed after the managed cleanup.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

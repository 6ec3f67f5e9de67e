using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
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
        /// Created once in the constructor and never replaced, so Context is never null for the
        /// algorithm's lifetime.
        /// </summary>
        private ContextServices m_context;
        /// <summary>
        /// Null until SetModelServices is called; derived code reading Model before then sees null.
        /// </summary>
        private ModelServices m_model;
        private MarginalStats m_marginalStats;
        /// <summary>
        /// Read by GetAllFeatureSelectionInfo, which fails if this is still null when feature
        /// selection is queried.
        /// </summary>
        private AttributeSet m_attrSet;
        private CustomFunctionInfo[] m_rgCustomFunctionInfo;
        // for passing state information through to the navigator object
        private XmlWriter m_pmmlRecorder;
        /// <summary>
        /// Holds PMML state that is passed through to the navigator object.
        /// </summary>
        private MemoryStream m_pmmlStream;
        /// <summary>
        /// Depth recorded by SavePMMLParsingState; it starts at zero.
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

        /// <summary>
        /// The wrapper injects the model services after construction instead of through the
        /// constructor.
        /// </summary>
        internal void SetModelServices (ModelServices model)
        {
            this.m_model = model;
        }

        /// <summary>
        /// Write-only: the wrapper supplies the custom function table and it is never read back
        /// through this property.
        /// </summary>
        internal CustomFunctionInfo[] CustomFunctions
        {
            set
            {
                this.m_rgCustomFunctionInfo = value;
            }
        }

        internal XmlWriter GetPMMLWriter ()
        {
            return this.m_pmmlRecorder;
        }

        /// <summary>
        /// Stores the PMML reader depth so parsing can switch from the wrapper to the algorithm at
        /// that level.
        /// </summary>
        internal void SavePMMLParsingState (int nDepth)
        {
            this.m_pmmlSwitchDepth = nDepth;
        }

        /// <summary>
        /// Model services are not known when the algorithm is constructed and are set later through
        /// SetModelServices.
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
            // Memory estimate changes are accepted and ignored.
            return ;
        }

        public int ExportedReservedMemoryEstimate()
        {
            // No memory is reported as reserved by default.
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
            return;
        }
        ///
        /// pure managed functions to be overriden by the derived class
        /// Contains some default implementations: most of data mining engine standard
        /// algorithms don't need to implement these
        protected virtual object GetTrainingParameterActualValue(int parameterOrdinal)
        {
            // Null by default, meaning no actual value is reported for the parameter.
            return null;
        }

        protected virtual String[] GetNodeIDsForCase(DrillThroughNodeFlags nodeFlags, long caseId, MiningCase inputCase, ulong maxNodes)
        {
            // Null means no nodes are reported for the case.
            return null; // descendants can override to implement real functionality
        }

        /// <summary>
        /// The standard algorithms don't need the followings
        /// </summary>    
        [SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased")]
        protected virtual void RenderPMMLContent (PMMLWriter pmmlWriter)
        {
            // Derived classes that do not override this cannot render PMML content.
            throw new NotSupportedException ();
        }

        [SuppressMessage ("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased")]
        [SuppressMessage ("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes")]
        protected virtual void LoadPMMLContent(XmlElement algorithmContent)
        {
            // Derived classes that do not override this cannot load PMML content.
            throw new NotSupportedException();
        }

        /// <summary>
        /// The followings functions wrap the functions defined in 
        /// dmalgo.h interface of ICLR_DMClusteringAlgorithm,
        /// ICLR_DMAlgorithmNavigation.
        /// </summary>
        protected virtual ClusterMembershipInfo[] ClusterMembership(long caseId, MiningCase inputCase, String targetCluster)
        {
            // Only clustering algorithms need to override this; the default throws.
            throw new NotSupportedException();
        }

        protected virtual double CaseLikelihood(long caseId, MiningCase inputCase, [MarshalAs(UnmanagedType.U1)] bool normalized)
        {
            // Only algorithms that can score case likelihood need to override this; the default
            // throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Feature selection related virtual functions    
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected virtual bool HasFeatureSelection()
        {
            // With false, every attribute is treated as both input and output, matching the two
            // defaults below.
            return false;
        }

        protected virtual void GetAllFeatureSelectionInfo(
            out uint[] attributes, out AttributeFlags[] selectionFlags)
        {
            // Attribute ordinals are dense from 0 to count - 1, so each index doubles as the
            // attribute number; a count of zero gives two empty arrays.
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

        // -------------------- Dispose interface ---------------------
        protected virtual void Dispose(
            [MarshalAs(UnmanagedType.U1)]
            bool disposing)
        {
            // Resources are released only on an explicit Dispose, never from a finalizer path.
            if (disposing)
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because ReleaseResources has already run.
            GC.SuppressFinalize(this);
        }
    }
}

/*
 * Declares COM interfaces imported by identifier and the public enums that describe mining
 * attributes, columns, nodes and functions. Each interface method returns its int status directly
 * and passes native structures through raw pointers, so the interfaces need an unsafe context. The
 * enums give every member an explicit value, so declaration order never changes a value.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security;
using System.Management;
using Microsoft.SqlServer.DataMining.PluginAlgorithms;

/// <summary>
/// ComImport with a Guid binds the interface to an existing COM identity. InterfaceIsIUnknown makes
/// the slot layout follow declaration order, so methods must not be reordered, inserted or removed.
/// </summary>
[ComImport]
[Guid("81C85EBE-1504-4e00-93E4-7DE82828FB2C")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[SuppressUnmanagedCodeSecurity]
internal interface ICLR_DMDispatch
{
    /// <summary>
    /// PreserveSig hands back the raw int status instead of turning failures into exceptions, so
    /// callers must check it. Results come back by writing through the column-info array pointer
    /// and the count pointer.
    /// </summary>
    [PreserveSig]
    unsafe int ExportedPrepareFunction
    (
        IDMContextServices* in_pContext,
        int in_Function,
        uint in_ulFlags,
        uint* in_rgFlags,
        uint in_ulParams,
        int* in_rgParams,
        //out
        _DM_COLUMN_INFO** out_prgColumnInfo,
        uint* out_pulColumnInfo
    );

    /// <summary>
    /// Also returns its status unchanged; case values arrive as a pointer to native structures
    /// alongside flag and parameter arrays.
    /// </summary>
    [PreserveSig]
    unsafe int ExportedInvokeFunction
    (
        IDMContextServices* in_pContext,
        int in_Function,
        int in_CaseID,
        uint in_ulCaseValues,
        __MIDL___MIDL_itf_dmalgo_0000_0004* in_rgValues,
        uint in_ulFlags,
        uint* in_rgFlags,
        uint in_ulParams,
        int* in_rgParams,
        // out
        int io_pResult
    );

}

[ComImport]
[Guid("23A9D454-5B2C-4862-963F-A72231D1F58E")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[SuppressUnmanagedCodeSecurity]
internal interface ICLR_DMTableResult
{
    /// <summary>
    /// The column count is written through the pointer; the int return is only the status.
    /// </summary>
    [PreserveSig]
    unsafe int ExportedGetColumnCount
    (
        // out
        uint* out_pulColumnInfo
    );

    [PreserveSig]
    int ExportedStart();

    [PreserveSig]
    int ExportedMoveToNextRow( );


    /// <summary>
    /// The column is chosen by the unsigned index in_iColumn and read with the supplied context
    /// services.
    /// </summary>
    [PreserveSig]
    unsafe int ExportedGetColumnValue
    (
        IDMContextServices* in_pContext,
        uint in_iColumn,
        // io
        int io_pColumnValue
    );
}


[ComImport]
[Guid("CF22ECB5-25B3-4ffa-8FE0-224B0BB03281")]
[SuppressUnmanagedCodeSecurity]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface ICLR_DMPersist
{
    /// <summary>
    /// Load and Save form a pair, one reading through a persistence reader and one writing through
    /// a persistence writer, each with the context services.
    /// </summary>
    [PreserveSig]
    unsafe int ExportedLoad
    (
        IDMContextServices* in_pContext,
        IDMPersistenceReader* in_pReader
    );

    [PreserveSig]
    unsafe int ExportedSave
    (
        IDMContextServices* in_pContext,
        IDMPersistenceWriter* in_pWriter
    );
}

[ComImport]
[Guid("DF0B3D60-548F-101B-8E65-08002B2BD119")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[SuppressUnmanagedCodeSecurity]
internal interface ICLR_SupportErrorInfo
{
    /// <summary>
    /// The interface identifier arrives as a pointer to a native GUID structure, and the answer is
    /// given only through the int return.
    /// </summary>
    [PreserveSig]
    unsafe int ExportedInterfaceSupportsErrorInfo([In] _GUID* riid);
}

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    /// <summary>
    /// Every member except None is a distinct power of two, so members combine with bitwise OR; for
    /// example Input | Discrete is 512 | 2 = 514. Bits 16, 2^21 and 2^22 have no member.
    /// </summary>
    [System.Flags]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
    public enum AttributeFlags : int {
        Binary = 4,
        Custom = 8388608,
        StdDev = 1048576,
        Variance = 524288,
        ProbabilityStdDev = 262144,
        ProbabilityVariance = 131072,
        Support = 65536,
        Probability = 32768,
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly")]
        Regressor = 16384,
        Case = 2048,
        Output = 1024,
        Input = 512,
        Discretized = 256,
        Cyclical = 128,
        Ordered = 64,
        Uniform = 32,
        Normal = 8,
        Discrete = 2,
        Continuous = 1,
        None = 0,
        /// <summary>
        /// Sequence and Time are declared after None, but their explicit values 4096 and 8192 still
        /// fall between Case and Regressor.
        /// </summary>
        Sequence = 4096,
        Time = 8192,
    }
    /// <summary>
    /// Has no Flags attribute, so its two values 0 and 1 are meant as alternatives rather than
    /// combined bits.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
    public enum DrillThroughNodeFlags : int {
        DimensionContent = 1,
        Content = 0,
    }
    public interface ICaseProcessor {
        void ProcessCase(long caseId, MiningCase inputCase);
    }
    /// <summary>
    /// AllStats equals OutputStats | InputStats, which is 4 | 2 = 6, so testing either bit against
    /// AllStats succeeds.
    /// </summary>
    [System.Flags]
    public enum MarginalRequirements : int {
        AllStats = 6,
        OutputStats = 4,
        InputStats = 2,
        None = 0,
    }
    /// <summary>
    /// No member has the value 1, and Binary takes 18 after ProbabilityStdDev at 17.
    /// </summary>
    public enum MiningColumnContent : int {
        ProbabilityStdDev = 17,
        ProbabilityVariance = 16,
        Support = 15,
        StdDev = 14,
        Variance = 13,
        Probability = 12,
        KeyTime = 11,
        NestedTable = 8,
        Cyclical = 7,
        Ordered = 6,
        SequenceTime = 5,
        Discretized = 4,
        Continuous = 3,
        Discrete = 2,
        None = 0,
        KeySequence = 10,
        Key = 9,
        Binary = 18,
    }
    /// <summary>
    /// Shares the Low = 0, Medium = 1, High = 2 scale used by the complexity and scaling enums
    /// below.
    /// </summary>
    public enum MiningExpectedQuality : int {
        High = 2,
        Medium = 1,
        Low = 0,
    }
    /// <summary>
    /// Invalid is -1, below Null at 0, and CustomBase starts a separate range at 10000.
    /// </summary>
    public enum MiningModelingFlag : int {
        Binary = 1,
        CustomBase = 10000,
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly")]
        Regressor = 4,
        NotNull = 2,
        Null = 0,
        Invalid = -1,
    }
    public enum MiningPredictionComplexity : int {
        High = 2,
        Medium = 1,
        Low = 0,
    }
    public enum MiningScaling : int {
        High = 2,
        Medium = 1,
        Low = 0,
    }
    public enum MiningTrainingComplexity : int {
        High = 2,
        Medium = 1,
        Low = 0,
    }
    /// <summary>
    /// PreRenderedString is the only negative value at -1; AutoDetect is 0.
    /// </summary>
    public enum MiningValueType : int {
        Other = 12,
        Intercept = 11,
        NodeUniqueName = 10,
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly")]
        RegressorStatistics = 9,
        ScoreGain = 8,
        Coefficient = 7,
        Discretized = 5,
        Discrete = 4,
        Continuous = 3,
        Existing = 2,
        AutoDetect = 0,
        PreRenderedString = -1,
        Boolean = 6,
        Missing = 1,
    }
    /// <summary>
    /// Apart from None, the values run without gaps from ConditionXml at 5635 to ShortCaption at
    /// 5644.
    /// </summary>
    public enum NodeProperty : int {
        ShortCaption = 5644,
        Score = 5643,
        Description = 5642,
        ModelColumnName = 5641,
        Support = 5640,
        Caption = 5639,
        MarginalProbability = 5638,
        Probability = 5637,
        RuleXml = 5636,
        ConditionXml = 5635,
        None = 0,
    }
    /// <summary>
    /// The value 12 has no member, and CustomBase at 1000 sits well above the highest built-in type
    /// at 26.
    /// </summary>
    public enum NodeType : int {
        CustomBase = 1000,
        NaiveBayesMarginalStatNode = 26,
        RegressionTreeRoot = 25,
        NNetMarginalNode = 24,
        NNetOutputNode = 23,
        NNetHiddenNode = 22,
        NNetInputNode = 21,
        NNetOutputLayer = 20,
        NNetHiddenLayer = 19,
        NNetInputLayer = 18,
        NNetSubNetwork = 17,
        TSTree = 16,
        TimeSeries = 15,
        Transition = 14,
        InputAttributeState = 11,
        InputAttribute = 10,
        PredictableAttribute = 9,
        AssociationRule = 8,
        ItemSet = 7,
        Unknown = 6,
        Cluster = 5,
        Distribution = 4,
        Interior = 3,
        Tree = 2,
        Model = 1,
        None = 0,
        Sequence = 13,
    }
    public enum PlugInServiceType : int {
        ServiceTypeSequence = 5,
        ServiceTypeDensityEstimate = 4,
        ServiceTypeAssociation = 3,
        ServiceTypeClustering = 2,
        ServiceTypeClassification = 1,
        ServiceTypeOther = 0,
    }
    /// <summary>
    /// The built-in functions cover every value from 0 to 38 without gaps, Invalid is -1, and
    /// CustomFunctionBase starts a separate range at 10000.
    /// </summary>
    public enum SupportedFunction : int {
        CustomFunctionBase = 10000,
        PredictCaseLikelihood = 38,
        Lag = 37,
        DDistance = 36,
        DTime = 35,
        DSequence = 34,
        DNodeId = 33,
        DVariance = 32,
        DSupport = 31,
        DStdDev = 30,
        DAdjustedProbability = 29,
        DProbability = 28,
        DCluster = 27,
        IsDescendent = 26,
        IsInNode = 25,
        PredictNodeId = 24,
        RangeMax = 23,
        RangeMin = 22,
        RangeMid = 21,
        BottomPercent = 20,
        TopPercent = 19,
        BottomSum = 18,
        TopSum = 17,
        BottomCount = 16,
        TopCount = 15,
        ClusterPredictHistogram = 14,
        PredictHistogram = 13,
        ClusterProbability = 12,
        ClusterDistance = 11,
        Cluster = 10,
        PredictAdjustedProbability = 9,
        PredictProbability = 8,
        PredictStdDev = 7,
        PredictVariance = 6,
        PredictSupport = 5,
        PredictTimeSeries = 4,
        PredictSequence = 3,
        PredictAssociation = 2,
        PredictTable = 1,
        PredictScalar = 0,
        Invalid = -1,
    }
}

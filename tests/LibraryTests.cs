using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.DataMining.PluginAlgorithms;
using Xunit;

/// <summary>
/// The library's rules and its jobs for any plug-in, through the exports as the server calls them.
/// </summary>
public unsafe class LibraryTests
{
    /// <summary>
    /// Passed to every LoadPlugin call, so trace and progress output lands here; xUnit builds a new
    /// class instance per test, so each test starts with an empty writer.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    /// <summary>The test plug-in, initialized on cases with a continuous X and discrete Y and Z.</summary>
    AnalysisServer.Model Model()
    {
        string cases = Path.GetTempFileName();
        // A header row, then two cases: X takes 1.5 and 2.5, while Y and Z hold letters.
        File.WriteAllText(cases, "X,Y,Z\n1.5,a,b\n2.5,c,d\n");
        AnalysisServer.Model m = AnalysisServer.LoadPlugin(typeof(TestMetadata).Assembly.Location, output);
        AnalysisServer.LoadCases(m, cases, "Y");
        return m;
    }

    /// <summary>
    /// A one-value case: attribute 0 holding a double, encoded by the Double helper.
    /// </summary>
    static __MIDL___MIDL_itf_dmalgo_0000_0004[] Values(double x)
    {
        return new[] { __MIDL___MIDL_itf_dmalgo_0000_0004.Double(0, x) };
    }

    [Fact]
    public void ErrorsReachTheServerAsHResultsWithTheirText()
    {
        // An engine exception keeps its own HRESULT, while a plain exception maps to its default
        // HResult and its message becomes the error text.
        Assert.Equal(unchecked((int)0x8007000E), Global.DMHRESULTFromException(new DMEngineException(unchecked((int)0x8007000E))));
        Assert.Equal(new Exception().HResult, Global.DMHRESULTFromException(new Exception("boom")));
        // GetErrorInfo clears the slot, so this reads "boom" exactly once.
        Assert.Equal("boom", DMErrorInfo.GetErrorInfo());

        // a hook the SVM plug-in does not override answers with its NotSupportedException
        AnalysisServer.Model svm = AnalysisServer.LoadPlugin(typeof(Caldeto.Datamining.Metadata).Assembly.Location, output);
        ICLR_DMClusteringAlgorithm algorithm = (ICLR_DMClusteringAlgorithm)AnalysisServer.CreateAlgorithm(svm);
        double likelihood;
        // Null values and zero counts are enough here, because the hook fails before it uses them.
        Assert.Equal(new NotSupportedException().HResult, algorithm.ExportedCaseLikelihood(svm.Ctx, 0, 0, 0, null, &likelihood));
        Assert.Equal(new NotSupportedException().Message, DMErrorInfo.GetErrorInfo());
    }

    [Fact]
    public void ParametersHaveTypeNamesAndAreFoundByName()
    {
        MiningParameterCollection parameters = new MiningParameterCollection();
        parameters.Add(new MiningParameter("Count", typeof(int)));
        parameters.Add(new MiningParameter("Rate", typeof(double)));
        parameters.Add(new MiningParameter("Bad", typeof(List<int>)));
        Assert.Equal("DBTYPE_I4", parameters["Count"].DbTypeName);
        Assert.Equal("DBTYPE_R8", parameters["Rate"].DbTypeName);
        // Lookup by name is case-sensitive: "count" does not find "Count".
        Assert.Null(parameters["count"]);
        // A parameter with an unsupported type is not found under its own name. It is stored as
        // "ERROR: Bad" with DBTYPE_NULL and an error description, and it keeps its position as the
        // third entry.
        Assert.Null(parameters["Bad"]);
        Assert.Equal("DBTYPE_NULL", parameters["ERROR: Bad"].DbTypeName);
        Assert.StartsWith("ERROR: Parameter Bad has an invalid type", parameters[2].Description);
    }

    [Fact]
    public void PredictionFlagsAreDecoded()
    {
        PredictionResult result = new PredictionResult();
        // With no bits set, the missing state is included, statistics are off, there is no input
        // restriction, sorting is descending and states are unsorted.
        result.m_flags = 0;
        Assert.True(result.IncludeMissingState);
        Assert.False(result.IncludeStatistics);
        Assert.Equal(PredictionResult.InputAttributesTreatment.None, result.InputAttributeRestrictions);
        Assert.Equal(PredictionResult.SortDirection.Descending, result.AttributeSortDirection);
        Assert.Equal(PredictionResult.SortBy.None, result.StateSortBy);

        // Turning on the exclude-missing bit, statistics, node id, the input-treatment bits and
        // the sort bits flips every property checked below.
        result.m_flags = 0x4 | 0x100 | 0x200 | 0x3 | 0x10 | 0x20 | 0x6000 | 0x50000;
        Assert.False(result.IncludeMissingState);
        Assert.True(result.IncludeStatistics);
        Assert.True(result.IncludeNodeId);
        Assert.Equal(PredictionResult.InputAttributesTreatment.ExcludeInputAttributes, result.InputAttributeRestrictions);
        Assert.Equal(PredictionResult.SortDirection.Ascending, result.AttributeSortDirection);
        Assert.Equal(PredictionResult.SortDirection.Ascending, result.StateSortDirection);
        Assert.Equal(PredictionResult.SortBy.Probability, result.AttributeSortBy);
        Assert.Equal(PredictionResult.SortBy.Probability, result.StateSortBy);

        // 0x2 alone asks to predict only input attributes, whereas 0x3 excludes them. The
        // attribute sort reads as None until 0x100 is also set, and then it reads as Support.
        result.m_flags = 0x2 | 0x1000 | 0xC0000;
        Assert.Equal(PredictionResult.InputAttributesTreatment.PredictOnlyInputAttributes, result.InputAttributeRestrictions);
        Assert.Equal(PredictionResult.SortBy.None, result.AttributeSortBy);
        result.m_flags |= 0x100;
        Assert.Equal(PredictionResult.SortBy.Support, result.AttributeSortBy);
        Assert.Equal(PredictionResult.SortBy.AdjustedProbability, result.StateSortBy);
    }

    /// <summary>Predicts and returns each prediction as "attribute:state=probability@node".</summary>
    static string[] Predict(AnalysisServer.Model m, ICLR_DMAlgorithm algorithm, uint flags, uint maxPredictions, uint maxStates)
    {
        // A null buffer asks the callee to allocate the prediction array.
        DMPrediction* predictions = null;
        uint count;
        Assert.Equal(0, algorithm.ExportedPredict(m.Ctx, flags, null, 0, 0, null, maxPredictions, maxStates, &predictions, &count));
        string[] result = new string[count];
        for (int i = 0; i < count; i++)
        {
            __MIDL___MIDL_itf_dmalgo_0000_0005 stat = predictions[i].AttStat;
            // Formats one prediction as attribute index, then "state=probability" for each state,
            // then "@" and the node id string when NodeId is nonzero.
            result[i] = stat.Attribute + ":" + string.Join(",", Enumerable.Range(0, (int)stat.ulStates).Select(s =>
                StateValue.SVIndexVal(&stat.rgStateStats[s].Value) + "=" + stat.rgStateStats[s].dblProbability))
                + (predictions[i].NodeId == 0 ? "" : "@" + m.Context.GetString(predictions[i].NodeId));
            // The caller owns both allocations. Each prediction's state array is freed first, then
            // the array itself.
            Marshal.FreeCoTaskMem((IntPtr)stat.rgStateStats);
        }
        Marshal.FreeCoTaskMem((IntPtr)predictions);
        return result;
    }

    [Fact]
    public void PredictionsAreKeptBestFirstWithStatesOrderedAndCut()
    {
        AnalysisServer.Model m = Model();
        ICLR_DMAlgorithm algorithm = AnalysisServer.CreateAlgorithm(m);
        // descending by probability, no missing state, one state each, with node ids
        Assert.Equal(new[] { "0:1=0.05@node0", "1:1=0.9@node1" }, Predict(m, algorithm, 0x4 | 0x100 | 0x200 | 0x2000 | 0x10000, 2, 1));
        // ascending keeps the two lowest scores, lowest first
        Assert.Equal(new[] { "2:1=0.4,2=0.6", "1:2=0.1,1=0.9" }, Predict(m, algorithm, 0x4 | 0x10 | 0x20 | 0x100 | 0x2000 | 0x10000, 2, 5));
        // without statistics the states keep their order and lose their probabilities
        Assert.Equal(new[] { "0:0=0,1=0" }, Predict(m, algorithm, 0, 1, 5));

        // A non-null buffer means the caller supplies the storage. Combined with an unbounded
        // prediction count, the call is refused with E_INVALIDARG.
        DMPrediction preallocated;
        DMPrediction* buffer = &preallocated;
        uint count;
        Assert.Equal(unchecked((int)0x80070057), algorithm.ExportedPredict(m.Ctx, 0, null, 0, 0, null, uint.MaxValue, 1, &buffer, &count));
    }

    [Fact]
    public void StateValuesAreEncoded()
    {
        __MIDL___MIDL_itf_dmalgo_0000_0002 value;
        // Index 0 encodes the missing state, so it reads as missing and not as an ordinary index.
        StateValue.SetIndex(&value, 0);
        Assert.True(StateValue.IsSVMissing(&value));
        StateValue.SetIndex(&value, 3);
        Assert.False(StateValue.IsSVMissing(&value) || StateValue.IsSVDouble(&value));
        Assert.Equal(3u, StateValue.SVIndexVal(&value));
        StateValue.SetDouble(&value, 2.5);
        Assert.True(StateValue.IsSVDouble(&value));
        Assert.Equal(2.5, StateValue.SVDoubleVal(&value));
        StateValue.SetMissing(&value);
        // SetMissing leaves a value that no longer reads as an index.
        Assert.True(StateValue.IsSVMissing(&value) && !StateValue.IsSVIndex(&value));
    }

    [Fact]
    public void CaseValuesAreFoundByAttribute()
    {
        // Three values: attribute 2 in state 1, attribute 5 as the double 3.5, and attribute 7 in
        // state 0, which is missing.
        __MIDL___MIDL_itf_dmalgo_0000_0004[] values = { __MIDL___MIDL_itf_dmalgo_0000_0004.Index(2, 1), __MIDL___MIDL_itf_dmalgo_0000_0004.Double(5, 3.5), __MIDL___MIDL_itf_dmalgo_0000_0004.Index(7, 0) };
        fixed (__MIDL___MIDL_itf_dmalgo_0000_0004* rg = values)
        {
            // The iterator starts before the first value (current index -1) over all three
            // entries.
            DMCaseItr itr = new DMCaseItr(rg, 3);
            MiningCase miningCase = new MiningCase();
            miningCase.SetCaseIterator(&itr);
            Assert.Equal(3.5, miningCase[5].Double);
            Assert.Equal(1u, miningCase[2].Index);
            // An attribute absent from the case, such as 9, reads as missing just like the
            // explicit state 0.
            Assert.True(miningCase[7].IsMissing && miningCase[9].IsMissing);
            int found = 0;
            for (bool more = miningCase.MoveFirst(); more; more = miningCase.MoveNext()) found++;
            // Enumeration visits two of the three values, skipping the missing one.
            Assert.Equal(2, found);
        }
    }

    int Function(AnalysisServer.Model m, string name)
    {
        ICLR_DMCustomFunctionInfo info = (ICLR_DMCustomFunctionInfo)m.Plugin;
        // Lists the supported function ids and picks the single one whose name matches. Single
        // throws if none or more than one match. The handle starts at 0 so SetString allocates a
        // fresh string slot.
        return AnalysisServer.Arr<int>((rg, c) => m.Metadata.ExportedGetSupportedFunctions(m.Ctx, rg, c), "functions")
            .Single(f => { int h = 0; return info.ExportedGetName(m.Ctx, f, &h) == 0 && m.Context.GetString(h) == name; });
    }

    [Fact]
    public void CustomFunctionsAreDescribedAndInvoked()
    {
        AnalysisServer.Model m = Model();
        ICLR_DMCustomFunctionInfo info = (ICLR_DMCustomFunctionInfo)m.Plugin;
        ICLR_DMDispatch dispatch = (ICLR_DMDispatch)AnalysisServer.CreateAlgorithm(m);
        int add = Function(m, "AddValues");
        uint count;
        ushort dataType;
        // Optional flags appear in brackets after the required parameters.
        Assert.Equal("AddValues(x, y, [negate], [twice])", AnalysisServer.Str(m, s => info.ExportedGetSignature(m.Ctx, add, s), "signature"));
        Assert.Equal("Adds two values", AnalysisServer.Str(m, s => info.ExportedGetDescription(m.Ctx, add, s), "description"));
        info.ExportedGetNumFlags(m.Ctx, add, &count);
        Assert.Equal(2u, count);
        Assert.Equal("twice", AnalysisServer.Str(m, s => info.ExportedGetFlagName(m.Ctx, add, 1, s), "flag"));
        info.ExportedGetParameterDataType(m.Ctx, add, 1, &dataType);
        // VARTYPE 5 is VT_R8, so parameter y is passed as a double.
        Assert.Equal(5, dataType);

        // only the second flag is set: the sum is doubled, not negated
        int[] args = { m.Context.NewValue(3.0), m.Context.NewValue("4") };
        uint[] flags = { 1 };
        // The result slot is allocated up front, because SetValue rejects handle 0 and handles
        // that were never created.
        int result = m.Context.NewValue(null);
        fixed (int* rgArgs = args)
        fixed (uint* rgFlags = flags)
            Assert.Equal(0, dispatch.ExportedInvokeFunction(m.Ctx, add, 0, 0, null, 1, rgFlags, 2, rgArgs, result));
        Assert.Equal(14.0, m.Context.GetValue(result));

        int repeat = Function(m, "Repeat");
        _DM_COLUMN_INFO* columns;
        int[] countArg = { m.Context.NewValue(2) };
        fixed (int* rgArgs = countArg)
        fixed (__MIDL___MIDL_itf_dmalgo_0000_0004* rgValues = Values(1.5))
        {
            // Preparing Repeat with count 2 describes two columns: an index column, then a double
            // column named "Value".
            Assert.Equal(0, dispatch.ExportedPrepareFunction(m.Ctx, repeat, 0, null, 1, rgArgs, &columns, &count));
            Assert.Equal(2u, count);
            Assert.Equal("Value", m.Context.GetString(columns[1].Name));
            Assert.Equal(5, columns[1].DataType);
            // Invoking Repeat with the one-value case stores a table result object in the result
            // slot rather than a scalar.
            Assert.Equal(0, dispatch.ExportedInvokeFunction(m.Ctx, repeat, 0, 1, rgValues, 0, null, 1, rgArgs, result));
        }
        ICLR_DMTableResult table = (ICLR_DMTableResult)m.Context.GetValue(result);
        List<object> cells = new List<object>();
        // Start and MoveToNextRow return 0 while a row is current. Each cell is copied into the
        // same result slot and read back before the slot is reused.
        for (int hr = table.ExportedStart(); hr == 0; hr = table.ExportedMoveToNextRow())
        {
            for (uint c = 0; c < 2; c++)
            {
                Assert.Equal(0, table.ExportedGetColumnValue(m.Ctx, c, result));
                cells.Add(m.Context.GetValue(result));
            }
        }
        // Two rows, each holding its row number and the case's value 1.5.
        Assert.Equal(new object[] { 0, 1.5, 1, 1.5 }, cells);

        // The highest function id is the plug-in's Nothing, whose void return type makes GetName
        // fail with an explanatory error text.
        int nothing = AnalysisServer.Arr<int>((rg, c) => m.Metadata.ExportedGetSupportedFunctions(m.Ctx, rg, c), "functions").Max();
        int name = 0;
        Assert.True(info.ExportedGetName(m.Ctx, nothing, &name) < 0);
        Assert.Equal("Nothing: the return type System.Void is not supported", DMErrorInfo.GetErrorInfo());
    }

    [Fact]
    public void ClusterMembershipAndCaseLikelihoodReachTheServer()
    {
        AnalysisServer.Model m = Model();
        ICLR_DMClusteringAlgorithm algorithm = (ICLR_DMClusteringAlgorithm)AnalysisServer.CreateAlgorithm(m);
        __MIDL___MIDL_itf_dmalgo_0218_0001* clusters;
        uint count;
        double likelihood;
        // The caption handle holds a prefix; the plug-in writes "Cluster 0" back into it.
        int caption = m.Context.NewString("Cluster ");
        fixed (__MIDL___MIDL_itf_dmalgo_0000_0004* rgValues = Values(3.0))
        {
            Assert.Equal(0, algorithm.ExportedClusterMembership(m.Ctx, 0, &caption, 7, 1, rgValues, 1, &clusters, &count));
            Assert.Equal(0, algorithm.ExportedCaseLikelihood(m.Ctx, 0, 7, 1, rgValues, &likelihood));
        }
        Assert.Equal(1u, count);
        Assert.Equal("Cluster 0", m.Context.GetString(clusters[0].Caption));
        Assert.Equal(3.0, clusters[0].Membership);
        // Both membership and likelihood equal the case's value 3.0.
        Assert.Equal(3.0, likelihood);
    }

    [Fact]
    public void DrillThroughFeatureSelectionParameterValuesAndPmmlReachTheServer()
    {
        AnalysisServer.Model m = Model();
        ICLR_DMAlgorithm algorithm = AnalysisServer.CreateAlgorithm(m);
        // Trains with empty parameter lists, so the default size applies.
        AnalysisServer.Train(m, algorithm, new List<int>(), new List<int>());
        int* nodeIds;
        uint count;
        Assert.Equal(0, algorithm.ExportedGetNodeIDsForCase(m.Ctx, 0, 9, 0, null, 2, &nodeIds, &count));
        // The first node id carries the case id 9 passed in.
        Assert.Equal(new[] { "a9", "b" }, new[] { m.Context.GetString(nodeIds[0]), m.Context.GetString(nodeIds[1]) });
        Assert.Equal(2u, count);

        uint* attributes;
        int* flags;
        int hasFeatureSelection, flag;
        algorithm.ExportedHasFeatureSelection(m.Ctx, &hasFeatureSelection);
        Assert.Equal(1, hasFeatureSelection);
        Assert.Equal(0, algorithm.ExportedGetAllFeatureSelectionInfo(m.Ctx, &count, &attributes, &flags));
        Assert.Equal(3u, count);
        // Attribute 2 is reported as both input and output, while attribute 0 below is input only.
        Assert.Equal((int)(AttributeFlags.Input | AttributeFlags.Output), flags[2]);
        algorithm.ExportedGetAttributeFeatureSelectionInfo(m.Ctx, 0, &flag);
        Assert.Equal((int)AttributeFlags.Input, flag);

        int value = m.Context.NewValue(null);
        Assert.Equal(0, algorithm.ExportedGetTrainingParameterActualValue(m.Ctx, 0, value));
        // Parameter 0 reports its actual value 3, the same size the rendered PMML shows.
        Assert.Equal(3, m.Context.GetValue(value));

        Assert.Equal("<Size>3</Size>", AnalysisServer.Str(m, s => algorithm.ExportedRenderPMMLContent(m.Ctx, s), "PMML"));
        int pmml = m.Context.NewString("<Model><Size>4</Size></Model>");
        // The PMML string goes in by handle, and the test algorithm keeps the whole text it
        // loaded.
        Assert.Equal(0, algorithm.ExportedLoadPMMLContent(m.Ctx, &pmml));
        Assert.Equal("<Model><Size>4</Size></Model>", ((TestAlgorithm)algorithm).loadedPmml);
    }

    [Fact]
    public void ProgressAndTraceNotificationsReachTheServer()
    {
        AnalysisServer.Model m = Model();
        List<int> names = new List<int>(), values = new List<int>();
        // Turns "size=4" into name and value handles, so training counts up to 4.
        AnalysisServer.ParseParameters(m, new[] { "size=4" }, names, values);
        AnalysisServer.Train(m, AnalysisServer.CreateAlgorithm(m), names, values);
        string text = output.ToString();
        Assert.Contains("Trace: training (1, 2)", text);
        // The first START with job id 0 gets job id 1 from the model services' counter, and the
        // progress and end lines reuse it.
        Assert.Contains("Progress job 1 start: 0 of 4", text);
        Assert.Contains("Progress job 1 progress: 4 of 4", text);
        Assert.Contains("Progress job 1 end: 4 of 4", text);
    }
}

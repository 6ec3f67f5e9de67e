/*
 * Defines a small clustering plug-in for tests. TestMetadata answers every description query with
 * a fixed value, declares one integer parameter, SIZE, and creates TestAlgorithm. TestAlgorithm
 * keeps the SIZE parsed during training and builds every other answer from constants or from the
 * first input value: predictions, cluster membership, likelihood, drill-through node ids and
 * feature selection. Two MiningFunction methods take flags, a case or a count, and a third takes
 * nothing. PMML rendering writes SIZE, while PMML loading stores the received XML in loadedPmml.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.SqlServer.DataMining.PluginAlgorithms;

/// <summary>
/// A small plug-in as a caller of the library's jobs that the SVM plug-in does not use.
/// </summary>
[MiningAlgorithmClass(typeof(TestAlgorithm))]
[ComVisible(true)]
[Guid("0D3C5A7E-2B41-4C6F-9E8A-1F2B3C4D5E6F")]
public class TestMetadata : AlgorithmMetadataBase
{
    public override string GetServiceName() { return "Test"; }
    public override string GetDisplayName() { return "Test"; }
    public override string GetServiceDescription() { return "Test"; }
    public override PlugInServiceType GetServiceType() { return PlugInServiceType.ServiceTypeClustering; }
    public override string GetViewerType() { return MiningViewerType.MicrosoftCluster; }
    public override MiningScaling GetScaling() { return MiningScaling.Low; }
    public override MiningTrainingComplexity GetTrainingComplexity() { return MiningTrainingComplexity.Low; }
    public override MiningPredictionComplexity GetPredictionComplexity() { return MiningPredictionComplexity.Low; }
    public override MiningExpectedQuality GetExpectedQuality() { return MiningExpectedQuality.Low; }
    public override bool GetSupportsDMDimensions() { return false; }
    public override bool GetSupportsDrillThrough() { return true; }
    public override bool GetDrillThroughMustIncludeChildren() { return false; }
    public override bool GetCaseIdModeled() { return false; }
    public override MarginalRequirements GetMarginalRequirements() { return MarginalRequirements.None; }
    public override MiningModelingFlag[] GetSupModelingFlags() { return new MiningModelingFlag[0]; }
    /// <summary>
    /// No modeling flags are declared, so any flag asked about is refused with an
    /// ArgumentException.
    /// </summary>
    public override string GetModelingFlagName(MiningModelingFlag flag) { throw new ArgumentException(); }
    public override MiningColumnContent[] GetSupInputContentTypes() { return new[] { MiningColumnContent.Continuous }; }
    public override MiningColumnContent[] GetSupPredictContentTypes() { return new[] { MiningColumnContent.Discrete }; }
    public override SupportedFunction[] GetSupportedStandardFunctions() { return new[] { SupportedFunction.Cluster }; }
    public override bool SupportsPMML() { return true; }
    /// <summary>
    /// Every attribute set is accepted.
    /// </summary>
    public override void ValidateAttributeSet(AttributeSet attributeSet) { }
    public override AlgorithmBase CreateAlgorithm(ModelServices model) { return new TestAlgorithm(); }

    public override MiningParameterCollection GetParametersCollection()
    {
        MiningParameterCollection parameters = new MiningParameterCollection();
        // SIZE is the only parameter, with default text 3 and type int, so ParseParameterValue
        // never looks at the index.
        parameters.Add(new MiningParameter("SIZE", "", "3", false, true, typeof(int)));
        return parameters;
    }

    public override object ParseParameterValue(int parameterIndex, string parameterValue)
    {
        // Every value is parsed as an int whatever the index, e.g. "5" gives 5, and int.Parse
        // throws on text such as "three".
        return int.Parse(parameterValue);
    }
}

public class TestAlgorithm : AlgorithmBase
{
    internal int size;
    internal string loadedPmml;

    protected override void InsertCases(PushCaseSet caseSet, MiningParameterCollection trainingParameters)
    {
        // The parsed SIZE is kept so that GetTrainingParameterActualValue and the PMML output can
        // report it.
        size = (int)trainingParameters["SIZE"].Value;
        Model.EmitSingleTraceNotification("training", 1, 2);
        TaskProgressNotification task = Model.CreateTaskNotification();
        // Current is set equal to Total before the single Progress call, so the task reports
        // completion at once, then ends successfully.
        task.Format = "{0} of {1}";
        task.Total = size;
        task.Start();
        task.Current = size;
        task.Progress();
        task.End(true);
    }

    /// <summary>
    /// Attribute i gets the state probabilities in row i: the missing state first.
    /// </summary>
    internal static double[][] Probabilities = { new[] { 0.95, 0.05 }, new[] { 0.0, 0.9, 0.1 }, new[] { 0.0, 0.4, 0.6 } };

    /// <summary>
    /// One AttributeStatistics per row of Probabilities, for attributes 0 to 2 with node ids node0
    /// to node2, and one state per column by index; e.g. attribute 1 gets states 0, 1 and 2 with
    /// 0.0, 0.9 and 0.1.
    /// </summary>
    protected override void Predict(MiningCase inputCase, PredictionResult predictionResult)
    {
        for (uint att = 0; att < Probabilities.Length; att++)
        {
            AttributeStatistics stats = new AttributeStatistics();
            stats.Attribute = att;
            stats.NodeId = "node" + att;
            for (uint state = 0; state < Probabilities[att].Length; state++)
            {
                StateStatistics stateStats = new StateStatistics();
                StateValue value = new StateValue();
                value.SetIndex(state);
                stateStats.Value = value;
                stateStats.Probability = Probabilities[att][state];
                stats.StateStatistics.Add(stateStats);
            }
            predictionResult.AddPrediction(stats);
        }
    }

    protected override AlgorithmNavigationBase GetNavigator(bool forDMDimensionContent) { return null; }
    protected override void SaveContent(PersistenceWriter writer) { }
    protected override void LoadContent(PersistenceReader reader) { }

    /// <summary>
    /// twice doubles the sum before negate flips its sign, e.g. x=1, y=2 with both flags set gives
    /// -6, and with neither gives 3.
    /// </summary>
    [MiningFunction("Adds two values")]
    public double AddValues(double x, double y, [Flag] bool negate, [Flag] bool twice)
    {
        double sum = (x + y) * (twice ? 2 : 1);
        return negate ? -sum : sum;
    }

    /// <summary>
    /// Returns count rows of (row index, first input value); while Context.ExecuteForPrepare is set
    /// the loop does not run, so only the two columns come back.
    /// </summary>
    [MiningFunction("The case's value repeated", HelpFile = "help.chm")]
    public DataTable Repeat(int count, MiningCase currentCase)
    {
        DataTable table = new DataTable();
        table.Columns.Add("Row", typeof(int));
        table.Columns.Add("Value", typeof(double));
        for (int i = 0; !Context.ExecuteForPrepare && i < count; i++)
        {
            table.Rows.Add(i, currentCase[0].Double);
        }
        return table;
    }

    [MiningFunction]
    public void Nothing() { }

    /// <summary>
    /// Two clusters with ids 0 and 1, captions made of targetCluster and the id, and membership
    /// equal to the first input value divided by id + 1, e.g. 4 gives 4 and 2.
    /// </summary>
    protected override ClusterMembershipInfo[] ClusterMembership(long caseId, MiningCase inputCase, string targetCluster)
    {
        ClusterMembershipInfo[] clusters = new ClusterMembershipInfo[2];
        for (int i = 0; i < 2; i++)
        {
            clusters[i] = new ClusterMembershipInfo();
            clusters[i].ClusterId = (ulong)i;
            clusters[i].Caption = targetCluster + i;
            clusters[i].Membership = inputCase[0].Double / (i + 1);
        }
        return clusters;
    }

    /// <summary>
    /// A normalized likelihood is fixed at 0.5; otherwise the first input value is returned as is.
    /// </summary>
    protected override double CaseLikelihood(long caseId, MiningCase inputCase, bool normalized)
    {
        return normalized ? 0.5 : inputCase[0].Double;
    }

    /// <summary>
    /// Three ids regardless of flags or maxNodes: "a" joined to the case id, then "b" and "c", e.g.
    /// case 7 gives a7, b, c.
    /// </summary>
    protected override string[] GetNodeIDsForCase(DrillThroughNodeFlags nodeFlags, long caseId, MiningCase inputCase, ulong maxNodes)
    {
        return new[] { "a" + caseId, "b", "c" };
    }

    protected override bool HasFeatureSelection() { return true; }

    /// <summary>
    /// Attribute 0 is marked as input and every other attribute as output.
    /// </summary>
    protected override AttributeFlags GetAttributeFeatureSelectionInfo(uint attribute)
    {
        return attribute == 0 ? AttributeFlags.Input : AttributeFlags.Output;
    }

    /// <summary>
    /// The trained SIZE is returned for any ordinal, and it is 0 if InsertCases has not run.
    /// </summary>
    protected override object GetTrainingParameterActualValue(int parameterOrdinal)
    {
        return size;
    }

    protected override void RenderPMMLContent(PMMLWriter pmmlWriter)
    {
        // Writes a single Size element holding the trained SIZE into the PMML writer's XML.
        pmmlWriter.Writer.WriteElementString("Size", size.ToString());
    }

    protected override void LoadPMMLContent(XmlElement algorithmContent)
    {
        // The whole received element, its own tag included, is kept as a string.
        loadedPmml = algorithmContent.OuterXml;
    }
}

/*
 * Drives the SVM plug-in assembly through AnalysisServer.Mine on a CSV of cases and checks the
 * text report that Mine writes. The tests cover the plug-in's self-description, its parameter
 * declarations and validation errors, and its attribute-set checks. They also cover training and
 * prediction for each kernel, content browsing, drill-through, regression on a generated linear
 * data set, and agreement between a trained model and a reloaded one. The default run with Species
 * as target is shared through a Lazy, so the tests that only read it train once.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The SVM plug-in's jobs, run as the server runs them: through the server stand-in's `mine`
/// and the plug-in's ICLR_* exports.
/// </summary>
public class SvmTests
{
    static readonly string Plugin = typeof(Caldeto.Datamining.Metadata).Assembly.Location;
    /// <summary>
    /// flowers.csv is read from the application base directory; the asserts below expect it to hold
    /// 36 cases.
    /// </summary>
    internal static readonly string Cases = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flowers.csv");
    /// <summary>
    /// Lazy runs Mine once, on first access, with Species as target and no parameters, and every
    /// test reading Linear.Value gets that same report.
    /// </summary>
    static readonly Lazy<string> Linear = new Lazy<string>(() => Mine("Species"));

    /// <summary>
    /// target is the attribute list handed to Mine, e.g. Species:MAIN,Colour, and parameters are
    /// NAME=value strings; the whole report written to the StringWriter is returned.
    /// </summary>
    static string Mine(string target, params string[] parameters)
    {
        StringWriter output = new StringWriter();
        AnalysisServer.Mine(Plugin, Cases, target, parameters, output);
        return output.ToString();
    }

    [Fact]
    public void DescribesItselfToTheServer()
    {
        string output = Linear.Value;
        Assert.Contains("Service name:          Caldeto_Support_Vector_Machine", output);
        Assert.Contains("GUID:                  f9b1928c-53cc-11dc-92d2-51c855d89593", output);
        Assert.Contains("Service type:          ServiceTypeClassification", output);
        Assert.Contains("Modeling flags:        10001 MAIN", output);
        Assert.Contains("Input content:         Discrete, Discretized, Continuous, Binary", output);
        Assert.Contains("Marginal requirements: AllStats", output);
        Assert.Contains("Drill-through:         True", output);
    }

    [Fact]
    public void DeclaresAndParsesItsParameters()
    {
        Assert.Contains("C DBTYPE_R8 default 1 [0, 1000] required exposed", Linear.Value);
        Assert.Contains("KERNEL_TYPE DBTYPE_WSTR default Linear [Linear, Polynomial, RBF] required exposed", Linear.Value);
        // A bad value must come back as an error line naming the parameter inside the report, not
        // as an exception out of Mine.
        Assert.Contains("Error: Parameter C failed: The C parameter should be positive", Mine("Species", "C=-1"));
        Assert.Contains("Error: Parameter KERNEL_TYPE failed: You have specified an invalid Kernel Type.", Mine("Species", "KERNEL_TYPE=cubic"));
        Assert.Contains("Error: Parameter INHOMOGENEOUS failed: The homogeneous parameter should be [true] or [false]", Mine("Species", "INHOMOGENEOUS=yes"));
    }

    /// <summary>
    /// Each row pairs an attribute list with the error text that ValidateAttributeSet must report
    /// for it.
    /// </summary>
    [Theory]
    [InlineData("Colour:INPUT", "At least one input attribute is required")]
    [InlineData("Species,Colour:INPUT:MAIN", "MAIN can only be applied to an input attribute")]
    [InlineData("Species:MAIN,Colour:MAIN", "Only one attribute may have the MAIN flag")]
    public void RefusesAnAttributeSetItCannotModel(string target, string message)
    {
        Assert.Contains("Error: ValidateAttributeSet failed: " + message, Mine(target));
    }

    /// <summary>
    /// Kernel names are given in differing case, so linear and polynomial must be accepted in lower
    /// case; each row adds one parameter for that kernel.
    /// </summary>
    [Theory]
    [InlineData("KERNEL_TYPE=linear", "C=1")]
    [InlineData("KERNEL_TYPE=Polynomial", "EXPONENT=3")]
    [InlineData("KERNEL_TYPE=polynomial", "INHOMOGENEOUS=True")]
    [InlineData("KERNEL_TYPE=RBF", "GAMMA=2")]
    public void EachKernelLearnsTheCasesAndPredictsWithProbabilities(string kernel, string parameter)
    {
        // CACHE_SIZE=10 goes with every kernel; Colour is listed as a plain attribute, so only
        // Species should get prediction lines.
        string output = Mine("Species:MAIN,Colour", kernel, parameter, "CACHE_SIZE=10");
        Match right = Regex.Match(output, @"Predicted right: (\d+) of (\d+)");
        // Group 2 is the number of cases scored and group 1 the number predicted right; at least
        // 34 of 36 must be right, and the full report is the message if not.
        Assert.Equal("36", right.Groups[2].Value);
        Assert.True(int.Parse(right.Groups[1].Value) >= 34, output);
        // Case 1 must come out as setosa with probability 0.667 under every kernel.
        Assert.Contains("Case 1: Species = setosa (probability 0.667), actual setosa", output);
        Assert.DoesNotContain("Case 1: Colour", output);
    }

    [Fact]
    public void ServerBrowsesTheModelContent()
    {
        Assert.Contains("Node 0 \"0\" (Model); unique name 0 is node 0, which is named 0", Linear.Value);
        Assert.Contains("    Support: 36", Linear.Value);
        // Node 0 has no parents, so the line ends right after "parents: ".
        Assert.Contains("    Node id 0 valid: True, located: True; parents: " + Environment.NewLine, Linear.Value);
    }

    [Fact]
    public void DrillThroughPlacesEveryCaseUnderTheModelNode()
    {
        Assert.Contains("Drill-through: node 0 holds 36 cases", Linear.Value);
    }

    [Fact]
    public void RegressesAContinuousTarget()
    {
        string cases = Path.Combine(Path.GetTempPath(), "linear.csv");
        // Ten rows with Y = 3X + 2 in shuffled X order, e.g. X=4 gives "4,even,14"; Kind only
        // records whether X is even.
        File.WriteAllText(cases, "X,Kind,Y\n" + string.Join("\n", new[] { 1, 4, 2, 9, 6, 3, 8, 5, 10, 7 }
            .Select(x => x + "," + (x % 2 == 0 ? "even" : "odd") + "," + (3 * x + 2))));
        StringWriter output = new StringWriter();
        AnalysisServer.Mine(Plugin, cases, "Y", new[] { "KERNEL_TYPE=linear", "C=1000" }, output);
        // Each matched line gives the predicted Y as a decimal and the actual Y as an integer.
        MatchCollection lines = Regex.Matches(output.ToString(), @"Case \d+: Y = ([-\d.]+), actual (\d+)\r?\n");
        Assert.Equal(10, lines.Count);
        foreach (Match line in lines)
        {
            // Every prediction must lie within 0.5 of the actual value, e.g. 13.8 passes for 14;
            // the invariant culture makes the dot the decimal point.
            Assert.InRange(double.Parse(line.Groups[1].Value, CultureInfo.InvariantCulture) - int.Parse(line.Groups[2].Value), -0.5, 0.5);
        }
        Assert.Contains("Drill-through: node 0 holds 10 cases", output.ToString());
        Assert.Contains("Loaded model predicts as the trained one on 10 of 10 cases.", output.ToString());
    }

    [Fact]
    public void LoadedModelPredictsAsTheTrainedOne()
    {
        Assert.Contains("Loaded model predicts as the trained one on 36 of 36 cases.", Linear.Value);
    }
}

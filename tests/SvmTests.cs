using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The SVM plug-in's jobs, run as the server runs them: through the server stand-in and the
/// plug-in's ICLR_* exports.
/// </summary>
public unsafe class SvmTests
{
    internal static readonly string Plugin = typeof(Caldeto.Datamining.Metadata).Assembly.Location;
    internal static readonly string Cases = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flowers.csv");

    internal static string Mine(string target, params string[] parameters)
    {
        StringWriter output = new StringWriter();
        AnalysisServer.Mine(Plugin, Cases, target, parameters, output);
        return output.ToString();
    }

    [Fact]
    public void DescribesItselfToTheServer()
    {
        string output = Mine("Species");
        Assert.Contains("Service name:          Caldeto_Support_Vector_Machine", output);
        Assert.Contains("GUID:                  f9b1928c-53cc-11dc-92d2-51c855d89593", output);
        Assert.Contains("Modeling flags:        10001 MAIN", output);
        Assert.Contains("Input content:         Discrete, Discretized, Continuous, Binary", output);
        Assert.Contains("Marginal requirements: AllStats", output);
        Assert.Contains("KERNEL_TYPE DBTYPE_WSTR default Linear [Linear, Polynomial, RBF] required exposed", output);
    }
}

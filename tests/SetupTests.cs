/*
 * Runs the setup helper's install action through InstallUtil against an AnalysisServer listening
 * locally, then reads the properties file given to that server to see what the install registered.
 * Install picks a free port, serves on it, runs the install and stops the listener even when the
 * install assertion fails. The tests check the registered algorithm keys, and check that an empty
 * server name leaves no properties file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

/// <summary>
/// The install action, run by the installutil stand-in against the server stand-in's `serve`.
/// </summary>
public class SetupTests
{
    static readonly string SetupHelper = typeof(SetupHelper.InstallerSupport).Assembly.Location;

    static string Install(string server, params string[] arguments)
    {
        // Binding to port 0 lets the OS pick a free port; the probe is stopped at once so Serve
        // can take that port, and the port also names the properties file.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string properties = Path.Combine(Path.GetTempPath(), "properties-" + port + ".txt");
        // The result depends on whether the file exists afterwards, so any file left by an earlier
        // run is removed first.
        File.Delete(properties);
        HttpListener listener = AnalysisServer.Serve(port, properties, TextWriter.Null);
        try
        {
            Assert.Equal(0, InstallUtil.Install(SetupHelper, new[] { "/Server=" + server.Replace("PORT", port.ToString()) }.Concat(arguments).ToArray()));
        }
        finally
        {
            listener.Stop();
        }
        return File.Exists(properties) ? File.ReadAllText(properties) : null;
    }

    [Fact]
    public void RegistersTheAlgorithmOnTheServer()
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Console output goes into a synchronized writer so the install log can be searched, and
        // the finally block restores the original writer even when Install throws.
        Console.SetOut(TextWriter.Synchronized(log));
        string properties;
        try
        {
            properties = Install("http://127.0.0.1:PORT/", "/LogToConsole=true");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("DataMining\\Algorithms\\Caldeto_Support_Vector_Machine\\Enabled=1", properties);
        Assert.Contains("DataMining\\Algorithms\\Caldeto_Support_Vector_Machine\\GUID=F9B1928C-53CC-11DC-92D2-51C855D89593", properties);
        // Mono has no Windows services, so the restart fails, and the install log says so
        Assert.Contains(new NotImplementedException().Message, log.ToString());
    }

    [Fact]
    public void WithNoServerNamedNoServerIsContacted()
    {
        // Null here means no properties file was written.
        Assert.Null(Install(""));
    }
}

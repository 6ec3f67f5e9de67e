// Stand-in for the Analysis Services server (the host program of a plug-in algorithm; not rebuilt,
// only stood in for). `mine` does the server's part for a plug-in through the ICLR_* interfaces;
// `serve` answers XMLA Execute requests that alter the server's properties.
using System;
using System.Linq;

internal static partial class AnalysisServer
{
    public static int Main(string[] args)
    {
        if (args.Length >= 4 && args[0] == "mine")
            return Mine(args[1], args[2], args[3], args.Skip(4).ToArray(), Console.Out);
        if (args.Length == 3 && args[0] == "serve")
        {
            Serve(int.Parse(args[1]), args[2], Console.Out);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
        Console.Error.WriteLine("usage: AnalysisServer mine PLUGIN.dll CASES.csv TARGET [NAME=VALUE ...]\n       AnalysisServer serve PORT PROPERTIES-FILE");
        return 2;
    }
}

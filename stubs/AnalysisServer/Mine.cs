// The `mine` command of the server stand-in: loads a plug-in, describes it, trains it on a CSV
// file, browses, saves, loads and predicts, talking to it only through the ICLR_* interfaces.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.DataMining.PluginAlgorithms;

internal static unsafe partial class AnalysisServer
{
    public class ServerException : Exception
    {
        public ServerException(string message) : base(message) { }
    }

    public delegate int StringCall(int* io_pstr);
    public delegate int ArrayCall<T>(T** out_prg, uint* out_pc) where T : unmanaged;

    /// <summary>What the server holds for one mining model of a plug-in.</summary>
    public class Model
    {
        public object Plugin;
        public ICLR_DMAlgorithmMetadata Metadata;
        public DMContext Context = new DMContext();
        public IDMContextServices* Ctx;
        public string[] Columns;
        public DMAttribute[] Attributes;
        public List<__MIDL___MIDL_itf_dmalgo_0000_0004[]> Cases = new List<__MIDL___MIDL_itf_dmalgo_0000_0004[]>();
        public List<uint> Targets = new List<uint>();
        public IDMAttributeSet* AttributeSet;
        public IDMMarginalStat* Marginals;
        public IDMModelServices* Services;
        public TextWriter Out;
    }

    public static T* New<T>(T value) where T : unmanaged
    {
        T* p = (T*)Marshal.AllocHGlobal(sizeof(T));
        *p = value;
        return p;
    }

    public static void Check(int hr, string what)
    {
        if (hr < 0)
            throw new ServerException(what + " failed: " + (DMErrorInfo.GetErrorInfo() ?? string.Format("0x{0:X8}", hr)));
    }

    public static string Str(Model m, StringCall call, string what)
    {
        int h = 0;
        Check(call(&h), what);
        return m.Context.GetString(h);
    }

    public static T[] Arr<T>(ArrayCall<T> call, string what) where T : unmanaged
    {
        T* rg;
        uint c;
        Check(call(&rg, &c), what);
        T[] items = new T[c];
        for (int i = 0; i < c; i++) items[i] = rg[i];
        Marshal.FreeCoTaskMem((IntPtr)rg);
        return items;
    }

    /// <summary>Finds the plug-in's COM-visible metadata class (the stand-in for COM creation) and creates it.</summary>
    public static Model LoadPlugin(string pluginPath, TextWriter output)
    {
        Type type = Assembly.LoadFrom(pluginPath).GetTypes().FirstOrDefault(t =>
            t.IsSubclassOf(typeof(AlgorithmMetadataBase)) && !t.IsAbstract
            && t.GetCustomAttributes(typeof(ComVisibleAttribute), false).Cast<ComVisibleAttribute>().Any(a => a.Value));
        if (type == null)
            throw new ServerException("no COM-visible algorithm metadata class in " + pluginPath);
        Model m = new Model();
        m.Plugin = Activator.CreateInstance(type);
        m.Metadata = (ICLR_DMAlgorithmMetadata)m.Plugin;
        m.Ctx = New(new IDMContextServices(m.Context));
        m.Services = New(new IDMModelServices(new DMModelServices { Output = output }));
        m.Out = output;
        return m;
    }

    public static void Describe(Model m)
    {
        ICLR_DMAlgorithmMetadata md = m.Metadata;
        IDMContextServices* ctx = m.Ctx;
        uint u; int i, j; _GUID g;
        m.Out.WriteLine("Service name:          " + Str(m, s => md.ExportedGetServiceName(ctx, s), "GetServiceName"));
        m.Out.WriteLine("Display name:          " + Str(m, s => md.ExportedGetDisplayName(ctx, s), "GetDisplayName"));
        m.Out.WriteLine("Description:           " + Str(m, s => md.ExportedGetDescription(ctx, s), "GetDescription"));
        Check(md.ExportedGetServiceGuid(ctx, &g), "GetServiceGuid");
        m.Out.WriteLine("GUID:                  " + *(Guid*)&g);
        Check(md.ExportedGetServiceType(ctx, &u), "GetServiceType");
        m.Out.WriteLine("Service type:          " + (PlugInServiceType)u);
        m.Out.WriteLine("Viewer:                " + Str(m, s => md.ExportedGetViewerType(ctx, s), "GetViewerType"));
        Check(md.ExportedGetScaling(ctx, &i), "GetScaling");
        m.Out.WriteLine("Scaling:               " + (MiningScaling)i);
        Check(md.ExportedGetTrainingComplexity(ctx, &i), "GetTrainingComplexity");
        m.Out.WriteLine("Training complexity:   " + (MiningTrainingComplexity)i);
        Check(md.ExportedGetPredictionComplexity(ctx, &i), "GetPredictionComplexity");
        m.Out.WriteLine("Prediction complexity: " + (MiningPredictionComplexity)i);
        Check(md.ExportedGetExpectedQuality(ctx, &i), "GetExpectedQuality");
        m.Out.WriteLine("Expected quality:      " + (MiningExpectedQuality)i);
        int[] flags = Arr<int>((rg, c) => md.ExportedGetSupModelingFlags(ctx, rg, c), "GetSupModelingFlags");
        m.Out.WriteLine("Modeling flags:        " + string.Join(", ", flags.Select(f => f + " " + Str(m, s => md.ExportedGetModelingFlagName(ctx, f, s), "GetModelingFlagName"))));
        m.Out.WriteLine("Input content:         " + string.Join(", ", Arr<uint>((rg, c) => md.ExportedGetSupInputContentTypes(ctx, rg, c), "GetSupInputContentTypes").Select(t => (MiningColumnContent)t)));
        m.Out.WriteLine("Predict content:       " + string.Join(", ", Arr<uint>((rg, c) => md.ExportedGetSupPredictContentTypes(ctx, rg, c), "GetSupPredictContentTypes").Select(t => (MiningColumnContent)t)));
        m.Out.WriteLine("Functions:             " + string.Join(", ", Arr<int>((rg, c) => md.ExportedGetSupportedFunctions(ctx, rg, c), "GetSupportedFunctions").Select(f => (SupportedFunction)f)));
        Check(md.ExportedGetSupportsDrillthrough(ctx, &i, &j), "GetSupportsDrillthrough");
        m.Out.WriteLine("Drill-through:         " + (i != 0) + (j != 0 ? " (must include children)" : ""));
        Check(md.ExportedGetSupportsDMDimensions(ctx, &i), "GetSupportsDMDimensions");
        m.Out.WriteLine("DM dimensions:         " + (i != 0));
        Check(md.ExportedGetCaseIDModelled(ctx, &i), "GetCaseIDModelled");
        m.Out.WriteLine("Case ID modeled:       " + (i != 0));
        Check(md.ExportedGetMarginalRequirements(ctx, &u), "GetMarginalRequirements");
        m.Out.WriteLine("Marginal requirements: " + (MarginalRequirements)u);
        Check(md.ExportedGetSupportsPMML(ctx, &i), "GetSupportsPMML");
        m.Out.WriteLine("PMML:                  " + (i != 0));

        Check(md.ExportedGetNumParameters(ctx, &u), "GetNumParameters");
        m.Out.WriteLine("Parameters:");
        for (uint p = 0; p < u; p++)
        {
            int required, exposed; uint pflags;
            Check(md.ExportedGetParameterIsRequired(ctx, p, &required), "GetParameterIsRequired");
            Check(md.ExportedGetParameterIsExposed(ctx, p, &exposed), "GetParameterIsExposed");
            Check(md.ExportedGetParameterFlags(ctx, p, &pflags), "GetParameterFlags");
            m.Out.WriteLine("  {0} {1} default {2} {3}{4}{5} flags {6}: {7}",
                Str(m, s => md.ExportedGetParameterName(ctx, p, s), "GetParameterName"),
                Str(m, s => md.ExportedGetParameterType(ctx, p, s), "GetParameterType"),
                Str(m, s => md.ExportedGetParameterDefaultValue(ctx, p, s), "GetParameterDefaultValue"),
                Str(m, s => md.ExportedGetParameterValueEnumeration(ctx, p, s), "GetParameterValueEnumeration"),
                required != 0 ? " required" : "", exposed != 0 ? " exposed" : "", pflags,
                Str(m, s => md.ExportedGetParameterDescription(ctx, p, 1033, s), "GetParameterDescription"));
        }
    }

    /// <summary>Parses each NAME=VALUE through the plug-in; returns the names' string handles and the values' handles.</summary>
    public static void ParseParameters(Model m, string[] assignments, List<int> names, List<int> values)
    {
        uint count;
        Check(m.Metadata.ExportedGetNumParameters(m.Ctx, &count), "GetNumParameters");
        foreach (string assignment in assignments)
        {
            int eq = assignment.IndexOf('=');
            if (eq <= 0) throw new ServerException("parameter " + assignment + " is not NAME=VALUE");
            string name = assignment.Substring(0, eq);
            uint p = 0;
            while (p < count && string.Compare(Str(m, s => m.Metadata.ExportedGetParameterName(m.Ctx, p, s), "GetParameterName"), name, true) != 0) p++;
            if (p == count) throw new ServerException("unknown parameter " + name);
            int hText = m.Context.NewString(assignment.Substring(eq + 1));
            int hValue = m.Context.NewValue(null);
            Check(m.Metadata.ExportedParseParameterValue(m.Ctx, p, &hText, hValue), "Parameter " + name);
            names.Add(m.Context.NewString(name));
            values.Add(hValue);
        }
    }

    /// <summary>
    /// Reads the CSV file: a numeric column is continuous, any other discrete (states 1..k in order
    /// of appearance, an empty cell missing). TARGET lists the predictable columns, each
    /// NAME[:INPUT][:MAIN]; INPUT keeps a listed column an input, MAIN sets the MAIN modeling flag.
    /// </summary>
    public static void LoadCases(Model m, string casesPath, string target)
    {
        string[] lines = File.ReadAllLines(casesPath).Where(l => l.Trim().Length > 0).ToArray();
        m.Columns = lines[0].Split(',').Select(c => c.Trim()).ToArray();
        string[][] rows = lines.Skip(1).Select(l => l.Split(',').Select(c => c.Trim()).ToArray()).ToArray();
        int mainFlag = FindModelingFlag(m, "MAIN");
        m.Attributes = new DMAttribute[m.Columns.Length];
        for (int a = 0; a < m.Columns.Length; a++)
        {
            double d;
            bool numeric = rows.All(r => r[a].Length == 0 || double.TryParse(r[a], NumberStyles.Float, CultureInfo.InvariantCulture, out d));
            m.Attributes[a] = new DMAttribute { Name = m.Columns[a], Flags = (uint)(numeric ? AttributeFlags.Continuous : AttributeFlags.Discrete) | (uint)AttributeFlags.Input };
        }
        foreach (string item in target.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = item.Split(':');
            int a = Array.IndexOf(m.Columns, parts[0].Trim());
            if (a < 0) throw new ServerException("no column " + parts[0]);
            if (!parts.Skip(1).Contains("INPUT", StringComparer.OrdinalIgnoreCase))
            {
                m.Attributes[a].Flags = (m.Attributes[a].Flags & ~(uint)AttributeFlags.Input) | (uint)AttributeFlags.Output;
                m.Targets.Add((uint)a);
            }
            if (parts.Skip(1).Contains("MAIN", StringComparer.OrdinalIgnoreCase))
                m.Attributes[a].ModelingFlags = new[] { mainFlag };
        }
        foreach (string[] row in rows)
        {
            __MIDL___MIDL_itf_dmalgo_0000_0004[] values = new __MIDL___MIDL_itf_dmalgo_0000_0004[m.Columns.Length];
            for (int a = 0; a < m.Columns.Length; a++)
            {
                DMAttribute att = m.Attributes[a];
                if ((att.Flags & (uint)AttributeFlags.Continuous) != 0)
                {
                    values[a] = row[a].Length == 0 ? __MIDL___MIDL_itf_dmalgo_0000_0004.Index((uint)a, 0)
                        : __MIDL___MIDL_itf_dmalgo_0000_0004.Double((uint)a, double.Parse(row[a], CultureInfo.InvariantCulture));
                    continue;
                }
                int state = row[a].Length == 0 ? 0 : att.States.IndexOf(row[a]);
                if (state < 0)
                {
                    att.States.Add(row[a]);
                    state = att.States.Count - 1;
                }
                values[a] = __MIDL___MIDL_itf_dmalgo_0000_0004.Index((uint)a, (uint)state);
            }
            m.Cases.Add(values);
        }
        m.AttributeSet = New(new IDMAttributeSet(m.Attributes));
        m.Marginals = New(new IDMMarginalStat(ComputeMarginals(m)));
    }

    private static int FindModelingFlag(Model m, string name)
    {
        foreach (int flag in Arr<int>((rg, c) => m.Metadata.ExportedGetSupModelingFlags(m.Ctx, rg, c), "GetSupModelingFlags"))
            if (Str(m, s => m.Metadata.ExportedGetModelingFlagName(m.Ctx, flag, s), "GetModelingFlagName") == name)
                return flag;
        return (int)MiningModelingFlag.Invalid;
    }

    private static DMMarginalStat ComputeMarginals(Model m)
    {
        int n = m.Attributes.Length;
        DMMarginalStat stat = new DMMarginalStat { TotalCases = (ulong)m.Cases.Count, Min = new double[n], Max = new double[n], ExistingSupport = new double[n], StateSupport = new double[n][] };
        for (int a = 0; a < n; a++)
        {
            bool continuous = (m.Attributes[a].Flags & (uint)AttributeFlags.Continuous) != 0;
            stat.StateSupport[a] = new double[continuous ? 0 : m.Attributes[a].States.Count];
            stat.Min[a] = double.MaxValue;
            stat.Max[a] = double.MinValue;
            foreach (__MIDL___MIDL_itf_dmalgo_0000_0004[] values in m.Cases)
            {
                __MIDL___MIDL_itf_dmalgo_0000_0002 v = values[a].Value;
                if (StateValue.IsSVMissing(&v)) { if (!continuous) stat.StateSupport[a][0]++; continue; }
                stat.ExistingSupport[a]++;
                if (continuous)
                {
                    stat.Min[a] = Math.Min(stat.Min[a], StateValue.SVDoubleVal(&v));
                    stat.Max[a] = Math.Max(stat.Max[a], StateValue.SVDoubleVal(&v));
                }
                else stat.StateSupport[a][StateValue.SVIndexVal(&v)]++;
            }
            if (stat.ExistingSupport[a] == 0 || !continuous) stat.Min[a] = stat.Max[a] = 0;
        }
        return stat;
    }

    public static void Validate(Model m)
    {
        Check(m.Metadata.ExportedValidateAttributeSet(m.Ctx, m.AttributeSet), "ValidateAttributeSet");
    }

    /// <summary>Creates an algorithm for the model through the plug-in's factory and initializes it.</summary>
    public static ICLR_DMAlgorithm CreateAlgorithm(Model m)
    {
        ICLR_DMAlgorithm algorithm;
        Check(((ICLR_DMAlgorithmFactory)m.Plugin).ExportedCreateAlgorithm(m.Ctx, m.Services, out algorithm), "CreateAlgorithm");
        Check(algorithm.ExportedInitialize(m.Ctx, m.AttributeSet, m.Marginals), "Initialize");
        return algorithm;
    }

    public static void Train(Model m, ICLR_DMAlgorithm algorithm, List<int> names, List<int> values)
    {
        IDMPushCaseSet* caseSet = New(new IDMPushCaseSet(m.Cases));
        int[] rgNames = names.ToArray(), rgValues = values.ToArray();
        fixed (int* pNames = rgNames)
        fixed (int* pValues = rgValues)
            Check(algorithm.ExportedInsertCases(m.Ctx, caseSet, (uint)rgNames.Length, pNames, pValues), "InsertCases");
    }

    /// <summary>
    /// When the model supports drill-through, asks for each case's node ids, as the server does after
    /// training, and prints how many cases each node holds.
    /// </summary>
    public static void DrillThrough(Model m, ICLR_DMAlgorithm algorithm)
    {
        int supported, mustIncludeChildren;
        Check(m.Metadata.ExportedGetSupportsDrillthrough(m.Ctx, &supported, &mustIncludeChildren), "GetSupportsDrillthrough");
        if (supported == 0) return;
        Dictionary<string, int> counts = new Dictionary<string, int>();
        for (int row = 0; row < m.Cases.Count; row++)
        {
            int* ids; uint c;
            fixed (__MIDL___MIDL_itf_dmalgo_0000_0004* values = m.Cases[row])
                Check(algorithm.ExportedGetNodeIDsForCase(m.Ctx, (int)DrillThroughNodeFlags.Content, row, (uint)m.Cases[row].Length, values,
                    uint.MaxValue, &ids, &c), "GetNodeIDsForCase");
            for (int i = 0; i < c; i++)
            {
                string id = m.Context.GetString(ids[i]);
                int n;
                counts[id] = (counts.TryGetValue(id, out n) ? n : 0) + 1;
            }
            Marshal.FreeCoTaskMem((IntPtr)ids);
        }
        if (counts.Count == 0) m.Out.WriteLine("Drill-through: no node holds a case");
        foreach (KeyValuePair<string, int> node in counts)
            m.Out.WriteLine("Drill-through: node {0} holds {1} cases", node.Key, node.Value);
    }

    public static object NodeProperty(Model m, ICLR_DMAlgorithmNavigation nav, uint property)
    {
        int h = m.Context.NewValue(null);
        return nav.ExportedGetNodeProperty(m.Ctx, property, h) < 0 ? null : m.Context.GetValue(h);
    }

    /// <summary>Prints the model content: each tree's nodes with their names, type, id checks, parents, properties and distribution.</summary>
    public static void Browse(Model m, ICLR_DMAlgorithm algorithm)
    {
        ICLR_DMAlgorithmNavigation nav;
        Check(algorithm.ExportedGetNavigator(m.Ctx, 0, out nav), "GetNavigator");
        m.Out.WriteLine("Model content:");
        do BrowseNode(m, nav, 1); while (nav.ExportedMoveToNextTree() == 0);
    }

    private static void BrowseNode(Model m, ICLR_DMAlgorithmNavigation nav, int depth)
    {
        string indent = new string(' ', 2 * depth);
        int id, idFromName;
        Check(nav.ExportedGetNodeID(&id), "GetNodeID");
        string uniqueName = Str(m, s => nav.ExportedGetNodeUniqueName(m.Ctx, s), "GetNodeUniqueName");
        int hName = m.Context.NewString(uniqueName);
        Check(nav.ExportedGetNodeIDFromUniqueName(m.Ctx, &hName, &idFromName), "GetNodeIDFromUniqueName");
        int nodeId = idFromName;
        m.Out.WriteLine("{0}Node {1} \"{2}\" ({3}); unique name {4} is node {5}, which is named {6}", indent, id, uniqueName,
            (NodeType)(int)NodeProperty(m, nav, AlgorithmNavigationBase.NodeTypeProperty), uniqueName, idFromName,
            Str(m, s => nav.ExportedGetUniqueNameFromNodeID(m.Ctx, nodeId, s), "GetUniqueNameFromNodeID"));
        uint parents;
        Check(nav.ExportedGetParentCount(&parents), "GetParentCount");
        List<int> parentIds = new List<int>();
        for (uint i = 0; i < parents; i++)
        {
            int parent;
            Check(nav.ExportedGetParentNodeID(i, &parent), "GetParentNodeID");
            parentIds.Add(parent);
        }
        m.Out.WriteLine("{0}  Node id {1} valid: {2}, located: {3}; parents: {4}", indent, id,
            nav.ExportedValidateNodeID(id) == 0, nav.ExportedLocateNode(id) == 0, string.Join(", ", parentIds));
        foreach (NodeProperty p in Enum.GetValues(typeof(NodeProperty)))
            if (p != global::Microsoft.SqlServer.DataMining.PluginAlgorithms.NodeProperty.None)
                m.Out.WriteLine("{0}  {1}: {2}", indent, p, NodeProperty(m, nav, (uint)p));
        uint c; void* buffer;
        Check(nav.ExportedGetNodeArrayProperty(m.Ctx, AlgorithmNavigationBase.NodeAttributesProperty, &c, &buffer), "GetNodeArrayProperty");
        uint[] attributes = new uint[c];
        for (int i = 0; i < c; i++) attributes[i] = ((uint*)buffer)[i];
        m.Out.WriteLine("{0}  Attributes: {1}", indent, string.Join(", ", attributes.Select(a => m.Columns[a])));
        Marshal.FreeCoTaskMem((IntPtr)buffer);
        Check(nav.ExportedGetNodeArrayProperty(m.Ctx, AlgorithmNavigationBase.NodeDistributionProperty, &c, &buffer), "GetNodeArrayProperty");
        m.Out.WriteLine("{0}  Distribution: {1} attribute(s)", indent, c);
        for (int i = 0; i < c; i++)
        {
            __MIDL___MIDL_itf_dmalgo_0000_0005* stat = (__MIDL___MIDL_itf_dmalgo_0000_0005*)buffer + i;
            m.Out.WriteLine("{0}    {1}: {2}", indent, m.Columns[stat->Attribute], States(m, stat));
            Marshal.FreeCoTaskMem((IntPtr)stat->rgStateStats);
        }
        Marshal.FreeCoTaskMem((IntPtr)buffer);
        uint children;
        Check(nav.ExportedGetChildCount(&children), "GetChildCount");
        for (uint i = 0; i < children; i++)
        {
            Check(nav.ExportedMoveToChild(i), "MoveToChild");
            BrowseNode(m, nav, depth + 1);
            Check(nav.ExportedMoveToParent(0), "MoveToParent");
        }
    }

    public static string StateName(Model m, uint attribute, __MIDL___MIDL_itf_dmalgo_0000_0002* value)
    {
        if (StateValue.IsSVMissing(value)) return "Missing";
        if (StateValue.IsSVIndex(value)) return m.Attributes[attribute].States[(int)StateValue.SVIndexVal(value)];
        return StateValue.SVDoubleVal(value).ToString(CultureInfo.InvariantCulture);
    }

    private static string States(Model m, __MIDL___MIDL_itf_dmalgo_0000_0005* stat)
    {
        return string.Join(", ", Enumerable.Range(0, (int)stat->ulStates).Select(i =>
            string.Format(CultureInfo.InvariantCulture, "{0} p={1:0.###} support={2}", StateName(m, stat->Attribute, &stat->rgStateStats[i].Value),
                stat->rgStateStats[i].dblProbability, stat->rgStateStats[i].dblSupport)));
    }

    public static DMPersistStream Save(Model m, ICLR_DMAlgorithm algorithm, string path)
    {
        DMPersistStream stream = new DMPersistStream();
        Check(((ICLR_DMPersist)algorithm).ExportedSave(m.Ctx, New(new IDMPersistenceWriter(stream))), "Save");
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            w.Write(stream.Items.Count);
            foreach (object item in stream.Items)
            {
                if (item is int[]) { w.Write((byte)0); w.Write(((int[])item)[0]); }
                else if (item == null) w.Write((byte)1);
                else if (item is double) { w.Write((byte)2); w.Write((double)item); }
                else { w.Write((byte)3); w.Write((long)item); }
            }
        }
        return stream;
    }

    /// <summary>Loads a saved model into a new algorithm instance (initialized first, as the server does).</summary>
    public static ICLR_DMAlgorithm Load(Model m, string path)
    {
        DMPersistStream stream = new DMPersistStream();
        using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
        {
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                byte kind = r.ReadByte();
                stream.Items.Add(kind == 0 ? new[] { r.ReadInt32() } : kind == 1 ? null : kind == 2 ? (object)r.ReadDouble() : r.ReadInt64());
            }
        }
        ICLR_DMAlgorithm algorithm = CreateAlgorithm(m);
        Check(((ICLR_DMPersist)algorithm).ExportedLoad(m.Ctx, New(new IDMPersistenceReader(stream))), "Load");
        return algorithm;
    }

    /// <summary>
    /// Predicts the targets of one case from its other values: statistics, no missing state, states
    /// by probability (best first). Returns each predicted attribute with its best state and probability.
    /// </summary>
    public static List<Tuple<uint, string, double>> Predict(Model m, ICLR_DMAlgorithm algorithm, int row)
    {
        DMInputAtt[] inputs = m.Cases[row].Where(v => !m.Targets.Contains(v.Attribute))
            .Select(v => new DMInputAtt { Attribute = v.Attribute, Value = v.Value }).ToArray();
        IDMAttributeGroup* group = New(new IDMAttributeGroup(m.Targets.ToArray()));
        DMPrediction* predictions = null;
        uint count;
        fixed (DMInputAtt* rgInputs = inputs)
            Check(algorithm.ExportedPredict(m.Ctx, 0x100 | 0x4 | 0x10000, group, row, (uint)inputs.Length, rgInputs,
                uint.MaxValue, uint.MaxValue, &predictions, &count), "Predict");
        List<Tuple<uint, string, double>> result = new List<Tuple<uint, string, double>>();
        for (int i = 0; i < count; i++)
        {
            __MIDL___MIDL_itf_dmalgo_0000_0005* stat = &predictions[i].AttStat;
            if (stat->ulStates > 0)
                result.Add(Tuple.Create(stat->Attribute, StateName(m, stat->Attribute, &stat->rgStateStats[0].Value), stat->rgStateStats[0].dblProbability));
            Marshal.FreeCoTaskMem((IntPtr)stat->rgStateStats);
        }
        Marshal.FreeCoTaskMem((IntPtr)predictions);
        return result;
    }

    public static int Mine(string pluginPath, string casesPath, string target, string[] parameters, TextWriter output)
    {
        try
        {
            Model m = LoadPlugin(pluginPath, output);
            Describe(m);
            List<int> names = new List<int>(), values = new List<int>();
            ParseParameters(m, parameters, names, values);
            LoadCases(m, casesPath, target);
            output.WriteLine("Cases: {0} with attributes {1}", m.Cases.Count, string.Join(", ", m.Attributes.Select(a =>
                a.Name + ((a.Flags & (uint)AttributeFlags.Output) != 0 ? " (predictable)" : "") + (a.ModelingFlags.Length > 0 ? " (MAIN)" : ""))));
            Validate(m);
            ICLR_DMAlgorithm trained = CreateAlgorithm(m);
            Train(m, trained, names, values);
            output.WriteLine("Trained.");
            DrillThrough(m, trained);
            Browse(m, trained);
            string path = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(casesPath) + ".model");
            output.WriteLine("Saved {0} items to {1}.", Save(m, trained, path).Items.Count, path);
            ICLR_DMAlgorithm loaded = Load(m, path);
            output.WriteLine("Loaded into a new algorithm instance.");
            int right = 0, total = 0, same = 0, regressed = 0;
            double error = 0;
            for (int row = 0; row < m.Cases.Count; row++)
            {
                List<Tuple<uint, string, double>> predictions = Predict(m, loaded, row);
                bool agrees = predictions.SequenceEqual(Predict(m, trained, row));
                same += agrees ? 1 : 0;
                foreach (Tuple<uint, string, double> p in predictions)
                {
                    __MIDL___MIDL_itf_dmalgo_0000_0002 actualValue = m.Cases[row][p.Item1].Value;
                    string actual = StateName(m, p.Item1, &actualValue);
                    if ((m.Attributes[p.Item1].Flags & (uint)AttributeFlags.Continuous) != 0)
                    {
                        double predicted = double.Parse(p.Item2, CultureInfo.InvariantCulture);
                        if (StateValue.IsSVDouble(&actualValue))
                        {
                            error += Math.Abs(predicted - StateValue.SVDoubleVal(&actualValue));
                            regressed++;
                        }
                        output.WriteLine(string.Format(CultureInfo.InvariantCulture, "Case {0}: {1} = {2:0.###}, actual {3}{4}",
                            row + 1, m.Columns[p.Item1], predicted, actual, agrees ? "" : " (trained model differs)"));
                        continue;
                    }
                    right += actual == p.Item2 ? 1 : 0;
                    total++;
                    output.WriteLine(string.Format(CultureInfo.InvariantCulture, "Case {0}: {1} = {2} (probability {3:0.###}), actual {4}{5}",
                        row + 1, m.Columns[p.Item1], p.Item2, p.Item3, actual, agrees ? "" : " (trained model differs)"));
                }
            }
            if (total > 0 || regressed == 0)
                output.WriteLine(string.Format(CultureInfo.InvariantCulture, "Predicted right: {0} of {1} ({2:0.#}%)", right, total, total == 0 ? 0 : 100.0 * right / total));
            if (regressed > 0)
                output.WriteLine(string.Format(CultureInfo.InvariantCulture, "Mean absolute error: {0:0.###} over {1} cases", error / regressed, regressed));
            output.WriteLine("Loaded model predicts as the trained one on {0} of {1} cases.", same, m.Cases.Count);
            return 0;
        }
        catch (ServerException e)
        {
            output.WriteLine("Error: " + e.Message);
            return 1;
        }
    }
}

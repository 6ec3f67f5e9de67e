/*
 * Thin managed wrappers over the server's persistence reader, persistence writer and push case
 * set. Each keeps the raw interface pointer it was built with, forwards every call, and passes the
 * returned code through Global.Check, which throws on failure. AlgorithmBase builds the reader and
 * writer anew for each ExportedLoad and ExportedSave call and the case set for each
 * ExportedInsertCases call, so the pointers only mean something during that call.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Security;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    // ------------------ Persistence classes -------------------------
    public sealed class PersistenceReader
    {
        unsafe private IDMPersistenceReader *m_wpRdr;
        unsafe internal PersistenceReader (IDMPersistenceReader *in_pRdr)
        {
            this.m_wpRdr = in_pRdr;
        }

        /// <summary>
        /// Throws when the stream does not hold a scope with this tag here.
        /// </summary>
        unsafe public void OpenScope (int tag)
        {
            Global.Check (IDMPersistenceReader.OpenScope (this.m_wpRdr, tag));
        }

        unsafe public void CloseScope ()
        {
            Global.Check (IDMPersistenceReader.CloseScope (this.m_wpRdr));
        }

        unsafe public void GetValue (out double value)
        {
            // Reads into a local whose address can be passed to the server, then copies it to the
            // out parameter.
            double dbl;
            Global.Check (IDMPersistenceReader.GetDouble (this.m_wpRdr, &dbl));
            value = dbl;
        }

        unsafe public void GetValue (out long value)
        {
            long l;
            Global.Check (IDMPersistenceReader.GetLong (this.m_wpRdr, &l));
            value = l;
        }
    }

    /// <summary>
    /// wrapper class for IDMPersistenceWriter
    /// </summary>
    public sealed class PersistenceWriter
    {
        unsafe private IDMPersistenceWriter *m_wpWriter;
        unsafe internal PersistenceWriter (IDMPersistenceWriter *in_pWriter)
        {
            this.m_wpWriter = in_pWriter;
        }

        unsafe public void OpenScope (int tag)
        {
            Global.Check (IDMPersistenceWriter.OpenScope (this.m_wpWriter, tag));
        }

        unsafe public void CloseScope ()
        {
            Global.Check (IDMPersistenceWriter.CloseScope (this.m_wpWriter));
        }

        unsafe public void SetValue (double value)
        {
            Global.Check (IDMPersistenceWriter.SetDouble (this.m_wpWriter, value));
        }

        unsafe public void SetValue (long value)
        {
            Global.Check (IDMPersistenceWriter.SetLong (this.m_wpWriter, value));
        }
    }

    // ------------------------ Training Related classes ------------
    public sealed class PushCaseSet
    {
        unsafe private IDMPushCaseSet *m_wpCaseSet;
        unsafe internal PushCaseSet (IDMPushCaseSet *in_wpCaseSet)
        {
            this.m_wpCaseSet = in_wpCaseSet;
        }

        /// <summary>
        /// The server pushes every case through the processor before this returns.
        /// </summary>
        unsafe public void StartCases (ICaseProcessor caseProcessor)
        {
            // The plug-in's processor is wrapped in an InternalCaseProcessor, which is what the
            // server calls for each case.
            Global.Check (IDMPushCaseSet.StartCases (this.m_wpCaseSet, new InternalCaseProcessor (caseProcessor)));
        }
    }
}

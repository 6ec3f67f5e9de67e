using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Security;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    // ------------------ Persistence classes -------------------------
    public sealed class PersistenceReader
    {
        /// <summary>
        /// Raw server-owned interface pointer; this wrapper neither adds nor releases a reference.
        /// </summary>
        unsafe private IDMPersistenceReader *m_wpRdr;
        unsafe internal PersistenceReader (IDMPersistenceReader *in_pRdr)
        {
            this.m_wpRdr = in_pRdr;
        }
    }

    /// <summary>
    /// wrapper class for IDMPersistenceWriter
    /// </summary>
    public sealed class PersistenceWriter
    {
        /// <summary>
        /// Raw server-owned interface pointer; this wrapper neither adds nor releases a reference.
        /// </summary>
        unsafe private IDMPersistenceWriter *m_wpWriter;
        unsafe internal PersistenceWriter (IDMPersistenceWriter *in_pWriter)
        {
            this.m_wpWriter = in_pWriter;
        }
    }

    // ------------------------ Training Related classes ------------
    public sealed class PushCaseSet
    {
        /// <summary>
        /// Raw server-owned case set pointer, valid only while the server keeps it.
        /// </summary>
        unsafe private IDMPushCaseSet *m_wpCaseSet;
        unsafe internal PushCaseSet (IDMPushCaseSet *in_wpCaseSet)
        {
            this.m_wpCaseSet = in_wpCaseSet;
        }
    }
}

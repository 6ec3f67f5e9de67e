using System;


namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    public sealed partial class ModelServices
    {
        private AlgorithmMetadataBase m_metadata;
        internal unsafe IDMModelServices* m_wpSvc;

        /// <summary>
        /// The services pointer is kept as given, with no reference taken here, so it is only
        /// usable while the engine keeps it alive.
        /// </summary>
        internal unsafe ModelServices(
            IDMModelServices* wpSvc,
            AlgorithmMetadataBase metadata)
        {
            m_wpSvc = wpSvc;
            m_metadata = metadata;
        }

        public AlgorithmMetadataBase Metadata
        {
            get { return m_metadata; }
        }

        /// <summary>
        /// Shorthand for the three-argument overload with both numeric arguments set to zero.
        /// </summary>
        public void EmitSingleTraceNotification(
            String text
            )
        {
            EmitSingleTraceNotification(text, 0L, 0L);
        }

        /// <summary>
        /// Each call returns a new notification with no job and an empty format, bound to these
        /// services.
        /// </summary>
        public TaskProgressNotification CreateTaskNotification(
            )
        {
            return new TaskProgressNotification(this);
        }
    };
};

/*
 * Gives the algorithm its metadata and a channel to the server's model services for trace and task
 * progress notifications. A TaskProgressNotification made by CreateTaskNotification calls back
 * into FireProgressNotification. That method formats the task's text and passes its job id by
 * pointer so the server can set it on start.
 */
using System;


namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    public sealed partial class ModelServices
    {
        private AlgorithmMetadataBase m_metadata;
        internal unsafe IDMModelServices* m_wpSvc;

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

        public void EmitSingleTraceNotification(
            String text
            )
        {
            // Both numeric arguments are sent as 0.
            EmitSingleTraceNotification(text, 0L, 0L);
        }

        public unsafe void EmitSingleTraceNotification(
            String text,
            Int64 param1,
            Int64 param2
            )
        {
            Global.Check(IDMModelServices.EmitTraceNotification(m_wpSvc, text, param1, param2));
        }

        /// <summary>
        /// The server gives the task its job id when it starts; the text is the task's format
        /// filled with its current and total values.
        /// </summary>
        internal unsafe void FireProgressNotification(
            TaskProgressNotification task,
            DM_PROGRESS_NOTIFICATION_ENUM kind,
            Boolean success
            )
        {
            if (kind == DM_PROGRESS_NOTIFICATION_ENUM.DM_PROGRESS_START)
            {
                // The start time is taken only on the start notification; progress and end keep
                // it.
                task.m_timeStart = DateTime.Now.Ticks;
            }
            // For example, Format "Processed {0} of {1}" with Current 5 and Total 20 gives
            // "Processed 5 of 20"; a Format with no placeholders is sent unchanged.
            String text = String.Format(task.Format, task.Current, task.Total);
            // The job id field lives in a managed object that can move, so it is pinned while the
            // server holds the pointer during the call.
            fixed (Int64* pJobID = &task.m_jobID)
            {
                Global.Check(IDMModelServices.FireProgressNotification(m_wpSvc, kind, pJobID, text, success));
            }
        }

        public TaskProgressNotification CreateTaskNotification(
            )
        {
            return new TaskProgressNotification(this);
        }
    };
};

/*
 * Holds one long-running task's progress text and counters and reports them through the
 * ModelServices that created it. Start, Progress and End each rebuild the text from Format,
 * Current and Total as they are at the time of the call, so those are set before each call. Start
 * also lets the server assign the job id that later calls send back.
 */
using System;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{

    public sealed class TaskProgressNotification
    {
        /// <summary>
        /// Starts at 0 and is written by the server through a pinned pointer during Start.
        /// </summary>
        internal long m_jobID;
        private int currentValue;
        private int totalValue;

        private string notificationFormat;
        internal long m_timeStart;
        private ModelServices modelServices;

        internal TaskProgressNotification(
            ModelServices in_modelServices)
        {
            m_jobID = 0;
            m_timeStart = 0;

            currentValue = 0;
            totalValue = 0;
            notificationFormat = string.Empty;
            modelServices = in_modelServices;
        }

        public Int32 Current
        {
            get
            {
                return currentValue;
            }
            set
            {
                currentValue = value;
            }
        }

        public Int32 Total
        {
            get
            {
                return totalValue;
            }
            set
            {
                totalValue = value;
            }
        }

        public String Format
        {
            get
            {
                return notificationFormat;
            }
            set
            {
                notificationFormat = value;
            }
        }

        public void Start()
        {
            modelServices.FireProgressNotification(this, DM_PROGRESS_NOTIFICATION_ENUM.DM_PROGRESS_START, true);
        }

        public void Progress()
        {
            modelServices.FireProgressNotification(this, DM_PROGRESS_NOTIFICATION_ENUM.DM_PROGRESS_PROGRESS, true);
        }

        /// <summary>
        /// The success value is passed through; Start and Progress always send true.
        /// </summary>
        public void End(Boolean success)
        {
            modelServices.FireProgressNotification(this, DM_PROGRESS_NOTIFICATION_ENUM.DM_PROGRESS_END, success);
        }
    };
};

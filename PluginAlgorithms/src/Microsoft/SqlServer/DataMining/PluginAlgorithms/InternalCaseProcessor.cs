/*
 * Adapts the plug-in's ICaseProcessor to the server's case processor interface. The server calls
 * ExportedProcessCase for each training case. Each call points one reused MiningCase at a stack
 * iterator over that case's raw values, passes it to the plug-in, and detaches it again.
 * Exceptions from the plug-in become error codes returned to the server.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    internal class InternalCaseProcessor : ICLR_DMCaseProcessor
    {
        private bool m_fIsDense = false;

        internal void SetDense
                    ([MarshalAs(UnmanagedType.U1)]
                     bool in_fDense)
        {
            this.m_fIsDense = in_fDense;
        }

        unsafe private IDMContextServices *m_wpEC;
        unsafe internal void SetExecutionContext
                            (IDMContextServices *wpEC)
        {
            this.m_wpEC = wpEC;
        }

        MiningCase m_trainingCase;
        private ICaseProcessor m_caseProcessor;

        internal InternalCaseProcessor(ICaseProcessor caseProcessor)
        {
            // One MiningCase serves every case and is repointed per call.
            m_trainingCase = new MiningCase ();
            this.m_fIsDense = false;
            m_caseProcessor = caseProcessor;
        }

#region ICLR_DMCaseProcessor Members

        public Int32 ExportedRequestCapacity
                         (UInt32 in_cCapacity)
        {
            // Every capacity request gets E_FAIL.
            return unchecked((int)LocalConstants.E_FAIL);
        }

        /// <summary>
        /// The case's values are read through a MiningCase over a case iterator on them, and
        /// handed to the plug-in's processor.
        /// </summary>
        public unsafe Int32 ExportedProcessCase
                         (Int32 in_CaseID, UInt32 in_cAttributes, UInt32* in_rgValues)
        {
            Int32 hr = 0;
            // The raw value array is read as the iterator's value type; the iterator lives on this
            // method's stack.
            DMCaseItr caseItr = new DMCaseItr((__MIDL___MIDL_itf_dmalgo_0000_0004*)in_rgValues, in_cAttributes);
            try
            {
                m_trainingCase.SetCaseIterator(&caseItr);
                // The int case id widens to the plug-in's long caseId.
                m_caseProcessor.ProcessCase(in_CaseID, m_trainingCase);
            }
            catch (Exception e)
            {
                hr = Global.DMHRESULTFromException(e);
            }
            finally
            {
                // Detaching in finally keeps the shared case from pointing at this call's iterator
                // once it returns, also when the plug-in threw.
                m_trainingCase.SetCaseIterator(null);
            }
            return hr;
        }

        protected virtual void ProcessCase(long caseId, MiningCase inputCase)
        {

        }

#endregion
    }
}

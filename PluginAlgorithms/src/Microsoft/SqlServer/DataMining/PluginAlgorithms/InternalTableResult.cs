/*
 * Serves a DataTable to the server as a forward-only row cursor through the ICLR_DMTableResult
 * calls. ExportedStart positions at the first row, ExportedMoveToNextRow advances, and
 * ExportedGetColumnValue reads the current row. Status comes back as S_OK or S_FALSE, and
 * exceptions from the column calls are turned into result codes.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    internal class InternalTableResult : ICLR_DMTableResult
    {
        private const Int32 S_OK = 0;
        private const Int32 S_FALSE = 1;

        protected DataTable m_table;
        protected Int32 m_nRowIndex;
        /// <summary>
        /// Row count captured in the constructor; rows added to the table later are not visited.
        /// </summary>
        protected Int32 m_nMax;

        #region [Internal Methods]

        internal InternalTableResult(DataTable table)
        {
            m_table = table;
            m_nRowIndex = 0;
            m_nMax = table.Rows.Count;
        }

        #endregion

        #region [ICLR_DMTableResult]

        public unsafe Int32 ExportedGetColumnCount(UInt32* out_pulColumnInfo)
        {
            Int32 hr = S_OK;
            try
            {
                *out_pulColumnInfo = (UInt32)m_table.Columns.Count;
            }
            catch (System.Exception ex)
            {
                // A DMEngineException carries a server code and goes through the server
                // conversion; any other exception is treated as an algorithm error.
                DMEngineException engineEx = ex as DMEngineException;
                if (null != engineEx)
                {
                    hr = Global.DMHRESULTFromServerError(engineEx);
                }
                else
                {
                    hr = Global.DMHRESULTFromAlgorithmError(ex);
                }
            }

            return hr;
        }

        public Int32 ExportedStart()
        {
            // An empty table answers S_FALSE, telling the caller there is no first row.
            if (m_nMax > 0)
            {
                m_nRowIndex = 0;
                return S_OK;
            }

            return S_FALSE;
        }

        public Int32 ExportedMoveToNextRow()
        {
            m_nRowIndex++;

            // Example with two rows: after Start the index is 0, the first move gives 1 and S_OK,
            // and the second gives 2 and S_FALSE.
            return (m_nRowIndex < m_nMax) ? S_OK : S_FALSE;
        }

        /// <summary>
        /// The current row's value of the column goes into the server's value handle; a DBNull
        /// crosses as an empty value.
        /// </summary>
        public unsafe Int32 ExportedGetColumnValue(IDMContextServices* in_pContext, UInt32 in_iColumn, Int32 io_pColumnValue)
        {
            Int32 hr = S_OK;
            try
            {
                // Reading after a move has returned S_FALSE indexes past the last row; the
                // exception is caught and returned as hr.
                Object value = m_table.Rows[m_nRowIndex][(int)in_iColumn];
                Global.Check(IDMContextServices.SetValue(in_pContext, io_pColumnValue, (value is DBNull) ? null : value));
            }
            catch (System.Exception ex)
            {
                hr = Global.DMHRESULTFromException(ex);
            }
            return hr;
        }

        #endregion
    }
}

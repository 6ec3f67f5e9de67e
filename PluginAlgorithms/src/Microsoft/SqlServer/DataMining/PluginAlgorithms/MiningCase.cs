/*
 * Gives the plug-in a view of one case through a pointer to a native case iterator that the
 * calling code sets and owns. MoveFirst and MoveNext step that iterator, while the indexer looks
 * up a value by attribute number by scanning the iterator's whole value array.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    public sealed partial class MiningCase
    {
        unsafe internal DMCaseItr *m_wpCaseItr;
        unsafe internal MiningCase ()
        {
            // Starts with no iterator; callers set one through SetCaseIterator before any read.
            m_wpCaseItr = (DMCaseItr *) 0;
        }

        unsafe internal void SetCaseIterator (DMCaseItr *pCaseItr)
        {
            this.m_wpCaseItr = pCaseItr;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool MoveNext()
        {
            // True exactly when the native call returns 0.
            return 0 == DMCaseItr.MoveNext(this.m_wpCaseItr, true);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool MoveFirst()
        {
            DMCaseItr* pItr = m_wpCaseItr;

            // Note: assumes that packed struct first field is always the index
            *(Int32*)pItr = -1;
            return 0 == DMCaseItr.MoveNext(pItr, true);
        }

        /// <summary>
        /// The value of the attribute in the current case; missing when the case holds none.
        /// </summary>
        unsafe internal StateValue FindGetValue (UInt32 att)
        {
            // Marked missing first, so an attribute the case does not hold comes back missing.
            StateValue value = new StateValue ();
            fixed (__MIDL___MIDL_itf_dmalgo_0000_0002* pVal = &value.m_val)
            {
                StateValue.SetMissing (pVal);
            }
            DMCaseItr* pItr = m_wpCaseItr;
            // Scans every value from the start, whatever the iterator's position, and the first
            // with the attribute wins: with values for attributes 3 and 7, asking for 5 returns
            // missing.
            for (UInt32 i = 0; i < pItr->m_cValues; i++)
            {
                if (pItr->m_rgValues[i].Attribute == att)
                {
                    value.m_val = pItr->m_rgValues[i].Value;
                    break;
                }
            }
            return value;
        }

        [SuppressMessage ("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
        public StateValue this[UInt32 att]
        {
            get 
            { 
                return this.FindGetValue (att); 
            }
        }
    }
}

/*
 * Keeps MiningParameter objects in insertion order in an ArrayList. It offers lookup by name or
 * position, enumeration and the ICollection members by forwarding to that list. Add accepts
 * duplicate names.
 */
using System;
using System.Collections;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    public sealed class MiningParameterCollection : IDisposable, IEnumerable, ICollection
    {
        private ArrayList m_internal;

        public MiningParameterCollection()
        {
            m_internal = new System.Collections.ArrayList();
        }

        public void Add(MiningParameter obj)
        {
            m_internal.Add(obj);
        }

        #region [Properties]

        public MiningParameter this[String name]
        {
            get
            {
                if (null != name)
                {
                    // Linear scan in insertion order where the first exact, case-sensitive match
                    // wins; a null or unmatched name gives null. A refused parameter is named
                    // "ERROR: " plus its name, so its plain name is not found.
                    for (Int32 i = 0; i < this.Count; i++)
                    {
                        String parameterName = (m_internal[i] as MiningParameter).Name;
                        if (null != parameterName)
                        {
                            if (0 == String.Compare(parameterName, name))
                            {
                                return m_internal[i] as MiningParameter;
                            }
                        }
                    }
                }
                return null;
            }
        }

        public MiningParameter this[Int32 index]
        {
            get
            {
                // An index outside 0 to Count-1 throws from the ArrayList.
                return m_internal[index] as MiningParameter;
            }
        }

        #endregion

        #region [IDisposable]

        public void Dispose()
        {
            // Only suppresses finalization; the parameters stay in the list.
            GC.SuppressFinalize(this);
        }

        #endregion
        #region [IEnumerable]

        public IEnumerator GetEnumerator()
        {
            return m_internal.GetEnumerator();
        }

        #endregion
        #region [ICollection]

        public Int32 Count
        {
            get { return m_internal.Count; }
        }

        public Boolean IsSynchronized
        {
            get { return m_internal.IsSynchronized; }
        }

        public Object SyncRoot
        {
            get { return m_internal.SyncRoot; }
        }

        public void CopyTo(Array array, Int32 index)
        {
            m_internal.CopyTo(array, index);
        }
        #endregion
    }
}

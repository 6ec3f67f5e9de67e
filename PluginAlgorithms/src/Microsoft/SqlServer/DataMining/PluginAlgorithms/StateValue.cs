/*
 * Wraps the 8-byte native state value and reads or writes it as one of three kinds: missing, an
 * index or a double. The first 32-bit word is a tag: SpecialStateMissing marks missing, and
 * ValueTypeIndex marks an index kept in the second word. Any other bit pattern is read as a double
 * spanning both words. The static helpers work on a pointer, and the instance members pin m_val
 * and call them.
 */
using System;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    unsafe partial struct __MIDL___MIDL_itf_dmalgo_0000_0002
    {
        // the 8 bytes of a state value: a tag word and an index, or a double
        internal Int32 m_word0;
        internal Int32 m_word1;
    };
};

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    public sealed class StateValue
    {
        private const Int32 SpecialStateMissing = -524288;
        private const Int32 ValueTypeIndex = -524287;

        internal __MIDL___MIDL_itf_dmalgo_0000_0002 m_val;

        /// <summary>
        /// Set keeps the StateStatistics the value was copied from; no member of StateValue writes
        /// back to it.
        /// </summary>
        internal StateStatistics stateStats;

        internal void Set(StateStatistics stats)
        {
            // Copies the value struct, so later SetIndex or SetDouble calls change only this copy
            // and not stats.
            m_val = stats.m_StateStat.Value;
            stateStats = stats;
        }

        public unsafe Boolean IsMissing
        {
            get { fixed (__MIDL___MIDL_itf_dmalgo_0000_0002* p = &m_val) { return IsSVMissing(p); } }
        }

        public unsafe Boolean IsDouble
        {
            get { fixed (__MIDL___MIDL_itf_dmalgo_0000_0002* p = &m_val) { return IsSVDouble(p); } }
        }

        public unsafe UInt32 Index
        {
            get { fixed (__MIDL___MIDL_itf_dmalgo_0000_0002* p = &m_val) { return SVIndexVal(p); } }
        }

        public unsafe Double Double
        {
            get { fixed (__MIDL___MIDL_itf_dmalgo_0000_0002* p = &m_val) { return SVDoubleVal(p); } }
        }

        public unsafe void SetIndex(UInt32 index)
        {
            fixed (__MIDL___MIDL_itf_dmalgo_0000_0002* p = &m_val) { SetIndex(p, index); }
        }

        public unsafe void SetDouble(Double value)
        {
            fixed (__MIDL___MIDL_itf_dmalgo_0000_0002* p = &m_val) { SetDouble(p, value); }
        }

        internal static unsafe Boolean IsSVMissing(__MIDL___MIDL_itf_dmalgo_0000_0002* val)
        {
            // Index 0 also counts as missing: after SetIndex(0), IsMissing is true and IsDouble
            // false, though Index still returns 0.
            return ((((int*)val)[0] == SpecialStateMissing)
                     || (((int*)val)[0] == ValueTypeIndex && ((int*)val)[1] == 0));
        }

        internal static unsafe Boolean IsSVDouble(__MIDL___MIDL_itf_dmalgo_0000_0002* val)
        {
            // Anything not tagged counts as a double, including a double whose first word happens
            // to equal one of the two tags.
            return !IsSVIndex(val) && !IsSVMissing(val);
        }

        internal static unsafe Boolean IsSVIndex(__MIDL___MIDL_itf_dmalgo_0000_0002* val)
        {
            return (((int*)val)[0] == ValueTypeIndex);
        }

        internal static unsafe UInt32 SVIndexVal(__MIDL___MIDL_itf_dmalgo_0000_0002* val)
        {
            // The signed word is cast back, so SetIndex with a value above Int32.MaxValue
            // round-trips unchanged.
            return (UInt32)((int*)val)[1];
        }

        internal static unsafe Double SVDoubleVal(__MIDL___MIDL_itf_dmalgo_0000_0002* val)
        {
            return ((double*)val)[0];
        }

        internal static unsafe void SetMissing(__MIDL___MIDL_itf_dmalgo_0000_0002* val)
        {
            ((int*)val)[0] = SpecialStateMissing;
            ((int*)val)[1] = 0;
        }

        internal static unsafe void SetDouble(__MIDL___MIDL_itf_dmalgo_0000_0002* val, Double r8)
        {
            *(double*)val = r8;
        }

        internal static unsafe void SetIndex(__MIDL___MIDL_itf_dmalgo_0000_0002* val, UInt32 index)
        {
            ((int*)val)[0] = ValueTypeIndex;
            ((int*)val)[1] = (int)index;
        }
    }
}

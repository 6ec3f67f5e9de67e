/*
 * Wraps a server attribute set pointer and answers each query by calling the matching
 * IDMAttributeSet function and passing its result code to Global.Check. After LimitForValidation,
 * GetAttributeStateCount throws InvalidOperationException, while the count, flag and modeling-flag
 * queries keep working.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms {
	public sealed class AttributeSet {
		private unsafe IDMAttributeSet* m_wpAttrSet;
		/// <summary>
		/// Starts false, and once LimitForValidation sets it, it is never cleared for this wrapper;
		/// FailIfValidating throws while it is set.
		/// </summary>
		private Boolean m_fLimitedForValidation;

        [SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
        public static uint Unspecified = uint.MaxValue;

		private void FailIfValidating() {
			if (m_fLimitedForValidation) {
				throw new InvalidOperationException();
			}
		}

		internal unsafe AttributeSet(IDMAttributeSet* in_pAttrSet) {
			m_wpAttrSet = in_pAttrSet;
			m_fLimitedForValidation = false;
		}

		internal void LimitForValidation() {
			m_fLimitedForValidation = true;
		}

		public unsafe UInt32 GetAttributeCount() {
			UInt32 cAtts;
			Global.Check(IDMAttributeSet.GetAttributeCount(m_wpAttrSet, &cAtts));
			return cAtts;
		}

		public unsafe AttributeFlags GetAttributeFlags(UInt32 attribute) {
			UInt32 flags;
			Global.Check(IDMAttributeSet.GetAttributeFlags(m_wpAttrSet, attribute, &flags));
			return (AttributeFlags)flags;
		}

		public unsafe MiningModelingFlag[] GetModelingFlags(UInt32 attribute) {
			int* rgFlags;
			UInt32 cFlags;
			Global.Check(IDMAttributeSet.GetModelingFlags(m_wpAttrSet, attribute, &rgFlags, &cFlags));
			MiningModelingFlag[] flags = new MiningModelingFlag[cFlags];
			for (int i = 0; i < cFlags; i++) {
				flags[i] = (MiningModelingFlag)rgFlags[i];
			}
			// The flag array comes from the server call. Each entry is copied into the managed
			// array first, then the native block is freed with FreeCoTaskMem, so the returned
			// array holds no pointer into it.
			Marshal.FreeCoTaskMem((IntPtr)rgFlags);
			return flags;
		}

		/// <summary>
		/// The states are not known while the set is validated.
		/// </summary>
		public unsafe UInt32 GetAttributeStateCount(UInt32 attribute) {
			FailIfValidating();
			UInt32 cStates;
			Global.Check(IDMAttributeSet.GetAttributeStateCount(m_wpAttrSet, attribute, &cStates));
			return cStates;
		}
	}
}

using System;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms {
	public sealed class AttributeSet {
		private unsafe IDMAttributeSet* m_wpAttrSet;
		private Boolean m_fLimitedForValidation;

        /// <summary>
        /// The value uint.MaxValue stands for an unspecified attribute. It is a public static
        /// field, so it can be reassigned.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
        public static uint Unspecified = uint.MaxValue;

		/// <summary>
		/// Once the set is limited for validation, members that call this throw
		/// InvalidOperationException.
		/// </summary>
		private void FailIfValidating() {
			if (m_fLimitedForValidation) {
				throw new InvalidOperationException();
			}
		}

		internal unsafe AttributeSet(IDMAttributeSet* in_pAttrSet) {
			m_wpAttrSet = in_pAttrSet;
			m_fLimitedForValidation = false;
		}

		/// <summary>
		/// One-way switch; nothing here turns the limit off.
		/// </summary>
		internal void LimitForValidation() {
			m_fLimitedForValidation = true;
		}
	}
}

/*
 * Wraps either a native attribute group pointer or a managed list of output attributes. Each
 * constructor fills one of the two sources and leaves the other null, and both start the index at
 * -1.
 */
using System.Collections;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    /// <summary>
    /// Starts with no native group and index -1.
    /// </summary>
    public sealed class AttributeGroup
    {
        private unsafe IDMAttributeGroup* m_wpAttrGroup;
        private ArrayList m_mrgAttrs;
        private int m_nIndex;

        internal unsafe AttributeGroup(ArrayList mrgOutputAttributes)
        {
            m_wpAttrGroup = null;
            m_mrgAttrs = mrgOutputAttributes;
            m_nIndex = -1;
        }

        internal unsafe AttributeGroup(IDMAttributeGroup* in_pAttrGroup)
        {
            m_wpAttrGroup = in_pAttrGroup;
            m_mrgAttrs = null;
            m_nIndex = -1;
        }
    }
}

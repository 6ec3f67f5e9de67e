using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    /// <summary>
    /// Hands a plug-in the XML writer that records its PMML content while the server asks for it.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased")]
    public sealed class PMMLWriter
    {
        private AlgorithmBase m_algorithm;

        internal PMMLWriter(AlgorithmBase algorithm)
        {
            m_algorithm = algorithm;
        }

        public XmlWriter Writer
        {
            get { return m_algorithm.GetPMMLWriter(); }
        }
    }
}

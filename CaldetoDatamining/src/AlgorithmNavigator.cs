/*
 * Presents the model's content to the SQL Server data mining plugin framework as one tree holding
 * a single model node with id 0 and unique name "0". That node has no parents or children. Every
 * numeric property it reports is the total case count from the algorithm's marginal statistics.
 */
using Microsoft.SqlServer.DataMining.PluginAlgorithms;
using System;

namespace Caldeto.Datamining
{
    class AlgorithmNavigator: AlgorithmNavigationBase 
    {
        private Algorithm algorithm;
        private bool forDMDimension;

        /// <summary>
        /// Keeps the algorithm so that numeric node properties can read its marginal statistics.
        /// </summary>
        public AlgorithmNavigator(Algorithm currentAlgorithm, bool dmDimension)
        {
            algorithm = currentAlgorithm;
            forDMDimension = dmDimension;
        }

        /// <summary>
        /// Returning false ends navigation after the first and only tree.
        /// </summary>
        protected override bool MoveToNextTree()
        {
            return false;
        }
        protected override int GetCurrentNodeId()
        {
            return 0;
        }
        /// <summary>
        /// Only id 0, the current node, is valid, so LocateNode fails for any other id.
        /// </summary>
        protected override bool ValidateNodeId(int nodeId)
        {
            return nodeId == GetCurrentNodeId();
        }
        protected override bool LocateNode(int nodeId)
        {
            return ValidateNodeId(nodeId); 
        }

        /// <summary>
        /// This is the inverse of GetUniqueNameFromNodeId, mapping "0" to 0. A non-numeric name
        /// makes Convert.ToInt32 throw.
        /// </summary>
        protected override int GetNodeIdFromUniqueName(string nodeUniqueName)
        {
            return Convert.ToInt32(nodeUniqueName);
        }

        protected override string GetUniqueNameFromNodeId(int nodeId)
        {
            return nodeId.ToString();
        }

        /// <summary>
        /// With zero parents and zero children, the move methods do nothing and the id getters
        /// return -1.
        /// </summary>
        protected override uint GetParentCount()
        {
            return 0;
        }

        protected override void MoveToParent(uint parentIndex)
        { 
            
        }

        protected override int GetParentNodeId(uint parentIndex)
        {
            return -1;
        }

        protected override uint GetChildrenCount()
        {
            return 0;
        }

        protected override void MoveToChild(uint childIndex)
        { 
        }

        protected override int GetChildNodeId(uint childIndex)
        {
            return -1;
        }

        protected override NodeType GetNodeType()
        {
            return NodeType.Model;
        }

        protected override string GetNodeUniqueName()
        {
            return GetUniqueNameFromNodeId(GetCurrentNodeId());
        }

        /// <summary>
        /// The unique name of the one node, under which the algorithm places every case.
        /// </summary>
        internal string ModelNodeUniqueName
        {
            get { return GetNodeUniqueName(); }
        }

        protected override uint[] GetNodeAttributes()
        {
            return null;
        }

        /// <summary>
        /// The requested property is ignored, so every numeric property gives the same total case
        /// count.
        /// </summary>
        protected override double GetDoubleNodeProperty(NodeProperty property)
        {
            return algorithm.MarginalStats.GetTotalCasesCount();
        }

        protected override string GetStringNodeProperty(NodeProperty property)
        {
            return "";
        }

        /// <summary>
        /// Returns an empty array rather than null, so the node has no distribution rows.
        /// </summary>
        protected override AttributeStatistics[] GetNodeDistribution()
        {
            return new AttributeStatistics[0];
        }
    }
}

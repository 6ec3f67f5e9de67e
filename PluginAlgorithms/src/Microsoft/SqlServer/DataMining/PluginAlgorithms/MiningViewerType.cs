/*
 * Names the viewers an algorithm can report for its model, one public static string per viewer.
 * The class holds no instance state and only groups the names.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    public sealed class MiningViewerType
    {
        /// <summary>
        /// These are static fields rather than constants, so any caller can reassign them at run
        /// time; the suppression silences the analysis rule about visible non-constant fields.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
        public static String MicrosoftTree = "Microsoft_Tree_Viewer";
        [SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
        public static String MicrosoftCluster = "Microsoft_Cluster_Viewer";
        [SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
        public static String MicrosoftSequenceCluster = "Microsoft_SequenceCluster_Viewer";
        [SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
        public static String MicrosoftTimeSeries = "Microsoft_TimeSeries_Viewer";
        [SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
        public static String MicrosoftNaiveBayesian = "Microsoft_NaiveBayesian_Viewer";
        [SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
        public static String MicrosoftAssociationRules = "Microsoft_AssociationRules_Viewer";
        [SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
        public static String MicrosoftNeuralNetwork = "Microsoft_NeuralNetwork_Viewer";
    }
};

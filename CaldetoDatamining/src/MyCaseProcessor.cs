using Microsoft.SqlServer.DataMining.PluginAlgorithms;
using Caldeto.Datamining.SMO;

namespace Caldeto.Datamining
{
   /// <summary>
    /// Collects the cases passed to the ProcessCase function into one set of instances per target state.
    /// </summary>
    public class MyCaseProcessor : ICaseProcessor
    {
        private Algorithm algo;
        public Instances[] instances;
        public int total = 0;

        public MyCaseProcessor(Algorithm algo)
        {
            this.algo = algo;
            // There is one instance set per state of the target attribute, so a target label
            // outside 0 to count minus 1 would go past the array.
            instances = new Instances[algo.AttributeSet.GetAttributeStateCount(algo.TargetAttribute)];
            // A continuous target has no states: all its cases go into one set.
            if (algo.continuousTarget)
            {
                instances = new Instances[1];
            }

            //Initialize classes
            int[] labels = algo.getLabels();
            for (int i = 0; i < instances.Length; i++)
            {
                // Every set starts empty but shares the same label array, so sets for unseen
                // classes still exist with zero instances.
                instances[i] = new Instances(new Instance[0], labels, 0);
            }
        }
        public void ProcessCase(long caseID, MiningCase inputCase)
        {
            uint targetInd; //index of target column
            int attributeCount; //number of non-zero attributes in this instance
            double[] input;
            algo.getValues(inputCase, out input, out targetInd, out attributeCount);

            //Initialize an piece of instance
            Instance inst = new Instance(1.0, (int)targetInd, input, algo.getLabels());
            inst.target = algo.getTargetValue(inputCase);

            //load attributes size
            inst.size = algo.attributeSize;
            // The case is filed under its own label, which comes from the target index returned by
            // getValues.
            instances[inst.label].addInstance(inst);

            //record the attribute count of this case
            instances[inst.label].attributeSize = attributeCount;

            // Counts cases across all classes and equals the sum of the instances added to every
            // set.
            total += 1;
        }
    }
}

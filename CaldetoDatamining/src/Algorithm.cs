/*
 * Trains and serves a support vector model inside the data mining plug-in framework. InsertCases
 * picks the target attribute and lays out the input vectors with PrepareInputs. It then lets a
 * case processor collect the cases, where instances[a] holds the cases of state a, and trains
 * either one regression or one BinarySMO for each pair of states that both have cases. Predict
 * encodes a case with getValues and either returns the regression value or turns the pairwise
 * votes into state probabilities. SaveContent and LoadContent write and read the model in the same
 * field order, and LoadContent rebuilds the input layout from the attribute set before it reads
 * any support vector.
 */
using System;
using System.Linq;
using Microsoft.SqlServer.DataMining.PluginAlgorithms;
using Caldeto.Datamining.SMO;

namespace Caldeto.Datamining
{
    /// <summary>
    /// The Support Vector Machine: one binary SMO classifier for each pair of target states, which
    /// vote on the state of a case; for a continuous target, one least-squares SVM regression.
    /// </summary>
    public class Algorithm : AlgorithmBase
    {
        // persistence scope tags
        private const int ModelScope = 1;
        /// <summary>
        /// ModelScope wraps the whole model and ClassifierScope each classifier inside it, so
        /// SaveContent and LoadContent must open them in the same nesting.
        /// </summary>
        private const int ClassifierScope = 2;

        /// <summary>The predictable attribute (the one flagged MAIN when several are predictable).</summary>
        public uint TargetAttribute;
        /// <summary>Whether the predictable attribute is continuous, so its value is regressed.</summary>
        public bool continuousTarget;
        /// <summary>The length of an input vector.</summary>
        public int attributeSize;

        /// <summary>
        /// Set from KERNEL_TYPE in InsertCases or read back in LoadContent; CreateKernel treats any
        /// value other than 1 or 2 as linear.
        /// </summary>
        private int kernelType;     // 0 linear, 1 polynomial, 2 RBF
        /// <summary>
        /// exponent and inhomogeneous matter only to the polynomial kernel and gamma only to RBF,
        /// yet all three are parsed and persisted whatever the kernel.
        /// </summary>
        private double exponent;
        private double gamma;
        private bool inhomogeneous;
        /// <summary>
        /// For each target state, its number of training cases; for a continuous target, one entry
        /// holding the regression's coefficient count. It fills each state's Support in Predict,
        /// and its maximum picks the answer when no classifier was trained.
        /// </summary>
        private double[] classSupport;
        /// <summary>
        /// Pairwise classifiers in (a, b) order with a &lt; b, leaving out pairs where either state
        /// had no cases; a continuous target keeps its one regression here.
        /// </summary>
        private BinarySMO[] classifiers;

        // input layout: the first slot of each attribute (-1 for the target), whether it is
        // continuous, and its scaling range
        private int[] offsets;
        private bool[] continuous;
        private double[] minimum;
        private double[] range;
        /// <summary>
        /// One entry per target state holding its own index, so labels[i] == i; its length sizes
        /// votes and classSupport.
        /// </summary>
        private int[] labels;

        /// <summary>
        /// Lays out the input attributes (the target left out): a continuous attribute takes one slot
        /// scaled to [0,1] by its marginal minimum and maximum, a discrete one a slot for each state.
        /// </summary>
        private void PrepareInputs()
        {
            uint count = AttributeSet.GetAttributeCount();
            offsets = new int[count];
            continuous = new bool[count];
            minimum = new double[count];
            range = new double[count];
            attributeSize = 0;
            for (uint att = 0; att < count; att++)
            {
                AttributeFlags flags = AttributeSet.GetAttributeFlags(att);
                // The target is skipped even when it is also flagged Input, so it never appears in
                // its own input vector; non-input attributes also get -1 and getValues passes over
                // them.
                if (att == TargetAttribute || (flags & AttributeFlags.Input) == 0)
                {
                    offsets[att] = -1;
                    continue;
                }
                // Example: a continuous input, then a three-state discrete input, then the target
                // give offsets 0, 1, -1 and attributeSize 4.
                offsets[att] = attributeSize;
                continuous[att] = (flags & AttributeFlags.Continuous) != 0;
                if (continuous[att])
                {
                    AttributeStatistics stats = MarginalStats.GetAttributeStats(att);
                    minimum[att] = stats.Min;
                    // A zero range, where every training value is equal, makes getValues leave the
                    // slot at 0.
                    range[att] = stats.Max - stats.Min;
                    attributeSize += 1;
                }
                else
                {
                    attributeSize += (int)AttributeSet.GetAttributeStateCount(att);
                }
            }
            // Needs TargetAttribute already set, which is why InsertCases and LoadContent both
            // choose or read the target before calling PrepareInputs.
            continuousTarget = (AttributeSet.GetAttributeFlags(TargetAttribute) & AttributeFlags.Continuous) != 0;
            labels = new int[AttributeSet.GetAttributeStateCount(TargetAttribute)];
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i] = i;
            }
        }

        /// <summary>
        /// Returns the live array, not a copy.
        /// </summary>
        public int[] getLabels()
        {
            return labels;
        }

        /// <summary>
        /// The case's input vector, its target state (0 for a continuous target) and the number of its
        /// non-zero inputs.
        /// </summary>
        public void getValues(MiningCase inputCase, out double[] input, out uint targetInd, out int attributeCount)
        {
            // Every slot starts at 0, so a skipped continuous value and every unselected discrete
            // state contribute 0.
            input = new double[attributeSize];
            attributeCount = 0;
            for (uint att = 0; att < offsets.Length; att++)
            {
                if (offsets[att] < 0)
                {
                    continue;
                }
                StateValue value = inputCase[att];
                if (continuous[att])
                {
                    // Example: marginal min 10, max 30 and value 25 give (25 - 10) / 20 = 0.75; a
                    // value beyond the training range scales outside [0, 1].
                    if (!value.IsMissing && value.IsDouble && range[att] > 0)
                    {
                        input[offsets[att]] = (value.Double - minimum[att]) / range[att];
                    }
                }
                else
                {
                    // One-hot encoding: the slot for the case's state index is set to 1, and a
                    // missing value sets the attribute's first slot.
                    input[offsets[att] + (value.IsMissing ? 0 : (int)value.Index)] = 1.0;
                }
            }
            // Counts non-zero slots, so a continuous value equal to its minimum scales to 0 and is
            // not counted.
            foreach (double x in input)
            {
                if (x != 0.0)
                {
                    attributeCount++;
                }
            }
            StateValue target = inputCase[TargetAttribute];
            targetInd = (target.IsMissing || continuousTarget) ? 0 : target.Index;
        }

        /// <summary>The case's target value when the target is continuous; NaN when it is missing.</summary>
        public double getTargetValue(MiningCase inputCase)
        {
            StateValue target = inputCase[TargetAttribute];
            // NaN is the marker buildRegression looks for to leave a case out of the regression.
            return target.IsDouble ? target.Double : double.NaN;
        }

        /// <summary>
        /// Each call returns a fresh kernel with an empty cache; this matters because the cache is
        /// keyed by case positions within one training array, so one kernel shared by several
        /// classifiers would return another array's values.
        /// </summary>
        private Kernel CreateKernel(int cacheSize)
        {
            if (kernelType == 1)
            {
                return new PolynomialKernel(exponent, inhomogeneous, cacheSize);
            }
            if (kernelType == 2)
            {
                return new RBFKernel(gamma, cacheSize);
            }
            return new LinearKernel(cacheSize);
        }

        protected override void InsertCases(PushCaseSet caseSet, MiningParameterCollection trainingParameters)
        {
            // C and CACHE_SIZE are cast directly, so their values must already be a double and an
            // int; EXPONENT and GAMMA go through Convert.
            double c = (double)trainingParameters["C"].Value;
            int cacheSize = (int)trainingParameters["CACHE_SIZE"].Value;
            string kernel = ((string)trainingParameters["KERNEL_TYPE"].Value).ToLower();
            // Any name other than polynomial or rbf, in any letter case, selects the linear
            // kernel.
            kernelType = (kernel == "polynomial") ? 1 : (kernel == "rbf") ? 2 : 0;
            exponent = Convert.ToDouble(trainingParameters["EXPONENT"].Value);
            gamma = Convert.ToDouble(trainingParameters["GAMMA"].Value);
            inhomogeneous = ((string)trainingParameters["INHOMOGENEOUS"].Value).ToLower() == "true";

            bool found = false;
            // The first output attribute is taken, and a later output attribute replaces it only
            // if it carries the MAIN modeling flag, so with several MAIN attributes the last one
            // wins.
            for (uint att = 0; att < AttributeSet.GetAttributeCount(); att++)
            {
                if ((AttributeSet.GetAttributeFlags(att) & AttributeFlags.Output) != 0
                    && (!found || Array.IndexOf(AttributeSet.GetModelingFlags(att), Metadata.MainAttributeFlag) >= 0))
                {
                    TargetAttribute = att;
                    found = true;
                }
            }
            // Must come after target selection, since the layout excludes TargetAttribute and
            // reads its flags.
            PrepareInputs();

            MyCaseProcessor processor = new MyCaseProcessor(this);
            // The classifiers are built from processor.instances, so every case has to have gone
            // through the processor before the lines below run.
            caseSet.StartCases(processor);

            if (continuousTarget)
            {
                BinarySMO regression = new BinarySMO(0, 0);
                // The regression trains only on instances[0]; inside buildRegression, cases whose
                // target is NaN are dropped.
                regression.buildRegression(processor.instances[0], c, CreateKernel(cacheSize));
                // its support: the cases with a known target, one coefficient each
                classSupport = new double[] { regression.coefficients.Length };
                classifiers = new BinarySMO[] { regression };
                return;
            }

            classSupport = new double[labels.Length];
            System.Collections.Generic.List<BinarySMO> trained = new System.Collections.Generic.List<BinarySMO>();
            // With k states that all have cases this trains k(k-1)/2 classifiers, so 4 states give
            // 6; a state with no cases gets no classifier and so can win no vote.
            for (int a = 0; a < labels.Length; a++)
            {
                classSupport[a] = processor.instances[a].numInstances;
                for (int b = a + 1; b < labels.Length; b++)
                {
                    if (processor.instances[a].numInstances > 0 && processor.instances[b].numInstances > 0)
                    {
                        BinarySMO smo = new BinarySMO(a, b);
                        // A separate kernel for each classifier, so no two classifiers share a
                        // cache.
                        smo.buildClassifier(processor.instances[a], processor.instances[b], c, CreateKernel(cacheSize));
                        trained.Add(smo);
                    }
                }
            }
            classifiers = trained.ToArray();
        }

        /// <summary>
        /// Each pairwise classifier votes; a state's probability is its share of the votes. With a
        /// single trained state, that state gets every vote. A continuous target gets one state, the
        /// regression's value.
        /// </summary>
        protected override void Predict(MiningCase inputCase, PredictionResult predictionResult)
        {
            double[] input;
            uint targetInd;
            int attributeCount;
            getValues(inputCase, out input, out targetInd, out attributeCount);

            AttributeStatistics stats = new AttributeStatistics();
            stats.Attribute = TargetAttribute;
            // Cache size 0 is enough because decision evaluates the kernel on vectors, a path that
            // never touches the cache.
            Kernel kernel = CreateKernel(0);
            if (continuousTarget)
            {
                StateStatistics predicted = new StateStatistics();
                StateValue number = new StateValue();
                // classSupport[0] is the regression's coefficient count, set by InsertCases or
                // LoadContent.
                number.SetDouble(classifiers[0].decision(input, kernel));
                predicted.Value = number;
                predicted.Probability = 1;
                predicted.Support = classSupport[0];
                stats.StateStatistics.Add(predicted);
                predictionResult.AddPrediction(stats);
                return;
            }

            double[] votes = new double[labels.Length];
            foreach (BinarySMO smo in classifiers)
            {
                // A positive score votes for classA, the lower state index, and zero or below for
                // classB; each classifier casts exactly one vote, so the votes sum to
                // classifiers.Length.
                votes[smo.decision(input, kernel) > 0 ? smo.classA : smo.classB] += 1;
            }
            // No classifier means at most one state had cases; the state with the most training
            // cases then gets the single vote, and Array.IndexOf picks the first one on a tie.
            if (classifiers.Length == 0)
            {
                votes[Array.IndexOf(classSupport, classSupport.Max())] = 1;
            }
            // Example: with 3 classifiers, a state winning two of them gets 2/3 and another state
            // 1/3; the Max with 1 gives the fallback vote a probability of 1.
            double total = Math.Max(1, classifiers.Length);

            for (uint state = 0; state < labels.Length; state++)
            {
                StateStatistics stateStats = new StateStatistics();
                StateValue value = new StateValue();
                value.SetIndex(state);
                stateStats.Value = value;
                stateStats.Probability = votes[state] / total;
                stateStats.Support = classSupport[state];
                stats.StateStatistics.Add(stateStats);
            }
            predictionResult.AddPrediction(stats);
        }

        protected override AlgorithmNavigationBase GetNavigator(bool forDMDimensionContent)
        {
            return new AlgorithmNavigator(this, forDMDimensionContent);
        }

        /// <summary>
        /// Every case lies under the navigator's one node (the library keeps to the server's maximum).
        /// </summary>
        protected override string[] GetNodeIDsForCase(DrillThroughNodeFlags nodeFlags, long caseId, MiningCase inputCase, ulong maxNodes)
        {
            // The name comes from a navigator built just for this call and reads nothing from the
            // case, so caseId, inputCase and maxNodes do not change the answer.
            return new string[] { new AlgorithmNavigator(this, nodeFlags == DrillThroughNodeFlags.DimensionContent).ModelNodeUniqueName };
        }

        /// <summary>
        /// Writes the target, the kernel settings, the support array, then for each classifier its
        /// classes, bias, and each coefficient followed by its support vector's values. LoadContent
        /// reads back exactly this order, and it reads attributeSize values for each support
        /// vector.
        /// </summary>
        protected override void SaveContent(PersistenceWriter writer)
        {
            writer.OpenScope(ModelScope);
            writer.SetValue((long)TargetAttribute);
            writer.SetValue(kernelType);
            writer.SetValue(exponent);
            writer.SetValue(gamma);
            writer.SetValue(inhomogeneous ? 1 : 0);
            writer.SetValue(classSupport.Length);
            foreach (double support in classSupport)
            {
                writer.SetValue(support);
            }
            writer.SetValue(classifiers.Length);
            foreach (BinarySMO smo in classifiers)
            {
                writer.OpenScope(ClassifierScope);
                writer.SetValue(smo.classA);
                writer.SetValue(smo.classB);
                writer.SetValue(smo.bias);
                writer.SetValue(smo.coefficients.Length);
                for (int i = 0; i < smo.coefficients.Length; i++)
                {
                    writer.SetValue(smo.coefficients[i]);
                    foreach (double x in smo.supportVectors[i])
                    {
                        writer.SetValue(x);
                    }
                }
                writer.CloseScope();
            }
            writer.CloseScope();
        }

        /// <summary>
        /// ReadLong and ReadDouble wrap the reader's out-parameter GetValue so that LoadContent can
        /// read values inside expressions.
        /// </summary>
        private static long ReadLong(PersistenceReader reader)
        {
            long value;
            reader.GetValue(out value);
            return value;
        }

        private static double ReadDouble(PersistenceReader reader)
        {
            double value;
            reader.GetValue(out value);
            return value;
        }

        protected override void LoadContent(PersistenceReader reader)
        {
            reader.OpenScope(ModelScope);
            TargetAttribute = (uint)ReadLong(reader);
            kernelType = (int)ReadLong(reader);
            exponent = ReadDouble(reader);
            gamma = ReadDouble(reader);
            inhomogeneous = ReadLong(reader) != 0;
            // Runs as soon as the target is known because it sets attributeSize, which sizes every
            // support vector read below.
            PrepareInputs();
            classSupport = new double[ReadLong(reader)];
            for (int i = 0; i < classSupport.Length; i++)
            {
                classSupport[i] = ReadDouble(reader);
            }
            classifiers = new BinarySMO[ReadLong(reader)];
            for (int k = 0; k < classifiers.Length; k++)
            {
                reader.OpenScope(ClassifierScope);
                // C# evaluates the arguments left to right, so classA is read before classB,
                // matching the order in SaveContent.
                BinarySMO smo = new BinarySMO((int)ReadLong(reader), (int)ReadLong(reader));
                smo.bias = ReadDouble(reader);
                smo.coefficients = new double[ReadLong(reader)];
                smo.supportVectors = new double[smo.coefficients.Length][];
                for (int i = 0; i < smo.coefficients.Length; i++)
                {
                    smo.coefficients[i] = ReadDouble(reader);
                    smo.supportVectors[i] = new double[attributeSize];
                    for (int j = 0; j < attributeSize; j++)
                    {
                        smo.supportVectors[i][j] = ReadDouble(reader);
                    }
                }
                classifiers[k] = smo;
                reader.CloseScope();
            }
            reader.CloseScope();
        }
    }
}

/*
 * Provides the training data holders, the kernel functions and the two-class trainer used by the
 * support vector algorithm. Instances groups Instance vectors; BinarySMO.buildClassifier runs a
 * simplified sequential minimal optimization over two such groups, and buildRegression solves a
 * least-squares linear system over one. Both read the kernel through eval by case index, which
 * caches values under a key built from the pair of positions in the training array. decision
 * instead evaluates the kernel directly on vectors and so bypasses the cache. A trained BinarySMO
 * consists only of coefficients, support vectors and a bias.
 */
using System;
using System.Collections.Generic;

namespace Caldeto.Datamining.SMO
{
    /// <summary>
    /// One training case: its input vector and the index of its target state, or its target value
    /// when the target is continuous.
    /// </summary>
    public class Instance
    {
        /// <summary>
        /// The constructor does not set target, so it starts at 0; buildRegression treats a NaN
        /// target as unknown. size is copied from values.Length once, at construction.
        /// </summary>
        public double weight;
        public int label;
        public double target;
        public double[] values;
        public int[] labels;
        public int size;

        public Instance(double weight, int label, double[] values, int[] labels)
        {
            this.weight = weight;
            this.label = label;
            this.values = values;
            this.labels = labels;
            this.size = values.Length;
        }
    }

    /// <summary>
    /// The training cases of one target state.
    /// </summary>
    public class Instances
    {
        private List<Instance> list;
        public int[] labels;
        public int attributeSize;

        public Instances(Instance[] instances, int[] labels, int attributeSize)
        {
            // The given array is copied into a new list, so later addInstance calls leave that
            // array untouched.
            this.list = new List<Instance>(instances);
            this.labels = labels;
            this.attributeSize = attributeSize;
        }

        public void addInstance(Instance inst)
        {
            list.Add(inst);
        }

        public int numInstances
        {
            get { return list.Count; }
        }

        public Instance instance(int i)
        {
            return list[i];
        }
    }

    /// <summary>
    /// A kernel function, with a cache of up to cacheSize values between training cases.
    /// </summary>
    public abstract class Kernel
    {
        private int cacheSize;
        /// <summary>
        /// Maps the symmetric pair key from eval(i, j, data) to its kernel value; it belongs to one
        /// kernel and so to one training array.
        /// </summary>
        private Dictionary<long, double> cache = new Dictionary<long, double>();

        protected Kernel(int cacheSize)
        {
            this.cacheSize = cacheSize;
        }

        public abstract double eval(double[] x, double[] y);

        protected static double dot(double[] x, double[] y)
        {
            double sum = 0;
            // Loops over x's length, so y must be at least as long; both come from the same input
            // layout.
            for (int i = 0; i < x.Length; i++)
            {
                sum += x[i] * y[i];
            }
            return sum;
        }

        /// <summary>
        /// The kernel between training cases i and j; once the cache is full it starts over.
        /// </summary>
        public double eval(int i, int j, double[][] data)
        {
            // Putting the smaller index first makes K(i, j) and K(j, i) share one key, and since
            // both indices are below data.Length the key is unique. Example: with 5 cases, both
            // (3, 1) and (1, 3) give 1*5 + 3 = 8.
            long key = (long)Math.Min(i, j) * data.Length + Math.Max(i, j);
            double value;
            if (cache.TryGetValue(key, out value))
            {
                return value;
            }
            value = eval(data[i], data[j]);
            if (cacheSize > 0)
            {
                // When the cache reaches cacheSize, the whole cache is dropped rather than one
                // entry; a cacheSize of 0 or less stores nothing.
                if (cache.Count >= cacheSize)
                {
                    cache.Clear();
                }
                cache[key] = value;
            }
            return value;
        }
    }

    /// <summary>x·y</summary>
    public class LinearKernel : Kernel
    {
        public LinearKernel(int cacheSize) : base(cacheSize) { }

        public override double eval(double[] x, double[] y)
        {
            return dot(x, y);
        }
    }

    /// <summary>(x·y)^exponent, or (x·y+1)^exponent when inhomogeneous</summary>
    public class PolynomialKernel : Kernel
    {
        private double exponent;
        private bool inhomogeneous;

        public PolynomialKernel(double exponent, bool inhomogeneous, int cacheSize) : base(cacheSize)
        {
            this.exponent = exponent;
            this.inhomogeneous = inhomogeneous;
        }

        public override double eval(double[] x, double[] y)
        {
            // Example: x·y = 2 with exponent 3 gives 8, or 27 when inhomogeneous.
            return Math.Pow(dot(x, y) + (inhomogeneous ? 1.0 : 0.0), exponent);
        }
    }

    /// <summary>exp(-gamma·|x-y|²)</summary>
    public class RBFKernel : Kernel
    {
        private double gamma;

        public RBFKernel(double gamma, int cacheSize) : base(cacheSize)
        {
            this.gamma = gamma;
        }

        public override double eval(double[] x, double[] y)
        {
            double sum = 0;
            for (int i = 0; i < x.Length; i++)
            {
                sum += (x[i] - y[i]) * (x[i] - y[i]);
            }
            // Identical vectors give 1, and the value falls toward 0 as the squared distance
            // grows, faster for a larger gamma.
            return Math.Exp(-gamma * sum);
        }
    }

    /// <summary>
    /// A two-class SVM trained by sequential minimal optimization: classA is +1, classB is -1, and
    /// decision(x) = sum(coefficient·K(sv, x)) + bias.
    /// </summary>
    public class BinarySMO
    {
        /// <summary>
        /// Tolerance is the KKT slack that picks a case to optimize; Epsilon is both the smallest
        /// usable bound gap and the smallest alpha kept as a support vector; MaxPasses is how many
        /// sweeps in a row without change end training.
        /// </summary>
        private const double Tolerance = 1e-3;
        private const double Epsilon = 1e-12;
        private const int MaxPasses = 10;

        public int classA;
        public int classB;
        public double bias;
        /// <summary>
        /// Empty by default, so an untrained classifier's decision is just its bias.
        /// </summary>
        public double[] coefficients = new double[0];
        public double[][] supportVectors = new double[0][];

        public BinarySMO(int classA, int classB)
        {
            this.classA = classA;
            this.classB = classB;
        }

        public double decision(double[] x, Kernel kernel)
        {
            double sum = bias;
            for (int i = 0; i < coefficients.Length; i++)
            {
                // Uses the uncached vector form of eval, so the kernel's cache size has no effect
                // here.
                sum += coefficients[i] * kernel.eval(supportVectors[i], x);
            }
            return sum;
        }

        public void buildClassifier(Instances a, Instances b, double C, Kernel kernel)
        {
            int n = a.numInstances + b.numInstances;
            double[][] x = new double[n][];
            double[] y = new double[n];
            // The cases of a come first with label +1 and those of b follow with -1; x refers to
            // the instances' own arrays rather than to copies.
            for (int i = 0; i < n; i++)
            {
                bool inA = i < a.numInstances;
                x[i] = inA ? a.instance(i).values : b.instance(i - a.numInstances).values;
                y[i] = inA ? 1.0 : -1.0;
            }

            double[] alpha = new double[n];
            double bias = 0;
            // Fixed seed, so the same cases in the same order always train the same model.
            Random random = new Random(1);
            int passes = 0;
            // Stops after MaxPasses sweeps in a row change nothing, or after 100n + 1000 sweeps,
            // which is 3000 for 20 cases.
            for (int iteration = 0; passes < MaxPasses && iteration < 100 * n + 1000; iteration++)
            {
                int changed = 0;
                for (int i = 0; i < n; i++)
                {
                    double Ei = f(i, x, y, alpha, bias, kernel) - y[i];
                    // Only cases that break the KKT conditions by more than Tolerance are
                    // optimized: a margin error whose alpha can still grow, or a case past the
                    // margin whose alpha is still above 0.
                    if (!((y[i] * Ei < -Tolerance && alpha[i] < C) || (y[i] * Ei > Tolerance && alpha[i] > 0)))
                    {
                        continue;
                    }
                    if (n < 2)
                    {
                        continue;
                    }
                    // Draws from n - 1 positions and shifts past i, so j is never i; with n = 5
                    // and i = 2, a draw of 2 gives j = 3.
                    int j = random.Next(n - 1);
                    j = (j >= i) ? j + 1 : j;
                    double Ej = f(j, x, y, alpha, bias, kernel) - y[j];
                    double ai = alpha[i], aj = alpha[j];
                    // L and H bound alpha[j] so that both alphas stay in [0, C] while
                    // y[i]·alpha[i] + y[j]·alpha[j] keeps its value.
                    double L = (y[i] != y[j]) ? Math.Max(0, aj - ai) : Math.Max(0, ai + aj - C);
                    double H = (y[i] != y[j]) ? Math.Min(C, C + aj - ai) : Math.Min(C, ai + aj);
                    double Kij = kernel.eval(i, j, x), Kii = kernel.eval(i, i, x), Kjj = kernel.eval(j, j, x);
                    double eta = 2 * Kij - Kii - Kjj;
                    // The step needs a negative eta to be a maximum along this pair; an empty
                    // interval leaves no room to move.
                    if (H - L < Epsilon || eta >= 0)
                    {
                        continue;
                    }
                    alpha[j] = Math.Min(H, Math.Max(L, aj - y[j] * (Ei - Ej) / eta));
                    // A step under 1e-5 is undone and not counted, so tiny moves cannot keep
                    // resetting the pass counter.
                    if (Math.Abs(alpha[j] - aj) < 1e-5)
                    {
                        alpha[j] = aj;
                        continue;
                    }
                    // Moves alpha[i] by the opposite amount, signed by the labels, which keeps the
                    // sum of alpha·y unchanged.
                    alpha[i] = ai + y[i] * y[j] * (aj - alpha[j]);
                    double b1 = bias - Ei - y[i] * (alpha[i] - ai) * Kii - y[j] * (alpha[j] - aj) * Kij;
                    double b2 = bias - Ej - y[i] * (alpha[i] - ai) * Kij - y[j] * (alpha[j] - aj) * Kjj;
                    // b1 or b2 is taken when its alpha lies strictly inside (0, C), where that
                    // threshold is exact; otherwise their mean is taken.
                    bias = (alpha[i] > 0 && alpha[i] < C) ? b1 : (alpha[j] > 0 && alpha[j] < C) ? b2 : (b1 + b2) / 2;
                    changed++;
                }
                passes = (changed == 0) ? passes + 1 : 0;
            }

            List<double> coef = new List<double>();
            List<double[]> sv = new List<double[]>();
            for (int i = 0; i < n; i++)
            {
                // Cases with alpha at or below Epsilon are dropped, and each kept coefficient
                // folds in its label, so decision needs no y.
                if (alpha[i] > Epsilon)
                {
                    coef.Add(alpha[i] * y[i]);
                    sv.Add(x[i]);
                }
            }
            this.coefficients = coef.ToArray();
            this.supportVectors = sv.ToArray();
            this.bias = bias;
        }

        /// <summary>
        /// Least-squares SVM regression over the cases whose target is known: solves
        /// (K + I/C)·a + b·1 = y with sum(a) = 0, so each case is a support vector with coefficient a
        /// and decision(x) predicts the target.
        /// </summary>
        public void buildRegression(Instances cases, double C, Kernel kernel)
        {
            List<double[]> xs = new List<double[]>();
            List<double> ys = new List<double>();
            for (int i = 0; i < cases.numInstances; i++)
            {
                // A case with a NaN target is left out, and n counts only the cases kept.
                if (!double.IsNaN(cases.instance(i).target))
                {
                    xs.Add(cases.instance(i).values);
                    ys.Add(cases.instance(i).target);
                }
            }
            double[][] x = xs.ToArray();
            int n = x.Length;

            // the augmented system over the unknowns b, a[0] .. a[n-1]
            double[][] m = new double[n + 1][];
            // Row 0 encodes sum(a) = 0: 0 for b, 1 for each a, right side 0. Row i+1 has 1 for b,
            // then K(i, j) with 1/C added on the diagonal, and ys[i] on the right. For n = 2 this
            // is a 3 by 4 matrix.
            m[0] = new double[n + 2];
            for (int i = 0; i < n; i++)
            {
                m[0][i + 1] = 1;
                m[i + 1] = new double[n + 2];
                m[i + 1][0] = 1;
                for (int j = 0; j < n; j++)
                {
                    m[i + 1][j + 1] = kernel.eval(i, j, x) + (i == j ? 1.0 / C : 0.0);
                }
                m[i + 1][n + 1] = ys[i];
            }

            // Gaussian elimination with partial pivoting, then back substitution
            for (int col = 0; col <= n; col++)
            {
                // Swaps in the row with the largest magnitude in this column. Row 0 has 0 in
                // column 0 while every other row has 1, so for n ≥ 1 row 0 is moved down on the
                // first step.
                int pivot = col;
                for (int r = col + 1; r <= n; r++)
                {
                    if (Math.Abs(m[r][col]) > Math.Abs(m[pivot][col]))
                    {
                        pivot = r;
                    }
                }
                double[] row = m[pivot];
                m[pivot] = m[col];
                m[col] = row;
                for (int r = col + 1; r <= n; r++)
                {
                    double factor = m[r][col] / m[col][col];
                    for (int k = col; k <= n + 1; k++)
                    {
                        m[r][k] -= factor * m[col][k];
                    }
                }
            }
            double[] solution = new double[n + 1];
            // Back substitution runs from the last unknown upward; solution[0] is b and
            // solution[1..n] are the coefficients.
            for (int r = n; r >= 0; r--)
            {
                double sum = m[r][n + 1];
                for (int k = r + 1; k <= n; k++)
                {
                    sum -= m[r][k] * solution[k];
                }
                solution[r] = sum / m[r][r];
            }

            this.bias = solution[0];
            this.coefficients = new double[n];
            Array.Copy(solution, 1, this.coefficients, 0, n);
            // Every kept case becomes a support vector, and these are the instances' own arrays.
            this.supportVectors = x;
        }

        /// <summary>
        /// The current output for training case i, using cached kernel values; cases with alpha 0
        /// add nothing and are skipped.
        /// </summary>
        private static double f(int i, double[][] x, double[] y, double[] alpha, double bias, Kernel kernel)
        {
            double sum = bias;
            for (int k = 0; k < x.Length; k++)
            {
                if (alpha[k] != 0)
                {
                    sum += alpha[k] * y[k] * kernel.eval(k, i, x);
                }
            }
            return sum;
        }
    }
}

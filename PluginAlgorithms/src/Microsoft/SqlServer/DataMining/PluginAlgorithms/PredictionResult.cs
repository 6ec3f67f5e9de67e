/*
 * Collects a plug-in's predictions for one Predict call and writes them into the server's output
 * buffers. SetUp records the request flags and limits and builds a bounded binary heap.
 * AddPrediction scores each attribute statistic by its best state, and the heap keeps only the
 * best of them. WriteResults drains the heap best first, filters, sorts and trims each
 * prediction's states, and copies them out. The file also holds the cluster membership record and
 * the navigation base class, whose exported methods wrap the plug-in's node traversal with HRESULT
 * handling.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    // ------------------------------ Prediction Related classes
    // ---------
    public sealed class PredictionResult
    {
        public enum SortDirection
        {
            Ascending = 0,
            Descending
        } ;

        public enum SortBy
        {
            None = 0,
            Support,
            Probability,
            Variance,
            AdjustedProbability
        } ;

        public enum InputAttributesTreatment
        {
            PredictOnlyInputAttributes = 0,
            ExcludeInputAttributes,
            None
        } ;

        /// <summary>
        /// Bounded heap of the kept predictions, built in SetUp.
        /// </summary>
        AttStatsBinaryHeap m_mHeapAttributeDistributions;
        /// <summary>
        /// When set, OutputAttributes is built from this list instead of the server's attribute
        /// group.
        /// </summary>
        ArrayList m_mrgOutputAttributes;
        internal UInt32 m_flags;
        unsafe internal IDMAttributeGroup *m_wpAttrGroup;
        internal UInt32 m_ulMaxPredictions;
        internal UInt32 m_ulMaxStates;
        unsafe internal DMPrediction **m_ppPredictions;
        unsafe internal UInt32 *m_pcPredictions;
        /// <summary>
        /// True when the server handed in an already allocated prediction array.
        /// </summary>
        internal bool m_fPreAlloc;
        internal bool m_fStatesAlloc;
        unsafe internal DMInputAtt *m_rgInputAttValues;
        internal UInt32 m_ulInputAttValues;

        // PredictionResult object is created once per Predict() call on the dataset
        // and is preallocated by product so that it can be reused. It is then reused
        // over and over again, and it's lifetime is controlled by the product so that
        // it doesn't need to persist backpointers to it after Predict() call.
        unsafe internal int SetOutputBuffers
                           (DMPrediction **in_prgPredictions, UInt32 *in_pcPredictions)
        {
            this.m_ppPredictions = in_prgPredictions;
            this.m_pcPredictions = in_pcPredictions;
            // The first 32 bits at the buffer pointer's location decide: nonzero means the server
            // supplied an array, zero means WriteResults must allocate one.
            bool fHaveResults = (*((Int32 *)in_prgPredictions)) != 0;
            this.m_fPreAlloc = fHaveResults;
            if (fHaveResults)
            {
                if (this.m_ulMaxPredictions == UInt32.MaxValue)
                {
                    // we can not return the full results because MaxPredictions
                    // is not set to a reasonable number
                    return unchecked ((int) LocalConstants.E_INVALIDARG);
                }
            }
            return 0;
        }

        /// <summary>
        /// Takes the server's request: its flags, the attributes to predict, the input values,
        /// the limits and the output buffers. Each prediction is of one attribute, so the heap
        /// keeps no more predictions than the model has attributes.
        /// </summary>
        unsafe internal int SetUp(UInt32 in_Flags, IDMAttributeGroup *in_pAttrGroup,
                                  DMInputAtt *in_rgInputAtts, UInt32 in_ulInputAtts,
                                  UInt32 in_ulMaxPredictions, UInt32 in_ulMaxStates, UInt32 in_ulAttributes,
                                  DMPrediction **io_prgPredictions, UInt32 *out_pcPredictions)
        {
            this.m_flags = in_Flags;
            this.m_wpAttrGroup = in_pAttrGroup;
            this.m_rgInputAttValues = in_rgInputAtts;
            this.m_ulInputAttValues = in_ulInputAtts;
            this.m_ulMaxPredictions = in_ulMaxPredictions;
            this.m_ulMaxStates = in_ulMaxStates;
            // m_flags is set just above because the sort properties read it. Capacity is the
            // smaller of MaxPredictions and the attribute count: 10 with 4 attributes keeps 4, 2
            // with 4 attributes keeps the best 2.
            this.m_mHeapAttributeDistributions = new AttStatsBinaryHeap(
                (int)Math.Min(in_ulMaxPredictions, in_ulAttributes), AttributeSortBy, AttributeSortDirection);
            // SetUp must run before AddPrediction and WriteResults, which use the heap and buffers
            // it sets.
            return SetOutputBuffers(io_prgPredictions, out_pcPredictions);
        }

        /// <summary>
        /// Writes the kept predictions best first, each with its states filtered, ordered and cut
        /// as the flags and MaxStates ask.
        /// </summary>
        unsafe internal void WriteResults(IDMContextServices *in_pContext)
        {
            int cKept = m_mHeapAttributeDistributions.Length;
            AttributeStatistics[] kept = new AttributeStatistics[cKept];
            // the heap gives up its worst prediction first
            for (int i = cKept - 1; i >= 0; i--)
            {
                // Filling from the end puts the best at index 0: a descending heap holding 0.2,
                // 0.5 and 0.9 gives up 0.2 first into kept[2] and 0.9 last into kept[0].
                kept[i] = m_mHeapAttributeDistributions.DeleteRoot();
            }
            // Without a preallocated array one is allocated with CoTaskMem, sized for at least one
            // prediction even when none were kept.
            if (!this.m_fPreAlloc)
            {
                *this.m_ppPredictions = (DMPrediction *)Marshal.AllocCoTaskMem(Math.Max(1, cKept) * sizeof(DMPrediction));
            }
            DMPrediction *rgPredictions = *this.m_ppPredictions;
            for (int i = 0; i < cKept; i++)
            {
                ArrayList states = new ArrayList();
                foreach (StateStatistics stateStat in kept[i].m_mrgStateStats)
                {
                    // Missing states are dropped only when the flags exclude them.
                    if (IncludeMissingState || !stateStat.Value.IsMissing)
                    {
                        states.Add(stateStat);
                    }
                }
                if (StateSortBy != SortBy.None)
                {
                    // Sorted ascending by the chosen statistic, then reversed for descending; with
                    // SortBy.None states keep the plug-in's order.
                    states.Sort(new StatisticsComparer(StateSortBy));
                    if (StateSortDirection == SortDirection.Descending)
                    {
                        states.Reverse();
                    }
                }
                // Trim to MaxStates: 5 states with MaxStates 3 keep the first 3 after sorting.
                if ((UInt32)states.Count > this.m_ulMaxStates)
                {
                    states.RemoveRange((int)this.m_ulMaxStates, states.Count - (int)this.m_ulMaxStates);
                }
                // Existing state buffers count as allocated only in a preallocated array whose
                // entry already has a state array.
                this.m_fStatesAlloc = this.m_fPreAlloc && rgPredictions[i].AttStat.rgStateStats != null;
                kept[i].CopyTo(&rgPredictions[i].AttStat, states, IncludeStatistics, this.m_fStatesAlloc);
                // Node id starts at 0 and becomes a string handle only when requested and the
                // prediction carries one.
                rgPredictions[i].NodeId = 0;
                if (IncludeNodeId && kept[i].m_mstrNodeID != null)
                {
                    Global.Check(IDMContextServices.SetString(in_pContext, &rgPredictions[i].NodeId, kept[i].m_mstrNodeID));
                }
            }
            *this.m_pcPredictions = (UInt32)cKept;
        }

        public bool IncludeMissingState
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // True when bit 2 (0x4) is clear: flags 0x4 exclude missing states, flags 0
                // include them.
                return (((~(this.m_flags >> 2)) & 1) != 0);
            }
        }
        public bool IncludeStatistics
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Bit 8 (0x100); both sort-by properties below also need this bit and give
                // SortBy.None without it.
                return (((this.m_flags >> 8) & 1) != 0);
            }
        }
        public bool IncludeNodeId
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Bit 9 (0x200).
                return (((this.m_flags >> 9) & 1) != 0);
            }
        }

        public InputAttributesTreatment InputAttributeRestrictions
        {
            get
            {
                InputAttributesTreatment restriction =
                                InputAttributesTreatment.None;
                UInt32 flags = this.m_flags;
                // Bit 0 is tested first, so flags 0x3 mean ExcludeInputAttributes; neither bit
                // gives None.
                if ((flags & 0x1) != 0)
                {
                    restriction = InputAttributesTreatment.ExcludeInputAttributes;
                }
                else
                    if ((flags & 0x2) != 0)
                {
                    restriction = InputAttributesTreatment.PredictOnlyInputAttributes;
                }
                return restriction;
            }
        }

        public SortDirection AttributeSortDirection
        {
            get
            {
                // Bit 4 set gives Ascending (0), clear gives Descending (1), so flags 0 order
                // attributes descending.
                return (SortDirection)(((~(this.m_flags >> 4)) & 1));
            }
        }

        public SortDirection StateSortDirection
        {
            get
            {
                // Same rule on bit 5 for the states.
                return (SortDirection)(((~(this.m_flags >> 5)) & 1));
            }
        }

        public SortBy AttributeSortBy
        {
            get
            {
                UInt32 flags = this.m_flags;
                // Tried in the order support, probability, adjusted probability, so flags 0x3100
                // sort by support; variance is not offered for attributes.
                if ((flags & 0x100) != 0)
                {
                    if ((flags & 0x1000) != 0)
                    {
                        return SortBy.Support;
                    }
                    if ((flags & 0x2000) != 0)
                    {
                        return SortBy.Probability;
                    }
                    if ((flags & 0x4000) != 0)
                    {
                        return SortBy.AdjustedProbability;
                    }
                }
                return SortBy.None;
            }
        }

        public SortBy StateSortBy
        {
            get
            {
                UInt32 flags = this.m_flags;
                if ((flags & 0x100) != 0)
                {
                    // Tried in the order support, probability, adjusted probability, variance;
                    // flags 0x50100 sort states by probability since 0x10000 is met before
                    // 0x40000.
                    if ((flags & 0x20000) != 0)
                    {
                        return SortBy.Support;
                    }
                    if ((flags & 0x10000) != 0)
                    {
                        return SortBy.Probability;
                    }
                    if ((flags & 0x80000) != 0)
                    {
                        return SortBy.AdjustedProbability;
                    }
                    if ((flags & 0x40000) != 0)
                    {
                        return SortBy.Variance;
                    }
                }
                return SortBy.None;
            }
        }

        public UInt32 MaxPredictions
        {
            get
            {
                return this.m_ulMaxPredictions;
            }
        }

        public UInt32 MaxStates
        {
            get
            {
                return this.m_ulMaxStates;
            }
        }

        unsafe public AttributeGroup OutputAttributes
        {
            get
            {
                // A stored list takes precedence over the server's group.
                if (this.m_mrgOutputAttributes != null)
                {
                    return new AttributeGroup (this.m_mrgOutputAttributes);
                }
                else
                {
                    return new AttributeGroup (this.m_wpAttrGroup);
                }
            }
        }

        public void AddPrediction(AttributeStatistics attStat)
        {
            // When the heap is full, the new prediction replaces the current worst only if it
            // scores better.
            m_mHeapAttributeDistributions.Insert (attStat);
        }
    }

    internal struct StatisticsComparer : IComparer
    {
        private PredictionResult.SortBy m_criterion;

        public StatisticsComparer(PredictionResult.SortBy criterion)
        {
            this.m_criterion = criterion;
        }

        /// <summary>
        /// SortBy.None and any unlisted value score every state 0.0, so all states compare equal.
        /// </summary>
        internal static Double Score(StateStatistics stateStat, PredictionResult.SortBy criterion)
        {
            switch (criterion)
            {
                case PredictionResult.SortBy.Support:
                    return stateStat.m_StateStat.dblSupport;
                case PredictionResult.SortBy.Probability:
                    return stateStat.m_StateStat.dblProbability;
                case PredictionResult.SortBy.Variance:
                    return stateStat.m_StateStat.dblVariance;
                case PredictionResult.SortBy.AdjustedProbability:
                    return stateStat.m_StateStat.dblAdjustedProbability;
            }
            return 0.0;
        }

        /// <summary>
        /// Orders states ascending by the criterion.
        /// </summary>
        public int Compare(object x, object y)
        {
            return Score((StateStatistics)x, m_criterion).CompareTo(Score((StateStatistics)y, m_criterion));
        }
    }

    internal sealed class AttStatsScorePair
    {
        private AttributeStatistics m_attStats;
        private Double m_dblScore;
        private PredictionResult.SortBy m_sortBy;

        /// <summary>
        /// Pair with no statistics and a fixed score, used for the heap's slot 0.
        /// </summary>
        public AttStatsScorePair(PredictionResult.SortBy sortBy, double initialScore)
        {
            m_sortBy = sortBy;
            m_attStats = null;
            m_dblScore = initialScore;
        }

        /// <summary>
        /// An attribute's prediction scores as its best state by the criterion.
        /// </summary>
        public AttStatsScorePair(PredictionResult.SortBy sortBy, AttributeStatistics attStats)
        {
            m_sortBy = sortBy;
            m_attStats = attStats;
            m_dblScore = 0.0;
            // An empty state list leaves the score at 0.0. The maximum is taken whatever the
            // direction, so states at 0.2 and 0.7 by probability score 0.7 for ascending and
            // descending attribute order alike.
            for (int i = 0; i < attStats.m_mrgStateStats.Count; i++)
            {
                Double score = StatisticsComparer.Score((StateStatistics)attStats.m_mrgStateStats[i], sortBy);
                m_dblScore = (i == 0) ? score : Math.Max(m_dblScore, score);
            }
        }

        public AttributeStatistics AttStats
        {
            get { return m_attStats; }
        }

        public Double Score
        {
            get { return m_dblScore; }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator < (AttStatsScorePair asp1, AttStatsScorePair asp2)
        {
            // All four comparisons look only at the score.
            return asp1.m_dblScore < asp2.m_dblScore;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator > (AttStatsScorePair asp1, AttStatsScorePair asp2)
        {
            return asp1.m_dblScore > asp2.m_dblScore;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator <= (AttStatsScorePair asp1, AttStatsScorePair asp2)
        {
            return asp1.m_dblScore <= asp2.m_dblScore;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator >= (AttStatsScorePair asp1, AttStatsScorePair asp2)
        {
            return asp1.m_dblScore >= asp2.m_dblScore;
        }
    }

    internal sealed class AttStatsBinaryHeap
    {
        // We're not reusing the prediction result object between calls, so
        // we can safely create those in the constructor.
        private int m_Size;
        private int m_maxSize;
        private bool m_fMinimumHeap;
        private AttStatsScorePair[] m_H;
        private PredictionResult.SortBy m_sortBy;

        public AttStatsBinaryHeap(int in_maxSize,
                PredictionResult.SortBy sortBy,
                PredictionResult.SortDirection sortDirection)
        {
            // Holds up to m_maxSize pairs in slots 1 to m_Size of a one-based array. Slot 0 keeps
            // a pair whose extreme score ends every upward sift at the root, and the root is
            // always the worst kept pair for the direction.
            m_Size = 0;
            m_maxSize = in_maxSize;
            // Descending needs the largest scores, so the root holds the smallest kept score to be
            // evicted first.
            m_fMinimumHeap = sortDirection == PredictionResult.SortDirection.Descending;
            m_H = new AttStatsScorePair[in_maxSize + 1];
            m_sortBy = sortBy;
            if (m_fMinimumHeap)
            {
                // Double.MinValue lies below every score, so an upward sift in the min-heap stops
                // before index 0.
                m_H[0] = new AttStatsScorePair(sortBy, Double.MinValue);
            }
            else
            {
                // Double.MaxValue plays the same part for the max-heap.
                m_H[0] = new AttStatsScorePair(sortBy, Double.MaxValue);
            }
        }

        public void Insert( AttributeStatistics in_attStat)
        {
            Debug.Assert(m_maxSize > 0);

            AttStatsScorePair asp = new AttStatsScorePair(m_sortBy, in_attStat);
            int H_size = m_Size;
            // A full heap goes through OverwriteRoot instead of growing.
            if (H_size >= m_maxSize)
                OverwriteRoot(asp);
            else
            {
                int i;
                m_Size = ++H_size;
                i = H_size;
                if (m_fMinimumHeap)
                    while (true)
                    {
                        // The parent of slot i is i/2, e.g. slot 5's parent is slot 2 and slot 1's
                        // is slot 0; parents move down into the hole until the order holds.
                        int parentIndex = i >> 1;
                        AttStatsScorePair parent = m_H[parentIndex];

                        // Min-heap: stop once the parent is no larger, so a pair with an equal
                        // score settles below the older one.
                        if (parent.Score <= asp.Score)
                            break;

                        m_H[i] = parent;
                        i = parentIndex;
                    }
                else
                    while (true)
                    {
                        int parentIndex = i >> 1;
                        AttStatsScorePair parent = m_H[parentIndex];

                        // Max-heap mirror: stop once the parent is no smaller.
                        if (parent.Score >= asp.Score)
                            break;

                        m_H[i] = parent;
                        i = parentIndex;
                    }

                m_H[i] = asp;
            }
        }

        public AttributeStatistics DeleteRoot()
        {
            Debug.Assert(m_maxSize > 0);

            int lHoleIndex = 1;
            int current_index;
            UInt32 H_size = (UInt32)m_Size;

            // An empty heap returns null.
            if (H_size == 0)
                return null;

            // The last pair is taken out and sifted down from the root's slot.
            AttStatsScorePair asp = m_H[H_size];

            Debug.Assert (H_size > 0);
            AttStatsScorePair aspRoot = m_H[1];
            
            H_size -= 1;
            m_Size = (int)H_size;
            
            // Children of slot k are 2k and 2k+1.
            current_index = 2;
            if (current_index <= H_size)
                do
                {
                    if (m_fMinimumHeap)
                    {
                        // A right child exists only when the left child is not the last slot of
                        // the reduced heap.
                        if (current_index != m_Size)
                        {
                            if (m_H[current_index].Score > m_H[current_index + 1].Score)
                                current_index++;
                        }
                        if (asp.Score <= m_H[current_index].Score)
                            break;
                    }
                    else
                    {
                        if (current_index != m_Size)
                        {
                            int nodeChildRight = current_index + 1;
                            if (m_H[current_index].Score < m_H[nodeChildRight].Score)
                                current_index = nodeChildRight;
                        }
                        if (asp.Score >= m_H[current_index].Score)
                            break;
                    }

                    // The better child moves up into the hole and the search goes one level down.
                    m_H[lHoleIndex] = m_H[current_index];
                    lHoleIndex = current_index;
                    current_index <<= 1;
                } while (current_index <= m_Size);

            m_H[lHoleIndex] = asp;
            // Clears the slot that held the last pair. With one pair the loop is skipped, slot 1
            // gets the pair back and is then cleared, leaving the heap empty.
            m_H[m_Size + 1] = null;

            return aspRoot.AttStats;
        }

        public int Length
        {
            get
            {
                Debug.Assert (m_maxSize > 0);
                return m_Size;
            }
        }

        private void OverwriteRoot(AttStatsScorePair in_asp)
        {
            Debug.Assert(m_maxSize > 0 && m_Size > 0);

            if (m_Size != 0)
            {
                if (m_fMinimumHeap)
                {
                    // Min-heap (descending): a pair no larger than the smallest kept score is
                    // ignored. Keeping 0.3 and 0.7, a new 0.5 replaces 0.3 while a new 0.3 is
                    // dropped.
                    if (m_H[1].Score >= in_asp.Score)
                        return;
                }
                else
                {
                    // Max-heap (ascending) mirrors this and drops pairs no smaller than the
                    // largest kept score.
                    if (m_H[1].Score <= in_asp.Score)
                        return;
                }

                // The new pair takes the root and sinks as in DeleteRoot, with the size unchanged.
                m_H[1] = in_asp;
                AttStatsScorePair asp = m_H[1];

                // Now rebalance heap
                int current_index = 2;
                int H_size = m_Size;
                int lHoleIndex = 1;

                if (current_index <= H_size)
                    do
                    {
                        if (m_fMinimumHeap)
                        {
                            if (current_index != H_size)
                            {
                                if (m_H[current_index].Score > m_H[current_index + 1].Score)
                                    current_index++;
                            }
                            if (asp.Score <= m_H[current_index].Score)
                                break;
                        }
                        else
                        {
                            if (current_index != H_size)
                            {
                                int nodeChildRight = current_index + 1;
                                if (m_H[current_index].Score < m_H[nodeChildRight].Score)
                                    current_index = nodeChildRight;
                            }
                            if (asp.Score >= m_H[current_index].Score)
                                break;
                        }

                        m_H[lHoleIndex] = m_H[current_index];
                        lHoleIndex = current_index;
                        current_index <<= 1;
                        H_size = m_Size;
                    } while (current_index <= H_size);
                                        m_H[lHoleIndex] = asp;

            }
        }
    }

// ------------------------ Clustering
    public sealed class ClusterMembershipInfo
    {
        private UInt64 m_clusterID;
        private String m_caption;
        private String m_nodeUniqueName;
        private Double m_distance;
        private Double m_membership;

        /// <summary>
        /// A membership left at these values reaches the server as id UInt64.MaxValue, distance 1.0
        /// and membership 0.0, with its empty strings turned into handles by
        /// ExportedClusterMembership.
        /// </summary>
        public ClusterMembershipInfo()
        {
            this.m_clusterID = UInt64.MaxValue;
            this.m_caption = String.Empty;
            this.m_nodeUniqueName = String.Empty;
            this.m_distance = 1.0;
            this.m_membership = 0.0;
        }

        public UInt64 ClusterId
        {
            get 
            {
                return m_clusterID;
            }

            set 
            {
                m_clusterID = value;
            }
        }

        public String Caption
        {
            get 
            {
                return m_caption; 
            }
            set 
            {
                m_caption = value; 
            }
        }
        
        public String NodeUniqueName
        {
            get 
            {
                return m_nodeUniqueName; 
            }
            set 
            {
                m_nodeUniqueName = value; 
            }
        }
        
        public Double Distance
        {
            get 
            {
                return m_distance; 
            }
            set 
            {
                m_distance = value; 
            }
        }
        
        public Double Membership
        {
            get 
            {
                return m_membership; 
            }
            set 
            {
                m_membership = value;
            }
        }
    }

    // ------------------------ Navigation related classes
    // --------------
    /// <summary>
    /// Summary description for AlgorithmNavigationBase.
    /// </summary>
    public abstract class AlgorithmNavigationBase : ICLR_DMDAGNavigation, ICLR_DMAlgorithmNavigation,
                                                    ICLR_SupportErrorInfo
    {
        /// <summary>
        /// _Base_functions: implemented by the descendant,
        /// not exported as COM API, and have Debug.Assert
        /// inside the function. Can call functions in same level,
        /// get data from m_mModel,
        /// can not move current pointers
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        protected abstract bool MoveToNextTree();
        protected abstract int GetCurrentNodeId();
        [return: MarshalAs(UnmanagedType.U1)]
        protected abstract bool LocateNode(int nodeId);
        [return: MarshalAs(UnmanagedType.U1)]
        protected abstract bool ValidateNodeId(int nodeId);
        protected abstract UInt32 GetParentCount();
        protected abstract void MoveToParent(UInt32 parentIndex);
        protected abstract int GetParentNodeId(UInt32 parentIndex);
        protected abstract UInt32 GetChildrenCount();
        protected abstract void MoveToChild(UInt32 childIndex);
        protected abstract int GetChildNodeId(UInt32 childIndex);
        //
        // get per node properties
        //
        protected abstract NodeType GetNodeType();
        protected abstract String GetStringNodeProperty(NodeProperty property);
        protected abstract Double GetDoubleNodeProperty(NodeProperty property);
        protected abstract AttributeStatistics[] GetNodeDistribution();
        protected abstract String GetNodeUniqueName();

        // new in this version for prediction functions with model-returning property
        //  produce a nodeId which can be used to navigate within drillthrough methodology
        protected abstract String GetUniqueNameFromNodeId(int nodeId);
        protected abstract int GetNodeIdFromUniqueName(String nodeUniqueName);

        protected AlgorithmNavigationBase()
        {
        }

        /// <summary>
        /// Exported functions: wrap the functions defined in interface
        /// with the return types converted to HRESULT accepted by COM,
        /// and when error thrown, set COM error info with description
        /// 
        /// notes
        /// 1. When catching exception, ErrorInfo must be set first,
        /// Global::DMHRESULTFromError tries to take sequence from
        /// the error info
        /// 2. The thrown exception here by managed code will be 
        /// handled and converted to a generic fail code human readable
        /// description string
        /// </summary>
        /// <returns></returns>
        public int ExportedMoveToNextTree()
        {
            Int32 hr = 0;

            try
            {
                // A false result goes back as S_FALSE, a success code, rather than as an error.
                if (!MoveToNextTree())
                {
                    return unchecked ((int) LocalConstants.S_FALSE);
                }
            }
            catch (Exception e)
            {
                // Server-side DMEngineException errors and the plug-in's own exceptions go through
                // different converters; the other wrappers below repeat this split.
                if (typeof (DMEngineException).IsInstanceOfType (e))
                {
                    hr = Global.DMHRESULTFromServerError ((DMEngineException) e);
                }
                else
                {
                    hr = Global.DMHRESULTFromAlgorithmError (e);
                }
            }
            return hr;
        }

        unsafe public int ExportedGetNodeID(int *out_pNodeID)
        {
            Int32 hr = 0;

            try
            {
                *out_pNodeID = GetCurrentNodeId();
            }
            catch (Exception e)
            {
                if (typeof(DMEngineException).IsInstanceOfType(e))
                {
                    hr = Global.DMHRESULTFromServerError((DMEngineException)e);
                }
                else
                {
                    hr = Global.DMHRESULTFromAlgorithmError(e);
                }
            }
            return hr;
        }

        public int ExportedLocateNode(int in_NodeID)
        {
            Int32 hr = 0;

            try
            {
                // Same S_FALSE convention when the plug-in cannot find the node.
                if (!LocateNode(in_NodeID))
                {
                    return unchecked ((int) LocalConstants.S_FALSE);
                }
            }
            catch (Exception e)
            {
                if (typeof(DMEngineException).IsInstanceOfType(e))
                {
                    hr = Global.DMHRESULTFromServerError((DMEngineException)e);
                }
                else
                {
                    hr = Global.DMHRESULTFromAlgorithmError(e);
                }
            }
            return hr;
        }

        public int ExportedValidateNodeID(int in_NodeID)
        {
            Int32 hr = 0;

            try
            {
                // Same S_FALSE convention for an id the plug-in rejects.
                if (!ValidateNodeId(in_NodeID))
                {
                    return unchecked ((int) LocalConstants.S_FALSE);
                }
            }
            catch (Exception e)
            {
                if (typeof(DMEngineException).IsInstanceOfType(e))
                {
                    hr = Global.DMHRESULTFromServerError((DMEngineException)e);
                }
                else
                {
                    hr = Global.DMHRESULTFromAlgorithmError(e);
                }
            }
            return hr;
        }

        unsafe public int ExportedGetParentCount(UInt32 *out_pulParents)
        {
            Int32 hr = 0;

            try
            {
                *out_pulParents = GetParentCount();
            }
            catch (Exception e)
            {
                if (typeof(DMEngineException).IsInstanceOfType(e))
                {
                    hr = Global.DMHRESULTFromServerError((DMEngineException)e);
                }
                else
                {
                    hr = Global.DMHRESULTFromAlgorithmError(e);
                }
            }
            return hr;
        }

        public int ExportedMoveToParent(UInt32 in_ParentIndex)
        {
            Int32 hr = 0;

            try
            {
                MoveToParent(in_ParentIndex);
            }
            catch (Exception e)
            {
                if (typeof(DMEngineException).IsInstanceOfType(e))
                {
                    hr = Global.DMHRESULTFromServerError((DMEngineException)e);
                }
                else
                {
                    hr = Global.DMHRESULTFromAlgorithmError(e);
                }
            }
            return hr;
        }

        unsafe public int ExportedGetParentNodeID(UInt32 in_ParentIndex,
                                                  int *out_pNodeID)
        {
            Int32 hr = 0;
            try
            {
                *out_pNodeID = GetParentNodeId(in_ParentIndex);
            }
            catch (Exception e)
            {
                if (typeof(DMEngineException).IsInstanceOfType(e))
                {
                    hr = Global.DMHRESULTFromServerError((DMEngineException)e);
                }
                else
                {
                    hr = Global.DMHRESULTFromAlgorithmError(e);
                }
            }
            return hr;
        }

        unsafe public int ExportedGetChildCount(UInt32 *out_pulChilds)
        {
            Int32 hr = 0;
            
            try
            {
                *out_pulChilds = GetChildrenCount();
            }
            catch (Exception e)
            {
                if (typeof(DMEngineException).IsInstanceOfType(e))
                {
                    hr = Global.DMHRESULTFromServerError((DMEngineException)e);
                }
                else
                {
                    hr = Global.DMHRESULTFromAlgorithmError(e);
                }
            }
            return hr;
        }

        public int ExportedMoveToChild(UInt32 in_ChildIndex)
        {
            Int32 hr = 0;
            
            try
            {
                MoveToChild(in_ChildIndex);
            }
            catch (Exception e)
            {
                if (typeof(DMEngineException).IsInstanceOfType(e))
                {
                    hr = Global.DMHRESULTFromServerError((DMEngineException)e);
                }
                else
                {
                    hr = Global.DMHRESULTFromAlgorithmError(e);
                }
            }
            return hr;
        }
        unsafe public int ExportedGetChildNodeID(UInt32 in_ChildIndex,
                                                 int *out_pNodeID)
        {
            Int32 hr = 0;
            
            try
            {
                *out_pNodeID = GetChildNodeId(in_ChildIndex);
            }
            catch (Exception e)
            {
                if (typeof(DMEngineException).IsInstanceOfType(e))
                {
                    hr = Global.DMHRESULTFromServerError((DMEngineException)e);
                }
                else
                {
                    hr = Global.DMHRESULTFromAlgorithmError(e);
                }
            }
            return hr;
        }

        public int ExportedMoveToNextLeaf(int in_ScopeNodeID)
        {
            // Leaf traversal is reported as not implemented.
            return unchecked ((int) LocalConstants.E_NOTIMPL);
        }

        public int ExportedAddRefNodeID(int in_NodeID)
        {
            // Node ids are not reference counted; AddRef and Release succeed without doing
            // anything.
            return unchecked ((int) LocalConstants.S_OK);
        }

        public int ExportedReleaseNodeID(int in_NodeID)
        {
            return unchecked ((int) LocalConstants.S_OK);
        }

        /// <summary>
        /// Property ids beside NodeProperty's: the node's type, its attributes and its
        /// distribution.
        /// </summary>
        internal const UInt32 NodeTypeProperty = 5645;
        internal const UInt32 NodeAttributesProperty = 5646;
        internal const UInt32 NodeDistributionProperty = 5647;

        /// <summary>
        /// Captions, descriptions, names and XML are strings; support, probabilities and score
        /// are doubles; the value goes into the server's value handle.
        /// </summary>
        unsafe public int ExportedGetNodeProperty(IDMContextServices *in_pContext, UInt32 in_PropID, int io_pValue)
        {
            Object value = null;
            int hr = Global.Export(() =>
            {
                // The property id is cast to NodeProperty; ids not listed fall to the default
                // branch.
                switch ((NodeProperty)in_PropID)
                {
                    case NodeProperty.Support:
                    case NodeProperty.Probability:
                    case NodeProperty.MarginalProbability:
                    case NodeProperty.Score:
                        value = GetDoubleNodeProperty((NodeProperty)in_PropID);
                        break;
                    case NodeProperty.Caption:
                    case NodeProperty.ShortCaption:
                    case NodeProperty.Description:
                    case NodeProperty.ModelColumnName:
                    case NodeProperty.RuleXml:
                    case NodeProperty.ConditionXml:
                        value = GetStringNodeProperty((NodeProperty)in_PropID);
                        break;
                    default:
                        // Only NodeTypeProperty is accepted beyond the listed ids; any other id
                        // throws and the wrapper turns it into an error code.
                        if (in_PropID != NodeTypeProperty)
                        {
                            throw new ArgumentOutOfRangeException("in_PropID");
                        }
                        // The node type goes to the server as its int value.
                        value = (int)GetNodeType();
                        break;
                }
            });
            // The value is stored only when the property call succeeded.
            return (hr < 0) ? hr : IDMContextServices.SetValue(in_pContext, io_pValue, value);
        }

        /// <summary>
        /// The node's attributes (UInt32 each) or its distribution (one attribute statistic each,
        /// with its state array); the buffers are allocated here and freed by the server.
        /// </summary>
        unsafe public int ExportedGetNodeArrayProperty(IDMContextServices *in_pContext, UInt32 in_PropID,
                                                       UInt32 *out_pulArraySize, void **out_prgArrayBuffer)
        {
            // The attribute list comes from the virtual GetNodeAttributes, whose null default
            // becomes an empty array.
            if (in_PropID == NodeAttributesProperty)
            {
                return Global.ExportArray((UInt32 **)out_prgArrayBuffer, out_pulArraySize,
                                          () => GetNodeAttributes() ?? new UInt32[0]);
            }
            if (in_PropID != NodeDistributionProperty)
            {
                // Any id other than the two array properties is refused with E_INVALIDARG.
                return unchecked ((int) LocalConstants.E_INVALIDARG);
            }
            AttributeStatistics[] distribution = null;
            int hr = Global.Export(() => distribution = GetNodeDistribution() ?? new AttributeStatistics[0]);
            if (hr < 0)
            {
                return hr;
            }
            // One native entry per attribute statistic, allocated before any of them is filled.
            __MIDL___MIDL_itf_dmalgo_0000_0005 *rgStats = Global.AllocArray(new __MIDL___MIDL_itf_dmalgo_0000_0005[distribution.Length]);
            for (int i = 0; i < distribution.Length; i++)
            {
                // Each entry copies its own state list with statistics always included and the
                // already-allocated flag false, unlike the prediction path in WriteResults.
                distribution[i].CopyTo(&rgStats[i], distribution[i].m_mrgStateStats, true, false);
            }
            *out_pulArraySize = (UInt32)distribution.Length;
            *out_prgArrayBuffer = rgStats;
            return hr;
        }

        unsafe public int ExportedGetNodeUniqueName(IDMContextServices *in_pContext, int *io_pstrUniqueName)
        {
            return Global.ExportString(in_pContext, io_pstrUniqueName, GetNodeUniqueName);
        }

        unsafe public int ExportedGetNodeIDFromUniqueName(IDMContextServices *in_pContext, int *in_pstrUniqueName, int *out_pNodeID)
        {
            String uniqueName;
            int hr = IDMContextServices.GetString(in_pContext, in_pstrUniqueName, out uniqueName);
            // The name is read first; a failure there is returned before the plug-in is called.
            return (hr < 0) ? hr : Global.ExportValue(out_pNodeID, () => GetNodeIdFromUniqueName(uniqueName));
        }

        unsafe public int ExportedGetUniqueNameFromNodeID(IDMContextServices *in_pContext, int in_NodeID, int *out_pstrUniqueName)
        {
            return Global.ExportString(in_pContext, out_pstrUniqueName, () => GetUniqueNameFromNodeId(in_NodeID));
        }

        unsafe public int ExportedInterfaceSupportsErrorInfo(_GUID *riid)
        {
            return Global.InterfaceSupportsErrorInfo(this, riid);
        }

        // for derived classes to return list of attributes represented by current node
        protected virtual UInt32[] GetNodeAttributes()
        {
            // The default null makes ExportedGetNodeArrayProperty return an empty attribute array.
            return null;
        }
    }

}

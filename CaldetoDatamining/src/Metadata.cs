using System;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.DataMining.PluginAlgorithms;

namespace Caldeto.Datamining
{
	/// <summary>
	/// A class denoting the metadata for this plug-in algorithm service.
	/// 
	/// Specifies the mining algorithm class, the GUID that uniquely defines
	/// this algorithm class, and provides accessor functions for helping
	/// Analysis Services obtain meta-information about the algorithm class.
	/// </summary>

	/// Register this class into metadata of data mining
	[MiningAlgorithmClass(typeof(Algorithm))]
	[GuidAttribute("F9B1928C-53CC-11dc-92D2-51C855D89593")]
	[ComVisible(true)]
	public class Metadata : AlgorithmMetadataBase
	{

		//
		// Internal constants and initialization parameters
		//
		protected MiningParameterCollection parameters;

		//
		// Exposed methods (general)
		//
		public Metadata()
		{
            //initialization parameter declaration
			this.parameters = Metadata.DeclareParameters();
        }

        //
        // Exposed methods (specific)
        //


        /// <summary>
        /// Prepares parameters required for the trainning model
        /// </summary>
        /// <returns>Trainning parameters</returns>
		public static MiningParameterCollection DeclareParameters()
		{
            //preparing parameters required for the trainning model
			MiningParameterCollection parameters = new MiningParameterCollection();
            // Each parameter's ordinal is its position in this collection, and ParseParameterValue
            // depends on that order: C is 0 and INHOMOGENEOUS is 5.
            MiningParameter mp = new MiningParameter("C", "The C parameter", "1", "[0, 1000]", true, true, typeof(double));
			parameters.Add(mp);
			// The declared range string is descriptive only; the parser checks just that the cache
			// size is not negative.
			mp = new MiningParameter("CACHE_SIZE", "The size of the cached kernel", "25007", "[0,1000000]", true, true, typeof(int));
			parameters.Add(mp);
			// The default is capitalized here, while the parser compares lower-cased text, so
			// either casing is accepted.
			mp = new MiningParameter("KERNEL_TYPE", "The type of the kernel (e.g. Linear Kernel, Polynomial Kernel, RBF Kernel)", "Linear", "[Linear, Polynomial, RBF]", true, true, typeof(string));
			parameters.Add(mp);
			mp = new MiningParameter("EXPONENT", "Polynomial kernel, the exponent variable of the Polynomial kernel", "2", "[0..10000]", true, true, typeof(double));
			parameters.Add(mp);
			mp = new MiningParameter("GAMMA", "RBF kernel, the gamma variable of the RBF kernel", "0.2", "[0...10000]", true, true, typeof(double));
			parameters.Add(mp);
			mp = new MiningParameter("INHOMOGENEOUS", "Polynomial kernel, [true]: inhomogeneous or [false]: homogeneous kernel", "false", "[true,false]", true, true, typeof(string));
			parameters.Add(mp);

			return parameters;
		}

        /// <summary>
        /// Parse the input value 'parameterValue' into the data type expected by the parameter with the given ordinal 
        /// (parameterIndex) is required
        /// </summary>
        /// <param name="parameterIndex">index of parameter</param>
        /// <param name="parameterValue">parameter value</param>
        /// <returns></returns>
        public override object ParseParameterValue(int parameterIndex, string parameterValue)
        {
            //assiging a result and Validate functions
            object result = null;

            if (0 == parameterIndex)
            {
                result = Convert.ToDouble(parameterValue);
                // Zero passes this check although the message says positive; only negative values
                // are rejected.
                if (((double)result < 0))
                {
                    throw new System.Exception("The C parameter should be positive");
                }
            }
            else if (1 == parameterIndex)
            {
                // Values outside the Int32 range throw OverflowException from the conversion
                // before the sign test is reached.
                result = Convert.ToInt32(parameterValue);
                if (((int)result < 0))
                {
                    throw new System.Exception("The CACHE_SIZE parameter should be positive or 0");
                }
            }
            else if (2 == parameterIndex)
            {
                // The original string is returned, not the lowered one, so callers comparing
                // kernel names must lower-case it themselves.
                result = parameterValue;
                string param = (string)result;
                param = param.ToLower();
                // An empty value is treated as the default kernel for the check only; the returned
                // result is still the empty string.
                if (param == "") param = "linear";
                if (param != "linear" && param != "polynomial" && param != "rbf")
                {
                    throw new System.Exception("You have specified an invalid Kernel Type. The kernel Type must be: 'linear', 'polynomial', or 'rbf'");
                }
            }
            else if (3 == parameterIndex)
            {
                // The exponent value is returned as the raw string; the conversion here only
                // validates it and its result is discarded.
                result = parameterValue;
                if (Convert.ToDouble(parameterValue) < 0)
                {
                    throw new System.Exception("The exponent parameter should be positive");
                }
            }
            else if (4 == parameterIndex)
            {
                // The gamma value is returned as the raw string; the conversion here only
                // validates it and its result is discarded.
                result = parameterValue;
                if (Convert.ToDouble(parameterValue) < 0)
                {
                    throw new System.Exception("The gamma parameter should be positive");
                }
            }
            else if (5 == parameterIndex)
            {
                result = parameterValue;

                // Only the spellings true and false are accepted, in any letter case; the returned
                // value keeps the caller's casing.
                if (result.ToString().ToLower() != "true" && result.ToString().ToLower() != "false")
                {
                    throw new System.Exception("The homogeneous parameter should be [true] or [false]");
                }
            }
            else
            {
                // Parameter ordinals follow the order of the Add calls in DeclareParameters;
                // reordering those calls changes which check applies to which parameter.
                throw new System.ArgumentOutOfRangeException("paramIndex");
            }

            return result;
        }

       /// <summary>
        /// Returns a collection of MiningParameters contained by this class
        /// </summary>
        /// <returns>A collection of MiningParameters</returns>
        public override MiningParameterCollection GetParametersCollection()
        {
            // The constructor always fills this field, so it is null only if the field has been
            // cleared since construction.
            if (this.parameters == null)
            {
                // Recompute them
                this.parameters = Metadata.DeclareParameters();
            }
            return parameters; 
        }

        /// <summary>
        /// Returns the 'service name' for this plug-in
        /// </summary>
        /// <returns>A string that defines the 'service name' for this plug-in.</returns>
        public override string GetServiceName()
        {
            //this name will be a parameter in CREATE MINING STRUCTURE statement.
            return "Caldeto_Support_Vector_Machine";
        }

        /// <summary>
        /// Returns the name of this plug-in
        /// </summary>
        /// <returns>A string that defines the name of this plug-in</returns>
        public override string GetDisplayName()
        {
            return "Caldeto Support Vector Machine";
        }

        /// <summary>
        /// Provides a description of this plug-in
        /// </summary>
        /// <returns>A string that describes this plug-in service.</returns>
        public override string GetServiceDescription()
        {
            return "The Support Vector Machines data mining algorithm.";
        }
		
        /// <summary>
        /// Returns the type of this plug-in
        /// </summary>
        /// <returns>The PlugInServiceType that identifies this plug-in.</returns>
        public override PlugInServiceType GetServiceType()
		{
			return PlugInServiceType.ServiceTypeClassification;
		}

        /// <summary>
        /// Returns the desired Viewer for this plug-in that will be displayed in the BIDS. 
        /// This is the name of the class that defines this viewer.
        /// </summary>
        /// <returns>The name of the class that defines the plug-in viewer that is associated with this mining algorithm.</returns>
        public override string GetViewerType()
		{
			return "SVMViewerUserControl";
		}

        /// <summary>
        /// Specifies the desired input scaling for this algorithm service.
        /// </summary>
        /// <returns>A MiningScaling that describes the input scaling.</returns>
        public override MiningScaling GetScaling()
		{
			return MiningScaling.Medium;
		}

        /// <summary>
        /// Specifies the relative training complexity of this plug-in algorithm.
        /// </summary>
        /// <returns>A MiningTrainingComplexity that represents the training complexity.</returns>
        public override MiningTrainingComplexity GetTrainingComplexity()
		{
			return MiningTrainingComplexity.Low;
		}

        /// <summary>
        /// Specifies the relative prediction complexity of this plug-in algorithm.
        /// </summary>
        /// <returns>A MiningPredictionComplexity that represents the prediction complexity.</returns>
        public override MiningPredictionComplexity GetPredictionComplexity()
		{
			return MiningPredictionComplexity.Medium;
		}

        /// <summary>
        /// Specifies the expected model quality (accuracy) for this plug-in algorithm.
        /// </summary>
        /// <returns>An MiningExpectedQuality value that represents the expected model quality.</returns>
        public override MiningExpectedQuality GetExpectedQuality()
		{
			return MiningExpectedQuality.Medium;
		}

        /// <summary>
        /// Specifies whether or not this plug-in supports the DMDimensions XML 'view' over its
        /// content-stream.
        /// </summary>
        /// <returns>True if DMDimensions are supported.</returns>
        public override bool GetSupportsDMDimensions()
        {
            // no XML support
            return false;
        }


        /// <summary>
        /// Specifies whether or not this plug-in supports the drill-through feature.
        /// </summary>
        /// <returns>True if drillthrough is supported.</returns>
        public override bool GetSupportsDrillThrough()
        {
            // support drill-through
            return true;
        }

        /// <summary>
        /// Specifies whether drill-though requests resulting in case data need to include all cases
        /// represented by the parent node (e.g., the left most node of the case).
        /// </summary>
        /// <returns>True if a drill-through request must include all the children.</returns>
        public override bool GetDrillThroughMustIncludeChildren()
        {
            // drill-through need not include case children
            return false;
        }

        /// <summary>
        /// Specifies whether or not the plug-in models Case IDs explicitly, i.e., whether the Case
        /// ID enters into the final model at all; if so, then we need to specify to Analysis Services
        /// this column should not be considered a 'leakage' column.
        /// </summary>
        /// <returns>True if the Case Key is modeled directly in this plug-in content model.</returns>
        public override bool GetCaseIdModeled()
		{
			return false;     // each case contributes to the final model.
			                  // some algorithms will ignore cases if their
			                  // Case ID is too large (e.g. association rules).
		}

		/// <summary>
		/// Specifies what are the requirements for building this plug-ins statistical marginals model.
		/// If the plug-in requires marginals, Analysis Services will automatically cache those marginals
		/// and pass them into this plug-in.
		/// </summary>
		/// <returns></returns>
		public override MarginalRequirements GetMarginalRequirements()
		{
			// Both input and output marginals are requested so the server caches statistics for
			// every attribute before training.
			return MarginalRequirements.InputStats | MarginalRequirements.OutputStats;
		}

        public override MiningModelingFlag[] GetSupModelingFlags()
        {
            // MAIN is the only custom modeling flag this plug-in advertises; GetModelingFlagName
            // must be able to name every flag listed here.
            MiningModelingFlag[] retVal = new MiningModelingFlag[]
			{
				MainAttributeFlag
			};

            return retVal;
        }

        /// <summary>
        /// Returns the name of the specified flag
        /// </summary>
        /// <returns>The flag name; throws if the flag specified is unknown</returns>
        public override string GetModelingFlagName(MiningModelingFlag flag)
        {
            // Any flag other than MAIN throws, so new flags must be added both here and in
            // GetSupModelingFlags.
            if (flag == MainAttributeFlag)
                return "MAIN";
            else
                throw (new Exception("Unknown modeling flag : " + flag.ToString()));
        }

        /// <summary>
        /// Provides the set of MiningColumnContent that are supported as inputs to this plug-in
        /// algorithm. 
        /// 
        /// This defines what values may be fed to this plug-in in a 'supervised' context, i.e. that
        /// require a TARGET column.
        /// </summary>
        /// <returns>The set of paraemter classes that are valid inputs.</returns>
        public override MiningColumnContent[] GetSupInputContentTypes()
        {
            MiningColumnContent[] retVal = new MiningColumnContent[]
			{
				MiningColumnContent.Discrete,
				MiningColumnContent.Discretized,
				MiningColumnContent.Continuous,
				MiningColumnContent.Binary
			};
            return retVal;
        }

        /// <summary>
        /// Provides the set of MiningColumnContent that are supported as predictable 'inputs' to this plug-in
        /// algorithm. 
        /// 
        /// This defines what values may be predicted by this plug-in in a 'supervised' context, i.e. where
        /// the target column is the input column.
        /// </summary>
        /// <returns>The set of paraemter classes that are valid outputs.</returns>
        public override MiningColumnContent[] GetSupPredictContentTypes()
		{
			// Only discrete and continuous targets are accepted, which is narrower than the set of
			// allowed input content types.
			MiningColumnContent[] retVal = new MiningColumnContent[]
			{
				MiningColumnContent.Discrete,
				MiningColumnContent.Continuous
			};
			return retVal;
        }

        /// <summary>
        /// Presents the Algebric functions supported by this plug-in.
        /// </summary>
        /// <returns>Returns an array of SupportedFunctions that describe the functions this plug-in supports.</returns>
        public override SupportedFunction[] GetSupportedStandardFunctions()
        {
            // An empty array means no standard prediction functions are declared for this
            // algorithm.
            SupportedFunction[] retVal = new SupportedFunction[]
			{
			};
			return retVal;
        }

        /// <summary>
        /// Specifies whether or not this plug-in supports the PMML content-model (stand-alone
        /// PMML's content stream, e.g. 'exporting a model.')
        /// </summary>
        /// <returns>True if PMML model-exporting is supported.</returns>
        public override bool SupportsPMML()
        {
            return false;
        }


        /// <summary>
        /// Validate an <see cref="Microsoft.SqlServer.DataMining.PluginAlgorithms.AttributeSet"/> to check that this plug-in
        /// supports its schema, input attributes and requested predictable attributes. 
        /// </summary>
        /// <param name="attributeSet">The attribute set to validate</param>
        /// <exception cref="System.Exception">Thown if the given attribute set is not supported by this algorithm.</exception>
        public override void ValidateAttributeSet(AttributeSet attributeSet)
        {
            // Attributes are visited by index from 0 to attributeCount minus 1.
            uint attributeCount = attributeSet.GetAttributeCount();
            int mainCount = 0;
            int predictCount = 0;

            for (uint attribIndex = 0; attribIndex < attributeCount; attribIndex++)
            {
                // This records whether the current attribute is predictable, so MAIN is allowed
                // only on predictable attributes despite the error text.
                bool hasAttributeFlags = false;

                // count the number of predictables that have had their flags set
                if ((attributeSet.GetAttributeFlags(attribIndex) & AttributeFlags.Output) != 0)
                {
                    predictCount++;
                    hasAttributeFlags = true;
                }

                // for each flag set on each attribute in the input
                foreach (MiningModelingFlag flag in attributeSet.GetModelingFlags(attribIndex))
                {
                    // don't allow for more than one Main attribute
                    if (flag == MainAttributeFlag)
                    {
                        // is this attribute a predictable column?
                        if (!hasAttributeFlags)
                        {
                            string error = string.Format(
                                "{0} can only be applied to an input attribute",
                                this.GetModelingFlagName(MainAttributeFlag));

                            throw new Exception(error);
                        }
                        // Every MAIN flag is counted, including repeats on the same attribute, so
                        // a duplicate flag also fails the check below.
                        mainCount++;
                    }
                }
            }

            // at least one predictable attribute is required
            if (predictCount == 0)
            {
                // This is raised when no attribute is predictable, whatever the message says about
                // input attributes.
                throw (new Exception("At least one input attribute is required"));
            }

            // only one attribute may be flagged as Main
            if (mainCount > 1)
            {
                string error = string.Format(
                    "Only one attribute may have the {0} flag",
                    this.GetModelingFlagName(MainAttributeFlag));

                throw (new Exception(error));
            }
        }


        /// <summary>
        /// Creates the algorithm instance for the given model.
        /// </summary>
        /// <param name="model">The model services of the mining model</param>
        /// <returns>A new algorithm instance.</returns>
        public override AlgorithmBase CreateAlgorithm(ModelServices model)
        {
            return new Algorithm();
        }

        /// <summary>
        /// The numeric value must not collide with flags defined by the server; it is compared by
        /// value in validation and naming.
        /// </summary>
        internal static MiningModelingFlag MainAttributeFlag = (MiningModelingFlag)10001;
	}
}

namespace SetupHelper
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("SetupHelper.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The XMLA command that registers the algorithm named {0} with its GUID {1}.
        /// </summary>
        internal static string DeploymentScript
        {
            get { return ResourceManager.GetString("DeploymentScript"); }
        }

        /// <summary>
        /// The message box's caption, naming the server {0}.
        /// </summary>
        internal static string ServerError
        {
            get { return ResourceManager.GetString("ServerError"); }
        }

        /// <summary>
        /// How to register the algorithm by hand.
        /// </summary>
        internal static string ManualRegistration
        {
            get { return ResourceManager.GetString("ManualRegistration"); }
        }
    }
}

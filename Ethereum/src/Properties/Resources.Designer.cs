namespace Ethereum.Properties
{
    /// <summary>
    /// A strongly-typed resource class for looking up contract definitions.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Ethereum.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string House104ABI
        {
            get
            {
                return ResourceManager.GetString("House104ABI", resourceCulture);
            }
        }

        internal static string House105ABI
        {
            get
            {
                return ResourceManager.GetString("House105ABI", resourceCulture);
            }
        }

        internal static string HouseBefore104ABI
        {
            get
            {
                return ResourceManager.GetString("HouseBefore104ABI", resourceCulture);
            }
        }

        internal static string HouseByteCode
        {
            get
            {
                return ResourceManager.GetString("HouseByteCode", resourceCulture);
            }
        }

        internal static string Oracle105ABI
        {
            get
            {
                return ResourceManager.GetString("Oracle105ABI", resourceCulture);
            }
        }

        internal static string OracleBefore105ABI
        {
            get
            {
                return ResourceManager.GetString("OracleBefore105ABI", resourceCulture);
            }
        }

        internal static string OracleByteCode
        {
            get
            {
                return ResourceManager.GetString("OracleByteCode", resourceCulture);
            }
        }

        internal static string TrackerABI
        {
            get
            {
                return ResourceManager.GetString("TrackerABI", resourceCulture);
            }
        }

        internal static string TrackerByteCode
        {
            get
            {
                return ResourceManager.GetString("TrackerByteCode", resourceCulture);
            }
        }
    }
}

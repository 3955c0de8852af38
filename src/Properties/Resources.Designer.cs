#pragma warning disable 1591

namespace BELRAVEL.Migration.Properties {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("BELRAVEL.Migration.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string NoItemSelectedMsg {
            get {
                return ResourceManager.GetString("NoItemSelectedMsg", resourceCulture);
            }
        }
        
        internal static string NoPreVersionFoundMsg {
            get {
                return ResourceManager.GetString("NoPreVersionFoundMsg", resourceCulture);
            }
        }
        
        internal static string ODBCDataSourceMsg {
            get {
                return ResourceManager.GetString("ODBCDataSourceMsg", resourceCulture);
            }
        }
        
        internal static string OracleServerMsg {
            get {
                return ResourceManager.GetString("OracleServerMsg", resourceCulture);
            }
        }
        
        internal static string OracleUsernameMsg {
            get {
                return ResourceManager.GetString("OracleUsernameMsg", resourceCulture);
            }
        }
        
        internal static string SQLDataSourceMsg {
            get {
                return ResourceManager.GetString("SQLDataSourceMsg", resourceCulture);
            }
        }
        
        internal static string SQLDBNameMsg {
            get {
                return ResourceManager.GetString("SQLDBNameMsg", resourceCulture);
            }
        }
        
        internal static string SQLUserNameMsg {
            get {
                return ResourceManager.GetString("SQLUserNameMsg", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591

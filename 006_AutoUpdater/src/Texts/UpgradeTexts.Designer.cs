namespace Auto_Updater.Texts.UpgradeTexts {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class UpgradeTexts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Auto_Updater.Texts.UpgradeTexts.UpgradeTexts", typeof(UpgradeTexts).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string TrayUpgradeTitle {
            get {
                return ResourceManager.GetString("TrayUpgradeTitle", resourceCulture);
            }
        }

        internal static string TrayWillExpire {
            get {
                return ResourceManager.GetString("TrayWillExpire", resourceCulture);
            }
        }

        internal static string TrayNowExpires {
            get {
                return ResourceManager.GetString("TrayNowExpires", resourceCulture);
            }
        }

        internal static string TrayExpired3Months {
            get {
                return ResourceManager.GetString("TrayExpired3Months", resourceCulture);
            }
        }

        internal static string TrayExpired {
            get {
                return ResourceManager.GetString("TrayExpired", resourceCulture);
            }
        }

        internal static string FormUpgradeText {
            get {
                return ResourceManager.GetString("FormUpgradeText", resourceCulture);
            }
        }

        internal static string FormUpgradeRenew {
            get {
                return ResourceManager.GetString("FormUpgradeRenew", resourceCulture);
            }
        }

        internal static string FormUpgradeIgnore {
            get {
                return ResourceManager.GetString("FormUpgradeIgnore", resourceCulture);
            }
        }

        internal static string FormUpgradeClose {
            get {
                return ResourceManager.GetString("FormUpgradeClose", resourceCulture);
            }
        }
    }
}

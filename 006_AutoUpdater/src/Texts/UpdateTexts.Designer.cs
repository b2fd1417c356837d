namespace Auto_Updater.Texts.UpdateTexts {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class UpdateTexts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Auto_Updater.Texts.UpdateTexts.UpdateTexts", typeof(UpdateTexts).Assembly);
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

        internal static string TrayUpdateTitle {
            get {
                return ResourceManager.GetString("TrayUpdateTitle", resourceCulture);
            }
        }

        internal static string TrayUpdate {
            get {
                return ResourceManager.GetString("TrayUpdate", resourceCulture);
            }
        }

        internal static string FormUpdateText {
            get {
                return ResourceManager.GetString("FormUpdateText", resourceCulture);
            }
        }

        internal static string FormUpdateDownload {
            get {
                return ResourceManager.GetString("FormUpdateDownload", resourceCulture);
            }
        }

        internal static string FormUpdateLater {
            get {
                return ResourceManager.GetString("FormUpdateLater", resourceCulture);
            }
        }

        internal static string FormUpdateIgnore {
            get {
                return ResourceManager.GetString("FormUpdateIgnore", resourceCulture);
            }
        }

        internal static string FormUpdateDoNotCheck {
            get {
                return ResourceManager.GetString("FormUpdateDoNotCheck", resourceCulture);
            }
        }
    }
}

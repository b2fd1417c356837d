namespace Auto_Updater.Texts.OtherTexts {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class OtherTexts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Auto_Updater.Texts.OtherTexts.OtherTexts", typeof(OtherTexts).Assembly);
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

        internal static string TaskDescription {
            get {
                return ResourceManager.GetString("TaskDescription", resourceCulture);
            }
        }

        internal static string ContextTitle {
            get {
                return ResourceManager.GetString("ContextTitle", resourceCulture);
            }
        }

        internal static string ContextLanguage {
            get {
                return ResourceManager.GetString("ContextLanguage", resourceCulture);
            }
        }

        internal static string ContextNotifyLater {
            get {
                return ResourceManager.GetString("ContextNotifyLater", resourceCulture);
            }
        }

        internal static string ContextClose {
            get {
                return ResourceManager.GetString("ContextClose", resourceCulture);
            }
        }
    }
}

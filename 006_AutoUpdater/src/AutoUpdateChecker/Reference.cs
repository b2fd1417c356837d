namespace Auto_Updater.AutoUpdateChecker {
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    
    // The data types of the Checker web service (namespace http://bravebex.biz/auto-updater/), as
    // the Checker proxy sends and receives them.
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://bravebex.biz/auto-updater/")]
    public partial class ServerProductSend {
        
        /// <remarks/>
        public int Id { get; set; }
        
        /// <remarks/>
        public System.Guid CLSID { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://bravebex.biz/auto-updater/")]
    public partial class ServerProducts {
        
        /// <remarks/>
        public ServerProductInfo[] InstalledProducts { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://bravebex.biz/auto-updater/")]
    public partial class ServerProductInfo {
        
        /// <remarks/>
        public int Id { get; set; }
        
        /// <remarks/>
        public bool IgnoreNofications { get; set; }
        
        /// <remarks/>
        public System.DateTime UpgradeDate { get; set; }
        
        /// <remarks/>
        public ServerVersion VersionOnServer { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://bravebex.biz/auto-updater/")]
    public partial class ServerVersion {
        
        /// <remarks/>
        public int Major { get; set; }
        
        /// <remarks/>
        public int Minor { get; set; }
        
        /// <remarks/>
        public int Build { get; set; }
    }
    
    /// <remarks/>
    public delegate void ReturnFakeResultsCompletedEventHandler(object sender, ReturnFakeResultsCompletedEventArgs e);
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ReturnFakeResultsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ReturnFakeResultsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public ServerProducts Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ServerProducts)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    public delegate void GetServerProductsCompletedEventHandler(object sender, GetServerProductsCompletedEventArgs e);
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetServerProductsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetServerProductsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public ServerProducts Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ServerProducts)(this.results[0]));
            }
        }
    }
}

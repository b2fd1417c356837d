namespace Auto_Updater.AutoUpdateChecker {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CheckerSoap", Namespace="http://bravebex.biz/auto-updater/")]
    public partial class Checker : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback ReturnFakeResultsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetServerProductsOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public Checker() {
            this.Url = global::Auto_Updater.Properties.Settings.Default.Auto_Updater_AutoUpdateChecker_Checker;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event ReturnFakeResultsCompletedEventHandler ReturnFakeResultsCompleted;
        
        /// <remarks/>
        public event GetServerProductsCompletedEventHandler GetServerProductsCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://bravebex.biz/auto-updater/ReturnFakeResults", RequestNamespace="http://bravebex.biz/auto-updater/", ResponseNamespace="http://bravebex.biz/auto-updater/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerProducts ReturnFakeResults() {
            object[] results = this.Invoke("ReturnFakeResults", new object[0]);
            return ((ServerProducts)(results[0]));
        }
        
        /// <remarks/>
        public void ReturnFakeResultsAsync() {
            this.ReturnFakeResultsAsync(null);
        }
        
        /// <remarks/>
        public void ReturnFakeResultsAsync(object userState) {
            if ((this.ReturnFakeResultsOperationCompleted == null)) {
                this.ReturnFakeResultsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReturnFakeResultsOperationCompleted);
            }
            this.InvokeAsync("ReturnFakeResults", new object[0], this.ReturnFakeResultsOperationCompleted, userState);
        }
        
        private void OnReturnFakeResultsOperationCompleted(object arg) {
            if ((this.ReturnFakeResultsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReturnFakeResultsCompleted(this, new ReturnFakeResultsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://bravebex.biz/auto-updater/GetServerProducts", RequestNamespace="http://bravebex.biz/auto-updater/", ResponseNamespace="http://bravebex.biz/auto-updater/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerProducts GetServerProducts(ServerProductSend[] products) {
            object[] results = this.Invoke("GetServerProducts", new object[] {
                        products});
            return ((ServerProducts)(results[0]));
        }
        
        /// <remarks/>
        public void GetServerProductsAsync(ServerProductSend[] products) {
            this.GetServerProductsAsync(products, null);
        }
        
        /// <remarks/>
        public void GetServerProductsAsync(ServerProductSend[] products, object userState) {
            if ((this.GetServerProductsOperationCompleted == null)) {
                this.GetServerProductsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetServerProductsOperationCompleted);
            }
            this.InvokeAsync("GetServerProducts", new object[] {
                        products}, this.GetServerProductsOperationCompleted, userState);
        }
        
        private void OnGetServerProductsOperationCompleted(object arg) {
            if ((this.GetServerProductsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetServerProductsCompleted(this, new GetServerProductsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}

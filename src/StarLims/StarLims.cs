namespace Norneno.SyncSide.StarLims {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="GenericServicesSoap", Namespace="http://www.starlims.com/webservices/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(object[]))]
    public partial class GenericServices : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback RunActionOperationCompleted;

        private System.Threading.SendOrPostCallback RunActionDirectOperationCompleted;

        private System.Threading.SendOrPostCallback RunRESTActionsOperationCompleted;

        private System.Threading.SendOrPostCallback UserLoginOperationCompleted;

        private System.Threading.SendOrPostCallback UserLogoutOperationCompleted;

        private System.Threading.SendOrPostCallback UserLoggedOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public GenericServices() {
            this.Url = global::Norneno.SyncSide.Properties.Settings.Default.Norneno_SyncSide_StarLims_GenericServices;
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
        public event RunActionCompletedEventHandler RunActionCompleted;
        
        /// <remarks/>
        public event RunActionDirectCompletedEventHandler RunActionDirectCompleted;
        
        /// <remarks/>
        public event RunRESTActionsCompletedEventHandler RunRESTActionsCompleted;
        
        /// <remarks/>
        public event UserLoginCompletedEventHandler UserLoginCompleted;
        
        /// <remarks/>
        public event UserLogoutCompletedEventHandler UserLogoutCompleted;
        
        /// <remarks/>
        public event UserLoggedCompletedEventHandler UserLoggedCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.starlims.com/webservices/RunAction", RequestNamespace="http://www.starlims.com/webservices/", ResponseNamespace="http://www.starlims.com/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public object RunAction(string actionID, object[] parameters) {
            object[] results = this.Invoke("RunAction", new object[] {
                        actionID,
                        parameters});
            return ((object)(results[0]));
        }
        
        /// <remarks/>
        public void RunActionAsync(string actionID, object[] parameters) {
            this.RunActionAsync(actionID, parameters, null);
        }
        
        /// <remarks/>
        public void RunActionAsync(string actionID, object[] parameters, object userState) {
            if ((this.RunActionOperationCompleted == null)) {
                this.RunActionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRunActionOperationCompleted);
            }
            this.InvokeAsync("RunAction", new object[] {
                        actionID,
                        parameters}, this.RunActionOperationCompleted, userState);
        }
        
        private void OnRunActionOperationCompleted(object arg) {
            if ((this.RunActionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RunActionCompleted(this, new RunActionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.starlims.com/webservices/RunActionDirect", RequestNamespace="http://www.starlims.com/webservices/", ResponseNamespace="http://www.starlims.com/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public object RunActionDirect(string actionID, object[] parameters, string UserName, string Password) {
            object[] results = this.Invoke("RunActionDirect", new object[] {
                        actionID,
                        parameters,
                        UserName,
                        Password});
            return ((object)(results[0]));
        }
        
        /// <remarks/>
        public void RunActionDirectAsync(string actionID, object[] parameters, string UserName, string Password) {
            this.RunActionDirectAsync(actionID, parameters, UserName, Password, null);
        }
        
        /// <remarks/>
        public void RunActionDirectAsync(string actionID, object[] parameters, string UserName, string Password, object userState) {
            if ((this.RunActionDirectOperationCompleted == null)) {
                this.RunActionDirectOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRunActionDirectOperationCompleted);
            }
            this.InvokeAsync("RunActionDirect", new object[] {
                        actionID,
                        parameters,
                        UserName,
                        Password}, this.RunActionDirectOperationCompleted, userState);
        }
        
        private void OnRunActionDirectOperationCompleted(object arg) {
            if ((this.RunActionDirectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RunActionDirectCompleted(this, new RunActionDirectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.starlims.com/webservices/RunRESTActions", RequestNamespace="http://www.starlims.com/webservices/", ResponseNamespace="http://www.starlims.com/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] RunRESTActions(string[] actionUrls) {
            object[] results = this.Invoke("RunRESTActions", new object[] {
                        actionUrls});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void RunRESTActionsAsync(string[] actionUrls) {
            this.RunRESTActionsAsync(actionUrls, null);
        }
        
        /// <remarks/>
        public void RunRESTActionsAsync(string[] actionUrls, object userState) {
            if ((this.RunRESTActionsOperationCompleted == null)) {
                this.RunRESTActionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRunRESTActionsOperationCompleted);
            }
            this.InvokeAsync("RunRESTActions", new object[] {
                        actionUrls}, this.RunRESTActionsOperationCompleted, userState);
        }
        
        private void OnRunRESTActionsOperationCompleted(object arg) {
            if ((this.RunRESTActionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RunRESTActionsCompleted(this, new RunRESTActionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.starlims.com/webservices/UserLogin", RequestNamespace="http://www.starlims.com/webservices/", ResponseNamespace="http://www.starlims.com/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool UserLogin(string UserName, string Password) {
            object[] results = this.Invoke("UserLogin", new object[] {
                        UserName,
                        Password});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void UserLoginAsync(string UserName, string Password) {
            this.UserLoginAsync(UserName, Password, null);
        }
        
        /// <remarks/>
        public void UserLoginAsync(string UserName, string Password, object userState) {
            if ((this.UserLoginOperationCompleted == null)) {
                this.UserLoginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserLoginOperationCompleted);
            }
            this.InvokeAsync("UserLogin", new object[] {
                        UserName,
                        Password}, this.UserLoginOperationCompleted, userState);
        }
        
        private void OnUserLoginOperationCompleted(object arg) {
            if ((this.UserLoginCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserLoginCompleted(this, new UserLoginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.starlims.com/webservices/UserLogout", RequestNamespace="http://www.starlims.com/webservices/", ResponseNamespace="http://www.starlims.com/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UserLogout() {
            this.Invoke("UserLogout", new object[0]);
        }
        
        /// <remarks/>
        public void UserLogoutAsync() {
            this.UserLogoutAsync(null);
        }
        
        /// <remarks/>
        public void UserLogoutAsync(object userState) {
            if ((this.UserLogoutOperationCompleted == null)) {
                this.UserLogoutOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserLogoutOperationCompleted);
            }
            this.InvokeAsync("UserLogout", new object[0], this.UserLogoutOperationCompleted, userState);
        }
        
        private void OnUserLogoutOperationCompleted(object arg) {
            if ((this.UserLogoutCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserLogoutCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.starlims.com/webservices/UserLogged", RequestNamespace="http://www.starlims.com/webservices/", ResponseNamespace="http://www.starlims.com/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool UserLogged() {
            object[] results = this.Invoke("UserLogged", new object[0]);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void UserLoggedAsync() {
            this.UserLoggedAsync(null);
        }
        
        /// <remarks/>
        public void UserLoggedAsync(object userState) {
            if ((this.UserLoggedOperationCompleted == null)) {
                this.UserLoggedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUserLoggedOperationCompleted);
            }
            this.InvokeAsync("UserLogged", new object[0], this.UserLoggedOperationCompleted, userState);
        }
        
        private void OnUserLoggedOperationCompleted(object arg) {
            if ((this.UserLoggedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UserLoggedCompleted(this, new UserLoggedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class RunActionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RunActionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class RunActionDirectCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RunActionDirectCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class RunRESTActionsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RunRESTActionsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UserLoginCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UserLoginCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UserLoggedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UserLoggedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
}

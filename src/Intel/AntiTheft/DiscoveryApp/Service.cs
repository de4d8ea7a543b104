namespace Intel.AntiTheft.DiscoveryApp {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="LoggerSoap", Namespace="https://discover-at.example/Services/")]
    public class Logger : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback LogApplicationRunOperationCompleted;
        
        /// <remarks/>
        public Logger() {
            this.Url = global::Intel.AntiTheft.DiscoveryApp.Properties.Settings.Default.UriLoggerService;
        }
        
        /// <remarks/>
        public event LogApplicationRunCompletedEventHandler LogApplicationRunCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://discover-at.example/Services/LogApplicationRun", RequestNamespace="https://discover-at.example/Services/", ResponseNamespace="https://discover-at.example/Services/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void LogApplicationRun(LogEntry[] cLogEntryList) {
            this.Invoke("LogApplicationRun", new object[] {
                        cLogEntryList});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLogApplicationRun(LogEntry[] cLogEntryList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LogApplicationRun", new object[] {
                        cLogEntryList}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndLogApplicationRun(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void LogApplicationRunAsync(LogEntry[] cLogEntryList) {
            this.LogApplicationRunAsync(cLogEntryList, null);
        }
        
        /// <remarks/>
        public void LogApplicationRunAsync(LogEntry[] cLogEntryList, object userState) {
            if ((this.LogApplicationRunOperationCompleted == null)) {
                this.LogApplicationRunOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLogApplicationRunOperationCompleted);
            }
            this.InvokeAsync("LogApplicationRun", new object[] {
                        cLogEntryList}, this.LogApplicationRunOperationCompleted, userState);
        }
        
        private void OnLogApplicationRunOperationCompleted(object arg) {
            if ((this.LogApplicationRunCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LogApplicationRunCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

		/// <remarks/>
		public new void CancelAsync(object userState) 
		{
			base.CancelAsync(userState);
		}
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://discover-at.example/Services/")]
    public class LogEntry {
        
        private LogEntryType typeField;
        
        private string valueField;
        
        private int applicationRunIDField;
        
        private int logEntryIDField;
        
        /// <remarks/>
        public LogEntryType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        public int ApplicationRunID {
            get {
                return this.applicationRunIDField;
            }
            set {
                this.applicationRunIDField = value;
            }
        }
        
        /// <remarks/>
        public int LogEntryID {
            get {
                return this.logEntryIDField;
            }
            set {
                this.logEntryIDField = value;
            }
        }
    }
}

namespace LormeVexServer.Trace.Silverlight.TraceService {
    using System;
    using System.Diagnostics;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ITraceServiceChannel : LormeVexServer.Trace.Silverlight.TraceService.ITraceService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TraceServiceClient : System.ServiceModel.ClientBase<LormeVexServer.Trace.Silverlight.TraceService.ITraceService>, LormeVexServer.Trace.Silverlight.TraceService.ITraceService {
        
        private BeginOperationDelegate onBeginGetNodeDelegate;
        
        private EndOperationDelegate onEndGetNodeDelegate;
        
        private System.Threading.SendOrPostCallback onGetNodeCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetChildNodesDelegate;
        
        private EndOperationDelegate onEndGetChildNodesDelegate;
        
        private System.Threading.SendOrPostCallback onGetChildNodesCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetCurrentVisitorsDelegate;
        
        private EndOperationDelegate onEndGetCurrentVisitorsDelegate;
        
        private System.Threading.SendOrPostCallback onGetCurrentVisitorsCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetCurrentStatisticsDelegate;
        
        private EndOperationDelegate onEndGetCurrentStatisticsDelegate;
        
        private System.Threading.SendOrPostCallback onGetCurrentStatisticsCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetVisitorInfoDelegate;
        
        private EndOperationDelegate onEndGetVisitorInfoDelegate;
        
        private System.Threading.SendOrPostCallback onGetVisitorInfoCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetSiteTransfersDelegate;
        
        private EndOperationDelegate onEndGetSiteTransfersDelegate;
        
        private System.Threading.SendOrPostCallback onGetSiteTransfersCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetSiteHighwaysDelegate;
        
        private EndOperationDelegate onEndGetSiteHighwaysDelegate;
        
        private System.Threading.SendOrPostCallback onGetSiteHighwaysCompletedDelegate;
        
        private BeginOperationDelegate onBeginOpenDelegate;
        
        private EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private BeginOperationDelegate onBeginCloseDelegate;
        
        private EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        public TraceServiceClient() {
        }
        
        public TraceServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public TraceServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TraceServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TraceServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Net.CookieContainer CookieContainer {
            get {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    return httpCookieContainerManager.CookieContainer;
                }
                else {
                    return null;
                }
            }
            set {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else {
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an HttpC" +
                            "ookieContainerBindingElement.");
                }
            }
        }
        
        public event System.EventHandler<GetNodeCompletedEventArgs> GetNodeCompleted;
        
        public event System.EventHandler<GetChildNodesCompletedEventArgs> GetChildNodesCompleted;
        
        public event System.EventHandler<GetCurrentVisitorsCompletedEventArgs> GetCurrentVisitorsCompleted;
        
        public event System.EventHandler<GetCurrentStatisticsCompletedEventArgs> GetCurrentStatisticsCompleted;
        
        public event System.EventHandler<GetVisitorInfoCompletedEventArgs> GetVisitorInfoCompleted;
        
        public event System.EventHandler<GetSiteTransfersCompletedEventArgs> GetSiteTransfersCompleted;
        
        public event System.EventHandler<GetSiteHighwaysCompletedEventArgs> GetSiteHighwaysCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult LormeVexServer.Trace.Silverlight.TraceService.ITraceService.BeginGetNode(string clientId, string nodeId, string languageId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetNode(clientId, nodeId, languageId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LormeVexServer.Trace.Models.Node LormeVexServer.Trace.Silverlight.TraceService.ITraceService.EndGetNode(System.IAsyncResult result) {
            return base.Channel.EndGetNode(result);
        }
        
        private System.IAsyncResult OnBeginGetNode(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string clientId = ((string)(inValues[0]));
            string nodeId = ((string)(inValues[1]));
            string languageId = ((string)(inValues[2]));
            return ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).BeginGetNode(clientId, nodeId, languageId, callback, asyncState);
        }
        
        private object[] OnEndGetNode(System.IAsyncResult result) {
            LormeVexServer.Trace.Models.Node retVal = ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).EndGetNode(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetNodeCompleted(object state) {
            if ((this.GetNodeCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetNodeCompleted(this, new GetNodeCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetNodeAsync(string clientId, string nodeId, string languageId) {
            this.GetNodeAsync(clientId, nodeId, languageId, null);
        }
        
        public void GetNodeAsync(string clientId, string nodeId, string languageId, object userState) {
            if ((this.onBeginGetNodeDelegate == null)) {
                this.onBeginGetNodeDelegate = new BeginOperationDelegate(this.OnBeginGetNode);
            }
            if ((this.onEndGetNodeDelegate == null)) {
                this.onEndGetNodeDelegate = new EndOperationDelegate(this.OnEndGetNode);
            }
            if ((this.onGetNodeCompletedDelegate == null)) {
                this.onGetNodeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetNodeCompleted);
            }
            base.InvokeAsync(this.onBeginGetNodeDelegate, new object[] {
                        clientId,
                        nodeId,
                        languageId}, this.onEndGetNodeDelegate, this.onGetNodeCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult LormeVexServer.Trace.Silverlight.TraceService.ITraceService.BeginGetChildNodes(string clientId, string parentId, string languageId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetChildNodes(clientId, parentId, languageId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Node> LormeVexServer.Trace.Silverlight.TraceService.ITraceService.EndGetChildNodes(System.IAsyncResult result) {
            return base.Channel.EndGetChildNodes(result);
        }
        
        private System.IAsyncResult OnBeginGetChildNodes(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string clientId = ((string)(inValues[0]));
            string parentId = ((string)(inValues[1]));
            string languageId = ((string)(inValues[2]));
            return ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).BeginGetChildNodes(clientId, parentId, languageId, callback, asyncState);
        }
        
        private object[] OnEndGetChildNodes(System.IAsyncResult result) {
            System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Node> retVal = ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).EndGetChildNodes(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetChildNodesCompleted(object state) {
            if ((this.GetChildNodesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetChildNodesCompleted(this, new GetChildNodesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetChildNodesAsync(string clientId, string parentId, string languageId) {
            this.GetChildNodesAsync(clientId, parentId, languageId, null);
        }
        
        public void GetChildNodesAsync(string clientId, string parentId, string languageId, object userState) {
            if ((this.onBeginGetChildNodesDelegate == null)) {
                this.onBeginGetChildNodesDelegate = new BeginOperationDelegate(this.OnBeginGetChildNodes);
            }
            if ((this.onEndGetChildNodesDelegate == null)) {
                this.onEndGetChildNodesDelegate = new EndOperationDelegate(this.OnEndGetChildNodes);
            }
            if ((this.onGetChildNodesCompletedDelegate == null)) {
                this.onGetChildNodesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetChildNodesCompleted);
            }
            base.InvokeAsync(this.onBeginGetChildNodesDelegate, new object[] {
                        clientId,
                        parentId,
                        languageId}, this.onEndGetChildNodesDelegate, this.onGetChildNodesCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult LormeVexServer.Trace.Silverlight.TraceService.ITraceService.BeginGetCurrentVisitors(string clientId, string languageId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCurrentVisitors(clientId, languageId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.VisitorMessageData> LormeVexServer.Trace.Silverlight.TraceService.ITraceService.EndGetCurrentVisitors(System.IAsyncResult result) {
            return base.Channel.EndGetCurrentVisitors(result);
        }
        
        private System.IAsyncResult OnBeginGetCurrentVisitors(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string clientId = ((string)(inValues[0]));
            string languageId = ((string)(inValues[1]));
            return ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).BeginGetCurrentVisitors(clientId, languageId, callback, asyncState);
        }
        
        private object[] OnEndGetCurrentVisitors(System.IAsyncResult result) {
            System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.VisitorMessageData> retVal = ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).EndGetCurrentVisitors(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCurrentVisitorsCompleted(object state) {
            if ((this.GetCurrentVisitorsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetCurrentVisitorsCompleted(this, new GetCurrentVisitorsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetCurrentVisitorsAsync(string clientId, string languageId) {
            this.GetCurrentVisitorsAsync(clientId, languageId, null);
        }
        
        public void GetCurrentVisitorsAsync(string clientId, string languageId, object userState) {
            if ((this.onBeginGetCurrentVisitorsDelegate == null)) {
                this.onBeginGetCurrentVisitorsDelegate = new BeginOperationDelegate(this.OnBeginGetCurrentVisitors);
            }
            if ((this.onEndGetCurrentVisitorsDelegate == null)) {
                this.onEndGetCurrentVisitorsDelegate = new EndOperationDelegate(this.OnEndGetCurrentVisitors);
            }
            if ((this.onGetCurrentVisitorsCompletedDelegate == null)) {
                this.onGetCurrentVisitorsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCurrentVisitorsCompleted);
            }
            base.InvokeAsync(this.onBeginGetCurrentVisitorsDelegate, new object[] {
                        clientId,
                        languageId}, this.onEndGetCurrentVisitorsDelegate, this.onGetCurrentVisitorsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult LormeVexServer.Trace.Silverlight.TraceService.ITraceService.BeginGetCurrentStatistics(string clientId, string languageId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCurrentStatistics(clientId, languageId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LormeVexServer.Trace.Models.SiteStatistics LormeVexServer.Trace.Silverlight.TraceService.ITraceService.EndGetCurrentStatistics(System.IAsyncResult result) {
            return base.Channel.EndGetCurrentStatistics(result);
        }
        
        private System.IAsyncResult OnBeginGetCurrentStatistics(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string clientId = ((string)(inValues[0]));
            string languageId = ((string)(inValues[1]));
            return ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).BeginGetCurrentStatistics(clientId, languageId, callback, asyncState);
        }
        
        private object[] OnEndGetCurrentStatistics(System.IAsyncResult result) {
            LormeVexServer.Trace.Models.SiteStatistics retVal = ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).EndGetCurrentStatistics(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCurrentStatisticsCompleted(object state) {
            if ((this.GetCurrentStatisticsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetCurrentStatisticsCompleted(this, new GetCurrentStatisticsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetCurrentStatisticsAsync(string clientId, string languageId) {
            this.GetCurrentStatisticsAsync(clientId, languageId, null);
        }
        
        public void GetCurrentStatisticsAsync(string clientId, string languageId, object userState) {
            if ((this.onBeginGetCurrentStatisticsDelegate == null)) {
                this.onBeginGetCurrentStatisticsDelegate = new BeginOperationDelegate(this.OnBeginGetCurrentStatistics);
            }
            if ((this.onEndGetCurrentStatisticsDelegate == null)) {
                this.onEndGetCurrentStatisticsDelegate = new EndOperationDelegate(this.OnEndGetCurrentStatistics);
            }
            if ((this.onGetCurrentStatisticsCompletedDelegate == null)) {
                this.onGetCurrentStatisticsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCurrentStatisticsCompleted);
            }
            base.InvokeAsync(this.onBeginGetCurrentStatisticsDelegate, new object[] {
                        clientId,
                        languageId}, this.onEndGetCurrentStatisticsDelegate, this.onGetCurrentStatisticsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult LormeVexServer.Trace.Silverlight.TraceService.ITraceService.BeginGetVisitorInfo(string clientId, string visitorId, string visitorHostAddress, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetVisitorInfo(clientId, visitorId, visitorHostAddress, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LormeVexServer.Trace.Models.VisitorInfo LormeVexServer.Trace.Silverlight.TraceService.ITraceService.EndGetVisitorInfo(System.IAsyncResult result) {
            return base.Channel.EndGetVisitorInfo(result);
        }
        
        private System.IAsyncResult OnBeginGetVisitorInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string clientId = ((string)(inValues[0]));
            string visitorId = ((string)(inValues[1]));
            string visitorHostAddress = ((string)(inValues[2]));
            return ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).BeginGetVisitorInfo(clientId, visitorId, visitorHostAddress, callback, asyncState);
        }
        
        private object[] OnEndGetVisitorInfo(System.IAsyncResult result) {
            LormeVexServer.Trace.Models.VisitorInfo retVal = ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).EndGetVisitorInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetVisitorInfoCompleted(object state) {
            if ((this.GetVisitorInfoCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetVisitorInfoCompleted(this, new GetVisitorInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetVisitorInfoAsync(string clientId, string visitorId, string visitorHostAddress) {
            this.GetVisitorInfoAsync(clientId, visitorId, visitorHostAddress, null);
        }
        
        public void GetVisitorInfoAsync(string clientId, string visitorId, string visitorHostAddress, object userState) {
            if ((this.onBeginGetVisitorInfoDelegate == null)) {
                this.onBeginGetVisitorInfoDelegate = new BeginOperationDelegate(this.OnBeginGetVisitorInfo);
            }
            if ((this.onEndGetVisitorInfoDelegate == null)) {
                this.onEndGetVisitorInfoDelegate = new EndOperationDelegate(this.OnEndGetVisitorInfo);
            }
            if ((this.onGetVisitorInfoCompletedDelegate == null)) {
                this.onGetVisitorInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetVisitorInfoCompleted);
            }
            base.InvokeAsync(this.onBeginGetVisitorInfoDelegate, new object[] {
                        clientId,
                        visitorId,
                        visitorHostAddress}, this.onEndGetVisitorInfoDelegate, this.onGetVisitorInfoCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult LormeVexServer.Trace.Silverlight.TraceService.ITraceService.BeginGetSiteTransfers(string clientId, string languageId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetSiteTransfers(clientId, languageId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Transfer> LormeVexServer.Trace.Silverlight.TraceService.ITraceService.EndGetSiteTransfers(System.IAsyncResult result) {
            return base.Channel.EndGetSiteTransfers(result);
        }
        
        private System.IAsyncResult OnBeginGetSiteTransfers(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string clientId = ((string)(inValues[0]));
            string languageId = ((string)(inValues[1]));
            return ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).BeginGetSiteTransfers(clientId, languageId, callback, asyncState);
        }
        
        private object[] OnEndGetSiteTransfers(System.IAsyncResult result) {
            System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Transfer> retVal = ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).EndGetSiteTransfers(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetSiteTransfersCompleted(object state) {
            if ((this.GetSiteTransfersCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetSiteTransfersCompleted(this, new GetSiteTransfersCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetSiteTransfersAsync(string clientId, string languageId) {
            this.GetSiteTransfersAsync(clientId, languageId, null);
        }
        
        public void GetSiteTransfersAsync(string clientId, string languageId, object userState) {
            if ((this.onBeginGetSiteTransfersDelegate == null)) {
                this.onBeginGetSiteTransfersDelegate = new BeginOperationDelegate(this.OnBeginGetSiteTransfers);
            }
            if ((this.onEndGetSiteTransfersDelegate == null)) {
                this.onEndGetSiteTransfersDelegate = new EndOperationDelegate(this.OnEndGetSiteTransfers);
            }
            if ((this.onGetSiteTransfersCompletedDelegate == null)) {
                this.onGetSiteTransfersCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetSiteTransfersCompleted);
            }
            base.InvokeAsync(this.onBeginGetSiteTransfersDelegate, new object[] {
                        clientId,
                        languageId}, this.onEndGetSiteTransfersDelegate, this.onGetSiteTransfersCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult LormeVexServer.Trace.Silverlight.TraceService.ITraceService.BeginGetSiteHighways(string clientId, string languageId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetSiteHighways(clientId, languageId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Transfer> LormeVexServer.Trace.Silverlight.TraceService.ITraceService.EndGetSiteHighways(System.IAsyncResult result) {
            return base.Channel.EndGetSiteHighways(result);
        }
        
        private System.IAsyncResult OnBeginGetSiteHighways(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string clientId = ((string)(inValues[0]));
            string languageId = ((string)(inValues[1]));
            return ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).BeginGetSiteHighways(clientId, languageId, callback, asyncState);
        }
        
        private object[] OnEndGetSiteHighways(System.IAsyncResult result) {
            System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Transfer> retVal = ((LormeVexServer.Trace.Silverlight.TraceService.ITraceService)(this)).EndGetSiteHighways(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetSiteHighwaysCompleted(object state) {
            if ((this.GetSiteHighwaysCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetSiteHighwaysCompleted(this, new GetSiteHighwaysCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetSiteHighwaysAsync(string clientId, string languageId) {
            this.GetSiteHighwaysAsync(clientId, languageId, null);
        }
        
        public void GetSiteHighwaysAsync(string clientId, string languageId, object userState) {
            if ((this.onBeginGetSiteHighwaysDelegate == null)) {
                this.onBeginGetSiteHighwaysDelegate = new BeginOperationDelegate(this.OnBeginGetSiteHighways);
            }
            if ((this.onEndGetSiteHighwaysDelegate == null)) {
                this.onEndGetSiteHighwaysDelegate = new EndOperationDelegate(this.OnEndGetSiteHighways);
            }
            if ((this.onGetSiteHighwaysCompletedDelegate == null)) {
                this.onGetSiteHighwaysCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetSiteHighwaysCompleted);
            }
            base.InvokeAsync(this.onBeginGetSiteHighwaysDelegate, new object[] {
                        clientId,
                        languageId}, this.onEndGetSiteHighwaysDelegate, this.onGetSiteHighwaysCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }
        
        private void OnOpenCompleted(object state) {
            if ((this.OpenCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null)) {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        private object[] OnEndClose(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        private void OnCloseCompleted(object state) {
            if ((this.CloseCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override LormeVexServer.Trace.Silverlight.TraceService.ITraceService CreateChannel() {
            return new TraceServiceClientChannel(this);
        }
        
        private class TraceServiceClientChannel : ChannelBase<LormeVexServer.Trace.Silverlight.TraceService.ITraceService>, LormeVexServer.Trace.Silverlight.TraceService.ITraceService {
            
            public TraceServiceClientChannel(System.ServiceModel.ClientBase<LormeVexServer.Trace.Silverlight.TraceService.ITraceService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginGetNode(string clientId, string nodeId, string languageId, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[3];
                _args[0] = clientId;
                _args[1] = nodeId;
                _args[2] = languageId;
                System.IAsyncResult _result = base.BeginInvoke("GetNode", _args, callback, asyncState);
                return _result;
            }
            
            public LormeVexServer.Trace.Models.Node EndGetNode(System.IAsyncResult result) {
                object[] _args = new object[0];
                LormeVexServer.Trace.Models.Node _result = ((LormeVexServer.Trace.Models.Node)(base.EndInvoke("GetNode", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetChildNodes(string clientId, string parentId, string languageId, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[3];
                _args[0] = clientId;
                _args[1] = parentId;
                _args[2] = languageId;
                System.IAsyncResult _result = base.BeginInvoke("GetChildNodes", _args, callback, asyncState);
                return _result;
            }
            
            public System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Node> EndGetChildNodes(System.IAsyncResult result) {
                object[] _args = new object[0];
                System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Node> _result = ((System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Node>)(base.EndInvoke("GetChildNodes", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetCurrentVisitors(string clientId, string languageId, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = clientId;
                _args[1] = languageId;
                System.IAsyncResult _result = base.BeginInvoke("GetCurrentVisitors", _args, callback, asyncState);
                return _result;
            }
            
            public System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.VisitorMessageData> EndGetCurrentVisitors(System.IAsyncResult result) {
                object[] _args = new object[0];
                System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.VisitorMessageData> _result = ((System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.VisitorMessageData>)(base.EndInvoke("GetCurrentVisitors", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetCurrentStatistics(string clientId, string languageId, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = clientId;
                _args[1] = languageId;
                System.IAsyncResult _result = base.BeginInvoke("GetCurrentStatistics", _args, callback, asyncState);
                return _result;
            }
            
            public LormeVexServer.Trace.Models.SiteStatistics EndGetCurrentStatistics(System.IAsyncResult result) {
                object[] _args = new object[0];
                LormeVexServer.Trace.Models.SiteStatistics _result = ((LormeVexServer.Trace.Models.SiteStatistics)(base.EndInvoke("GetCurrentStatistics", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetVisitorInfo(string clientId, string visitorId, string visitorHostAddress, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[3];
                _args[0] = clientId;
                _args[1] = visitorId;
                _args[2] = visitorHostAddress;
                System.IAsyncResult _result = base.BeginInvoke("GetVisitorInfo", _args, callback, asyncState);
                return _result;
            }
            
            public LormeVexServer.Trace.Models.VisitorInfo EndGetVisitorInfo(System.IAsyncResult result) {
                object[] _args = new object[0];
                LormeVexServer.Trace.Models.VisitorInfo _result = ((LormeVexServer.Trace.Models.VisitorInfo)(base.EndInvoke("GetVisitorInfo", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetSiteTransfers(string clientId, string languageId, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = clientId;
                _args[1] = languageId;
                System.IAsyncResult _result = base.BeginInvoke("GetSiteTransfers", _args, callback, asyncState);
                return _result;
            }
            
            public System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Transfer> EndGetSiteTransfers(System.IAsyncResult result) {
                object[] _args = new object[0];
                System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Transfer> _result = ((System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Transfer>)(base.EndInvoke("GetSiteTransfers", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetSiteHighways(string clientId, string languageId, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = clientId;
                _args[1] = languageId;
                System.IAsyncResult _result = base.BeginInvoke("GetSiteHighways", _args, callback, asyncState);
                return _result;
            }
            
            public System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Transfer> EndGetSiteHighways(System.IAsyncResult result) {
                object[] _args = new object[0];
                System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Transfer> _result = ((System.Collections.ObjectModel.ObservableCollection<LormeVexServer.Trace.Models.Transfer>)(base.EndInvoke("GetSiteHighways", _args, result)));
                return _result;
            }
        }
    }
}

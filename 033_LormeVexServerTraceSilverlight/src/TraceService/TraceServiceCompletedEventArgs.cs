namespace LormeVexServer.Trace.Silverlight.TraceService {
    using System;
    using System.Collections.ObjectModel;
    using LormeVexServer.Trace.Models;


    /// <summary>
    /// The arguments of a completed call of the trace service: its one result, or the call's error.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TraceServiceCompletedEventArgs<T> : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public TraceServiceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public T Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((T)(this.results[0]));
            }
        }
    }

    public partial class GetNodeCompletedEventArgs : TraceServiceCompletedEventArgs<Node> {

        public GetNodeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    public partial class GetChildNodesCompletedEventArgs : TraceServiceCompletedEventArgs<ObservableCollection<Node>> {

        public GetChildNodesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    public partial class GetCurrentVisitorsCompletedEventArgs : TraceServiceCompletedEventArgs<ObservableCollection<VisitorMessageData>> {

        public GetCurrentVisitorsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    public partial class GetSiteTransfersCompletedEventArgs : TraceServiceCompletedEventArgs<ObservableCollection<Transfer>> {

        public GetSiteTransfersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    public partial class GetSiteHighwaysCompletedEventArgs : TraceServiceCompletedEventArgs<ObservableCollection<Transfer>> {

        public GetSiteHighwaysCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }
}

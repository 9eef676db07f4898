using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LormeVexServer.Trace.Models;

namespace LormeVexServer.Trace.Silverlight.VisitorService
{
    /// <summary>
    /// The visitor service: the client sends DuplexMessages (a ConnectMessage subscribes), and the
    /// service calls back SendToClient with the visits.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(CallbackContract = typeof(DuplexServiceCallback))]
    public interface DuplexService
    {
        [OperationContract(IsOneWay = true, AsyncPattern = true, Action = "http://tempuri.org/DuplexService/SendToService")]
        IAsyncResult BeginSendToService(DuplexMessage msg, AsyncCallback callback, object asyncState);

        void EndSendToService(IAsyncResult result);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class SendToClientReceivedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        public SendToClientReceivedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public ObservableCollection<DuplexMessage> messages
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (ObservableCollection<DuplexMessage>)results[0];
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DuplexServiceClient : DuplexClientBase<DuplexService>
    {
        private BeginOperationDelegate onBeginSendToServiceDelegate;
        private EndOperationDelegate onEndSendToServiceDelegate;
        private System.Threading.SendOrPostCallback onSendToServiceCompletedDelegate;

        public DuplexServiceClient(Binding binding, EndpointAddress remoteAddress) :
                this(new DuplexServiceClientCallback(), binding, remoteAddress)
        {
        }

        private DuplexServiceClient(DuplexServiceClientCallback callbackImpl, Binding binding, EndpointAddress remoteAddress) :
                base(new InstanceContext(callbackImpl), binding, remoteAddress)
        {
            callbackImpl.Initialize(this);
        }

        public event EventHandler<AsyncCompletedEventArgs> SendToServiceCompleted;

        public event EventHandler<SendToClientReceivedEventArgs> SendToClientReceived;

        private IAsyncResult OnBeginSendToService(object[] inValues, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginSendToService((DuplexMessage)inValues[0], callback, asyncState);
        }

        private object[] OnEndSendToService(IAsyncResult result)
        {
            Channel.EndSendToService(result);
            return null;
        }

        private void OnSendToServiceCompleted(object state)
        {
            if (SendToServiceCompleted != null)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                SendToServiceCompleted(this, new AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }

        public void SendToServiceAsync(DuplexMessage msg, object userState)
        {
            if (onBeginSendToServiceDelegate == null)
            {
                onBeginSendToServiceDelegate = new BeginOperationDelegate(OnBeginSendToService);
            }
            if (onEndSendToServiceDelegate == null)
            {
                onEndSendToServiceDelegate = new EndOperationDelegate(OnEndSendToService);
            }
            if (onSendToServiceCompletedDelegate == null)
            {
                onSendToServiceCompletedDelegate = new System.Threading.SendOrPostCallback(OnSendToServiceCompleted);
            }
            InvokeAsync(onBeginSendToServiceDelegate, new object[] { msg }, onEndSendToServiceDelegate, onSendToServiceCompletedDelegate, userState);
        }

        private void OnSendToClientReceived(object state)
        {
            if (SendToClientReceived != null)
            {
                object[] results = (object[])state;
                SendToClientReceived(this, new SendToClientReceivedEventArgs(results, null, false, null));
            }
        }

        private class DuplexServiceClientCallback : DuplexServiceCallback
        {
            private DuplexServiceClient proxy;

            public void Initialize(DuplexServiceClient proxy)
            {
                this.proxy = proxy;
            }

            public void SendToClient(ObservableCollection<DuplexMessage> messages)
            {
                proxy.OnSendToClientReceived(new object[] { messages });
            }
        }
    }
}

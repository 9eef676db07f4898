using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using LormeVexServer.Trace.Models;

namespace LormeVexServer.Trace.Silverlight.VisitorService
{
    /// <summary>
    /// The &lt;see cref="DuplexServiceCallback"/&gt; interface.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface DuplexServiceCallback
    {
        /// <summary>
        /// Sends to client.
        /// </summary>
        /// <param name="messages">The messages.</param>
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/DuplexService/SendToClient")]
        void SendToClient(ObservableCollection<DuplexMessage> messages);
    }
}

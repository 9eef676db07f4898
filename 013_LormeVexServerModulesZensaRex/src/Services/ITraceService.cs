/*
 * Declares the WCF contracts: an untyped one-way duplex contract whose callback side is the
 * asynchronous IUniversalDuplexContractAsync, and a request-reply trace service that returns the
 * model types.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

using LormeVexServer.Modules.ZensaRex.Models;


namespace LormeVexServer.Modules.ZensaRex.Services
{
    [ServiceContract(CallbackContract = typeof(IUniversalDuplexContractAsync))]
    public interface IUniversalDuplexContract
    {
        /// <summary>
        /// Action "*" with a raw Message lets this single operation receive every message, so the
        /// body alone decides what was sent.
        /// </summary>
        [OperationContract(Action = "*", IsOneWay = true)]
        void Operation(Message message);
    }

    /// <summary>
    /// Named IUniversalDuplexContract so it describes the same contract. The AsyncPattern Begin/End
    /// pair lets the server push without blocking.
    /// </summary>
    [ServiceContract(Name = "IUniversalDuplexContract")]
    public interface IUniversalDuplexContractAsync
    {
        [OperationContract(Action = "*", AsyncPattern = true, IsOneWay=true)]
        IAsyncResult BeginOperation(Message message, AsyncCallback callback, object state);

        void EndOperation(IAsyncResult asyncResult);
    }
    
    [ServiceContract(Namespace="episerver.com")]
    public interface ITraceService
    {
        /// <summary>
        /// Lookup by id and by parent id lets a client load the node tree one level at a time.
        /// </summary>
        [OperationContract]
        Node GetNode(Int32 nodeId);

        [OperationContract]
        IList<Node> GetChildNodes(Int32 parentId);

        [OperationContract]
        IList<VisitorMessageData> GetCurrentVisitors();

        [OperationContract]
        SiteStatistics GetCurrentStatistics();

        [OperationContract]
        VisitorInfo GetVisitorInfo(string visitorId, string visitorHostAddress);

        [OperationContract]
        IList<Transfer> GetSiteTransfers();

        [OperationContract]
        IList<Transfer> GetSiteHighways();
    }
}

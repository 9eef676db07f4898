using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using LormeVexServer.Trace.Models;

namespace LormeVexServer.Trace.Silverlight.TraceService
{
    /// <summary>
    /// The &lt;see cref="ITraceService"/&gt; interface.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "episerver.com", ConfigurationName = "TraceService.ITraceService")]
    public interface ITraceService
    {
        /// <summary>
        /// Begins the get node.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="nodeId">The node id.</param>
        /// <param name="languageId">The language id.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">The async state.</param>
        [OperationContract(AsyncPattern = true, Action = "episerver.com/ITraceService/GetNode", ReplyAction = "episerver.com/ITraceService/GetNodeResponse")]
        System.IAsyncResult BeginGetNode(string clientId, string nodeId, string languageId, System.AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the get node.
        /// </summary>
        /// <param name="result">The result.</param>
        Node EndGetNode(System.IAsyncResult result);

        /// <summary>
        /// Begins the get child nodes.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="parentId">The parent id.</param>
        /// <param name="languageId">The language id.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">The async state.</param>
        [OperationContract(AsyncPattern = true, Action = "episerver.com/ITraceService/GetChildNodes", ReplyAction = "episerver.com/ITraceService/GetChildNodesResponse")]
        System.IAsyncResult BeginGetChildNodes(string clientId, string parentId, string languageId, System.AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the get child nodes.
        /// </summary>
        /// <param name="result">The result.</param>
        ObservableCollection<Node> EndGetChildNodes(System.IAsyncResult result);

        /// <summary>
        /// Begins the get current visitors.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="languageId">The language id.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">The async state.</param>
        [OperationContract(AsyncPattern = true, Action = "episerver.com/ITraceService/GetCurrentVisitors", ReplyAction = "episerver.com/ITraceService/GetCurrentVisitorsResponse")]
        System.IAsyncResult BeginGetCurrentVisitors(string clientId, string languageId, System.AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the get current visitors.
        /// </summary>
        /// <param name="result">The result.</param>
        ObservableCollection<VisitorMessageData> EndGetCurrentVisitors(System.IAsyncResult result);

        /// <summary>
        /// Begins the get current statistics.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="languageId">The language id.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">The async state.</param>
        [OperationContract(AsyncPattern = true, Action = "episerver.com/ITraceService/GetCurrentStatistics", ReplyAction = "episerver.com/ITraceService/GetCurrentStatisticsResponse")]
        System.IAsyncResult BeginGetCurrentStatistics(string clientId, string languageId, System.AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the get current statistics.
        /// </summary>
        /// <param name="result">The result.</param>
        SiteStatistics EndGetCurrentStatistics(System.IAsyncResult result);

        /// <summary>
        /// Begins the get visitor info.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="visitorId">The visitor id.</param>
        /// <param name="visitorHostAddress">The visitor host address.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">The async state.</param>
        [OperationContract(AsyncPattern = true, Action = "episerver.com/ITraceService/GetVisitorInfo", ReplyAction = "episerver.com/ITraceService/GetVisitorInfoResponse")]
        System.IAsyncResult BeginGetVisitorInfo(string clientId, string visitorId, string visitorHostAddress, System.AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the get visitor info.
        /// </summary>
        /// <param name="result">The result.</param>
        VisitorInfo EndGetVisitorInfo(System.IAsyncResult result);

        /// <summary>
        /// Begins the get site transfers.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="languageId">The language id.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">The async state.</param>
        [OperationContract(AsyncPattern = true, Action = "episerver.com/ITraceService/GetSiteTransfers", ReplyAction = "episerver.com/ITraceService/GetSiteTransfersResponse")]
        System.IAsyncResult BeginGetSiteTransfers(string clientId, string languageId, System.AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the get site transfers.
        /// </summary>
        /// <param name="result">The result.</param>
        ObservableCollection<Transfer> EndGetSiteTransfers(System.IAsyncResult result);

        /// <summary>
        /// Begins the get site highways.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="languageId">The language id.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">The async state.</param>
        [OperationContract(AsyncPattern = true, Action = "episerver.com/ITraceService/GetSiteHighways", ReplyAction = "episerver.com/ITraceService/GetSiteHighwaysResponse")]
        System.IAsyncResult BeginGetSiteHighways(string clientId, string languageId, System.AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the get site highways.
        /// </summary>
        /// <param name="result">The result.</param>
        ObservableCollection<Transfer> EndGetSiteHighways(System.IAsyncResult result);
    }
}

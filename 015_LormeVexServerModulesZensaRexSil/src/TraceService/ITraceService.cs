using System;
using System.ServiceModel;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using LormeVexServer.Modules.ZensaRex.Models;

namespace LormeVexServer.Modules.ZensaRex.Silverlight.TraceService{
    [GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [ServiceContractAttribute(Namespace="episerver.com", ConfigurationName="TraceService.ITraceService")]
    public interface ITraceService
    {   
        [OperationContractAttribute(AsyncPattern=true, Action="episerver.com/ITraceService/GetNode", ReplyAction="episerver.com/ITraceService/GetNodeResponse")]
        System.IAsyncResult BeginGetNode(int nodeId, AsyncCallback callback, object asyncState);
        
        LormeVexServer.Modules.ZensaRex.Models.Node EndGetNode(System.IAsyncResult result);

        [OperationContractAttribute(Action="episerver.com/ITraceService/GetChildNodes", ReplyAction="episerver.com/ITraceService/GetChildNodesResponse", AsyncPattern=true)]
        System.IAsyncResult BeginGetChildNodes(int parentId, System.AsyncCallback callback, object asyncState);

        ObservableCollection<LormeVexServer.Modules.ZensaRex.Models.Node> EndGetChildNodes(System.IAsyncResult result);

        [OperationContractAttribute(Action="episerver.com/ITraceService/GetCurrentVisitors", ReplyAction="episerver.com/ITraceService/GetCurrentVisitorsResponse", AsyncPattern=true)]
        System.IAsyncResult BeginGetCurrentVisitors(System.AsyncCallback callback, object asyncState);

        ObservableCollection<LormeVexServer.Modules.ZensaRex.Models.VisitorMessageData> EndGetCurrentVisitors(System.IAsyncResult result);

        [OperationContractAttribute(Action="episerver.com/ITraceService/GetCurrentStatistics", ReplyAction="episerver.com/ITraceService/GetCurrentStatisticsResponse", AsyncPattern=true)]
        System.IAsyncResult BeginGetCurrentStatistics(System.AsyncCallback callback, object asyncState);

        LormeVexServer.Modules.ZensaRex.Models.SiteStatistics EndGetCurrentStatistics(System.IAsyncResult result);

        [OperationContractAttribute(Action="episerver.com/ITraceService/GetVisitorInfo", ReplyAction="episerver.com/ITraceService/GetVisitorInfoResponse", AsyncPattern=true)]
        System.IAsyncResult BeginGetVisitorInfo(string visitorId, string visitorHostAddress, System.AsyncCallback callback, object asyncState);
        
        LormeVexServer.Modules.ZensaRex.Models.VisitorInfo EndGetVisitorInfo(System.IAsyncResult result);

        [OperationContractAttribute(Action="episerver.com/ITraceService/GetSiteTransfers", ReplyAction="episerver.com/ITraceService/GetSiteTransfersResponse", AsyncPattern=true)]
        System.IAsyncResult BeginGetSiteTransfers(System.AsyncCallback callback, object asyncState);

        ObservableCollection<LormeVexServer.Modules.ZensaRex.Models.Transfer> EndGetSiteTransfers(System.IAsyncResult result);

        [OperationContractAttribute(Action="episerver.com/ITraceService/GetSiteHighways", ReplyAction="episerver.com/ITraceService/GetSiteHighwaysResponse", AsyncPattern=true)]
        System.IAsyncResult BeginGetSiteHighways(System.AsyncCallback callback, object asyncState);

        ObservableCollection<LormeVexServer.Modules.ZensaRex.Models.Transfer> EndGetSiteHighways(System.IAsyncResult result);
        
    }
}

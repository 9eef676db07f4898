<%@ Page Language="C#" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h1>ZensaRex</h1>
    <div id="zensaRexHost" style="width: 100%; height: 480px;">
        <object data="data:application/x-silverlight-2," type="application/x-silverlight-2" width="100%" height="100%">
            <param name="source" value="<%= Url.Content("~/ZensaRex/ClientBin/ZensaRex.xap") %>" />
            <param name="minRuntimeVersion" value="3.0.40624.0" />
            <param name="autoUpgrade" value="true" />
            <p class="zensarex-noclient">The ZensaRex client needs the Silverlight plug-in, which this browser does not have.</p>
        </object>
    </div>
</asp:Content>

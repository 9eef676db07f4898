<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.Tags" %>
<div class="tagcloud">
<asp:Repeater ID="rptTags" runat="server">
    <ItemTemplate><a class="tag<%# ((LormeVexServer.Common.Tags.TagCloudItem)Container.DataItem).Weight %>" href="<%# HttpUtility.HtmlAttributeEncode(GetTagUrl((LormeVexServer.Common.Tags.TagCloudItem)Container.DataItem)) %>"><%# HttpUtility.HtmlEncode(((LormeVexServer.Common.Tags.TagCloudItem)Container.DataItem).Tag.Name) %></a> </ItemTemplate>
</asp:Repeater>
</div>

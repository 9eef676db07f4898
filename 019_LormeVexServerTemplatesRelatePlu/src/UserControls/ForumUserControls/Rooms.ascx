<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.ForumUserControls.Rooms" %>
<ul class="rooms">
<asp:Repeater ID="rptRooms" runat="server">
    <ItemTemplate><li><strong><%# HttpUtility.HtmlEncode(((LormeVexServer.Community.Forum.RoomBase)Container.DataItem).Header) %></strong> (<%# GetTopicCount((LormeVexServer.Community.Forum.RoomBase)Container.DataItem) %> topics) <%# HttpUtility.HtmlEncode(((LormeVexServer.Community.Forum.RoomBase)Container.DataItem).Description) %></li></ItemTemplate>
</asp:Repeater>
</ul>

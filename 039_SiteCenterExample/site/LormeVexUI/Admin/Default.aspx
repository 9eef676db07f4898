<%@ Page Language="C#" %>
<%@ Import Namespace="LormeVexServer.ChangeLog" %>
<%@ Register TagPrefix="Community" TagName="CommunityMenu" Src="~/LormeVexServerCommunity/CommunityMenu.ascx" %>
<div class="cms-admin">
    <h1>Admin mode</h1>
    <h2>Reports</h2>
    <ul><li><a href="<%= ResolveUrl("~/CMS/BrokenLinks") %>">Broken Links</a></li></ul>
    <h2>Change log</h2>
    <p>The change log keeps its history for:</p>
    <ul class="changelog-dependencies">
    <% foreach (ChangeLogDependency dependency in ChangeLogSystem.GetDependencies()) { %>
        <li><%: dependency.DisplayName %>, changes since <%: dependency.OldestDependentChangeDate.ToShortDateString() %></li>
    <% } %>
    </ul>
    <h2>Community</h2>
    <Community:CommunityMenu runat="server" />
</div>

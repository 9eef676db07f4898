<%@ Control Language="C#" %>
<%@ Import Namespace="LormeVexServer.Shell.CMS.UI.Models.RecentlyChangedPages" %>
<%@ Import Namespace="LormeVexServer.Shell.CMS.UI.Extensions" %>
<% foreach (RecentlyChangedPage page in ((RecentlyChangedPagesData)Model).RecentlyChangedPages) { %>
<tr title="<%= page.HoverText %>">
    <td><a href="<%= Html.AttributeEncode(page.Url) %>"><%: page.Name %></a></td>
    <td><%: page.Status %></td>
    <td><%: page.Changed.ToDateString() %></td>
    <td><%: page.ChangedBy %></td>
</tr>
<% } %>

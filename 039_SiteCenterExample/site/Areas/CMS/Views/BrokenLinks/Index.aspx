<%@ Page Language="C#" %>
<%@ Import Namespace="LormeVexServer.Shell" %>
<%@ Import Namespace="LormeVexServer.Shell.CMS.Reports.BrokenLinks" %>
<% Pageable<LinkViewData> data = (Pageable<LinkViewData>)Model; %>
<!DOCTYPE html>
<html>
<head><title>Broken Links</title></head>
<body>
    <h2>Broken Links</h2>
    <table class="brokenlinks" border="1" cellpadding="4">
        <thead><tr><th>Page</th><th>Link</th><th>Status</th><th>Broken since</th><th>Last checked</th></tr></thead>
        <tbody>
        <% foreach (LinkViewData link in data.Items) { %>
            <tr>
                <td><a href="<%= Html.AttributeEncode(link.EditUrl) %>" title="<%= Html.AttributeEncode(link.ToolTip) %>"><%: link.PageName %></a></td>
                <td><%: link.ReferredUrl %></td>
                <td><%: link.StatusText %></td>
                <td><%: link.BrokenSince %></td>
                <td><%: link.LastChecked %></td>
            </tr>
        <% } %>
        </tbody>
    </table>
    <p class="pager">Page <%= data.Pages.PageNumber %> of <%= data.Pages.PageCount %>
    <% if (data.Pages.PageNumber > 1) { %><a href="<%= Url.Action("Index", new { PageNumber = data.Pages.PageNumber - 1, PageSize = data.Pages.PageSize }) %>">Previous</a><% } %>
    <% if (data.Pages.PageNumber < data.Pages.PageCount) { %><a href="<%= Url.Action("Index", new { PageNumber = data.Pages.PageNumber + 1, PageSize = data.Pages.PageSize }) %>">Next</a><% } %>
    </p>
</body>
</html>

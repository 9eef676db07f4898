<%@ Control Language="C#" %>
<%@ Import Namespace="LormeVexServer.Shell.CMS.UI.Models.RecentlyChangedPages" %>
<% RecentlyChangedPagesData data = (RecentlyChangedPagesData)Model; %>
<div class="recentlychangedpages-gadget">
    <p>
        <a href="<%= Url.Action("TableData", new { gadgetId = data.GadgetId, currentUserOnly = false }) %>">All changes</a> |
        <a href="<%= Url.Action("TableData", new { gadgetId = data.GadgetId, currentUserOnly = true }) %>">My changes</a> |
        <a href="<%= Url.Action("Rss") %>">RSS</a> | <a href="<%= Url.Action("Atom") %>">Atom</a>
    </p>
    <% Html.RenderPartial("Index", Model); %>
</div>

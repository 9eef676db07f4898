<%@ Control Language="C#" %>
<%@ Import Namespace="LormeVexServer.Shell.CMS.UI.Models" %>
<% RSSReaderData data = (RSSReaderData)Model; %>
<form method="post" action="<%= Url.Action("StoreConfiguration") %>">
    <input type="hidden" name="GadgetId" value="<%= data.GadgetId %>" />
    <p><label>Title <input type="text" name="Title" value="<%= Html.AttributeEncode(data.Title) %>" /></label></p>
    <p><label>Feed address <input type="text" name="RSSUrl" size="60" value="<%= Html.AttributeEncode(data.RSSUrl) %>" /></label></p>
    <p><label>Items to show <input type="text" name="FeedItemsToShow" value="<%= data.FeedItemsToShow %>" /></label></p>
    <input type="submit" value="Save" />
</form>

<%@ Control Language="C#" %>
<%@ Import Namespace="SiteCenterExample.Models" %>
<% FlickrSettings settings = (FlickrSettings)Model; %>
<form method="post" action="<%= Url.Action("StoreConfiguration", new { gadgetId = settings.GadgetId }) %>">
    <input type="hidden" name="GadgetId" value="<%= settings.GadgetId %>" />
    <label for="RSSUrl">Feed address</label>
    <input type="text" id="RSSUrl" name="RSSUrl" size="60" value="<%= Html.AttributeEncode(settings.RSSUrl) %>" />
    <input type="submit" value="Save" />
</form>

<%@ Control Language="C#" %>
<%@ Import Namespace="System.Xml" %>
<%@ Import Namespace="LormeVexServer.Shell.CMS.UI.Models" %>
<% RSSReaderData data = (RSSReaderData)Model; %>
<div class="rssreader">
    <h3><%: data.Title %></h3>
    <ul>
    <% int shown = 0;
       foreach (XmlNode item in data.RSSItems) {
           if (shown++ >= data.FeedItemsToShow) { break; } %>
        <li><a href="<%= Html.AttributeEncode(item.SelectSingleNode("link") != null ? item.SelectSingleNode("link").InnerText : "") %>"><%: item.SelectSingleNode("title") != null ? item.SelectSingleNode("title").InnerText : "" %></a></li>
    <% } %>
    </ul>
</div>

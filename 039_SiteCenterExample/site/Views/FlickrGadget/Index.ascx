<%@ Control Language="C#" %>
<%@ Import Namespace="SiteCenterExample.Models" %>
<div class="flickr-gadget">
<% foreach (FlickrPhoto photo in (IEnumerable<FlickrPhoto>)Model) { %>
    <a href="<%= Html.AttributeEncode(photo.Url) %>"><img src="<%= Html.AttributeEncode(photo.ImageUrl) %>" alt="<%= photo.Alt %>" title="<%= photo.Alt %>" /></a>
<% } %>
</div>

<%@ Control Language="C#" %>
<%@ Import Namespace="SiteCenterExample.Models" %>
<p class="gadget-error">The feed <%: ((FlickrSettings)Model).RSSUrl %> could not be read.</p>

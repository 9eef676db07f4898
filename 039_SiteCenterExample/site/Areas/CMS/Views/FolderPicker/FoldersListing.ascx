<%@ Control Language="C#" %>
<%@ Import Namespace="System.Web.Hosting" %>
<ul class="folder-listing">
<% foreach (VirtualFileBase item in ((VirtualDirectory)Model).Children) { %>
    <li class="<%= item.IsDirectory ? "folder" : "file" %>">
    <% if (item.IsDirectory) { %><a href="<%= Url.Action("List", new { virtualPath = item.VirtualPath }) %>"><%: item.Name %></a><% } else { %><%: item.Name %><% } %>
    </li>
<% } %>
</ul>

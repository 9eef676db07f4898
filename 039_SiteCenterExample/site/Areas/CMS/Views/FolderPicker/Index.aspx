<%@ Page Language="C#" %>
<%@ Import Namespace="LormeVexServer.Shell.CMS.UI.Models.FolderPicker" %>
<% DirectorySelectorViewData data = (DirectorySelectorViewData)Model; %>
<!DOCTYPE html>
<html>
<head><title>Select folder</title></head>
<body>
<% foreach (var group in new[] { new { Title = "Folders", Items = data.RootDirectories }, new { Title = "Favourites", Items = data.FavoriteDirectories }, new { Title = "Recently changed", Items = data.RecentlyChangedDirectories } }) { %>
    <h2><%: group.Title %></h2>
    <ul class="folders">
    <% foreach (DirectoryData directory in group.Items ?? Enumerable.Empty<DirectoryData>()) { %>
        <li><a href="<%= Url.Action("List", new { virtualPath = directory.VirtualPath }) %>"><%: directory.Name %></a> <small><%: directory.VirtualPath %></small></li>
    <% } %>
    </ul>
<% } %>
</body>
</html>

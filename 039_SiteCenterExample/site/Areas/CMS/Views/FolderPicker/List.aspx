<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Folder</title></head>
<body>
    <h2><%: Model == null ? Request.QueryString["virtualPath"] : ((System.Web.Hosting.VirtualDirectory)Model).VirtualPath %></h2>
    <% Html.RenderPartial((string)ViewData["ListingViewName"], Model); %>
</body>
</html>

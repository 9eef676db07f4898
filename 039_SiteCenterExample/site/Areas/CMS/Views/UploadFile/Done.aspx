<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Uploaded</title></head>
<body>
    <h2>Uploaded</h2>
    <p><a class="uploaded" href="<%= Html.AttributeEncode((string)ViewData["VirtualPath"]) %>"><%: ViewData["VirtualPath"] %></a></p>
    <img src="<%= Html.AttributeEncode((string)ViewData["VirtualPath"]) %>" alt="<%= Html.AttributeEncode((string)ViewData["AltText"]) %>" />
</body>
</html>

<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Upload file</title></head>
<body>
    <h2>Upload file</h2>
    <form method="post" enctype="multipart/form-data" action="<%= Url.Action("Upload") %>">
        <p><label>Folder <input type="text" name="targetDirectoryPath" value="<%= Html.AttributeEncode(Request.QueryString["targetDirectoryPath"] ?? "/Global/") %>" /></label></p>
        <input type="hidden" name="newPageFolderId" value="<%= Html.AttributeEncode(Request.QueryString["newPageFolderId"] ?? "-1") %>" />
        <p><label>File <input type="file" name="file" /></label></p>
        <p><label>Alternative text <input type="text" name="altText" /></label></p>
        <p><label>Size <%= Html.DropDownList("imagePresets", (IEnumerable<SelectListItem>)ViewData["ImagePresets"]) %></label></p>
        <p><label><input type="checkbox" name="replaceFile" value="true" /> Replace an existing file</label>
           <input type="hidden" name="replaceFile" value="false" /></p>
        <input type="submit" value="Upload" />
    </form>
</body>
</html>

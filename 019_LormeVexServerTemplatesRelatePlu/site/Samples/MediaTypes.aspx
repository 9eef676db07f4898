<%@ Page Language="C#" %>
<script runat="server">
    // The CMS media types of the templates: the content type a file (?file=) is stored as, its GUID and
    // its properties.
    string Result
    {
        get
        {
            Type type = LormeVexServer.Web.MediaTypeResolver.GetMediaType(Request.QueryString["file"] ?? string.Empty);
            if (type == null)
                return "none";
            LormeVexServer.DataAnnotations.ContentTypeAttribute contentType = (LormeVexServer.DataAnnotations.ContentTypeAttribute)type.GetCustomAttributes(typeof(LormeVexServer.DataAnnotations.ContentTypeAttribute), false)[0];
            System.Text.StringBuilder properties = new System.Text.StringBuilder();
            foreach (System.Reflection.PropertyInfo property in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
                properties.Append(" ").Append(property.Name);
            return type.Name + " " + contentType.GUID + properties;
        }
    }
</script>
<!DOCTYPE html>
<html><head><title>Media types</title></head>
<body><h1>Media types</h1><pre id="result"><%: Result %></pre></body></html>

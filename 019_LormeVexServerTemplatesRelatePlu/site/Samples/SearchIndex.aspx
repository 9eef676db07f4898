<%@ Page Language="C#" %>
<%@ Import Namespace="LormeVexServer.Community.Search" %>
<script runat="server">
    // Sends an image or a blog entry (?image= or ?entry=) to the community's search index and shows
    // the categories it is indexed with, or that it was left out.
    string Result
    {
        get
        {
            LormeVexServer.Data.Entity.IEntity entity = Request.QueryString["image"] != null
                ? (LormeVexServer.Data.Entity.IEntity)LormeVexServer.Community.ImageGallery.ImageGalleryHandler.GetImage(int.Parse(Request.QueryString["image"]))
                : LormeVexServer.Community.Blog.BlogHandler.Instance.GetEntry(int.Parse(Request.QueryString["entry"]));
            SearchHandler.UpdateIndex(entity);
            string[] categories = SearchHandler.GetIndexCategories(entity);
            return categories == null ? "not indexed" : "indexed: " + string.Join(", ", categories);
        }
    }
</script>
<!DOCTYPE html>
<html><head><title>Search index</title></head>
<body><h1>Search index</h1><pre id="result"><%: Result %></pre></body></html>

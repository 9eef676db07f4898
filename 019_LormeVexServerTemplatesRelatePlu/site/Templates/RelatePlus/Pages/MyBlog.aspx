<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.Base.PageBase" %>
<%@ Register TagPrefix="uc" TagName="BlogEntries" Src="~/Templates/RelatePlus/UserControls/BlogUserControls/BlogEntries.ascx" %>
<%@ Import Namespace="LormeVexServer.Community.Blog" %>
<script runat="server">
    // The blogs page: below it, the blog partial router routes /blogs/<member>/[<entry>/] here with the
    // blog (BlogPost) and entry (BlogEntry) in the route data; the blog's entries, or the one entry.
    System.Web.Routing.RouteData Routed { get { return (System.Web.Routing.RouteData)Context.Items["RouteData"]; } }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        ucEntries.ItemsChanged += delegate(object s, LormeVexServer.Templates.RelatePlus.Utils.ItemsChangedEventArgs args) { Bind(args.NewPageIndex); };
        if (!IsPostBack) Bind(1);
    }

    void Bind(int page)
    {
        Blog blog = Routed == null ? null : Routed.DataTokens["BlogPost"] as Blog;
        Entry entry = Routed == null ? null : Routed.DataTokens["BlogEntry"] as Entry;
        litTitle.Text = blog == null ? "Blogs" : HttpUtility.HtmlEncode(blog.Header) + "'s blog";
        if (blog == null) return;
        int total;
        EntryCollection entries = entry != null ? new EntryCollection { entry } : BlogHandler.Instance.GetEntries(blog, page, 10, out total);
        ucEntries.CurrentBlog = blog;
        ucEntries.Entries = entries;
        ucEntries.PageSize = 10;
        ucEntries.TotalCount = entry != null ? 1 : BlogEntriesTotal(blog);
        ucEntries.PageNumber = page;
        ucEntries.DataBind();
    }

    int BlogEntriesTotal(Blog blog) { int total; BlogHandler.Instance.GetEntries(blog, 1, 1, out total); return total; }
</script>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h1><asp:Literal ID="litTitle" runat="server" /></h1>
    <uc:BlogEntries ID="ucEntries" runat="server" />
</asp:Content>

<%@ Page Language="C#" %>
<%@ Import Namespace="LormeVexServer" %>
<%@ Import Namespace="LormeVexServer.Core" %>
<%@ Import Namespace="LormeVexServer.Shell.CMS.PageGuide" %>
<script runat="server">
    // The edit mode of the CMS in its plainest form. With mode=pageguide it starts a page guide: the
    // fields of a new page of the guide's type below the guide's destination page.
    PageGuideSettings guide;
    PropertyDataCollection guideProperties;

    void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["mode"] == "pageguide" &&
            PageGuideSettingsProvider.Instance.TryLoad(Request.QueryString["guideName"], out guide))
        {
            PageData page = DataFactory.Instance.GetDefaultPageData(PageReference.Parse(Request.QueryString["parent"]), int.Parse(Request.QueryString["type"]));
            guideProperties = guide.FilterProperties(page);
        }
    }
</script>
<div class="cms-edit">
    <h1>Edit mode</h1>
<% if (guide == null) { %>
    <p>Pick a page to edit, or start a page guide from the quick links.</p>
<% } else { %>
    <h2><%: guide.Title %></h2>
    <form method="post" class="pageguide">
    <% foreach (PropertyData property in guideProperties) { %>
        <p><label><%: property.Name %><%= property.IsRequired ? " *" : "" %> <input type="text" name="<%= property.Name %>" /></label></p>
    <% } %>
        <input type="submit" value="Create page" />
    </form>
<% } %>
</div>

<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.Base.PageBase" %>
<%@ Import Namespace="LormeVexServer.Community.ImageGallery" %>
<script runat="server">
    // A gallery (?imageGalleryId=): its images, each a link to the image page.
    void Page_Load(object sender, EventArgs e)
    {
        int id;
        int.TryParse(Request.QueryString["imageGalleryId"], out id);
        ImageGallery gallery = ImageGalleryHandler.GetImageGallery(id);
        litTitle.Text = gallery == null ? "Image galleries" : HttpUtility.HtmlEncode(gallery.Header);
        rptImages.DataSource = gallery == null ? null : gallery.Images;
        rptImages.DataBind();
    }
</script>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h1><asp:Literal ID="litTitle" runat="server" /></h1>
    <ul class="images"><asp:Repeater ID="rptImages" runat="server"><ItemTemplate>
        <li><a href="/Templates/RelatePlus/Pages/ViewImage.aspx?id=10&amp;imageId=<%# ((LormeVexServer.Community.ImageGallery.Image)Container.DataItem).ID %>"><%# HttpUtility.HtmlEncode(((LormeVexServer.Community.ImageGallery.Image)Container.DataItem).Header) %></a></li>
    </ItemTemplate></asp:Repeater></ul>
</asp:Content>

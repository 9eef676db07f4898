<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls.ImageGalleryList" %>
<%@ Import Namespace="LormeVexServer.Templates.RelatePlus" %>
<ul class="gallerylist">
<asp:Repeater ID="rptGalleries" runat="server">
    <ItemTemplate><li><a href="<%# ((LormeVexServer.Community.ImageGallery.ImageGallery)Container.DataItem).GetImageGalleryUri() %>"><%# HttpUtility.HtmlEncode(((LormeVexServer.Community.ImageGallery.ImageGallery)Container.DataItem).Header) %></a></li></ItemTemplate>
</asp:Repeater>
</ul>

<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.MyImageGallery" %>
<%@ Register TagPrefix="uc" TagName="ImageGalleries" Src="~/Templates/RelatePlus/UserControls/ImageGalleryUserControls/ImageGalleries.ascx" %>
<%@ Register TagPrefix="uc" TagName="NewImageGallery" Src="~/Templates/RelatePlus/UserControls/ImageGalleryUserControls/NewImageGallery.ascx" %>
<%@ Register TagPrefix="uc" TagName="Tags" Src="~/Templates/RelatePlus/UserControls/Tags.ascx" %>
<%@ Register TagPrefix="uc" TagName="MyQuickLinks" Src="~/Templates/RelatePlus/UserControls/MyQuickLinks.ascx" %>
<%@ Register TagPrefix="uc" TagName="MyCard" Src="~/Templates/RelatePlus/UserControls/MyCard.ascx" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:HyperLink ID="hlBack" runat="server" Text="Back to the image galleries" CssClass="back" />
    <uc:MyCard ID="ucMyCard" runat="server" />
    <asp:UpdatePanel ID="upMyImageGallery" runat="server"><ContentTemplate>
        <asp:Image ID="imgGalleryPresentation" runat="server" CssClass="intro" />
        <div class="mainbody"><cms:Property ID="lormevexMainBody" runat="server" PropertyName="MainBody" /></div>
        <asp:PlaceHolder ID="phCreateGallery" runat="server" Visible="false">
            <rp:Button ID="btnNewImageGallery" runat="server" Text="New image gallery" OnCommand="btnNewImageGallery_Command" CausesValidation="false" />
        </asp:PlaceHolder>
        <uc:NewImageGallery ID="ucNewImageGallery" runat="server" Visible="false" OnImageGallerySaved="ucNewImageGallery_ImageGallerySaved" />
        <rp:TemplateBox ID="tbImageGalleries" runat="server"><uc:ImageGalleries ID="ucImageGalleries" runat="server" OnItemsChanged="ucImageGalleries_ItemsChanged" /></rp:TemplateBox>
    </ContentTemplate></asp:UpdatePanel>
    <rp:TemplateBox ID="tbTags" runat="server" Title="Gallery tags"><uc:Tags ID="ucImageGalleryTags" runat="server" /></rp:TemplateBox>
    <uc:MyQuickLinks ID="ucMyQuickLinks" runat="server" />
</asp:Content>

<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.ViewImage" %>
<%@ Register TagPrefix="uc" TagName="ViewImage" Src="~/Templates/RelatePlus/UserControls/ImageGalleryUserControls/ViewImage.ascx" %>
<%@ Register TagPrefix="uc" TagName="ImageGalleryList" Src="~/Templates/RelatePlus/UserControls/ImageGalleryUserControls/ImageGalleryList.ascx" %>
<%@ Register TagPrefix="uc" TagName="Tags" Src="~/Templates/RelatePlus/UserControls/Tags.ascx" %>
<%@ Register TagPrefix="uc" TagName="MyQuickLinks" Src="~/Templates/RelatePlus/UserControls/MyQuickLinks.ascx" %>
<%@ Register TagPrefix="uc" TagName="MyCard" Src="~/Templates/RelatePlus/UserControls/MyCard.ascx" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:HyperLink ID="hlBack" runat="server" Text="Back to the gallery" CssClass="back" />
    <asp:UpdatePanel ID="upImage" runat="server"><ContentTemplate>
        <uc:ViewImage ID="ucViewImage" runat="server" />
    </ContentTemplate></asp:UpdatePanel>
    <uc:MyCard ID="ucMyCard" runat="server" />
    <rp:TemplateBox ID="tbImageTags" runat="server" Title="Image tags"><uc:Tags ID="ucImageTags" runat="server" /></rp:TemplateBox>
    <rp:TemplateBox ID="tbGalleryList" runat="server" Title="Galleries"><uc:ImageGalleryList ID="ucGalleryList" runat="server" /></rp:TemplateBox>
    <uc:MyQuickLinks ID="ucMyQuickLinks" runat="server" />
</asp:Content>

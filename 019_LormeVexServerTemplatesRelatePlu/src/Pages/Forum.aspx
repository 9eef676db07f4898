<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.Forum" %>
<%@ Register TagPrefix="uc" TagName="Rooms" Src="~/Templates/RelatePlus/UserControls/ForumUserControls/Rooms.ascx" %>
<%@ Register TagPrefix="uc" TagName="Tags" Src="~/Templates/RelatePlus/UserControls/Tags.ascx" %>
<%@ Register TagPrefix="uc" TagName="MyQuickLinks" Src="~/Templates/RelatePlus/UserControls/MyQuickLinks.ascx" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:UpdatePanel ID="upForum" runat="server"><ContentTemplate>
        <h1>Forum</h1>
        <asp:Image ID="imgForumStartPage" runat="server" CssClass="intro" />
        <div class="mainbody"><cms:Property ID="lormevexMainBody" runat="server" PropertyName="MainBody" /></div>
        <rp:TemplateBox ID="tbRooms" runat="server" Title="Rooms"><uc:Rooms ID="ucRooms" runat="server" /></rp:TemplateBox>
        <rp:TemplateBox ID="tbForumTags" runat="server" Title="Topic tags"><uc:Tags ID="ucForumTags" runat="server" /></rp:TemplateBox>
        <uc:MyQuickLinks ID="ucMyQuickLinks" runat="server" />
    </ContentTemplate></asp:UpdatePanel>
</asp:Content>

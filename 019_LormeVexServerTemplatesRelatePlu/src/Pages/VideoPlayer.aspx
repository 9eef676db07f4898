<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.VideoPlayer" %>
<%@ Register TagPrefix="uc" TagName="VideoPlayer" Src="~/Templates/RelatePlus/UserControls/VideoUserControls/VideoPlayer.ascx" %>
<%@ Register TagPrefix="uc" TagName="Tags" Src="~/Templates/RelatePlus/UserControls/Tags.ascx" %>
<%@ Register TagPrefix="uc" TagName="MyQuickLinks" Src="~/Templates/RelatePlus/UserControls/MyQuickLinks.ascx" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:HyperLink ID="hlBack" runat="server" Text="Back to the videos" CssClass="back" />
    <asp:Panel ID="pnlDirectLink" runat="server" Visible="false"><asp:HyperLink ID="hlDirectLink" runat="server" Text="Direct link" /></asp:Panel>
    <uc:VideoPlayer ID="ucVideoPlayer" runat="server" />
    <asp:Panel ID="pnlEncodingVideo" runat="server" Visible="false" CssClass="encoding">
        <asp:Image ID="imgVideoEncoding" runat="server" ImageUrl="~/Templates/RelatePlus/Styles/Images/noThumbnail.png" AlternateText="" />
        <asp:Label ID="lblVideoEncoding" runat="server" Text="The video is being encoded; come back in a while." />
    </asp:Panel>
    <rp:TemplateBox ID="tbVideoTags" runat="server" Title="Video tags"><uc:Tags ID="ucVideoTags" runat="server" /></rp:TemplateBox>
    <uc:MyQuickLinks ID="ucMyQuickLinks" runat="server" />
</asp:Content>

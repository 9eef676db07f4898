<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.MyFriends" %>
<%@ Register TagPrefix="uc" TagName="Members" Src="~/Templates/RelatePlus/UserControls/MemberUserControls/Members.ascx" %>
<%@ Register TagPrefix="uc" TagName="Tags" Src="~/Templates/RelatePlus/UserControls/Tags.ascx" %>
<%@ Register TagPrefix="uc" TagName="MyQuickLinks" Src="~/Templates/RelatePlus/UserControls/MyQuickLinks.ascx" %>
<%@ Register TagPrefix="uc" TagName="MyCard" Src="~/Templates/RelatePlus/UserControls/MyCard.ascx" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h1>Friends</h1>
    <uc:MyCard ID="ucMyCard" runat="server" />
    <asp:Image ID="imgMembersStartPage" runat="server" CssClass="intro" />
    <div class="mainbody"><cms:Property ID="propMainBody" runat="server" PropertyName="MainBody" /></div>
    <asp:UpdatePanel ID="upMyFriends" runat="server"><ContentTemplate>
        <rp:TemplateBox ID="tbMyFriends" runat="server">
            <div class="filters">
                <asp:LinkButton ID="lbMostRecentFriends" runat="server" Text="Most recent" OnCommand="lbFilter_Command" />
                <asp:LinkButton ID="lbAllFriends" runat="server" Text="All" OnCommand="lbFilter_Command" />
                <asp:LinkButton ID="lbOnlineFriends" runat="server" Text="Online" OnCommand="lbFilter_Command" />
            </div>
            <uc:Members ID="ucMembers" runat="server" OnMembersChanged="ucMembers_OnMembersChanged" />
        </rp:TemplateBox>
    </ContentTemplate></asp:UpdatePanel>
    <rp:TemplateBox ID="tbTags" runat="server" Title="Tags"><uc:Tags ID="ucMembersTagCloud" runat="server" /></rp:TemplateBox>
    <uc:MyQuickLinks ID="ucMyQuickLinks" runat="server" />
</asp:Content>

<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.Members" %>
<%@ Register TagPrefix="uc" TagName="Members" Src="~/Templates/RelatePlus/UserControls/MemberUserControls/Members.ascx" %>
<%@ Register TagPrefix="uc" TagName="Tags" Src="~/Templates/RelatePlus/UserControls/Tags.ascx" %>
<%@ Register TagPrefix="uc" TagName="MyQuickLinks" Src="~/Templates/RelatePlus/UserControls/MyQuickLinks.ascx" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h1>Members</h1>
    <asp:Image ID="imgMembersStartPage" runat="server" CssClass="intro" />
    <div class="mainbody"><cms:Property ID="propMainBody" runat="server" PropertyName="MainBody" /></div>
    <rp:TemplateBox ID="tbMembers" runat="server">
        <div class="filters">
            <asp:LinkButton ID="lbMostRecentMembers" runat="server" Text="Most recent" OnCommand="lbFilter_Command" />
            <asp:LinkButton ID="lbAlphabeticalMembers" runat="server" Text="Alphabetical" OnCommand="lbFilter_Command" />
            <asp:LinkButton ID="lbMostViewedMembers" runat="server" Text="Most viewed" OnCommand="lbFilter_Command" />
        </div>
        <uc:Members ID="ucMembers" runat="server" OnMembersChanged="ucMembers_OnMembersChanged" />
    </rp:TemplateBox>
    <rp:TemplateBox ID="tbTags" runat="server" Title="Tags"><uc:Tags ID="ucMembersTagCloud" runat="server" /></rp:TemplateBox>
    <uc:MyQuickLinks ID="ucMyQuickLinks" runat="server" />
</asp:Content>

<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/SearchRelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.Search" %>
<%@ Register TagPrefix="uc" TagName="BlogResult" Src="~/Templates/RelatePlus/UserControls/SearchControls/BlogResult.ascx" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h1>Search</h1>
    <asp:HiddenField ID="hfFilter" runat="server" />
    <asp:Panel ID="Panel1" runat="server" DefaultButton="btnSearch" CssClass="searchbox">
        <asp:TextBox ID="tbSearch" runat="server" />
        <rp:ImageButton ID="btnSearch" runat="server" ImageUrl="~/Templates/RelatePlus/Styles/Images/search.png" AlternateText="Search" OnClick="btnSearch_Click" />
    </asp:Panel>
    <ul class="filters">
        <li><a href="<%= HttpUtility.HtmlAttributeEncode(AllResultPageLink) %>">All</a></li>
        <li><a href="<%= HttpUtility.HtmlAttributeEncode(ImagesResultPageLink) %>">Images</a></li>
        <li><a href="<%= HttpUtility.HtmlAttributeEncode(VideosResultPageLink) %>">Videos</a></li>
        <li><a href="<%= HttpUtility.HtmlAttributeEncode(BlogsResultPageLink) %>">Blogs</a></li>
        <li><a href="<%= HttpUtility.HtmlAttributeEncode(ForumResultPageLink) %>">Forum</a></li>
        <li><a href="<%= HttpUtility.HtmlAttributeEncode(MemberResultPageLink) %>">Members</a></li>
        <li><a href="<%= HttpUtility.HtmlAttributeEncode(ClubsResultPageLink) %>">Clubs</a></li>
        <li><a href="<%= HttpUtility.HtmlAttributeEncode(ArticleResultPageLink) %>">Articles</a></li>
        <li><a href="<%= HttpUtility.HtmlAttributeEncode(FileResultPageLink) %>">Files</a></li>
    </ul>
    <uc:BlogResult ID="ucBlogResult" runat="server" Filter="blog" ItemTypes="LormeVexServer.Community.Blog.Entry,LormeVexServer.Community.Blog.EntryComment" />
    <div id="bottomSearchBox" runat="server" class="bottomsearchbox">
        <asp:Panel ID="Panel2" runat="server" DefaultButton="btnSearchBottom">
            <asp:TextBox ID="tbSearchBottom" runat="server" />
            <rp:ImageButton ID="btnSearchBottom" runat="server" ImageUrl="~/Templates/RelatePlus/Styles/Images/search.png" AlternateText="Search" OnClick="btnSearchBottom_Click" />
        </asp:Panel>
    </div>
</asp:Content>

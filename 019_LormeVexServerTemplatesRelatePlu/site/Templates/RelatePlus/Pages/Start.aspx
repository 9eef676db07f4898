<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.Base.PageBase" %>
<%@ Import Namespace="LormeVexServer.Templates.RelatePlus.Pages.Base" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h1>RelatePlus community</h1>
    <div class="mainbody"><cms:Property runat="server" PropertyName="MainBody" /></div>
    <ul class="sitemap">
        <li><a href="/Templates/RelatePlus/Pages/News.aspx?id=2">News: Photo contest</a></li>
        <li><a href="/Templates/RelatePlus/Pages/News.aspx?id=15">News: Chess night</a></li>
        <li><a href="/Templates/RelatePlus/Pages/Forum.aspx?id=3">Forum</a></li>
        <li><a href="/Templates/RelatePlus/Pages/Members.aspx?id=4">Members</a></li>
        <li><a href="/Templates/RelatePlus/Pages/MyFriends.aspx?id=5&amp;userId=1">Alice's friends</a></li>
        <li><a href="/Templates/RelatePlus/Pages/MyImageGallery.aspx?id=6&amp;userId=1&amp;imageGalleryId=1">Alice's image galleries</a></li>
        <li><a href="/Templates/RelatePlus/Pages/ViewImage.aspx?id=10&amp;imageId=1">An image</a></li>
        <li><a href="/Templates/RelatePlus/Pages/VideoPlayer.aspx?id=9&amp;videoId=1">A video</a></li>
        <li><a href="/Templates/RelatePlus/Pages/Search.aspx?id=8&amp;q=post">Search</a></li>
        <li><a href="<%= ResolveUrl("~/blogs/alice/") %>">Alice's blog</a></li>
    </ul>
</asp:Content>

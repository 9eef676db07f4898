<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.News" %>
<%@ Register TagPrefix="uc" TagName="CMSPageRatings" Src="~/Templates/RelatePlus/UserControls/CMSPageRatings.ascx" %>
<%@ Register TagPrefix="uc" TagName="CMSPageEntityComments" Src="~/Templates/RelatePlus/UserControls/CMSPageEntityComments.ascx" %>
<%@ Register TagPrefix="uc" TagName="Clubs" Src="~/Templates/RelatePlus/UserControls/ClubUserControls/Clubs.ascx" %>
<%@ Register TagPrefix="uc" TagName="RelatedTopics" Src="~/Templates/RelatePlus/UserControls/NewsUserControls/RelatedTopics.ascx" %>
<%@ Register TagPrefix="uc" TagName="NewsList" Src="~/Templates/RelatePlus/UserControls/NewsUserControls/NewsList.ascx" %>
<%@ Register TagPrefix="uc" TagName="Tags" Src="~/Templates/RelatePlus/UserControls/Tags.ascx" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="article">
        <h1><cms:Property ID="lormevexHeading" runat="server" PropertyName="PageName" /></h1>
        <p class="byline"><asp:Literal ID="litAuthor" runat="server" Visible="false" /> <asp:Literal ID="ltDate" runat="server" /> <rp:AverageRate ID="articleAverageRate" runat="server" /></p>
        <p class="tags">Tags: <rp:LinkedTags ID="ltNewsEntry" runat="server" /></p>
        <div class="mainbody"><cms:Property ID="lormevexMainBody" runat="server" PropertyName="MainBody" /></div>
        <uc:CMSPageRatings ID="cmsEntityPageRatings" runat="server" />
        <uc:CMSPageEntityComments ID="cmsPagedataComments" runat="server" />
    </div>
    <rp:TemplateBox ID="tbRelatedClubs" runat="server" Title="Related clubs"><uc:Clubs ID="ucRelatedClubs" runat="server" /></rp:TemplateBox>
    <uc:RelatedTopics ID="ucRelatedTopics" runat="server" />
    <rp:TemplateBox ID="tbAllTags" runat="server" Title="Tags"><uc:Tags ID="ucAllTags" runat="server" /></rp:TemplateBox>
    <uc:NewsList ID="ucNewsList" runat="server" />
</asp:Content>

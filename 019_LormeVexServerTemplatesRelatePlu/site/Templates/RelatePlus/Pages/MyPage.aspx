<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.Base.PageBase" %>
<%@ Register TagPrefix="uc" TagName="MyCard" Src="~/Templates/RelatePlus/UserControls/MyCard.ascx" %>
<%@ Register TagPrefix="uc" TagName="MyQuickLinks" Src="~/Templates/RelatePlus/UserControls/MyQuickLinks.ascx" %>
<script runat="server">
    // The member's page: the member's card and, for the member, the quick links. A visit by another
    // member is counted.
    void Page_Load(object sender, EventArgs e)
    {
        if (DisplayUser == null) { AccessViolationRedirect(Request.Url); return; }
        if (!IsPostBack && CurrentUser != null && CurrentUser.ID != DisplayUser.ID)
            LormeVexServer.Common.Visits.VisitHandler.Instance.AddVisit(new LormeVexServer.Common.Visits.Visit(LormeVexServer.Community.MyPage.MyPageHandler.GetMyPage(DisplayUser), new LormeVexServer.Common.UserAuthor(CurrentUser)));
        ucMyCard.DisplayUser = DisplayUser;
        ucMyCard.DataBind();
        ucMyQuickLinks.DataBind();
    }
</script>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h1>My page</h1>
    <uc:MyCard ID="ucMyCard" runat="server" />
    <uc:MyQuickLinks ID="ucMyQuickLinks" runat="server" />
</asp:Content>

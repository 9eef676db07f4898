<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.Base.PageBase" %>
<%@ Import Namespace="LormeVexServer.Community.Club" %>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        int id;
        int.TryParse(Request.QueryString["clubId"], out id);
        Club club = ClubHandler.Instance.GetClub(id);
        litTitle.Text = club == null ? "Clubs" : HttpUtility.HtmlEncode(club.Header);
        litBody.Text = club == null ? string.Empty : HttpUtility.HtmlEncode(club.Body);
    }
</script>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h1><asp:Literal ID="litTitle" runat="server" /></h1>
    <p><asp:Literal ID="litBody" runat="server" /></p>
</asp:Content>

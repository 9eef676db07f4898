<%@ Page Language="C#" MasterPageFile="~/Shell/Views/Shared/Site.Master" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h1>Dashboard</h1>
    <div class="gadget shell-quicklinks-box">
        <h2>Quick links</h2>
        <%= Html.ShellQuickLinks() %>
    </div>
    <% Html.RenderPartial("CommentApprovalSample"); %>
</asp:Content>

<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.Confirm" %>
<div class="confirm">
    <asp:Label ID="lblText" runat="server" Text="Are you sure?" />
    <asp:Button ID="btnYes" runat="server" Text="Yes" OnClick="btnYes_Click" />
    <asp:Button ID="btnNo" runat="server" Text="No" OnClick="btnNo_Click" />
</div>

<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.OpenIDAuthentication" %>
<div class="openid">
    <label>OpenID <asp:TextBox ID="txtOpenID" runat="server" /></label>
    <asp:Button ID="btnOpenIDLogin" runat="server" Text="Log in with OpenID" OnClick="btnOpenIDLogin_Click" CausesValidation="false" />
</div>

<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.Login" %>
<%@ Register TagPrefix="uc" TagName="Register" Src="~/Templates/RelatePlus/UserControls/Register.ascx" %>
<%@ Register TagPrefix="uc" TagName="ForgotPassword" Src="~/Templates/RelatePlus/UserControls/ForgotPassword.ascx" %>
<%@ Register TagPrefix="uc" TagName="OpenIDAuthentication" Src="~/Templates/RelatePlus/UserControls/OpenIDAuthentication.ascx" %>
<rp:TemplateBox ID="tbLoginBox" runat="server" Title="Members">
    <asp:HiddenField ID="txtClaimedIdentifier" runat="server" />
    <asp:HiddenField ID="txtFriendlyIdentifier" runat="server" />
    <asp:LoginView ID="livLogin" runat="server">
        <AnonymousTemplate>
            <asp:Login ID="lgiCommunityLogin" runat="server" OnLoggedIn="login_loggedIn" OnLoginError="login_LoginError">
                <LayoutTemplate>
                    <asp:Panel ID="pnOpenIDInfo" runat="server" Visible="false" CssClass="openidinfo">
                        Log in to attach the OpenID <asp:Label ID="lblIdentifier" runat="server" /> to your account.
                        <asp:Button ID="btnForgetOpenIDAuth" runat="server" Text="Forget it" OnClick="btnForgetOpenIDAuth_Click" CausesValidation="false" />
                    </asp:Panel>
                    <div id="divErrorText" runat="server" visible="false" class="error"><asp:Literal ID="litErrrorText" runat="server" /></div>
                    <label>User name <asp:TextBox ID="username" runat="server" /></label>
                    <asp:RequiredFieldValidator ID="valUsername" runat="server" ControlToValidate="username" ValidationGroup="login" EnableClientScript="false" />
                    <label>Password <asp:TextBox ID="password" runat="server" TextMode="Password" /></label>
                    <asp:RequiredFieldValidator ID="valPassword" runat="server" ControlToValidate="password" ValidationGroup="login" EnableClientScript="false" />
                    <asp:Button ID="LoginButton" runat="server" CommandName="Login" Text="Log in" ValidationGroup="login" />
                </LayoutTemplate>
            </asp:Login>
            <asp:LinkButton ID="lbRegistration" runat="server" Text="Become a member" OnClick="lbRegistration_Click" CausesValidation="false" />
            <asp:LinkButton ID="lbForgotPassword" runat="server" Text="Forgot your password?" OnClick="lbForgotPassword_Click" CausesValidation="false" />
        </AnonymousTemplate>
        <LoggedInTemplate>
            <asp:HyperLink ID="hlUserImage" runat="server"><asp:Image ID="imgPerson" runat="server" /></asp:HyperLink>
            <asp:Label ID="linUsername" runat="server" CssClass="username" />
            <asp:Button ID="btnLogOut" runat="server" Text="Log out" OnClick="btnLogOut_Click" CausesValidation="false" />
        </LoggedInTemplate>
    </asp:LoginView>
    <uc:Register ID="ucRegister" runat="server" Visible="false" />
    <uc:ForgotPassword ID="ucForgotPassword" runat="server" Visible="false" />
    <uc:OpenIDAuthentication ID="ucOpenIDAuthentication" runat="server" />
</rp:TemplateBox>

<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.OpenIDLoginRegister" %>
<rp:PopUp ID="puRegisterOpenID" runat="server">
    <asp:UpdatePanel ID="up1" runat="server"><ContentTemplate>
        <rp:TemplateBox ID="tbOptions" runat="server" Title="OpenID" Visible="false">
            <asp:Panel ID="Panel2" runat="server">
                <p><asp:Label ID="lbAuthenticationStatus" runat="server" /></p>
                <p><asp:Label ID="lbAuthenticationMessage" runat="server" /></p>
                <rp:Button ID="btnCancelLogin" runat="server" Text="Cancel" OnClick="btnCancelLogin_Click" CausesValidation="false" />
                <rp:Button ID="btnRegisterOpenID" runat="server" Text="Create my account" OnClick="btnRegisterOpenID_Click" CausesValidation="false" />
                <asp:HiddenField ID="txtBirthDate" runat="server" />
                <asp:HiddenField ID="txtGender" runat="server" />
                <asp:HiddenField ID="txtCountry" runat="server" />
                <asp:HiddenField ID="txtNickname" runat="server" />
                <asp:HiddenField ID="txtCulture" runat="server" />
                <asp:HiddenField ID="txtLanguage" runat="server" />
                <asp:HiddenField ID="txtMailAddress" runat="server" />
                <asp:HiddenField ID="txtPostalCode" runat="server" />
                <asp:HiddenField ID="txtTimeZone" runat="server" />
                <asp:HiddenField ID="txtClaimedIdentifier" runat="server" />
                <asp:HiddenField ID="txtFriendlyIdentifier" runat="server" />
            </asp:Panel>
        </rp:TemplateBox>
    </ContentTemplate></asp:UpdatePanel>
    <asp:UpdatePanel ID="up2" runat="server"><ContentTemplate>
        <rp:TemplateBox ID="tbRegister" runat="server" Title="Register" Visible="false">
            <asp:Panel ID="pnlRegister" runat="server">
                <asp:Label ID="lblFirstName" runat="server" AssociatedControlID="txtFirstName" Text="First name" />
                <asp:TextBox ID="txtFirstName" runat="server" />
                <asp:RequiredFieldValidator ID="valFirstName" runat="server" ControlToValidate="txtFirstName" ValidationGroup="openidregister" EnableClientScript="false" />
                <asp:Label ID="lblLastName" runat="server" AssociatedControlID="txtLastName" Text="Last name" />
                <asp:TextBox ID="txtLastName" runat="server" />
                <asp:RequiredFieldValidator ID="valLastName" runat="server" ControlToValidate="txtLastName" ValidationGroup="openidregister" EnableClientScript="false" />
                <asp:Label ID="lblEmail" runat="server" AssociatedControlID="txtEmail" Text="E-mail" />
                <asp:TextBox ID="txtEmail" runat="server" />
                <asp:HiddenField ID="txtUserName" runat="server" />
                <asp:RequiredFieldValidator ID="valRequiredEmail" runat="server" ControlToValidate="txtEmail" ValidationGroup="openidregister" EnableClientScript="false" />
                <asp:RegularExpressionValidator ID="valEmail" runat="server" ControlToValidate="txtEmail" ValidationExpression="[^@\s]+@[^@\s]+\.[^@\s]+" ValidationGroup="openidregister" EnableClientScript="false" />
                <rp:Button ID="btnCancelRegistration" runat="server" Text="Cancel" OnClick="btnCancelRegistration_Click" CausesValidation="false" />
                <rp:Button ID="btnRegister" runat="server" Text="Register" OnClick="btnRegister_Click" ValidationGroup="openidregister" />
            </asp:Panel>
        </rp:TemplateBox>
    </ContentTemplate></asp:UpdatePanel>
</rp:PopUp>

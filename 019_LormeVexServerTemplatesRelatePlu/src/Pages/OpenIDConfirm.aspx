<%@ Page Language="C#" MasterPageFile="~/Templates/RelatePlus/MasterPages/RelatePlus.Master" Inherits="LormeVexServer.Templates.RelatePlus.Pages.OpenIDConfirm" %>
<%@ Register TagPrefix="uc" TagName="ProfileFields" Src="~/Templates/RelatePlus/UserControls/OpenIDControls/ProfileFields.ascx" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <op:IdentityEndpoint ID="IdentityEndpoint20" runat="server" ProviderEndpointUrl="~/OpenIDProvider.aspx" OnNormalizeUri="IdentityEndpoint20_NormalizeUri" />
    <h1>Log in to another site</h1>
    <p>A site asks whether you are the owner of an identity of this community.</p>
    <ul class="openidconfirm">
        <li>Site: <asp:Label ID="realmLabel" runat="server" /></li>
        <li>Site verified: <asp:Label ID="relyingPartyVerificationResultLabel" runat="server" /></li>
        <li>Identity: <asp:Label ID="identityUrlLabel" runat="server" /></li>
        <li id="liShowEdit" runat="server" visible="false"><asp:Label ID="lbShowEdit" runat="server" /></li>
    </ul>
    <uc:ProfileFields ID="profileFields" runat="server" />
    <p>Do you want to log in to this site?
        <rp:Button ID="btnYes" runat="server" Text="Yes" OnClick="Yes_Click" />
        <rp:Button ID="btnNo" runat="server" Text="No" OnClick="No_Click" CausesValidation="false" />
    </p>
</asp:Content>

<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.OpenIDControls.ProfileFields" %>
<ul class="profilefields">
    <li id="liNickname" runat="server">Nickname <asp:TextBox ID="txtNickname" runat="server" /></li>
    <li id="liEmail" runat="server">E-mail <asp:TextBox ID="txtEmail" runat="server" /></li>
    <li id="liFullName" runat="server">Full name <asp:TextBox ID="txtFullName" runat="server" /></li>
    <li id="liBirthDate" runat="server">Birth date (yyyy-mm-dd) <asp:TextBox ID="txtBirthDate" runat="server" /></li>
    <li id="liGender" runat="server">Gender <asp:DropDownList ID="ddlGender" runat="server"><asp:ListItem Value="" Text="" /><asp:ListItem Value="Male" /><asp:ListItem Value="Female" /></asp:DropDownList></li>
    <li id="liCountry" runat="server">Country <asp:TextBox ID="txtCountry" runat="server" /></li>
    <li id="liLanguage" runat="server">Language <asp:TextBox ID="txtLanguage" runat="server" /></li>
</ul>

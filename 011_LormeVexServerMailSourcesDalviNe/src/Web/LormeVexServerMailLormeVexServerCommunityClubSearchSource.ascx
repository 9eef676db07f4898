<%@ Control Language="C#" Inherits="LormeVexServer.Mail.Sources.DalviNex.Web.LormeVexServerMailLormeVexServerCommunityClubSearchSource" %>
<%-- Saves the club search of the page (its clubs' full members) as a recipient list of the Mail saved-search store. --%>
<fieldset>
    <legend>Mail</legend>
    <asp:Label runat="server" AssociatedControlID="textBoxSaveName" Text="List name" />
    <asp:TextBox ID="textBoxSaveName" runat="server" />
    <asp:RequiredFieldValidator ID="validatorName" runat="server" ControlToValidate="textBoxSaveName" Text="*" />
    <asp:Label runat="server" AssociatedControlID="dropDownSite" Text="Site" />
    <asp:DropDownList ID="dropDownSite" runat="server" />
    <asp:RadioButtonList ID="radioListSearchSaveOptions" runat="server" />
    <asp:Button ID="buttonSaveList" runat="server" OnClick="buttonSaveList_Click" />
    <asp:Panel ID="panelMessage" runat="server"><asp:Label ID="labelMessage" runat="server" /></asp:Panel>
    <asp:Panel ID="panelErrorMessage" runat="server"><asp:Label ID="labelErrorMessage" runat="server" /></asp:Panel>
</fieldset>

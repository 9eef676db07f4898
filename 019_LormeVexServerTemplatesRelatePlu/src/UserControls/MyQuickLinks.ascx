<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.MyQuickLinks" %>
<ul class="quicklinks">
    <li><asp:HyperLink ID="hlMyPage" runat="server" Text="My page" /></li>
    <li><asp:HyperLink ID="hlMyFriends" runat="server" Text="My friends" /></li>
    <li><asp:HyperLink ID="hlMyImageGallery" runat="server" Text="My image galleries" /></li>
</ul>

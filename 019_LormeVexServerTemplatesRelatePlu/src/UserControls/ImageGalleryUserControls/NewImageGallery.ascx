<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls.NewImageGallery" %>
<div class="newimagegallery">
    <label for="<%= txtGalleryName.ClientID %>">Name of the new gallery</label>
    <asp:TextBox ID="txtGalleryName" runat="server" />
    <asp:RequiredFieldValidator ID="valGalleryName" runat="server" ControlToValidate="txtGalleryName" ErrorMessage="The gallery needs a name." />
    <asp:Button ID="btnSaveGallery" runat="server" Text="Create gallery" OnClick="btnSaveGallery_Click" />
</div>

<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls.ViewImage" %>
<%@ Register TagPrefix="uc" TagName="EditImage" Src="~/Templates/RelatePlus/UserControls/ImageGalleryUserControls/EditImage.ascx" %>
<div class="viewimage">
    <h2 class="imagetitle"><asp:Literal ID="litTitle" runat="server" /></h2>
    <p class="imageindex">Image <asp:Literal ID="litIndex" runat="server" /></p>
    <asp:Image ID="imgLarge" runat="server" />
    <p class="imagedescription"><asp:Literal ID="litDescription" runat="server" /></p>
    <p class="imagetags">Tags: <asp:Literal ID="litTags" runat="server" /></p>
    <asp:Button ID="btnEditImage" runat="server" Text="Edit image" OnClick="btnEditImage_Click" CausesValidation="false" />
    <uc:EditImage ID="ucEditImage" runat="server" Visible="false" />
</div>

<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls.EditImage" %>
<rp:PopUp ID="puEditImage" runat="server">
    <rp:TemplateBox ID="tbEditImage" runat="server" Title="Edit image">
        <asp:Panel ID="pnlEditImage" runat="server" CssClass="editimage">
            <asp:Image ID="imgCurrentImage" runat="server" />
            <asp:Label ID="lblImageTitle" runat="server" AssociatedControlID="txtImageTitle" Text="Title" />
            <asp:TextBox ID="txtImageTitle" runat="server" />
            <asp:RequiredFieldValidator ID="valTitleRequired" runat="server" ControlToValidate="txtImageTitle" ValidationGroup="editimage" EnableClientScript="false" />
            <asp:Label ID="lblImageDescription" runat="server" AssociatedControlID="txtImageDescription" Text="Description" />
            <asp:TextBox ID="txtImageDescription" runat="server" TextMode="MultiLine" />
            <asp:Label ID="lblImageTags" runat="server" AssociatedControlID="txtImageTags" Text="Tags" />
            <asp:TextBox ID="txtImageTags" runat="server" />
            <asp:Label ID="lblCommaSeparated" runat="server" Text="(separated by commas)" />
            <asp:CustomValidator ID="TagValidator" runat="server" ErrorMessage="A tag must be shorter than 50 characters." ValidationGroup="editimage" />
            <rp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
            <rp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" ValidationGroup="editimage" />
        </asp:Panel>
    </rp:TemplateBox>
</rp:PopUp>

<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.CMSPageEntityRatings" %>
<div class="pagerating">
    <asp:PlaceHolder ID="phYourRate" runat="server">Your rating:</asp:PlaceHolder>
    <ajax:Rating ID="pageRating" runat="server" MaxRating="5" OnChanged="pageRating_Changed" />
</div>

<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.ImageGalleryUserControls.ImageGalleries" %>
<%@ Register TagPrefix="uc" TagName="Confirm" Src="~/Templates/RelatePlus/UserControls/Confirm.ascx" %>
<uc:Confirm ID="ucConfirm" runat="server" Visible="false" Text="Delete this gallery?" OnConfirmed="ucConfirm_Confirmed" />
<asp:ListView ID="lvImageGalleries" runat="server">
    <LayoutTemplate><ul class="imagegalleries"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
    <ItemTemplate>
        <li class="<%# GetCssClass((LormeVexServer.Community.ImageGallery.ImageGallery)Container.DataItem) %>">
            <a href="<%# GetImageGalleryUrl((LormeVexServer.Community.ImageGallery.ImageGallery)Container.DataItem) %>"><img src="<%# GetImageUrl((LormeVexServer.Community.ImageGallery.ImageGallery)Container.DataItem) %>" alt="" /> <span class="gallerytitle"><%# GetImageGalleryTitle((LormeVexServer.Community.ImageGallery.ImageGallery)Container.DataItem) %></span></a>
            <span class="created"><%# GetImageGalleryCreateDate((LormeVexServer.Community.ImageGallery.ImageGallery)Container.DataItem) %></span>
            <span class="updated">updated <%# GetLastUpdateDate((LormeVexServer.Community.ImageGallery.ImageGallery)Container.DataItem) %></span>
            <asp:LinkButton ID="lbDelete" runat="server" Text="Delete" CausesValidation="false" CommandArgument='<%# ((LormeVexServer.Community.ImageGallery.ImageGallery)Container.DataItem).ID %>' OnCommand="lbDelete_Command" Visible='<%# IsCurrentUserAdminOrOwner(((LormeVexServer.Community.ImageGallery.ImageGallery)Container.DataItem).Author) %>' />
        </li>
    </ItemTemplate>
    <EmptyDataTemplate><p class="empty">No galleries yet.</p></EmptyDataTemplate>
</asp:ListView>
<rp:Pager ID="pgrImageGalleries" runat="server" OnCurrentPageChanged="pgrImageGalleries_CurrentPageChanged" />

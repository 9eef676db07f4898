<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.BlogUserControls.BlogEntries" %>
<%@ Register TagPrefix="uc" TagName="Confirm" Src="~/Templates/RelatePlus/UserControls/Confirm.ascx" %>
<uc:Confirm ID="ucConfirm" runat="server" Visible="false" Text="Delete this entry?" OnConfirmed="ucConfirm_Confirmed" />
<asp:ListView ID="lvEntries" runat="server">
    <LayoutTemplate><ul class="blogentries"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
    <ItemTemplate>
        <li class="blogentry">
            <img src="<%# GetBlogImageUrl((LormeVexServer.Community.Blog.Entry)Container.DataItem) %>" alt="<%# HttpUtility.HtmlAttributeEncode(GetBlogImageAltText((LormeVexServer.Community.Blog.Entry)Container.DataItem)) %>" />
            <a class="entrytitle" href="<%# GetEntryUrl((LormeVexServer.Community.Blog.Entry)Container.DataItem) %>"><%# GetEntryTitle((LormeVexServer.Community.Blog.Entry)Container.DataItem) %></a>
            <span class="author"><a href="<%# GetAuthorUrl((LormeVexServer.Community.Blog.Entry)Container.DataItem) %>"><%# GetAuthor((LormeVexServer.Community.Blog.Entry)Container.DataItem) %></a></span>
            <span class="posted"><%# GetPostedTime((LormeVexServer.Community.Blog.Entry)Container.DataItem) %></span>
            <span class="views"><%# GetViews((LormeVexServer.Community.Blog.Entry)Container.DataItem) %> views</span>
            <p><%# GetEntryContent((LormeVexServer.Community.Blog.Entry)Container.DataItem) %></p>
            <asp:LinkButton ID="lbDelete" runat="server" Text="Delete" CommandArgument='<%# ((LormeVexServer.Community.Blog.Entry)Container.DataItem).ID %>' OnCommand="lbDelete_Command" Visible='<%# IsAdminOrModerator || HasRemoveAccessRights(Container.DataItem) %>' />
        </li>
    </ItemTemplate>
    <EmptyDataTemplate><p class="empty">No entries yet.</p></EmptyDataTemplate>
</asp:ListView>
<rp:Pager ID="pgrEntries" runat="server" OnCurrentPageChanged="pgrEntries_CurrentPageChanged" />

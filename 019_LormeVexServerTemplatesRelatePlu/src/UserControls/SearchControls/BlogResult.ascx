<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.SearchControls.BlogResult" %>
<div class="searchresult">
    <h2><span id="lblResultTitle" runat="server">Blogs</span> (<span id="lblResultHitCount" runat="server">0</span>)</h2>
    <asp:ListView ID="lvSearchResult" runat="server">
        <LayoutTemplate><ul class="hits"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
        <ItemTemplate>
            <li class="hit"><img src="<%# GetImageUrl(Container.DataItem) %>" alt="" /> <strong><%# GetTitle(Container.DataItem) %></strong> <span class="desc"><%# GetDesc(Container.DataItem) %></span></li>
        </ItemTemplate>
        <EmptyDataTemplate><p class="empty">No hits.</p></EmptyDataTemplate>
    </asp:ListView>
    <div id="searchPager" runat="server" class="pager"></div>
</div>

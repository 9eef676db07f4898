<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.RssFeed" %>
<div id="FeedHolder" runat="server" visible="false" class="feeds">
    <span id="spnFeeds" runat="server">Feeds:</span>
    <a id="aRssLink" runat="server"><asp:Literal ID="Literal1" runat="server" Text="RSS" /></a>
    <a id="aAtomLink" runat="server"><asp:Literal ID="Literal2" runat="server" Text="Atom" /></a>
    <asp:HyperLink ID="hlRss" runat="server" Visible="false" />
    <asp:HyperLink ID="hlAtom" runat="server" Visible="false" />
</div>

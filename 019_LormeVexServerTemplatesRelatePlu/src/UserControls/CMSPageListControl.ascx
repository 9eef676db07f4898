<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.CMSPageListControl" %>
<rp:TemplateBox ID="tbNewsList" runat="server" Title='<%# GetTitle() %>'>
    <asp:ListView ID="lormevexCMSPageList" runat="server">
        <LayoutTemplate><ul class="cmspagelist"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
        <ItemTemplate>
            <li>
                <a href="<%# GetPageUrl(((LormeVexServer.Core.PageData)Container.DataItem).PageLink.ID.ToString()) %>"><%# GetPageHeaderShort(((LormeVexServer.Core.PageData)Container.DataItem).PageName) %></a>
                <span class="posted"><%# GetPostedTime(((LormeVexServer.Core.PageData)Container.DataItem).Created) %></span>
                <span class="rate"><%# GetAverageRate((LormeVexServer.Core.PageData)Container.DataItem).ToString("0.0") %></span>
                <p><%# GetIntroduction(((LormeVexServer.Core.PageData)Container.DataItem)["MainIntro"] as string) %></p>
            </li>
        </ItemTemplate>
    </asp:ListView>
    <rp:Pager ID="pgrEntries" runat="server" OnCurrentPageChanged="pgrEntries_CurrentPageChanged" />
</rp:TemplateBox>

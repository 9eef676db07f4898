<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.ForumUserControls.Topics" %>
<%@ Register TagPrefix="uc" TagName="Confirm" Src="~/Templates/RelatePlus/UserControls/Confirm.ascx" %>
<rp:TemplateBox ID="tbTopics" runat="server">
    <uc:Confirm ID="ucConfirm" runat="server" Visible="false" Text="Delete this topic?" OnConfirmed="ucConfirm_Confirmed" />
    <asp:ListView ID="lvTopics" runat="server">
        <LayoutTemplate><table class="topics"><tr><th>Topic</th><th>Replies</th><th>Latest</th><th>By</th><th></th></tr><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></table></LayoutTemplate>
        <ItemTemplate>
            <tr class="topic">
                <td><a href="<%# GetTopicUrl((LormeVexServer.Community.Forum.Topic)Container.DataItem) %>"><%# GetTopicSubject((LormeVexServer.Community.Forum.Topic)Container.DataItem) %></a></td>
                <td><%# GetNumOfReplies((LormeVexServer.Community.Forum.Topic)Container.DataItem) %></td>
                <td><%# GetDateOfLatestPost((LormeVexServer.Community.Forum.Topic)Container.DataItem) %></td>
                <td><a href="<%# GetAuthorUrl((LormeVexServer.Community.Forum.Topic)Container.DataItem) %>"><%# GetAuthor((LormeVexServer.Community.Forum.Topic)Container.DataItem) %></a></td>
                <td><asp:LinkButton ID="lbDelete" runat="server" Text="Delete" CausesValidation="false" CommandArgument='<%# ((LormeVexServer.Community.Forum.Topic)Container.DataItem).ID %>' OnCommand="lbDelete_Command" Visible='<%# HasRemoveAccessRights(Container.DataItem) %>' /></td>
            </tr>
        </ItemTemplate>
    </asp:ListView>
    <rp:Pager ID="pgrTopics" runat="server" OnCurrentPageChanged="pgrTopics_CurrentPageChanged" />
</rp:TemplateBox>

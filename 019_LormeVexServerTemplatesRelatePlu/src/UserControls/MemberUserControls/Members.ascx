<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.MemberUserControls.Members" %>
<%@ Register TagPrefix="uc" TagName="Confirm" Src="~/Templates/RelatePlus/UserControls/Confirm.ascx" %>
<uc:Confirm ID="ucConfirmFriendship" runat="server" Visible="false" Text="Remove this friend?" OnConfirmed="ucConfirmFriendship_Confirmed" />
<asp:ListView ID="lvMembers" runat="server">
    <LayoutTemplate><ul class="members"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
    <ItemTemplate>
        <li class="member">
            <a href="<%# GetMyPageUrl((LormeVexServer.Common.Security.IUser)Container.DataItem) %>"><img src="<%# GetPortraitUrl((LormeVexServer.Common.Security.IUser)Container.DataItem) %>" alt="<%# GetPresentationName((LormeVexServer.Common.Security.IUser)Container.DataItem, true) %>" /> <span class="membername"><%# GetPresentationName((LormeVexServer.Common.Security.IUser)Container.DataItem, true) %></span></a>
            <asp:LinkButton ID="lbDeleteFriendship" runat="server" Text="Remove friend" CausesValidation="false" CommandArgument='<%# ((LormeVexServer.Common.Security.IUser)Container.DataItem).ID %>' OnCommand="lbDeleteFriendship_Command" Visible='<%# Mode == LormeVexServer.Templates.RelatePlus.Utils.UsersListMode.Friends && CanRemoveRelation((LormeVexServer.Common.Security.IUser)Container.DataItem) %>' />
        </li>
    </ItemTemplate>
    <EmptyDataTemplate><p class="empty">No members to show.</p></EmptyDataTemplate>
</asp:ListView>
<rp:Pager ID="pgrMembers" runat="server" PageSize="10" OnCurrentPageChanged="pgrMembers_CurrentPageChanged" />

<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.ClubUserControls.Clubs" %>
<%@ Register TagPrefix="uc" TagName="Confirm" Src="~/Templates/RelatePlus/UserControls/Confirm.ascx" %>
<uc:Confirm ID="ucConfirm" runat="server" Visible="false" Text="Delete this club?" OnConfirmed="ucConfirm_Confirmed" />
<uc:Confirm ID="ucConfirmLeaveClub" runat="server" Visible="false" Text="Leave this club?" OnConfirmed="ucConfirmLeaveClub_Confirmed" />
<asp:ListView ID="lvClubs" runat="server">
    <LayoutTemplate><ul class="clubs"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
    <ItemTemplate>
        <li class="club">
            <img src="<%# GetClubImageUrl((LormeVexServer.Community.Club.Club)Container.DataItem) %>" alt="<%# HttpUtility.HtmlAttributeEncode(GetClubImageAltText((LormeVexServer.Community.Club.Club)Container.DataItem)) %>" />
            <a class="clubname" href="<%# GetClubUrl((LormeVexServer.Community.Club.Club)Container.DataItem) %>"><%# GetClubName((LormeVexServer.Community.Club.Club)Container.DataItem) %></a>
            <span class="securitystatus"><%# GetSecurityStatus((LormeVexServer.Community.Club.Club)Container.DataItem) %></span>
            <span class="owner">Owner: <a href="<%# GetOwnerUrl((LormeVexServer.Community.Club.Club)Container.DataItem) %>"><%# GetClubOwner((LormeVexServer.Community.Club.Club)Container.DataItem) %></a></span>
            <span class="created"><%# GetCreatedDate((LormeVexServer.Community.Club.Club)Container.DataItem) %></span>
            <p><%# IsClubAccessable((LormeVexServer.Community.Club.Club)Container.DataItem) ? GetDescription((LormeVexServer.Community.Club.Club)Container.DataItem) : string.Empty %></p>
            <asp:LinkButton ID="lbJoin" runat="server" Text="Join" CausesValidation="false" CommandArgument='<%# ((LormeVexServer.Community.Club.Club)Container.DataItem).ID %>' OnCommand="lbJoin_Command" Visible='<%# IsJoinable((LormeVexServer.Community.Club.Club)Container.DataItem) %>' />
            <asp:Label ID="lblRequested" runat="server" Text="Membership requested" Visible='<%# IsRequested((LormeVexServer.Community.Club.Club)Container.DataItem) %>' />
            <asp:LinkButton ID="lbLeave" runat="server" Text="Leave" CausesValidation="false" CommandArgument='<%# ((LormeVexServer.Community.Club.Club)Container.DataItem).ID %>' OnCommand="lbLeave_Command" Visible='<%# IsMember((LormeVexServer.Community.Club.Club)Container.DataItem) %>' />
            <asp:LinkButton ID="lbDelete" runat="server" Text="Delete" CausesValidation="false" CommandArgument='<%# ((LormeVexServer.Community.Club.Club)Container.DataItem).ID %>' OnCommand="lbDelete_Command" Visible='<%# CurrentUser != null && IsCurrentUserAdminOrOwner(((LormeVexServer.Community.Club.Club)Container.DataItem).Owner) %>' />
        </li>
    </ItemTemplate>
</asp:ListView>
<rp:Pager ID="pgrClubs" runat="server" OnCurrentPageChanged="pgrClubs_CurrentPageChanged" />

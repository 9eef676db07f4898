<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.CMSPageEntityComments" %>
<%@ Register TagPrefix="uc" TagName="Confirm" Src="~/Templates/RelatePlus/UserControls/Confirm.ascx" %>
<rp:TemplateBox ID="tbPageDataCommentsBox" runat="server" Title="Comments">
    <uc:Confirm ID="ucConfirm" runat="server" Visible="false" Text="Delete this comment?" OnConfirmed="ucConfirm_Confirmed" />
    <uc:Confirm ID="postConfirmed" runat="server" Visible="false" Text="Thank you: your comment is shown once a moderator has approved it." />
    <asp:ListView ID="lvEntries" runat="server">
        <LayoutTemplate><ul class="comments"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
        <ItemTemplate>
            <li class="comment">
                <strong class="commenttitle"><%# GetEntryTitle((LormeVexServer.Common.Comments.IComment)Container.DataItem) %></strong>
                <span class="author"><a href="<%# GetAuthorUrl((LormeVexServer.Common.Comments.IComment)Container.DataItem) %>"><%# GetAuthor((LormeVexServer.Common.Comments.IComment)Container.DataItem) %></a></span>
                <span class="posted"><%# GetPostedTime((LormeVexServer.Common.Comments.IComment)Container.DataItem) %></span>
                <p class="commentbody"><%# GetEntryContent((LormeVexServer.Common.Comments.IComment)Container.DataItem) %></p>
                <asp:LinkButton ID="lbDelete" runat="server" Text="Delete" CausesValidation="false" CommandArgument='<%# ((LormeVexServer.Common.Comments.IComment)Container.DataItem).ID %>' OnCommand="lbDelete_Command" Visible='<%# HasRemoveAccessRights(Container.DataItem) %>' />
            </li>
        </ItemTemplate>
        <EmptyDataTemplate><p class="empty">No comments yet.</p></EmptyDataTemplate>
    </asp:ListView>
    <rp:Pager ID="pgrEntries" runat="server" PageSize="10" OnCurrentPageChanged="pgrEntries_CurrentPageChanged" />
    <rp:Button ID="btnPostComment" runat="server" Text="Write a comment" OnClick="btnPostComment_Click" CausesValidation="false" />
</rp:TemplateBox>
<rp:PopUp ID="puComment" runat="server" Visible="false">
    <rp:TemplateBox ID="tbNewComment" runat="server" Title="New comment">
        <asp:Label ID="lblCommentTitle" runat="server" AssociatedControlID="txtCommentTitle" Text="Title" />
        <asp:TextBox ID="txtCommentTitle" runat="server" />
        <asp:RequiredFieldValidator ID="valCommentTitle" runat="server" ControlToValidate="txtCommentTitle" ValidationGroup="comment" EnableClientScript="false" />
        <asp:Label ID="lblCommentContent" runat="server" AssociatedControlID="txtCommentContent" Text="Comment" />
        <asp:TextBox ID="txtCommentContent" runat="server" TextMode="MultiLine" />
        <rp:Button ID="btnCancelComment" runat="server" Text="Cancel" OnClick="btnCancelComment_Click" CausesValidation="false" />
        <rp:Button ID="btnSendComment" runat="server" Text="Send" OnClick="btnSendComment_Click" ValidationGroup="comment" />
    </rp:TemplateBox>
</rp:PopUp>

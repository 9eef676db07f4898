<%@ Control Language="C#" %>
<%@ Import Namespace="LormeVexServer.Common" %>
<%@ Import Namespace="LormeVexServer.Common.Comments" %>
<%@ Import Namespace="LormeVexServer.Common.Reporting" %>
<%@ Import Namespace="LormeVexServer.Common.Sorting" %>
<%@ Import Namespace="LormeVexServer.Common.Gadgets.Models.Approval" %>
<%@ Import Namespace="LormeVexServer.Common.Gadgets.Models.Shared" %>
<%@ Import Namespace="LormeVexServer.Common.Gadgets.Util" %>
<script runat="server">
    // A sample of the Common gadgets' rendering helpers: the comment approval list of a site with 23
    // comments waiting, paged five at a time. The request's "page", "status" and "sortDirection" choose
    // what is shown, as the helpers' links ask.
    class SampleAuthor : IAuthor
    {
        public string Name { get; set; }
        public EntityStatus Status { get; set; }
    }

    class SampleComment : IComment
    {
        public EntityStatus Status { get; set; }
        public object CommentedEntity { get; set; }
        public IAuthor Author { get; set; }
        public string Text { get; set; }
        public int ID { get; set; }
        public string Header { get; set; }
        public string Body { get; set; }
        public DateTime Created { get; set; }
    }

    class SampleReportedContent : IReportedItemContent
    {
        public string ContentXml { get; set; }
    }

    LormeVexServer.Common.Gadgets.Models.Approval.ViewData Sample()
    {
        var data = new LormeVexServer.Common.Gadgets.Models.Approval.ViewData();
        int page;
        int.TryParse(Request.QueryString["page"], out page);
        data.Paging = new Paging(page, 5, 23);
        data.SelectedStatus = Request.QueryString["status"] == null ? EntityStatus.Unchecked : (EntityStatus)Enum.Parse(typeof(EntityStatus), Request.QueryString["status"]);
        data.SortDirection = Request.QueryString["sortDirection"] == "Ascending" ? SortingDirection.Ascending : SortingDirection.Descending;
        data.StatusFilters = new List<StatusFilterItem<EntityStatus>>();
        foreach (var status in new[] { EntityStatus.Unchecked, EntityStatus.Approved, EntityStatus.Disapproved })
        {
            data.StatusFilters.Add(new StatusFilterItem<EntityStatus> { Title = status.ToString(), Status = status, Count = status == EntityStatus.Unchecked ? 23 : (int)status * 2, Selected = status == data.SelectedStatus });
        }
        data.Buttons = new List<ActionButton<ApprovalAction>>
        {
            new ActionButton<ApprovalAction> { Title = "Approve", Tooltip = "Approve the selected comments", Action = ApprovalAction.Approve, IsEnabled = data.SelectedStatus != EntityStatus.Approved },
            new ActionButton<ApprovalAction> { Title = "Disapprove", Tooltip = "Disapprove the selected comments", Action = ApprovalAction.Disapprove, IsEnabled = data.SelectedStatus != EntityStatus.Disapproved },
            new ActionButton<ApprovalAction> { Title = "Delete", Tooltip = "Delete the selected comments", Action = ApprovalAction.Delete, IsEnabled = true }
        };
        data.Items = new List<ListItem<IComment>>();
        for (int i = data.Paging.MinIndexOfItem; i <= data.Paging.MaxIndexOfItem; i++)
        {
            data.Items.Add(new ListItem<IComment> { Item = new SampleComment { Status = data.SelectedStatus, Author = new SampleAuthor { Name = "Reader " + i }, Text = "<p>Comment <b>" + i + "</b></p><p>Second line</p>" } });
        }
        return data;
    }
</script>
<% var data = Sample(); %>
<div class="gadget comment-approval-sample">
    <h2>Comments to approve (sample)</h2>
    <%= Html.ScriptData("gadgetId", "sample") %>
    <%= Html.FilterButtons(data.StatusFilters, "Index", "status", "lormevex-filter-selected", "lormevex-filter", new { sortDirection = data.SortDirection }) %>
    <form method="post" action="#">
    <table class="lormevex-table">
        <thead><tr>
            <%= Html.TableHeader("Comment", "lormevex-col-comment", 2) %>
            <%= Html.TableHeader("Date", "lormevex-col-date", 1, data.SortDirection, "Date", "Date", "Index", new { status = data.SelectedStatus }) %>
            <%= Html.TableHeader("Actions", "lormevex-col-actions", 1) %>
        </tr></thead>
        <tbody>
        <% foreach (ListItem<IComment> item in data.Items) { SampleComment comment = (SampleComment)item.Item; %>
            <tr>
                <td><%= Html.CommentIcon() %></td>
                <td><strong><%: Html.Author(comment.Author) %></strong>: <%: Html.StripHtml(comment.Text) %> <%= Html.ViewModeLink(comment, "View on the site") %></td>
                <td><%: DateTime.Today.ToShortDateString() %></td>
                <td><%= Html.ActionLinks(data.Buttons) %></td>
            </tr>
        <% } %>
        </tbody>
    </table>
    <%= Html.ActionButtons(data.Buttons) %>
    </form>
    <%= Html.Pager(data.Paging, "Index", "Comments {0} to {1} of {2}", "page", new { status = data.SelectedStatus, sortDirection = data.SortDirection }) %>
    <p class="reported">Reported: <%= Html.ReportedItemBody(new SampleReportedContent { ContentXml = "<ReportedContent><Text>&lt;b&gt;Buy now&lt;/b&gt;&lt;script&gt;alert(1)&lt;/script&gt; at &lt;a href='x'&gt;this shop&lt;/a&gt;</Text></ReportedContent>" }) %>
       <%= Html.ViewModeLink("http://127.0.0.1/", "Open the reported page", "lormevex-viewmode") %></p>
</div>

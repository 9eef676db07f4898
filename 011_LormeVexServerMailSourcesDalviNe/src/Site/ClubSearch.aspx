<%@ Page Language="C#" %>
<%@ Implements Interface="LormeVexServer.Community.Web.Extension.IExtendableSearch" %>
<%@ Import Namespace="LormeVexServer.Common.Queries" %>
<%@ Import Namespace="LormeVexServer.Community.Club" %>
<%@ Import Namespace="LormeVexServer.Community.Club.Queries" %>
<%@ Register TagPrefix="mail" TagName="SaveSearch" Src="~/Web/LormeVexServerMailLormeVexServerCommunityClubSearchSource.ascx" %>
<script runat="server">
    // Stand-in for the Community's club search: the clubs of the name given (every club without one). It
    // shows the Mail extension, which saves the search as a recipient list of the clubs' full members.
    public IQuery SearchExtensionQuery
    {
        get
        {
            ClubQuery query = new ClubQuery();
            if (textBoxName.Text.Length > 0)
            {
                query.Name = new StringCriterion();
                query.Name.Value = textBoxName.Text;
            }
            return query;
        }
    }

    void Page_Load(object sender, EventArgs e)
    {
        saveSearch.InitializeSearchExtension(this);
    }

    void buttonSearch_Click(object sender, EventArgs e)
    {
        repeaterClubs.DataSource = QueryHandler.Instance.GetQueryResult<Club, ClubCollection>(SearchExtensionQuery);
        repeaterClubs.DataBind();
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Club search</title></head>
<body>
    <h1>Club search</h1>
    <form runat="server">
        Club name <asp:TextBox ID="textBoxName" runat="server" />
        <asp:Button ID="buttonSearch" runat="server" Text="Search" CausesValidation="false" OnClick="buttonSearch_Click" />
        <ul>
            <asp:Repeater ID="repeaterClubs" runat="server">
                <ItemTemplate><li><%# Eval("Name") %></li></ItemTemplate>
            </asp:Repeater>
        </ul>
        <mail:SaveSearch ID="saveSearch" runat="server" />
    </form>
    <p><a href="Default.aspx">Recipient lists</a></p>
</body>
</html>

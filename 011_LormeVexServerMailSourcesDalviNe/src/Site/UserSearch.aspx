<%@ Page Language="C#" %>
<%@ Implements Interface="LormeVexServer.Community.Web.Extension.IExtendableSearch" %>
<%@ Import Namespace="LormeVexServer.Common.Queries" %>
<%@ Import Namespace="LormeVexServer.Common.Security" %>
<%@ Register TagPrefix="mail" TagName="SaveSearch" Src="~/Web/DalviNexSource.ascx" %>
<script runat="server">
    // Stand-in for the Community's member search: the members whose attribute has the value given. It
    // shows the Mail extension, which saves the search as a recipient list.
    public IQuery SearchExtensionQuery
    {
        get
        {
            UserQuery query = new UserQuery();
            StringCriterion criterion = new StringCriterion();
            criterion.Value = textBoxValue.Text;
            query[textBoxAttribute.Text] = criterion;
            return query;
        }
    }

    void Page_Load(object sender, EventArgs e)
    {
        saveSearch.InitializeSearchExtension(this);
    }

    void buttonSearch_Click(object sender, EventArgs e)
    {
        repeaterMembers.DataSource = QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(SearchExtensionQuery);
        repeaterMembers.DataBind();
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Member search</title></head>
<body>
    <h1>Member search</h1>
    <form runat="server">
        <asp:TextBox ID="textBoxAttribute" runat="server" Text="City" /> is
        <asp:TextBox ID="textBoxValue" runat="server" />
        <asp:Button ID="buttonSearch" runat="server" Text="Search" CausesValidation="false" OnClick="buttonSearch_Click" />
        <ul>
            <asp:Repeater ID="repeaterMembers" runat="server">
                <ItemTemplate><li><%# Eval("UserName") %> (<%# Eval("EMail") %>)</li></ItemTemplate>
            </asp:Repeater>
        </ul>
        <mail:SaveSearch ID="saveSearch" runat="server" />
    </form>
    <p><a href="Default.aspx">Recipient lists</a></p>
</body>
</html>

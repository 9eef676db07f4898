<%@ Page Language="C#" %>
<%@ Import Namespace="LormeVexServer.Mail.Core" %>
<%@ Import Namespace="LormeVexServer.Mail.Core.Sources" %>
<%@ Import Namespace="LormeVexServer.Mail.Core.Site" %>
<script runat="server">
    // The recipient lists of the sources the Mail core loads, for all sites and for each site; with
    // ?source=ID&container=ID the recipients of one list.
    IRecipientSource source;
    RecipientContainer container;

    void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["container"] != null)
        {
            source = RecipientSourceHandler.Instance.GetSource(new Guid(Request.QueryString["source"]));
            container = source.GetRecipientContainer(new Guid(Request.QueryString["container"]));
        }
    }

    RecipientContainerCollection GetContainers(IRecipientSource recipientSource, ISite site)
    {
        int total;
        return recipientSource.GetRecipientContainers(site, 1, 100, out total);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Recipient lists</title></head>
<body>
    <p>Logged in as <%: User.Identity.Name %> (<a href="Login.aspx?logout=1">log out</a>).
       Save a search as a list: <a href="UserSearch.aspx">member search</a>, <a href="ClubSearch.aspx">club search</a>.</p>
<% if (container != null) { %>
    <h1><%: container.Name %></h1>
    <ul>
<%     foreach (Recipient recipient in source.GetRecipients(container)) { %>
        <li><%: recipient.Address %><%: recipient.IsUnsubscribed ? " (unsubscribed)" : "" %></li>
<%     } %>
    </ul>
    <p><a href="Default.aspx">Recipient lists</a></p>
<% } else { %>
    <h1>Recipient lists</h1>
<%     foreach (IRecipientSource recipientSource in RecipientSourceHandler.Instance.Sources) { %>
    <h2><%: recipientSource.Name %></h2>
    <ul>
<%         ArrayList sites = new ArrayList(); sites.Add(null); sites.AddRange(SiteHandler.Instance.GetSiteList()); %>
<%         foreach (ISite site in sites) { %>
<%             foreach (RecipientContainer list in GetContainers(recipientSource, site)) { %>
        <li><a href="Default.aspx?source=<%= recipientSource.ID %>&amp;container=<%= list.ID %>"><%: list.Name %></a>
            (<%: site == null ? "all sites" : site.Name %>, <%= list.RecipientCount %> recipients)</li>
<%             } %>
<%         } %>
    </ul>
<%     } %>
<% } %>
</body>
</html>

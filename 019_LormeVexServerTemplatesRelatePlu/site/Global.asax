<%@ Application Language="C#" %>
<script runat="server">
    // A member's OpenID identity page, /openid/<member ID>: the provider endpoint page.
    void Application_Start(object sender, EventArgs e)
    {
        System.Web.Routing.RouteTable.Routes.MapPageRoute("OpenIDIdentity", "openid/{userId}", "~/OpenIDProvider.aspx");
    }
</script>

<%@ Page Language="C#" %>
<script runat="server">
    // The community's OpenID provider endpoint: a relying party's request waits in the session while the
    // member decides on the OpenID confirm page. Routed from /openid/<member ID>, it is the member's
    // identity page (naming this endpoint as the provider).
    void Provider_AuthenticationChallenge(object sender, DotNetOpenAuth.OpenId.Provider.AuthenticationChallengeEventArgs e)
    {
        Response.Redirect("~/Templates/RelatePlus/Pages/OpenIDConfirm.aspx?id=7");
    }

    void Provider_AnonymousRequest(object sender, DotNetOpenAuth.OpenId.Provider.AnonymousRequestEventArgs e)
    {
        Response.Redirect("~/Templates/RelatePlus/Pages/OpenIDConfirm.aspx?id=7");
    }
</script>
<!DOCTYPE html>
<html>
<head><op:IdentityEndpoint runat="server" ProviderEndpointUrl="~/OpenIDProvider.aspx" /></head>
<body><form runat="server"><op:ProviderEndpoint runat="server" OnAuthenticationChallenge="Provider_AuthenticationChallenge" OnAnonymousRequest="Provider_AnonymousRequest" /><p>The OpenID provider of the RelatePlus community.</p></form></body></html>

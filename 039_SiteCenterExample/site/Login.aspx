<%@ Page Language="C#" %>
<script runat="server">
    // Logs a sample user in with the credentials of web.config.
    string message;

    void Page_Load(object sender, EventArgs e)
    {
        if (Request.HttpMethod == "POST")
        {
            if (FormsAuthentication.Authenticate(Request.Form["userName"], Request.Form["password"]))
            {
                // Mono's RedirectFromLoginPage, given no ReturnUrl, goes to the root's index.aspx, not defaultUrl.
                FormsAuthentication.SetAuthCookie(Request.Form["userName"], false);
                Response.Redirect(Request["ReturnUrl"] ?? FormsAuthentication.DefaultUrl, false);
                return;
            }
            message = "Wrong user name or password.";
        }
        else if (Request.QueryString["logout"] != null)
        {
            FormsAuthentication.SignOut();
            message = "Logged out.";
        }
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Log in</title></head>
<body>
    <h1>Log in</h1>
    <p class="message"><%: message %></p>
    <form method="post" action="<%= Request.RawUrl %>">
        <label>User name <input type="text" name="userName" /></label>
        <label>Password <input type="password" name="password" /></label>
        <input type="submit" value="Log in" />
    </form>
</body>
</html>

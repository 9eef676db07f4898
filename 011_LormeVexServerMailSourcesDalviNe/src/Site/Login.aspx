<%@ Page Language="C#" %>
<script runat="server">
    // Logs a user of the site in; the Common framework's security handler checks the password.
    string message;

    void Page_Load(object sender, EventArgs e)
    {
        if (Request.HttpMethod == "POST")
        {
            LormeVexServer.Common.Security.IUser user;
            if (LormeVexServer.Common.Settings.DefaultSecurity.AuthenticateUser(Request.Form["userName"], Request.Form["password"], out user))
            {
                FormsAuthentication.RedirectFromLoginPage(user.UserName, false);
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

<%@ Page Language="C#" %>
<script runat="server">
    // Where the templates send a visitor who can not be shown what was asked for.
    string Message
    {
        get
        {
            switch (Request.QueryString["reason"])
            {
                case "accessdenied": return "You do not have access to this page.";
                case "memberdeleted": return "This member has left the community.";
                default: return "The page could not be shown: what it should show does not exist.";
            }
        }
    }
</script>
<!DOCTYPE html>
<html><head><title>Not shown</title><link rel="stylesheet" type="text/css" href="/Templates/RelatePlus/Styles/RelatePlus.css" /></head>
<body><div class="header"><a href="/">RelatePlus community</a></div><div class="main"><h1>Sorry</h1><p class="errormessage"><%: Message %></p></div></body></html>

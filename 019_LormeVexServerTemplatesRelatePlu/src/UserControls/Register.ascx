<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.Register" %>
<div class="register"><p>To become a member, ask the site's administrator for an account, or log in with an OpenID.</p></div>

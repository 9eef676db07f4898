<%@ Control Language="C#" Inherits="LormeVexServer.Templates.RelatePlus.UserControls.ForgotPassword" %>
<div class="forgotpassword"><p>Ask the site's administrator for a new password.</p></div>

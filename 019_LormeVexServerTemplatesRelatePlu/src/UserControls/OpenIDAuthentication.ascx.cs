/*
 * Logs in anonymous visitors with OpenID over two requests. The button builds an authentication
 * request for the typed identifier, with the site root as realm. It asks for the simple
 * registration fields, requiring only email, and sends the visitor to the provider with this page
 * and its id parameter as the return address. When the visitor comes back, OnLoad reads the
 * provider's answer. An identifier linked to a user sets the forms cookie and redirects. Any other
 * identifier, with its profile claims, goes to the master page's registration control and to an
 * enclosing Login control.
 */
using System;
using System.Web.Security;
using System.Web.UI.WebControls;
using DotNetOpenAuth.OpenId;
using DotNetOpenAuth.OpenId.Extensions.SimpleRegistration;
using DotNetOpenAuth.OpenId.RelyingParty;
using LormeVexServer.Common.Security;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    /// <summary>
    /// Logs in with an OpenID: sends the visitor to the OpenID's provider, asking for the profile
    /// fields, and reads the answer when the visitor comes back. A known OpenID logs its user in; an
    /// unknown one is offered to the OpenID registration box (of the master page) and to the login box.
    /// Shown to visitors only.
    /// </summary>
    public partial class OpenIDAuthentication : UserControlBase
    {
        protected TextBox txtOpenID;
        protected System.Web.UI.WebControls.Button btnOpenIDLogin;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Visible = CurrentUser == null;
            // Postbacks are left to the button handler; the provider's answer is read only on
            // other requests made by visitors.
            if (IsPostBack || CurrentUser != null)
                return;
            IAuthenticationResponse response = new OpenIdRelyingParty().GetResponse();
            // A null response is an ordinary page view; any status other than Authenticated leaves
            // the visitor on the login form.
            if (response == null || response.Status != AuthenticationStatus.Authenticated)
                return;
            string claimedIdentifier = (string)response.ClaimedIdentifier;
            IUser user = SecurityHandler.Instance.GetUserByOpenID(claimedIdentifier);
            if (user != null)
            {
                FormsAuthentication.SetAuthCookie(user.UserName, false);
                // Rebuilding the address from the path and the id parameter alone drops the
                // provider's parameters, and the new request carries the cookie just set.
                Response.Redirect(Request.Url.AbsolutePath + "?id=" + Request.QueryString["id"]);
                return;
            }
            // The registration control is found by ID on the master page; without a master page or
            // that control, this step is skipped.
            OpenIDLoginRegister register = Page.Master == null ? null : Page.Master.FindControl("ucOpenIDLoginRegister") as OpenIDLoginRegister;
            if (register != null)
            {
                register.Visible = true;
                register.SetClaimedIdentifier(claimedIdentifier);
                register.SetFriendlyIdentifierForDisplay(response.FriendlyIdentifierForDisplay);
                register.SetClaimsResponse(response.GetExtension<ClaimsResponse>());
                register.OpenIDRegisterDataBind();
            }
            // The Login control may be the direct parent or only the naming container.
            Login login = Parent as Login ?? NamingContainer as Login;
            if (login != null)
            {
                login.SetClaimedIdentifier(claimedIdentifier);
                login.SetFriendlyIdentifierForDisplay(response.FriendlyIdentifierForDisplay);
            }
        }

        protected void btnOpenIDLogin_Click(object sender, EventArgs e)
        {
            // An empty box does nothing; the text is trimmed only when the request is made.
            if (string.IsNullOrEmpty(txtOpenID.Text))
                return;
            Uri returnTo = new Uri(Request.Url, Request.Url.AbsolutePath + "?id=" + Request.QueryString["id"]);
            DotNetOpenAuth.OpenId.RelyingParty.IAuthenticationRequest request = new OpenIdRelyingParty().CreateRequest(txtOpenID.Text.Trim(), new Realm(new Uri(Request.Url, ResolveUrl("~/")).AbsoluteUri), returnTo);
            request.AddExtension(new ClaimsRequest { Email = DemandLevel.Require, FullName = DemandLevel.Request, Nickname = DemandLevel.Request, BirthDate = DemandLevel.Request, Gender = DemandLevel.Request, Country = DemandLevel.Request, Language = DemandLevel.Request });
            request.RedirectToProvider();
        }
    }
}

using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Security.OpenID;
using LormeVexServer.Community.OnlineStatus;
using LormeVexServer.Templates.RelatePlus.Pages.Base;
using LormeVexServer.Templates.RelatePlus.Utils;
using LormeVexServer.Templates.RelatePlus.WebControls;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using System.Web.Security;
using LormeVexServer.Core;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{   
    /// <summary>
    /// Login user control. 
    /// </summary>
    public partial class Login : UserControlBase
    {
        /// <summary>
        /// Gets the OpenID authentication control is.
        /// </summary>
        /// <value>
        /// The open ID authentication control.
        /// </value>
        public OpenIDAuthentication OpenIDAuthenticationControl
        {
            get
            {
                return ucOpenIDAuthentication;
            }
        }

        /// <summary>
        /// Sets the claimed identifier.
        /// </summary>
        /// <param name="claimedIdentifier">The claimed identifier.</param>
        public void SetClaimedIdentifier(string claimedIdentifier)
        {
            // The login controls sit inside the LoginView template and can only be reached through
            // FindControl.
            System.Web.UI.WebControls.Login lgiCommunityLogin = livLogin.FindControl("lgiCommunityLogin") as System.Web.UI.WebControls.Login;
            Panel pnOpenIDInfo = lgiCommunityLogin.FindControl("pnOpenIDInfo") as Panel;
            Label lblIdentifier = lgiCommunityLogin.FindControl("lblIdentifier") as Label;

            // Modify display txt, add ... incase length of id is more than 35 charaters
            lblIdentifier.Text = claimedIdentifier.Length > 35 ? claimedIdentifier.Substring(0, 32) + "..." : claimedIdentifier;
            pnOpenIDInfo.Visible = true;
            // The full identifier is kept in a hidden field so it survives the postback that
            // submits the login form.
            txtClaimedIdentifier.Value = claimedIdentifier;
        }

        /// <summary>
        /// Sets the friendly identifier for display.
        /// </summary>
        /// <param name="friendlyIdentifierForDisplay">The friendly identifier for display.</param>
        public void SetFriendlyIdentifierForDisplay(string friendlyIdentifierForDisplay)
        {
            txtFriendlyIdentifier.Value = friendlyIdentifierForDisplay;
        }

        #region Overrides

        /// <summary>
        /// Binds a data source to the invoked server control and all its child controls.
        /// </summary>
        public override void DataBind()
        {
            // Login control.
            var litUsername = livLogin.FindControl("linUsername") as Label;
            var hlUserImage = livLogin.FindControl("hlUserImage") as HyperLink;

            // The logged-in template is filled only when a user is signed in and its controls
            // exist.
            if ((CurrentUser != null) && (litUsername != null) && (hlUserImage != null))
            {
                // Logged-in template.
                var imgPerson = livLogin.FindControl("imgPerson") as Image;
            
                // Set link to profile page.
                hlUserImage.NavigateUrl = CurrentUser.GetMyPageUri().ToString();
                
                // The name is HTML encoded because it goes into a Label's text.
                litUsername.Text = HttpUtility.HtmlEncode(CurrentUser.GetPresentationName());

                // Set image.
                imgPerson.ImageUrl = CurrentUser.GetPortraitUri(ImageSize.Small).ToString();
                imgPerson.AlternateText = CurrentUser.GetPresentationName(100, false); 
                imgPerson.DataBind();
            }
            
            var login = livLogin.FindControl("lgiCommunityLogin") as System.Web.UI.WebControls.Login;
            
            // The login form lives only in the anonymous template; when it is not present there is
            // nothing more to set up.
            if (login == null)
            {
                return;
            }
        
            var returnUrl = Request.QueryString["returnUrl"];
            
            if (CurrentUser == null)
            {
                if (!string.IsNullOrEmpty(returnUrl))
                {
                    // A returnUrl from the query string becomes the destination; login_loggedIn
                    // later replaces any value that is not a well-formed relative URL.
                    login.DestinationPageUrl = returnUrl;
                }
                else
                {
                    login.DestinationPageUrl = Pages.Base.PageBase.MyPage.LinkURL;
                }

                // Rebuilt on every bind so the validator messages follow the current language.
                login.Focus();

                // make sure the error messages in the validators are up to date with the language setting
                (login.FindControl("valUsername") as RequiredFieldValidator).ErrorMessage = GetErrorMessage("/login/usernameerrormessage");
                (login.FindControl("valPassword") as RequiredFieldValidator).ErrorMessage = GetErrorMessage("/login/passworderrormessage");
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event fired when the user clicks the Button which hides the OpenID related form fields on the login screen.
        /// </summary>
        /// <param name="sender">Button object.</param>
        /// <param name="e">EventArgs object.</param>
        protected void btnForgetOpenIDAuth_Click(object sender, EventArgs e)
        {
            System.Web.UI.WebControls.Login login = livLogin.FindControl("lgiCommunityLogin") as System.Web.UI.WebControls.Login;
            Panel pnOpenIDInfo = login.FindControl("pnOpenIDInfo") as Panel;
            pnOpenIDInfo.Visible = false;
            txtClaimedIdentifier.Value = string.Empty;
            txtFriendlyIdentifier.Value = string.Empty;
        }

        /// <summary>
        /// Event fired when the login control is logged in successfully.
        /// </summary>
        /// <param name="sender">Login control object.</param>
        /// <param name="e">EventArgs object.</param>
        protected void login_loggedIn(object sender, EventArgs e)
        {
            System.Web.UI.WebControls.Login login = livLogin.FindControl("lgiCommunityLogin") as System.Web.UI.WebControls.Login;
            
            // validate retunrned url
            var username = (login.FindControl("username") as TextBox).Text;
            var password = (login.FindControl("password") as TextBox).Text;
            // Only well-formed relative URLs are accepted as the destination; anything else,
            // absolute URLs included, is replaced by the member page link.
            if (!Uri.IsWellFormedUriString(login.DestinationPageUrl,UriKind.Relative))
            {
                login.DestinationPageUrl = Pages.Base.PageBase.MyPage.LinkURL;
            }

            // Update the current login details to hold the user openid identifier (if any) provided by the 
            // user during current login request.
            IUser user;
            // Authenticates again with the submitted credentials to get the user object that the
            // OpenID identifier is attached to.
            SecurityHandler.Instance.AuthenticateUser(username, password, out user);
            if (user != null && !string.IsNullOrEmpty(txtClaimedIdentifier.Value))
            {
                // The user is cloned as writable before the OpenID is added and the update is
                // saved.
                user = (IUser)user.CreateWritableClone();
                user.OpenIDs.Add(new LormeVexServer.Common.Security.OpenID.OpenID(txtClaimedIdentifier.Value, txtFriendlyIdentifier.Value));
                SecurityHandler.Instance.UpdateUser(user);
            }
        }

        /// <summary>
        /// Event fired when the user login attempt fails due to incorrect login. EnablePasswordReset of login control must be true.
        /// </summary>
        /// <param name="sender">Login control.</param>
        /// <param name="e">EventArgs object.</param>
        protected void login_LoginError(object sender, EventArgs e)
        {
            System.Web.UI.WebControls.Login myLogin = sender as System.Web.UI.WebControls.Login;
            // Shows the error block and fills it with the translated login failure text.
            myLogin.FindControl("divErrorText").Visible = true;
            (myLogin.FindControl("litErrrorText") as Literal).Text = GetErrorMessage("/login/loginfailure");
        }

        /// <summary>
        /// Invoked when clicking the registration link.
        /// </summary>
        /// <param name="sender">LinkButton object.</param>
        /// <param name="e">EventArgs object.</param>
        protected void lbRegistration_Click(object sender, EventArgs e)
        {
            // The registration control is shown and bound only when requested.
            ucRegister.Visible = true;
            ucRegister.DataBind();
        }

        /// <summary>
        /// Invoked when clicking the forgot password link.
        /// </summary>
        /// <param name="sender">LinkButton object.</param>
        /// <param name="e">EventArgs object.</param>
        protected void lbForgotPassword_Click(object sender, EventArgs e)
        {
            // The password recovery control is shown and bound only when requested.
            ucForgotPassword.Visible = true;
            ucForgotPassword.DataBind();
        }

        /// <summary>
        /// Log out Button handler.
        /// </summary>
        /// <param name="sender">Button object.</param>
        /// <param name="e">EventArgs object.</param>
        protected void btnLogOut_Click(object sender, EventArgs e)
        {
            // set the current time and remove the user from tracking list
            OnlineStatusHandler.Instance.LogOffUser(CurrentUser);
            
            // Log off
            FormsAuthentication.SignOut();

            // Redirect to startpage
            Response.Redirect(GetPage(ContentReference.StartPage).LinkURL);
        }

        #endregion
    }
}

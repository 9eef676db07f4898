using System;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetOpenAuth.OpenId;
using DotNetOpenAuth.OpenId.Extensions.AttributeExchange;
using DotNetOpenAuth.OpenId.Extensions.ProviderAuthenticationPolicy;
using DotNetOpenAuth.OpenId.Extensions.SimpleRegistration;
using DotNetOpenAuth.OpenId.Messages;
using DotNetOpenAuth.OpenId.Provider;
using LormeVexServer.Common;
using LormeVexServer.Common.Entity;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Security.OpenID;
using LormeVexServer.Community.Configuration;
using LormeVexServer.Templates.RelatePlus.WebControls;
using DotNetOpenAuth.OpenId.Provider;

namespace LormeVexServer.Templates.RelatePlus.Pages
{
    /// <summary>
    /// Page for confirm Open Id identity 
    /// <remarks>
    /// sample from : http://dotnetopenauth.net/developers/code-snippets/openid-provider-basic-code-sample/
    /// </remarks>
    /// </summary>

    public class OpenIDConfirm : Base.PageBase
    {
        protected System.Web.UI.WebControls.Label relyingPartyVerificationResultLabel;
        protected System.Web.UI.WebControls.Label identityUrlLabel;
        protected System.Web.UI.WebControls.Label realmLabel;
        protected System.Web.UI.HtmlControls.HtmlGenericControl liShowEdit;
        protected System.Web.UI.WebControls.Label lbShowEdit;
        protected UserControls.OpenIDControls.ProfileFields profileFields;
        protected WebControls.Button btnYes;
        protected WebControls.Button btnNo;

        #region FUNCTIONS


        // The Extract methods below help us turn whatever our identifier that was given to us back into a 
        // unique user ID that identifies the user in our system.
        public static int ExtractUserId(Uri url)
        {
            // The configured pattern has a {0} slot for the user id. It is filled with a digit
            // capture group, and the first group is parsed. A URL that does not match, or digits
            // that overflow int, give -1.
            string pattern = LormeVexServerCommunitySection.Instance.OpenIDElement.IdentityUrlPattern;
            pattern = String.Format(pattern, @"(\d+)");
            Regex regex = new Regex(pattern);
            var match = regex.Match(url.AbsoluteUri);
            int id = -1;
            if (match.Success)
            {
                Int32.TryParse(match.Groups[1].Value, out id);
            }
            return id;
        }
        public static int ExtractUserId(Identifier identifier)
        {
            return ExtractUserId(new Uri(identifier.ToString()));
        }
        public static Identifier BuildIdentityUrl()
        {
            return BuildIdentityUrl(DefaultSecurity.CurrentUser.ID);
        }
        /// <summary>
        /// Fills the same pattern with the id and resolves it against the current request URL, so
        /// the result is absolute on this host. This is the inverse of ExtractUserId.
        /// </summary>
        public static Identifier BuildIdentityUrl(int userId)
        {
            string pattern = LormeVexServerCommunitySection.Instance.OpenIDElement.IdentityUrlPattern;
            string uri = string.Format(pattern, userId.ToString());
            Uri url = new Uri(HttpContext.Current.Request.Url, HttpContext.Current.Response.ApplyAppPathModifier(uri));
            return url;
        }
        #endregion FUNCTIONS
        #region EVENTS


        protected void Page_Load(object sender, EventArgs e)
        {

            // Stop right here if the user somehow got to this URL without being redirected from OpenID.
            if (ProviderEndpoint.PendingRequest == null)
            {
                // Response.Redirect ends the request here, so the code below never runs without a
                // pending request.
                Response.Redirect("~/");
            }

            if (!Page.IsPostBack)
            {
                // On first display, only the displayed member or an admin may continue; deleted
                // members are sent away.
                if (DisplayUser == null)
                {
                    AccessViolationRedirect(Page.Request.Url);
                }
                else
                {
                    if (DisplayUser.Status == EntityStatus.Deleted)
                        MemberDeletedRedirect();
                    else if (!IsCurrentUserAdminOrOwner(DisplayUser))
                    {
                        AccessViolationRedirect();
                    }

                }
            }


            // Shows whether the relying party's return URL could be discovered; it is only
            // displayed, and approval does not depend on it.
            relyingPartyVerificationResultLabel.Text = ProviderEndpoint.PendingRequest.IsReturnUrlDiscoverable(ProviderEndpoint.Provider.Channel.WebRequestHandler) == RelyingPartyDiscoveryResult.Success ? "passed" : "failed";

            // Display the realm of the RP making this request.
            realmLabel.Text = ProviderEndpoint.PendingRequest.Realm.ToString();

            // If this is an authentication request we need to do a little more work.
            if (ProviderEndpoint.PendingAuthenticationRequest != null)
            {
                // In directed identity the relying party did not name a user, so the signed-in
                // member's URL is put in before the check below compares ids.
                if (ProviderEndpoint.PendingAuthenticationRequest.IsDirectedIdentity)
                {
                    // Directed identity: assert the identity of the current user.
                    ProviderEndpoint.PendingAuthenticationRequest.LocalIdentifier = BuildIdentityUrl();
                }

                // Show the identity URL that the RP is asking about.
                identityUrlLabel.Text = ProviderEndpoint.PendingAuthenticationRequest.LocalIdentifier.ToString();

                // If the user accidentally logged in as a different user than they
                // wanted to after this authentication request began, kill their session
                // before they have a chance to approve the release of private data.
                if (CurrentUser.ID != OpenIDConfirm.ExtractUserId(ProviderEndpoint.PendingAuthenticationRequest.LocalIdentifier))
                {
                    // Signing out and reloading the same URL makes the member log in again as the
                    // right user while the pending request is still open.
                    FormsAuthentication.SignOut();
                    Response.Redirect(Request.Url.AbsoluteUri);
                }
            }
            else
            {
                identityUrlLabel.Text = "(not applicable)";
            }

            // Display the profile fields being requested.
            var sreg_request = ProviderEndpoint.PendingRequest.GetExtension<ClaimsRequest>();

            if (sreg_request != null)
            {
                profileFields.SetRequiredFieldsFromRequest(sreg_request);
                profileFields.Visible = profileFields.CheckIfAnyRequiredFields();

                // Fields are prefilled only on first load so that edits made by the member survive
                // the postback to Yes.
                if (!Page.IsPostBack && profileFields.Visible)
                {
                    var sreg_response = sreg_request.CreateResponse();

                    //populate the controls
                    sreg_response.BirthDate = CurrentUser.BirthDate;
                    sreg_response.Culture = CurrentUser.Culture;
                    sreg_response.Email = CurrentUser.EMail;
                    // If either name part is null the concatenation still works, leaving only a
                    // space around the other part.
                    sreg_response.FullName = CurrentUser.GivenName + " " + CurrentUser.SurName;
                    // Two-letter culture language in upper case, for example "en" becomes "EN".
                    sreg_response.Language = CurrentUser.Culture.TwoLetterISOLanguageName.ToUpper();
                    sreg_response.Nickname = CurrentUser.UserName;

                    profileFields.SetOpenIdProfileFields(sreg_response);
                }



            }



        }

        /// <summary>
        /// Page.IsValid guards the profile field validators; an invalid form sends no response and
        /// the page shows again.
        /// </summary>
        protected void Yes_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                // Try to provide any profile fields that were required
                var sreg_request = ProviderEndpoint.PendingRequest.GetExtension<ClaimsRequest>();

                ClaimsResponse sreg_response = null;
                if (sreg_request != null)
                {
                    sreg_response = profileFields.GetOpenIdProfileFields(sreg_request);
                    ProviderEndpoint.PendingRequest.AddResponseExtension(sreg_response);
                }

                // Include passive authentication policies if the policies were required
                var paPolicy = ProviderEndpoint.PendingRequest.GetExtension<PolicyRequest>();
                PolicyResponse paPolicyResponse = null;
                if (paPolicy != null)
                {
                    // When a policy extension is asked for, the reply always states the lowest
                    // assurance level rather than claiming a stronger one.
                    paPolicyResponse = new PolicyResponse
                    {
                        NistAssuranceLevel = NistAssuranceLevel.InsufficientForLevel1
                    };

                    ProviderEndpoint.PendingRequest.AddResponseExtension(paPolicyResponse);
                }

                // An authentication request is asserted; otherwise the request is treated as
                // anonymous and approved.
                if (ProviderEndpoint.PendingAuthenticationRequest != null)
                {
                    ProviderEndpoint.PendingAuthenticationRequest.IsAuthenticated = true;
                }
                else
                {
                    ProviderEndpoint.PendingAnonymousRequest.IsApproved = true;
                }

                //save the approved site
                IUser user = SecurityHandler.Instance.CurrentUser;//user in that session
                // Records the realm for the session user so that this site is stored as approved;
                // this happens before the response is sent.
                OpenIDUserRealm realm = new OpenIDUserRealm((string)ProviderEndpoint.PendingRequest.Realm, user);
                realm = SecurityHandler.Instance.AddOpenIDUserRealm(realm);

                // Sending the response sends the member back to the relying party, so nothing
                // after it in the request should rely on this page.
                ProviderEndpoint.SendResponse();
            }
        }

        protected void No_Click(object sender, EventArgs e)
        {
            if (ProviderEndpoint.PendingAuthenticationRequest != null)
            {
                ProviderEndpoint.PendingAuthenticationRequest.IsAuthenticated = false;
            }
            else
            {
                ProviderEndpoint.PendingAnonymousRequest.IsApproved = false;
            }
            ProviderEndpoint.SendResponse();
        }

        /// <summary>
        /// Normalizes the identifier published for this endpoint to the identity URL
        /// of the displayed user.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The <see cref="DotNetOpenAuth.OpenId.Provider.IdentityEndpointNormalizationEventArgs"/> instance containing the event data.</param>
        protected void IdentityEndpoint20_NormalizeUri(object sender, IdentityEndpointNormalizationEventArgs e)
        {
            ExtractUserId(Page.Request.Url);
            // The published identifier is always rebuilt from DisplayUser's id, whatever form the
            // requested URL took.
            e.NormalizedIdentifier = new Uri((string)BuildIdentityUrl(DisplayUser.ID));
        }
        #endregion EVENTS
    }
}

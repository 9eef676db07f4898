/*
 * Completes sign-in for an OpenID identity. The host page passes in the claimed and friendly
 * identifiers and any simple-registration claims, which are kept in ViewState and hidden fields.
 * On the options step, a user whose username equals the claimed identifier gets the OpenID
 * attached and is signed in. A new identity with a unique email is registered automatically with a
 * random password; otherwise the registration form is shown. That form checks for duplicates,
 * creates the user inside a database transaction with profile data from the claims, attaches the
 * OpenID, signs in and redirects to My Page.
 */
using System;
using System.Linq;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Security.OpenID;
using LormeVexServer.Community;
using LormeVexServer.Templates.RelatePlus.Pages;
using LormeVexServer.Templates.RelatePlus.Pages.Base;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using LormeVexServer.Templates.RelatePlus.Utils;
using System.Data;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;
using DotNetOpenAuth.OpenId.Extensions.SimpleRegistration;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    public partial class OpenIDLoginRegister : UserControlBase
    {
        /// <summary>
        /// Character set for generated passwords; each random byte picks one character by taking it
        /// modulo this string's length.
        /// </summary>
        private const string RandomPasswordToken = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz!@#$%^_-+.";

        /// <summary>
        /// Kept in ViewState so it survives the postbacks of the button clicks; it is null when
        /// never set.
        /// </summary>
        private string ClaimedIdentifier
        {
            get { return ViewState["ClaimedIdentifier"] as string; }
            set { ViewState["ClaimedIdentifier"] = value; }
        }

        private string FriendlyIdentifier
        {
            // Returns empty instead of null, so it can serve as a display default and be cropped.
            get { return (ViewState["FriendlyIdentifier"] as string) ?? string.Empty; }
            set { ViewState["FriendlyIdentifier"] = value; }
        }

        protected void btnRegisterOpenID_Click(object sender, System.EventArgs e)
        {
            // Without a claimed identifier there is nothing to link or register, so the click is
            // ignored.
            if (string.IsNullOrEmpty(ClaimedIdentifier))
            {
                return; 
            }

            string claimedIdentifier = ClaimedIdentifier;
            string friendlyIdentifierForDisplay = FriendlyIdentifier;

            // Check if user already exists.
            IUser user = CommunitySystem.CurrentContext.DefaultSecurity.GetUserByUserName(claimedIdentifier);
            if (user == null)
            {
                // If new user has no email, or the email already exists, prompt user to register.
                if (string.IsNullOrEmpty(txtEmail.Text) || SecurityHandler.Instance.GetUsersByEMail(txtEmail.Text.Trim()).Any())
                {
                    this.tbOptions.Visible = false;
                    this.tbRegister.Visible = true;
                    this.txtEmail.Text = string.Empty;
                    this.txtUserName.Value = claimedIdentifier;
                }
                else
                {
                    //Register new user
                    user = CommunitySystem.CurrentContext.DefaultSecurity.NewUser;
                    user.UserName = claimedIdentifier;
                    user.EMail = txtEmail.Text;
                    // The user gets a random 10-character password built from RandomPasswordToken.
                    user.Password = RandomPassword(10);
                    // First name comes from the claimed full name, else the friendly identifier;
                    // alias comes from the nickname, else the friendly identifier cropped to 15.
                    user.GivenName = this.GetValueOrDefault(txtFirstName, friendlyIdentifierForDisplay);
                    user.SurName = string.Empty;
                    user.Alias = this.GetValueOrDefault(txtNickname, friendlyIdentifierForDisplay.Crop(15));

                    DateTime birthday = LormeVexServer.Templates.RelatePlus.Properties.Settings.Default.DefaultUserBirthdate;
                    DateTime parsedBirthday;
                    // Uses the claimed birth date only when it parses in the exact format
                    // SetClaimsResponse writes, e.g. "1980/05/17 00:00:00"; otherwise the
                    // configured default is kept.
                    if (DateTime.TryParseExact(txtBirthDate.Value, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedBirthday))
                    {
                        birthday = parsedBirthday;
                    }
                    user.BirthDate = birthday;

                    user.OpenIDs.Add(new OpenID(claimedIdentifier, friendlyIdentifierForDisplay));

                    // AddUser returns the stored user, whose UserName is used for the
                    // non-persistent auth cookie.
                    user = CommunitySystem.CurrentContext.DefaultSecurity.AddUser(user);

                    FormsAuthentication.SetAuthCookie(user.UserName, false);
                    Response.Redirect(Pages.Base.PageBase.StartPage.LinkURL);
                }
            }
            else
            {
                //Clone the user for editing
                user = (IUser)user.CreateWritableClone();

                // Add openID to existing user account
                user.OpenIDs.Add(new OpenID(claimedIdentifier, friendlyIdentifierForDisplay));
                SecurityHandler.Instance.UpdateUser(user);
                FormsAuthentication.SetAuthCookie(user.UserName, false);
                Response.Redirect(Pages.Base.PageBase.StartPage.LinkURL);
            }
        }


        /// <summary>
        /// Returns the field's text, or the default when the text is null or empty; the HiddenField
        /// overload does the same with Value.
        /// </summary>
        private string GetValueOrDefault(TextBox field, string defaultValue)
        {
            if (!string.IsNullOrEmpty(field.Text))
            {
                return field.Text;
            }
            return defaultValue;
        }

        private string GetValueOrDefault(HiddenField field, string defaultValue)
        {
            if (!string.IsNullOrEmpty(field.Value))
            {
                return field.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// A cryptographic RNG fills passwordLength bytes, and each byte indexes the 72-character
        /// token set modulo its length. Example: byte 75 gives 75 % 72 = 3, which selects '3'; byte
        /// 0 selects '0'.
        /// </summary>
        private static string RandomPassword(int passwordLength)
        {
            byte[] randomPassword = new byte[passwordLength];
            RandomNumberGenerator rng = RandomNumberGenerator.Create();
            rng.GetBytes(randomPassword);

            string password = "";
            foreach (byte br in randomPassword)
            {
                password += RandomPasswordToken[br % RandomPasswordToken.Length];
            }
            return password;
        }



        protected void btnCancelLogin_Click(object sender, EventArgs e)
        {
            this.Visible = false;
        }

        /// <summary>
        /// Sets both ViewState and the hidden field: the click handlers read ViewState, and
        /// OpenIDRegisterDataBind reads the hidden fields.
        /// </summary>
        public void SetClaimedIdentifier(string claimedIdentifier)
        {
            ClaimedIdentifier = claimedIdentifier;
            txtClaimedIdentifier.Value = claimedIdentifier;
        }

        public void SetFriendlyIdentifierForDisplay(string friendlyIdentifierForDisplay)
        {
            FriendlyIdentifier = friendlyIdentifierForDisplay;
            txtFriendlyIdentifier.Value = friendlyIdentifierForDisplay;
        }

        public void OpenIDRegisterDataBind()
        {
            //Set up validators here
            valFirstName.ErrorMessage = GetErrorMessage("/registration/firstnamemissing");
            valLastName.ErrorMessage = GetErrorMessage("/registration/lastnamemissing");
            valRequiredEmail.ErrorMessage = GetErrorMessage("/registration/emailmissing");
            valEmail.ErrorMessage = GetErrorMessage("/registration/emailwrongformat");

            // Reads the friendly identifier from the hidden field, so
            // SetFriendlyIdentifierForDisplay must be called before this method.
            lbAuthenticationStatus.Text = string.Format(this.Translate("/openid/authenticated"), this.txtFriendlyIdentifier.Value);
            lbAuthenticationMessage.Text = string.Format(this.Translate("/openid/message"), this.txtFriendlyIdentifier.Value, this.Translate("/registration/newaccount"));
            this.tbOptions.Visible = true;
        }

        public void SetClaimsResponse(ClaimsResponse cr)
        {
            // A null response leaves every field unchanged. Null claims become empty strings, and
            // the birth date is written in the format both register paths parse.
            if (cr != null)
            {
                txtFirstName.Text = cr.FullName != null ? cr.FullName : string.Empty;
                txtEmail.Text = cr.Email != null ? cr.Email : string.Empty;
                txtBirthDate.Value = cr.BirthDate != null ? cr.BirthDate.Value.ToString("yyyy/MM/dd HH:mm:ss") : string.Empty;
                txtCountry.Value = cr.Country != null ? cr.Country : cr.Country;
                txtGender.Value = cr.Gender != null ? cr.Gender.ToString() : string.Empty;
                txtLanguage.Value = cr.Language != null ? cr.Language : string.Empty;
                txtNickname.Value = cr.Nickname != null ? cr.Nickname : string.Empty;
                txtPostalCode.Value = cr.PostalCode != null ? cr.PostalCode : string.Empty;
                txtTimeZone.Value = cr.TimeZone != null ? cr.TimeZone : string.Empty;
            }
        }

        protected void btnCancelRegistration_Click(object sender, System.EventArgs e)
        {
            this.Visible = false;
        }

        protected void btnRegister_Click(object sender, System.EventArgs e)
        {
            if (Page.IsValid)
            {
                // Check if email or username already exists
                IUser existingUser = CommunitySystem.CurrentContext.DefaultSecurity.GetUserByUserName(string.IsNullOrEmpty(ClaimedIdentifier) ? txtEmail.Text : ClaimedIdentifier);
                if (existingUser == null && !SecurityHandler.Instance.GetUsersByEMail(txtEmail.Text.Trim()).Any())
                {
                    // Add user to community DB table
                    LormeVexServer.Data.IDatabaseHandler db = LormeVexServer.ServiceLocation.ServiceLocator.Current.GetInstance<LormeVexServer.Data.IDatabaseHandler>();
                    // User creation, profile updates, the OpenID link and the auth cookie all run
                    // inside one database transaction; the redirect follows after it.
                    db.ExecuteTransaction(delegate
                    {
                        existingUser = CommunitySystem.CurrentContext.DefaultSecurity.NewUser;
                        existingUser.UserName = string.IsNullOrEmpty(ClaimedIdentifier) ? txtEmail.Text : ClaimedIdentifier;
                        existingUser.EMail = txtEmail.Text;
                        existingUser.Password = RandomPassword(10);
                        existingUser.GivenName = txtFirstName.Text.Trim();
                        existingUser.SurName = txtLastName.Text.Trim();
                        existingUser.Alias = string.Format("{0} {1}", existingUser.GivenName, existingUser.SurName);
                        if (!string.IsNullOrEmpty(txtBirthDate.Value))
                        {
                            // ParseExact with a null provider uses the current culture and throws
                            // when the value does not match the pattern.
                            existingUser.BirthDate = DateTime.ParseExact(txtBirthDate.Value, "yyyy/MM/dd HH:mm:ss", null);
                        }
                        else
                        {
                            existingUser.BirthDate = LormeVexServer.Templates.RelatePlus.Properties.Settings.Default.DefaultUserBirthdate;
                        }

                        if (!string.IsNullOrEmpty(txtLanguage.Value))
                        {
                            existingUser.Culture = new CultureInfo(txtLanguage.Value);
                        }
                        existingUser = CommunitySystem.CurrentContext.DefaultSecurity.AddUser(existingUser);
                        //Clone the user for editing
                        existingUser = (IUser)existingUser.CreateWritableClone();
                        if (!string.IsNullOrEmpty(txtGender.Value))
                        {
                            // Any value other than "Male", compared case-insensitively, sets the
                            // user as not male.
                            if (txtGender.Value.Equals("Male", StringComparison.InvariantCultureIgnoreCase))
                            {
                                existingUser.SetIsMale(true);
                            }
                            else
                            {
                                existingUser.SetIsMale(false);
                            }
                        }
                        if (!string.IsNullOrEmpty(txtCountry.Value))
                        {
                            existingUser.SetLivesIn(txtCountry.Value);
                        }

                        if (!string.IsNullOrEmpty(ClaimedIdentifier))
                        {
                            existingUser.OpenIDs.Add(new OpenID(ClaimedIdentifier, FriendlyIdentifier));
                        }

                        // Save new user with openID
                        SecurityHandler.Instance.UpdateUser(existingUser);

                        FormsAuthentication.SetAuthCookie(existingUser.UserName, false);
                    });
                    Response.Redirect(Pages.Base.PageBase.MyPage.LinkURL);

                }
                else
                {
                    // Reports a duplicate through the email validator, whether the username or the
                    // email was the conflict.
                    valEmail.IsValid = false;
                    valEmail.Text = Translate("/registration/duplicateemail");
                }
            }
        }



    }
}

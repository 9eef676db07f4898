/*
 * Shows the simple registration fields that a relying party asked for and lets the user edit them
 * before they are sent. SetRequiredFieldsFromRequest must run first, because it sets each list
 * item's visibility. That visibility then decides what CheckIfAnyRequiredFields returns and which
 * values GetOpenIdProfileFields copies into the response. SetOpenIdProfileFields fills the boxes
 * from stored claims. Birth dates are written and read as yyyy-MM-dd in the invariant culture, so
 * a prefilled date parses back unchanged.
 */
using System;
using System.Globalization;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetOpenAuth.OpenId.Extensions.SimpleRegistration;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;

namespace LormeVexServer.Templates.RelatePlus.UserControls.OpenIDControls
{
    /// <summary>
    /// The profile fields a relying party asks for (simple registration), to fill in before they are
    /// sent: only the fields asked for are shown.
    /// </summary>
    public partial class ProfileFields : UserControlBase
    {
        protected HtmlGenericControl liNickname;
        protected HtmlGenericControl liEmail;
        protected HtmlGenericControl liFullName;
        protected HtmlGenericControl liBirthDate;
        protected HtmlGenericControl liGender;
        protected HtmlGenericControl liCountry;
        protected HtmlGenericControl liLanguage;
        protected TextBox txtNickname;
        protected TextBox txtEmail;
        protected TextBox txtFullName;
        protected TextBox txtBirthDate;
        protected DropDownList ddlGender;
        protected TextBox txtCountry;
        protected TextBox txtLanguage;

        public void SetRequiredFieldsFromRequest(ClaimsRequest request)
        {
            // A field is shown when it is either requested or required; only NoRequest hides it.
            liNickname.Visible = request.Nickname != DemandLevel.NoRequest;
            liEmail.Visible = request.Email != DemandLevel.NoRequest;
            liFullName.Visible = request.FullName != DemandLevel.NoRequest;
            liBirthDate.Visible = request.BirthDate != DemandLevel.NoRequest;
            liGender.Visible = request.Gender != DemandLevel.NoRequest;
            liCountry.Visible = request.Country != DemandLevel.NoRequest;
            liLanguage.Visible = request.Language != DemandLevel.NoRequest;
        }

        /// <summary>
        /// Returns false when the request asked for none of the seven fields, so the caller can
        /// leave out the form.
        /// </summary>
        public bool CheckIfAnyRequiredFields()
        {
            return liNickname.Visible || liEmail.Visible || liFullName.Visible || liBirthDate.Visible || liGender.Visible || liCountry.Visible || liLanguage.Visible;
        }

        public void SetOpenIdProfileFields(ClaimsResponse response)
        {
            txtNickname.Text = response.Nickname;
            txtEmail.Text = response.Email;
            txtFullName.Text = response.FullName;
            // A missing birth date leaves the box empty; the fixed format matches the exact parse
            // in GetOpenIdProfileFields.
            txtBirthDate.Text = response.BirthDate.HasValue ? response.BirthDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : string.Empty;
            // The gender's enum name, or an empty string, becomes the selected value, so the
            // list's item values must use the same names.
            ddlGender.SelectedValue = response.Gender.HasValue ? response.Gender.Value.ToString() : string.Empty;
            txtCountry.Text = response.Country;
            txtLanguage.Text = response.Language;
        }

        public ClaimsResponse GetOpenIdProfileFields(ClaimsRequest request)
        {
            // The response is created from the request, and only the fields whose items are
            // visible are filled in.
            ClaimsResponse response = request.CreateResponse();
            if (liNickname.Visible)
                response.Nickname = txtNickname.Text;
            if (liEmail.Visible)
                response.Email = txtEmail.Text;
            if (liFullName.Visible)
                response.FullName = txtFullName.Text;
            DateTime birthDate;
            // A birth date that is not exactly in yyyy-MM-dd form is left unset rather than
            // rejected, and so is an empty box.
            if (liBirthDate.Visible && DateTime.TryParseExact(txtBirthDate.Text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out birthDate))
                response.BirthDate = birthDate;
            // An empty selection sends no gender; any other value is parsed back by name into the
            // Gender enum, mirroring the ToString used when prefilling.
            if (liGender.Visible && ddlGender.SelectedValue.Length > 0)
                response.Gender = (Gender)Enum.Parse(typeof(Gender), ddlGender.SelectedValue);
            if (liCountry.Visible)
                response.Country = txtCountry.Text;
            if (liLanguage.Visible)
                response.Language = txtLanguage.Text;
            return response;
        }
    }
}

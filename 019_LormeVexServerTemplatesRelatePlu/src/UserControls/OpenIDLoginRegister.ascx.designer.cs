namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    public partial class OpenIDLoginRegister
    {
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.PopUp puRegisterOpenID;
        protected global::System.Web.UI.UpdatePanel up1;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.TemplateBox tbOptions;
        protected global::System.Web.UI.WebControls.Panel Panel2;
        protected global::System.Web.UI.WebControls.Label lbAuthenticationStatus;
        protected global::System.Web.UI.WebControls.Label lbAuthenticationMessage;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.Button btnCancelLogin;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.Button btnRegisterOpenID;
        protected global::System.Web.UI.WebControls.HiddenField txtBirthDate;
        protected global::System.Web.UI.WebControls.HiddenField txtGender;
        protected global::System.Web.UI.WebControls.HiddenField txtCountry;
        protected global::System.Web.UI.WebControls.HiddenField txtNickname;
        protected global::System.Web.UI.WebControls.HiddenField txtCulture;
        protected global::System.Web.UI.WebControls.HiddenField txtLanguage;
        protected global::System.Web.UI.WebControls.HiddenField txtMailAddress;
        protected global::System.Web.UI.WebControls.HiddenField txtPostalCode;
        protected global::System.Web.UI.WebControls.HiddenField txtTimeZone;
        protected global::System.Web.UI.WebControls.HiddenField txtClaimedIdentifier;
        protected global::System.Web.UI.WebControls.HiddenField txtFriendlyIdentifier;
        protected global::System.Web.UI.UpdatePanel up2;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.TemplateBox tbRegister;
        protected global::System.Web.UI.WebControls.Panel pnlRegister;
        protected global::System.Web.UI.WebControls.Label lblFirstName;
        protected global::System.Web.UI.WebControls.TextBox txtFirstName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valFirstName;
        protected global::System.Web.UI.WebControls.Label lblLastName;
        protected global::System.Web.UI.WebControls.TextBox txtLastName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valLastName;
        protected global::System.Web.UI.WebControls.Label lblEmail;
        protected global::System.Web.UI.WebControls.TextBox txtEmail;
        protected global::System.Web.UI.WebControls.HiddenField txtUserName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valRequiredEmail;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator valEmail;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.Button btnCancelRegistration;
        protected global::LormeVexServer.Templates.RelatePlus.WebControls.Button btnRegister;
    }
}

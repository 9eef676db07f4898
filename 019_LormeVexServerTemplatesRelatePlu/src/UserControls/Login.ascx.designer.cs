using System.Web.UI.WebControls;
using LormeVexServer.Templates.RelatePlus.WebControls;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    public partial class Login
    {
        protected TemplateBox tbLoginBox;
        protected HiddenField txtClaimedIdentifier;
        protected HiddenField txtFriendlyIdentifier;
        protected LoginView livLogin;
        protected Register ucRegister;
        protected OpenIDAuthentication ucOpenIDAuthentication;
        protected ForgotPassword ucForgotPassword;
    }
}

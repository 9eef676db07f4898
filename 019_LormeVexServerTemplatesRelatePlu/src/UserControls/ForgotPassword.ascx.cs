using LormeVexServer.Templates.RelatePlus.UserControls.Base;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    /// <summary>
    /// The forgotten-password box of the login control (shown when asked for).
    /// </summary>
    public partial class ForgotPassword : UserControlBase
    {
    }
}

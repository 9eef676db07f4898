using LormeVexServer.Templates.RelatePlus.UserControls.Base;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    /// <summary>
    /// The registration box of the login control (shown when asked for).
    /// </summary>
    public partial class Register : UserControlBase
    {
    }
}

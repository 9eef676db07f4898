using System.Windows.Forms;

namespace LormeVexServer.Install.UI.Wizards
{
    /// <summary>
    /// Specifies the type of user for which the connection are generated. 
    /// The user types different settings for each connection.
    /// </summary>
    public enum DbConnectionUserType
    {
        /// <summary>
        /// Chooses which settings a generated connection gets: the account used during setup or the
        /// one used at run time.
        /// </summary>
        Installer,
        LormeVexServer,
        /// <summary>
        /// Has the same value as Installer, so the two compare equal.
        /// </summary>
        InstallerUser = Installer
    }
}

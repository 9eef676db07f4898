/*
 * Base class for IIS7 installers: it stores the installation manager handed in by a subclass and
 * gives subclasses a ServerManager obtained from ServerManagerClient with that manager.
 */
using System.Configuration.Install;
using Microsoft.Web.Administration;
using System.Security.Principal;

namespace LormeVexServer.Install.IIS7.Installers
{
    public abstract class BaseWebAppInstaller : Installer
    {
        private InstallationManager _installationManager;

        protected BaseWebAppInstaller(InstallationManager installationManager)
        {
            _installationManager = installationManager;
        }

        /// <summary>
        /// Returns the installation manager
        /// </summary>
        protected InstallationManager InstallationManager
        {
            get { return _installationManager; }
        }

        /// <summary>
        /// Returns an instance of the serer manager
        /// </summary>
        protected ServerManager ServerManager
        {
            get
            {
                bool mustClose = false;
                // Each read of this property calls GetServerManager again with the stored
                // installation manager, so callers get whatever instance that method returns.
                return ServerManagerClient.GetServerManager(_installationManager, true, out mustClose);
            }
        }
    }
}

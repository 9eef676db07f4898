using System.Collections;
using System.Configuration.Install;
using System.DirectoryServices;
using System.Threading;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.IIS6.Installers
{
    /// <summary>
    /// Unloads web site directory
    /// </summary>
    public class UnloadWebSiteInstaller : Installer
    {
        private InstallationManager _installationManager;
        private string _siteName;

        public UnloadWebSiteInstaller(InstallationManager installationManager, string siteName)
        {
            _installationManager = installationManager;
            _siteName = siteName;
        }

        /// <summary>
        /// Performs the steps to unload a web site with a DirectoryEntry.
        /// </summary>
        /// <param name="stateSaver">An <see cref="T:System.Collections.IDictionary"></see>
        /// that is empty, that is used to hold any state created by the <see cref="T:System.Configuration.Install.Installer.Install(System.Collections.IDictionary)"></see> method.</param>
        /// <exception cref="T:System.Configuration.Install.InstallException"> exception occurred in the participating Install method of another installer. </exception>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            DirectoryEntry site = DirectoryEntryExtension.FindSite(_siteName);

            if (site == null)
            {
                throw new InstallException(string.Format(Resources.ErrorWebSiteDoesNotExistFormat, _siteName));
            }

            // The root application is unloaded so that the site's worker process releases its
            // files.
            site.RootApplication().AppUnload();
            // The fixed four-second pause gives the unload time to finish before later installers
            // touch the site's files.
            Thread.Sleep(4000);
        }
    }
}

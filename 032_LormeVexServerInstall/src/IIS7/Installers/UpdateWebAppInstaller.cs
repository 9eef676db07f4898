/*
 * Points an existing IIS web application at a given application pool, following the Install/Commit
 * pattern of the base installer. Install looks up the site and the application through the shared
 * ServerManager and only changes the pool name in memory. Commit writes the change out through
 * CommitChanges, so Install must run before Commit for anything to be saved.
 */
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Management.Automation;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.Xml.Installers;
using Microsoft.Web.Administration;

namespace LormeVexServer.Install.IIS7.Installers
{
    public class UpdateWebAppInstaller : BaseWebAppInstaller
    {
        #region Member variables

        private InstallationManager _installationManager;
        private string _siteName;
        private string _applicationName;
        private string _appPoolName;

        #endregion

        public UpdateWebAppInstaller(InstallationManager installationManager, string siteName, string applicationName,
            string appPoolName) : base(installationManager)
        {
            _installationManager = installationManager;
            _siteName = siteName;
            // Prefixes the name with a slash: null or empty becomes "/", and "myapp" becomes
            // "/myapp"; a name that already starts with "/" is kept as given.
            _applicationName = Path.Combine("/", applicationName ?? string.Empty);
            _appPoolName = appPoolName;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            ServerManager manager = ServerManager;

            Site site = manager.Sites[_siteName];

            if (site == null)
            {
                throw new InstallException(string.Format(Resources.ErrorWebSiteDoesNotExistFormat, _siteName));
            }

            Application app = null;

            // A bare "/" selects the first entry of the site's application collection instead of
            // looking an application up by path.
            if (_applicationName == "/")
            {
                app = site.Applications[0];
            }
            else
            {
                app = site.Applications[_applicationName];

                if (app == null)
                {
                    throw new InstallException(string.Format(Resources.ErrorApplicationDoesNotExist, _applicationName, _siteName));
                }
            }

            app.ApplicationPoolName = _appPoolName;
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            ServerManager.CommitChanges();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }
    }
}

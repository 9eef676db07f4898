/*
 * Removes an IIS 7 site or application through Microsoft.Web.Administration, and can also remove
 * its application pool when no remaining application uses it. Install only edits the ServerManager
 * supplied by BaseWebAppInstaller; Commit writes the edits with CommitChanges. Rollback adds
 * nothing of its own.
 */
using System;
using System.Management.Automation;
using System.Configuration.Install;
using LormeVexServer.Install.Properties;
using Microsoft.Web.Administration;
using System.Collections;

namespace LormeVexServer.Install.IIS7.Installers
{
    internal class RemoveWebAppInstaller : BaseWebAppInstaller
    {
        #region Fields
        private string _siteName;
        private string _applicationName;
        private bool _tryDeleteAppPool;
        #endregion

        #region Construction
        internal RemoveWebAppInstaller(InstallationManager installationManager, string siteName, string applicationName, bool tryDeleteAppPool)
            : base(installationManager) 
        {
            _siteName = siteName;
            // Path.Combine gives "/" for a null or empty name and "/Cms" for "Cms". A name that
            // already starts with "/" is kept as it is.
            _applicationName = System.IO.Path.Combine("/", applicationName ?? String.Empty);
            _tryDeleteAppPool = tryDeleteAppPool;
        }
        #endregion

        #region Installer overrides
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            ServerManager serverManager = ServerManager;

            Site site = serverManager.Sites[_siteName];

            string appPoolName = null;

            if (site == null)
                throw new InstallException(String.Format(Resources.ErrorWebSiteDoesNotExistFormat, _siteName));

            // The root path stands for the whole site: the site is removed, and the pool name is
            // taken from its first application.
            if (_applicationName == "/")
            {
                if (_tryDeleteAppPool)
                    appPoolName = site.Applications[0].ApplicationPoolName;
                
                serverManager.Sites.Remove(site);
            }
            else
            {
                Application application = site.Applications[_applicationName];

                if (application == null)
                    throw new InstallException(String.Format(Resources.ErrorApplicationDoesNotExist, _applicationName, _siteName)); ;

                if (_tryDeleteAppPool)
                    appPoolName = application.ApplicationPoolName;

                site.Applications.Remove(application);
            }

            // Try deleting the application pool
            if (_tryDeleteAppPool)
            {
                // The check runs after the removal, so only applications that remain can keep the
                // pool alive.
                if (IsApplicationPoolUsed(appPoolName))
                {
                    InstallationManager.WriteProgress(ProgressType.Warning, String.Format(Resources.WarningApplicationPoolUsed, appPoolName));
                }
                else
                {
                    serverManager.ApplicationPools.Remove(serverManager.ApplicationPools[appPoolName]);
                }
            }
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
        #endregion

        #region Implementation
        /// <summary>
        /// Searches every application in every site and compares pool names ignoring case.
        /// </summary>
        private bool IsApplicationPoolUsed(string appPoolName)
        {
            ServerManager serverManager = ServerManager;

            foreach (Site site in serverManager.Sites)
            {
                foreach (Application application in site.Applications)
                {
                    if (string.Equals(application.ApplicationPoolName, appPoolName, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }

            return false;
        }
        #endregion
    }
}

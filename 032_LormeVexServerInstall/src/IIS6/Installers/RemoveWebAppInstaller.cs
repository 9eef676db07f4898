using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.DirectoryServices;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.IIS6.Installers
{
    /// <summary>
    /// This is used for removing the specified web application or the virtualdirectory
    /// </summary>
    public class RemoveWebAppInstaller : Installer
    {
        private string _siteName;
        private string _applicationName;
        private bool _tryDeleteAppPool;
        private InstallationManager _installationManager;
        private DirectoryEntryBackupList _backupList = new DirectoryEntryBackupList();
       
        public RemoveWebAppInstaller(InstallationManager installationManager, string siteName, string applicationName, bool tryDeleteAppPool)
        {
            _installationManager = installationManager;
            _siteName = siteName;
            _applicationName = applicationName;
            _tryDeleteAppPool = tryDeleteAppPool;
        }

        /// <summary>
        /// Performs the steps to remove a web site or web application.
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
                throw new InstallException(string.Format("Site {0} does not exist on the webserver", _siteName));
            }

            // An empty application name removes the whole site. Otherwise only the named child
            // applications of the root application are removed.
            if (string.IsNullOrEmpty(_applicationName))
            {
                DeleteDirectoryEntry(site);
                if (_tryDeleteAppPool && IIS.Version == 6)
                {
                    // The pool is looked up on the first application of the site, and only when
                    // the IIS version is 6.
                    TryDeleteAppPool(site.Applications()[0].GetValue("AppPoolId"));
                }
            }
            else
            {
                DirectoryEntry rootApplication = site.Applications()[0];

                // Loop through the applications and remove all matching applicationNames.
                // Can be multiple because www.foo.com/episerver and www.bar.com/episerver shares the same physical directory and thus then same application name.
                foreach (DirectoryEntry application in rootApplication.Applications())
                {
                    // The names are compared case-insensitively, and every match is removed rather
                    // than just the first.
                    if (string.Equals(application.Name, _applicationName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        DeleteDirectoryEntry(application);
                        if (_tryDeleteAppPool && IIS.Version == 6)
                        {
                            TryDeleteAppPool(application.GetValue("AppPoolId"));
                        }
                    }
                }

                // Only the root application entry is closed here. The site entry stays open.
                rootApplication.Close();
            }
        }

        /// <summary>
        /// Commits the transaction. 
        /// </summary>
        /// <param name="savedState">An <see cref="T:System.Collections.IDictionary"></see> that contains the state of the computer after all the installers in the collection have run. </param>
        /// <exception cref="T:System.ArgumentException"><see cref="M:System.Configuration.Install.Installer.Commit(System.Collections.IDictionary)"></see> is called without the <paramref name="savedState">savedState</paramref> parameter being set</exception>
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            _backupList.Commit();
            _backupList.Dispose();
        }

        /// <summary>
        /// Performs the work of rolling back the change to the state of the computer that is performed by the install.
        /// </summary>
        /// <param name="savedState">An <see cref="T:System.Collections.IDictionary"></see> that contains the state of the computer after all of the installers in <see cref="P:System.Configuration.Install.Installer.Installers"></see> have completed their <see cref="M:System.Configuration.Install.Installer.Install(System.Collections.IDictionary)"></see> methods. </param>
        /// <exception cref="T:System.ArgumentException"><see cref="M:System.Configuration.Install.Installer.Rollback(System.Collections.IDictionary)"></see> is called without the <paramref name="savedState">savedState</paramref> parameter being set</exception>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            _backupList.Rollback();
            _backupList.Dispose();
        }

        private void DeleteDirectoryEntry(DirectoryEntry directoryEntry)
        {
            // Nothing is deleted at this point. The entry is only queued in the backup list with a
            // Delete operation, so Commit performs the removal and Rollback can discard it.
            _backupList.Add(directoryEntry, BackupOperation.Delete);
        }
        
        private void TryDeleteAppPool(string appPoolName)
        {
            // A pool name that is not found is skipped silently.
            using (DirectoryEntry appPoolsEntity = new DirectoryEntry("IIS://LOCALHOST/W3SVC/AppPools"))
            {
                DirectoryEntry appPool = appPoolsEntity.Children.FindEntry(appPoolName, StringComparison.OrdinalIgnoreCase);
                // The pool is removed only when no application still uses it, which prevents
                // breaking other sites that share it.
                if (appPool != null && DirectoryEntryExtension.IsApplicationPoolUsed(appPool.Name) == false)
                {
                    DeleteDirectoryEntry(appPool);
                }
            }
        }
    }
}

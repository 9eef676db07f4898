/*
 * Installer step that removes a site, or a named application inside a site, by registering the
 * entries as deletions in a DirectoryEntryBackupList, whose Commit and Rollback the installer's
 * own Commit and Rollback call. On IIS 6 it can also register the related pool for deletion when
 * no other virtual directory still refers to it. A missing site fails the install with
 * InstallException.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.DirectoryServices;

namespace LormeVexServer.Install.IIS6.Installers
{
    internal class RemoveWebAppInstaller : Installer
    {
        private readonly string _siteName;
        private readonly string _applicationName;
        private readonly bool _tryDeleteAppPool;
        private InstallationManager _installationManager;
        DirectoryEntryBackupList _backupList = new DirectoryEntryBackupList();

        internal RemoveWebAppInstaller(InstallationManager installationManager, string siteName, string applicationName, bool tryDeleteAppPool)
        {
            this._installationManager = installationManager;
            this._siteName = siteName;
            this._applicationName = applicationName;
            this._tryDeleteAppPool = tryDeleteAppPool;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            DirectoryEntry site = DirectoryEntryExtension.FindSite(this._siteName);

            if (site == null)
            {
                throw new InstallException(String.Format("Site {0} does not exist on the webserver", this._siteName));
            }

            // With no application name the whole site is removed. The pool checked is the one set
            // on the site's first application in depth-first order.
            if (String.IsNullOrEmpty(this._applicationName))
            {
                DeleteDirectoryEntry(site);

                if (this._tryDeleteAppPool && LormeVexServer.Install.WebServer.IIS.Instance.Version == 6)
                {
                    TryDeleteAppPool(DirectoryEntryExtension.Applications(site)[0].GetValue("AppPoolId"));
                }
            }
            else
            {
                DirectoryEntry rootApplication = DirectoryEntryExtension.Applications(site)[0];
                // Every application below the root whose name matches case-insensitively is
                // removed; the loop does not stop at the first match.
                foreach (DirectoryEntry application in rootApplication.Applications())
                {
                    if (String.Equals(application.Name, this._applicationName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        DeleteDirectoryEntry(application);

                        if (this._tryDeleteAppPool && LormeVexServer.Install.WebServer.IIS.Instance.Version == 6)
                        {
                            TryDeleteAppPool(application.GetValue("AppPoolId"));
                        }
                    }
                }

                rootApplication.Close();
            }
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            _backupList.Commit();
            _backupList.Dispose();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            _backupList.Rollback();
            _backupList.Dispose();
        }

        /// <summary>
        /// Deletion is expressed only as a Delete entry in the backup list; this class makes no
        /// direct removal call.
        /// </summary>
        private void DeleteDirectoryEntry(DirectoryEntry directoryEntry)
        {
            _backupList.Add(directoryEntry, BackupOperation.Delete);
        }

        /// <summary>
        /// The pool is registered for deletion only if it exists and IsApplicationPoolUsed finds no
        /// virtual directory, outside backup-prefixed entries, still pointing at it.
        /// </summary>
        private void TryDeleteAppPool(string appPoolName)
        {
            using (DirectoryEntry webServiceEntry = new DirectoryEntry("IIS://LOCALHOST/W3SVC/AppPools"))
            {
                DirectoryEntry appPoolEntry = webServiceEntry.Children.FindEntry(appPoolName, StringComparison.OrdinalIgnoreCase);
                if (appPoolEntry != null && DirectoryEntryExtension.IsApplicationPoolUsed(appPoolEntry.Name) == false)
                {
                    DeleteDirectoryEntry(appPoolEntry);
                }
            }
        }
    }
}

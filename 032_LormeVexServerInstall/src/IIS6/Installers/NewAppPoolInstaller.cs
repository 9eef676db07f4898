/*
 * Installer step for an IIS 6 application pool. Install looks the pool up by name,
 * case-insensitively. If it exists, the step either refuses or updates it, depending on
 * updateExisting; if not, it creates the pool. In both cases IdleTimeout is written and committed
 * at once. Each touched entry is registered in a backup list, which Commit finalizes and Rollback
 * restores, each then disposing the list. On other IIS versions Install does nothing beyond the
 * base call.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.DirectoryServices;
using System.Collections;

namespace LormeVexServer.Install.IIS6.Installers
{
    public class NewAppPoolInstaller : Installer
    {
        private string _appPoolName;
        private TimeSpan _timeOut;
        private bool _updateExisting;
        private string _runtimeVersion;
        private InstallationManager _installationManager;
        /// <summary>
        /// Holds a backup for every pool entry this installer changes or creates; Commit and
        /// Rollback act on it and then dispose it.
        /// </summary>
        private DirectoryEntryBackupList _directoryEntryBackupList = new DirectoryEntryBackupList();

        /// <summary>
        /// Create application pool
        /// </summary>
        /// <param name="appPoolName">Name of application pool</param>
        /// <param name="updateExisting">If existing, update</param>
        /// <param name="runtimeVersion">.NET framework version ex (v2.0.50727, v1.1.4322)</param>
        /// <param name="timeOut">Idle timeout</param>
        public NewAppPoolInstaller(
            InstallationManager installationManager,
            string appPoolName,
            bool updateExisting,
            string runtimeVersion,
            TimeSpan timeOut)
        {
            _installationManager = installationManager;
            _appPoolName = appPoolName;
            _timeOut = timeOut;
            _updateExisting = updateExisting;
            _runtimeVersion = runtimeVersion;
        }

        /// <summary>
        /// Install application pool
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // Application pools exist only in the IIS 6 metabase, so other versions skip the pool
            // work entirely.
            if (WebServer.IIS.Version == 6)
            {
                DirectoryEntry appPool = null;
                using (DirectoryEntry appPools = new DirectoryEntry("IIS://LOCALHOST/W3SVC/AppPools"))
                {
                    foreach (DirectoryEntry entry in appPools.Children)
                    {
                        // Pool names are compared case-insensitively, matching
                        // DirectoryEntryExtension.FindApplicationPool.
                        if (string.Equals(entry.Name, _appPoolName, StringComparison.OrdinalIgnoreCase))
                        {
                            appPool = entry;
                            break;
                        }
                    }
                    if (appPool != null)
                    {
                        // An existing pool is an error unless the caller asked for updates.
                        if (!_updateExisting)
                            throw new ApplicationException(string.Format("The application pool '{0}' already exists", _appPoolName));
                        
                        // The Modify backup copies the pool before the change is written, so
                        // rollback restores the original settings.
                        appPool = _directoryEntryBackupList.Add(appPool, BackupOperation.Modify);
                        modifyAppPool(appPool);
                    }
                    else
                    {
                        // A new pool is created and committed first, then registered with
                        // BackupOperation.Create; the entry returned by the backup list replaces
                        // the local reference.
                        appPool = appPools.CreateAppPool(_appPoolName);
                        modifyAppPool(appPool);
                        appPool = _directoryEntryBackupList.Add(appPool, BackupOperation.Create);
                    }
                }
            }
        }

        private void modifyAppPool(DirectoryEntry applicationPool)
        {
            WriteProgress(string.Format(Properties.Resources.CreatingApplicationPoolFormat, _appPoolName));
            // IdleTimeout is stored in whole minutes, truncated: a 90-second TimeSpan gives
            // TotalMinutes 1.5 and the value "1", and 20 minutes gives "20".
            applicationPool.SetValue("IdleTimeout", ((int)_timeOut.TotalMinutes).ToString());
            // Committed immediately, so the metabase holds the change before Commit or Rollback
            // runs.
            applicationPool.CommitChanges();
        }

        #region Installer methods

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            _directoryEntryBackupList.Commit();
            _directoryEntryBackupList.Dispose();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            _directoryEntryBackupList.Rollback();
            _directoryEntryBackupList.Dispose();
        }

        #endregion

        private void WriteProgress(string message)
        {
            _installationManager.WriteProgress(ProgressType.Verbose,message);
        }
    }
}

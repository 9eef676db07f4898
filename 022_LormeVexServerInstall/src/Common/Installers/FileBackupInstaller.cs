/*
 * Ties a FileBackup to the Installer lifecycle. Install copies the file to the temp folder, Commit
 * discards the copy, and Rollback copies it back over the original. A failure while restoring is
 * not thrown; it is reported through the InstallationManager when one was given, so the rollback
 * can carry on past it.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.Common.Installers
{
    /// <summary>
    /// Installer that simply provides the possibility to back up a file that is about to be overwritten
    /// </summary>
    class FileBackupInstaller : Installer
    {
        private FileBackup _fileBackup;
        private InstallationManager _installationManager;

        /// <summary>
        /// The backup helper
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="fileToBackup"></param>
        internal FileBackupInstaller(InstallationManager installationManager, FileInfo fileToBackup)
        {
            _installationManager = installationManager;
            _fileBackup = new FileBackup(fileToBackup);
        }

        /// <summary>
        /// The backup helper
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="pathToFileToBackup"></param>
        internal FileBackupInstaller(InstallationManager installationManager, string pathToFileToBackup)
            : this(installationManager, new FileInfo(pathToFileToBackup))
        {
        }

        /// <summary>
        /// This constructor leaves the InstallationManager null, so errors during Rollback are
        /// caught and dropped without any report.
        /// </summary>
        internal FileBackupInstaller(string pathToFileToBackup)
        {
            FileInfo file = new FileInfo(pathToFileToBackup);
            _fileBackup = new FileBackup(file);
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            _fileBackup.Backup();
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            _fileBackup.Delete();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            try
            {
                _fileBackup.Restore();
            }
            catch (Exception ex)
            {
                // Restore throws when no copy exists, for example when Backup never ran, and that
                // case also ends up here.
                if (_installationManager != null)
                {
                    _installationManager.WriteProgress(ex, string.Format(Resources.ErrorRestoringFileFormat, _fileBackup.OriginalFile.FullName));
                }
            }

        }
    }
}

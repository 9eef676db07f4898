using System;
using System.Collections;
using System.IO;
using System.Configuration.Install;
using System.Management.Automation.Runspaces;
using System.ComponentModel;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.FileSystem.Installers
{
    /// <summary>
    /// Removes the specified file.
    /// </summary>
    /// <remarks>
    /// Supports rollback of removed files.
    /// </remarks>
    public class RemoveFileInstaller : Installer
    {
        #region Fields

        private InstallationManager _installationManager;
        private FileBackup _backedUpFile;
        private bool _forceDelete;
        private string _fileToDeletePath;
        private TaskProgressPercentHelper _taskProgressHelper;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="installationManager">The installation manager wishing to remove a file.</param>
        /// <param name="fileToDeletePath">The full path and name to the file to be deleted.</param>
        /// <param name="forceDelete">If true, the file is forceably deleted even if it is read-only. If false and the file is read-only, an InvalidOperationException will be thrown.</param>
        public RemoveFileInstaller(InstallationManager installationManager, string fileToDeletePath, bool forceDelete)
            : base()
        {
            _installationManager = installationManager;
            _fileToDeletePath = fileToDeletePath;
            _forceDelete = forceDelete;
        }
        #endregion

        #region Base methods
        /// <exception cref="System.InvalidOperationException">A System.InvalidOperationException is thrown if the deletion of a read-only file is attempted and force delete is not enabled.</exception>
        /// <exception cref="System.IO.IOException">Thrown if the file backup fails.</exception>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            FileInfo fileToDelete = new FileInfo(_fileToDeletePath);
            // The read-only check runs before the backup, so a refused delete leaves no backup to
            // clean up.
            if (!_forceDelete && (fileToDelete.Attributes & FileAttributes.ReadOnly) > 0)
                throw new InvalidOperationException(string.Format("Can not remove the read-only file \"{0}\"", fileToDelete.FullName));

            // The backup is taken before clearing the read-only flag, so a restore brings back the
            // original attributes if FileBackup keeps them.
            BackupFile(fileToDelete.FullName);
            // Remove read-only attribute
            fileToDelete.Attributes &= ~FileAttributes.ReadOnly;

            // A file that is missing here has already failed in the backup step, so this step does
            // not silently skip absent files.
            fileToDelete.Delete();
            _installationManager.WriteProgress(ProgressType.Verbose, string.Format(Resources.RemoveFileProgressFormat, fileToDelete.Name));

            if (_taskProgressHelper != null)
                _taskProgressHelper.StepPercentComplete();
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            if (_backedUpFile != null)
                _backedUpFile.Delete();
        }

        /// <exception cref="System.IO.IOException">Thrown when rollback fails.</exception>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // Unlike the copy installers, restore failures propagate out of Rollback rather than
            // being logged.
            if (_backedUpFile != null)
                _backedUpFile.Restore();
        }
        #endregion

        #region Backup methods
        private void BackupFile(string targetFilePath)
        {
            _backedUpFile = new FileBackup(new FileInfo(targetFilePath));
            _backedUpFile.Backup();
        }
        #endregion

        #region ISupportTaskProgressPercentHelper Members

        internal TaskProgressPercentHelper TaskProgressHelper
        {
            get { return _taskProgressHelper; }
            set
            {
                _taskProgressHelper = value;

                // Only CopyFilesInstaller children receive the helper; other child installers keep
                // whatever they had.
                foreach (Installer i in Installers)
                    if (i is CopyFilesInstaller)
                        ((CopyFilesInstaller)i).TaskProgressHelper = value;
            }
        }
        #endregion
    }
}

using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Management.Automation.Runspaces;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.Extensions;

namespace LormeVexServer.Install.FileSystem.Installers
{
    /// <summary>
    /// Copies the specified source file to the destination directory.
    /// </summary>
    /// <remarks>
    /// Supports rollback of copied files. Also supports rollback of backed up files, 
    /// i.e. if overwrite is set to true and the destination file already exists, the 
    /// existing file will be backed up and tried restored in case the installation fails.
    /// </remarks>
    public class CopyFileInstaller : Installer
    {
        #region Fields

        private InstallationManager _installationManager;
        private string _sourceFilePath;
        private string _destinationFilePath;
        private bool _createdDestinationDir;
        private TaskProgressPercentHelper _taskProgressHelper;
        private bool _overwrite;
        private FileInfo _copiedFile;
        private FileBackup _backedUpDestinationFile;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        /// <param name="installationManager">The installation manager installing the file and providing the common installation state.</param>
        /// <param name="sourcePath">A path to existing file to install. An exception is throws by the Install method if the specific file does not exist.</param>
        /// <param name="destinationPath">A path to the new file to create.</param>
        /// <param name="overwrite">If true, the a file at the specified destination path will be overwritten and backed up for rollback. If false, an exception will be thrown indicating that the file exists.</param>
        public CopyFileInstaller(InstallationManager installationManager, string sourcePath, string destinationPath, bool overwrite)
            : base()
        {
            _overwrite = overwrite;
            _installationManager = installationManager;
            _sourceFilePath = sourcePath;
            _destinationFilePath = destinationPath;
        }
        #endregion

        #region Base methods
        /// <exception cref="System.IO.IOException">Thrown when the file to bet backed up in case of overwriting the destination file exists. Possibly also thrown if the backup process otherwise fails.</exception>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            //Source
            FileInfo sourceFileInfo = new FileInfo(_sourceFilePath);
            // The source is checked before anything on disk changes, so a missing source leaves no
            // created directory or backup behind.
            if (!sourceFileInfo.Exists)
                throw new InvalidOperationException("The source file '" + _sourceFilePath + "' does not exists.");

            //Destination
            FileInfo destinationFileInfo = new FileInfo(_destinationFilePath);
            if (!destinationFileInfo.Directory.Exists)
            {
                // Only a directory this step created is flagged, so rollback never removes a
                // folder that existed before the install.
                destinationFileInfo.Directory.Create();
                _createdDestinationDir = true;
            }
            if (destinationFileInfo.Exists)
            {
                if (!_overwrite)
                    throw new InvalidOperationException("The destination '" + _destinationFilePath + "' already exists. Set overwrite parameter to overwrite.");
                // The existing file is backed up before the copy replaces it; if the backup
                // throws, the copy is never attempted.
                BackupFile(destinationFileInfo.FullName);
            }

            // Overwrite is passed through, but when it is false the existence check above has
            // already thrown, so here it only matters if the file appears in between.
            _copiedFile = sourceFileInfo.CopyTo(destinationFileInfo.FullName, _overwrite);
            _installationManager.WriteProgress(ProgressType.Verbose, string.Format(Resources.CopyFileProgressFormat, sourceFileInfo.Name));
            if (_taskProgressHelper != null)
                _taskProgressHelper.StepPercentComplete();
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            // The backup is kept until commit so rollback can still restore it; nothing is kept
            // when the destination did not exist.
            if (_backedUpDestinationFile != null)
                _backedUpDestinationFile.Delete();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            try
            {
                // _copiedFile is set only after a successful copy, so a failed Install does not
                // delete a destination file it never wrote.
                if (_copiedFile != null)
                {
                    _copiedFile.Delete();
                    // The created directory is removed only when empty, so files placed there by
                    // other steps survive rollback.
                    if (_createdDestinationDir && _copiedFile.Directory.IsEmpty())
                        _copiedFile.Directory.Delete(true);
                }
                // The copy is deleted first so the restored backup takes its place at the same
                // path.
                if (_backedUpDestinationFile != null)
                    _backedUpDestinationFile.Restore();
            }
            catch (Exception ex)
            {
                // Rollback failures are reported instead of thrown, so the remaining installers
                // still get to roll back.
                _installationManager.WriteProgress(ex, string.Format("Failed to rollback copying of files from {0} to {1}", _sourceFilePath, _destinationFilePath));
            }
        }
        #endregion

        #region Backup methods

        private void BackupFile(string targetFilePath)
        {
            _backedUpDestinationFile = new FileBackup(new FileInfo(targetFilePath));
            _backedUpDestinationFile.Backup();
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

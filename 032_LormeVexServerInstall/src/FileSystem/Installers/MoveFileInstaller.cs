using System.Collections;
using System.IO;
using System.Configuration.Install;
using System.Management.Automation.Runspaces;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.FileSystem.Installers
{
    /// <summary>
    /// Moves the specified source file to the spcified destination path.
    /// </summary>
    /// <remarks>
    /// Supports rollback. In case of overwriting and that succeeds, support is added
    /// for restoring the previous file at the destination path in case of a rollback.
    /// </remarks>
    public class MoveFileInstaller : Installer
    {
        #region Fields
        private InstallationManager _installationManager;
        private FileInfo _src, _dest;
        private bool _overwriteExistingFile;
        private FileBackup _existingDestinationFile;
        private bool _fileMoved;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="installationManager">The installation manager requesting the move.</param>
        /// <param name="srcFile">Full path to the file to move.</param>
        /// <param name="destFile">Full path to the to move the source file to. In case of overwriting, the destination is deleted.</param>
        /// <param name="overwriteExistingFile">If true, the destination file will be overwritten if it exists. If false, an exception will be thrown if it exists.</param>
        public MoveFileInstaller(InstallationManager installationManager, string srcFile, string destFile, bool overwriteExistingFile)
            : base()
        {
            _installationManager = installationManager;
            _src = new FileInfo(srcFile);
            _dest = new FileInfo(destFile);
            _overwriteExistingFile = overwriteExistingFile;
        }
        #endregion

        #region Base methods
        /// <exception cref="System.IO.IOException">Thrown when overwriting destination fails. Also thrown if the move otherwise fails.</exception>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            //if overwriting and a destination file exists, don't try overwriting, it won't work. Backup and remove the existing.
            if (_dest.Exists && _overwriteExistingFile)
            {
                _existingDestinationFile = new FileBackup(_dest);
                _existingDestinationFile.Backup();
                // File.Move cannot replace an existing file, so the destination is deleted after
                // it is backed up.
                _dest.Delete();
            }
            //move the source to the destination
            File.Move(_src.FullName, _dest.FullName);
            _fileMoved = true;
            _installationManager.WriteProgress(ProgressType.Verbose, string.Format(Resources.MoveFileProgressFormat, _src.Name, _dest.Name));
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            // The backup of the replaced file is discarded only once the move is committed.
            if (_existingDestinationFile != null)
                _existingDestinationFile.Delete();
        }

        /// <exception cref="System.IO.IOException">Thrown if the restore of an overwritten destination file fails.</exception>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            // The file is moved back first so the destination path is free for the restored
            // original.
            if (_fileMoved)
                File.Move(_dest.FullName, _src.FullName);
            if (_existingDestinationFile != null)
                _existingDestinationFile.Restore();
        }
        #endregion
    }
}

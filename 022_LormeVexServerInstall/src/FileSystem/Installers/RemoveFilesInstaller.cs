/*
 * Removes directories and files in steps that can be undone, using the Install, Commit and
 * Rollback phases of System.Configuration.Install. RemoveDirectoryInstaller moves the directory
 * into a temporary folder during Install. Commit then deletes that copy, and Rollback moves it
 * back. RemoveFilesInstaller deletes the files in one directory whose names match the regex, or do
 * not match it when excluding, and keeps a FileBackup of each one so that Commit discards the
 * backups and Rollback restores them. When recursive, it adds one child installer per
 * subdirectory, which the base Installer runs through the same phases. A TaskProgressPercentHelper
 * set on the root is passed down to every child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Management.Automation;
using System.Text.RegularExpressions;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install.FileSystem.Installers
{
    internal class RemoveDirectoryInstaller : Installer
    {
        #region Fields

        private InstallationManager _installationManager;
        /// <summary>
        /// Location in the temporary folder that holds the moved directory between Install and
        /// Commit or Rollback. It stays null when the directory did not exist, and both later
        /// phases check for that.
        /// </summary>
        private DirectoryInfo _directoryToRemove;
        private DirectoryInfo _directoryBackup;
        /// <summary>
        /// Created only when there is a directory to move, and disposed in Commit or Rollback.
        /// </summary>
        private TempPath _tempPath;

        private bool _failIfNotEmpty;
        #endregion

        #region Construction

        internal RemoveDirectoryInstaller(InstallationManager installationManager, string directoryPath, bool failIfNotEmpty)
        {
            _installationManager = installationManager;
            _directoryToRemove = new DirectoryInfo(directoryPath);
            _failIfNotEmpty = failIfNotEmpty;
        }

        #endregion

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // A missing directory is not an error: nothing is moved, and Commit and Rollback have
            // nothing to do.
            if (_directoryToRemove.Exists)
            {
                if (_failIfNotEmpty)
                {
                    // Only the top level is checked, and any subdirectory, even an empty one,
                    // counts as content. The exception is thrown before anything is moved.
                    if (_directoryToRemove.GetDirectories().Length > 0 || _directoryToRemove.GetFiles().Length > 0)
                        throw new ApplicationException(String.Format(Properties.Resources.ErrorDeletingDirectoryFormat, _directoryToRemove.FullName));
                }

                // The temp path is on the same drive letter as the folder, because Directory.Move
                // cannot move across volumes.
                _tempPath = new TempPath(_directoryToRemove.FullName[0]);
                // A new GUID folder name keeps repeated removals in the same temporary folder from
                // colliding.
                _directoryBackup = new DirectoryInfo(Path.Combine(_tempPath.FullName, Guid.NewGuid().ToString()));
                // The directory is moved rather than deleted, so Rollback can still put it back
                // until Commit runs.
                Directory.Move(_directoryToRemove.FullName, _directoryBackup.FullName);
            }
        }

        #region Installer Implementation
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            // The recursive delete here is the only point where the directory's contents are
            // destroyed.
            if (_directoryBackup!=null)
                _directoryBackup.Delete(true);
            if (_tempPath != null)
                _tempPath.Dispose();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // The existence check covers an Install that failed after the backup path was chosen
            // but before the move completed.
            if (_directoryBackup != null && Directory.Exists(_directoryBackup.FullName))
                Directory.Move(_directoryBackup.FullName, _directoryToRemove.FullName);
            if (_tempPath != null)
                _tempPath.Dispose();

        }

        #endregion
    }

    internal class RemoveFilesInstaller : Installer
    {
        #region Fields
        private InstallationManager _installationManager;
        private DirectoryInfo _targetDirectory;
        private Regex _filePatternRegex;
        private bool _include;

        /// <summary>
        /// Holds one backup per file deleted in this directory only; each child installer keeps its
        /// own list for its subdirectory.
        /// </summary>
        private List<FileBackup> _backedUpFiles;

        private TaskProgressPercentHelper _taskProgressHelper;
        #endregion

        #region Construction/Initialization
        /// <summary>
        /// Subdirectories are listed once, here at construction, so directories created later are
        /// not visited. Each child is built with recursive set to true, so the whole tree is
        /// covered.
        /// </summary>
        internal RemoveFilesInstaller(InstallationManager installationManager, string targetDirectory, Regex filePatternRegex, bool include, bool recursive)
            : this(installationManager, targetDirectory, filePatternRegex, include)
        {
            if (recursive)
            {
                foreach (DirectoryInfo targetDirectorySubDirectory in _targetDirectory.GetDirectories())
                    Installers.Add(new RemoveFilesInstaller(_installationManager, targetDirectorySubDirectory.FullName, filePatternRegex, include, recursive));
            }
        }

        /// <summary>
        /// The regex must not be null, because both Install and AffectedFileCount call IsMatch on
        /// it.
        /// </summary>
        internal RemoveFilesInstaller(InstallationManager installationManager, string targetDirectory, Regex filePatternRegex, bool include)
        {
            _installationManager = installationManager;
            _targetDirectory = new DirectoryInfo(targetDirectory);
            _filePatternRegex = filePatternRegex;
            _include = include;

            _backedUpFiles = new List<FileBackup>();
        }
        #endregion

        #region Installer overrides
        public override void Install(IDictionary stateSaver)
        {
            // base.Install runs the child installers first, so files in the subdirectories are
            // deleted before this directory's own files.
            base.Install(stateSaver);

            // remove files in current directory
            FileInfo[] files = _targetDirectory.GetFiles();
            foreach (FileInfo currentFile in files)
            {
                bool match = _filePatternRegex.IsMatch(currentFile.Name);
                // Matching names are selected when including and non-matching names when
                // excluding. For example, with a pattern that matches b.dll and include set to
                // false, a.txt is deleted and b.dll is kept.
                if ((match && _include) || (!match && !_include))
                {
                    // The backup is made before the delete, so Rollback can restore the file. If
                    // the backup throws, the file is left in place.
                    BackupFile(currentFile.FullName);

                    currentFile.Delete();

                    _installationManager.WriteProgress(ProgressType.Verbose, String.Format(Properties.Resources.RemoveFileProgressFormat, currentFile.Name));

                    // The helper is optional; it stays null unless the cmdlet has assigned one.
                    if (_taskProgressHelper != null)
                        _taskProgressHelper.StepPercentComplete();
                }
            }
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            // delete all backed up files
            foreach (FileBackup backedUpFile in _backedUpFiles)
            {
                // Deleting the backups makes the removal final; base.Commit has already committed
                // the children.
                backedUpFile.Delete();
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // restore all backed up files
            foreach (FileBackup backedUpFile in _backedUpFiles)
            {
                // Each file that was deleted and backed up is put back in place.
                backedUpFile.Restore();
            }
        }
        #endregion

        #region Implementation
        /// <summary>
        /// The backup is added to the list only after Backup returns, so Rollback restores only
        /// backups that were actually made.
        /// </summary>
        private void BackupFile(string targetFilePath)
        {
            FileBackup fileBackup = new FileBackup(new FileInfo(targetFilePath));
            fileBackup.Backup();
            _backedUpFiles.Add(fileBackup);
        }
        #endregion

        #region Properties for the cmdlet to use
        /// <summary>
        /// The setter pushes the helper down the whole child tree. It must be assigned after
        /// construction, when the children exist, and before Install.
        /// </summary>
        internal TaskProgressPercentHelper TaskProgressHelper
        {
            get
            {
                return _taskProgressHelper;
            }
            set
            {
                _taskProgressHelper = value;

                // Set the child remove files installers also
                foreach (Installer currentInstaller in Installers)
                {
                    RemoveFilesInstaller removeFilesInstaller = currentInstaller as RemoveFilesInstaller;
                    if (removeFilesInstaller != null)
                        removeFilesInstaller.TaskProgressHelper = value;
                }
            }
        }

        /// <summary>
        /// Uses the same selection rule as Install, applied recursively, to size the per-file
        /// progress. It reads the disk when called, so it must run before Install deletes anything.
        /// For example, 3 matches here plus 2 in one child gives 5.
        /// </summary>
        internal int AffectedFileCount
        {
            get
            {
                int count = 0;

                // Get the files removed for our folder
                FileInfo[] files = _targetDirectory.GetFiles();
                foreach (FileInfo currentFile in files)
                {
                    bool match = _filePatternRegex.IsMatch(currentFile.Name);
                    if ((match && _include) || (!match && !_include))
                    {
                        count++;
                    }
                }

                // Get the files removed for our child folders
                foreach (Installer installer in Installers)
                {
                    if (installer is RemoveFilesInstaller)
                        count += ((RemoveFilesInstaller)installer).AffectedFileCount;
                }

                return count;
            }
        }
        #endregion
    }
}

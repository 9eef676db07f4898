/*
 * Copies the files of one source directory that pass a name filter into a destination directory,
 * adding one child installer per subdirectory when it is built recursively, and undoes the copy on
 * rollback. Install records each copied file and backs up any file it overwrites. Commit discards
 * those backups, while Rollback deletes the copies, restores the backups and removes a destination
 * directory this installer created. The progress helper and the affected file count are both
 * spread over the tree of child copy installers.
 */
using System;
using System.IO;
using System.Configuration.Install;
using LormeVexServer.Install.UI;
using System.Text.RegularExpressions;
using LormeVexServer.Install.Common;
using System.Collections.Generic;

namespace LormeVexServer.Install.FileSystem.Installers
{
    class CopyFilesInstaller : Installer
    {
        #region Fields
        private InstallationManager _installationManager;
        private DirectoryInfo _sourceDirectory;
        private DirectoryInfo _destinationDirectory;
        private Regex _filePatternRegex;
        private bool _include;
        private bool _createdDestinationDir;
        private TaskProgressPercentHelper _taskProgressHelper;
        private List<FileInfo> _copiedFiles;
        private List<FileBackup> _backedUpFiles;
        #endregion

        /// <summary>
        /// Recursive constructor
        /// </summary>
        internal CopyFilesInstaller(InstallationManager installationManager, string sourceDirectory, string destinationDirectory, Regex filePatternRegex, bool include, bool recursive)
            : this(installationManager, sourceDirectory, destinationDirectory, filePatternRegex, include)
        {
            if (recursive)
            {
                // Subdirectories are listed when the installer is built, not when it runs. Each
                // child gets a destination named after its source subdirectory under
                // destinationDirectory.
                foreach (DirectoryInfo di in _sourceDirectory.GetDirectories())
                {
                    Installers.Add(new CopyFilesInstaller(installationManager, di.FullName, Path.Combine(destinationDirectory, di.Name),
                        filePatternRegex, include, recursive));
                }
            }
        }

        internal CopyFilesInstaller(InstallationManager installationManager, string sourceDirectory, string destinationDirectory, Regex filePatternRegex, bool include)
        {
            _installationManager = installationManager;
            _sourceDirectory = new DirectoryInfo(sourceDirectory);
            _destinationDirectory = new DirectoryInfo(destinationDirectory);
            _filePatternRegex = filePatternRegex;
            _include = include;

            _copiedFiles = new List<FileInfo>();
            _backedUpFiles = new List<FileBackup>();
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // The base Installer runs the child installers first, so subdirectories are copied
            // before the files of this directory.
            base.Install(stateSaver);

            // Only files directly in this directory are listed; deeper files are handled by the
            // child installers.
            FileInfo[] files = _sourceDirectory.GetFiles();
            foreach (FileInfo file in files)
            {
                bool filePatternMatch = _filePatternRegex.IsMatch(file.Name);
                // For example, with mask "*.txt" and include false, "a.txt" matches and true ^
                // false is true, so it is skipped. "b.log" gives false ^ false and is copied.
                if (filePatternMatch ^ _include)
                    continue;

                //The line above (^) means treat true xor _include as false
                //...and false xor false = false
                //...and true xor true = false
                //...and false xor true = true
                //...and true xor false = true

                if (!_destinationDirectory.Exists)
                {
                    // This installer creates the directory only once a file has passed the filter.
                    // The flag lets Rollback remove only a directory that this installer made.
                    _destinationDirectory.Create();
                    _createdDestinationDir = true;
                }
                string targetFile = System.IO.Path.Combine(_destinationDirectory.FullName, file.Name);
                if (File.Exists(targetFile))
                {
                    // The existing target is backed up before CopyTo overwrites it, so Rollback
                    // can put the earlier content back.
                    BackupFile(targetFile);
                }
                _copiedFiles.Add(file.CopyTo(targetFile, true));
                _installationManager.WriteProgress(ProgressType.Verbose, string.Format(Properties.Resources.CopyFileProgressFormat, file.Name));
                if (_taskProgressHelper != null)
                {
                    _taskProgressHelper.StepPercentComplete();
                }
            }
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);

            foreach (FileBackup backedUpFile in _backedUpFiles)
            {
                backedUpFile.Delete();
            }
        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);

            try
            {
                // Copies are deleted before backups are restored because both use the same target
                // paths.
                foreach (FileInfo copiedFile in _copiedFiles)
                {
                    copiedFile.Delete();
                }

                foreach (FileBackup backedUpFile in _backedUpFiles)
                {
                    backedUpFile.Restore();
                }

                // DirectoryInfo.Delete without arguments removes only an empty directory, which is
                // why this step comes after the copied files are gone.
                if (_createdDestinationDir)
                {
                    _destinationDirectory.Delete();
                }
            }
            catch (Exception ex)
            {
                // A failure is reported instead of thrown, and any steps after the failing one in
                // this try block are skipped.
                _installationManager.WriteProgress(ex, string.Format("Failed to rollback copying of files from {0} to {1}", _sourceDirectory, _destinationDirectory));
            }
        }

        private void BackupFile(string targetFilePath)
        {
            FileBackup backedUpFile = new FileBackup(new FileInfo(targetFilePath));
            backedUpFile.Backup();
            _backedUpFiles.Add(backedUpFile);
        }

        internal TaskProgressPercentHelper TaskProgressHelper
        {
            get { return _taskProgressHelper; }
            set
            {
                _taskProgressHelper = value;
                // Passing the value down gives the whole tree one shared helper, so every copied
                // file in any subdirectory steps the same progress total.
                foreach (Installer installer in Installers)
                {
                    if (installer is CopyFilesInstaller)
                        ((CopyFilesInstaller)installer).TaskProgressHelper = value;
                }
            }
        }

        /// <summary>
        /// Counts files that pass the same filter as Install, summed over all child installers.
        /// With 3 matching files here and 2 in one subdirectory it returns 5.
        /// </summary>
        internal int AffectedFileCount
        {
            get
            {
                int count = 0;
                FileInfo[] files = _sourceDirectory.GetFiles();
                foreach (FileInfo file in files)
                {
                    bool filePatternMatch = _filePatternRegex.IsMatch(file.Name);
                    if (filePatternMatch ^ _include)
                        continue;

                    count++;
                }
                foreach (Installer installer in Installers)
                {
                    if (installer is CopyFilesInstaller)
                    {
                        count += ((CopyFilesInstaller)installer).AffectedFileCount;
                    }
                }
                return count;
            }
        }
    }
}

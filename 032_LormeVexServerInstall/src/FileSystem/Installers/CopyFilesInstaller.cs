using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Management.Automation.Runspaces;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Installers;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.FileSystem.Installers
{
    /// <summary>
    /// Copies all of the files in the specified directory matching the specified pattern.
    /// </summary>
    /// <remarks>
    /// Supports rollback of copied files. Also supports rollback of backed up files, 
    /// i.e. if a file already exists at the destination, the 
    /// existing file will be backed up and tried restored in case the installation fails.
    /// </remarks>
    public class CopyFilesInstaller : CompositeInstaller, ISupportTaskProgressPercentHelper
    {
        #region Fields

        private InstallationManager _installationManager;
        private DirectoryInfo _sourceDirectory;
        private DirectoryInfo _destinationDirectory;
        private Regex _filePatternRegex;
        private bool _include;
        private bool _createdDestinationDir;
        private ITaskProgressPercentHelper _taskProgressHelper;
        private List<FileInfo> _copiedFiles;
        private List<FileBackup> _backedUpFiles;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="installationManager">The installation manager wishing to copy the files.</param>
        /// <param name="sourceDirectory">The full path to the existing directory containing the files to be copied.</param>
        /// <param name="destinationDirectory">The full path to the new directory to copy the files to. If files at the destination directory exist, they will be overwritten.</param>
        /// <param name="filePatternRegex">The regular expression to apply to all file names. If a file name matches the expression, it will be copied.</param>
        /// <param name="include">If true, the files matching the file pattern are copied. If false, the files NOT matching the file patter are copied.</param>
        /// <param name="recursive">Determines wether to copy all the source sub-directories.</param>
        /// <exception cref="System.ArgumentNullException">Any of the paths are null.</exception>
        /// <exception cref="System.ArgumentException">Any of the paths are zero-length or only containing white-space.</exception>
        public CopyFilesInstaller(InstallationManager installationManager, string sourceDirectory, string destinationDirectory, Regex filePatternRegex, bool include, bool recursive) :
            this(installationManager, sourceDirectory, destinationDirectory, filePatternRegex, include)
        {
            // Each subdirectory becomes a child installer with the same pattern and flags, so the
            // base class runs, commits and rolls back the whole tree.
            if (recursive)
            {
                foreach (DirectoryInfo directoryInfo in _sourceDirectory.GetDirectories())
                {
                    // The child's destination mirrors the source name, e.g. source\bin copies into
                    // destination\bin.
                    Installers.Add(new CopyFilesInstaller(installationManager, directoryInfo.FullName, Path.Combine(destinationDirectory, directoryInfo.Name),
                                                          filePatternRegex, include, recursive));
                }
            }
        }

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="installationManager">The installation manager wishing to copy the files.</param>
        /// <param name="sourceDirectory">The full path to the existing directory containing the files to be copied.</param>
        /// <param name="destinationDirectory">The full path to the new directory to copy the files to. If files at the destination directory exist, they will be overwritten.</param>
        /// <param name="filePatternRegex">The regular expression to apply to all file names. If a file name matches the expression, it will be copied.</param>
        /// <param name="include">If true, the files matching the file pattern are copied. If false, the files NOT matching the file patter are copied.</param>
        /// <exception cref="System.ArgumentNullException">Any of the paths are null.</exception>
        /// <exception cref="System.ArgumentException">Any of the paths are zero-length or only containing white-space.</exception>
        public CopyFilesInstaller(InstallationManager installationManager, string sourceDirectory, string destinationDirectory, Regex filePatternRegex, bool include)
            : base()
        {
            _installationManager = installationManager;
            _sourceDirectory = new DirectoryInfo(sourceDirectory);
            _destinationDirectory = new DirectoryInfo(destinationDirectory);
            _filePatternRegex = filePatternRegex;
            _include = include;
            _copiedFiles = new List<FileInfo>();
            _backedUpFiles = new List<FileBackup>();
        }

        #endregion

        #region Base methods
        /// <exception cref="System.IO.IOException">Thrown when the file to bet backed up in case of overwriting a destination file exists. Possibly also thrown if the backup process otherwise fails.</exception>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Only files directly in this directory are listed; subdirectories are handled by the
            // child installers.
            FileInfo[] allFiles = _sourceDirectory.GetFiles();
            bool matchesPattern;
            string destinationFilePath;

            foreach (FileInfo sourceFileInfo in allFiles)
            {
                matchesPattern = _filePatternRegex.IsMatch(sourceFileInfo.Name);

                //The file is copied when the result of matching the pattern equals the include flag,
                //i.e. matching files when including and non-matching files when excluding.
                if (!(matchesPattern ^ _include))
                {
                    // The destination is created lazily, so a directory with no matching files
                    // creates no empty folder.
                    if (!_destinationDirectory.Exists)
                    {
                        _destinationDirectory.Create();
                        _createdDestinationDir = true;
                    }
                    
                    destinationFilePath = Path.Combine(_destinationDirectory.FullName, sourceFileInfo.Name);
                    // Existing destination files are always overwritten, unlike CopyFileInstaller,
                    // so each one is backed up first.
                    if (File.Exists(destinationFilePath))
                        BackupFile(destinationFilePath);
                    // A file is recorded only after its copy succeeds, so rollback deletes exactly
                    // what this step wrote.
                    _copiedFiles.Add(sourceFileInfo.CopyTo(destinationFilePath, true));
                    _installationManager.WriteProgress(ProgressType.Verbose, string.Format(Resources.CopyFileProgressFormat, sourceFileInfo.Name));

                    if (_taskProgressHelper != null)
                        _taskProgressHelper.StepPercentComplete();
                }
            }
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            // Backups are discarded only on commit so that rollback can still restore them.
            foreach (FileBackup bf in _backedUpFiles)
                bf.Delete();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            try
            {
                // Copies are deleted before backups are restored, because each backup returns to
                // the path its copy occupies.
                foreach (FileInfo fileInfo in _copiedFiles)
                {
                    // Remove read-only attribute
                    fileInfo.Attributes &= ~FileAttributes.ReadOnly;
                    fileInfo.Delete();
                }

                foreach (FileBackup bf in _backedUpFiles)
                    bf.Restore();

                // Delete without recursion throws if anything else is left in the directory; that
                // failure is logged, not rethrown.
                if (_createdDestinationDir)
                    _destinationDirectory.Delete();
            }
            catch (Exception ex)
            {
                // Rollback failures are reported instead of thrown; a failure here skips the
                // remaining deletes and restores.
                _installationManager.WriteProgress(ex, string.Format("Failed to rollback copying of files from {0} to {1}", _sourceDirectory, _destinationDirectory));
            }
        }
        #endregion

        #region Backup methods
        private void BackupFile(string targetFilePath)
        {
            FileBackup bf = new FileBackup(new FileInfo(targetFilePath));
            bf.Backup();
            _backedUpFiles.Add(bf);
        }
        #endregion

        #region ISupportTaskProgressPercentHelper Members

        public ITaskProgressPercentHelper TaskProgressHelper
        {
            get { return _taskProgressHelper; }
            set
            {
                _taskProgressHelper = value;

                foreach (Installer i in Installers)
                    if (i is CopyFilesInstaller)
                        ((CopyFilesInstaller)i).TaskProgressHelper = value;
            }
        }

        /// <summary>
        /// This must apply the same include rule as Install so the progress helper steps exactly
        /// once per counted file.
        /// </summary>
        public int ItemCount
        {
            get 
            {
                int count = 0;
                FileInfo[] allFiles = _sourceDirectory.GetFiles();
                bool matchesPattern;
                foreach (FileInfo sourceFileInfo in allFiles)
                {
                    matchesPattern = _filePatternRegex.IsMatch(sourceFileInfo.Name);
                    // With include true matching names count; with include false non-matching
                    // names count.
                    if (!(matchesPattern ^ _include))
                        count++;
                }
                // Child counts are added so the total covers the whole recursive tree.
                foreach (Installer i in Installers)
                    if (i is CopyFilesInstaller)
                        count += ((CopyFilesInstaller)i).ItemCount;
                return count; 
            }
        }

        #endregion
    }
}

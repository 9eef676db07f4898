using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Text.RegularExpressions;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Installers;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install.FileSystem.Installers
{
    /// <summary>
    /// Removes the files in one directory whose names match the pattern, or with include false the
    /// files that do not match, backing each one up first. Subdirectories get their own nested
    /// installers.
    /// </summary>
    public class RemoveFilesInstaller : CompositeInstaller, ISupportTaskProgressPercentHelper
    {
        #region Private fields

        /// <summary>
        /// Installation Manager
        /// </summary>
        private InstallationManager _installationManager;

        // Files to be backed up/ restored.
        private List<FileBackup> _backedUpFiles;
        private DirectoryInfo _targetDirectory;
        private Regex _filePatternRegex;
        // True to include files matching the pattern, false to exclude them.
        private bool _include;
        private ITaskProgressPercentHelper _taskProgressHelper;

		// True for forcing removal of read-only files
		private bool _forceDelete; 

        #endregion

        public RemoveFilesInstaller(
            InstallationManager installationManager,
            string targetDirectory,
            Regex filePatternRegex,
            bool include,
            bool recursive,
			bool forceDelete)
            : this(installationManager, targetDirectory, filePatternRegex, include, forceDelete)
		{            
			// Nested installers are created here, from the subdirectories present at construction.
			// Subdirectories that appear later are not covered.
			if (recursive)
			{
				foreach (DirectoryInfo subDir in _targetDirectory.GetDirectories())
				{
					Installers.Add(
                        new RemoveFilesInstaller(_installationManager, subDir.FullName, filePatternRegex, include, recursive, forceDelete));
				}
			}
		}

        public RemoveFilesInstaller(
            InstallationManager installationManager,
            string targetDirectory,
            Regex filePatternRegex,
            bool include,
			bool forceDelete)            
        {
            _installationManager = installationManager;
            _targetDirectory = new DirectoryInfo(targetDirectory);
            _filePatternRegex = filePatternRegex;
            _include = include;
            _forceDelete = forceDelete;
            
            _backedUpFiles = new List<FileBackup>();
        }

        /// <summary>
        /// Remove the selected files in the target directory, keeping a backup of each.
        /// </summary>
        /// <param name="stateSaver">The state save.</param>
        /// <exception cref="UnauthorizedAccessException">No permission to delete the file</exception>
        public override void Install(IDictionary stateSaver)
        {
            // The base call runs the nested installers, so subdirectory files are removed before
            // this directory's own files.
            base.Install(stateSaver);

            // Recursive set to false - we add a separate RemoveFileInstaller for each directory so that we don't read
            // files from directories that are going to be deleted.
            FileInfo[] fileInfos = _targetDirectory.GetFiles();
            bool match;
            foreach (FileInfo fileInfo in fileInfos)
            {
                match = _filePatternRegex.IsMatch(fileInfo.Name);
                // True when match equals _include: include=true removes matching names,
                // include=false removes the rest.
                if (!(match ^ _include))
                {
                    if (!_forceDelete && (fileInfo.Attributes & FileAttributes.ReadOnly) > 0)
                    {
                        throw new InvalidOperationException(string.Format("Can not remove the read-only file \"{0}\"", fileInfo.FullName));
                    }

                    // The backup is taken before the flag is cleared and the file is deleted. If
                    // the backup throws, the file stays.
                    BackupFile(fileInfo.FullName);

                    // Remove readonly flag so the file can be deleted
                    fileInfo.Attributes = fileInfo.Attributes & ~FileAttributes.ReadOnly; 
                    fileInfo.Delete();                    

                    _installationManager.WriteProgress(ProgressType.Verbose, string.Format(Resources.RemoveFileProgressFormat, fileInfo.Name));
                    if (_taskProgressHelper != null)
                    {
                        _taskProgressHelper.StepPercentComplete();
                    }
                }
            }
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            foreach (FileBackup backup in _backedUpFiles)
            {
                backup.Delete();
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // Each backup restores its own file. Nested installers restore theirs through the base
            // call.
            foreach (FileBackup backup in _backedUpFiles)
            {
                backup.Restore();
            }
        }

        // Backup one file.
        private void BackupFile(string targetFilePath)
        {
            FileBackup fileBackup = new FileBackup(new FileInfo(targetFilePath));
            fileBackup.Backup();
            _backedUpFiles.Add(fileBackup);
        }

        #region ISupportTaskProgressHelper Members

        public ITaskProgressPercentHelper TaskProgressHelper
        {
            get { return _taskProgressHelper; }
            // Passed on to nested installers so that every subdirectory steps the same helper.
            set 
            {                                
                _taskProgressHelper = value;

                // Assign to any RemoveFilesInstaller nested
                foreach (Installer installer in Installers)
                {
                    if (installer is RemoveFilesInstaller)
                    {
                        ((RemoveFilesInstaller) installer).TaskProgressHelper = value; 
                    }
                }
            }
        }

        #endregion

        #region ISupportTaskProgressHelper Members

        /// <summary>
        /// Counts exactly what Install selects, so the helper gets one step per deleted file.
        /// Read-only files are counted even though Install throws on them without forceDelete.
        /// </summary>
        public int ItemCount
        {
            get
            {
                int itemCount = 0;                
                
                // Recursive set to false - we add a separate RemoveFileInstaller for each directory so that we don't read
                // files from directories that are going to be deleted.
                FileInfo[] fileInfos = _targetDirectory.GetFiles();
                bool match;
                foreach (FileInfo fileInfo in fileInfos)
                {
                    match = _filePatternRegex.IsMatch(fileInfo.Name);
                    if (!(match ^ _include))
                    {
                        itemCount++;
                    }
                }

                foreach(Installer installer in Installers)
                {
                    if (installer is RemoveFilesInstaller)
                    {
						itemCount += ((RemoveFilesInstaller)installer).ItemCount;
                    }
                }
                return itemCount;
            }
        }

        #endregion
    }
}

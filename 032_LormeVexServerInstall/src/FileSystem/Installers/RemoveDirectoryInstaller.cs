/*
 * Removes a directory in a way that can be undone. Install moves the directory into a backup
 * location instead of deleting it, Commit deletes that moved copy, and Rollback moves it back to
 * where it was. Before the move, Install can reject a non-empty directory, climb up to parents
 * that would be left empty, and reject read-only content unless forced. `_directoryBackup` and
 * `_tempPath` are set by Install and read by Commit and Rollback. If the directory does not exist,
 * both stay null and Commit and Rollback only call the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Linq;

namespace LormeVexServer.Install.FileSystem.Installers
{
    public class RemoveDirectoryInstaller : Installer
    {
        /// <summary>
        /// Installation Manager
        /// </summary>
        private InstallationManager _installationManager;

        // Directory to be removed
        private DirectoryInfo _directoryToRemove;
        /// <summary>
        /// Null until Install moves the directory; Commit and Rollback test it before acting.
        /// </summary>
        private DirectoryInfo _directoryBackup;
        
        // True to fail if directory is being removed and is not empty 
        private bool _failIfNotEmpty;
        // True for forcing removal of read-only files
        private bool _forceDelete;
        // True to remove all empty parents recursively
        private bool _removeEmptyParents;

        /// <summary>
        /// Set only when Install moves the directory; it is disposed at the end of Commit or
        /// Rollback.
        /// </summary>
        private Common.TempPath _tempPath;

        public RemoveDirectoryInstaller(InstallationManager installationManager,
            string directoryPath, bool failIfNotEmpty, bool forceDelete, bool removeEmptyParents)
        {
            _installationManager = installationManager;
            _directoryToRemove = new DirectoryInfo(directoryPath);
            _failIfNotEmpty = failIfNotEmpty;
            _forceDelete = forceDelete;
            _removeEmptyParents = removeEmptyParents;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            if (_directoryToRemove.Exists)
            {
                // This check runs on the requested directory before the climb to parents, so
                // parents added later are not tested for emptiness.
                if (_failIfNotEmpty && 
                    (_directoryToRemove.GetDirectories().Length > 0 || 
                     _directoryToRemove.GetFiles().Length > 0))
                {
                    throw new ApplicationException(string.Format(LormeVexServer.Install.Properties.Resources.ErrorDeletingDirectoryFormat, _directoryToRemove.FullName));
                }

                // Example: for C:\a\b\c where b holds only c and a holds only b, the loop moves to
                // b and then to a. It stops at a because a's parent, C:\, is the root, so the
                // drive root is never chosen.
                while (_removeEmptyParents && IsOnlySibling(_directoryToRemove) && !IsRoot(_directoryToRemove.Parent))
                {
                    _directoryToRemove = _directoryToRemove.Parent;
                }

                // Runs after the climb, so it covers the whole tree that will be moved, including
                // the top directory's own attribute.
                if (!_forceDelete &&
                        (IsReadOnly(_directoryToRemove) ||
                         GetAllReadOnlyFiles(_directoryToRemove, true).FirstOrDefault() != null))
                {
                    throw new InvalidOperationException(
                        string.Format("Failed to remove directory \"{0}\". The directory contains read-only files.", _directoryToRemove.FullName)); 
                }

                // Directory.Move cannot move across volumes, so the backup location is built from
                // the first character of the path, which is the drive letter for a path like C:\x.
                _tempPath = new Common.TempPath(_directoryToRemove.FullName[0]);
                _directoryBackup = new DirectoryInfo(Path.Combine(_tempPath.FullName, Guid.NewGuid().ToString()));
                Directory.Move(_directoryToRemove.FullName, _directoryBackup.FullName);
            }
        }

        /// <summary>
        /// Compares the full name with the root's full name, ignoring case; for example, C:\
        /// matches, while C:\a does not.
        /// </summary>
        private bool IsRoot(DirectoryInfo dir)
        {
            return dir.FullName.Equals(dir.Root.FullName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True only when the parent exists, holds no files and holds exactly one subdirectory
        /// named like dir, meaning the parent would be empty once dir is gone. A root has no
        /// parent, which gives false.
        /// </summary>
        private bool IsOnlySibling(DirectoryInfo dir)
        {
            var parent = dir.Parent;
            return parent != null && parent.Exists &&
                parent.GetFiles().Length == 0 &&
                parent.GetDirectories().Length == 1 &&
                parent.GetDirectories()[0].Name.Equals(dir.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Directory.Delete(true) fails on read-only files, so their flag is cleared in the moved
        /// tree first; after that the temporary location is disposed.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            if (_directoryBackup != null)
            {
                // Remove ReadOnly attribute so that we can delete the directory recursively.
                foreach (var readOnlyFile in GetAllReadOnlyFiles(_directoryBackup, true))
                {
                    readOnlyFile.Attributes = readOnlyFile.Attributes & ~FileAttributes.ReadOnly;
                }
                _directoryBackup.Delete(true);
            }
            if (_tempPath != null)
            {
                _tempPath.Dispose();
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // `_directoryToRemove` may by now be a climbed-up parent, so the whole removed chain
            // is restored together.
            if (_directoryBackup != null && Directory.Exists(_directoryBackup.FullName))
            {
                Directory.Move(_directoryBackup.FullName, _directoryToRemove.FullName);
            }
            if (_tempPath != null)
            {
                _tempPath.Dispose();
            }
        }

        /// <summary>
        /// Lazily yields read-only files and subdirectories at this level and then recurses; the
        /// directory passed in is not yielded itself. Install only takes FirstOrDefault, so the
        /// walk stops at the first match.
        /// </summary>
        private static IEnumerable<FileSystemInfo> GetAllReadOnlyFiles(DirectoryInfo dir, bool recursive = false)
        {
            foreach (var item in dir.GetFileSystemInfos().Where(f => IsReadOnly(f)))
            {
                yield return item;
            }

            if (recursive)
            {
                foreach (var subDir in dir.GetDirectories())
                {
                    foreach (var item in GetAllReadOnlyFiles(subDir, recursive))
                    {
                        yield return item;
                    }
                }
            }
        }

        private static bool IsReadOnly(FileSystemInfo item)
        {
            return (item.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        }
    }
}

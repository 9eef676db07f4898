/*
 * Keeps a copy of one file in the temp folder under a new GUID name so it can be put back later.
 * Backup makes the copy, Restore copies it back over the original and then removes it, and Delete
 * removes it. The finalizer also calls Delete, so a leftover copy is removed when the object is
 * collected.
 */
using System;
using System.IO;

namespace LormeVexServer.Install.Common
{
    public class FileBackup
    {
        private FileInfo _originalFile;
        private FileInfo _backupFile;

        public FileBackup(FileInfo file)
        {
            _originalFile = file;
            _backupFile = new FileInfo(System.IO.Path.Combine(System.IO.Path.GetTempPath(),Guid.NewGuid().ToString()));
        }

        ~FileBackup()
        {
            Delete();
        }

        public FileInfo OriginalFile
        {
            get { return _originalFile; }
        }

        public void Backup()
        {
            // Backup can run only once per object, because CopyTo without overwrite fails when the
            // copy already exists.
            _originalFile.CopyTo(_backupFile.FullName);
        }

        public void Restore()
        {
            if (_backupFile.Exists)
            {
                _backupFile.CopyTo(_originalFile.FullName, true);
                Delete();
            }
            else
            {
                throw new ApplicationException(string.Format("The file {0} cannot be restored because Backup was not called", _originalFile.FullName));
            }
        }

        public void Delete()
        {
            // If we don't care if the file have been deleted or not
            if (_backupFile.Exists)
            {
                _backupFile.Delete();
            }
        }
    }
}

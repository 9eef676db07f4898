using System;
using System.DirectoryServices;

namespace LormeVexServer.Install.IIS6
{
    /// <summary>
    /// A class that backup a DirectoryEntry and sorts out tasks so that a rollback can set
    /// things back in place after a failed installation
    /// </summary>
    public class DirectoryEntryBackup : IDisposable
    {
        BackupOperation _backupOperation;
        DirectoryEntry _backupEntry = null;
        DirectoryEntry _writableEntry = null;
        string _originalName = null;
        bool _wasStopped = false;
        bool _disposed = false;

        /// <summary>
        /// The word used as prefix when backuping a resource
        /// </summary>
        public static string BackupPrefix
        {
            get
            {
                return "backup~";
            }            
        }

        /// <summary>
        /// Initializes an instance of the class
        /// </summary>
        /// <param name="directoryEntry">The object to backup</param>
        /// <param name="operation">The operation that is about to be done</param>
        public DirectoryEntryBackup(DirectoryEntry directoryEntry, BackupOperation operation)
        {
            if (directoryEntry == null)
            {
                throw new ArgumentException("The directoryEntry paramenter can't be null");
            }

            _backupOperation = operation;
            // Modify: a copy named with BackupPrefix is made beside the entry, and the original is
            // handed out for changes. Delete: the entry itself is renamed to the backup name.
            // Create: nothing is backed up, and rollback deletes the entry.
            switch (operation)
            {
                case BackupOperation.Modify:                    
                    CopyToBackup(directoryEntry);
                    break;
                case BackupOperation.Delete:
                    MoveToBackup(directoryEntry);
                    break; 
                case BackupOperation.Create:
                  _writableEntry = directoryEntry;
                  _backupEntry = null;
                break;
            }
        }

        private void CopyToBackup(DirectoryEntry directoryEntry)
        {
            _writableEntry = directoryEntry;
            _originalName = _writableEntry.Name;
            // For an entry named Site1 the copy is backup~Site1 under the same parent.
            _backupEntry = directoryEntry.CopyTo(directoryEntry.Parent, DirectoryEntryBackup.BackupPrefix + directoryEntry.Name);
            _backupEntry.CommitChanges();
        }

        private void MoveToBackup(DirectoryEntry directoryEntry)
        {
            // With this left null, the DirectoryEntry property returns null for a Delete, so
            // callers get nothing to change.
            _writableEntry = null;
            _backupEntry = directoryEntry;
            _originalName = _backupEntry.Name;

            // A started site is stopped before the rename. _wasStopped records this so that
            // rollback starts it again.
            if (_backupEntry.IsSite())
            {
                if (_backupEntry.IsStarted())
                {
                    _wasStopped = true;
                    _backupEntry.Stop();
                }
            }

            _backupEntry.MoveTo(directoryEntry.Parent, DirectoryEntryBackup.BackupPrefix + directoryEntry.Name);
            _backupEntry.CommitChanges();
        }

        /// <summary>
        /// The object that we may modify	
        /// </summary>		
        public DirectoryEntry DirectoryEntry
        {
            get
            {
                return _writableEntry;
            }
        }

        /// <summary>
        /// Rollback any changes set by the backup				
        /// </summary>
        public void Rollback()
        {
            switch (_backupOperation)
            {
                case BackupOperation.Modify:                    
                    DeleteBackup();
                    break;
                case BackupOperation.Delete:
                    RestoreFromBackup();
                    break;
                case BackupOperation.Create:                   
                    _writableEntry.DeleteTree();
                    break;
            }
        }

        private void DeleteBackup()
        {
            // Discards the changed entry and renames the untouched copy back to its original name.
            _writableEntry.DeleteTree();            
            _backupEntry.MoveTo(_backupEntry.Parent, _originalName);
            _backupEntry.CommitChanges();
        }

        private void RestoreFromBackup()
        {
            _backupEntry.MoveTo(_backupEntry.Parent, _originalName);
            _backupEntry.CommitChanges();

            // If the site was stopped when it was backed up, restart it
            if (_wasStopped)
            {
                _backupEntry.Start();
            }
        }

        /// <summary>
        /// Commit the removal of any backups set by the original modification
        /// </summary>
        public void Commit()
        {
            // For Create there is no backup, so Commit leaves the new entry in place. For Modify
            // and Delete the backup tree is removed.
            if (_backupEntry != null)
            {
                _backupEntry.DeleteTree();
            }
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Releases both handles. For Delete, the backup handle is the caller's
                    // original entry.
                    if (_backupEntry != null)
                    {
                        _backupEntry.Dispose();
                    }
                    if (_writableEntry != null)
                    {
                        _writableEntry.Dispose();
                    }
                    _disposed = true;
                }
            }
        }

        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DirectoryEntryBackup()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        #endregion
    }
}

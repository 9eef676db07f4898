using System;
using System.Collections.Generic;

namespace LormeVexServer.Install.IIS6
{
    /// <summary>
    /// Collects directory entry backups so that a group of changes can be rolled back or committed
    /// together.
    /// </summary>
    public class DirectoryEntryBackupList : IDisposable
    {
        private bool _disposed;
        private List<DirectoryEntryBackup>  _backupOperations = new List<DirectoryEntryBackup>();
                
        /// <summary>
        /// Add a new backup operation
        /// </summary>        
        public System.DirectoryServices.DirectoryEntry Add(System.DirectoryServices.DirectoryEntry entry, BackupOperation operation)
        {
            DirectoryEntryBackup backupOperation = new DirectoryEntryBackup(entry, operation);
            _backupOperations.Add(backupOperation);
            // Returns the entry the caller should change, which is null for a Delete operation.
            return backupOperation.DirectoryEntry;
        }

        /// <summary>
        /// Rollback all the operations
        /// </summary>
        public void Rollback()
        {
            // Undone newest first, so a later change is reverted before the earlier change it may
            // rest on.
            for (int i = _backupOperations.Count - 1; i >= 0 ; i--)
            {
                _backupOperations[i].Rollback();
            }
        }

        /// <summary>
        /// Commit all the modifications
        /// </summary>
        public void Commit()
        {
            foreach (var item in _backupOperations)
            {
                item.Commit();
            }
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Each backup releases its own directory entry handles.
                    foreach (var item in _backupOperations)
                    {
                        item.Dispose();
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

        ~DirectoryEntryBackupList()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        #endregion
    }
}

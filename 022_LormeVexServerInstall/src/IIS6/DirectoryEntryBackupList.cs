using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace LormeVexServer.Install.IIS6
{
    /// <summary>
    /// This class is here to allow multiple backups for an installation
    /// Could be used to check backups or similar more easily
    /// </summary>
    public class DirectoryEntryBackupList : IDisposable
    {
        /// <summary>
        /// Kept in the order the operations were added; Rollback walks it backwards.
        /// </summary>
        private List<DirectoryEntryBackup> _backupOperations = new List<DirectoryEntryBackup>();
        private bool _disposed = false;

        /// <summary>
        /// Adds a new operation for this collection of operations.
        /// </summary>
        /// <param name="entry">The Directory entry affected by this operation</param>
        /// <param name="operation">The operation made on this entry</param>
        /// <returns>Returns the directory entry writable for the particular operation</returns>
        public DirectoryEntry Add(DirectoryEntry entry, BackupOperation operation)
        {
            // The backup is made inside the constructor. If the constructor throws, nothing is
            // added to the list.
            DirectoryEntryBackup directoryEntryBackup = new DirectoryEntryBackup(entry, operation);
            _backupOperations.Add(directoryEntryBackup);
            return directoryEntryBackup.DirectoryEntry;
        }

        /// <summary>
        /// Rollback the possible changes in IIS
        /// </summary>
        public void Rollback()
        {
            // Reverse order undoes later operations first. For example, a node created under a
            // modified entry is removed before that entry is restored.
            for (int i = _backupOperations.Count - 1; i >= 0; i--)
            {
                _backupOperations[i].Rollback();
            }
        }

        /// <summary>
        /// Clean up any resources from the changes performed.
        /// </summary>
        public void Commit()
        {
            // Deletes every backup copy, so Rollback cannot restore anything afterwards.
            foreach (DirectoryEntryBackup backupOperation in _backupOperations)
            {
                backupOperation.Commit();
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Performs the proper Dispose operation possibly on all unframed resources
        /// </summary>
        /// <param name="disposing">Indicates if this is a user called dispose, false means the GC is performing a call</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Every backup and its entries are disposed here, so entries returned by Add
                    // must not be used afterwards.
                    foreach (DirectoryEntryBackup backupOperation in _backupOperations)
                    {
                        backupOperation.Dispose();
                    }

                    this._disposed = true;
                }
            }
        }

        /// <summary>
        /// Dispose method complient with the common dispose pattern
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Make sure the destructor call dispose as well to clean up possibly other unframed resources
        /// </summary>
        ~DirectoryEntryBackupList()
        {
            Dispose(false);
        }
        #endregion
    }
}

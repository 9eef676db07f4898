using System;
using System.DirectoryServices;

namespace LormeVexServer.Install.IIS6
{
    /// <summary>
    /// This object contains the writable entry used for a specific operation and 
    /// a read only copy of the existing entry to allow backup and rollback ability.
    /// </summary>
    /// <remarks>
    /// It is the responsibility of the developer to call the Dispose on this class
    /// when he is done using this class. This will properly clean up this backup object
    /// when the task is done.
    /// </remarks>
    public class DirectoryEntryBackup : IDisposable
    {
        /// <summary>
        /// The prefix applied to a copied entry with the existing name of the entry
        /// </summary>
        public static string BackupPrefix
        {
            // Backups sit under the same parent as the original with this prefix added, so an
            // entry named "1" is backed up as "backup~1".
            get { return "backup~"; }
        }
        #region private vars
        /// <summary>
        /// Fixed at construction and decides which branch Rollback takes.
        /// </summary>
        private BackupOperation _backupOperation;

        /// <summary>
        /// The read only copy of the existing entry
        /// Used in case we need to perform a rollback
        /// </summary>
        private DirectoryEntry _backupEntry;
       
        /// <summary>
        /// Is used in the modify, delete and Create operations and contains the entry "desired".
        /// In the modify case this is the only point where we have a writtable entry for the current object
        /// In the Delete we should MoveTo this entry when done.
        /// In the Create case we should MoveTo this entry to the wanted location.
        /// </summary>
        private DirectoryEntry _writableEntry;

        /// <summary>
        /// Stores the original name of the object we are currently in posession of
        /// See also _backupEntry.
        /// </summary>
        private string _originalName;
        /// <summary>
        /// Set only by an explicit Dispose, so the entries are disposed at most once.
        /// </summary>
        private bool _disposed = false;
        #endregion

        #region Ctor and Dtor
        /// <summary>
        /// Creates a writable copy of directoryEntry and providing backup and rollback.
        /// </summary>
        /// <param name="directoryEntry"></param>
        /// <param name="operation"></param>
        /// <remarks>
        /// It is the responsibility of the developer to call the Dispose on this class
        /// when he is done using this class. This will properly clean up this backup object
        /// when the task is done.
        /// </remarks>
        public DirectoryEntryBackup(DirectoryEntry directoryEntry, BackupOperation operation)
        {
            // Checked before the switch, so nothing in the directory is touched when the entry is
            // null.
            if (directoryEntry == null)
            {
                throw new ArgumentException("The directoryEntry paramenter can't be null");
            }

            _backupOperation = operation;
            switch (operation)
            {
                // Modify edits the live entry in place and keeps a committed copy beside it for
                // Rollback.
                case BackupOperation.Modify:
                    // As we are setting the writtable entry we assume that the caller 
                    // is planning to do modify operations on this entry.
                    // which might be not be true, we might be adding another directory node under it
                    _writableEntry = directoryEntry;

                    // store the original name in a readonly field
                    _originalName = _writableEntry.Name;

                    // Copy the DirectoryEntry under the same parent with a backup name.
                    _backupEntry = directoryEntry.CopyTo(directoryEntry.Parent, BackupPrefix + directoryEntry.Name);
                    // The copy is committed now so that it exists before the caller starts
                    // changing the original.
                    _backupEntry.CommitChanges();
                    break;

                // Delete renames the entry aside instead of removing it. Commit removes it for
                // good and Rollback renames it back. DirectoryEntry returns null for this
                // operation.
                case BackupOperation.Delete:
                    // No reason to keep a writable entry here, we want to removed the object
                    _writableEntry = null;
                    _backupEntry = directoryEntry;
                    _originalName = _backupEntry.Name;

                    // If the entry is a site we want to ensure that we stop it before removing it
                    // If not, nasty dialogs appear in IIS
                    if (_backupEntry.IsSite())
                    {
                        _backupEntry.Stop();
                    }
                    // The site is stopped before this rename.
                    _backupEntry.MoveTo(directoryEntry.Parent, BackupPrefix + directoryEntry.Name);
                    _backupEntry.CommitChanges();
                    break;

                // Create has nothing to restore. Rollback deletes the whole tree under the
                // writable entry and Commit leaves it in place.
                case BackupOperation.Create:
                    _writableEntry = directoryEntry;
                    _backupEntry = null;
                    break;
                default:
                    // Ignore any unknown operation.
                    break;
            }

            
        }
        #endregion

        /// <summary>
        /// Returns the writable directoryentry to be used in the current operation.
        /// </summary>
        public DirectoryEntry DirectoryEntry
        {
            // Null for Delete and for unknown operations.
            get { return _writableEntry; }
        }

        /// <summary>
        /// Will reset changes done to the current operation and undo them.
        /// </summary>
        /// <remarks>
        /// In modify it will delete the node in the writable entry, move the backup entry to
        /// the original position in the directory structure and rename it to the original name
        /// before the backup.
        /// In delete it will move the backupentry back to its original position and restore its naming.
        /// In create it will remove the writableentry and all childnodes.
        /// </remarks>
        public void Rollback()
        {
            switch (_backupOperation)
            {
                case BackupOperation.Modify:
                    // The changed entry is removed first so the backup can take back the original
                    // name under the same parent.
                    _writableEntry.DeleteTree();

                    _backupEntry.MoveTo(_backupEntry.Parent, _originalName);
                    _backupEntry.CommitChanges();
                    break;
                case BackupOperation.Delete:
                    _backupEntry.MoveTo(_backupEntry.Parent, _originalName);
                    _backupEntry.CommitChanges();
                    break;
                case BackupOperation.Create:
                    _writableEntry.DeleteTree();
                    break;
                default:
                    // Ignore any unknown operation.
                    break;
            }
        }

        /// <summary>
        /// Commits the changes made to the directory tree. 
        /// </summary>
        /// <remarks>
        /// Basically it removes the backup copy of the directory.
        /// </remarks>
        public void Commit()
        {
            // Null for Create, so a created entry is kept.
            if (_backupEntry != null)
            {
                _backupEntry.DeleteTree();
            }
        }

        #region Dispose implementation
        /// <summary>
        /// Performs the proper Dispose operation possibly on all unframed resources
        /// </summary>
        /// <param name="disposing">Indicates if this is a user called dispose, false means the GC is performing a call</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                // Only an explicit Dispose releases the entries. The finalizer path does nothing
                // and leaves _disposed false.
                if (disposing)
                {
                    if (_backupEntry != null)
                    {
                        this._backupEntry.Dispose();
                    }

                    if (_writableEntry != null)
                    {
                        _writableEntry.Dispose();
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
        ~DirectoryEntryBackup()
        {
            // Passes false, so the finalizer never touches the DirectoryEntry objects, which may
            // already have been finalized.
            Dispose(false);
        }
        #endregion
    }
}

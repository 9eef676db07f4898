namespace LormeVexServer.Install
{
    using System;
    using System.Collections.Generic;
    using System.Configuration.Install;
    using System.Data;

    using LormeVexServer.Install.UI.Installers;

    /// <summary>
    /// This is the main class of the install library. The class is both system wide per instance id and per thread singleton:
    /// access methods can only be called from one one thread per unique instance id.
    /// </summary>
    public class InstallationManager
    {
        /// <summary>
        /// Registry of live managers keyed by instance id; every read and write goes through the
        /// lock on the key collection's SyncRoot, shared by Create and the finalizer.
        /// </summary>
        private static Dictionary<Guid, InstallationManager> _managers = new Dictionary<Guid, InstallationManager>();

        private Guid _instanceId;
        private Dictionary<String, IDbConnection> _dbConnections = new Dictionary<String, IDbConnection>();
        private Dictionary<String, IDbTransaction> _dbTransactions = new Dictionary<String, IDbTransaction>();
        private Dictionary<String, Object> _stateBag = new Dictionary<String, Object>();

        private String _currentProgressActivity = Properties.Resources.DefaultProgressActivity;
        private String _currentProgressStatus = Properties.Resources.DefaultProgressStatus;
        private Int32 _currentPercentComplete = 0;
        private TransactedInstaller _bulkInstaller = null;

        private InstallationManager(Guid instanceId)
        {
            this._instanceId = instanceId;
        }

        /// <summary>
        /// The static dictionary keeps a strong reference to every manager it holds, so this
        /// finalizer cannot run for a manager still registered under its id.
        /// </summary>
        ~InstallationManager()
        {
            lock (((System.Collections.ICollection)_managers.Keys).SyncRoot)
            {
                _managers.Remove(this._instanceId);
            }
        }

        /// <summary>
        /// Factory method that creates an installationmanager instance with a new instance id.
        /// This is thread safe, but if more than one thread uses the same Instance ID the thread must handle concurrency issues.
        /// </summary>
        /// <returns>New InstallationManager</returns>
        public static InstallationManager Create()
        {
            return Create(Guid.NewGuid());
        }

        /// <summary>
        /// Factory method that creates an installationmanager instance, or returns one already created with that instance id.
        /// This is thread safe, but if more than one thread uses the same Instance ID the thread must handle concurrency issues.
        /// </summary>
        /// <returns>New or stored InstallationManager</returns>
        public static InstallationManager Create(Guid instanceId)
        {
            // Lookup and insert happen under one lock so two threads asking for the same new id
            // get the same instance rather than two.
            lock (((System.Collections.ICollection)_managers.Keys).SyncRoot)
            {
                InstallationManager current = null;
                if (_managers.ContainsKey(instanceId))
                {
                    current = _managers[instanceId];
                }
                else
                {
                    current = new InstallationManager(instanceId);
                    _managers[instanceId] = current;
                }
                return current;
            }
        }


        #region Events

        public event EventHandler<ProgressEventArgs> ProgressWritten;
        public event EventHandler<ProgressStatusEventArgs> ProgressStatusUpdated;

        #endregion

        #region Bulk install
        /// <summary>
        /// Starts a bulk installation operation. All installation operations within the bulk are put in a queue and run when CommitBulkInstall is called.
        /// This is to prevent installer code from being run before all installation operations are completed, for example when a SQL server login is created an operation is
        /// registered to remove it if the install fails. Since the operation is registered when the script code runs the login will be removed if a later installation
        /// operation fails.
        /// </summary>
        public void BeginBulkInstall()
        {
            // Bulk installs do not nest: a second Begin before Commit or Abort throws instead of
            // discarding the queued installers.
            if (_bulkInstaller != null)
            {
                throw new ApplicationException("A bulk installation has already been started. Call CommitBulkInstall or RollbackBulkInstall before calling BeginBulkInstall again");
            }

            _bulkInstaller = new TransactedInstaller();
        }

        /// <summary>
        /// Commits a bulk installation operation. The installation manager will then run all installers registered since the bulk installation was started.
        /// </summary>
        public void CommitBulkInstall()
        {
            if (_bulkInstaller == null)
            {
                throw new ApplicationException("A bulk installation has not been started");
            }

            // DoInstall clears the bulk installer before running it, so after Commit IsBulkInstall
            // is false even if an installer throws.
            this.DoInstall();
        }

        /// <summary>
        /// Discards a bulk installation. Operations registered on the bulk are all ignored.
        /// Operations already performed in code within the bulk are not rolled back, for example, created files remain.
        /// </summary>
        public void AbortBulkInstall()
        {
            if (_bulkInstaller == null)
            {
                throw new ApplicationException("A bulk installation has not been started");
            }

            // Only the queue is dropped; connections, transactions and state bag entries gathered
            // so far stay open until the next DoInstall disposes them.
            this._bulkInstaller = null;
        }
        #endregion

        #region Action properties
        /// <summary>
        /// Connections to any databases that are changed are stored here for later use
        /// </summary>
        public IDictionary<String, IDbConnection> DbConnections
        {
            get { return this._dbConnections; }
        }

        /// <summary>
        /// If a database transaction is started against a connection it is stored here.
        /// </summary>
        public Dictionary<String, IDbTransaction> DbTransactions
        {
            get { return this._dbTransactions; }
        }

        /// <summary>
        /// A state bag that can be used to store values used while installing
        /// </summary>
        public IDictionary<String, Object> StateBag
        {
            get { return this._stateBag; }
        }

        /// <summary>
        /// Returns true while a bulk installation is in progress
        /// </summary>
        public bool IsBulkInstall
        {
            get { return this._bulkInstaller != null; }
        }
        #endregion

        #region Actions
        /// <summary>
        /// Installs an Installer instance. Within a bulk installation the installer is queued until the bulk is committed, otherwise it is run directly and an exception is thrown if the install fails.
        /// </summary>
        /// <param name="installer"></param>
        public void Install(Installer installer)
        {
            // Inside a bulk the installer is only queued; nothing runs until CommitBulkInstall.
            if (_bulkInstaller != null)
            {
                _bulkInstaller.Installers.Add(installer);
                return;
            }
            else
            {
                // Outside a bulk a one-off TransactedInstaller is used so a single installer still
                // gets the same commit, rollback and cleanup path as a bulk.
                _bulkInstaller = new TransactedInstaller();
                _bulkInstaller.Installers.Add(installer);
                this.DoInstall();
            }
        }

        /// <summary>
        /// Writes progress through the ProgressWritten event.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="message"></param>
        public void WriteProgress(ProgressType type, String message)
        {
            if (this.ProgressWritten != null)
            {
                ProgressEventArgs e = new ProgressEventArgs(type, message, null);
                this.ProgressWritten(this, e);
            }
        }

        /// <summary>
        /// Writes an exception through the ProgressWritten event as an error message.
        /// </summary>
        /// <param name="ex">Associated exception</param>
        /// <param name="message">English error message</param>
        public void WriteProgress(System.Exception ex, String message)
        {
            if (this.ProgressWritten != null)
            {
                ProgressEventArgs e = new ProgressEventArgs(ProgressType.Error, message, ex);
                this.ProgressWritten(this, e);
            }
        }

        /// <summary>
        /// Updates the current progress status updated through the ProgressStatusUpdated event. A null value for a specific parameter means the old value is kept.
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="status"></param>
        /// <param name="mode"></param>
        public void UpdateProgressStatus(String activity, String status, WriteMode mode)
        {
            // When queued, the status change happens when the installer runs during commit,
            // keeping progress text in step with the work actually being done. Outside a bulk the
            // change is applied at once whatever the mode.
            if (mode == WriteMode.StoreForNextInstall && this.IsBulkInstall)
            {
                SetProgressStatusInstaller installer = new SetProgressStatusInstaller(this);
                installer.Activity = activity;
                installer.Status = status;
                this.Install(installer);
            }
            else
            {
                // Null or empty keeps the previous value, so callers can change only the activity
                // or only the status.
                if (!String.IsNullOrEmpty(activity))
                {
                    this._currentProgressActivity = activity;
                }
                if (!String.IsNullOrEmpty(status))
                {
                    this._currentProgressStatus = status;
                }

                if (this.ProgressStatusUpdated != null)
                {
                    ProgressStatusEventArgs e = new ProgressStatusEventArgs(_currentProgressActivity, _currentProgressStatus, _currentPercentComplete);
                    this.ProgressStatusUpdated(this, e);
                }
            }
        }

        /// <summary>
        /// Method to increase the percent complete event value
        /// </summary>
        /// <param name="percent"></param>
        /// <param name="mode"></param>
        public void AddProgressPercentComplete(Int32 percent, WriteMode mode)
        {
            // Each call adds at most 100; the running total is what wraps, not the argument.
            if (percent < 0 || percent > 100)
            {
                throw new ApplicationException("Invalid value for parameter percentComplete. Values 0 to 100 are valid.");
            }

            if (mode == WriteMode.StoreForNextInstall && this.IsBulkInstall)
            {
                AddProgressPercentCompleteInstaller installer = new AddProgressPercentCompleteInstaller(this);
                installer.Percent = percent;
                this.Install(installer);
            }
            else
            {
                this._currentPercentComplete += percent;
                // Totals over 100 wrap rather than clamp: 80 + 30 = 110 becomes 10. A total of
                // exactly 100 stays 100, but 90 + 20 wraps to 10.
                if (this._currentPercentComplete > 100)
                {
                    this._currentPercentComplete = this._currentPercentComplete % 100;
                }

                if (this.ProgressStatusUpdated != null)
                {
                    ProgressStatusEventArgs e = new ProgressStatusEventArgs(_currentProgressActivity, _currentProgressStatus, _currentPercentComplete);
                    this.ProgressStatusUpdated(this, e);
                }
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Runs the pending bulk installer, then commits database transactions on success or rolls
        /// them back on failure; connections, transactions and the state bag are always disposed
        /// afterwards.
        /// </summary>
        private void DoInstall()
        {
            Installer installer = _bulkInstaller;

            // Make sure the installer is set to null before running the installer so that it doesn't call the InstallationManager for install
            _bulkInstaller = null;

            try
            {
                installer.Install(new System.Collections.Hashtable());
                // Database transactions are committed only after every installer has succeeded, so
                // a failure in any later step still rolls back earlier SQL work.
                DisposeDbTransactions(TransactionAction.Commit);
            }
            catch (Exception ex)
            {
                this.WriteProgress(ProgressType.Error, ex.ToString());

                // A rollback failure is swallowed so the original install exception is the one
                // rethrown.
                try
                {
                    DisposeDbTransactions(TransactionAction.Rollback);
                }
                catch
                {
                    // Skip error since the real error is more important
                }

                if (ex.InnerException != null)
                {
                    // Since external installers are called by the many wrapper installers, which all wrap there exceptions, let the real exception be visible
                    throw ex.InnerException;
                }
                else
                {
                    // Rethrowing with "throw ex" resets the stack trace to this method; the text
                    // logged above keeps the original trace.
                    throw ex;
                }
            }
            finally
            {
                // After Commit or Rollback the dictionary is already empty, so this only disposes
                // transactions left over when the commit itself threw.
                DisposeDbTransactions(TransactionAction.None);
                DisposeDbConnections();
                DisposeStateBag();
            }
        }

        private void DisposeDbTransactions(TransactionAction action)
        {
            foreach (IDbTransaction transaction in _dbTransactions.Values)
            {
                switch (action)
                {
                    case TransactionAction.Commit:
                        transaction.Commit();
                        break;
                    case TransactionAction.Rollback:
                        transaction.Rollback();
                        break;
                }

                transaction.Dispose();
            }
            // Cleared so a later install on the same manager does not commit or dispose these
            // again.
            _dbTransactions.Clear();
        }

        private void DisposeDbConnections()
        {
            foreach (IDbConnection connection in _dbConnections.Values)
            {
                connection.Close();
                connection.Dispose();
            }
            _dbConnections.Clear();
        }

        private void DisposeStateBag()
        {
            // Only IDisposable values are disposed; all entries are removed either way, so state
            // does not carry over into the next install.
            foreach (Object bag in _stateBag.Values)
            {
                IDisposable disposable = bag as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            this._stateBag.Clear();
        }

        private enum TransactionAction
        {
            /// <summary>
            /// None disposes without committing or rolling back.
            /// </summary>
            None,
            Commit,
            Rollback
        }
        #endregion
    }

    /// <summary>
    /// Event arguments object for the ProgressWritten event.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        private String _message;
        private ProgressType _type;
        private Exception _ex;

        /// <summary>
        /// Creates a new ProgressEventArgs instance
        /// </summary>
        /// <param name="type">Type of message</param>
        /// <param name="message">Message, suggested in English</param>
        /// <param name="ex">Exception associated with the message, may be null</param>
        public ProgressEventArgs(ProgressType type, String message, Exception ex)
        {
            this._type = type;
            this._message = message;
            this._ex = ex;
        }

        /// <summary>
        /// Message type in relation to the current activity
        /// </summary>
        public ProgressType Type
        {
            get { return this._type; }
        }
        /// <summary>
        /// English suggested text of the message, should be shown to the end user.
        /// </summary>
        public String Message
        {
            get { return this._message; }
        }

        /// <summary>
        /// Exception associated with this event, may be null
        /// </summary>
        public Exception Exception
        {
            get { return this._ex; }
        }
    }

    /// <summary>
    /// Event arguments object for the ProgressStatusUpdated event.
    /// </summary>
    public class ProgressStatusEventArgs : EventArgs
    {
        private String _activity;
        private String _status;
        private Int32 _percentComplete;

        /// <summary>
        /// Creates a new ProgressStatusEventArgs instance
        /// </summary>
        /// <param name="activity">The top level activity Installing packages {0}</param>
        /// <param name="status">The current operator, Copying files</param>
        /// <param name="percentComplete">Percentage level 0-100 of the process progress</param>
        public ProgressStatusEventArgs(String activity, String status, Int32 percentComplete)
        {
            this._activity = activity;
            this._status = status;
            this._percentComplete = percentComplete;
        }

        /// <summary>
        /// The top level activity Installing packages {0}
        /// </summary>
        public String Activity
        {
            get { return this._activity; }
        }

        /// <summary>
        /// The current operator, Copying files
        /// </summary>
        public String Status
        {
            get { return this._status; }
        }

        /// <summary>
        /// Percentage level 0-100 of the process progress
        /// </summary>
        public Int32 PercentComplete
        {
            get { return this._percentComplete; }
        }
    }
}

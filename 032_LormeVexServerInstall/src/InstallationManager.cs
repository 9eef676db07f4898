using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Transactions;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Installers;
using LormeVexServer.Install.Properties;


namespace LormeVexServer.Install
{
	/// <summary>Provides methods for handling resources and transactional installation steps that spans multiple <see cref="Installer"/> instances.</summary>
	public class InstallationManager : IDisposable, IProgressReporter
	{		
		/// <summary>The installation have finished, a commit action should be performed if a shared transaction is used.</summary>
		private enum TransactionAction { None, Commit, Rollback };

		private static TraceSource _traceSource = new TraceSource("LormeVexServer.Install.Common");
		/// <summary>
		/// Registry of live managers keyed by instance id. Create hands back the existing manager
		/// for a known id, and Dispose removes the entry, so a later Create with that id gets a new
		/// manager.
		/// </summary>
		private static Dictionary<Guid, InstallationManager> _managers = new Dictionary<Guid, InstallationManager>();

		private Guid _instanceId;
		private string _currentProgressActivity;
		private string _currentProgressStatus;
		private int _currentPercentComplete;
		private List<Installer> _transactedInstallers;
		private Dictionary<Installer, System.Collections.Hashtable> _stateSavers;
		private bool _disposed;
		private TransactionScope _transactionScope;
		private EventHandler<ProgressEventArgs> ProgressWrittenEvent;
		private EventHandler<ProgressStatusEventArgs> ProgressStatusUpdatedEvent;

		/// <summary>Instantiates an InstallationManager with a new identifier.
		/// The instance should be disposed with the Dispose method.</summary>
		/// <returns>Returns an InstallationManager instance</returns>
		public static InstallationManager Create()
		{
			return Create(Guid.NewGuid());
		}

		/// <summary>Instantiates an InstallationManager with the specified id</summary>
		/// <param name="instanceId">The identifier associated with the created <see cref="InstallationManager"/> instance.</param>
		/// <returns>Returns an <see cref="InstallationManager"/> instance.</returns>
		public static InstallationManager Create(Guid instanceId)
		{
			// The lookup and the insert run under one lock, so two callers with the same new id
			// cannot each create a manager.
			lock (((ICollection) _managers.Keys).SyncRoot)
			{
				InstallationManager manager = null;
				if (_managers.ContainsKey(instanceId))
				{
					manager = _managers[instanceId];
				}
				else
				{
					manager = new InstallationManager(instanceId);
					_managers[instanceId] = manager;
				}
				return manager;
			}
		}

		/// <summary>Gets the database connections added by the installers during the installation process.</summary>
		/// <value>A dictionary of <see cref="IDbConnection"/> objects.</value>
		public IDictionary<string, IDbConnection> DbConnections
		{
			get { return _dbConnections; }
		}

		/// <summary>Gets or sets a System.Transaction.Transaction instance read from the current ambient transaction establisted with TransactionScope.</summary>
		public Transaction SharedTransaction { get; set; }

		/// <summary>Gets the database transactions added by the installers during the installation process.</summary>
		/// <value>A dictionary of <see cref="IDbTransaction"/> objects</value>
		public Dictionary<string, IDbTransaction> DbTransactions
		{
			get { return _dbTransactions; }
		}

		private Dictionary<string, IDbConnection> _dbConnections = new Dictionary<string, IDbConnection>();
		private Dictionary<string, IDbTransaction> _dbTransactions = new Dictionary<string, IDbTransaction>();		

		/// <summary>Gets the bag where installers may store arbitrary objects during the installation process.</summary>
		/// <value>A name/object dictionary.</value>
		public IDictionary<string, object> StateBag
		{
			get { return _stateBag; }
		}

		private Dictionary<string, object> _stateBag = new Dictionary<string, object>();

		private InstallationManager(Guid instanceId)
		{
			_instanceId = instanceId;
			_currentProgressActivity = Resources.DefaultProgressActivity;
			_currentProgressStatus = Resources.DefaultProgressStatus;
		}

		/// <summary>Starts a bulk installation. A bulk installation spans multiple <see cref="Installer"/> instances and will support rollback and commit actions.</summary>
		public void BeginBulkInstall()
		{
			BeginBulkInstall(false, false);
		}

		/// <summary>
		/// Starts a bulk installation. A bulk installation spans multiple <see cref="Installer"/> instances and will support rollback and commit actions.
		/// </summary>
		/// <param name="supportDistributedTransaction">Indicates whether the installation should be managed as a System.Transactions.TransactionScope</param>
		/// <param name="startMSDTC">Indicates whether Microsoft Distributed Transaction Coordinator (MSDTC) should be started as a part of bulk installation. See http://msdn.microsoft.com/en-us/library/ms684256(VS.85).aspx</param>
		public void BeginBulkInstall(bool supportDistributedTransaction, bool startMSDTC)
		{
			// A scope is created only once per manager. Its ambient transaction is kept in
			// SharedTransaction so installers can enlist in it. TimeSpan.MaxValue asks for the
			// longest possible scope timeout.
			if (supportDistributedTransaction && _transactionScope == null)
			{
				_transactionScope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue);
				SharedTransaction = Transaction.Current;
			}

			// Only one bulk install may run at a time. CommitBulkInstall and RollbackBulkInstall
			// set the list back to null, which allows a new start.
			if (_transactedInstallers != null)
				throw new ApplicationException("A bulk installation has already been started. Call CommitBulkInstall or RollbackBulkInstall before calling BeginBulkInstall again");

			_transactedInstallers = new List<Installer>();
			_stateSavers = new Dictionary<Installer, System.Collections.Hashtable>();
			WriteProgress(ProgressType.Verbose, Resources.TransactedInstallStarted);


			//This step needs to be done prior to executing any sql installers that called back into the database and 
			//operated on the same rows as modified with the same connection as created before the MSDTC (Transaction scope) was started.
			if (startMSDTC)
			{
				// This goes through Install, so it is tracked as the first installer of this bulk
				// install and is committed or rolled back with the others.
				Install(new StartMSDTCInstaller());
			}

		}

		/// <summary>Commits a running bulk installation, which invokes the Commit methods of all installers involved in the installation.</summary>
		public void CommitBulkInstall()
		{
			if (_transactedInstallers == null)
				throw new ApplicationException("A bulk installation has not been started");

			WriteProgress(ProgressType.Verbose, Resources.EnteringCommitPhase);
			// Installers commit first. Then shared database transactions commit, connections
			// close, state bag objects are disposed, and the TransactionScope is completed last.
			NotifyCleanupBegin(false);

			foreach (Installer installer in _transactedInstallers)
			{
				// A failing Commit is only reported. The remaining installers still commit, and
				// the bulk install still ends as committed.
				try
				{
					var saveState = _stateSavers[installer];
					installer.Commit(saveState);
				}
				catch (Exception ex)
				{
					WriteProgress(ex, Resources.ErrorDuringCommitPhase);
					WriteProgress(ex, ex.ToString());
				}
			}		

			// Each dispose helper catches and traces its own failures through Try, so cleanup
			// always runs to the end.
			DisposeDbTransactions(TransactionAction.Commit);
			DisposeDbConnections();
			DisposeStateBag();			
			DisposeTransactionScope(TransactionAction.Commit);
				
			NotifyCleanupCompleted(false);
			// Setting these to null makes IsBulkInstall false and lets BeginBulkInstall run again.
			_transactedInstallers = null;
			_stateSavers = null;

			WriteProgress(ProgressType.Verbose, Resources.Committed);
		}

		/// <summary>Rolls back a running bulk installation, which invokes the Rollback methods of all installers involved in the installation.</summary>
		public void RollbackBulkInstall()
		{
			if (_transactedInstallers == null)
				throw new ApplicationException("A bulk installation has not been started");

			// Progress handlers run inside Try here, so a throwing handler cannot stop the
			// rollback.
			Try(delegate { WriteProgress(ProgressType.Warning, Resources.ErrorOccuredDoingRollback); },
				"Failed to write progress in rollback");

			NotifyCleanupBegin(true);

			// Installers are rolled back in reverse order of installation, so later steps are
			// undone before the steps they were built on. A failure is reported, and the loop goes
			// on with the next installer.
			for (int i = _transactedInstallers.Count - 1; i >= 0; i--)
			{
				try
				{
					var installer = _transactedInstallers[i];
					System.Collections.Hashtable savedState = _stateSavers[installer];
					installer.Rollback(savedState);
				}
				catch (Exception ex)
				{
					WriteProgress(ex, Resources.ErrorDuringRollbackPhase);
					WriteProgress(ex, ex.ToString());
				}
			}

			// The scope gets no Complete call here, so disposing it rolls back the ambient
			// transaction.
			DisposeDbTransactions(TransactionAction.Rollback);
			DisposeDbConnections();
			DisposeStateBag();
			DisposeTransactionScope(TransactionAction.Rollback);	
			
			NotifyCleanupCompleted(true);
			_transactedInstallers = null;
			_stateSavers = null;

			Try(delegate { WriteProgress(ProgressType.Warning, Resources.RolledBack); }, 
				"Failed to write progress in rollback");
		}

		/// <summary>Invokes the Install method of a specified <see cref="Installer"/> and tracks its state.		
		/// </summary>
		/// <remarks>This method should be used when installation actions needs to spans more than one <see cref="Installer"/>.
		/// Actions are treated as a single transaction that can be rollbacked if an installation error occur.
		/// If Install is called without a bulk installation already has started a new bulk installation is automatically
		/// started and committed if the installation succeed.
		/// </remarks>
		/// <param name="installer">An installer</param>
		public void Install(Installer installer)
		{			
			// When no bulk install is running, this call starts one and commits it itself once
			// this installer succeeds.
			bool isBulkInstall = false;
			if (_transactedInstallers == null)
			{
				isBulkInstall = true;				
				BeginBulkInstall(false, false);
			}
			// The installer is added before its Install runs, so a failing installer is also given
			// a Rollback call.
			_transactedInstallers.Add(installer);

			try
			{
				// state associated with this installer
				var savedState = new System.Collections.Hashtable();
				_stateSavers[installer] = savedState;

				installer.Install(savedState);
				if (isBulkInstall)
				{
					CommitBulkInstall();
				}
			}
			catch (Exception ex)
			{
				// Any failure rolls back the whole bulk install and ends it, including installers
				// added by earlier Install calls. An inner exception is thrown in place of its
				// wrapper, so callers see the underlying error.
				RollbackBulkInstall();
				if (ex.InnerException != null)
					throw ex.InnerException;
				throw;
			}
		}
		
		/// <summary>Executes an external applicaion and waits for its exit</summary>
		/// <param name="appPath">Path to the executable file. On 64-bit operating systems 32- or 64-bit applications will have different process.</param>
		/// <param name="args">Optional arguments to pass to the executable file.</param>
		/// <param name="waitForExitMilliSeconds">Specify how long to wait for the process to exit. 
		/// Specifying Timeout.Infinite will wait indefinitely. Specifying 0 will not wait and 
		/// check the exitcode after the specified number of milliseconds. 
		/// If the wait request times out, because the the process does not exit or if exit code
		/// is not set, an error is thrown.
		/// </param>
		/// <param name="throwOnNonNullExitCode">An ApplicationException is thrown if true and exitcode is not zero</param>
		/// <returns>The exit code of the operation</returns>
		public int ExecuteProcess(string appPath, string args, int waitForExitMilliSeconds, bool throwOnNonNullExitCode)
		{
			var installer = new ExecuteProcessInstaller(appPath, args, waitForExitMilliSeconds, throwOnNonNullExitCode);
			Install(installer);

			// ExitCode is only read after Install returns. If the installer throws, the exception
			// propagates and no code is returned.
			return installer.ExitCode;
		}

		/// <summary>Writes an message</summary>
		/// <param name="type">The severity level of the message</param>
		/// <param name="message">The message</param>
		public void WriteProgress(ProgressType type, string message)
		{
			// With no subscribers the message is dropped.
			if (ProgressWrittenEvent != null)
			{
				ProgressWrittenEvent(this, new ProgressEventArgs(type, message, null));
			}
		}

		/// <summary>Writes an error message with exception details</summary>
		/// <param name="ex">The exception</param>
		/// <param name="message">Message to present</param>
		public void WriteProgress(Exception ex, string message)
		{
			if (ProgressWrittenEvent != null)
			{
				ProgressWrittenEvent(this, new ProgressEventArgs(ProgressType.Error, message, ex));
			}
		}

		/// <summary>Updates the activity and status string of current progress.</summary>
		/// <param name="activity">Current installation activity (generic)</param>
		/// <param name="status">Current installation status (specific)</param>
		public void UpdateProgressStatus(string activity, string status)
		{
			// Make sure any UI controls are not emptied when calling this method
			if (!String.IsNullOrEmpty(activity))
			{
				_currentProgressActivity = activity;
			}

			if (!String.IsNullOrEmpty(status))
			{
				_currentProgressStatus = status;
			}

			if (ProgressStatusUpdatedEvent != null)
			{
				ProgressStatusUpdatedEvent(this,
				                           new ProgressStatusEventArgs(_currentProgressActivity, _currentProgressStatus,
				                                                       _currentPercentComplete));
			}
		}

		/// <summary>Adds a percent value to the current progress status</summary>
		/// <param name="percent">The value that is added</param>
		/// <remarks>
		/// 100% means the current activity is completted and sub sequent activity will start
		/// with 0%. To indicate overall progress use this function.
		/// </remarks>
		public void AddProgressPercentComplete(int percent)
		{
			// Each call adds 0 to 100 to the running total.
			if (percent < 0 || percent > 100)
			{
				throw new ApplicationException(
					"Invalid value for parameter percentComplete. Values 0 to 100 are valid.");
			}
			_currentPercentComplete += percent;
			// Only totals above 100 wrap. For example, 80 + 30 = 110 becomes 10, and 100 + 100 =
			// 200 becomes 0, while exactly 100 stays 100.
			if (_currentPercentComplete > 100)
			{
				_currentPercentComplete = _currentPercentComplete % 100;
			}

			if (ProgressStatusUpdatedEvent != null)
			{
				ProgressStatusUpdatedEvent(this,
				                           new ProgressStatusEventArgs(_currentProgressActivity, _currentProgressStatus,
				                                                       _currentPercentComplete));
			}
		}

		/// <summary>Raised whenever an installer writes a message.</summary>
		public event EventHandler<ProgressEventArgs> ProgressWritten
		{
			// The synchronized add and remove lock on the instance, so concurrent subscriptions do
			// not lose handlers.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { ProgressWrittenEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { ProgressWrittenEvent -= value; }
		}

		/// <summary>Raised whenever progress status has been updated</summary>
		public event EventHandler<ProgressStatusEventArgs> ProgressStatusUpdated
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { ProgressStatusUpdatedEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { ProgressStatusUpdatedEvent -= value; }
		}

		/// <summary>Gets a value indicating whether there is an ongoing bulk installation that was started with BeginBulkInstall.</summary>
		public bool IsBulkInstall
		{
			get { return _transactedInstallers != null; }
		}

		/// <summary>
		/// The finalizer calls Dispose(false), which only removes the registry entry and skips
		/// rollback and resource cleanup.
		/// </summary>
		~InstallationManager()
		{
			Dispose(false);
		}

		private void NotifyCleanupBegin(bool isAborting)
		{
			// Only installers that implement ICompleteInstallation are notified. isAborting is
			// true on rollback.
			foreach (var item in _transactedInstallers.OfType<ICompleteInstallation>())
			{
				item.Completing(isAborting);
			}
		}

		private void NotifyCleanupCompleted(bool wasAborted)
		{
			foreach (var item in _transactedInstallers.OfType<ICompleteInstallation>())
			{
				item.Completed(wasAborted);
			}
		}

		private void DisposeTransactionScope(TransactionAction action)
		{
			if (_transactionScope != null)
			{
				if (action == TransactionAction.Commit)
				{
					// The scope is completed only on commit. Disposing it without Complete rolls
					// back the ambient transaction.
					Try(() => _transactionScope.Complete(), "Failed to complete TransactionScope");
				}

				Try(() => _transactionScope.Dispose(), "Failed to dispose TransactionScope");

				// Clearing the field lets a later bulk install with distributed transaction
				// support create a fresh scope.
				_transactionScope = null;
			}
		}

		private void DisposeDbTransactions(TransactionAction action)
		{
			foreach (IDbTransaction tran in _dbTransactions.Values)
			{
				// TransactionAction.None neither commits nor rolls back. The transaction is only
				// disposed.
				switch (action)
				{
					case TransactionAction.Commit:
						Try(() => tran.Commit(), "Failed to commit database transaction");
						break;
					case TransactionAction.Rollback:
						Try(() => tran.Rollback(), "Failed to rollback database transaction");
						break;

				}

				Try(() => tran.Dispose(), "Failed to dispose database transaction");
			}

			// The collections are emptied, so the same manager can run another bulk install.
			_dbTransactions.Clear();

		}

		private void DisposeDbConnections()
		{
			foreach (IDbConnection conn in _dbConnections.Values)
			{
				Try(() => conn.Close(), "Failed to close database transaction");
				Try(() => conn.Dispose(), "Failed to dispose database transaction");
			}

			_dbConnections.Clear();

		}

		private void DisposeStateBag()
		{
			// Only values that implement IDisposable are disposed. Other values are simply dropped
			// by Clear.
			foreach (object o in _stateBag.Values)
			{
				var disposableObject = o as IDisposable;
				if (disposableObject != null)
				{
					Try(() => disposableObject.Dispose(), String.Format("Failed to dispose object of Type {0}", disposableObject.GetType().FullName));
				}
			}
			_stateBag.Clear();

		}

		/// <summary>
		/// Runs the operation and traces any exception to the trace source together with the
		/// message. It returns false on failure and never lets the exception propagate.
		/// </summary>
		private bool Try(Action operation, string warningMessage)
		{
			try
			{
				operation();
				return true;
			}
			catch (Exception ex)
			{
				_traceSource.TraceData(TraceEventType.Error, 0, new object[]{warningMessage, ex});
			}

			return false;
		}

		/// <summary>Releases resources managed and unmanaged used by the current instance.</summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				// The registry entry is removed first, even when finalizing, so Create with this
				// id afterwards builds a new manager.
				lock (((ICollection)_managers.Keys).SyncRoot)
				{
					_managers.Remove(_instanceId);
				}
				if (disposing)
				{	
					// Managed resources
					if (_transactedInstallers != null)
					{						
						// A bulk install still running at Dispose is rolled back, never committed.
						RollbackBulkInstall();
					}
					else
					{
						DisposeDbTransactions(TransactionAction.None);
						DisposeDbConnections();
						DisposeStateBag();
						DisposeTransactionScope(TransactionAction.None);
					}
				}
				// This flag makes repeated Dispose calls do nothing.
				_disposed = true;
			}
		}
	}

	/// <summary>Specifies data for the InstallationManager.ProgressWritten event.</summary>
	public class ProgressEventArgs : EventArgs
	{
		private string _message;
		private ProgressType _type;
		private Exception _ex;

		/// <summary>Instantiates an instance of ProgressEventArgs</summary>
		/// <param name="type"></param>
		/// <param name="message"></param>
		/// <param name="ex"></param>
		public ProgressEventArgs(ProgressType type, string message, Exception ex)
		{
			_type = type;
			_message = message;
			_ex = ex;
		}

		/// <summary>Gets the ProgressType</summary>
		public ProgressType Type
		{
			get { return _type; }
		}

		/// <summary>Gets message associated with the event.</summary>
		public string Message
		{
			get { return _message; }
		}

		/// <summary>Gets the exception associated with the event, can be null.</summary>
		public Exception Exception
		{
			get { return _ex; }
		}
	}

	/// <summary>Specifies data for the InstallationManager.ProgressStatusUpdated event.</summary>
	public class ProgressStatusEventArgs : EventArgs
	{
		private string _activity;
		private string _status;
		private int _percentComplete;

		/// <summary>Instantiates an instance of ProgressStatusEventArgs</summary>
		/// <param name="activity"></param>
		/// <param name="status"></param>
		/// <param name="percentComplete"></param>
		public ProgressStatusEventArgs(string activity, string status, int percentComplete)
		{
			_activity = activity;
			_status = status;
			_percentComplete = percentComplete;
		}

		/// <summary>Gets the overall activity status</summary>
		public string Activity
		{
			get { return _activity; }
		}

		/// <summary>Gets the current status</summary>
		public string Status
		{
			get { return _status; }
		}

		/// <summary>Gets percent completted of current status</summary>
		public int PercentComplete
		{
			get { return _percentComplete; }
		}
	}

}

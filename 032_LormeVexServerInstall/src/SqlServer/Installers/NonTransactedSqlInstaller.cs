using System;
using System.Collections;
using System.Configuration.Install;
using System.Transactions;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.SqlServer.Installers
{
    /// <summary>
    /// Runs a SQL Server installer outside any ambient transaction, with the database connections
    /// and transactions of its own installation manager.
    /// </summary>
    /// <remarks>
    /// It is meant to be created by a RunInAppDomainInstaller, with the arguments of the
    /// constructor of T that start with an <see cref="IProgressReporter"/> and the id of an
    /// installation manager. All installers created with the same id in one AppDomain share that
    /// manager: the first of them starts a bulk installation, and the first commit or rollback
    /// ends it for all of them, together with their database transactions.
    /// </remarks>
    /// <typeparam name="T">The type of SQL Server installer to run.</typeparam>
    public class NonTransactedSqlInstaller<T> : Installer where T : SqlServerItemInstaller
    {
        private T _installer;
        private InstallationManager _installationManager;
        private IProgressReporter _progressReporter;

        /// <param name="constructorArguments">The arguments of the constructor of T: an <see cref="IProgressReporter"/>, the <see cref="Guid"/> of the installation manager, then the rest.</param>
        public NonTransactedSqlInstaller(params object[] constructorArguments)
        {
            _progressReporter = (IProgressReporter)constructorArguments[0];
            _installationManager = InstallationManager.Create((Guid)constructorArguments[1]);
            _installer = (T)Activator.CreateInstance(typeof(T), constructorArguments);
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            ForwardProgress(delegate
            {
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    if (!_installationManager.IsBulkInstall)
                    {
                        _installationManager.BeginBulkInstall();
                    }
                    _installationManager.Install(_installer);
                    scope.Complete();
                }
            });
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            ForwardProgress(delegate
            {
                if (_installationManager.IsBulkInstall)
                {
                    _installationManager.CommitBulkInstall();
                }
            });
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            ForwardProgress(delegate
            {
                if (_installationManager.IsBulkInstall)
                {
                    _installationManager.RollbackBulkInstall();
                }
            });
        }

        /// <summary>
        /// Passes the messages of the installation manager to the progress reporter while an
        /// operation runs.
        /// </summary>
        private void ForwardProgress(Action operation)
        {
            EventHandler<ProgressEventArgs> forward = delegate(object sender, ProgressEventArgs e)
            {
                if (e.Exception != null)
                {
                    _progressReporter.WriteProgress(e.Exception, e.Message);
                }
                else
                {
                    _progressReporter.WriteProgress(e.Type, e.Message);
                }
            };

            _installationManager.ProgressWritten += forward;
            try
            {
                operation();
            }
            finally
            {
                _installationManager.ProgressWritten -= forward;
            }
        }
    }
}

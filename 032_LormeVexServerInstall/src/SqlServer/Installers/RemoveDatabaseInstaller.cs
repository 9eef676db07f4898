/*
 * Removes a database in two phases so the removal can be undone. Install sets the database to
 * single-user mode, renames it to its name plus "_Recycled", and reopens it to all users. Commit
 * then drops the renamed database, while Rollback renames it back. The _renamed flag links the
 * phases: it is set only after the rename and the return to multi-user both succeed. Because the
 * flag lives in the instance and not in the saved state, Commit and Rollback act only on the same
 * object that ran Install.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Configuration.Install;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.SqlServer.Installers
{
    public class RemoveDatabaseInstaller : SqlServerItemInstaller
    {
        /// <summary>
        /// True only after Install has renamed the database and reopened it; Commit and Rollback do
        /// nothing while it is false.
        /// </summary>
        private bool _renamed;
        private bool _ignoreMissingDatabase;
        /// <summary>
        /// Temporary name the database is moved to during Install, for example "Sales" becomes
        /// "Sales_Recycled".
        /// </summary>
        private string _newDbName;

        #region Constructors

        public RemoveDatabaseInstaller(IProgressReporter progressReporter, Guid installationManagerId, string sqlServerName, int sqlServerPort
            , string databaseName, string loginName, string loginPassword, bool ignoreMissingDatabase) 
            : base(progressReporter, installationManagerId, sqlServerName, sqlServerPort, databaseName, loginName, loginPassword)
        {
            SetFields(databaseName, ignoreMissingDatabase);
        }

        public RemoveDatabaseInstaller(InstallationManager installationManager, string sqlServerName, int sqlServerPort
            , string databaseName, string loginName, string loginPassword, bool ignoreMissingDatabase)
            : base(installationManager, sqlServerName, sqlServerPort, databaseName, loginName, loginPassword)
        {
            SetFields(databaseName, ignoreMissingDatabase);
        }

        private void SetFields(string databaseName, bool ignoreMissingDatabase)
        {
            // Derived once from the constructor argument, so it always matches the DatabaseName
            // the base received.
            _newDbName = databaseName + "_Recycled";
            _ignoreMissingDatabase = ignoreMissingDatabase;
        }

        #endregion

        #region Methods (install / commit / rollback)

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // A missing database either ends Install with a warning or raises an InstallException,
            // depending on the flag. In both cases _renamed stays false, so Commit and Rollback
            // skip their work.
            if (!Discovery.DatabaseExists(DatabaseName))
            {
                if (_ignoreMissingDatabase)
                {
                    InstallationManager.WriteProgress(ProgressType.Warning, string.Format(Properties.Resources.WarningMissingDatabaseNotDeletedFormat, DatabaseName));
                    return;
                }

                throw new InstallException(string.Format("Database {0} does not exist on {1}", DatabaseName, SqlServerName));
            }

            // Single User - Kick all connected processes
            using (SqlConnection sqlConn = (SqlConnection)MasterDbConnectionFactory.CreateConnection())
            {
                // Rolling back open transactions and disconnecting other sessions gives this
                // connection exclusive access, which the rename needs.
                ExecuteCommand(sqlConn, "ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;");
                try
                {
                    ExecuteCommand(sqlConn, "ALTER DATABASE [{0}] MODIFY NAME = [{1}];");
                }
                catch
                {
                    // The rename did not happen, so the original database is reopened to all users.
                    ExecuteCommand(sqlConn, "ALTER DATABASE [{0}] SET MULTI_USER");
                    throw;
                }
                // After the rename the database is known by {1}, so the recycled name is reopened
                // to all users.
                ExecuteCommand(sqlConn, "ALTER DATABASE [{1}] SET MULTI_USER");

                // Set last, so an exception in any earlier statement leaves Commit and Rollback
                // inactive.
                _renamed = true;
            }
        }

        /// <summary>
        /// Fills {0} with the original name and {1} with the recycled name, each with ']' doubled
        /// for a bracketed identifier. Every call runs a separate command on the caller's open
        /// connection.
        /// </summary>
        private void ExecuteCommand(SqlConnection conn, string sqlFormat)
        {
            using (SqlCommand cmd = new SqlCommand(string.Format(sqlFormat, DatabaseName.Replace("]", "]]"), _newDbName.Replace("]", "]]")), conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            if (!_renamed)
                return;

            using (SqlConnection sqlConn = (SqlConnection)MasterDbConnectionFactory.CreateConnection())
            {
                SqlCommand sqlCommand;
                // Drops the recycled database after clearing its backup history and forcing
                // single-user mode. Unlike the rollback in NewDatabaseInstaller, an error here is
                // not caught and propagates to the caller.
                string sqlStr = string.Format("EXEC msdb.dbo.sp_delete_database_backuphistory N'{1}'; ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE [{0}]"
                    , _newDbName.Replace("]", "]]"), _newDbName.Replace("'", "''"));

                sqlCommand = new SqlCommand(sqlStr, sqlConn);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.ExecuteNonQuery();
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            if (!_renamed)
                return;

            using (SqlConnection sqlConn = (SqlConnection)MasterDbConnectionFactory.CreateConnection())
            {
                SqlCommand sqlCommand;
                // Restores the original name; the database is already in multi-user mode from the
                // end of Install.
                string sqlStr = string.Format("ALTER DATABASE [{0}] MODIFY NAME = [{1}];", _newDbName.Replace("]", "]]"), DatabaseName.Replace("]", "]]"));

                sqlCommand = new SqlCommand(sqlStr, sqlConn);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.ExecuteNonQuery();
            }
        }

        #endregion
    }
}

/*
 * Creates a new, empty database through a connection to the master database and refuses to proceed
 * if a database of that name already exists. Install records a marker in the installer state
 * dictionary before running the CREATE. Rollback reads that marker and drops the database only
 * when it is present, so a database that existed beforehand is not dropped by this step.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Configuration.Install;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.SqlServer.Installers
{
    public class NewDatabaseInstaller : SqlServerItemInstaller
    {
        #region Constructors

        public NewDatabaseInstaller(InstallationManager installationManager, string sqlServerName, int sqlServerPort
            , string databaseName, string loginName, string loginPassword)
            : base(installationManager, sqlServerName, sqlServerPort, databaseName, loginName, loginPassword)
        {
        }

        public NewDatabaseInstaller(IProgressReporter progressReporter, Guid installationManagerId, string sqlServerName, int sqlServerPort
            , string databaseName, string loginName, string loginPassword)
            : base(progressReporter, installationManagerId, sqlServerName, sqlServerPort, databaseName, loginName, loginPassword)
        {
        }

        #endregion

        #region Methods (install / commit / rollback)

        // Methods
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // The existence check runs before anything is written, so the exception leaves
            // stateSaver without the marker and Rollback does nothing.
            if (Discovery.DatabaseExists(DatabaseName))
            {
                throw new ApplicationException(string.Format("Database {0} already exists on {1}", DatabaseName, SqlServerName));
            }

            using (SqlConnection sqlConn = (SqlConnection)MasterDbConnectionFactory.CreateConnection())
            {
                SqlCommand sqlCommand;
                // The name is escaped twice because it is used in two contexts: ']' is doubled for
                // the bracketed identifier and "'" is doubled for the string literal passed to
                // sp_dboption. For example, a]b becomes [a]]b], and O'x becomes 'O''x'.
                string sqlStr = string.Format("CREATE DATABASE [{0}];EXEC sp_dboption '{1}', 'select into/bulkcopy', 'TRUE'"
                    , DatabaseName.Replace("]", "]]"), DatabaseName.Replace("'", "''"));

                sqlCommand = new SqlCommand(sqlStr, sqlConn);
                sqlCommand.CommandType = CommandType.Text;
                // The marker is set before executing the batch. If CREATE succeeds but sp_dboption
                // fails, Rollback still drops the new database. If CREATE itself fails, Rollback's
                // drop attempt fails and is only reported.
                stateSaver[DatabaseCreatedStateKey] = true;
                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Key under which Install records, in the installer state, that this step ran its CREATE
        /// DATABASE.
        /// </summary>
        private const string DatabaseCreatedStateKey = "NewDatabaseInstaller.DatabaseCreated";

        /// <summary>
        /// Drops the database if this step created it. Failures are only reported so that the rest of the rollback can
        /// continue.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // Without the marker this step created nothing, so there is nothing to undo.
            if (savedState == null || !savedState.Contains(DatabaseCreatedStateKey))
            {
                return;
            }

            try
            {
                using (SqlConnection sqlConn = (SqlConnection)MasterDbConnectionFactory.CreateConnection())
                {
                    SqlCommand sqlCommand;
                    // Backup history is removed first, then SINGLE_USER WITH ROLLBACK IMMEDIATE
                    // disconnects other sessions so that the DROP can proceed. As in Install, ']'
                    // is doubled for the identifier and "'" for the N'...' literal.
                    string sqlStr = string.Format("EXEC msdb.dbo.sp_delete_database_backuphistory N'{1}'; ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE [{0}]"
                        , DatabaseName.Replace("]", "]]"), DatabaseName.Replace("'", "''"));

                    sqlCommand = new SqlCommand(sqlStr, sqlConn);
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                InstallationManager.WriteProgress(ex, string.Format(Resources.ErrorDeletingDatabaseFormat, DatabaseName));
            }
        }
        #endregion
    }
}

/*
 * Removes a SQL Server database in two phases so that the removal can be undone. Install renames
 * the database to its name plus "_Recycled" and sets _renamed. Commit then drops the renamed
 * database along with its backup history, while Rollback renames it back. When the database is
 * missing, Install either warns or throws, and _renamed stays false, so Commit and Rollback do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.Data;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.SqlServer.Installers
{
    internal class RemoveDatabaseInstaller : SqlServerItemInstaller
    {
        string _newDbName;
        bool _renamed = false;
        bool _ignoreMissingDatabase;

        internal RemoveDatabaseInstaller
        (
            InstallationManager installationManager,
            string sqlServerName,
            string databaseName,
            string loginName,
            string loginPassword,
            bool ignoreMissingDatabase
        )
            : base(installationManager, sqlServerName, databaseName, loginName, loginPassword)
        {
            // For example, "Orders" is recycled as "Orders_Recycled".
            this._newDbName = databaseName + "_Recycled";
            this._ignoreMissingDatabase = ignoreMissingDatabase;
        }


        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (!Discovery.DatabaseExists(DatabaseName))
            {
                if (_ignoreMissingDatabase)
                {
                    this.InstallationManager.WriteProgress(ProgressType.Warning, string.Format(LormeVexServer.Install.Properties.Resources.WarningMissingDatabaseNotDeletedFormat, DatabaseName));
                }
                else
                {
                    throw new InstallException(string.Format("Database {0} does not exist on {1}", this.DatabaseName, this.SqlServerName));
                }
                // Only the ignore case reaches this return, because the exception path has already
                // left the method.
                return;
            }
            using (SqlConnection conn = GetNewConnection(true))
            {
                // Single-user mode with immediate rollback ends other sessions, so the rename can
                // get exclusive access.
                ExecuteCommand(conn, "ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;");
                try
                {
                    ExecuteCommand(conn, "ALTER DATABASE [{0}] MODIFY NAME = [{1}];");
                }
                catch
                {
                    // A failed rename leaves the database under its old name, so that name is put
                    // back into multi-user mode before the error is rethrown.
                    ExecuteCommand(conn, "ALTER DATABASE [{0}] SET MULTI_USER");
                    throw;
                }
                // After a successful rename, the database is addressed by its new name, {1}.
                ExecuteCommand(conn, "ALTER DATABASE [{1}] SET MULTI_USER");
                this._renamed = true;
            }
        }

        private static string EscapeIdentifier(string name)
        {
            // Doubling "]" keeps a name inside the square brackets used by the commands, so "a]b"
            // becomes "a]]b".
            return name == null ? null : name.Replace("]", "]]");
        }

        private void ExecuteCommand(SqlConnection conn, string sqlFormat)
        {
            // In each format string, {0} is the current database name and {1} is the recycled
            // name, both escaped.
            using (SqlCommand command = new SqlCommand(string.Format(sqlFormat, EscapeIdentifier(DatabaseName), EscapeIdentifier(_newDbName)), conn))
            {
                command.ExecuteNonQuery();
            }
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
            if (_renamed)
            {
                using (SqlConnection conn = GetNewConnection(true))
                {
                    // The backup history is deleted before the drop; the name reaches that
                    // procedure as the @databaseName parameter, while the bracketed identifiers
                    // use the escaped form.
                    string cmd = string.Format("EXEC msdb.dbo.sp_delete_database_backuphistory @databaseName; ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE [{0}]", EscapeIdentifier(_newDbName));
                    SqlCommand command = new SqlCommand(cmd, conn);
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@databaseName", _newDbName);
                    command.ExecuteNonQuery();
                }
            }
        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
            if (_renamed)
            {
                using (SqlConnection conn = GetNewConnection(true))
                {
                    // Reverses the rename from Install, giving the recycled database its original
                    // name again.
                    string cmd = string.Format("ALTER DATABASE [{0}] MODIFY NAME = [{1}];", EscapeIdentifier(_newDbName), EscapeIdentifier(this.DatabaseName));
                    SqlCommand command = new SqlCommand(cmd, conn);
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                }
            }
        }

    }
}

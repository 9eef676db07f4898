/*
 * Creates a new SQL Server database during installation and drops it again on rollback. Install
 * refuses to run if the database already exists, then records a flag in the installer state before
 * sending CREATE DATABASE. Rollback reads that flag, so it only drops a database this installer
 * set out to create. The database name is escaped by two helpers before it is put into the SQL
 * text.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.SqlServer.Installers
{
    internal class NewDatabaseInstaller : SqlServerItemInstaller
    {
        private const string DatabaseCreatedKey = "NewDatabaseInstaller.DatabaseCreated";

        internal NewDatabaseInstaller(InstallationManager installationManager, string sqlServerName, string databaseName, string loginName, string loginPassword)
            : base(installationManager, sqlServerName, databaseName, loginName, loginPassword)
        { }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (Discovery.DatabaseExists(DatabaseName))
                throw new ApplicationException(string.Format("Database {0} already exists on {1}", DatabaseName, SqlServerName));

            // The same name is escaped twice: as a bracketed identifier for CREATE DATABASE and as
            // a quoted string literal for sp_dboption, which turns on the select into/bulkcopy
            // option.
            string sql = string.Format("CREATE DATABASE [{0}];EXEC sp_dboption '{1}', 'select into/bulkcopy', 'TRUE'", QuoteIdentifier(DatabaseName), QuoteLiteral(DatabaseName));

            using (SqlConnection conn = GetNewConnection(true))
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.CommandType = CommandType.Text;
                // The flag is set before the command runs. If CREATE fails, Rollback still tries
                // to drop the database and logs any error from that attempt.
                stateSaver[DatabaseCreatedKey] = true;
                cmd.ExecuteNonQuery();
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            if (savedState == null || !savedState.Contains(DatabaseCreatedKey))
                return;
            try
            {
                // SINGLE_USER WITH ROLLBACK IMMEDIATE ends other sessions on the database so that
                // DROP DATABASE is not blocked by open connections.
                string sql = string.Format("EXEC msdb.dbo.sp_delete_database_backuphistory N'{1}'; ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE [{0}]", QuoteIdentifier(DatabaseName), QuoteLiteral(DatabaseName));

                using (SqlConnection conn = GetNewConnection(true))
                {
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                InstallationManager.WriteProgress(ex, string.Format(Resources.ErrorDeletingDatabaseFormat, DatabaseName));
            }
        }

        /// <summary>
        /// Doubles closing brackets for use inside [ ]: "a]b" becomes "a]]b". A null name becomes
        /// an empty string.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return (name ?? string.Empty).Replace("]", "]]");
        }

        /// <summary>
        /// Doubles single quotes for use inside ' ': "O'Neil" becomes "O''Neil".
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }
    }
}

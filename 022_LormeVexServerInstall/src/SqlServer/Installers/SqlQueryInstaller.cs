/*
 * Runs one SQL statement against the target database. It uses the connection, and by default the
 * transaction, that the InstallationManager shares with the other SQL installers.
 */
using System.Collections;
using System.Data.SqlClient;

namespace LormeVexServer.Install.SqlServer.Installers
{
    /// <summary>
    /// Installer that runs a SQL query
    /// </summary>
    internal class SqlQueryInstaller : SqlServerItemInstaller
    {
        private string _sqlQuery;
        private bool _avoidDbTransaction;

        internal SqlQueryInstaller(InstallationManager installationManager, string sqlServerName, string dabaseName, string loginName, string loginPassword, string sqlQuery, bool avoidDbTransaction)
            : base(installationManager, sqlServerName, dabaseName, loginName, loginPassword)
        {
            _sqlQuery = sqlQuery;
            _avoidDbTransaction = avoidDbTransaction;
        }

        protected string SqlQuery
        {
            get { return _sqlQuery; }
        }

        protected bool UseTransaction
        {
            get { return !_avoidDbTransaction; }
        }

        internal void ExecuteSqlNonQuery(string sqlQuery, IDictionary stateSaver)
        {
            // useMasterDatabase is false, so the command targets the configured database.
            // UseTransaction attaches the shared transaction unless avoidDbTransaction was set.
            using (SqlCommand cmd = CreateCommand(false, UseTransaction))
            {
                // Five minutes, in place of the 30-second SqlCommand default.
                cmd.CommandTimeout = 300;
                cmd.CommandText = sqlQuery;

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SqlException e)
                {
                    // HandleSqlException swallows only a class 15, number 170 error from a server
                    // whose version starts with "07." and rethrows everything else.
                    HandleSqlException(cmd, e);
                }
            }
        }

        // Update in subclasses to overrride non-transacted behaviour
        protected virtual void InstallInternal(IDictionary stateSaver)
        {
            ExecuteSqlNonQuery(SqlQuery, stateSaver);
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            InstallInternal(stateSaver);
        }
    }
}

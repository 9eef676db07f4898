/*
 * Runs a single SQL statement against the target database as an install step. Install calls the
 * base Install and then InstallInternal, which subclasses can override to run something other than
 * the statement given to the constructor. Statements go through the shared ConnectionFactory,
 * inside its shared transaction unless the caller asked to avoid one.
 */
using System.Data.SqlClient;
using System.Collections;
using System.Configuration.Install;

namespace LormeVexServer.Install.SqlServer.Installers
{
    public class SqlQueryInstaller : SqlServerItemInstaller
    {
        private string _sqlQuery;
        private bool _avoidDbTransaction;

        #region Constructors
        public SqlQueryInstaller(InstallationManager installationManager, string sqlServerName, int sqlServerPort
            , string dabaseName, string loginName, string loginPassword, string sqlQuery, bool avoidDbTransaction)
            : base(installationManager, sqlServerName, sqlServerPort, dabaseName, loginName, loginPassword)
        {
            _sqlQuery = sqlQuery;
            _avoidDbTransaction = avoidDbTransaction;
        }
        #endregion

        #region Properties

        protected string SqlQuery
        {
            get { return _sqlQuery; }
        }

        protected bool UseTransaction
        {
            // Inverts the constructor flag: passing avoidDbTransaction as false means commands
            // join the shared transaction.
            get { return !_avoidDbTransaction; }
        }
        #endregion

        #region Methods
        internal void ExecuteSqlNonQuery(string sqlQuery, IDictionary stateSaver)
        {
            using (SqlCommand sqlCommand = (SqlCommand)ConnectionFactory.CreateCommand(UseTransaction))
            {
                // Raises the command timeout from the client default to 300 seconds so that long
                // schema scripts can finish.
                sqlCommand.CommandTimeout = 300;  //5 minutes
                sqlCommand.CommandText = sqlQuery;

                try
                {
                    sqlCommand.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    // A SqlException is passed to HandleSqlException together with the command;
                    // whether it propagates is decided there.
                    HandleSqlException(sqlCommand, ex);
                }
            }
        }

        protected virtual void InstallInternal(IDictionary stateSaver)
        {
            ExecuteSqlNonQuery(SqlQuery, stateSaver);
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            InstallInternal(stateSaver);
        }
        #endregion
    }
}

/*
 * Abstract Installer base for SQL Server steps that holds a shared connection setup. It keeps two
 * connection factories and a discovery object. The constructor configures the target-database
 * factory from the server, port, database and credentials. It selects Windows authentication when
 * loginName is empty. It then clones that factory and points the clone at master, so both share
 * server, port and authentication. Discovery gets the same server and port, plus the SQL login
 * only when one is given. A second constructor builds the InstallationManager from an id and
 * replaces the progress reporter. HandleSqlException lets one SQL Server 7 compatibility error
 * pass and rethrows everything else.
 */
using System;
using System.Configuration.Install;
using System.Data.SqlClient;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.SqlServer.Installers
{
    public abstract class SqlServerItemInstaller : Installer
    {
        private InstallationManager _installationManager;
        
        private SqlServerConnectionFactory _connectionFactory;
        private SqlServerConnectionFactory _masterDbConnectionFactory;

        /// <summary>
        /// The chained constructor runs first and sets ProgressReporter to the created manager.
        /// This body then replaces it with the supplied reporter.
        /// </summary>
        protected SqlServerItemInstaller(IProgressReporter progressReporter, Guid installationManagerId, string sqlServerName, int sqlServerPort, string databaseName, string loginName, string loginPassword)
            : this(InstallationManager.Create(installationManagerId), sqlServerName, sqlServerPort, databaseName, loginName, loginPassword)
        {
            this.ProgressReporter = progressReporter;
        }

        /// <summary>
        /// Initialised at declaration, so it exists before either constructor body configures it.
        /// </summary>
        SqlServerDiscovery _discovery = new SqlServerDiscovery();

        protected SqlServerItemInstaller(InstallationManager installationManager, string sqlServerName, int sqlServerPort, string databaseName, string loginName, string loginPassword)
        {
            this.ProgressReporter = installationManager;
            this._installationManager = installationManager;
            this._connectionFactory = new SqlServerConnectionFactory(installationManager);
            this._connectionFactory.ServerName = sqlServerName;
            this._connectionFactory.ServerPort = sqlServerPort;
            this._connectionFactory.DatabaseName = databaseName;

            // The same rule as in the SQL cmdlets: an empty or null loginName means Windows
            // authentication, and loginPassword is not stored.
            if (string.IsNullOrEmpty(loginName))
            {
                this._connectionFactory.UseWindowsAuthentication = true;
            }
            else
            {
                this._connectionFactory.UseWindowsAuthentication = false;
                this._connectionFactory.SQLServerLoginName = loginName;
                this._connectionFactory.SQLServerLoginPassword = loginPassword;
            }
            // Cloned only after the credentials are set so the master factory carries them. Only
            // DatabaseName then differs.
            this._masterDbConnectionFactory = (SqlServerConnectionFactory)this._connectionFactory.Clone();
            this._masterDbConnectionFactory.DatabaseName = "master";

            this._discovery.ServerName = sqlServerName;
            this._discovery.ServerPort = sqlServerPort;
            // With Windows authentication the discovery object's authentication settings are left
            // untouched.
            if (!string.IsNullOrEmpty(loginName))
            {
                this._discovery.SQLServerLoginName = loginName;
                this._discovery.SQLServerLoginPassword = loginPassword;
                this._discovery.UseWindowsAuthentication = false;
            }
        }

        protected IProgressReporter ProgressReporter { get; set; }

        /// <summary>
        /// Returns silently only when all three checks pass: severity class 15, error number 170,
        /// and a server version starting with "07.". For example, class 16 with number 170 is
        /// rethrown at the first check.
        /// </summary>
        protected static void HandleSqlException(SqlCommand cmd, SqlException ex)
        {
            // Handle Database compatibility level error for SQL Server 7
            if (ex.Class != 15) throw ex;
            if (ex.Number != 170) throw ex;
            if (!cmd.Connection.ServerVersion.StartsWith("07.")) throw ex;
        }

        /// <summary>
        /// These accessors read back from the target-database factory, so they reflect its current
        /// settings rather than separate copies.
        /// </summary>
        protected string SqlServerName
        {
            get { return this._connectionFactory.ServerName; }
        }

        protected int SqlServerPort
        {
            get { return this._connectionFactory.ServerPort; }
        }

        protected string DatabaseName
        {
            get { return this._connectionFactory.DatabaseName; }
        }

        protected string LoginName
        {
            get { return this._connectionFactory.SQLServerLoginName; }
        }

        protected string LoginPassword
        {
            get { return this._connectionFactory.SQLServerLoginPassword; }
        }

        protected SqlServerDiscovery Discovery
        {
            get { return this._discovery; }
        }

        protected InstallationManager InstallationManager
        {
            get { return this._installationManager; }
        }

        protected SqlServerConnectionFactory ConnectionFactory
        {
            get { return this._connectionFactory; }
        }

        /// <summary>
        /// Same server, port and credentials as ConnectionFactory, but with the database set to
        /// master. It is used for server-level statements such as logins.
        /// </summary>
        protected SqlServerConnectionFactory MasterDbConnectionFactory
        {
            get { return this._masterDbConnectionFactory; }
        }
    }
}

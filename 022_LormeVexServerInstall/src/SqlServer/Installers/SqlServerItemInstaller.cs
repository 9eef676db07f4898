using System;
using System.Configuration.Install;
using System.Data.SqlClient;

namespace LormeVexServer.Install.SqlServer.Installers
{
    /// <summary>
    /// Base class for installers all items related to sql (queries, sprocs, functions etc
    /// </summary>
    abstract class SqlServerItemInstaller : Installer
    {
        /// <summary>
        /// The login of the sql user that will be used to connect to the database
        /// </summary>
        protected string LoginName { get; set;  }

        /// <summary>
        /// The password of the sql user if not set will use integrated security
        /// </summary>
        protected string LoginPassword { get; set;  }

        /// <summary>
        /// The name of the sql server to connect to
        /// </summary>
        protected string SqlServerName { get; set;  }

        /// <summary>
        /// The name of the database to assume
        /// </summary>
        protected string DatabaseName { get; set;  }

        // Keep the key strings differents since a DTC transaction will cause both transactions 
        // and connections to be enlisted in the shared collection. By keeping them different 
        // connections and transactions won't get mixed up.
        private const string TransactionKey = "SqlServerTransaction_";
        /// <summary>
        /// A separate prefix keeps a transacted connection and a plain connection to the same
        /// database apart. This means a non-transacted command never runs on a connection that
        /// holds an open transaction.
        /// </summary>
        private const string TransactedConnectionKey = "TransactedSqlServerDatabaseConnection_";
        private const string NonTransactedConnectionKey = "SqlServerDatabaseConnection_";

        // Objects
        private SqlServerDiscovery _discovery = new SqlServerDiscovery();
        private InstallationManager _installationManager;

        protected SqlServerItemInstaller(InstallationManager installationManager, string sqlServerName,string databaseName, string loginName, string loginPassword)
        {
            _installationManager = installationManager;
            LoginName = loginName;
            DatabaseName = databaseName;
            LoginPassword = loginPassword;
            SqlServerName = sqlServerName;

            _discovery.ServerName = sqlServerName;
            if (!string.IsNullOrEmpty(loginName))
            {
                _discovery.SQLServerLoginName = loginName;
                _discovery.SQLServerLoginPassword = loginPassword;
                _discovery.UseWindowsAuthentication = false;
            }
        }

        /// <summary>
        /// Example: the prefix "SqlServerTransaction_" with database "Cms" gives
        /// "SqlServerTransaction_Cms". With useMasterDatabase set, the suffix is always "master".
        /// </summary>
        private string GetDictionaryKey(string keyPrefix, bool useMasterDatabase)
        {
            return keyPrefix + (useMasterDatabase ? "master" : DatabaseName);
        }

        /// <summary>
        /// Connections are cached in the installation manager and keyed only by prefix and database
        /// name. Server and login are not part of the key.
        /// </summary>
        private SqlConnection GetSharedConnection(bool useMasterDatabase, bool requiresTransaction)
        {
            SqlConnection connection = null;

            // provide default string prefix for non transacted connection
            string connectionStringKeyPrefix = requiresTransaction ? TransactedConnectionKey : NonTransactedConnectionKey;
            string connectionKey = GetDictionaryKey(connectionStringKeyPrefix, useMasterDatabase);

            // get or create DbConnection based on key
            if (_installationManager.DbConnections.ContainsKey(connectionKey))
            {
                connection = (SqlConnection)_installationManager.DbConnections[connectionKey];
            }
            else
            {
                // The new connection is left open in the shared dictionary for later installers to
                // reuse.
                connection = GetNewConnection(useMasterDatabase);
                _installationManager.DbConnections[connectionKey] = connection;
            }

            return connection;
        }

        private SqlTransaction GetSharedTransaction(bool useMasterDatabase)
        {
            SqlTransaction transaction = null;
            string transactionKey = GetDictionaryKey(TransactionKey, useMasterDatabase);

            // get or create DbTransaction based on key
            if (_installationManager.DbTransactions.ContainsKey(transactionKey))
            {
                transaction = (SqlTransaction)_installationManager.DbTransactions[transactionKey];
            }
            else
            {
                // Started on the transacted connection, so every command for this database that
                // needs a transaction shares it and commits or rolls back with it.
                transaction = GetSharedConnection(useMasterDatabase, true).BeginTransaction();
                _installationManager.DbTransactions[transactionKey] = transaction;
            }

            return transaction;
        }

        private bool HasSharedTransaction(bool useMasterDatabase)
        {
            string transactionKey = TransactionKey + (useMasterDatabase ? "master" : DatabaseName);
            return _installationManager.DbTransactions.ContainsKey(transactionKey);
        }

        protected SqlConnection GetNewConnection(bool useMasterDatabase)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            // Null names become empty strings before they are assigned to the builder.
            builder.DataSource = SqlServerName ?? string.Empty;
            builder.InitialCatalog = (useMasterDatabase) ? "master" : (DatabaseName ?? string.Empty);
            if (!string.IsNullOrEmpty(LoginName))
            {
                builder.UserID = LoginName;
                builder.Password = LoginPassword ?? string.Empty;
            }
            else
            {
                // With no login name, Windows integrated security is used and LoginPassword is
                // ignored.
                builder.IntegratedSecurity = true;
            }

            SqlConnection conn = new SqlConnection(builder.ConnectionString);
            // Returned already open.
            conn.Open();

            return conn;
        }

        protected SqlCommand CreateCommand(bool useMasterDatabase, bool requiresTransaction)
        {
            SqlConnection sqlConnection = GetSharedConnection(useMasterDatabase, requiresTransaction);
            SqlCommand command = sqlConnection.CreateCommand();

            // Only commands on the transacted connection get the shared transaction. The others
            // run without an explicit transaction.
            if (requiresTransaction && (command.Transaction == null))
            {
                command.Transaction = GetSharedTransaction(useMasterDatabase); 
            }

            return command;
        }

        /// <summary>
        /// Swallows the exception only when the severity class is 15, the error number is 170 and
        /// the server version starts with "07.". Anything else is rethrown. When it is swallowed,
        /// the caller carries on as if the command had succeeded.
        /// </summary>
        protected static void HandleSqlException(SqlCommand cmd, SqlException ex)
        {
            if (ex.Class != 15) 
            {
                // unexpected return code to the one we expect so just rethor the error
                throw ex;
            }

            if (ex.Number != 170)
            {
                // unexpected error message
                throw ex;
            }

            if (!cmd.Connection.ServerVersion.StartsWith("07."))
            {
                //unexpected server version that doesn't support different handling of the return code
                throw ex;
            }
        }

        // Properties
        protected SqlServerDiscovery Discovery 
        {
            get { return _discovery; }
        }

        protected InstallationManager InstallationManager
        {
            get { return _installationManager; }
        }
    }
}

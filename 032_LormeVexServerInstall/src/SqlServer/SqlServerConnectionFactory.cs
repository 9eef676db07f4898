/*
 * Builds SQL Server connection strings from its properties, or fills those properties by parsing
 * an existing connection string. CreateConnection opens a new connection each time it is called.
 * CreateCommand instead hands out commands on connections and transactions shared through the
 * InstallationManager. The shared objects are looked up by cache keys made from a prefix, the
 * server name and the database name. Each server and database pair therefore gets one transacted
 * connection, one non-transacted connection, and one transaction.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data;
using System.Linq;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Database;

namespace LormeVexServer.Install.SqlServer
{
    public class SqlServerConnectionFactory : DatabaseConnectionFactory
    {
        /// <summary>
        /// Prefixes for the cache keys; they keep the shared transaction and the two kinds of
        /// connection for the same server and database apart.
        /// </summary>
        private const string TransactionKey = "SqlServerTransaction_";
        private const string TransactedConnectionKey = "TransactedSqlServerDatabaseConnection_";
        private const string NonTransactedConnectionKey = "SqlServerDatabaseConnection_";

        public const string SqlServerProviderName = "System.Data.SqlClient";

        public const ushort DefaultSQLServerPort = 1433;
        public const ushort MaxSQLServerPort = 65535;

        public string ServerName { get; set; }
        public int ServerPort { get; set; }
        public string DatabaseName { get; set; }
        public bool UseWindowsAuthentication { get; set; }
        public string SQLServerLoginName { get; set; }
        public string SQLServerLoginPassword { get; set; }

        /// <summary>
        /// Nullable, so a null value is left out of the connection string and the driver's own
        /// default applies.
        /// </summary>
        public int? ConnectionTimeout { get; set; }
        public bool? MultipleActiveResultSets { get; set; }

        public SqlServerConnectionFactory() {}
        /// <summary>
        /// A null or blank string leaves all properties at their defaults and does not fail.
        /// </summary>
        public SqlServerConnectionFactory(string connectionString)
        {
            // If no connection string is given then exit!
            if (connectionString == null || connectionString.Trim().Length <= 0)
                return;

            SqlConnectionStringBuilder csBuilder = new SqlConnectionStringBuilder(connectionString);
            // A data source of the form "host,port" is split into its parts. For example,
            // "db01,1500" gives ServerName "db01" and ServerPort 1500. A port that is not numeric
            // makes Int32.Parse throw.
            if (csBuilder.DataSource.Contains(','))
            {
                string[] ds = csBuilder.DataSource.Split(new [] { ',' });
                ServerName = ds[0];
                ServerPort = Int32.Parse(ds[1]);
            }
            else
            {
                ServerName = csBuilder.DataSource;
                // A plain host name is given the standard port, which ConnectionString then leaves
                // out of the data source.
                ServerPort = DefaultSQLServerPort;
            }

            DatabaseName = csBuilder.InitialCatalog;
            UseWindowsAuthentication = csBuilder.IntegratedSecurity;
            // Credentials are copied only for SQL authentication; with integrated security they
            // stay unset.
            if (!UseWindowsAuthentication)
            {
                SQLServerLoginName = csBuilder.UserID;
                SQLServerLoginPassword = csBuilder.Password;
            }

            // The builder supplies a timeout even when the string has none, so ConnectionTimeout
            // is non-null after this constructor.
            ConnectionTimeout = csBuilder.ConnectTimeout;
            MultipleActiveResultSets = csBuilder.MultipleActiveResultSets;
        }
        /// <summary>
        /// Only this constructor passes an InstallationManager, which CreateCommand needs for its
        /// shared connections.
        /// </summary>
        public SqlServerConnectionFactory(InstallationManager installationManager) : base(installationManager)
        {
            UseWindowsAuthentication = true; // default to windows authentication
            ServerPort = DefaultSQLServerPort; // default to standard port 1433
            ConnectionTimeout = 30; // default timeout (30 seconds)
        }
        
        //overrides
		public override IDbConnection CreateConnection()
		{
			// Returns an opened connection that the caller owns and must dispose; it is not shared
			// or cached.
			SqlConnection conn = new SqlConnection(ConnectionString);
			conn.Open();
			return conn;
		}

        public override IDbCommand CreateCommand(bool requiresTransaction)
        {
            if (_installationManager == null)
            {
                throw new ApplicationException("Shared connections can only be used when a valid InstallationManager instance has been passed to the constructor if this class");
            }

			// The shared connection is chosen by GetDbConnectionCacheKey, so transacted and
			// non-transacted commands for the same database use different connections.
			SqlConnection sharedConn = (SqlConnection)GetSharedConnection(requiresTransaction);
			SqlCommand command = sharedConn.CreateCommand();

			// Only transacted requests are given the shared transaction, which is keyed per server
			// and database by GetDbTransactionCacheKey.
			if (requiresTransaction && command.Transaction == null)
			{
				command.Transaction = (SqlTransaction) GetSharedTransaction();
            }

            return command;
        }

		public override string ConnectionString
		{
			get
			{
			    // The getter validates before it builds anything. It throws when the server or
			    // database name is empty, or when SQL authentication is used without a login name.
			    if (string.IsNullOrEmpty(ServerName))
                    throw new ApplicationException("ServerName does not have a value");

                if (string.IsNullOrEmpty(DatabaseName))
                    throw new ApplicationException("DatabaseName does not have a value");

                if (!UseWindowsAuthentication && string.IsNullOrEmpty(SQLServerLoginName))
                    throw new ApplicationException("SQLServerLoginName does not have a value");

                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();

                builder.DataSource = ServerName;
                // The port is appended only when it differs from 1433. For example, ServerPort
                // 1500 gives "db01,1500", while 1433 gives just "db01".
                if (ServerPort != DefaultSQLServerPort)
                    builder.DataSource += "," + ServerPort.ToString();

                builder.InitialCatalog = DatabaseName;
                builder.IntegratedSecurity = UseWindowsAuthentication;

                if (!UseWindowsAuthentication)
                {
                    builder.UserID = SQLServerLoginName;
                    builder.Password = SQLServerLoginPassword;
                }

                if (ConnectionTimeout.HasValue)
                    builder.ConnectTimeout = ConnectionTimeout.Value;

                if (MultipleActiveResultSets.HasValue)
                    builder.MultipleActiveResultSets = MultipleActiveResultSets.Value;

				return builder.ConnectionString;
			}
		}

        public override void TestConnection()
        {
            // Delegates to the static test in the base class and supplies this factory's
            // connection string and the SqlClient provider name.
            DatabaseConnectionFactory.TestConnection(ConnectionString, SqlServerProviderName);
        }

        public override DatabaseConnectionFactory Clone()
        {
            // The copy keeps the same InstallationManager, so a clone with unchanged server and
            // database names resolves to the same shared connections and transaction.
            return new SqlServerConnectionFactory(_installationManager)
            {
                ServerName = ServerName,
                ServerPort = ServerPort,
                DatabaseName = DatabaseName,
                UseWindowsAuthentication = UseWindowsAuthentication,
                SQLServerLoginName = SQLServerLoginName,
                SQLServerLoginPassword = SQLServerLoginPassword,
                ConnectionTimeout = ConnectionTimeout,
                MultipleActiveResultSets = MultipleActiveResultSets,
            };
        }
        /// <summary>
        /// Returns the key to store the cached connection under in the InstallationManager instance.
        /// The key is a connection prefix + serverName + '_' + databaseName
        /// </summary>
        protected override string GetDbConnectionCacheKey(bool requiresTransaction)
        {
            // Example: a transacted request for server db01 and database Sales gives
            // "TransactedSqlServerDatabaseConnection_db01_Sales".
            StringBuilder sb = new StringBuilder();
            if (requiresTransaction)
            {
                sb.Append(TransactedConnectionKey);
            }
            else
            {
                sb.Append(NonTransactedConnectionKey);
            }

            sb.Append(ServerName);
            sb.Append("_");
            sb.Append(DatabaseName);

            return sb.ToString();
        }

		protected override string GetDbTransactionCacheKey()
        {
            // Example: server db01 and database Sales give "SqlServerTransaction_db01_Sales", one
            // key for each server and database pair.
            StringBuilder sb = new StringBuilder();
			sb.Append(TransactionKey);
			sb.Append(ServerName);
			sb.Append("_");
			sb.Append(DatabaseName);

			return sb.ToString();
        }
    }
}

/*
 * Base class for database access during installation. Subclasses create connections and commands
 * and decide cache keys. This class keeps one connection and one transaction per key in the
 * installation manager's shared dictionaries, so every factory in an installation that yields the
 * same key reuses them. GetSharedTransaction builds on GetSharedConnection(true) and begins a
 * transaction only the first time a key is seen. Static helpers build or test a connection
 * directly from a connection string and an ADO.NET provider name.
 */
using System;
using System.Data;
using System.Data.Common;

namespace LormeVexServer.Install.Database
{
    public abstract class DatabaseConnectionFactory
    {
        /// <summary>
        /// Default oracle data provider name
        /// </summary>
        public const string OracleProviderName = "Oracle.DataAccess.Client";

        /// <summary>
        /// Installation manager
        /// </summary>
        protected InstallationManager _installationManager;

        /// <summary>
        /// With this constructor the installation manager stays null. The shared-connection and
        /// shared-transaction methods then throw InvalidOperationException.
        /// </summary>
        public DatabaseConnectionFactory()
        {

        }
        public DatabaseConnectionFactory(InstallationManager installationManager)
        {
            _installationManager = installationManager;
        }

        public IDbTransaction GetSharedTransaction()
        {
            if (_installationManager == null)
            {
                throw new InvalidOperationException("This instance was not constructed with a valid InstallationManager instance");
            }

            IDbTransaction dbT = null;
            // The key comes from the subclass, so whichever factories produce the same key share
            // one transaction.
            string key = GetDbTransactionCacheKey();

            if (_installationManager.DbTransactions.ContainsKey(key))
            {
                dbT = _installationManager.DbTransactions[key];
            }
            else
            {
                // The transaction is begun on the connection cached for transactional use. It is
                // then stored so later calls reuse it instead of starting another.
                dbT = GetSharedConnection(true).BeginTransaction();
                _installationManager.DbTransactions[key] = dbT;
            }

            return dbT;
        }

        /// <summary>
        /// Creates a new database connection or returns existing connection as per 
        /// current factory's management policy.
        /// </summary>
        public IDbConnection GetSharedConnection(bool requiresTransaction)
        {
            if (_installationManager == null)
            {
                throw new InvalidOperationException("This instance was not constructed with a valid InstallationManager instance");
            }

            IDbConnection dbC = null;
            // The requiresTransaction flag lets a subclass keep transactional and
            // non-transactional work on separate cached connections by returning different keys.
            string key = GetDbConnectionCacheKey(requiresTransaction);

            if (_installationManager.DbConnections.ContainsKey(key))
            {
                dbC = _installationManager.DbConnections[key];
            }
            else
            {
                // A new connection is cached under the key, and this method does not open it.
                // Later callers with the same key receive this same instance.
                dbC = CreateConnection();
                _installationManager.DbConnections[key] = dbC;
            }

            return dbC;
        }

        /// <summary>
        /// Creates a new connection
        /// </summary>
        public abstract IDbConnection CreateConnection();

        /// <summary>
        /// Creates a database command that operates within a transaction scope
        /// </summary>
        public abstract IDbCommand CreateCommand(bool requiresTransaction);

        /// <summary>
        /// ConnectionString
        /// </summary>
        public abstract string ConnectionString { get; }

        /// <summary>
        /// Tries creating a connection based on configuration settings
        /// </summary>
        public abstract void TestConnection();

        /// <summary>
        /// Subclasses return a copy of this factory.
        /// </summary>
        public abstract DatabaseConnectionFactory Clone();

        /// <summary>
        /// Equal keys mean a shared connection instance, so the key must differ wherever separate
        /// connections are needed.
        /// </summary>
        protected abstract string GetDbConnectionCacheKey(bool requiresTransaction);

        protected abstract string GetDbTransactionCacheKey();

        /// <summary>
        /// Only DbException is turned into false; any other exception from TestConnection
        /// propagates to the caller.
        /// </summary>
        public bool IsValidConnection()
        {
            try
            {
                TestConnection();
                return true;
            }
            catch (DbException)
            {
            }

            return false;
        }

        public static IDbConnection CreateConnection(string connectionString, string providerName, bool openConnection)
        {
            IDbConnection dbConnection = null;

            // DbProviderFactories.GetFactory throws ArgumentException for a provider name that is
            // not registered. Because that is not a DbException, IsValidConnection lets it
            // through.
            DbProviderFactory providerFactory = DbProviderFactories.GetFactory(providerName);
            dbConnection = providerFactory.CreateConnection();
            dbConnection.ConnectionString = connectionString;

            // With openConnection false, the caller receives a connection that has its string set
            // but is still closed.
            if (openConnection)
            {
                dbConnection.Open();
            }

            return dbConnection;
        }

        public static bool IsValidConnection(string connectionString, string providerName)
        {
            try
            {
                TestConnection(connectionString, providerName);
                return true;
            }
            catch (DbException)
            {
            }

            return false;
        }

        public static void TestConnection(string connectionString, string providerName)
        {
            // The connection is disposed right after a successful open, so a test leaves no
            // connection behind.
            using (IDbConnection dbConnection = CreateConnection(connectionString, providerName, false))
            {
                dbConnection.Open();
            }
        }
    }
}

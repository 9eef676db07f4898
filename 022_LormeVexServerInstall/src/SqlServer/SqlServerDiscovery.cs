/*
 * Finds SQL Server instances and inspects one server. GetServers asks the ODBC SQL Server driver
 * for visible servers through SQLBrowseConnect. The instance members build a SqlClient connection
 * string from settable properties and query system tables for databases, logins and users. Every
 * instance query goes through GetConnection and GetConnectionString, so set the properties before
 * querying. Queries that need no database pass null, which falls back to master. Most lookups
 * return false or an empty array instead of throwing when the connection cannot be opened.
 */
namespace LormeVexServer.Install.SqlServer
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Management.Automation;
    using System.Runtime.InteropServices;
    using System.Text;

    public class SqlServerDiscovery
    {
        #region Import from ODBC32.dll

        /// <summary>
        /// Handle types, attribute id and return codes from the ODBC C API. SQL_NEED_DATA is what
        /// SQLBrowseConnect returns when a browse step succeeds and more input is needed.
        /// </summary>
        const Int16 SQL_HANDLE_ENV = 1;
        const Int16 SQL_HANDLE_DBC = 2;
        const Int32 SQL_ATTR_ODBC_VERSION = 200;
        const Int32 SQL_OV_ODBC3 = 3;
        const Int16 SQL_SUCCESS = 0;
        const Int16 SQL_NEED_DATA = 99;
        /// <summary>
        /// Starting capacity, in characters, of the SQLBrowseConnect output buffer; GetServers
        /// enlarges it when the driver reports a longer result.
        /// </summary>
        const Int16 DEFAULT_RESULT_SIZE = 1024;
        /// <summary>
        /// Only the driver is named in the browse request, so the browse begins at its first step.
        /// </summary>
        const String SQL_DRIVER_STR = "DRIVER=SQL SERVER";

        /// <summary>
        /// Default SQL Server port number. 
        /// </summary>
        public const ushort DefaultSQLServerPort = 1433;

        /// <summary>
        /// Maximum valid port number for TCP/IP protocol.
        /// </summary>
        public const ushort MaxSQLServerPort = 0xffff;

        /// <summary>
        /// Allocates an ODBC handle of the given type under inputHandle; GetServers uses it first
        /// for the environment, then for a connection under that environment.
        /// </summary>
        [DllImport("odbc32.dll")]
        static extern Int16 SQLAllocHandle(Int16 hType, IntPtr inputHandle, out IntPtr outputHandle);

        /// <summary>
        /// GetServers sets the ODBC version attribute to 3 on the environment before allocating a
        /// connection handle, which ODBC requires.
        /// </summary>
        [DllImport("odbc32.dll")]
        static extern Int16 SQLSetEnvAttr(IntPtr henv, Int32 attribute, IntPtr valuePtr, Int32 strLength);

        /// Return Type: short
        ///hType: SQLSMALLINT->short
        ///Handle: SQLHANDLE->void*
        [DllImport("odbc32.dll")]
        static extern Int16 SQLFreeHandle(Int16 hType, IntPtr handle);

        /// Return Type: short
        ///hConn: SQLHDBC->void*
        ///szConnStrIn: SQLCHAR*
        ///cbConnStrIn: SQLSMALLINT->short
        ///szConnStrOut: SQLCHAR*
        ///cbConnStrOutMax: SQLSMALLINT->short
        ///pcbConnStrOut: SQLSMALLINT*
        [DllImport("odbc32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern Int16 SQLBrowseConnect(IntPtr hconn, StringBuilder inString, Int16 inStringLength, StringBuilder outString, Int16 outStringLength, out Int16 outLengthNeeded);

        #endregion

        #region Private variable and methods

        /// <summary>
        /// Does not open the connection; the caller owns it and disposes it through using.
        /// </summary>
        private SqlConnection GetConnection(String databaseName)
        {
            return new SqlConnection(this.GetConnectionString(databaseName));
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Defaults are Windows authentication, port 1433 and a 30 second connect timeout. With
        /// port 1433, GetConnectionString leaves the server name as given.
        /// </summary>
        public SqlServerDiscovery()
        {
            this.UseWindowsAuthentication = true;
            this.ServerPort = 1433;
            this.ConnectionTimeout = 30;
        }

        /// <summary>
        /// Sets only the server name; every other setting keeps the defaults from the parameterless
        /// constructor.
        /// </summary>
        public SqlServerDiscovery(String serverName)
            : this()
        {
            this.ServerName = serverName;
        }
        #endregion

        #region Public properties
        public String ServerName
        {
            get;
            set;
        }

        /// <summary>
        /// Any value other than 1433 makes GetConnectionString append an explicit TCP port to the
        /// server name.
        /// </summary>
        public Int32 ServerPort
        {
            get;
            set;
        }

        /// <summary>
        /// When true, the SQL login name and password are left out of the built connection string.
        /// </summary>
        public Boolean UseWindowsAuthentication
        {
            get;
            set;
        }

        public String SQLServerLoginName
        {
            get;
            set;
        }

        public String SQLServerLoginPassword
        {
            get;
            set;
        }

        /// <summary>
        /// Seconds, copied into SqlConnectionStringBuilder.ConnectTimeout.
        /// </summary>
        public Int32 ConnectionTimeout
        {
            get;
            set;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Reads the current property values on each call, so a changed property affects every
        /// later connection.
        /// </summary>
        public String GetConnectionString(String databaseName)
        {
            return GetConnectionString(this.ServerName, databaseName, this.ServerPort, this.UseWindowsAuthentication, this.SQLServerLoginName, this.SQLServerLoginPassword, this.ConnectionTimeout);
        }

        /// <summary>
        /// Opens and closes a throwaway connection. Only a SqlException counts as failure, so other
        /// exceptions reach the caller, such as one from a malformed connection string thrown by
        /// the constructor outside the try.
        /// </summary>
        public static Boolean TestConnection(String connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                try
                {
                    conn.Open();
                }
                catch (SqlException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Example: server "(Local)" with port 1500 gives a data source of the machine name
        /// followed by ",1500"; with port 1433 the name is kept as is. A null or empty database
        /// name selects master.
        /// </summary>
        public static String GetConnectionString(String serverName, String databaseName,
            Int32 serverPort, Boolean integratedSecurity, String userName, String password, Int32 connectionTimeout)
        {
            // Only a non-default port changes the name. The whole name is lowercased first, which
            // lets "(LOCAL)" or "(Local)" match the case-sensitive Replace.
            if (serverPort != DefaultSQLServerPort)
            {
                // Only support TCP socket connections
                serverName = serverName.ToLower().Replace("(local)", System.Environment.MachineName) + "," + serverPort.ToString();
            }

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            // A null server name becomes an empty data source here.
            builder.DataSource = serverName ?? String.Empty;
            builder.InitialCatalog = !String.IsNullOrEmpty(databaseName) ? databaseName : "master";
            builder.IntegratedSecurity = integratedSecurity;
            // Credentials are set only for SQL authentication, and a null name or password becomes
            // an empty string.
            if (!integratedSecurity)
            {
                builder.UserID = userName ?? String.Empty;
                builder.Password = password ?? String.Empty;
            }
            builder.ConnectTimeout = connectionTimeout;
            return builder.ConnectionString;
        }

        /// <summary>
        /// Gets available SQL Servers
        /// </summary>
        public static String[] GetServers()
        {
            // Stays null unless the driver yields a non-empty server list, so callers get null
            // rather than an empty array when nothing is found.
            String[] servers = null;
            String serverString = String.Empty;

            // Output for SQL Browser
            IntPtr hEnv = System.IntPtr.Zero;
            IntPtr hConn = System.IntPtr.Zero;

            // Input for SQL Browser
            StringBuilder szConnStrIn = new StringBuilder(SQL_DRIVER_STR);
            StringBuilder szConnStrOut = new StringBuilder(DEFAULT_RESULT_SIZE);
            Int16 cbConnStrIn = (Int16)szConnStrIn.Length;
            Int16 pcbConnStrOut = 0;

            // The four ODBC calls are chained with &&, so each runs only if the previous one
            // succeeded. Any failure skips the parsing and leaves serverString empty, and the
            // finally block still frees whatever handles were set.
            try
            {
                // Allocate Environment Handle
                if (SQL_SUCCESS == (Int16)SQLAllocHandle(SQL_HANDLE_ENV, hEnv, out hEnv)
                // Set Environment Attributes
                    && SQL_SUCCESS == (Int16)SQLSetEnvAttr(hEnv, SQL_ATTR_ODBC_VERSION, (IntPtr)SQL_OV_ODBC3, 0)
                // Allocate Connection Handle
                    && SQL_SUCCESS == (Int16)SQLAllocHandle(SQL_HANDLE_DBC, hEnv, out hConn)
                // Send Connection inString
                    && SQL_NEED_DATA == (Int16)SQLBrowseConnect(hConn, szConnStrIn, cbConnStrIn, szConnStrOut, DEFAULT_RESULT_SIZE, out pcbConnStrOut))
                {
                    // String was truncated
                    if (DEFAULT_RESULT_SIZE < pcbConnStrOut)
                    {
                        // Resize return buffer
                        szConnStrOut.Capacity = (Int32)pcbConnStrOut;
                        // Send request again to retrieve bigger string
                        if (SQL_NEED_DATA != SQLBrowseConnect(hConn, szConnStrIn, cbConnStrIn, szConnStrOut, pcbConnStrOut, out pcbConnStrOut))
                        {
                            // A retry that does not return SQL_NEED_DATA throws; the finally block
                            // still runs first and frees both handles.
                            throw new ApplicationException("Unable to aquire SQL Servers from ODBC driver.");
                        }
                    }
                    // The text is cut to what lies between the first { and the first }. Example:
                    // for "x{A,B}", startAt is 2 and endAt is 5 - 2 = 3, so Substring gives "A,B",
                    // which is later split into "A" and "B".
                    serverString = szConnStrOut.ToString();

                    int startAt = serverString.IndexOf("{") + 1;
                    int endAt = serverString.IndexOf("}") - startAt;

                    // A missing { or }, or nothing between them, leaves an empty string and
                    // therefore a null result.
                    if (startAt > 0 && endAt > 0)
                    {
                        serverString = serverString.Substring(startAt, endAt);
                    }
                    else
                    {
                        serverString = String.Empty;
                    }
                }
            }
            finally
            {
                // The connection handle is freed before the environment handle it was allocated
                // under.
                if (System.IntPtr.Zero != hConn)
                {
                    SQLFreeHandle(SQL_HANDLE_DBC, hConn);
                }
                if (System.IntPtr.Zero != hEnv)
                {
                    SQLFreeHandle(SQL_HANDLE_ENV, hEnv);
                }
            }

            // Entries are returned exactly as split, without trimming, so a space after a comma
            // stays in the next name.
            if (serverString.Length > 0)
            {
                // last action is to parse return string to servername and fileset
                servers = serverString.Split(",".ToCharArray());
            }

            return servers;
        }

        /// <summary>
        /// Connects to master and scans sysdatabases, comparing lowercased names, so the check
        /// ignores case. A connection that fails to open returns false, so false can mean either no
        /// such database or no connection.
        /// </summary>
        public Boolean DatabaseExists(String databaseName)
        {
            using (SqlConnection connection = GetConnection(null))
            {
                SqlCommand selectCommand = new SqlCommand("select name from sysdatabases", connection);
                selectCommand.CommandType = System.Data.CommandType.Text;

                try
                {
                    connection.Open();
                }
                catch
                {
                    return false;
                }

                using (SqlDataReader reader = selectCommand.ExecuteReader())
                {
                    try
                    {
                        while (reader.Read())
                        {
                            String dbName = reader["name"] as String;
                            if (dbName.ToLower() == databaseName.ToLower())
                            {
                                return true;
                            }
                        }
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Dispose();
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns every name in sysdatabases on master; if the connection cannot be opened the
        /// result is an empty array.
        /// </summary>
        public String[] GetDatabases()
        {
            List<String> databases = new List<String>();
            using (SqlConnection connection = GetConnection(null))
            {
                SqlCommand selectCommand = new SqlCommand("select name from sysdatabases", connection);
                selectCommand.CommandType = System.Data.CommandType.Text;

                try
                {
                    connection.Open();
                }
                catch
                {
                    return new String[0];
                }

                SqlDataReader reader = selectCommand.ExecuteReader();

                while (reader.Read())
                {
                    databases.Add(reader["name"] as String);
                }
            }

            return databases.ToArray();
        }

        /// <summary>
        /// Case-insensitive match against the non-null names in syslogins on master, stopping at
        /// the first match. As with DatabaseExists, a failed open returns false.
        /// </summary>
        public Boolean LoginExists(String loginName)
        {
            bool bUserExists = false;
            using (SqlConnection connection = GetConnection(null))
            {
                SqlCommand selectCommand = new SqlCommand("select name from syslogins where not name is null", connection);
                selectCommand.CommandType = System.Data.CommandType.Text;

                try
                {
                    connection.Open();
                }
                catch
                {
                    return false;
                }

                using (SqlDataReader reader = selectCommand.ExecuteReader())
                {
                    try
                    {
                        while (reader.Read())
                        {
                            if (String.Compare(loginName, (String) reader["name"], true) == 0)
                            {
                                bUserExists = true;
                                break;
                            }
                        }
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Dispose();
                        }
                    }
                }
            }

            return bUserExists;
        }

        /// <summary>
        /// Unlike the other lookups, a failed open is not caught here, so connection errors reach
        /// the caller.
        /// </summary>
        public String[] GetLogins()
        {
            List<String> loginNames = new List<String>();

            using (SqlConnection connection = GetConnection(null))
            {
                SqlCommand selectCommand = new SqlCommand("select name from syslogins where not name is null", connection);
                selectCommand.CommandType = System.Data.CommandType.Text;

                connection.Open();

                SqlDataReader reader = selectCommand.ExecuteReader();

                while (reader.Read())
                {
                    loginNames.Add(reader["name"] as String);
                }
            }

            return loginNames.ToArray();
        }

        /// <summary>
        /// Connects to the given database rather than master and looks only at sysusers rows with
        /// islogin = 1. A database that cannot be opened, including one that does not exist, gives
        /// false.
        /// </summary>
        public Boolean UserExists(String databaseName, String userName)
        {
            bool bUserExists = false;
            using (SqlConnection connection = GetConnection(databaseName))
            {
                SqlCommand selectCommand = new SqlCommand("select * from sysusers where islogin = 1", connection);
                selectCommand.CommandType = System.Data.CommandType.Text;

                try
                {
                    connection.Open();
                }
                catch
                {
                    return false;
                }

                using (SqlDataReader reader = selectCommand.ExecuteReader())
                {
                    try
                    {
                        while (reader.Read())
                        {
                            // String.Compare with ignoreCase true, so user names match regardless
                            // of case; the loop stops at the first match.
                            if (String.Compare(userName, (String) reader["name"], true) == 0)
                            {
                                bUserExists = true;
                                break;
                            }
                        }
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Dispose();
                        }
                    }
                }
            }

            return bUserExists;
        }

        #endregion
    }
}

/*
 * Finds SQL Server instances and inspects one of them. The static GetServers asks the ODBC "SQL
 * SERVER" driver, through SQLBrowseConnect, for the servers it can see and returns their names.
 * The instance members connect to the server described by their properties and list or look up
 * databases, logins and database users. Each lookup opens a new connection through a
 * SqlServerConnectionFactory built from those properties, reads the system catalog row by row, and
 * compares names without regard to case. ServerName must be set before any lookup, or building the
 * connection string throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace LormeVexServer.Install.SqlServer
{
    public class SqlServerDiscovery
    {
        #region ODBC browse constants

        /// <summary>
        /// Handle types, attribute identifiers and return codes as defined by the ODBC API, used
        /// only by GetServers.
        /// </summary>
        const short SQL_HANDLE_ENV = 1;
        const short SQL_HANDLE_DBC = 2;
        const int SQL_ATTR_ODBC_VERSION = 200;
        const int SQL_OV_ODBC3 = 3;
        const short SQL_SUCCESS = 0;
        const short SQL_NEED_DATA = 99;
        /// <summary>
        /// Initial size, in characters, of the buffer that receives the browse result.
        /// </summary>
        const short DEFAULT_RESULT_SIZE = 1024;
        /// <summary>
        /// Browse request that names only the driver, so the driver replies with the list of
        /// servers it can reach.
        /// </summary>
        const string SQL_DRIVER_STR = "DRIVER=SQL SERVER";

        #endregion


        #region ODBC browse pinvokes

        /// <summary>
        /// Native ODBC entry points used only by GetServers.
        /// </summary>
        [DllImport("odbc32.dll")]
        private static extern short SQLAllocHandle(short hType, IntPtr inputHandle, out IntPtr outputHandle);

        [DllImport("odbc32.dll")]
        private static extern short SQLSetEnvAttr(IntPtr henv, int attribute, IntPtr valuePtr, int strLength);

        [DllImport("odbc32.dll")]
        private static extern short SQLFreeHandle(short hType, IntPtr handle);

        [DllImport("odbc32.dll", CharSet = CharSet.Ansi)]
        private static extern short SQLBrowseConnect(IntPtr hconn, StringBuilder inString, short inStringLength, StringBuilder outString, short outStringLength, out short outLengthNeeded);

        #endregion


        #region Static methods

        /// <summary>
        /// Returns null, not an empty array, when an ODBC call does not succeed or when the reply
        /// contains no server list. The environment and connection handles are released in the
        /// finally block whether or not a step succeeds.
        /// </summary>
        public static string[] GetServers()
        {
            string[] retVal = null;
            string result = string.Empty;
            IntPtr henv = IntPtr.Zero;
            IntPtr hconn = IntPtr.Zero;

            StringBuilder inString = new StringBuilder(SQL_DRIVER_STR);
            StringBuilder outString = new StringBuilder(DEFAULT_RESULT_SIZE);
            short inStringLength = (short)inString.Length;
            short outStringLength = 0;
            try
            {
                // IntPtr.Zero is the input handle for an environment handle, which has no parent.
                if (SQLAllocHandle(SQL_HANDLE_ENV, henv, out henv) == SQL_SUCCESS)
                {
                    // The ODBC version must be declared on the environment before a connection
                    // handle can be allocated from it.
                    if (SQLSetEnvAttr(henv, SQL_ATTR_ODBC_VERSION, (IntPtr)SQL_OV_ODBC3, 0) == SQL_SUCCESS)
                    {
                        if (SQLAllocHandle(SQL_HANDLE_DBC, henv, out hconn) == SQL_SUCCESS)
                        {
                            // SQL_NEED_DATA means the driver has returned the choices for the next
                            // connection attribute; any other result leaves result empty.
                            if (SQL_NEED_DATA == SQLBrowseConnect(hconn, inString, inStringLength, outString, DEFAULT_RESULT_SIZE, out outStringLength))
                            {
                                // IF size of the data is greater than the size of the result string
                                if (DEFAULT_RESULT_SIZE < outStringLength)
                                {
                                    //Increase the capacity
                                    outString.Capacity = outStringLength;
                                    // The second call retries with a buffer enlarged to the length
                                    // the first call reported.
                                    if (SQL_NEED_DATA != SQLBrowseConnect(hconn, inString, inStringLength, outString, outStringLength, out outStringLength))
                                    {
                                        throw new ApplicationException("Unable to aquire SQL Servers from ODBC driver.");
                                    }
                                }
                                result = outString.ToString();

                                // Takes the text between the first '{' and the first '}'. For
                                // example, "X={a,b}" gives start 3 and length 6 - 3 = 3, so the
                                // result is "a,b". A reply with no '{', or with "{}", leaves
                                // result empty.
                                int start = result.IndexOf("{") + 1;
                                int end = result.IndexOf("}") - start;
                                if (start > 0 && end > 0)
                                {
                                    result = result.Substring(start, end);
                                }
                                else
                                {
                                    result = string.Empty;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (hconn != IntPtr.Zero)
                    SQLFreeHandle(SQL_HANDLE_DBC, hconn);

                if (henv != IntPtr.Zero)
                    SQLFreeHandle(SQL_HANDLE_ENV, henv);
            }

            // The names are split on commas exactly as returned, with no trimming, so "a,b" gives
            // ["a", "b"].
            if (result.Length > 0)
                retVal = result.Split(",".ToCharArray());

            return retVal;
        }

        #endregion


        #region Constructors and properties

        /// <summary>
        /// Defaults match those of SqlServerConnectionFactory's InstallationManager constructor:
        /// integrated security, port 1433 and a 30-second timeout.
        /// </summary>
        public SqlServerDiscovery()
        {
            UseWindowsAuthentication = true; // default to windows authentication
            ServerPort = 1433; // default to standard port 1433
            ConnectionTimeout = 30; // Default connection timeout (30 sec)
        }

        public string ServerName { get; set; }
        public int ServerPort { get; set; }
        public bool UseWindowsAuthentication { get; set; }
        public string SQLServerLoginName { get; set; }
        public string SQLServerLoginPassword { get; set; }
        public int ConnectionTimeout { get; set; }

        #endregion


        #region Look-up methods

        /// <summary>
        /// Scans every row of sysdatabases in master and lowercases both sides of each comparison,
        /// so "Sales" matches "SALES". It stops at the first match.
        /// </summary>
        public bool DatabaseExists(string databaseName)
        {
            using (SqlConnection sqlConn = CreateDbConnection("master"))
            {
                SqlCommand sqlCmd = new SqlCommand("select name from sysdatabases", sqlConn);
                sqlCmd.CommandType = CommandType.Text;

                using (SqlDataReader reader = sqlCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if ((reader["name"] as string).ToLower() == databaseName.ToLower())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns every database name in the order the server reports them; nothing is filtered
        /// out.
        /// </summary>
        public string[] GetDatabases()
        {
            List<string> returnvalue = new List<string>();

            using (SqlConnection sqlConn = CreateDbConnection("master"))
            {
                SqlCommand sqlCmd = new SqlCommand("select name from sysdatabases", sqlConn);
                sqlCmd.CommandType = CommandType.Text;

                SqlDataReader reader = sqlCmd.ExecuteReader();
                while (reader.Read())
                {
                    returnvalue.Add(reader["name"] as string);
                }
            }

            return returnvalue.ToArray();
        }

        /// <summary>
        /// Rows with a null name are excluded in SQL, and the comparison ignores case, so "sa"
        /// matches "SA".
        /// </summary>
        public bool LoginExists(string loginName)
        {
            using (SqlConnection sqlConn = CreateDbConnection("master"))
            {
                SqlCommand sqlCmd = new SqlCommand("select name from syslogins where not name is null", sqlConn);
                sqlCmd.CommandType = CommandType.Text;

                using (SqlDataReader reader = sqlCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (string.Compare(loginName, (string)reader["name"], true) == 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the names of all non-null logins from syslogins in master.
        /// </summary>
        public string[] GetLogins()
        {
            List<string> returnvalue = new List<string>();

            using (SqlConnection sqlConn = CreateDbConnection("master"))
            {
                SqlCommand sqlCmd = new SqlCommand("select name from syslogins where not name is null", sqlConn);
                sqlCmd.CommandType = CommandType.Text;

                SqlDataReader reader = sqlCmd.ExecuteReader();
                while (reader.Read())
                {
                    returnvalue.Add(reader["name"] as string);
                }
            }

            return returnvalue.ToArray();
        }

        /// <summary>
        /// Connects to the named database itself rather than to master, so that database must exist
        /// and the caller needs access to it. Only sysusers rows with islogin = 1 are compared, and
        /// the match ignores case.
        /// </summary>
        public bool UserExists(string databaseName, string userName)
        {
            using (SqlConnection sqlConn = CreateDbConnection(databaseName))
            {
                SqlCommand sqlCmd = new SqlCommand("select * from sysusers where islogin = 1", sqlConn);
                sqlCmd.CommandType = CommandType.Text;

                using (SqlDataReader reader = sqlCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (string.Compare(userName, (string)reader["name"], true) == 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }


        #endregion

        #region Utilities
        /// <summary>
        /// Builds a new factory without an InstallationManager, so the opened connection is not
        /// shared. The caller owns it and disposes it in its using block.
        /// </summary>
        private SqlConnection CreateDbConnection(string databaseName)
        {
            SqlServerConnectionFactory SQLServerConnFactory = new SqlServerConnectionFactory();
            SQLServerConnFactory.ServerName = ServerName;
            SQLServerConnFactory.ServerPort = ServerPort;
            SQLServerConnFactory.DatabaseName = databaseName;
            SQLServerConnFactory.ConnectionTimeout = ConnectionTimeout;
            SQLServerConnFactory.UseWindowsAuthentication = UseWindowsAuthentication;
            SQLServerConnFactory.SQLServerLoginName = SQLServerLoginName;
            SQLServerConnFactory.SQLServerLoginPassword = SQLServerLoginPassword;

            return (SqlConnection)SQLServerConnFactory.CreateConnection();
        }
        #endregion
    }
}

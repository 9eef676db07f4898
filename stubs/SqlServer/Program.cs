// Stand-in for SQL Server: the server process. It listens on a loopback TCP port for TDS connections from
// System.Data.SqlClient and runs each session against PostgreSQL; at start it makes sure the "sa" login
// exists as a PostgreSQL superuser role with the password from the settings.
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Npgsql;

namespace LormeVexServer.Stubs.SqlServer
{
    /// <summary>The settings, from the appSettings of SqlServer.exe.config.</summary>
    internal static class Settings
    {
        public static string Address = Get("address", "127.0.0.1");
        public static int Port = int.Parse(Get("port", "14330"));
        public static string SaPassword = Get("saPassword", "StandIn!Sa2008");
        public static string PostgresHost = Get("postgresHost", "127.0.0.1");
        public static int PostgresPort = int.Parse(Get("postgresPort", "5432"));
        public static string PostgresAdmin = Get("postgresAdmin", "Host=/var/run/postgresql;Username=postgres;Database=postgres");
        public static bool Trace = Get("trace", "false") == "true";

        private static string Get(string key, string fallback)
        {
            string v = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        /// <summary>A PostgreSQL connection as a login (a role with LOGIN) to a database, checked by PostgreSQL's password authentication.</summary>
        public static string ConnectionString(string user, string password, string database)
        {
            NpgsqlConnectionStringBuilder b = new NpgsqlConnectionStringBuilder();
            b.Host = PostgresHost;
            b.Port = PostgresPort;
            b.Username = user;
            b.Password = password;
            b.Database = database;
            b.Pooling = false;
            b.Enlist = false;
            b.Timeout = 15;
            b.CommandTimeout = 0;
            b.ApplicationName = "SQL Server stand-in";
            return b.ConnectionString;
        }
    }

    internal static class Program
    {
        static int _sessions;

        static int Main(string[] args)
        {
            try
            {
                EnsureSa();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("SQL Server stand-in: cannot make the sa login in PostgreSQL: " + ex.Message);
                Console.Error.WriteLine("Run it as the postgres system user (start.sh does) or set 'postgresAdmin' in SqlServer.exe.config.");
                return 1;
            }

            TcpListener listener = new TcpListener(IPAddress.Parse(Settings.Address), Settings.Port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on {0},{1} (PostgreSQL at {2}:{3})", Settings.Address, Settings.Port, Settings.PostgresHost, Settings.PostgresPort);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                int id = Interlocked.Increment(ref _sessions);
                Thread t = new Thread(() => new Session(client, id).Run());
                t.IsBackground = true;
                t.Start();
            }
        }

        /// <summary>Logs in as sa; if that fails, creates or repairs the role through the admin connection.</summary>
        static void EnsureSa()
        {
            try
            {
                using (NpgsqlConnection c = new NpgsqlConnection(Settings.ConnectionString("sa", Settings.SaPassword, "postgres")))
                {
                    c.Open();
                    using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT rolsuper FROM pg_roles WHERE rolname = session_user", c))
                        if ((bool)cmd.ExecuteScalar())
                            return;
                }
            }
            catch (PostgresException ex)
            {
                if (ex.SqlState != "28P01" && ex.SqlState != "28000")
                    throw;
            }
            using (NpgsqlConnection c = new NpgsqlConnection(Settings.PostgresAdmin))
            {
                c.Open();
                string verb;
                using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT count(*) FROM pg_roles WHERE rolname = 'sa'", c))
                    verb = (long)cmd.ExecuteScalar() > 0 ? "ALTER" : "CREATE";
                using (NpgsqlCommand cmd = new NpgsqlCommand(verb + " ROLE sa WITH SUPERUSER LOGIN PASSWORD " + Translator.Literal(Settings.SaPassword), c))
                    cmd.ExecuteNonQuery();
            }
        }
    }
}

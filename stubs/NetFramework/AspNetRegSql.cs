// Stand-in for aspnet_regsql.exe of the .NET Framework 2.0 folder, the tool that adds the ASP.NET application
// services schema to a SQL Server database. It takes what the install code passes, -C "<connection string>" -A all,
// and runs the Install*.sql scripts beside it (InstallCommon.sql first) through SqlClient, a batch at each GO line.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;

namespace LormeVexServer.Stubs.NetFramework
{
    internal static class AspNetRegSql
    {
        private static int Main(string[] args)
        {
            string connectionString = null;
            string features = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "-C") connectionString = args[i + 1];
                else if (args[i] == "-A") features = args[i + 1];
            }
            if (connectionString == null || features != "all")
            {
                Console.Error.WriteLine("Usage: aspnet_regsql -C \"<connection string>\" -A all");
                return 1;
            }

            // The install code starts the tool as "<framework folder>\aspnet_regsql.exe", so the folder is taken from
            // that path with its backslash read as a separator.
            string folder = Path.GetDirectoryName(typeof(AspNetRegSql).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar));
            string[] scripts = Directory.GetFiles(folder, "Install*.sql")
                .OrderBy(f => Path.GetFileName(f) == "InstallCommon.sql" ? 0 : 1).ThenBy(f => f, StringComparer.Ordinal).ToArray();
            if (scripts.Length == 0)
            {
                Console.Error.WriteLine("No Install*.sql scripts in " + folder);
                return 1;
            }
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    foreach (string script in scripts)
                    {
                        foreach (string batch in Batches(File.ReadAllLines(script)))
                        {
                            using (SqlCommand command = new SqlCommand(batch, connection))
                                command.ExecuteNonQuery();
                        }
                        Console.WriteLine("Applied " + Path.GetFileName(script));
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            return 0;
        }

        /// <summary>The batches of a script: the lines between lines that hold only GO.</summary>
        private static IEnumerable<string> Batches(string[] lines)
        {
            StringBuilder batch = new StringBuilder();
            foreach (string line in lines.Concat(new[] { "GO" }))
            {
                if (string.Equals(line.Trim(), "GO", StringComparison.OrdinalIgnoreCase))
                {
                    if (batch.ToString().Trim().Length > 0)
                        yield return batch.ToString();
                    batch.Clear();
                }
                else
                    batch.AppendLine(line);
            }
        }
    }
}

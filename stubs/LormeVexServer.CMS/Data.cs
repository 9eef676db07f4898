// Stand-in for the CMS engine: its database, PostgreSQL (the tables of schema.sql beside this file),
// reached through the connection string "LormeVexServer" of the site's web.config.

using System.Configuration;
using Npgsql;

namespace LormeVexServer
{
    internal static class Database
    {
        internal static NpgsqlConnection Open()
        {
            NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["LormeVexServer"].ConnectionString);
            connection.Open();
            return connection;
        }

        internal static NpgsqlCommand Command(NpgsqlConnection connection, string sql, params object[] nameValues)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? System.DBNull.Value);
            }
            return command;
        }
    }
}

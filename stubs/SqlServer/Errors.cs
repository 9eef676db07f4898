// Stand-in for SQL Server: gives PostgreSQL's errors (SQLSTATE) the SQL Server error numbers and severities
// that SqlClient and the calling code look at; the message is PostgreSQL's own.
using Npgsql;

namespace LormeVexServer.Stubs.SqlServer
{
    internal static class Errors
    {
        public static SqlError Map(PostgresException e)
        {
            string text = e.MessageText;
            if (!string.IsNullOrEmpty(e.Detail)) text += " (" + e.Detail + ")";
            switch (e.SqlState)
            {
                case "42601": return new SqlError(102, 15, "Incorrect syntax: " + text);
                case "42P01": return new SqlError(208, 16, "Invalid object name: " + text);
                case "42703": return new SqlError(207, 16, "Invalid column name: " + text);
                case "42883": return new SqlError(195, 15, text);
                case "42P07": case "42710": case "42P06": return new SqlError(2714, 16, "There is already an object with that name in the database: " + text);
                case "42P04": return new SqlError(1801, 16, text);
                case "3D000": return new SqlError(911, 16, text);
                case "42501": return new SqlError(229, 14, "Permission denied: " + text);
                case "23505": return new SqlError(2627, 14, "Violation of a PRIMARY KEY or UNIQUE constraint: " + text);
                case "23503": case "23514": return new SqlError(547, 16, "The statement conflicted with a constraint: " + text);
                case "23502": return new SqlError(515, 16, "Cannot insert the value NULL: " + text);
                case "22001": return new SqlError(8152, 16, "String or binary data would be truncated: " + text);
                // Only here is PostgreSQL's text dropped, in favour of SQL Server's own fixed
                // wording.
                case "22012": return new SqlError(8134, 16, "Divide by zero error encountered.");
                case "22P02": case "22007": case "22008": case "22003": return new SqlError(245, 16, "Conversion failed: " + text);
                case "42804": case "42846": return new SqlError(206, 16, "Operand type clash: " + text);
                case "55006": return new SqlError(3702, 16, text);
                case "40P01": return new SqlError(1205, 13, "Transaction was deadlocked: " + text);
                case "57014": return new SqlError(3617, 11, text);
                case "25001": return new SqlError(226, 16, text);
                case "42704": return new SqlError(15151, 16, text);
                case "2BP01": return new SqlError(3729, 16, text);
                case "0A000": return new SqlError(40000, 16, "Not supported by PostgreSQL: " + text);
                // Unlisted SQLSTATEs get 50000, the number SQL Server gives RAISERROR with ad hoc
                // text, and keep the SQLSTATE in the message.
                default: return new SqlError(50000, 16, text + " [PostgreSQL " + e.SqlState + "]");
            }
        }
    }
}

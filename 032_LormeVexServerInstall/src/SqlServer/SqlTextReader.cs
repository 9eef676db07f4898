using System;
using System.IO;
using System.Transactions;
using System.Text;

namespace LormeVexServer.Install.SqlServer
{
	/// <summary>
	/// Encapsulates the functionality of a TextReader designed to read SQL scripts
	/// </summary>
	internal class SqlTextReader : TextReader
	{
        /// <summary>
        /// The TextReader to do line-by-line parsing
        /// </summary>
		private StreamReader _reader;

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="stream">The stream holding the SQL script.</param>
        internal SqlTextReader(Stream stream)
        {
            _reader = new StreamReader(stream);
            // Resets the stream position after wrapping it, so reading starts at the beginning
            // even if the stream was written first.
            stream.Position = 0;
        }

		/// <summary>
		/// Reads a single SQL statement until hitting a line with 'GO' or reading EOF.
		/// </summary>
		/// <returns>The statement, or null when no more statements remain.</returns>
		internal
		string ReadSql()
		{
			string statement = null;
            System.Text.StringBuilder queryBuilder = new StringBuilder();

			while ((statement = _reader.ReadLine()) != null)
			{
				if (0 == String.Compare(statement.Trim(), "GO", true))
				{
					if (queryBuilder.Length > 0)
					{
						break;
					}
					else
					{
						continue;
					}
				}
				else if (statement.Trim().Length > 0 && !statement.EndsWith("-- IGNORE"))
				{
					// Lines are joined with "\n" whatever the source line endings are.
					queryBuilder.AppendFormat("{0}\n", statement);
				}
			}

			if (queryBuilder.Length == 0)
			{
				// Reached EOF, return null
				return null;
			}
			else
			{
				return queryBuilder.ToString();
			}
		}
	}
}

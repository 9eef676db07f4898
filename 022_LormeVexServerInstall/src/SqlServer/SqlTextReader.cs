using System;
using System.Text;
using System.IO;

namespace LormeVexServer.Install.SqlServer
{
    /// <summary>
    /// Non buffering reader for sql style languages. Supports filtering of go statements.
    /// </summary>
    internal class SqlTextReader : TextReader
    {
        private StreamReader _reader;
        
        /// <summary>
        /// Creates a sql stream around a file.
        /// </summary>
        /// <param name="stream">the stream to read from</param>
        internal SqlTextReader(Stream stream)
        {
            //does not stream from a buffer as previous versions did.
            //this should allow much larger scripts than before to be read in
            _reader = new StreamReader(stream);
            // The position is reset to the start, so reading begins at the top even if the stream
            // was read before.
            stream.Position = 0;
        }

        /// <summary>
        /// Reads the next chunk of valid sql statement(s) from the file. The chunk may contain multiple statements
        /// </summary>
        /// <returns>Null if the reader is at the end of the stream. A statement otherwise</returns>
        internal string ReadSql()
        {
            string input = null;
            StringBuilder sb = new StringBuilder();

            while ((input = _reader.ReadLine()) != null)
            {
                //Validate each statement is valid for Sql server, remove GO statement
                if (String.Compare(input.Trim(), "GO", true) == 0)
                {
                    if (sb.Length > 0)
                    {
                        //we have read our first query break out end convert to string
                        break;
                    }
                    //else skip
                    continue;
                }
                else if (input.Trim().Length != 0) //and not an empty line
                {
                    //do not include lines that are to be ignored (SQL Server fails on the "--" matches())
                    if (!input.EndsWith("-- IGNORE"))
                        sb.AppendFormat("{0}\n", input);
                }
            }

            // Null is returned only when no content is left before the end of the file, so text
            // after the last GO still forms a final chunk.
            if (sb.Length == 0)
                return null;

            return sb.ToString();
        }
    }
}

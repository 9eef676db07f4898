/*
 * Runs a SQL script file against a database, splitting it into GO-separated chunks with
 * SqlTextReader and executing each chunk in turn. Install calls base.Install and then the virtual
 * InstallInternal, which here just runs the script file and which subclasses can override to add
 * steps around ExecuteSqlScript. The avoidDbTransaction flag passed to the constructor is inverted
 * by UseTransaction and handed to CreateCommand.
 */
using System.Collections;
using System.Data.SqlClient;
using System.IO;

namespace LormeVexServer.Install.SqlServer.Installers
{
    /// <summary>
    /// Installer for executing sql-scripts split on GO statements
    /// </summary>
    internal class SqlScriptInstaller : SqlServerItemInstaller
    {
        private string _scriptFilePath;
        private bool _avoidDbTransaction;

        internal SqlScriptInstaller(InstallationManager installationManager, string sqlServerName, string databaseName, string loginName, string loginPassword, string scriptFilePath, bool avoidDbTransaction)
            :base(installationManager, sqlServerName, databaseName, loginName, loginPassword)
        {
            this._scriptFilePath = scriptFilePath;
            this._avoidDbTransaction = avoidDbTransaction;
        }

        /// <summary>
        /// The path of the script file to execute
        /// </summary>
        protected string ScriptFilePath
        {
            get { return _scriptFilePath; }
        }

        /// <summary>
        /// True if the script should be executed within a database transaction
        /// </summary>
        protected bool UseTransaction
        {
            // For example, avoidDbTransaction true gives UseTransaction false.
            get { return !_avoidDbTransaction; }
        }

        /// <summary>
        /// Executes each chunk of the script file in turn
        /// </summary>
        protected void ExecuteSqlScript(string filePath, IDictionary stateSaver)
        {
            // FileShare.Read lets other readers open the script while it runs.
            using (Stream stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (SqlTextReader reader = new SqlTextReader(stream))
                {
                    // One command is reused for every chunk, and only its CommandText changes
                    // between executions.
                    using (SqlCommand command = CreateCommand(false, UseTransaction))
                    {
                        // Each chunk gets up to 300 seconds, the limit counted per execution.
                        command.CommandTimeout = 300;
                        string statement = string.Empty;
                        // ReadSql returns null once no non-empty chunk remains, which ends the
                        // loop.
                        while ((statement = reader.ReadSql()) != null)
                        {
                            command.CommandText = statement;
                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException sqlException)
                            {
                                // Only SqlException is caught here, and what follows is left to
                                // HandleSqlException. Any other exception leaves the method.
                                HandleSqlException(command, sqlException);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses override this hook to add work before and after the script.
        /// </summary>
        protected virtual void InstallInternal(IDictionary stateSaver)
        {
            ExecuteSqlScript(ScriptFilePath, stateSaver);
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            InstallInternal(stateSaver);
        }
    }
}

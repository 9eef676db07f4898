/*
 * Runs a SQL script file against the configured database, batch by batch, on one SqlCommand.
 * Install runs the base class first and then calls the virtual InstallInternal, which by default
 * calls ExecuteSqlScript with the stored path and parameters. ExecuteSqlScript opens the file,
 * lets SqlTextReader hand back one batch at a time until it returns null, and runs each batch in
 * turn. The command comes from the base class's ConnectionFactory, with a transaction unless
 * avoidDbTransaction was set. Its timeout comes from the commandTimeout app setting or a
 * 300-second default. Parameters are added once and stay attached for every batch. SQL errors go
 * through HandleSqlException, which rethrows all but one specific case.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.SqlServer.Installers
{
    public class SqlScriptInstaller : SqlServerItemInstaller
    {
        /// <summary>
        /// In seconds, because it is assigned to SqlCommand.CommandTimeout.
        /// </summary>
        private const int _defaultCommandTimeout = 300;

        string _scriptFilePath;
        bool _avoidDbTransaction;
        IDictionary _parameters;
        
        public SqlScriptInstaller(IProgressReporter progressReporter, Guid installationManagerId, string sqlServerName, int sqlServerPort, string dabaseName,
            string loginName, string loginPassword, string scriptFilePath, bool avoidDbTransaction, IDictionary parameters)
            : base(progressReporter, installationManagerId, sqlServerName, sqlServerPort, dabaseName, loginName, loginPassword)
        {
            SetFields(scriptFilePath, avoidDbTransaction, parameters);
        }

        public SqlScriptInstaller(InstallationManager installationManager, string sqlServerName, int sqlServerPort, string dabaseName,
            string loginName, string loginPassword, string scriptFilePath, bool avoidDbTransaction, IDictionary parameters)
            : base(installationManager, sqlServerName, sqlServerPort, dabaseName, loginName, loginPassword)
        {
            SetFields(scriptFilePath, avoidDbTransaction, parameters);
        }

        private void SetFields(string scriptFilePath, bool avoidDbTransaction, IDictionary parameters)
        {
            this._scriptFilePath = scriptFilePath;
            this._avoidDbTransaction = avoidDbTransaction;
            this._parameters = parameters;
        }

        protected string ScriptFilePath { get { return this._scriptFilePath; } }
        /// <summary>
        /// The inverse of the stored avoid flag. avoidDbTransaction = false gives true.
        /// </summary>
        protected bool UseTransaction { get { return !this._avoidDbTransaction; } }
        protected IDictionary ScriptParameters { get { return this._parameters; } }

        /// <summary>
        /// Returns the commandTimeout app setting when it parses as an int. For example, "600"
        /// gives 600. A missing setting, "abc", or a ConfigurationErrorsException gives 300. A
        /// value of "0" is accepted, which SqlCommand treats as no time limit.
        /// </summary>
        int GetCommandTimeout()
        {
            try
            {
                int sqlCommand;
                if (int.TryParse(ConfigurationManager.AppSettings["commandTimeout"], out sqlCommand))
                {
                    return sqlCommand;
                }

            }
            catch (ConfigurationErrorsException){ return _defaultCommandTimeout; }

            return _defaultCommandTimeout;
        }

        /// <summary>
        /// The file is opened read-only and shares read access with other readers. The reader and
        /// the command are disposed with it when the method ends, including when an exception
        /// escapes.
        /// </summary>
        protected void ExecuteSqlScript(string filePath, IDictionary parameters, IDictionary stateSaver)
        {
            using (Stream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (SqlTextReader sqlTextReader = new SqlTextReader(fileStream))
            using (SqlCommand sqlCommand = (SqlCommand)this.ConnectionFactory.CreateCommand(UseTransaction))
            {
                sqlCommand.CommandTimeout = GetCommandTimeout();
                if (parameters != null)
                {
                    foreach (DictionaryEntry dictionaryEntry in parameters)
                    {
                        if (dictionaryEntry.Value is SqlParameter)
                        {
                            // A SqlParameter value is added as-is, so its own ParameterName is
                            // used and the dictionary key is ignored.
                            sqlCommand.Parameters.Add((SqlParameter)dictionaryEntry.Value);
                        }
                        else
                        {
                            // Any other value is wrapped under the key as its name. A key that is
                            // not a string throws InvalidCastException here.
                            sqlCommand.Parameters.Add(new SqlParameter((string)dictionaryEntry.Key, dictionaryEntry.Value));
                        }
                    }
                }
                String sSql = String.Empty;
                int scriptNumberExecuting = 0;
                while ((sSql = sqlTextReader.ReadSql()) != null)
                {
                    sqlCommand.CommandText = sSql;
                    scriptNumberExecuting++;
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                    }
                    catch (SqlException ex)
                    {
                        // Swallowing an error here lets the loop continue with the next batch.
                        // Every other SqlException propagates and stops the script.
                        HandleSqlException(sqlCommand, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so a derived installer can replace what Install runs after the base class has
        /// done its part.
        /// </summary>
        protected virtual void InstallInternal(IDictionary stateSaver)
        {
            ExecuteSqlScript(this.ScriptFilePath, this.ScriptParameters, stateSaver);
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            this.InstallInternal(stateSaver);
        }
    }
}

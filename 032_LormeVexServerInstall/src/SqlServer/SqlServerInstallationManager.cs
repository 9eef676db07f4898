using System;
using System.Management.Automation;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.DirectoryServices;
using System.ServiceProcess;
using System.Transactions;

using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Common.Installers;
using LormeVexServer.Install.Common.AppDomains;
using LormeVexServer.Install.SqlServer.Installers;

namespace LormeVexServer.Install.SqlServer
{
	/// <summary>
	/// Manages installation of sql server related ITEMS
	/// </summary>
	public class SqlServerInstallationManager
	{
        /// <summary>
        /// Gets the <see cref="InstallationManager"/> that owns this <see cref="SqlServerInstallationManager"/>.
        /// </summary>
        private InstallationManager _installationManager;

        #region "CTOR"

        public SqlServerInstallationManager(InstallationManager installationManager)
        {
            _installationManager = installationManager;
        }

        #endregion

		/// <summary>
		/// Creates and install a new database on a sql server. 
		/// </summary>
		/// <param name="sqlServerName">The name of the server</param>
		/// <param name="sqlServerPort">The port of the server or null to attempt to extract it from the server name</param>
		/// <param name="databaseName">The name of the database</param>
		/// <param name="loginName">The name of the SQL login to create the database with, or blank to use Windows login.</param>
		/// <param name="loginPassword">The password of the SQL login.</param>
		/// <param name="lormevexServerSqlScriptPath">The path of the script file to execute, or <see cref="String.Empty"/> to execute no scripts.</param>
		/// <param name="isLormeVexServerScript">True if any script should be executed as an LormeVexServer script; otherwise false.</param>
		/// <param name="installAspNetSchema">True if the ASP.NET schema should be installed.</param>
		/// <param name="installWFSchema">True if the WF schema should be installed.</param>
		/// <param name="progressPercent">The percent of the completed installation this action represents</param>
        public
        void CreateDatabase(
            string sqlServerName,
            int? sqlServerPort,
            string databaseName,
            string loginName,
            string loginPassword,
            string lormevexServerSqlScriptPath,
            bool isLormeVexServerScript,
            bool installAspNetSchema,
            bool installWFSchema,
            int progressPercent
            )
        {
            //Transaction scopes are not currently supported, so we need another way of making a transaction
            //interface across multiple installers. We will use an AppDomain pairing where the distributed
            //transactions are supported and CRUD commands to the DB are handled through direct SqlCommand
            // executions.
            RunInAppDomainInstaller appDomainManager = new RunInAppDomainInstaller(
                false,
                _installationManager,
                AppDomain.CurrentDomain.BaseDirectory,
                "/"
                );

            appDomainManager.ConfigFileName = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

            // Create the db installer and all other installers that will do work
            // against the newly created db with the same guid for use of installation
            // manager for each AppDomain.
            Guid installationManagerId = Guid.NewGuid();

            // A null port becomes 0, which AdjustServerAndPort reads as "take the port from the
            // name, else 1433".
            int portInt = this.GetSqlServerPort(sqlServerPort);
            // Must run before any installer is built, so every installer and the aspnet_regsql
            // connection string get the name with any ",port" suffix stripped.
            this.AdjustServerAndPort(ref sqlServerName, ref portInt);

            // Create always on the non-transacted context
            appDomainManager.CreateAndAddInstaller<NonTransactedSqlInstaller<NewDatabaseInstaller>>(
                                                                        CreateConstructorArguments(
                                                                                CreateCrossDomainProgressWrapperAsIProgressReporter(),
                                                                                installationManagerId,
                                                                                sqlServerName,
                                                                                portInt,
                                                                                databaseName,
                                                                                loginName,
                                                                                loginPassword)
                                                                    );
            if (progressPercent > 0)
            {
                // Each of the five progress steps adds a fifth of progressPercent with integer
                // division, so the total can fall short: 12 gives 2 per step and 10 in all, and
                // values under 5 add nothing.
                _installationManager.AddProgressPercentComplete(progressPercent / 5);
            }
            // Add any common Episerver scripts.
            if (!String.IsNullOrEmpty(lormevexServerSqlScriptPath))
            {
                if (isLormeVexServerScript)
                {
                        // Script installers reuse installationManagerId so that they are paired
                        // with the database installer in the same AppDomain run.
                        CreateNonTransactedSqlScriptInstaller<LormeVexServerSqlScriptInstaller>(
                            appDomainManager,
                            installationManagerId,
                            sqlServerName,
                            portInt,
                            databaseName,
                            loginName,
                            loginPassword,
                            lormevexServerSqlScriptPath
                            );
                }
                else
                {
                        CreateNonTransactedSqlScriptInstaller<SqlScriptInstaller>(
                            appDomainManager,
                            installationManagerId,
                            sqlServerName,
                            portInt,
                            databaseName,
                            loginName,
                            loginPassword,
                            lormevexServerSqlScriptPath
                            );
                }
            }

            if (progressPercent > 0)
            {
                _installationManager.AddProgressPercentComplete(progressPercent / 5);
            }

            // Add WWF schema; it is only queued here, nothing runs until Install is called on the
            // AppDomain installer.
            if (installWFSchema)
            {
                    CreateWFSchemaInstallers(
                        appDomainManager,
                        installationManagerId,
                        sqlServerName,
                        portInt,
                        databaseName,
                        loginName,
                        loginPassword
                        );
            }

            if (progressPercent > 0)
            {
                _installationManager.AddProgressPercentComplete(progressPercent / 5);
            }

            // Runs the database creation and every queued script in one call; the ASP.NET
            // membership step below depends on the database already existing.
            _installationManager.Install(appDomainManager);

            if (progressPercent > 0)
            {
                _installationManager.AddProgressPercentComplete(progressPercent / 5);
            }

            // Add ASPNET Membership scripts
            if (installAspNetSchema)
            {
                InstallAspNetSchema(sqlServerName, portInt, databaseName, loginName, loginPassword);
            }

            if (progressPercent > 0)
            {
                _installationManager.AddProgressPercentComplete(progressPercent / 5);
            }
        }

        /// <summary>
        /// Installs the Windows Workflow Foundation persistence schema (tables and procedures) on a database.
        /// </summary>
        /// <param name="sqlServerName">The name of the server</param>
        /// <param name="sqlServerPort">The port of the server or null to attempt to extract it from the server name</param>
        /// <param name="databaseName">The name of the database</param>
        /// <param name="loginName">The name of the SQL login to authenticate with, or blank to use Windows login.</param>
        /// <param name="loginPassword">The password of the SQL login.</param>
        public
        void InstallWFSchema(
            string sqlServerName,
            int? sqlServerPort,
            string databaseName,
            string loginName,
            string loginPassword
            )
        {
            int portInt = this.GetSqlServerPort(sqlServerPort);
            this.AdjustServerAndPort(ref sqlServerName, ref portInt);

            RunInAppDomainInstaller appDomainManager = new RunInAppDomainInstaller(
                false,
                _installationManager,
                AppDomain.CurrentDomain.BaseDirectory,
                "/"
                );

            appDomainManager.ConfigFileName = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

            CreateWFSchemaInstallers(
                appDomainManager,
                Guid.NewGuid(),
                sqlServerName,
                portInt,
                databaseName,
                loginName,
                loginPassword
                );

            _installationManager.Install(appDomainManager);
        }

        /// <summary>
        /// Installs the ASP.NET schema (membership, roles, profiles and the other features) on a database with aspnet_regsql.
        /// </summary>
        /// <param name="sqlServerName">The name of the server</param>
        /// <param name="sqlServerPort">The port of the server or null to attempt to extract it from the server name</param>
        /// <param name="databaseName">The name of the database</param>
        /// <param name="loginName">The name of the SQL login to authenticate with, or blank to use Windows login.</param>
        /// <param name="loginPassword">The password of the SQL login.</param>
        public
        void InstallAspNetSchema(
            string sqlServerName,
            int? sqlServerPort,
            string databaseName,
            string loginName,
            string loginPassword
            )
        {
            int portInt = this.GetSqlServerPort(sqlServerPort);
            this.AdjustServerAndPort(ref sqlServerName, ref portInt);

            DirectoryInfo aspnetDir = FrameworkDiscovery.GetAspNetScriptDirectory();
            string args;
            SqlServerConnectionFactory connectionFactory = new SqlServerConnectionFactory()
            {
                ServerName = sqlServerName,
                ServerPort = portInt,
                DatabaseName = databaseName,
                UseWindowsAuthentication = string.IsNullOrEmpty(loginName) ? true : false,
                SQLServerLoginName = loginName,
                SQLServerLoginPassword = loginPassword
            };
            // The whole connection string is escaped because it sits inside double quotes on
            // the aspnet_regsql command line, and a password may hold quotes or backslashes.
            args = string.Format("-C \"{0}\" -A all", EscapeProcessArgument(connectionFactory.ConnectionString));
            // The third argument is a 60000 limit for the external tool.
            ExecuteProcessInstaller install = new ExecuteProcessInstaller(aspnetDir.FullName + @"\aspnet_regsql.exe", args, 60000);
            _installationManager.Install(install);
        }

		/// <summary>
		/// Removes a database from the specified sql server, possibly ignoring the error of the database being absent.
		/// </summary>
		/// <param name="sqlServerName">The name of the server</param>
		/// <param name="sqlServerPort">The port of the server or null to attempt to extract it from the server name</param>
		/// <param name="databaseName">The name of the database</param>
		/// <param name="loginName">The name of the SQL login to authenticate with, or blank to use Windows login.</param>
		/// <param name="loginPassword">The password of the SQL login.</param>
		/// <param name="ignoreMissingDatabase">True if this error should be ignored.</param>
		public
		void RemoveDatabase(
			string sqlServerName, 
			int? sqlServerPort,
			string databaseName,
			string loginName,
			string loginPassword,
			bool ignoreMissingDatabase
			)
		{
			// Create the db installer.
			// This cannot take part in a transaction since the instaler is pretty much remove
			// database and vacuum.
            int portInt = this.GetSqlServerPort(sqlServerPort);
            this.AdjustServerAndPort(ref sqlServerName, ref portInt);

			// Runs directly on the installation manager, outside the AppDomain pairing used for
			// creation.
			RemoveDatabaseInstaller dbInstall = new RemoveDatabaseInstaller(
				_installationManager,
				sqlServerName, 
				portInt,
				databaseName,
				loginName,
				loginPassword,
				ignoreMissingDatabase
				);

			// Add the installer to the installers
			_installationManager.Install(dbInstall);
		}

        public
        void AddDatabaseUser(
            string sqlServerName,
            int? sqlServerPort,
            string databaseName,
            string loginName,
            string loginPassword,
            string userName,
            string userPassword
            )
        {
            int portInt = this.GetSqlServerPort(sqlServerPort);
            this.AdjustServerAndPort(ref sqlServerName, ref portInt);

            // Each call gets a fresh installation manager id, so this installer is never paired
            // with others.
            this.AddNonTransactedSqlInstaller<AddDatabaseUserInstaller>(
                CreateCrossDomainProgressWrapperAsIProgressReporter(),
                Guid.NewGuid(),
                sqlServerName,
                portInt,
                databaseName,
                loginName,
                loginPassword,
                userName,
                userPassword
                );
        }

        public
        void RemoveDatabaseUser(
            string sqlServerName,
            int? sqlServerPort,
            string databaseName,
            string loginName,
            string loginPassword,
            string userName,
            bool removeLogin,
            bool ignoreMissingDatabaseUser
            )
        {
            int portInt = this.GetSqlServerPort(sqlServerPort);
            this.AdjustServerAndPort(ref sqlServerName, ref portInt);

            // Like database removal, this runs directly on the installation manager rather than in
            // a separate AppDomain.
            RemoveDatabaseUserInstaller rdbui = new RemoveDatabaseUserInstaller(
                    _installationManager,
                    sqlServerName,
                    portInt,
                    databaseName,
                    loginName,
                    loginPassword,
                    userName,
                    removeLogin,
                    ignoreMissingDatabaseUser);

            _installationManager.Install(rdbui);
        }

		/// <summary>
		/// Installs the scripts.
		/// </summary>
		/// <param name="sqlServerName">The name of the SQL server.</param>
		/// <param name="sqlServerPort">The port of the server or null to attempt to extract it from the server name</param>
		/// <param name="databaseName">Name of the database.</param>
		/// <param name="loginName">The name of the SQL login to authenticate with, or blank to use Windows login.</param>
		/// <param name="loginPassword">The password of the SQL login.</param>
		/// <param name="scriptFilePath">The path to script file to install.</param>
		/// <param name="parameters">Replacement parameters</param>
        public
        void ExecuteDatabaseScript(
			string sqlServerName, 
            int? sqlServerPort,
			string databaseName,
			string loginName,
			string loginPassword,
			string scriptFilePath,
            bool avoidDbTransaction,
            bool isLormeVexServerScript,
			IDictionary parameters)
        {
            int portInt = this.GetSqlServerPort(sqlServerPort);
            this.AdjustServerAndPort(ref sqlServerName, ref portInt);

            // Install the script now.
            Installer installer = null;
            if (isLormeVexServerScript)
            {
                installer = new LormeVexServerSqlScriptInstaller(
                    _installationManager,
                    sqlServerName,
                    portInt,
                    databaseName,
                    loginName,
                    loginPassword,
                    scriptFilePath,
                    avoidDbTransaction,
                    parameters);
            }
            else
            {
                installer = new SqlScriptInstaller(
                    _installationManager,
                    sqlServerName,
                    portInt,
                    databaseName,
                    loginName,
                    loginPassword,
                    scriptFilePath,
                    avoidDbTransaction,
                    parameters);
            }

            _installationManager.Install(installer);
        }

        /// <summary>
        /// Splits a "server,port" name. With port 0, a parsable suffix supplies the port, else 1433
        /// is used; with an explicit port, the suffix is stripped and the explicit port wins.
        /// Example: "db01,1500" with port 0 gives "db01" and 1500; with port 2000 it gives "db01"
        /// and 2000.
        /// </summary>
        protected
        void AdjustServerAndPort(ref string sqlServerName, ref int sqlServerPort)
        {
            if (sqlServerPort == 0)
            {
                int pi = -1;
                int? playedPort = this.ExtractServerPort(sqlServerName, out pi);

                if (playedPort != null)
                {
                    sqlServerPort = playedPort.Value;
                    // A suffix that does not parse as an integer, such as "db01,abc", is left on
                    // the name untouched.
                    sqlServerName = sqlServerName.Substring(0, pi);
                }
                else
                {
                    sqlServerPort = 1433;
                }
            }
            else
            {
                int pi = -1;
                int? playedPort = this.ExtractServerPort(sqlServerName, out pi);

                if (playedPort != null)
                {
                    sqlServerName = sqlServerName.Substring(0, pi);
                }
            }
        }

        #region "Support methods"

        private
        IProgressReporter CreateCrossDomainProgressWrapperAsIProgressReporter()
        {
            return new CrossDomainProgressWrapper(_installationManager);
        }

        private
        void CreateNonTransactedSqlScriptInstaller<T>(RunInAppDomainInstaller appDomainManager, 
            Guid installationManagerId,
            string sqlServerName,
            int port,
            string databaseName,
            string loginName,
            string loginPassword,
            string fullFilePath)
            where T : SqlServerItemInstaller
        {
            // Always executes directly, with no replacement parameters.
            appDomainManager.CreateAndAddInstaller<NonTransactedSqlInstaller<T>>(
                        CreateConstructorArguments(
                            CreateCrossDomainProgressWrapperAsIProgressReporter(),
                            installationManagerId,
                            sqlServerName,
                            port,
                            databaseName,
                            loginName,
                            loginPassword,
                            fullFilePath,
                            true /* always execute directly */,
                            null
                            )
                        );
        }

        private
        void CreateWFSchemaInstallers(RunInAppDomainInstaller appDomainManager,
            Guid installationManagerId,
            string sqlServerName,
            int port,
            string databaseName,
            string loginName,
            string loginPassword)
        {
            DirectoryInfo scriptsDir = FrameworkDiscovery.GetWWFScriptDirectory();
            // The schema script is queued before the logic script.
            CreateNonTransactedSqlScriptInstaller<SqlScriptInstaller>(
                appDomainManager,
                installationManagerId,
                sqlServerName,
                port,
                databaseName,
                loginName,
                loginPassword,
                Path.Combine(scriptsDir.FullName, "SqlPersistenceService_Schema.sql")
                );
            CreateNonTransactedSqlScriptInstaller<SqlScriptInstaller>(
                appDomainManager,
                installationManagerId,
                sqlServerName,
                port,
                databaseName,
                loginName,
                loginPassword,
                Path.Combine(scriptsDir.FullName, "SqlPersistenceService_Logic.sql")
                );
        }

        private
        void AddNonTransactedSqlInstaller<T>(params object[] constructorParams)
            where T : SqlServerItemInstaller
        {
            // Transaction scopes are not currently supported, so we need another way of making a transaction
            // interface across multiple installers. We will use an AppDomain pairing where the distributed
            // transactions are supported and CRUD commands to the DB are handled through direct SqlCommand
            // executions.
            RunInAppDomainInstaller appDomainManager = new RunInAppDomainInstaller(
                false,
                _installationManager,
                AppDomain.CurrentDomain.BaseDirectory,
                "/"
                );

            appDomainManager.ConfigFileName = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

            appDomainManager.CreateAndAddInstaller<NonTransactedSqlInstaller<T>>(
                CreateConstructorArguments(constructorParams)
                );

            // Complete the install
            _installationManager.Install(appDomainManager);
        }

        private
        int GetSqlServerPort(int? sqlServerPort)
        {
            if (sqlServerPort == null)
            {
                return 0;
            }
            else
            {
                return sqlServerPort.Value;
            }
        }

        private
        int? ExtractServerPort(string sqlServerName, out int portIndex)
        {
            // Only the first comma is used; the remainder must parse whole as an int, so
            // "srv,1433,x" yields no port.
            portIndex = sqlServerName.IndexOf(',');
            int port = 0;

            if (portIndex > -1 && int.TryParse(sqlServerName.Substring(portIndex + 1), out port))
            {
                return (int?)port;
            }
            else
            {
                return null;
            }
        }

        private
        object[] CreateConstructorArguments(params object[] constructorParams)
        {
            // Wraps the array as the single element of an outer array so it is passed as one
            // params argument instead of being spread across constructor arguments.
            return new object[] { constructorParams };
        }

        /// <summary>
        /// Escapes a value so that it can be placed inside a double-quoted process argument.
        /// </summary>
        private static
        string EscapeProcessArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (ch == '"')
                {
                    // n backslashes before a quote become 2n+1: n doubled ones plus one escaping
                    // the quote. Example: a\" becomes a\\\".
                    escaped.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    escaped.Append('\\', backslashes);
                }
                backslashes = 0;
                escaped.Append(ch);
            }
            // Trailing backslashes are doubled so the closing quote added by the caller is not
            // escaped.
            escaped.Append('\\', backslashes * 2);

            return escaped.ToString();
        }

        #endregion
	}
}

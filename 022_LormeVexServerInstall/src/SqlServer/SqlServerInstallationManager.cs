using System;
using System.Configuration.Install;
using System.Data.SqlClient;
using LormeVexServer.Install.Common.Installers;
using LormeVexServer.Install.SqlServer.Installers;
using LormeVexServer.Install.Common;
using System.IO;
using LormeVexServer.Install.UI.Installers;

namespace LormeVexServer.Install.SqlServer
{
    /// <summary>
    /// Provides mechanisms for installing LormeVexServer SQL server related components.
    /// </summary>
    public class SqlServerInstallationManager
    {
        private InstallationManager _installationManager;

        /// <summary>
        /// Creates a new SQL Server installer
        /// </summary>
        /// <param name="installationManager">The manager used for running installers</param>
        public SqlServerInstallationManager(InstallationManager installationManager)
        {
            _installationManager = installationManager;
        }

        /// <summary>
        /// Creates a new database based on script in the installation package
        /// </summary>
        /// <param name="sqlServerName">The name of SQLServer on which the database should be created</param>
        /// <param name="databaseName">The name of the database to create</param>
        /// <param name="loginName">The logon name to use for accessing SQLServer</param>
        /// <param name="loginPassword">The password to use for accessing SQLServer</param>
        public void CreateDatabase(string sqlServerName, string databaseName, string loginName, string loginPassword, string lormevexServerSqlScriptPath, int progressPercent)
        {
            // The child installers run in the order they are added, so the database must exist
            // before any script runs in it.
            Installer installer = new Installer();

            // Create the database
            NewDatabaseInstaller dbInstaller = new NewDatabaseInstaller(_installationManager, sqlServerName, databaseName, loginName, loginPassword);
            installer.Installers.Add(dbInstaller);
            if (progressPercent > 0)
            {
                AddProgressPercentCompleteInstaller i = new AddProgressPercentCompleteInstaller(_installationManager);
                // Each of the five steps reports a fifth of the total. Integer division drops the
                // remainder, so a total of 12 reports 2 per step, which is 10 in all.
                i.Percent = progressPercent / 5;
                installer.Installers.Add(i);
            }

            //Use the LormeVexServer SQL script.
            LormeVexServerSqlScriptInstaller lormevexServerSqlScriptInstaller = new LormeVexServerSqlScriptInstaller(_installationManager, sqlServerName, databaseName, loginName, loginPassword, lormevexServerSqlScriptPath, true);
            installer.Installers.Add(lormevexServerSqlScriptInstaller);
            if (progressPercent > 0)
            {
                AddProgressPercentCompleteInstaller i = new AddProgressPercentCompleteInstaller(_installationManager);
                i.Percent = progressPercent / 5;
                installer.Installers.Add(i);
            }

            //We need to run Microsofts Workflow tables and logic so that the designers will work
            DirectoryInfo wwfScriptDirectory = FrameworkDiscovery.GetWWFScriptDirectory();
            SqlScriptInstaller wwfSchemaInstaller = new SqlScriptInstaller(_installationManager, sqlServerName, databaseName, loginName, loginPassword, Path.Combine(wwfScriptDirectory.FullName, "SqlPersistenceService_Schema.sql"), true);
            installer.Installers.Add(wwfSchemaInstaller);
            if (progressPercent > 0)
            {
                AddProgressPercentCompleteInstaller i = new AddProgressPercentCompleteInstaller(_installationManager);
                i.Percent = progressPercent / 5;
                installer.Installers.Add(i);
            }
            wwfSchemaInstaller = new SqlScriptInstaller(_installationManager, sqlServerName, databaseName, loginName, loginPassword, Path.Combine(wwfScriptDirectory.FullName, "SqlPersistenceService_Logic.sql"), true);
            installer.Installers.Add(wwfSchemaInstaller);
            if (progressPercent > 0)
            {
                AddProgressPercentCompleteInstaller i = new AddProgressPercentCompleteInstaller(_installationManager);
                i.Percent = progressPercent / 5;
                installer.Installers.Add(i);
            }

            //Setup some ASP.NET tables in the database
            DirectoryInfo aspNetScriptDirectory = FrameworkDiscovery.GetAspNetScriptDirectory();
            string commandLineParameters;
            
            // SQL authentication is used only when both the login name and the password are given.
            // Otherwise aspnet_regsql uses integrated security (-E).
            if (!string.IsNullOrEmpty(loginName) && !string.IsNullOrEmpty(loginPassword))
            {
                // Double quotes in values are escaped so that each value stays one argument. -A
                // all installs every ASP.NET feature.
                commandLineParameters = string.Format("-S \"{0}\" -d \"{1}\" -U \"{2}\" -P \"{3}\" -A all", EscapeArgument(sqlServerName), EscapeArgument(databaseName), EscapeArgument(loginName), EscapeArgument(loginPassword));
            }
            else
            {
                commandLineParameters = string.Format("-S \"{0}\" -d \"{1}\" -E -A all", EscapeArgument(sqlServerName), EscapeArgument(databaseName));
            }
            // aspnet_regsql is given 60000 ms, which is one minute.
            ExecuteProcessInstaller aspNetDBRegistration = new ExecuteProcessInstaller(aspNetScriptDirectory.FullName + "\\aspnet_regsql.exe", commandLineParameters, 60000);

            installer.Installers.Add(aspNetDBRegistration);
            if (progressPercent > 0)
            {
                AddProgressPercentCompleteInstaller i = new AddProgressPercentCompleteInstaller(_installationManager);
                i.Percent = progressPercent / 5;
                installer.Installers.Add(i);
            }

            _installationManager.Install(installer);
        }

        private static string EscapeArgument(string value)
        {
            // Only double quotes are escaped here. A null value stays null and formats as an empty
            // string.
            return value == null ? null : value.Replace("\"", "\\\"");
        }

        /// <summary>
        /// Removes an existing database.
        /// </summary>
        /// <param name="sqlServerName">The name of SQLServer from which the database should be removed</param>
        /// <param name="databaseName">The name of the database to remove</param>
        /// <param name="loginName">The logon name to use for accessing SQLServer</param>
        /// <param name="loginPassword">The password to use for accessing SQLServer</param>
        /// <param name="ignoreMissingDatabase">True if this method should ignore that specified database does not exist</param>
        public void RemoveDatabase(string sqlServerName, string databaseName, string loginName, string loginPassword, bool ignoreMissingDatabase)
        {
            RemoveDatabaseInstaller dbInstaller = new RemoveDatabaseInstaller(_installationManager, sqlServerName, databaseName, loginName, loginPassword, ignoreMissingDatabase);
            _installationManager.Install(dbInstaller);
        }

        /// <summary>
        /// Adds a database user to a specified database
        /// </summary>
        /// <param name="sqlServerName">The name of SQLServer in which the database resides</param>
        /// <param name="databaseName">The name of the database to create the user in.</param>
        /// <param name="loginName">The logon name to use for accessing SQLServer</param>
        /// <param name="loginPassword">The password to use for accessing SQLServer</param>
        /// <param name="userName">The name of the database user to create</param>
        /// <param name="userPassword">The password of the login to create for the user</param>
        public void AddDatabaseUser(string sqlServerName, string databaseName, string loginName, string loginPassword, string userName, string userPassword)
        {
            AddDatabaseUserInstaller dbUserInstaller = new AddDatabaseUserInstaller(_installationManager, sqlServerName, databaseName, loginName, loginPassword, userName, userPassword);
            _installationManager.Install(dbUserInstaller);
        }

        /// <summary>
        /// Removes a database user from a specified database.
        /// </summary>
        /// <param name="sqlServerName">The name of SQLServer in which the database resides</param>
        /// <param name="databaseName">The name of the database in which the database user should be removed from</param>
        /// <param name="loginName">The logon name to use for accessing SQLServer</param>
        /// <param name="loginPassword">The password to use for accessing SQLServer</param>
        /// <param name="userName">The name of the database user to remove</param>
        /// <param name="removeLogin">True if the login that matches the user name should be removed from SQLServer</param>
        /// <param name="ignoreMissingDatabaseUser">True to ignore the fact that the specified database user is missing</param>
        public void RemoveDatabaseUser(string sqlServerName, string databaseName, string loginName, string loginPassword, string userName, bool removeLogin, bool ignoreMissingDatabaseUser)
        {
            RemoveDatabaseUserInstaller dbUserInstaller = new RemoveDatabaseUserInstaller(_installationManager, sqlServerName, databaseName, loginName, loginPassword, userName, removeLogin, ignoreMissingDatabaseUser);
            _installationManager.Install(dbUserInstaller); 
        }

		/// <summary>
		/// Installs a new database on a SQL server.
		/// Will not create a database (throws an error if the database does not exist).
		/// </summary>
		/// <param name="sqlServerName">The name of SQLServer on which the database or database user should be created</param>
		/// <param name="databaseName">The name of the database to create or to create the database user in.</param>
		/// <param name="loginName">The user name to use when logging into the SQL server instance</param>
		/// <param name="loginPassword">The passwrod to use when logging into the SQL server instance</param>
		/// <param name="scriptFilePath">Path to the LormeVexServer SQL file that holds the schema and data that should be installed into the database.</param>
		/// <param name="avoidDbTransaction">True if the installation code should not attempt to wrap the installation in a transaction. Notice that 
		/// some database scripts requires this to work correctly. This will probable change in the future releases.</param>
		public void ExecuteDatabaseScript(string sqlServerName, string databaseName, string loginName, string loginPassword, string scriptFilePath, bool avoidDbTransaction, bool isLormeVexServerScript)
		{
			// isLormeVexServerScript decides whether the "---" XML header is honoured. A plain script
			// runs chunk by chunk with no condition checks.
			Installer installer = null;
			if (isLormeVexServerScript)
			{
				installer = new LormeVexServerSqlScriptInstaller(_installationManager, sqlServerName, databaseName, loginName, loginPassword, scriptFilePath, avoidDbTransaction);
			}
			else
			{
				installer = new SqlScriptInstaller(_installationManager, sqlServerName, databaseName, loginName, loginPassword, scriptFilePath, avoidDbTransaction);
			}
			
			_installationManager.Install(installer);
		}

		/// <summary>
		/// Alters the database changing two page type paths
		/// </summary>
		/// <param name="sqlServerName">The name of SQLServer to connect to</param>
		/// <param name="databaseName">The name of the database to alter</param>
		/// <param name="loginName">A login to use when connecting to the SQL server</param>
        /// <param name="loginPassword">The password to use when connecting to the SQL server</param>
        /// <param name="uiPath">The path to the Web UI application</param>
		public void SetBuiltInPageTypePaths(string sqlServerName, string databaseName, string loginName, string loginPassword, string uiPath, bool avoidDbTransaction)
		{
			Installer installer = new Installer();

			// Single quotes in the combined path are doubled so the path can sit inside the SQL
			// string literal. A null path becomes an empty Filename.
			string updateRootCommand = string.Format(@"update [tblPageType] set [Filename] = '{0}' where [Name] = 'SysRoot'", (UriSupport.Combine(uiPath, @"edit/workspace.aspx") ?? string.Empty).Replace("'", "''"));
			// The leading slash differs from the SysRoot path. The result depends on how
			// UriSupport.Combine joins the two parts.
			string updateWasteCommand = string.Format(@"update [tblPageType] set [Filename] = '{0}' where [Name] = 'SysRecycleBin'", (UriSupport.Combine(uiPath, @"/edit/wastebasketpage.aspx") ?? string.Empty).Replace("'", "''"));

			installer.Installers.Add(new SqlQueryInstaller(_installationManager, sqlServerName, databaseName, loginName, loginPassword, updateRootCommand, avoidDbTransaction));
			installer.Installers.Add(new SqlQueryInstaller(_installationManager, sqlServerName, databaseName, loginName, loginPassword, updateWasteCommand, avoidDbTransaction));

			_installationManager.Install(installer);
		}
    }
}

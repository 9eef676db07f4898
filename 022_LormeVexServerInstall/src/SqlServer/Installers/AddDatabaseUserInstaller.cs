/*
 * Creates a SQL Server login, when none exists under the given name, and a database user of the
 * same name in the db_owner role, and on rollback drops only what it created. Install records in
 * two flags which objects it made, and Rollback reads those flags to decide what to drop. The name
 * is written into bracketed identifiers with ']' doubled and into quoted strings with a single
 * quote doubled. The password is embedded the same way.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Management.Automation.Runspaces;

namespace LormeVexServer.Install.SqlServer.Installers
{
    /// <summary>
    /// Adds a database user to a specified database
    /// </summary>
    internal class AddDatabaseUserInstaller : SqlServerItemInstaller
    {
        /// <summary>
        /// Holds the trimmed name, which serves both as the login name and as the database user
        /// name.
        /// </summary>
        private string _userName;
        private string _password;
        /// <summary>
        /// Set only after CREATE LOGIN has run in this installer, so Rollback leaves a login that
        /// already existed untouched.
        /// </summary>
        private bool _createdLogin;
        private bool _createdUser;

        internal AddDatabaseUserInstaller(InstallationManager installationManager, string sqlServerName, string databaseName, string loginName, string loginPassword, string userName, string userPassword)
            :base(installationManager, sqlServerName, databaseName, loginName, loginPassword)
        {
            // Trim strips leading and trailing spaces and square brackets, so " [app] " becomes
            // "app" while inner characters stay. A null userName throws here.
            this._userName = userName.Trim(new char[]{' ', '[', ']'}); 
            this._password = userPassword;
        }

        public override void Install(IDictionary stateSaver)
        {	
            base.Install(stateSaver);
         
            //Create the database user but throw if the name already is in use
            if (Discovery.UserExists(DatabaseName, _userName))
            {
                // Thrown before anything is created, so both flags stay false and Rollback drops
                // nothing.
                throw new ApplicationException(string.Format("User {0} already exists in database {1}", _userName, DatabaseName));
            }

            if (!Discovery.LoginExists(_userName))
            {
                SqlCommand createLoginCommand = CreateCommand(true, false);
                // For the name a]b and the password O'k the text becomes CREATE LOGIN [a]]b] WITH
                // PASSWORD = 'O''k';. A null password is sent as an empty string.
                createLoginCommand.CommandText = string.Format("CREATE LOGIN [{0}] WITH PASSWORD = '{1}';", _userName.Replace("]", "]]"), (_password ?? string.Empty).Replace("'", "''"));
                createLoginCommand.CommandType = CommandType.Text;
                createLoginCommand.ExecuteNonQuery();
                _createdLogin = true;
            }

            SqlCommand createUserCommand = CreateCommand(false, false);
            // Both statements run as one batch. The user o'neil becomes [o'neil] in CREATE USER
            // and 'o''neil' as the role member.
            createUserCommand.CommandText = string.Format("CREATE USER [{0}] FOR LOGIN [{0}];EXEC sp_addrolemember @rolename = 'db_owner' ,@membername='{1}';", _userName.Replace("]", "]]"), _userName.Replace("'", "''"));
            createUserCommand.CommandType = CommandType.Text;
            _createdUser = true;
            createUserCommand.ExecuteNonQuery();
        }

		public override void Rollback(IDictionary savedState)
		{
			// Runs before this installer's own drops, and the user is dropped before the login.
			base.Rollback(savedState);

			// Each drop has its own try block, so a failure to drop the user is reported and the
			// login drop is still attempted. Only a user created here is dropped.
			if (_createdUser)
			try
			{
                SqlCommand dropUserCommand = CreateCommand(false, false);
				dropUserCommand.CommandText = string.Format("DROP USER [{0}]", _userName.Replace("]", "]]"));
                dropUserCommand.CommandType = CommandType.Text;
				dropUserCommand.ExecuteNonQuery();
			}
			catch (Exception dropUserException)
			{
                InstallationManager.WriteProgress(dropUserException, String.Format(LormeVexServer.Install.Properties.Resources.ErrorDroppingDatabaseUserFormat, _userName));
            }

            if (_createdLogin)
            {
                try
                {
                    SqlCommand dropLoginCommand = CreateCommand(true, false);
                    dropLoginCommand.CommandText = string.Format("DROP LOGIN [{0}]", _userName.Replace("]", "]]"));
                    dropLoginCommand.CommandType = CommandType.Text;
                    dropLoginCommand.ExecuteNonQuery();
                }
                catch (Exception dropUserException)
                {
                    InstallationManager.WriteProgress(dropUserException, String.Format(LormeVexServer.Install.Properties.Resources.ErrorDroppingLoginFormat, _userName));
                }
            }
		}
    }
}

/*
 * Drops a database user and, when requested, that user's server login. Install checks through
 * Discovery before each step. The user is dropped only when the database exists, and the login
 * step runs afterwards whether or not the database was found. A missing user or a missing login
 * either writes a warning or throws InstallException, depending on one flag that both steps share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.Data;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.SqlServer.Installers
{
    internal class RemoveDatabaseUserInstaller : SqlServerItemInstaller
    {
        string _userName;
        bool _removeLogin;
        /// <summary>
        /// Controls what happens for both a missing user and a missing login.
        /// </summary>
        bool _ignoreMissingDatabaseUser;
        
        internal RemoveDatabaseUserInstaller
        (
            InstallationManager installationManager,
            string sqlServerName,
            string databaseName,
            string loginName,
            string loginPassword,
            string userName,
            bool removeLogin,
            bool ignoreMissingDatabaseUser
        )
            : base(installationManager, sqlServerName, databaseName, loginName, loginPassword)
        {
            this._userName = userName;
            this._removeLogin = removeLogin;
            this._ignoreMissingDatabaseUser = ignoreMissingDatabaseUser;
        }

        private static string EscapeIdentifier(string name)
        {
            // Doubling "]" keeps the name inside its square brackets, so "a]b" is written as
            // "a]]b".
            return name == null ? null : name.Replace("]", "]]");
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // Remove User from database
            if (Discovery.DatabaseExists(this.DatabaseName))
            {
                if (Discovery.UserExists(this.DatabaseName, this._userName))
                {
                    SqlCommand command = this.CreateCommand(false, true);
                    command.CommandText = string.Format("DROP USER [{0}];", EscapeIdentifier(this._userName));
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                }
                else if (this._ignoreMissingDatabaseUser)
                {
                    this.InstallationManager.WriteProgress(ProgressType.Warning, string.Format(Resources.WarningMissingDatabaseUserNotDeletedFormat, _userName));
                }
                else
                {
                    // Thrown only when the database exists, the user does not, and the ignore flag
                    // is off.
                    throw new InstallException(string.Format("User {0} does not exist in database {1}", this._userName, this.DatabaseName));
                }
            }
            // remove the login if required
            if (this._removeLogin)
            {
                // The login is looked up, and dropped, under the same name as the database user.
                if (!Discovery.LoginExists(this._userName))
                {
                    if (this._ignoreMissingDatabaseUser)
                    {
                        this.InstallationManager.WriteProgress(ProgressType.Warning, string.Format(Resources.WarningMissingDatabaseLoginNotDeletedFormat, _userName));
                    }
                    else
                    {
                        throw new InstallException(string.Format("Login {0} does not exist on database server instance {1}", this._userName, this.SqlServerName));
                    }
                }
                else
                {
                    // Runs after the user step, so by this point any database user with that name
                    // has already been dropped.
                    SqlCommand command = this.CreateCommand(true, true);
                    command.CommandText = string.Format("DROP LOGIN [{0}];", EscapeIdentifier(this._userName));
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}

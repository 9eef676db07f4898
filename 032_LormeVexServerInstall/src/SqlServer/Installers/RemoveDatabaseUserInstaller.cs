/*
 * Drops a user from a database and, optionally, the server login of the same name. The work
 * happens only in Install. A missing user or login raises an InstallException, unless the ignore
 * flag is set, in which case a warning is written instead. If the database itself does not exist,
 * the user step is skipped without any message, and the login step still runs.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Configuration.Install;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.SqlServer.Installers
{
    public class RemoveDatabaseUserInstaller : SqlServerItemInstaller
    {
        /// <summary>
        /// Used both as the database user name and as the login name when _removeLogin is set.
        /// </summary>
        private string _userName;

        private bool _removeLogin;
        /// <summary>
        /// Governs both missing cases, the database user and the server login.
        /// </summary>
        private bool _ignoreMissingDatabaseUser;

        #region Constructors

        public RemoveDatabaseUserInstaller(IProgressReporter progressReporter, Guid installationManagerId
            , string sqlServerName, int sqlServerPort, string databaseName, string loginName, string loginPassword, 
            string userName, bool removeLogin, bool ignoreMissingDatabaseUser) : base(progressReporter, installationManagerId, sqlServerName, sqlServerPort, databaseName, loginName, loginPassword)
        {
            SetFields(userName, removeLogin, ignoreMissingDatabaseUser);
        }

        public RemoveDatabaseUserInstaller(InstallationManager installationManager
            , string sqlServerName, int sqlServerPort, string databaseName, string loginName, string loginPassword, 
            string userName, bool removeLogin, bool ignoreMissingDatabaseUser) 
            : base(installationManager, sqlServerName, sqlServerPort, databaseName, loginName, loginPassword)
        {
            SetFields(userName, removeLogin, ignoreMissingDatabaseUser);
        }

        private void SetFields(string userName, bool removeLogin, bool ignoreMissingDatabaseUser)
        {
            _userName = userName;
            _removeLogin = removeLogin;
            _ignoreMissingDatabaseUser = ignoreMissingDatabaseUser;
        }

        #endregion

        #region Methods (install / commit / rollback)

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // Checking the database first avoids connecting to one that does not exist; when it is
            // absent, control goes straight to the login step.
            if (Discovery.DatabaseExists(DatabaseName))
            {
                if (Discovery.UserExists(DatabaseName, _userName))
                {
                    // Requests a command that takes part in the factory's shared transaction for
                    // this database.
                    using (SqlCommand sqlCommand = (SqlCommand)ConnectionFactory.CreateCommand(true))
                    {
                        // ']' is doubled so that a name such as a]b stays inside the brackets as
                        // [a]]b].
                        sqlCommand.CommandText = string.Format("DROP USER [{0}];", _userName.Replace("]", "]]"));
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.ExecuteNonQuery();
                    }
                }
                else if (_ignoreMissingDatabaseUser)
                {
                    InstallationManager.WriteProgress(ProgressType.Warning, string.Format(Properties.Resources.WarningMissingDatabaseUserNotDeletedFormat, _userName));
                }
                else
                {
                    throw new InstallException(string.Format("User {0} does not exist in database {1}", _userName, DatabaseName));
                }
            }

            // Logins exist at server level, so this step uses the master connection factory
            // instead of the target-database one.
            if (_removeLogin)
            {
                if (!Discovery.LoginExists(_userName))
                {
                    if (_ignoreMissingDatabaseUser)
                    {
                        InstallationManager.WriteProgress(ProgressType.Warning, string.Format(Properties.Resources.WarningMissingDatabaseLoginNotDeletedFormat, _userName));
                        // Returning here simply ends Install, because removing the login is its
                        // last step.
                        return;
                    }

                    throw new InstallException(string.Format("Login {0} does not exist on database server instance {1}", _userName, SqlServerName));
                }

                using (SqlCommand sqlCommand = (SqlCommand)MasterDbConnectionFactory.CreateCommand(true))
                {
                    sqlCommand.CommandText = string.Format("DROP LOGIN [{0}];", _userName.Replace("]", "]]"));
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}

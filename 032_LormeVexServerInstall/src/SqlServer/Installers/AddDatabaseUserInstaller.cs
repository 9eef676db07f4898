/*
 * Creates a SQL Server login when one with the user's name is missing, then creates a database
 * user for that login and adds it to db_owner. Rollback undoes only what this installer may have
 * created. Install first uses Discovery to refuse an existing user. It then creates the login
 * through the master-database factory only if Discovery finds none, and creates the user through
 * the target-database factory. Two flags carry that outcome from Install to Rollback: the login is
 * dropped only if it was created here, and the user is dropped whenever its creation was
 * attempted. The user name is trimmed of brackets and spaces at construction and is escaped
 * wherever it is placed in SQL text.
 */
using System.Collections;
using System.Data;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Properties;
using System;

namespace LormeVexServer.Install.SqlServer.Installers
{
    public class AddDatabaseUserInstaller : SqlServerItemInstaller
    {
        string _userName;
        string _password;
        /// <summary>
        /// Set only after CREATE LOGIN succeeds, so Rollback never drops a login that existed
        /// beforehand.
        /// </summary>
        bool _createdLogin;
        /// <summary>
        /// The name says "may" because the flag is set before the user batch runs, so it also
        /// covers a batch that failed partway.
        /// </summary>
        bool _mayHaveCreatedUser;

        /// <summary>
        /// Constructor that uses an existing InstallationManager. Both constructors end in
        /// SetUsernameAndPassword, so the name normalisation happens however the installer is
        /// built.
        /// </summary>
        public AddDatabaseUserInstaller(InstallationManager installationManager, string sqlServerName, int sqlServerPort, string databaseName,
            string loginName, string loginPassword, string userName, string userPassword)
            : base(installationManager, sqlServerName, sqlServerPort, databaseName, loginName, loginPassword)
        {
            SetUsernameAndPassword(userName, userPassword);
        }

        public AddDatabaseUserInstaller(IProgressReporter progressReporter, Guid installationManagerId, string sqlServerName, int sqlServerPort, string databaseName,
            string loginName, string loginPassword, string userName, string userPassword)
            : base(progressReporter, installationManagerId, sqlServerName, sqlServerPort, databaseName, loginName, loginPassword)
        {
            SetUsernameAndPassword(userName, userPassword);
        }

        /// <summary>
        /// The base class runs first. After that, the duplicate check throws ApplicationException
        /// before anything is created, so a duplicate user leaves both flags false.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (this.Discovery.UserExists(this.DatabaseName, this._userName))
            {
                throw new ApplicationException(string.Format("User {0} already exists in database {1}", this._userName, this.DatabaseName));
            }
            // Logins are server-level, so this check and the CREATE LOGIN go through the
            // master-database factory. A login that already exists is reused with its current
            // password, and _createdLogin stays false.
            if (!this.Discovery.LoginExists(this._userName))
            {
                IDbCommand cmd = this.MasterDbConnectionFactory.CreateCommand(false);
                // The name goes inside square brackets and the password inside single quotes. Each
                // is escaped for its own delimiter, and a null password becomes an empty string.
                cmd.CommandText = string.Format("CREATE LOGIN [{0}] WITH PASSWORD = '{1}';", EscapeIdentifier(_userName), EscapeLiteral(_password));
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
                this._createdLogin = true;
            }

            IDbCommand userCmd = this.ConnectionFactory.CreateCommand(false);
            // The user name appears twice: as a bracketed identifier and as the @membername string
            // literal. That is why it goes through both escapes.
            userCmd.CommandText = string.Format("CREATE USER [{0}] FOR LOGIN [{0}];EXEC sp_addrolemember @rolename = 'db_owner' ,@membername='{1}';", EscapeIdentifier(this._userName), EscapeLiteral(this._userName));
            userCmd.CommandType = CommandType.Text;
            // Set before execution so that if CREATE USER succeeds and sp_addrolemember then
            // fails, Rollback still issues DROP USER.
            this._mayHaveCreatedUser = true;
            userCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Each drop is wrapped in its own try/catch and reports failure through ProgressReporter
        /// instead of throwing. A failed user drop therefore does not stop the login drop.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // This unbraced if governs the whole try/catch below.
            if (this._mayHaveCreatedUser)
            try
            {
                IDbCommand cmd = this.ConnectionFactory.CreateCommand(false);
                cmd.CommandText = string.Format("DROP USER [{0}]", EscapeIdentifier(this._userName));
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                this.ProgressReporter.WriteProgress(ex, string.Format(Resources.ErrorDroppingDatabaseUserFormat, this._userName));
            }
            if (this._createdLogin)
            {
                try
                {
                    IDbCommand cmd = this.MasterDbConnectionFactory.CreateCommand(false);
                    cmd.CommandText = string.Format("DROP LOGIN [{0}]", EscapeIdentifier(this._userName));
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    this.ProgressReporter.WriteProgress(ex, string.Format(Resources.ErrorDroppingLoginFormat, this._userName));
                }
            }
        }

        private void SetUsernameAndPassword(string userName, string userPassword)
        {
            // Strips these characters only from the ends. For example, " [appUser] " becomes
            // "appUser". A null userName throws NullReferenceException here.
            this._userName = userName.Trim(new char[] { '[', ']' , ' ' });
            this._password = userPassword;
        }

        private static string EscapeIdentifier(string name)
        {
            // Doubles each closing bracket for use inside [...]. For example, a]b becomes a]]b.
            // Null becomes empty.
            return (name ?? string.Empty).Replace("]", "]]");
        }

        private static string EscapeLiteral(string value)
        {
            // Doubles each single quote for use inside '...'. For example, O'Neil becomes O''Neil.
            // Null becomes empty.
            return (value ?? string.Empty).Replace("'", "''");
        }
    }
}

namespace LormeVexServer.Install.Wizard.Wizards
{
    using System;
    using LormeVexServer.Install.SqlServer;
    using Microsoft.Win32;

    public class SqlServerWizardHelper
    {
        private const string _LormeVexServerKey = @"HKEY_LOCAL_MACHINE\Software\LormeVexServer";
        private const string _DbInstanceValueName = "DefaultDbInstance";

        private readonly string[] _KnownDbInstanceNames = new[] { @".\SQLEXPRESS", "." };

        private WizardBase _wizard;
        private VersionedReferenceTypeValue<string> _databaseName = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _lormevexDbUserName = new VersionedReferenceTypeValue<string>();

        public SqlServerWizardHelper(WizardBase wizard)
        {
            _wizard = wizard;
            DatabaseServerPort = 1433;
            ConnectToDbWithWindowsAuthentication = true;
        }

        /// <summary>
        /// Installer connections follow the user's authentication choice and detect a server if
        /// none is set; other connections always log in with SQL credentials and use
        /// DatabaseServerName as it stands.
        /// </summary>
        public SqlServerDiscovery GetSqlDiscovery(DbConnectionUserType type)
        {
            SqlServerDiscovery sqlDiscovery;

            //get default database server
            if (type == DbConnectionUserType.Installer)
            {
                sqlDiscovery = new SqlServerDiscovery(GetDatabaseServerNameWithDetection());
                sqlDiscovery.ServerPort = DatabaseServerPort;
                sqlDiscovery.UseWindowsAuthentication = ConnectToDbWithWindowsAuthentication;
                //only assign credentials when Windows Authentication is not used
                if (!ConnectToDbWithWindowsAuthentication)
                {
                    sqlDiscovery.SQLServerLoginName = DatabaseLoginName;
                    sqlDiscovery.SQLServerLoginPassword = DatabaseLoginPassword;
                }
            }
            // get lormevex exclusive user, or whatever user is named
            else
            {
                // No detection here, so a null or empty DatabaseServerName reaches the discovery
                // unchanged.
                sqlDiscovery = new SqlServerDiscovery(DatabaseServerName);
                sqlDiscovery.ServerPort = DatabaseServerPort;
                sqlDiscovery.UseWindowsAuthentication = false;
                sqlDiscovery.SQLServerLoginName = LormeVexDbUserName;
                sqlDiscovery.SQLServerLoginPassword = LormeVexDbPassword;
            }

            return sqlDiscovery;
        }

        /// <summary>
        /// Gets the configured database server name, or detects a default database instance if none is set.
        /// </summary>
        /// <returns>The database server name, or an empty string if no instance could be detected</returns>
        public string GetDatabaseServerNameWithDetection()
        {
            // An explicit server name always takes precedence over the registry and the probing.
            if (!string.IsNullOrEmpty(DatabaseServerName))
            {
                return DatabaseServerName;
            }

            return GetDefaultDatabaseInstance();
        }

        #region DefaultDbInstance

        /// <summary>
        /// The registry value is read first and, once written, reused on later runs, even when it
        /// is empty because no probe succeeded.
        /// </summary>
        private string GetDefaultDatabaseInstance()
        {
            //see if the DefaultDbInstance exists in the Registry
            string defaultDbInstance = (string)Registry.GetValue(_LormeVexServerKey, _DbInstanceValueName, null);
            if (defaultDbInstance == null)
            {
                defaultDbInstance = String.Empty;

                //try to default to a list of common database instance names
                foreach (string dataSource in _KnownDbInstanceNames)
                {
                    // Replaces every dot, so @".\SQLEXPRESS" on a machine named BUILD01 becomes
                    // @"BUILD01\SQLEXPRESS" and "." becomes "BUILD01".
                    string source = dataSource.Replace(".", System.Environment.MachineName);

                    // Probes always use port 1433 and the "master" database, whatever
                    // DatabaseServerPort holds, with the same credentials the installer connection
                    // uses.
                    string connectionString = SqlServerDiscovery.GetConnectionString(
                        source,
                        "master",
                        1433,
                        ConnectToDbWithWindowsAuthentication,
                        DatabaseLoginName,
                        DatabaseLoginPassword,
                        10);

                    // The first instance that answers wins, so the order of the known names
                    // decides the preference.
                    if (SqlServerDiscovery.TestConnection(connectionString))
                    {
                        defaultDbInstance = source;
                        break;
                    }

                }

                //store our discovered DbInstance in the registry
                Registry.SetValue(_LormeVexServerKey, _DbInstanceValueName, defaultDbInstance);
            }

            return defaultDbInstance;
        }

        #endregion

        #region DB Connection Properties

        public string DatabaseServerName { get; set; }
        public int DatabaseServerPort { get; set; }

        /// <summary>
        /// While values are locked, or when nothing has been set, the stored value comes back
        /// untouched; otherwise the name is rebuilt from the original value on every read.
        /// </summary>
        public string DatabaseName
        {
            get
            {
                //If wizard values are locked or if database name is null or empty we don't need to bother
                if (this._wizard.ValuesLocked || string.IsNullOrEmpty(this._databaseName.Value))
                {
                    return this._databaseName.Value;
                }

                //Replace the seed name first
                string val = this._wizard.ReplaceSeedName(this._databaseName.OriginalValue, 120);

                //Make sure we trim any whites pace from the end
                val = val.TrimAll();

                //If the wizard is instructed to guarantee unique values (if they are taken, altering database instance makes sense)
                //otherwise altering names should not be neccesary
                if (this._wizard.GenerateUniqueValues && !string.IsNullOrEmpty(DatabaseServerName))
                {
                    SqlServerDiscovery sql = (this.GetSqlDiscovery(DbConnectionUserType.Installer));
                    val = UniqueNaming.GetUniqueName(val, (name) => !sql.DatabaseExists(name));
                }

                return val;
            }
            set { this._databaseName.Value = value; }
        }

        public bool ConnectToDbWithWindowsAuthentication { get; set; }
        public string DatabaseLoginName { get; set; }
        public string DatabaseLoginPassword { get; set; }

        public string LormeVexDbUserName
        {
            get
            {
                //If wizard values are locked or if user name is null or empty we don't need to bother
                if (this._wizard.ValuesLocked || string.IsNullOrEmpty(this._lormevexDbUserName.Value))
                {
                    return this._lormevexDbUserName.Value;
                }

                //Replace the seed name first
                string val = this._wizard.ReplaceSeedName(this._lormevexDbUserName.OriginalValue, 120);

                //Make sure we trim any whites pace from the end
                val = val.TrimAll();

                //If the wizard is instructed to guarantee unique values (if they are taken, altering database instance makes sense)
                //otherwise altering names should not be neccesary
                if (this._wizard.GenerateUniqueValues && !string.IsNullOrEmpty(DatabaseServerName))
                {
                    SqlServerDiscovery sql = (this.GetSqlDiscovery(DbConnectionUserType.Installer));
                    val = UniqueNaming.GetUniqueName(val, (name) => !sql.LoginExists(name));
                }

                return val;
            }
            set { this._lormevexDbUserName.Value = value; }
        }

        public string LormeVexDbPassword { get; set; }

        public bool ExistingDatabase
        {
            get { return GetSqlDiscovery(DbConnectionUserType.Installer).DatabaseExists(this.DatabaseName); }
        }

        public bool UserExistsInDatabase
        {
            // Short-circuits so the user check only runs when the database exists.
            get { return this.ExistingDatabase && GetSqlDiscovery(DbConnectionUserType.Installer).UserExists(this.DatabaseName, this.LormeVexDbUserName); }
        }

        public string DatabaseConnectionString
        {
            // Uses the LormeVexServer login, so it always carries SQL credentials, never Windows
            // Authentication.
            get { return GetSqlDiscovery(DbConnectionUserType.LormeVexServer).GetConnectionString(this.DatabaseName); }
        }
        #endregion
    }
}

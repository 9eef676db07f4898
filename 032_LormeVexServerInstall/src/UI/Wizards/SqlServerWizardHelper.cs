/*
 * Collects SQL Server connection settings for an install wizard, finds a default local instance,
 * checks the server for existing databases and logins, and builds the product connection string.
 * The base class holds the settings. GetSqlDiscovery turns them into a SqlServerDiscovery using
 * either the installer's credentials or the product's. The existence checks and the unique-name
 * entries always use the installer variant. The generic subclass adds a SqlServerControl page:
 * PreShow creates and fills the control and inserts it into the wizard, and PostShow copies the
 * user's entries back. The database name and product login name are seedable, so the control is
 * refilled whenever the wizard's seed name changes.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.SqlServer;
using Microsoft.Win32;

namespace LormeVexServer.Install.UI.Wizards
{
    /// <summary>
    /// Its WizardSummaryItem properties feed the wizard summary. The constructor sets defaults for
    /// the port and installer authentication, and every other setting starts as null or false.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources))]
    public class SqlServerWizardHelper
    {
        /// <summary>
        /// Registry location of the remembered default instance. GetDefaultDatabaseInstance reads
        /// it and writes it back after each detection.
        /// </summary>
        const string _LormeVexServerKey = @"HKEY_LOCAL_MACHINE\Software\LormeVexServer";
        const string _DbInstanceValueName = "DefaultDbInstance";
        private WizardBase _wizard;
        /// <summary>
        /// Candidate instances, tried in this order: the named SQLEXPRESS instance first, then the
        /// default instance. Each dot is replaced by the machine name before use.
        /// </summary>
        private readonly string[] _KnownDbInstanceNames = { @".\SQLEXPRESS", "." };

        #region Data

        /// <summary>
        /// Backing stores for the two seedable names. The getters pass them through the wizard's
        /// ReplaceSeedName, and the same objects are handed to AppendUniqueNameEntry in
        /// UniqueNameEntries.
        /// </summary>
        private VersionedReferenceTypeValue<string> _databaseName = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _productDbUserName = new VersionedReferenceTypeValue<string>();

        #endregion
        
        public SqlServerWizardHelper(WizardBase wizard)
        {
            _wizard = wizard;
            // 1433 is the standard SQL Server TCP port. Detection, discovery and the connection
            // string all use whatever port is set here.
            DatabaseServerPort = 1433;
            InstallerUseWindowsAuthentication = true;
        }
        
        /// <summary>
        /// Builds a new discovery object on each call. Installer connections fall back to the
        /// detected server name when none is entered and use a 15 second timeout. Product
        /// connections use DatabaseServerName as entered, which may be null, and set no timeout.
        /// The login name and password are copied only when Windows authentication is off.
        /// </summary>
        public SqlServerDiscovery GetSqlDiscovery(DbConnectionUserType type)
        {
            SqlServerDiscovery discovery;

            if (type == DbConnectionUserType.Installer)
            {
                discovery = new SqlServerDiscovery();
                discovery.ServerName = GetDatabaseServerNameWithDetection();
                discovery.ServerPort = DatabaseServerPort;
                discovery.UseWindowsAuthentication = InstallerUseWindowsAuthentication;
                if (!InstallerUseWindowsAuthentication)
                {
                    discovery.SQLServerLoginName = InstallerDatabaseLoginName;
                    discovery.SQLServerLoginPassword = InstallerDatabaseLoginPassword;
                }
                discovery.ConnectionTimeout = 15;
            }
            else
            {
                discovery = new SqlServerDiscovery();
                discovery.ServerName = DatabaseServerName;
                discovery.ServerPort = DatabaseServerPort;
                discovery.UseWindowsAuthentication = ProductUseWindowsAuthentication;
                if (!ProductUseWindowsAuthentication)
                {
                    discovery.SQLServerLoginName = ProductDatabaseLoginName;
                    discovery.SQLServerLoginPassword = ProductDatabaseLoginPassword;
                }
            }

            return discovery;
        }

        /// <summary>
        /// When no name was entered, GetDefaultDatabaseInstance runs. It may connect to servers and
        /// write the registry, and it returns an empty string when no candidate answers.
        /// </summary>
        public string GetDatabaseServerNameWithDetection()
        {
            // If the user specified a name, don't bother checking defaults.
            if (!string.IsNullOrEmpty(DatabaseServerName))
                return DatabaseServerName;

            return GetDefaultDatabaseInstance();
        }

        /// <summary>
        /// Rebuilt on every read, querying the server with installer credentials. If no server name
        /// is entered or detected, the list is empty and nothing is made unique.
        /// </summary>
        public List<UniqueNameEntry> UniqueNameEntries
        {
            get
            {
                List<UniqueNameEntry> uniqueNames = new List<UniqueNameEntry>();
                SqlServerDiscovery discovery = GetSqlDiscovery(DbConnectionUserType.Installer);

                // Only call database functions if the discovery object has valid data.
                if (string.IsNullOrEmpty(discovery.ServerName))
                    return uniqueNames;

                // A database name counts as unique when no database of that name exists on the
                // server.
                IsUniqueNameDelegate IsUniqueDatabaseName = name =>
                {
                    try
                    {
                        return !discovery.DatabaseExists(name);
                    }
                    catch (SqlException)
                    {
                        // There was an error trying to determine if database already exists.  
                        // Go ahead and rename the database to be safe.
                        return true;
                    }
                };

                // The same check against server logins, applied to the product login name.
                IsUniqueNameDelegate IsUniqueDatabaseUser = name =>
                {
                    try
                    {
                        return !discovery.LoginExists(name);
                    }
                    catch (SqlException)
                    {
                        // There was an error trying to determine if the login already exists.  
                        // Go ahead and rename the login to be safe.
                        return true;
                    }
                };

                // The 120 here matches the limit that the DatabaseName and
                // ProductDatabaseLoginName getters pass to ReplaceSeedName, so the two must be
                // changed together.
                _wizard.AppendUniqueNameEntry(uniqueNames, _databaseName, 120, IsUniqueDatabaseName, true);
                _wizard.AppendUniqueNameEntry(uniqueNames, _productDbUserName, 120, IsUniqueDatabaseUser, true);

                return uniqueNames;
            }
        }

        /// <summary>
        /// A registry value is accepted only if it equals one of the bound candidates, so an empty
        /// string stored after a failed detection triggers a new detection. Example: on a machine
        /// named HOST1 the candidates become HOST1\SQLEXPRESS and HOST1, and a stored
        /// HOST1\SQLEXPRESS is returned without connecting.
        /// </summary>
        private string GetDefaultDatabaseInstance()
        {
            string serverName = (string)Microsoft.Win32.Registry.GetValue(_LormeVexServerKey, _DbInstanceValueName, null);

            var boundKnownInstancesNames = _KnownDbInstanceNames.Select(instance => instance.Replace(".", System.Environment.MachineName)).ToList();

            // Check the registry first if the value there has been used before and store the results of the detection.
            if (serverName != null && boundKnownInstancesNames.Contains(serverName))
                return serverName;

            // No valid registry value, try detection.
            serverName = string.Empty;
            // Connects to master on each candidate with installer credentials and a 10 second
            // timeout, and stops at the first one that connects. If none connects, serverName
            // stays empty and that empty value is what gets stored.
            foreach (string instance in boundKnownInstancesNames)
            {
                SqlServerConnectionFactory connection = new SqlServerConnectionFactory();
                connection.ServerName = instance;
                connection.ServerPort = DatabaseServerPort;
                connection.ConnectionTimeout = 10;
                connection.DatabaseName = "master";
                connection.UseWindowsAuthentication = InstallerUseWindowsAuthentication;
                connection.SQLServerLoginName = InstallerDatabaseLoginName;
                connection.SQLServerLoginPassword = InstallerDatabaseLoginPassword;

                if (connection.IsValidConnection())
                {
                    serverName = instance;
                    break;
                }
            }

            // We may or may not have found a valid instance name.  Store the value in the registry for now to save detection work later.
            Microsoft.Win32.Registry.SetValue(_LormeVexServerKey, _DbInstanceValueName, serverName);

            return serverName;
        }
        
        #region Accessors

        [WizardSummaryItem(DescriptionResourceId = "DatabaseServerName", CategoryResourceId = "DatabaseSettings")]
        public string DatabaseServerName { get; set; }
        [WizardSummaryItem(DescriptionResourceId = "DatabaseServerPort", CategoryResourceId = "DatabaseSettings")]
        public int DatabaseServerPort { get; set; }
        [WizardSummaryItem(DescriptionResourceId = "DatabaseName", CategoryResourceId = "DatabaseSettings")]
        public string DatabaseName 
        {
            // Reads return the result of the wizard's ReplaceSeedName with a 120 limit, not the
            // stored value directly.
            get { return _wizard.ReplaceSeedName(_databaseName.Value, 120); }
            set { _databaseName.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "UseWindowsAuthentication", CategoryResourceId = "InstallerDatabaseAccess")]
        public bool InstallerUseWindowsAuthentication { get; set; }
        [WizardSummaryItem(DescriptionResourceId = "DatabaseLoginName", CategoryResourceId = "InstallerDatabaseAccess")]
        public string InstallerDatabaseLoginName { get; set; }
        [WizardSummaryItem(DescriptionResourceId = "DatabasePassword", CategoryResourceId = "InstallerDatabaseAccess", MaskInput = true)]
        public string InstallerDatabaseLoginPassword { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "UseWindowsAuthentication", CategoryResourceId = "ProductDatabaseAccess")]
        public bool ProductUseWindowsAuthentication { get; set; }
        [WizardSummaryItem(DescriptionResourceId = "DatabaseLoginName", CategoryResourceId = "ProductDatabaseAccess")]
        public string ProductDatabaseLoginName
        {
            get { return _wizard.ReplaceSeedName(_productDbUserName.Value, 120); }
            set { _productDbUserName.Value = value; }
        }
        [WizardSummaryItem(DescriptionResourceId = "DatabasePassword", CategoryResourceId = "ProductDatabaseAccess", MaskInput = true)]
        public string ProductDatabaseLoginPassword { get; set; }

        /// <summary>
        /// Each read connects with installer credentials, and exceptions from the query are not
        /// caught here.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "ExistingDatabase", CategoryResourceId = "DatabaseSettings")]
        public bool ExistingDatabase
        {
            get
            {
                var sqlServerDiscovery = GetSqlDiscovery(DbConnectionUserType.Installer);
                return sqlServerDiscovery.DatabaseExists(DatabaseName);
            }
        }

        [WizardSummaryItem(DescriptionResourceId = "ExistingUser", CategoryResourceId = "DatabaseSettings")]
        public bool UserExistsInDatabase
        {
            get
            {
                var sqlServerDiscovery = GetSqlDiscovery(DbConnectionUserType.Installer);
                // Returns false without looking up the user when the database does not exist.
                // Reading ExistingDatabase opens its own separate discovery.
                return ExistingDatabase && sqlServerDiscovery.UserExists(DatabaseName, ProductDatabaseLoginName);
            }
        }

        [WizardSummaryItem(DescriptionResourceId = "ExistingLogin", CategoryResourceId = "DatabaseSettings")]
        public bool LoginExistsInSqlServer
        {
            get
            {
                var sqlServerDiscovery = GetSqlDiscovery(DbConnectionUserType.Installer);
                return sqlServerDiscovery.LoginExists(ProductDatabaseLoginName);
            }
        }

        /// <summary>
        /// Uses DatabaseServerName as entered rather than the detected name, and ignores
        /// ProductUseWindowsAuthentication, so the result always carries the product login and
        /// password.
        /// </summary>
        public string ProductDatabaseConnectionString
        {
            get
            {
                // NOTE:  Using the connection factory like this instead of a SqlConnectionStringBuilder has better support for
                // different product connection types.
                SqlServerConnectionFactory sqlConnection = new SqlServerConnectionFactory();
                sqlConnection.ServerName = DatabaseServerName;
                sqlConnection.ServerPort = DatabaseServerPort;
                sqlConnection.ConnectionTimeout = 10;
                sqlConnection.DatabaseName = DatabaseName;
                sqlConnection.UseWindowsAuthentication = false; // NOTE:  false here so that the SqlServerLoginName and Password are used.
                sqlConnection.SQLServerLoginName = ProductDatabaseLoginName;
                sqlConnection.SQLServerLoginPassword = ProductDatabaseLoginPassword;

                return sqlConnection.ConnectionString;
            }
        }

        public WizardBase Wizard
        {
            get { return _wizard; }
        }

        #endregion
    }

    /// <summary>
    /// Adds a database page of type TControl at a chosen index and keeps its seedable fields in
    /// step with the wizard's seed name.
    /// </summary>
    public class SqlServerWizardHelper<TControl> : SqlServerWizardHelper
        where TControl : LormeVexServer.Install.UI.Controls.SqlServerControl
    {
        #region Data

        /// <summary>
        /// Null until PreShow runs. SetSeedableValues, PostShow and SqlServerControl all read it,
        /// so they need PreShow to have run first.
        /// </summary>
        private TControl _dbControl;
        private int _pageIndex;
        /// <summary>
        /// When this is false, the ValuesMadeUnique event is ignored and the database and login
        /// names stay as they are.
        /// </summary>
        public bool UniqueValueHandlingEnabled { get; set; }

        #endregion

        /// <summary>
        /// The page is inserted first.
        /// </summary>
        public SqlServerWizardHelper(WizardBase wizard)
            : this(wizard, 0)
        {
        }

        /// <summary>
        /// Subscribes to the wizard's seed-name and uniqueness events. pageIndex is where PreShow
        /// inserts the page, and 0 makes it the first page.
        /// </summary>
        public SqlServerWizardHelper(WizardBase wizard, int pageIndex)
            : base(wizard)
        {
            UniqueValueHandlingEnabled = true;
            Wizard.SeedNameChanged += OnSeedNameChanged;
            Wizard.ValuesMadeUnique += OnValuesMadeUnique;
            _pageIndex = pageIndex;
        }

        private void SetSeedableValues()
        {
            // Seedable values
            _dbControl.DatabaseName = DatabaseName;
            _dbControl.ProductLoginName = ProductDatabaseLoginName;
        }

        #region Event Handlers

        private void OnSeedNameChanged(object sender, System.EventArgs e)
        {
            SetSeedableValues();
        }

        /// <summary>
        /// Runs the uniqueness pass over a fresh UniqueNameEntries list, which queries the server
        /// again each time.
        /// </summary>
        private void OnValuesMadeUnique(object sender, System.EventArgs e)
        {
            if (UniqueValueHandlingEnabled)
            {
                UniqueNaming.MakeNamesUnique(UniqueNameEntries);
            }
        }

        #endregion

        /// <summary>
        /// Must run before PostShow. The server name comes from detection, so the page opens
        /// showing any instance found. Product Windows authentication is not passed to the control,
        /// yet PostShow reads it back from the control.
        /// </summary>
        public void PreShow()
        {
            // Create the database UI control through reflection, since the new() constraint can't pass the wizard to the constructor.
            _dbControl = (TControl)System.Activator.CreateInstance(typeof(TControl), Wizard);

            _dbControl.SQLServerName = GetDatabaseServerNameWithDetection();
            _dbControl.SQLServerPort = DatabaseServerPort;
            _dbControl.InstallerUseWindowsAuthentication = InstallerUseWindowsAuthentication;
            _dbControl.InstallerLoginName = InstallerDatabaseLoginName;
            _dbControl.InstallerLoginPassword = InstallerDatabaseLoginPassword;
            _dbControl.ProductLoginPassword = ProductDatabaseLoginPassword;

            SetSeedableValues();
            
            // Insert places the page at _pageIndex, ahead of any pages already at that position.
            Wizard.Pages.Insert(_pageIndex, _dbControl);
        }

        /// <summary>
        /// Copies every field back from the control. DatabaseName and ProductDatabaseLoginName go
        /// into the versioned stores, so later reads still pass through seed-name replacement.
        /// </summary>
        public void PostShow()
        {
            DatabaseServerName = _dbControl.SQLServerName;
            DatabaseServerPort = _dbControl.SQLServerPort;
            DatabaseName = _dbControl.DatabaseName;
            InstallerUseWindowsAuthentication = _dbControl.InstallerUseWindowsAuthentication;
            InstallerDatabaseLoginName = _dbControl.InstallerLoginName;
            InstallerDatabaseLoginPassword = _dbControl.InstallerLoginPassword;
            ProductUseWindowsAuthentication = _dbControl.ProductUseWindowsAuthentication;
            ProductDatabaseLoginName = _dbControl.ProductLoginName;
            ProductDatabaseLoginPassword = _dbControl.ProductLoginPassword;
        }

        public TControl SqlServerControl
        {
            get { return _dbControl; }
        }
    }
}

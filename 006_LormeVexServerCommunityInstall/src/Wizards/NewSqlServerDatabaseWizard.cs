/*
 * Collects SQL Server connection settings and a community administrator login on two wizard pages,
 * then copies the entered values into a SqlServerWizardHelper and the admin properties used by the
 * install summary. PreShow builds the pages from the helper's current values and PostShow reads
 * them back, so the helper is the state both sides share. SeedNameUpdated refreshes the
 * seed-dependent names on the pages, but only once PreShow has created them. MakeValuesUnique
 * merges the helper's name entries with the admin-name entry, whose uniqueness check asks the SQL
 * server whether a login of that name already exists.
 */
using System.Collections.Generic;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Community.Install.Properties;
using LormeVexServer.Install.Common;
using System.Resources;
using System.Data.SqlClient;
using LormeVexServer.Community.Install.Controls;
using LormeVexServer.Install.SqlServer;

namespace LormeVexServer.Community.Install.Wizards
{
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class NewSqlServerDatabaseWizard : WizardBase
    {
        #region Private Members

        private ResourceManager _resources;
        /// <summary>
        /// Holds the database settings. PreShow pushes them into the SQL Server page, and PostShow
        /// overwrites them with what the user entered.
        /// </summary>
        private SqlServerWizardHelper _helper;

        private SqlServerControl _sqlServerControl;
        private DatabaseUserControl _dbUserControl;
        /// <summary>
        /// Keeps the admin name as a template. The AdminUserName getter returns it with the seed
        /// name substituted, and MakeValuesUnique can rename it through this same object.
        /// </summary>
        private VersionedReferenceTypeValue<string> _adminUserName = new VersionedReferenceTypeValue<string>();

        #endregion

        #region Construction

        /// <summary>
        /// Constructs a new New Sql Server Database Wizard object
        /// </summary>
        public NewSqlServerDatabaseWizard()
        {
            _helper = new SqlServerWizardHelper(this);
            // This is the product's authentication default before the pages exist. PostShow
            // replaces it with the value chosen on the SQL Server page.
            _helper.ProductUseWindowsAuthentication = true;
            Title = Properties.Resources.NewSqlServerDatabaseWizardTitle;
            TypeOfWizard = WizardType.Install;
            ShowSummaryPage = true;
            SetBannerImage(Properties.Resources.wizardTitleBar);
            Height = 680;
        }

        #endregion

        #region Unique Name Updates

        protected List<UniqueNameEntry> UniqueNameEntries
        {
            get
            {
                List<UniqueNameEntry> entries = new List<UniqueNameEntry>();
                // Login lookups run with the installer's database credentials, not the product
                // login.
                SqlServerDiscovery discovery = _helper.GetSqlDiscovery(DbConnectionUserType.Installer);

                // The delegate returns true when the name is free, meaning no SQL Server login
                // with that name exists yet.
                IsUniqueNameDelegate isUniqueName = delegate(string name) 
                    {
                        try
                        {
                            return !discovery.LoginExists(name);
                        }
                        catch (SqlException)
                        {
                            // A SqlException during the lookup counts as "unique", so a failed
                            // query lets the current name stand instead of stopping the naming
                            // step.
                            return true;
                        }
                    };

                // Registers the versioned admin-name value with the login check. The same 120 is
                // also passed to ReplaceSeedName in the AdminUserName getter.
                AppendUniqueNameEntry(entries, _adminUserName, 120, isUniqueName, true);

                return entries;
            }
        }

        [WizardSummaryExtension]
        public SqlServerWizardHelper Database { get { return _helper; } }

        [WizardSummaryItem(DescriptionResourceId = "AdminLoginName", CategoryResourceId = "CommunityAdmin")]
        public string AdminUserName
        {
            get
            {
                // Reads return the seed-substituted form, while the setter stores the raw value,
                // so a later seed change can still update a name the user did not edit.
                return ReplaceSeedName(_adminUserName.Value, 120);
            }
            set
            {
                _adminUserName.Value = value;
            }
        }

        /// <summary>
        /// The password has no template or uniqueness handling. The summary shows it masked.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "AdminLoginPassword", CategoryResourceId = "CommunityAdmin", MaskInput = true)]
        public string AdminPassword { get; set; }

        #endregion

        #region Resources

        public ResourceManager Resources
        {
            get
            {
                // The ResourceManager is created on first use and reused afterwards.
                if (_resources == null)
                {
                    _resources = new ResourceManager(typeof(Properties.Resources));
                }
                return _resources;
            }
        }

        #endregion

        #region Wizard Overrides

        /// <summary>
        /// The pages are added in order: SQL Server connection first, then the administrator
        /// account. Both control fields are set here and are used later by PostShow and
        /// SetVariableValues.
        /// </summary>
        protected override void PreShow()
        {
            _sqlServerControl = new SqlServerControl(this);
            _sqlServerControl.AllowSelectExistingDatabase = true;
            _sqlServerControl.AllowSelectExistingLoginForProduct = true;
            _sqlServerControl.AllowUseWindowsAuthenticationForProduct = true;
            // Fills the server name from the helper's detection rather than from a stored value
            // only.
            _sqlServerControl.SQLServerName = _helper.GetDatabaseServerNameWithDetection();
            _sqlServerControl.SQLServerPort = _helper.DatabaseServerPort;
            _sqlServerControl.InstallerUseWindowsAuthentication = _helper.InstallerUseWindowsAuthentication;
            _sqlServerControl.InstallerLoginName = _helper.InstallerDatabaseLoginName;
            _sqlServerControl.InstallerLoginPassword = _helper.InstallerDatabaseLoginPassword;
            _sqlServerControl.ProductLoginPassword = _helper.ProductDatabaseLoginPassword;
            _sqlServerControl.ProductName = Properties.Resources.ProductName;
            Pages.Add(_sqlServerControl);

            _dbUserControl = new DatabaseUserControl(this);
            _dbUserControl.DisplayInstructions = Properties.Resources.AddCommunityAdminUser;
            _dbUserControl.UserInformation = Properties.Resources.UserInformation;
            _dbUserControl.DatabaseUserName = AdminUserName;
            _dbUserControl.DatabaseUserPassword = AdminPassword;
            Pages.Add(_dbUserControl);

            // This must run after both controls exist, because it writes to both of them.
            SetVariableValues();
        }

        /// <summary>
        /// Copies every page value back into the helper and properties. This assumes PreShow
        /// created the controls.
        /// </summary>
        protected override void PostShow()
        {
            _helper.DatabaseServerName = _sqlServerControl.SQLServerName;
            _helper.DatabaseServerPort = _sqlServerControl.SQLServerPort;
            _helper.DatabaseName = _sqlServerControl.DatabaseName;
            _helper.InstallerUseWindowsAuthentication = _sqlServerControl.InstallerUseWindowsAuthentication;
            _helper.InstallerDatabaseLoginName = _sqlServerControl.InstallerLoginName;
            _helper.InstallerDatabaseLoginPassword = _sqlServerControl.InstallerLoginPassword;
            _helper.ProductUseWindowsAuthentication = _sqlServerControl.ProductUseWindowsAuthentication;
            _helper.ProductDatabaseLoginName = _sqlServerControl.ProductLoginName;
            _helper.ProductDatabaseLoginPassword = _sqlServerControl.ProductLoginPassword;
            AdminUserName = _dbUserControl.DatabaseUserName;
            AdminPassword = _dbUserControl.DatabaseUserPassword;
        }

        #endregion

        #region Value modification Overrides

        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);

            // Before PreShow the control fields are still null, so calling SetVariableValues then
            // would throw. An empty Pages collection is the signal to wait.
            if (Pages.Count > 0)
            {
                SetVariableValues();
            }
        }

        /// <summary>
        /// Pushes the seed-dependent values (database name, product login, admin name) onto the
        /// pages. Each time the seed changes, the displayed defaults follow it.
        /// </summary>
        protected virtual void SetVariableValues()
        {
            _sqlServerControl.DatabaseName = _helper.DatabaseName;
            _sqlServerControl.ProductLoginName = _helper.ProductDatabaseLoginName;
            _dbUserControl.DatabaseUserName = AdminUserName;
        }

        protected override void MakeValuesUnique()
        {
            // The admin entry is appended to the list taken from the helper, so all names go to
            // UniqueNaming in a single call.
            List<UniqueNameEntry> entries = _helper.UniqueNameEntries;
            entries.AddRange(UniqueNameEntries);
            UniqueNaming.MakeNamesUnique(entries);
        }

        #endregion
    }
}

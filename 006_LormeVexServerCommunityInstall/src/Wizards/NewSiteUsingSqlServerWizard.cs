/*
 * Collects the settings for installing a new site on SQL Server through wizard pages and copies
 * the user's answers back into a SqlServerWizardHelper and the admin account properties. PreShow
 * adds the site, SQL Server, admin user, file store and license pages in that order, then fills
 * the controls through SetVariableValues. PostShow reads every control back once the user has
 * stepped through the wizard. A change of seed name refreshes the controls, and MakeValuesUnique
 * checks the admin name together with the base and database names.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using LormeVexServer.Community.Install.Controls;
using LormeVexServer.Community.Install.Properties;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.SqlServer;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Community.Install.Wizards
{
    /// <summary>
    /// Wizard to install a new Community site using SQL Server.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId="SummaryTitleReadyToInstall")]
    public class NewSiteUsingSqlServerWizard : NewSiteWizard
    {
        /// <summary>
        /// Holds the database settings that fill the SQL Server page, take back the answers in
        /// PostShow and reach the summary page through Database.
        /// </summary>
        private SqlServerWizardHelper _sqlHelper;
        private SqlServerControl _sqlServerControl;
        private DatabaseUserControl _dbUserControl;
        /// <summary>
        /// Stores the admin name as entered, before seed substitution; the AdminUserName getter
        /// applies the substitution on each read.
        /// </summary>
        private VersionedReferenceTypeValue<string> _adminUserName = new VersionedReferenceTypeValue<string>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public NewSiteUsingSqlServerWizard()
            : base()
        {
            _sqlHelper = new SqlServerWizardHelper(this);
            // Product login defaults to SQL authentication; PreShow copies this into the control
            // and PostShow takes back whatever the user chose.
            _sqlHelper.ProductUseWindowsAuthentication = false;
            Title = Resources.NewSiteWithSqlServerWizardTitle;
            TypeOfWizard = WizardType.InstallNewProduct;
            ShowSummaryPage = true;
            Height = 680;
        }

        /// <summary>
        /// Return list of unique name entries available to customize.
        /// </summary>
        protected List<UniqueNameEntry> UniqueNameEntries
        {
            get
            {
                var uniqueNames = new List<UniqueNameEntry>();
                // Discovery runs as the installer user, whose connection is used to look up
                // existing server logins.
                SqlServerDiscovery disco = _sqlHelper.GetSqlDiscovery(DbConnectionUserType.InstallerUser);
                // A name counts as unique when no SQL Server login with it exists; a SqlException
                // during the lookup makes the name count as unique rather than stopping the check.
                IsUniqueNameDelegate isUnique = name =>
                    {
                        try
                        {
                            return !disco.LoginExists(name);
                        }
                        catch (SqlException)
                        {
                            return true;
                        }
                    };

                // Passes the same 120 that the AdminUserName getter hands to ReplaceSeedName.
                AppendUniqueNameEntry(uniqueNames, _adminUserName, 120, isUnique, true);

                return uniqueNames;
            }
        }

        #region Data presented on summary page

        /// <summary>
        /// SQL server settings
        /// </summary>
        [WizardSummaryExtension]
        public SqlServerWizardHelper Database
        {
            get { return _sqlHelper; }
        }

        /// <summary>
        /// User name of the community admin account used by the user
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId="AdminLoginName",
            CategoryResourceId="CommunityAdmin")]
        public string AdminUserName
        {
            // Reading returns the stored value after ReplaceSeedName, so a value read back can
            // differ from the one set; the unsubstituted value stays in _adminUserName.
            get { return ReplaceSeedName(_adminUserName.Value, 120); }
            set { _adminUserName.Value = value; }
        }

        /// <summary>
        /// Password of the community admin account used by the user
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "AdminLoginPassword",
            CategoryResourceId = "CommunityAdmin",
            MaskInput=true)]
        public string AdminPassword { get; set; }

        #endregion

        /// <summary>
        /// Setup wizard pages and display to user.
        /// </summary>
        protected override void PreShow()
        {
            // Pages appear in the order they are added, so the site page comes first and the
            // license page last.
            CreateWebSiteControl siteControl = this.AddSiteControl();

            _sqlServerControl = new SqlServerControl(this);
            _sqlServerControl.AllowSelectExistingDatabase = true;
            _sqlServerControl.AllowSelectExistingLoginForProduct = true;
            _sqlServerControl.AllowUseWindowsAuthenticationForProduct = true;
            // The server name comes from detection, while port and credentials come straight from
            // the helper.
            _sqlServerControl.SQLServerName = _sqlHelper.GetDatabaseServerNameWithDetection();
            _sqlServerControl.SQLServerPort = _sqlHelper.DatabaseServerPort;
            _sqlServerControl.InstallerUseWindowsAuthentication = _sqlHelper.InstallerUseWindowsAuthentication;
            _sqlServerControl.InstallerLoginName = _sqlHelper.InstallerDatabaseLoginName;
            _sqlServerControl.InstallerLoginPassword = _sqlHelper.InstallerDatabaseLoginPassword;
            _sqlServerControl.ProductUseWindowsAuthentication = _sqlHelper.ProductUseWindowsAuthentication;
            _sqlServerControl.ProductLoginPassword = _sqlHelper.ProductDatabaseLoginPassword;
            _sqlServerControl.ProductName = Resources.ProductName;
            Pages.Add(_sqlServerControl);

            _dbUserControl = new DatabaseUserControl(this);
            _dbUserControl.DisplayInstructions = Resources.AddCommunityAdminUser;
            _dbUserControl.UserInformation = Resources.UserInformation;
            // AdminUserName here already has the seed name substituted, so the page shows the
            // resolved name.
            _dbUserControl.DatabaseUserName = AdminUserName;
            _dbUserControl.DatabaseUserPassword = AdminPassword;
            Pages.Add(_dbUserControl);

            AddFileStoreControl(siteControl);
            AddLicenseControl();
            // Must run after both controls are created, because it writes into _sqlServerControl
            // and _dbUserControl.
            SetVariableValues();
        }

        /// <summary>
        /// Read back data after user have stepped through wizard.
        /// </summary>
        protected override void PostShow()
        {
            // Site values are read first, then the database and admin pages, mirroring the page
            // order.
            ReadSiteControl();

            _sqlHelper.DatabaseServerName = _sqlServerControl.SQLServerName;
            _sqlHelper.DatabaseServerPort = _sqlServerControl.SQLServerPort;
            _sqlHelper.DatabaseName = _sqlServerControl.DatabaseName;
            _sqlHelper.InstallerUseWindowsAuthentication = _sqlServerControl.InstallerUseWindowsAuthentication;
            _sqlHelper.InstallerDatabaseLoginName = _sqlServerControl.InstallerLoginName;
            _sqlHelper.InstallerDatabaseLoginPassword = _sqlServerControl.InstallerLoginPassword;
            _sqlHelper.ProductUseWindowsAuthentication = _sqlServerControl.ProductUseWindowsAuthentication;
            _sqlHelper.ProductDatabaseLoginName = _sqlServerControl.ProductLoginName;
            _sqlHelper.ProductDatabaseLoginPassword = _sqlServerControl.ProductLoginPassword;
            // The name shown on the page is stored back as the new admin name, and later reads
            // apply seed substitution to it again.
            AdminUserName = _dbUserControl.DatabaseUserName;
            AdminPassword = _dbUserControl.DatabaseUserPassword;

            ReadFileStoreControl();
            ReadLicenseControl();
        }

        /// <summary>
        /// Override to update seed names on the fly.
        /// </summary>
        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);

            // Skips the refresh while no page has been added, when the control fields can still be
            // null and SetVariableValues would throw.
            if (Pages.Count > 0)
            {
                SetVariableValues();
            }
        }

        /// <summary>
        /// Update controls with customized variable values.
        /// </summary>
        protected override void SetVariableValues()
        {
            // The base class updates its own controls first; afterwards the database name, product
            // login and admin name are pushed to this wizard's pages.
            base.SetVariableValues();

            _sqlServerControl.DatabaseName = _sqlHelper.DatabaseName;
            _sqlServerControl.ProductLoginName = _sqlHelper.ProductDatabaseLoginName;
            // Shows the seed-substituted name on the admin page, keeping the stored template.
            _dbUserControl.DatabaseUserName = AdminUserName;
        }

        /// <summary>
        /// Make user entered values unique, but only when allowed to do so.
        /// </summary>
        protected override void MakeValuesUnique()
        {
            // All entries go into one list so that a single MakeNamesUnique call checks the base
            // names, the database names and the admin name together.
            List<UniqueNameEntry> uniqueNames = base.UniqueNameEntries;

            uniqueNames.AddRange(_sqlHelper.UniqueNameEntries);
            uniqueNames.AddRange(this.UniqueNameEntries);
            UniqueNaming.MakeNamesUnique(uniqueNames);

            // Binding ports are handled apart from the names, through the Site helper.
            Site.MakeBindingPortsUniqueForHost();
        }
    }
}

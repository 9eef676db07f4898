/*
 * Gathers SQL Server connection details and a mail admin login so that the mail database can be
 * added to a site, using two pages: a server and database page, then an admin-user page. PreShow
 * fills both pages from the helper and from the stored admin name. OnStepChanging skips the
 * admin-user page when the common framework is already found in the chosen database. PostShow
 * copies the page values back into the helper and the summary properties. Seed-name changes
 * refresh the names shown on the pages, and MakeValuesUnique merges the helper's name entries with
 * the admin login entry before making them all unique.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Resources;
using System.Windows.Forms;
using LormeVexServer.Install;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.SqlServer;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Community.Install;
using LormeVexServer.Community.Install.Controls;
using LormeVexServer.Mail.Install.Properties;

namespace LormeVexServer.Mail.Install.Wizards
{
    /// <summary>
    /// Wizard for adding a new LormeVexServer mail database on an existing SQL Server database server.
    /// Typically used when installing mail on a web site without any mail installed, but for which databases are already 
    /// created.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class NewSqlServerDatabaseWizard : WizardBase
    {
        private ResourceManager _resources;
        /// <summary>
        /// Holds the server, database and login settings that move between the pages and the
        /// summary. It is also exposed as the Database summary extension.
        /// </summary>
        private SqlServerWizardHelper _helper;
        private SqlServerControl _sqlServerControl;
        private DatabaseUserControl _dbUserControl;
        /// <summary>
        /// Set only on the forward move from page 0 to page 1. It is reused on the move back from
        /// page 2, so the admin page is skipped the same way in both directions.
        /// </summary>
        private bool _skipDbUserStep;
        /// <summary>
        /// Holds the admin name as entered or as set. The AdminUserName getter returns it after
        /// seed substitution, so the raw value can differ from what the page shows.
        /// </summary>
        private VersionedReferenceTypeValue<string> _adminUserName = new VersionedReferenceTypeValue<string>();

        /// <summary>
        /// Creates a new instance of NewSqlServerDatabaseWizard.
        /// </summary>
        public NewSqlServerDatabaseWizard()
        {
            _helper = new SqlServerWizardHelper(this);
            // This is only a starting value. PostShow overwrites it with whatever the server page
            // holds.
            _helper.ProductUseWindowsAuthentication = true;
            Title = Properties.Resources.NewSqlServerDatabaseWizardTitle;
            TypeOfWizard = WizardType.AddModuleOnSite;
            ShowSummaryPage = true;
            SetBannerImage(Properties.Resources.wizardTitleBar);
            Height = 680;
        }

        /// <summary>
        /// Builds a new list on every read. The list holds a single entry, for the admin login,
        /// which is judged unique when the server has no login of that name.
        /// </summary>
        protected List<UniqueNameEntry> UniqueNameEntries
        {
            get 
            {
                List<UniqueNameEntry> uniqueNameEntries = new List<UniqueNameEntry>();

                // Uses the installer credentials. The delegate below captures this discovery
                // object, so each lookup hits the server when the uniqueness pass calls it.
                SqlServerDiscovery serverDiscovery = _helper.GetSqlDiscovery(DbConnectionUserType.Installer);

                IsUniqueNameDelegate isServerPrincipalUnique = delegate(string name)
                {
                    try
                    {
                        // A name is unique only when no server login with that name exists. A
                        // SqlException from the lookup is treated as unique.
                        return !serverDiscovery.LoginExists(name);
                    }
                    catch (SqlException sqlEx)
                    {
                        //Sql Login name = '' is not a valid name in windows
                        return true;
                    }
                };

                // Passes the same 120 that the AdminUserName getter hands to ReplaceSeedName.
                AppendUniqueNameEntry(uniqueNameEntries, _adminUserName, 120, isServerPrincipalUnique, true);

                return uniqueNameEntries; 
            }
        }

        #region WizardSummaryExtension

        [WizardSummaryExtension]
        public SqlServerWizardHelper Database
        {
            get { return _helper; }
        }

        [WizardSummaryItem(DescriptionResourceId = "AdminLoginName", CategoryResourceId = "MailAdmin")]
        public string AdminUserName
        {
            // Reading returns the seed-substituted name. When PostShow writes the page value back,
            // that concrete name replaces the stored value.
            get { return ReplaceSeedName(_adminUserName.Value, 120); }
            set { _adminUserName.Value = value; }
        }

        /// <summary>
        /// Password to be used for accessing the Mail SQL Server db.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "AdminLoginPassword", CategoryResourceId = "MailAdmin", MaskInput=true)]
        public string AdminPassword
        { get; set; }
        #endregion

        public ResourceManager Resources
        {
            get
            {
                // Created on first access and then reused for every later read.
                if (_resources == null)
                {
                    _resources = new ResourceManager(typeof (Resources));
                }
                return _resources;
            }
        }

        /// <summary>
        /// The order in which pages are added fixes the step indices: the server page is step 0 and
        /// the admin page is step 1. OnStepChanging compares against exactly these numbers.
        /// </summary>
        protected override void PreShow()
        {
            _sqlServerControl = new SqlServerControl(this);
            _sqlServerControl.AllowSelectExistingDatabase = true;
            _sqlServerControl.AllowSelectExistingLoginForProduct = true;
            _sqlServerControl.AllowUseWindowsAuthenticationForProduct = true;
            // The server name comes from the helper, with detection; the remaining fields copy the
            // helper's current installer and product settings.
            _sqlServerControl.SQLServerName = _helper.GetDatabaseServerNameWithDetection();
            _sqlServerControl.SQLServerPort = _helper.DatabaseServerPort;
            _sqlServerControl.InstallerUseWindowsAuthentication = _helper.InstallerUseWindowsAuthentication;
            _sqlServerControl.InstallerLoginName = _helper.InstallerDatabaseLoginName;
            _sqlServerControl.InstallerLoginPassword = _helper.InstallerDatabaseLoginPassword;
            _sqlServerControl.ProductLoginPassword = _helper.ProductDatabaseLoginPassword;
            _sqlServerControl.ProductName = Properties.Resources.ProductName;
            Pages.Add(_sqlServerControl);

            _dbUserControl = new DatabaseUserControl(this);
            _dbUserControl.DisplayInstructions = Properties.Resources.AddMailAdminUser;
            _dbUserControl.UserInformation = Properties.Resources.UserInformation;
            _dbUserControl.DatabaseUserName = AdminUserName;
            _dbUserControl.DatabaseUserPassword = AdminPassword;
            Pages.Add(_dbUserControl);

            // Must run after both controls exist, because SetVariableValues writes into both of
            // them.
            SetVariableValues();
        }

        /// <summary>
        /// Only the moves 0→1 and 2→1 are handled. Any other move leaves skipNextStep unchanged.
        /// </summary>
        public override void OnStepChanging(UserControl currentStep, int currentStepIndex, UserControl nextStep, int nextStepIndex, ref bool skipNextStep)
        {
            if (currentStepIndex == 0 && nextStepIndex == 1)
            {
                SqlServerConnectionFactory connectionFactory = new SqlServerConnectionFactory();
                connectionFactory.ServerName = _sqlServerControl.SQLServerName;
                connectionFactory.ServerPort = _sqlServerControl.SQLServerPort;
                connectionFactory.SQLServerLoginName = _sqlServerControl.InstallerLoginName;
                connectionFactory.SQLServerLoginPassword = _sqlServerControl.InstallerLoginPassword;
                connectionFactory.UseWindowsAuthentication = _sqlServerControl.InstallerUseWindowsAuthentication;
                string databaseName = _sqlServerControl.DatabaseName;
                connectionFactory.DatabaseName = databaseName;

                // Connects with the installer login to the database picked on page 0. A true
                // result means the admin page is skipped.
                _skipDbUserStep = Utilities.LormeVexServerCommonFrameworkInstalled(connectionFactory, false);
                skipNextStep = _skipDbUserStep;
            }
            else if (currentStepIndex == 2 && nextStepIndex == 1)
            {
                skipNextStep = _skipDbUserStep;
            }
        }

        /// <summary>
        /// Copies every server-page field into the helper, then stores the admin page's name and
        /// password for the summary and the install.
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

        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);

            // The controls exist only after PreShow has added pages. This guard keeps an early
            // seed change from touching controls that are still null.
            if (Pages.Count > 0)
                SetVariableValues();
        }

        protected virtual void SetVariableValues()
        {
            // Pushes the helper's current database and product login names onto the server page,
            // then the substituted admin name onto the admin page.
            _sqlServerControl.DatabaseName = _helper.DatabaseName;
            _sqlServerControl.ProductLoginName = _helper.ProductDatabaseLoginName;
            // Shows the seed-substituted name on the admin page, keeping the stored template.
            _dbUserControl.DatabaseUserName = AdminUserName;
        }

        /// <summary>
        /// Runs the helper's entries and the admin entry through one MakeNamesUnique call, so all
        /// of them are checked in a single pass.
        /// </summary>
        protected override void MakeValuesUnique()
        {
            List<UniqueNameEntry> uniqueNameEntries = _helper.UniqueNameEntries;
            uniqueNameEntries.AddRange(UniqueNameEntries);

            UniqueNaming.MakeNamesUnique(uniqueNameEntries);
        }
    }
}

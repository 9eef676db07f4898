/*
 * Extends the existing-site install with a SQL Server page and a community administrator page,
 * placed between site selection and the file store, module and license pages of SelectSiteWizard.
 * Database settings end up in a SqlServerWizardHelper and the admin login in the two Admin
 * properties. Leaving the site page switches the database page to collect only installer
 * authentication for the chosen site's connection string. The admin-name handling mirrors
 * NewSqlServerDatabaseWizard: a stored template, seed substitution on read, and a page refresh
 * when the seed changes.
 */
using LormeVexServer.Community.Install.Properties;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.Common;
using LormeVexServer.Community.Install.Controls;

namespace LormeVexServer.Community.Install.Wizards
{
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class SelectSiteUsingSqlServerWizard : SelectSiteWizard
    {
        #region Private Members

        private SqlServerWizardHelper _sqlHelper;

        private DatabaseUserControl _dbUserControl;
        private SqlServerControl _dbControl;

        private VersionedReferenceTypeValue<string> _adminUserName = new VersionedReferenceTypeValue<string>();

        #endregion

        #region Construction

        public SelectSiteUsingSqlServerWizard()
        {
            _sqlHelper = new SqlServerWizardHelper(this);
            // Product Windows authentication starts off here. ReadDatabaseInformation later
            // replaces it with the page's value.
            _sqlHelper.ProductUseWindowsAuthentication = false;

        }

        /// <summary>
        /// Exposes the database helper to the summary page as an extension.
        /// </summary>
        [WizardSummaryExtension]
        public SqlServerWizardHelper Database { get { return _sqlHelper; } }

        [WizardSummaryItem(DescriptionResourceId = "AdminLoginName", CategoryResourceId = "CommunityAdmin")]
        public string AdminUserName
        {
            get
            {
                return ReplaceSeedName(_adminUserName.Value, 120);
            }

            set
            {
                _adminUserName.Value = value;
            }
        }

        [WizardSummaryItem(DescriptionResourceId = "AdminLoginPassword", CategoryResourceId = "CommunityAdmin", MaskInput = true)]
        public string AdminPassword
        {
            get;
            set;
        }

        #endregion

        #region Wizard Overrides

        /// <summary>
        /// Base navigation handling runs first, and then the database page is reconfigured.
        /// </summary>
        public override void OnStepChanging(System.Windows.Forms.UserControl currentStep, int currentStepIndex, System.Windows.Forms.UserControl nextStep, int nextStepIndex, ref bool skipNextStep)
        {
            base.OnStepChanging(currentStep, currentStepIndex, nextStep, nextStepIndex, ref  skipNextStep);
            if (ReferenceEquals(currentStep, SelectSiteControl))
            {
                // Uses the connection string of the application picked on the site page. The
                // database page then asks only for installer authentication against that database.
                _dbControl.SetCollectInstallerAuthenticationOnlyMode(SelectSiteControl.SelectedApplication.SiteDbConnectionString);
            }
        }

        /// <summary>
        /// base.PreShow is not called. Its helpers are invoked directly, so the database and admin
        /// pages sit right after site selection and the base order of the other pages is kept.
        /// </summary>
        protected override void PreShow()
        {
            AddSelectSiteControl();

            _dbControl = new SqlServerControl(this);
            Pages.Add(_dbControl);
			
			_dbUserControl = new DatabaseUserControl(this);
            _dbUserControl.DisplayInstructions = Resources.CommunityAdmin;
            _dbUserControl.UserInformation = Resources.UserInformation;
            _dbUserControl.DatabaseUserName = AdminUserName;
            _dbUserControl.DatabaseUserPassword = AdminPassword;
            Pages.Add(_dbUserControl);
			
            AddFileStoreControl();
            AddModulesControl();
            AddLicenseControl();

            // Only the admin name needs a refresh here. The SQL Server page gets no preset values
            // in this wizard.
            SetVariableValues();
        }
        protected override void PostShow()
        {
            // The reads follow the same page order as PreShow, and each one relies on the control
            // its matching Add call created.
            ReadSelectSiteControl();

            ReadDatabaseInformation();

            AdminUserName = _dbUserControl.DatabaseUserName;
            AdminPassword = _dbUserControl.DatabaseUserPassword;
            ReadFileStoreControl();
            ReadModulesControl();
            ReadLicenseControl();
        }
        /// <summary>
        /// Copies every field of the SQL Server page into the helper, so the install sees the
        /// user's connection and login choices.
        /// </summary>
        private void ReadDatabaseInformation()
        {
            _sqlHelper.DatabaseServerName = _dbControl.SQLServerName;
            _sqlHelper.DatabaseServerPort = _dbControl.SQLServerPort;
            _sqlHelper.DatabaseName = _dbControl.DatabaseName;
            _sqlHelper.InstallerUseWindowsAuthentication = _dbControl.InstallerUseWindowsAuthentication;
            _sqlHelper.InstallerDatabaseLoginName = _dbControl.InstallerLoginName;
            _sqlHelper.InstallerDatabaseLoginPassword = _dbControl.InstallerLoginPassword;
            _sqlHelper.ProductUseWindowsAuthentication = _dbControl.ProductUseWindowsAuthentication;
            _sqlHelper.ProductDatabaseLoginName = _dbControl.ProductLoginName;
            _sqlHelper.ProductDatabaseLoginPassword = _dbControl.ProductLoginPassword;
        }

        #endregion

        #region Value modification Overrides

        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);

            // The controls exist only after PreShow. An empty Pages collection means
            // SetVariableValues would hit a null _dbUserControl.
            if (Pages.Count > 0)
            {
                SetVariableValues();
            }
        }

        protected void SetVariableValues()
        {
            // Shows the seed-substituted name on the admin page, keeping the stored template.
            _dbUserControl.DatabaseUserName = AdminUserName;
        }

        #endregion
    }
}

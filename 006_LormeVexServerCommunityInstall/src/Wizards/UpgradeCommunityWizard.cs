using System;
using System.Windows.Forms;
using LormeVexServer.Community.Install.Controls;
using LormeVexServer.Community.Install.Properties;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.SqlServer;
using LormeVexServer.Install.Common;
using System.Resources;
using System.Collections.Generic;
using LormeVexServer.Install.WebServer;
using System.IO;

namespace LormeVexServer.Community.Install.Wizards
{
    /// <summary>
    /// Wizard to upgrade Community site.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Properties.Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class UpgradeCommunityWizard : WizardBase
    {
        private SqlServerWizardHelper _sqlHelper;
        private WebSiteWizardHelper _selectSiteHelper;

        // Database
        private SqlServerCommunityControl _sqlServerControl;

        // Site
        private SelectSiteControl _selectSiteControl;

        private ResourceManager _resources;
        private VersionedReferenceTypeValue<string> _adminUserName = new VersionedReferenceTypeValue<string>();
        /// <summary>
        /// Remembers whether the common framework user step is skipped, decided when leaving the
        /// database page and reused when stepping back.
        /// </summary>
        private bool _skipCommonFrameworkUserStep;

        /// <summary>
        /// Default constructor
        /// </summary>
        public UpgradeCommunityWizard()
            : base()
        {
            _sqlHelper = new SqlServerWizardHelper(this);
            // Unlike the new-site wizard, the product login starts out with Windows
            // authentication; loading the site's connection string can change it.
            _sqlHelper.ProductUseWindowsAuthentication = true;
            _selectSiteHelper = new WebSiteWizardHelper(this);
            Title = Properties.Resources.UpgradeCommunitySiteWizardTitle;
            TypeOfWizard = WizardType.UpgradeProduct;
            ShowSummaryPage = true;
            Height = 680;
        }

        /// <summary>
        /// Setup the page letting the user select the site to upgrade.
        /// </summary>
        /// <returns>Created user control.</returns>
        protected SelectSiteControl AddSelectSiteControl()
        {
            _selectSiteControl = new SelectSiteControl(this);
            _selectSiteControl.ValidateDatabaseConnection = true;
            _selectSiteControl.ValidateDatabaseConnection = ValidateDatabaseConnection;
            _selectSiteControl.ProductName = Properties.Resources.ProductName;

            // The constructor sets UpgradeProduct, so this branch runs unless TypeOfWizard is
            // changed before PreShow.
            if (TypeOfWizard == WizardType.UpgradeProduct)
            {
                // Only 4.0.x.x qualifies; 65535 is the largest value a version part can hold, so
                // every build and revision of 4.0 is inside the range.
                this.CommunityVersions = new VersionRange("4.0.0.0", "4.0.65535.65535");
                // An application is listed only when its bin folder holds LormeVexServer.Community.dll
                // with a version inside CommunityVersions.
                _selectSiteControl.ShouldListApplication = app => WebServerTreeView.MatchAssembly(
                    System.IO.Path.Combine(app.PhysicalPath, "bin\\LormeVexServer.Community.dll"), CommunityVersions.StartVersion, CommunityVersions.EndVersion);
            }

            Pages.Add(_selectSiteControl);
            return _selectSiteControl;
        }

        /// <summary>
        /// Return list of unique name entries available to customize.
        /// </summary>
        protected List<UniqueNameEntry> UniqueNameEntries
        {
            get
            {
                var uniqueNames = new List<UniqueNameEntry>();
                // A name counts as unique only when no SQL Server login of that name exists on the
                // server reached with the installer's credentials.
                SqlServerDiscovery disco = _sqlHelper.GetSqlDiscovery(DbConnectionUserType.InstallerUser);
                IsUniqueNameDelegate isUnique = name =>
                {
                    try
                    {
                        return !disco.LoginExists(name);
                    }
                    catch (System.Data.SqlClient.SqlException)
                    {
                        // A SqlException during the lookup makes the name count as free, so an
                        // unreachable server does not block unique naming.
                        return true;
                    }
                };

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
        /// Site helpers
        /// </summary>
        [WizardSummaryExtension]
        public WebSiteWizardHelper Site
        {
            get { return _selectSiteHelper; }
        }

        /// <summary>
        /// User name of the community admin account used by the user
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "AdminLoginName",
            CategoryResourceId = "CommunityAdmin")]
        public string AdminUserName
        {
            // Reads always pass through ReplaceSeedName with the limit 120, so the summary shows
            // the name with the current seed name substituted.
            get { return ReplaceSeedName(_adminUserName.Value, 120); }
            set { _adminUserName.Value = value; }
        }

        /// <summary>
        /// Password of the community admin account used by the user
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "AdminLoginPassword",
            CategoryResourceId = "CommunityAdmin",
            MaskInput = true)]
        public string AdminPassword { get; set; }

        #endregion

        /// <summary>
        /// Hooks into next/back step events and use wizard switch support.
        /// </summary>
        /// <param name="currentStep">Currently displayed step.</param>
        /// <param name="currentStepIndex">Currently displayed step index in array of pages.</param>
        /// <param name="nextStep">Step to be shown when the user click next. Null if there is no next step.</param>
        /// <param name="nextStepIndex">Index of next step. -1 if there is no next step.</param>
        /// <param name="skipNextStep">The user can set this to true to show the next step. When set to true next step will be skipped.</param>
        public override void OnStepChanging(UserControl currentStep, int currentStepIndex, UserControl nextStep, int nextStepIndex, ref bool skipNextStep)
        {
            // Step 0 is site selection and step 1 the database page; every forward move between
            // them reloads the selected site's settings, so picking another site replaces what the
            // page showed.
            if (currentStepIndex == 0 && nextStepIndex == 1)
            {
                if (_sqlServerControl != null)
                {
                    Version frameworkVersion = Utilities.GetAssemblyVersion(System.IO.Path.Combine(_selectSiteControl.SelectedApplication.PhysicalPath, "bin\\LormeVexServer.Common.Framework.dll"));
                    _sqlServerControl.LockProductLoginAndDatabase = frameworkVersion >= new Version(2, 3, 0, 0);
                }
                // Fills the database page from the connection string found in the selected
                // application's files.
                _sqlServerControl.LoadConnectionString(Utilities.GetCommonFrameworkConnectionStringFromApplication(_selectSiteControl.SelectedApplication.PhysicalPath, null));
            }
            else if (currentStepIndex == 1 && nextStepIndex == 2)
            {
                // The check connects with the installer's credentials and the chosen database, not
                // with the product login.
                SqlServerConnectionFactory factory = new SqlServerConnectionFactory();

                factory.ServerName = _sqlServerControl.SQLServerName;
                factory.ServerPort = _sqlServerControl.SQLServerPort;
                factory.SQLServerLoginName = _sqlServerControl.InstallerLoginName;
                factory.SQLServerLoginPassword = _sqlServerControl.InstallerLoginPassword;
                factory.UseWindowsAuthentication = _sqlServerControl.InstallerUseWindowsAuthentication;
                factory.DatabaseName = _sqlServerControl.DatabaseName;

                // Skip the common user step when the common framework is already installed in the database.
                _skipCommonFrameworkUserStep = Utilities.LormeVexServerCommonFrameworkInstalled(factory, false);
                // Kept in a field because stepping back onto this step has to repeat the same skip
                // decision without querying the database again.
                skipNextStep = _skipCommonFrameworkUserStep;
            }
                // Have to reset to the value before executing install.
            else if (currentStepIndex == 3 && nextStepIndex == 2)
                skipNextStep = _skipCommonFrameworkUserStep;
        }

        /// <summary>
        /// Setup wizard pages and display to user.
        /// </summary>
        protected override void PreShow()
        {
            // The site page is added first, so it is step 0 and the database page step 1, matching
            // the indexes in OnStepChanging.
            _selectSiteControl = AddSelectSiteControl();

            _sqlServerControl = new SqlServerCommunityControl(this);
            _sqlServerControl.AllowSelectExistingDatabase = true;
            _sqlServerControl.AllowSelectExistingLoginForProduct = true;
            _sqlServerControl.AllowUseWindowsAuthenticationForProduct = true;
            _sqlServerControl.SQLServerName = _sqlHelper.GetDatabaseServerNameWithDetection();
            _sqlServerControl.SQLServerPort = _sqlHelper.DatabaseServerPort;
            _sqlServerControl.InstallerUseWindowsAuthentication = _sqlHelper.InstallerUseWindowsAuthentication;
            _sqlServerControl.InstallerLoginName = _sqlHelper.InstallerDatabaseLoginName;
            _sqlServerControl.InstallerLoginPassword = _sqlHelper.InstallerDatabaseLoginPassword;
            _sqlServerControl.ProductUseWindowsAuthentication = _sqlHelper.ProductUseWindowsAuthentication;
            _sqlServerControl.ProductLoginPassword = _sqlHelper.ProductDatabaseLoginPassword;
            _sqlServerControl.ProductName = Properties.Resources.ProductName;
            Pages.Add(_sqlServerControl);

            // Has to follow creation of the database page, because it writes into it.
            SetVariableValues();
        }
        /// <summary>
        /// Read back data after user have stepped through wizard.
        /// </summary>
        protected override void PostShow()
        {
            // Needs a selected application; its site, path, application and pool name go into the
            // Site helper shown on the summary.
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
        }

        /// <summary>
        /// Read back selected site.
        /// </summary>
        protected void ReadSiteControl()
        {
            _selectSiteHelper.SiteName = _selectSiteControl.SelectedApplication.SiteName;
            _selectSiteHelper.SitePath = _selectSiteControl.SelectedApplication.PhysicalPath;
            _selectSiteHelper.ApplicationName = _selectSiteControl.SelectedApplication.ApplicationName;
            _selectSiteHelper.AppPoolName = _selectSiteControl.SelectedApplication.AppPoolName;
        }

        /// <summary>
        /// Override to update seed names on the fly.
        /// </summary>
        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);

            // A seed name change can arrive before PreShow, when _sqlServerControl is still null.
            if (Pages.Count > 0)
            {
                SetVariableValues();
            }
        }

        /// <summary>
        /// Update controls with customized variable values.
        /// </summary>
        protected void SetVariableValues()
        {
            _sqlServerControl.DatabaseName = _sqlHelper.DatabaseName;
            _sqlServerControl.ProductLoginName = _sqlHelper.ProductDatabaseLoginName;
            // Stores the seed-substituted name back into the versioned value.
            _adminUserName.Value = AdminUserName;
        }

        /// <summary>
        /// Gets the resource manager for an embedded resource.
        /// </summary>
        public ResourceManager Resources
        {
            get
            {
                if (_resources == null)
                {
                    // Created on first access and reused afterwards.
                    _resources = new ResourceManager(typeof(Properties.Resources));
                }
                return _resources;
            }
        }

        /// <summary>
        /// Gets and sets the version interval for valid Community versions
        /// </summary>
        public VersionRange CommunityVersions { get; set; }

        /// <summary>
        /// Gets and sets if the database connection should be validated before adding it to 
        /// the list in the SelectSiteControl
        /// </summary>
        public bool ValidateDatabaseConnection { get; set; }
    }
}

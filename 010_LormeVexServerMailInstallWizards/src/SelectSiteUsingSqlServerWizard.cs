/*
 * Extends the site-selection wizard with a SQL Server page, an admin-user page, the mail editor
 * page and, when modules are available, a module page. PreShow adds them in this order, which
 * makes the site page step 0, the server page step 1, the admin page step 2 and the mail editor
 * step 3. OnStepChanging keys on these indices and pages. Leaving the site page primes the server
 * page with the site's connection string, and moving from server to admin page skips the admin
 * page when the common framework is present. Reaching the module page preselects the Community
 * integration by assembly version, and reaching the mail editor shows an SMTP notice. PostShow
 * reads every page back into its helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;
using LormeVexServer.Install;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.SqlServer;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Community.Install;
using LormeVexServer.Community.Install.Controls;
using RelatePlus.Wizard.Controls;
using LormeVexServer.Mail.Install.Properties;

namespace LormeVexServer.Mail.Install.Wizards
{
    /// <summary>
    /// Wizard for installing mail on an existing web site together with a SQL Server database.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class SelectSiteUsingSqlServerWizard : SelectSiteWizard
    {
        /// <summary>
        /// Collects the server, database and login values that ReadDatabaseInformation copies in
        /// from the server page.
        /// </summary>
        private SqlServerWizardHelper _sqlHelper;
        private SqlServerControl _dbControl;
        private DatabaseUserControl _dbUserControl;
        private LormeVexServerMailEditorUserControl _lormevexServerMailEditorUserControl;
        /// <summary>
        /// Computed on the 1→2 move and reused on the 3→2 move back, so the admin page is skipped
        /// the same way in both directions.
        /// </summary>
        private bool _skipCommonFrameworkUserStep;
        /// <summary>
        /// Minimum version of the Community Framework required
        /// </summary>
        protected Version _minimumCommunityVersionForIntegration = new Version(7, 0, 0, 0);

        /// <summary>
        /// Holds the raw admin name. AdminUserName returns it after seed substitution with the same
        /// 120 used in the other mail database wizard.
        /// </summary>
        private VersionedReferenceTypeValue<string> _adminUserName = new VersionedReferenceTypeValue<string>();

        /// <summary>
        /// Creates a new instance of SelectSiteUsingSqlServerWizard.
        /// </summary>
        public SelectSiteUsingSqlServerWizard()
        {
            _sqlHelper = new SqlServerWizardHelper(this);
            // This is only a starting value. ReadDatabaseInformation overwrites it from the server
            // page.
            _sqlHelper.ProductUseWindowsAuthentication = false;
            Title = Resources.NewSiteWithSqlServerWizardTitle;
            TypeOfWizard = WizardType.AddModuleOnSite;
            ShowSummaryPage = true;
            // The base constructor has already run, setting the title, the banner and a height of
            // 500. This constructor replaces the title and the height.
            Height = 680;
        }

        #region WizardSummaryExtension

        [WizardSummaryExtension]
        public SqlServerWizardHelper Database
        {
            get { return _sqlHelper; }
        }

        [WizardSummaryItem(DescriptionResourceId = "AdminLoginName", CategoryResourceId = "MailAdmin")]
        public string AdminUserName
        {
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

        public override void OnStepChanging(UserControl currentStep, int currentStepIndex, UserControl nextStep, int nextStepIndex, ref bool skipNextStep)
        {
            // Runs each time the user leaves the site page, revisits included, so the server page
            // always reflects the site chosen last.
            if (currentStep == SelectSiteControl)
                _dbControl.SetCollectInstallerAuthenticationOnlyMode(SelectSiteControl.SelectedApplication.SiteDbConnectionString);

            if (currentStepIndex == 1 && nextStepIndex == 2)
            {
                SqlServerConnectionFactory connectionFactory = new SqlServerConnectionFactory();
                connectionFactory.ServerName = _dbControl.SQLServerName;
                connectionFactory.ServerPort = _dbControl.SQLServerPort;
                connectionFactory.SQLServerLoginName = _dbControl.InstallerLoginName;
                connectionFactory.SQLServerLoginPassword = _dbControl.InstallerLoginPassword;
                connectionFactory.UseWindowsAuthentication = _dbControl.InstallerUseWindowsAuthentication;
                connectionFactory.DatabaseName = _dbControl.DatabaseName;

                // Connects with the installer login to the database picked on the server page. A
                // true result skips the admin page.
                _skipCommonFrameworkUserStep = Utilities.LormeVexServerCommonFrameworkInstalled(connectionFactory, false);
                skipNextStep = _skipCommonFrameworkUserStep;
            }
            else if (currentStepIndex == 3 && nextStepIndex == 2)
            {
                skipNextStep = _skipCommonFrameworkUserStep;
            }

            //Not very pretty but works and enabled/disables module features for installation 
            //depening on selected site by customer. Also shows a message if mail editor step is next.
            if (nextStep is ModuleSelectionControl)
            {
                // Feature controls can be nested inside panels of the module page, so the search
                // walks the whole control tree.
                IList<ModuleFeatureSelectionControl> moduleSelectionControls = FindModuleFeatureSelectionControls(nextStep);

                foreach(ModuleFeatureSelectionControl control in moduleSelectionControls)
                {
                    //Special handling of the Community database integration
                    if (control.Action.Package.ID == "MailCommunitySource")
                    {
                        string filePath = Path.Combine(SelectSiteControl.SelectedApplication.PhysicalPath, @"bin\LormeVexServer.Community.dll");
                        if (File.Exists(filePath))
                        {
                            // Reads the version from the assembly file's metadata without loading
                            // the assembly.
                            Version version = AssemblyName.GetAssemblyName(filePath).Version;
                            control.ActionSelected = (version >= _minimumCommunityVersionForIntegration);
                        }
                        else
                            control.ActionSelected = false;
                    }

                }
            }

            if (nextStep is LormeVexServerMailEditorUserControl)
            {
                // Shown every time the editor page is next, including moves back onto it from a
                // later page.
                MessageBox.Show(
                    LormeVexServer.Mail.Install.Properties.Resources.SMTPInformationPopupText, 
                    LormeVexServer.Mail.Install.Properties.Resources.SMTPInformationPopupTitle, 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Depth-first search that returns the matching controls in tree order. A matching
        /// control's own children are not searched, and an empty list is returned when nothing
        /// matches.
        /// </summary>
        protected IList<ModuleFeatureSelectionControl> FindModuleFeatureSelectionControls(Control control)
        {
            IList<ModuleFeatureSelectionControl> controlList = new List<ModuleFeatureSelectionControl>();

            foreach (Control childControl in control.Controls)
            {
                if (childControl is ModuleFeatureSelectionControl)
                {
                    controlList.Add(childControl as ModuleFeatureSelectionControl);
                }
                else
                {
                    IList<ModuleFeatureSelectionControl> childControls = FindModuleFeatureSelectionControls(childControl);
                    foreach (ModuleFeatureSelectionControl moduleControl in childControls)
                    {
                        controlList.Add(moduleControl);
                    }
                }
            }
            return controlList;
        }

        protected override void PreShow()
        {
            // The site page must come first, because OnStepChanging compares currentStep with
            // SelectSiteControl and counts the server page as step 1.
            AddSelectSiteControl();

            _dbControl = new SqlServerControl(this);
            Pages.Add(_dbControl);

            _dbUserControl = new DatabaseUserControl(this);
            _dbUserControl.DisplayInstructions = Resources.AddMailAdminUser;
            _dbUserControl.UserInformation = Resources.UserInformation;
            _dbUserControl.DatabaseUserName = AdminUserName;
            _dbUserControl.DatabaseUserPassword = AdminPassword;
            Pages.Add(_dbUserControl);

            // Also stores the control in the base's own field, which
            // ReadLormeVexServerMailEditorUserControl reads from.
            _lormevexServerMailEditorUserControl = AddLormeVexServerMailEditorUserControl();

            // Added last. The base adds it as a page only when it has selectable modules, so the
            // module page may not appear.
            AddModulesControl();

            // Called after the admin page exists, because it writes the substituted admin name
            // into that page.
            SetVariableValues();
        }

        protected override void PostShow()
        {
            ReadSiteControl();
            ReadLormeVexServerMailEditorUserControl();
            ReadDatabaseInformation();
            AdminUserName = _dbUserControl.DatabaseUserName;
            AdminPassword = _dbUserControl.DatabaseUserPassword;
            // ReadModulesControl works even when the module page was not added, because the
            // control itself is always created.
            ReadModulesControl();
        }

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

        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);

            // Before PreShow the admin page control is still null, so the refresh waits until
            // pages exist.
            if (Pages.Count > 0)
                SetVariableValues();
        }

        protected void SetVariableValues()
        {
            // Only the admin name is refreshed. The server page keeps whatever names it already
            // holds.
            _dbUserControl.DatabaseUserName = AdminUserName;
        }
    }
}

using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.UI.Wizards
{
    /// <summary>
    /// Wizard that upgrades an existing site: the user picks a site, then supplies only installer
    /// credentials for its existing database.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToUpgrade")]
    public class UpgradeSiteWizard : WizardBase
    {
        #region Data

        protected SqlConnectionStringBuilder _databaseConnection;
        private WebApplication _selectedApplication;

        #endregion

        public UpgradeSiteWizard()  
        {
            // Window options
            Title = Resources.UpgradeSiteWizardTitle;
            TypeOfWizard = WizardType.Upgrade;
            ShowSummaryPage = true;

            SetBannerImage(LormeVexServer.Install.Properties.Resources.wizardTitleBar);
            SetWindowTitle(string.Format(Resources.WizardFrameFormTitleFormat, Resources.ApplicationName, GetType().Assembly.GetName().Version));
            // Fixed window height in pixels.
            Height = 700;
            Site = new WebSiteWizardHelper(this);
        }

        /// <summary>
        /// Page order matters: OnStepChanging expects the site selection page right before the
        /// database page so it can skip or configure it.
        /// </summary>
        protected override void PreShow()
        {
            SelectSiteControl = new SelectSiteControl(this);
            Pages.Add(SelectSiteControl);

            DbControl = new SqlServerControl(this);
            Pages.Add(DbControl);

        }

        protected internal override void PostShow()
        {
            InstallerUseWindowsAuthentication = DbControl.InstallerUseWindowsAuthentication;
            InstallerDatabaseLoginName = DbControl.InstallerLoginName;
            InstallerDatabaseLoginPassword = DbControl.InstallerLoginPassword;
            InitializeWebSiteHelper();
        }

        /// <summary>
        /// Copies the selected application's site name, application name, path, application pool
        /// and bindings into Site. Other Site values, such as ExternalFilesPath, are left as they are.
        /// </summary>
        protected void InitializeWebSiteHelper()
        {
            WebApplication app = SelectedApplication;
            Site.SiteName = app.SiteName;
            Site.ApplicationName = app.ApplicationName;
            Site.SitePath = app.PhysicalPath;
            Site.AppPoolName = app.AppPoolName;
            Site.SiteBindingsCollection = app.Bindings;
        }

        /// <summary>
        /// Leaving the site page fixes the selected application and decides whether the database
        /// credential page is needed.
        /// </summary>
        public override void OnStepChanging(UserControl currentStep, int currentStepIndex, UserControl nextStep, int nextStepIndex, ref bool skipNextStep)
        {
            base.OnStepChanging(currentStep, currentStepIndex, nextStep, nextStepIndex, ref skipNextStep);    
            if (currentStep == SelectSiteControl)
            {
                _selectedApplication = SelectSiteControl.SelectedApplication;

                // Dirty fix to check for errors if arrived at this point
                bool inValidRequest = (_selectedApplication.SiteDbProvider.IndexOf("oracle", StringComparison.InvariantCultureIgnoreCase) > -1);
                if (inValidRequest)
                {
                    // Skip need for login to be defined for db (wheter using windows authentication or not)
                    skipNextStep = true;
                }
                else
                {
                    // Only installer authentication is collected; server and database come from
                    // the site's existing connection string.
                    DbControl.SetCollectInstallerAuthenticationOnlyMode(_selectedApplication.SiteDbConnectionString);
                }
            }
        }
        #region Accessors

        protected SelectSiteControl SelectSiteControl { get; set; }
        protected SqlServerControl DbControl { get; set; }

        /// <summary>
        /// The web site settings of the selected application, filled by InitializeWebSiteHelper.
        /// </summary>
        public WebSiteWizardHelper Site { get; protected set; }

        /// <summary>
        /// Summary values come from the selected site's connection string and are empty before a
        /// site is chosen.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "DatabaseServerName", CategoryResourceId = "DatabaseSettings")]
        public string DatabaseServerName
        {
            get { return (DatabaseConnection != null ? DatabaseConnection.DataSource : string.Empty); }
        }

        [WizardSummaryItem(DescriptionResourceId = "DatabaseName", CategoryResourceId = "DatabaseSettings")]
        public string DatabaseName
        {
            get { return (DatabaseConnection != null ? DatabaseConnection.InitialCatalog : string.Empty); }
        }

        [WizardSummaryItem(DescriptionResourceId = "SiteName", CategoryResourceId = "SiteSettings")]
        public string SiteName
        {
            // Throws until a site has been selected, since SelectedApplication is null before
            // that.
            get { return SelectedApplication.SiteName; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SitePath", CategoryResourceId = "SiteSettings")]
        public string SitePath
        {
            get { return SelectedApplication.PhysicalPath; }
        }

        [WizardSummaryItem(DescriptionResourceId = "UseWindowsAuthentication", CategoryResourceId = "InstallerDatabaseAccess")]
        public bool InstallerUseWindowsAuthentication { get; set; }
        [WizardSummaryItem(DescriptionResourceId = "DatabaseLoginName", CategoryResourceId = "InstallerDatabaseAccess")]
        public string InstallerDatabaseLoginName { get; set; }
        [WizardSummaryItem(DescriptionResourceId = "DatabasePassword", CategoryResourceId = "InstallerDatabaseAccess", MaskInput = true)]
        public string InstallerDatabaseLoginPassword { get; set; }

        /// <summary>
        /// Gets the selected <see cref="WebApplication"/> when in Site upgrade mode or <value>null</value> when not.
        /// </summary>
        public virtual WebApplication SelectedApplication
        {
            get { return _selectedApplication; }
        }

        /// <summary>
        /// Gets the database connection of the selected <see cref="WebApplication"/> when in Site upgrade mode or <value>null</value> when not.
        /// </summary>
        public virtual SqlConnectionStringBuilder DatabaseConnection
        {
            get
            {
                // Rebuilt from the currently selected application on each access.
                _databaseConnection = SelectedApplication == null ? null : new SqlConnectionStringBuilder(SelectedApplication.SiteDbConnectionString);

                return _databaseConnection;
            }
        }
        #endregion        
    }
}

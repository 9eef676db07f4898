/*
 * Adds mail to an existing web site through a site page, a mail editor page and an optional module
 * page. Each Add method creates a page, keeps its control and appends it to Pages, which sets the
 * step order. The matching Read method copies that page's values into the site or mail helper
 * after the wizard closes, so it needs its Add method to have run first. AddSelectSiteControl also
 * sets the version ranges and the filter deciding which web applications the site page lists,
 * depending on TypeOfWizard. Subclasses reuse these methods to insert their own pages between
 * them.
 */
using LormeVexServer.Install;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.SqlServer;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.WebServer;
using RelatePlus.Wizard.Controls;
using RelatePlus.Wizard.Wizards;
using LormeVexServer.Mail.Install.Properties;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Design;

namespace LormeVexServer.Mail.Install.Wizards
{
    /// <summary>
    /// Wizard for installing mail on an existing web site.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class SelectSiteWizard : WizardBase
    {
        /// <summary>
        /// Receives the site name, paths, app pool, external files path and selected module
        /// actions, and is exposed as the Site summary extension.
        /// </summary>
        private WebSiteWizardHelper _selectSiteHelper;
        private MailWizardHelper _mailHelper;
        private ModuleSelectionControl _modulesControl;
        private LormeVexServerMailEditorUserControl _lormevexServerMailEditorUserControl;
        /// <summary>
        /// Protected so that subclasses can compare steps against it and read the chosen
        /// application.
        /// </summary>
        protected SelectSiteControl SelectSiteControl;


        /// <summary>
        /// Creates a new instance of SelectSiteWizard.
        /// </summary>
        public SelectSiteWizard()
            : base()
        {
            _mailHelper = new MailWizardHelper(this);
            _selectSiteHelper = new WebSiteWizardHelper(this);
            Title = Resources.NewSiteWithoutDbWizardTitle;
            TypeOfWizard = WizardType.AddModuleOnSite;
            ShowSummaryPage = true;
            
            SetBannerImage(Resources.wizardTitleBar);
            Height = 500;
        }

        /// <summary>
        /// Each call replaces SelectSiteControl and CmsVersions and adds one more site page.
        /// </summary>
        protected SelectSiteControl AddSelectSiteControl()
        {
            // Only sites whose LormeVexServer.dll falls in the 7.5 range are listed.
            CmsVersions = new VersionRange("7.5.0.0", "7.5.65535.65535");
            SelectSiteControl = new SelectSiteControl(this);

            SelectSiteControl.ValidateDatabaseConnection = true;
            // Whether the site page checks the database connection follows this auto-property,
            // which stays false unless a caller sets it.
            SelectSiteControl.ValidateDatabaseConnection = ValidateDatabaseConnection;
            SelectSiteControl.ProductName = Resources.ProductName;

            //Mail package versions/and files to validate
            if (TypeOfWizard == WizardType.AddModuleOnSite)
            {
                // Any mail core from 4.3 upward counts as an existing mail install for this
                // filter.
                MailVersions = new VersionRange("4.3", "65535.65535.65535.65535");
                SelectSiteControl.ShouldListApplication = delegate(WebApplication app)
                {
                    if (WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.dll"), CmsVersions.StartVersion, CmsVersions.EndVersion) &&
                        !(File.Exists(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.Mail.Core.dll")) && WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.Mail.Core.dll"), MailVersions.StartVersion, MailVersions.EndVersion)) &&
                        !File.Exists(Path.Combine(app.PhysicalPath, @"bin\StarMail.Core.dll"))
                        )
                    {
                        return true;
                    }
                    return false;
                };
            }
            else if (TypeOfWizard == WizardType.UpgradeModuleOnSite)
            {
                MailVersions = new VersionRange("7.0", "7.0.65535.65535");
                // The delegate reads CmsVersions and MailVersions each time it runs. A site needs
                // both assemblies in range: LormeVexServer.dll in the CMS range and Mail.Core at
                // 7.0.x.
                SelectSiteControl.ShouldListApplication = delegate(WebApplication app)
                {
                    return (WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.dll"), CmsVersions.StartVersion, CmsVersions.EndVersion) &&
                        WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.Mail.Core.dll"), MailVersions.StartVersion, MailVersions.EndVersion));
                };
            }
            Pages.Add(SelectSiteControl);
            return SelectSiteControl;
        }

        protected void ReadSiteControl()
        {
            _selectSiteHelper.SiteName = SelectSiteControl.SelectedApplication.SiteName;
            _selectSiteHelper.SitePath = SelectSiteControl.SelectedApplication.PhysicalPath;
            _selectSiteHelper.ApplicationName = SelectSiteControl.SelectedApplication.ApplicationName;
            _selectSiteHelper.AppPoolName = SelectSiteControl.SelectedApplication.AppPoolName;
            // An empty AppDataPath leaves ExternalFilesPath as it was. Otherwise the path is
            // rebased by the application before it is stored.
            if (!string.IsNullOrEmpty(SelectSiteControl.SelectedApplication.AppDataPath))
            {
                _selectSiteHelper.ExternalFilesPath = SelectSiteControl.SelectedApplication.RebasePhysicalPath(SelectSiteControl.SelectedApplication.AppDataPath);
            }
        }

        protected ModuleSelectionControl AddModulesControl()
        {
            // Modules are loaded from the Modules folder under Runtime.Path.
            _modulesControl = new ModuleSelectionControl(System.IO.Path.Combine(Runtime.Path, "Modules"));
            // The control is still kept and returned when nothing is selectable, so
            // ReadModulesControl can always call GetSelectedActions on it.
            if (_modulesControl.HasSelectableModules)
            {
                Pages.Add(_modulesControl);
            }
            return _modulesControl;
        }

        protected void ReadModulesControl()
        {
            _selectSiteHelper.SelectedActions = _modulesControl.GetSelectedActions();
        }

        protected LormeVexServerMailEditorUserControl AddLormeVexServerMailEditorUserControl()
        {
            _lormevexServerMailEditorUserControl = new LormeVexServerMailEditorUserControl(this);
            Pages.Add(_lormevexServerMailEditorUserControl);
            return _lormevexServerMailEditorUserControl;
        }

        protected void ReadLormeVexServerMailEditorUserControl()
        {
            // Copies every sender, SMTP and site URL field from the editor page into the mail
            // helper, which is exposed as the Mail summary extension.
            _mailHelper.DefaultFromAddress = _lormevexServerMailEditorUserControl.DefaultFromAddress;
            _mailHelper.DefaultFromName = _lormevexServerMailEditorUserControl.DefaultFromName;
            _mailHelper.MailFromAddress = _lormevexServerMailEditorUserControl.MailFromAddress;
            _mailHelper.SmtpAccount = _lormevexServerMailEditorUserControl.SmtpAccount;
            _mailHelper.SmtpPassword = _lormevexServerMailEditorUserControl.SmtpPassword;
            _mailHelper.SmtpServerAddress = _lormevexServerMailEditorUserControl.SmtpServerAddress;
            _mailHelper.SmtpServerAuthMode = _lormevexServerMailEditorUserControl.SmtpServerAuthMode;
            _mailHelper.SmtpServerPort = _lormevexServerMailEditorUserControl.SmtpServerPort;
            _mailHelper.WebSiteUrl = _lormevexServerMailEditorUserControl.WebSiteUrl;
        }

        #region WizardSummaryExtension

        [WizardSummaryExtension]
        public WebSiteWizardHelper Site
        {
            get { return _selectSiteHelper; }
        }

        [WizardSummaryExtension]
        public MailWizardHelper Mail
        {
            get { return _mailHelper; }
        }
        #endregion

        /// <summary>
        /// Determines whether the connection to the existing SQL Database should be pre-validated.
        /// </summary>
        public bool ValidateDatabaseConnection
        { get; set; }

        /// <summary>
        /// Set by AddSelectSiteControl, whose value depends on TypeOfWizard, and read by the
        /// listing filter.
        /// </summary>
        public VersionRange MailVersions
        { get; set; }

        public VersionRange CmsVersions
        { get; set; }

        /// <summary>
        /// The pages are added in the order site, mail editor, modules, which is also the order in
        /// which the user moves through them.
        /// </summary>
        protected override void PreShow()
        {
            AddSelectSiteControl();
            AddLormeVexServerMailEditorUserControl();
            AddModulesControl();
        }

        /// <summary>
        /// Requires PreShow to have run, because every Read method uses a control created there.
        /// </summary>
        protected override void PostShow()
        {
            ReadLormeVexServerMailEditorUserControl();
            ReadSiteControl();
            ReadModulesControl();
        }
    }
}

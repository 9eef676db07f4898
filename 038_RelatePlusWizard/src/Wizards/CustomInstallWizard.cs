/*
 * Collects and carries the settings for three installer wizards, plus a helper that holds mail
 * settings: one removes existing sites, one creates a site backed by a SQL Server database, and
 * one creates just a database. The site and database wizards do their work in two hooks. PreShow
 * builds and fills the pages from helper values. PostShow copies what the user entered back into
 * the helpers and wizard properties. Properties marked with the summary attributes, and helpers
 * marked as extensions, are what the summary page lists, grouped by category resource id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.Common;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Install.CMS.UI.Wizards;
using LormeVexServer.Install.CMS.UI.Controls;
using RelatePlus.Wizard.Controls;
namespace RelatePlus.Wizard.Wizards
{
    [WizardSummary(ResourcesClass = typeof(Properties.Resources), TitleResourceId = "SummaryTitleReadyToDelete")]
    public class DeleteRelatePlusSiteWizard : DeleteSiteWizard
    {
        /// <summary>
        /// Sets this assembly's resource manager before the banner so later lookups use these
        /// resources rather than the base wizard's.
        /// </summary>
        public DeleteRelatePlusSiteWizard()
            : base()
        {
            Resources = new System.Resources.ResourceManager(typeof(RelatePlus.Wizard.Properties.Resources));
            SetBannerImage(Properties.Resources.wizardTitleBar);
        }

        /// <summary>
        /// When true, AddAppSelectorControl widens both end versions to cover every build and
        /// revision of the same major.minor.
        /// </summary>
        public bool ShowAllBuildRevisions { get; set; }
        /// <summary>
        /// Must be assigned before AddAppSelectorControl runs, since its StartVersion and
        /// EndVersion are read there without a null check; the same holds for CommunityVersions.
        /// </summary>
        public VersionRange CmsVersions { get; set; }
        public VersionRange CommunityVersions { get; set; }
        /// <summary>
        /// Lets the base add the selector first, then narrows which web applications it offers to
        /// those whose binaries fall inside both version ranges.
        /// </summary>
        protected override void AddAppSelectorControl()
        {
            base.AddAppSelectorControl();
            AppSelectorControl.ProductName = "LormeVexServer Relate";
            var communityEndVersion = CommunityVersions.EndVersion;
            var cmsEndVersion = CmsVersions.EndVersion;
            if (ShowAllBuildRevisions)
            {
                // Keeps major and minor and maxes out build and revision, e.g. an end version of
                // 7.5 becomes 7.5.32767.32767, so 7.5.1200.3 still matches. Start versions are
                // never widened.
                communityEndVersion = new Version(communityEndVersion.Major, communityEndVersion.Minor, 32767, 32767);
                cmsEndVersion = new Version(cmsEndVersion.Major, cmsEndVersion.Minor, 32767, 32767);
            }
            // An application is listed only if both assemblies under its bin folder match their
            // ranges. The lambda captures the local end versions, so the widened values apply even
            // though the properties stay unchanged.
            AppSelectorControl.ShouldListApplication = (app) =>
                WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.Community.dll"), CommunityVersions.StartVersion, communityEndVersion) &&
                WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.dll"), CmsVersions.StartVersion, cmsEndVersion);
        }
    }

    [WizardSummary(ResourcesClass = typeof(Properties.Resources))]
    public class MailWizardHelper
    {
        private WizardBase _wizard;
        private VersionedReferenceTypeValue<string> _defaultFromAddress = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _defaultFromName = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _mailFromAddress = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _webSiteUrl = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _smtpServerAddress = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _smtpServerPort = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _smtpServerAuthMode = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _smtpAccount = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _smtpPassword = new VersionedReferenceTypeValue<string>();

        /// <summary>
        /// The wizard reference is only stored here; all values are set from outside, by
        /// NewSiteUsingSqlServerWizard after its mail page is read.
        /// </summary>
        public MailWizardHelper(WizardBase wizard)
        {
            _wizard = wizard;
        }

        [WizardSummaryItem(DescriptionResourceId = "DefaultFromAddress", CategoryResourceId = "MailSettings")]
        public string DefaultFromAddress
        {
            get { return _defaultFromAddress.Value; }
            set { _defaultFromAddress.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "DefaultFromName", CategoryResourceId = "MailSettings")]
        public string DefaultFromName
        {
            get { return _defaultFromName.Value; }
            set { _defaultFromName.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "WebSiteUrl", CategoryResourceId = "MailSettings")]
        public string WebSiteUrl
        {
            get { return Regex.Replace(_webSiteUrl.Value, "([^/])$", "$1/"); }
            set { _webSiteUrl.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "MailFromAddress", CategoryResourceId = "MailSettings")]
        public string MailFromAddress
        {
            get { return _mailFromAddress.Value; }
            set { _mailFromAddress.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SmtpServerAddress", CategoryResourceId = "MailSettings")]
        public string SmtpServerAddress
        {
            get { return _smtpServerAddress.Value; }
            set { _smtpServerAddress.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SmtpServerPort", CategoryResourceId = "MailSettings")]
        public string SmtpServerPort
        {
            get { return _smtpServerPort.Value; }
            set { _smtpServerPort.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SmtpServerAuthMode", CategoryResourceId = "MailSettings")]
        public string SmtpServerAuthMode
        {
            get { return _smtpServerAuthMode.Value; }
            set { _smtpServerAuthMode.Value = value; }
        }

        /// <summary>
        /// HideIfEmpty keeps the account and password rows off the summary when no SMTP credentials
        /// were entered; the password row is also masked.
        /// </summary>
        [WizardSummaryItem(HideIfEmpty = true, DescriptionResourceId = "SmtpAccount", CategoryResourceId = "MailSettings")]
        public string SmtpAccount
        {
            get { return _smtpAccount.Value; }
            set { _smtpAccount.Value = value; }
        }

        [WizardSummaryItem(HideIfEmpty = true, DescriptionResourceId = "SmtpPassword", CategoryResourceId = "MailSettings", MaskInput = true)]
        public string SmtpPassword
        {
            get { return _smtpPassword.Value; }
            set { _smtpPassword.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "GoMailUrl", CategoryResourceId = "MailSettings")]
        public string GoMailUrl
        {
            get { return WebSiteUrl + "LormeVexServerMail/Public/GoMail.aspx"; }
        }

        [WizardSummaryItem(DescriptionResourceId = "GoMailImageUrl", CategoryResourceId = "MailSettings")]
        public string GoMailImageUrl
        {
            get { return WebSiteUrl + "LormeVexServerMail/Public/pixel.gif"; }
        }

        [WizardSummaryItem(DescriptionResourceId = "EditorWebServiceUrl", CategoryResourceId = "MailSettings")]
        public string EditorWebServiceUrl
        {
            get { return WebSiteUrl + "LormeVexServerMail/Public/LormeVexServerMailService.asmx"; }
        }

        [WizardSummaryItem(DescriptionResourceId = "EditorUnsubscribeUrl", CategoryResourceId = "MailSettings")]
        public string EditorUnsubscribeUrl
        {
            // The text between the § signs is passed through verbatim as part of the query string;
            // nothing here substitutes it.
            get { return WebSiteUrl + "LormeVexServerMail/Public/Unsubscribe.aspx?rid=§recipientId§&mid=§messageId§"; }
        }
    }

    [WizardSummary(ResourcesClass = typeof(Properties.Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class NewSiteUsingSqlServerWizard : NewSiteWizard
    {
        private SqlServerWizardHelper<SqlServerControl> _sqlHelper;
        private CommunityAdminCredentialsControl _administratorCredentialsControl;
        private bool _isExpressInstall = false;
        private MailWizardHelper _mailHelper;
        private LormeVexServerMailEditorUserControl _lormevexServerMailEditorUserControl;

        /// <summary>
        /// Turns off per-helper unique value handling on both Site and Database; MakeValuesUnique
        /// below instead resolves their names together in one pass.
        /// </summary>
        public NewSiteUsingSqlServerWizard()
            : base()
        {
            _sqlHelper = new SqlServerWizardHelper<SqlServerControl>(this, 1);
            Site.UniqueValueHandlingEnabled = false;
            Database.UniqueValueHandlingEnabled = false;
            _mailHelper = new MailWizardHelper(this);

            Title = Properties.Resources.NewSiteWithSqlServerWizardTitle;
            TypeOfWizard = WizardType.NiceToHave;
            ShowSummaryPage = true;
            Height = 680;
        }

        [WizardSummaryItem(DescriptionResourceId = "AdminAccountUserName", CategoryResourceId = "SiteAdministration")]
        public string AdminAccountUserName { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "AdminAccountPassword", CategoryResourceId = "SiteAdministration", MaskInput = true)]
        public string AdminAccountPassword { get; set; }

        [WizardSummaryExtension]
        public SqlServerWizardHelper<SqlServerControl> Database
        {
            get { return _sqlHelper; }
        }

        [WizardSummaryExtension]
        public MailWizardHelper Mail
        {
            get { return _mailHelper; }
        }

        /// <summary>
        /// Seeds the credentials page from the current admin properties, so values set before Show
        /// appear pre-filled; PostShow reads them back.
        /// </summary>
        protected virtual void AddCommunityDatabaseControl()
        {
            _administratorCredentialsControl = new CommunityAdminCredentialsControl(this);
            _administratorCredentialsControl.DatabaseUserName = AdminAccountUserName;
            _administratorCredentialsControl.DatabaseUserPassword = AdminAccountPassword;
            Pages.Add(_administratorCredentialsControl);
        }

        /// <summary>
        /// Must run after AddLicenseControl, because it looks the license page up among Pages.
        /// SingleOrDefault also throws if more than one such page exists.
        /// </summary>
        protected virtual void ReplaceLicenseControl()
        {
            var licenseControl = Pages.OfType<SelectCMSLicenseControl>().SingleOrDefault();
            if (licenseControl == null)
            {
                throw new InvalidOperationException(
                        "No SelectCMSLicenseControl found among the Pages controls.");
            }
            //Default license is lormevex, setting license to Relate
            licenseControl.LicenseName = "LormeVexServerRelate+";


        }
        /// <summary>
        /// Keeps the page in a field because ReadLormeVexServerMailEditorUserControl reads from it
        /// later; reading before this has run would dereference null.
        /// </summary>
        protected LormeVexServerMailEditorUserControl AddLormeVexServerMailEditorUserControl()
        {
            _lormevexServerMailEditorUserControl = new LormeVexServerMailEditorUserControl(this);
            Pages.Add(_lormevexServerMailEditorUserControl);
            return _lormevexServerMailEditorUserControl;
        }

        /// <summary>
        /// Copies every mail field from the page into the mail helper, so the summary and later
        /// steps see the entered values, including the normalized WebSiteUrl.
        /// </summary>
        protected void ReadLormeVexServerMailEditorUserControl()
        {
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

        /// <summary>
        /// The UI path and database password given here are what PreShow passes into the site
        /// control and what the database helper holds in place of a value entered on a page.
        /// </summary>
        public bool ShowExpressInstall(string uiPath, string dbPassword)
        {
            _isExpressInstall = true;
            LormeVexUIPath = uiPath;

            Database.ProductDatabaseLoginPassword = dbPassword;

            // Pre-show is called when show is called, that is we will not set expressmode
            // earlier.
            return Show();
        }

        /// <summary>
        /// Order matters: Site and Database PreShow create their controls before those controls are
        /// configured, the license page is added before it is replaced, and every page is added
        /// before the express filter runs.
        /// </summary>
        protected override void PreShow()
        {
            Site.PreShow();
            Site.SiteControl.LormeVexUIRelativePath = LormeVexUIPath;

            Database.PreShow();
            // Unlike NewSqlServerDatabaseWizard, this wizard allows choosing an existing database,
            // with a warning text shown when one is selected.
            Database.SqlServerControl.AllowSelectExistingDatabase = true;
            Database.SqlServerControl.AllowSelectExistingLoginForProduct = true;
            Database.SqlServerControl.ProductName = Properties.Resources.ProductName;
            Database.SqlServerControl.ExistingDatabaseSelectedWarningFormat =
                       Properties.Resources.ExistingDatabaseSelectedWarningFormat;
            AddVppControl(Site.SiteControl);
            AddLicenseControl();
            ReplaceLicenseControl();
            AddCommunityDatabaseControl();
            AddLormeVexServerMailEditorUserControl();
            SetVariableValues();
            if (_isExpressInstall)
            {
                // In express mode, only the license, admin credentials and mail pages survive, so
                // site and database settings come from defaults and the values passed to
                // ShowExpressInstall.
                Pages.RemoveAll(p => !InExpressInstall(p));
            }
        }

        /// <summary>
        /// Mirrors PreShow, moving page values back into the helpers and properties. It relies on
        /// the credentials and mail pages created there, and those fields are set even when express
        /// mode removed other pages.
        /// </summary>
        protected override void PostShow()
        {
            Site.PostShow();
            LormeVexUIPath = Site.SiteControl.LormeVexUIRelativePath;

            Database.PostShow();

            AdminAccountUserName = _administratorCredentialsControl.DatabaseUserName;
            AdminAccountPassword = _administratorCredentialsControl.DatabaseUserPassword;

            ReadVppControl();
            ReadLicenseControl();
            ReadLormeVexServerMailEditorUserControl();
        }

        /// <summary>
        /// Merges the site and database name entries into one list so that a single pass resolves
        /// clashes across both, then separately makes the default host port unique.
        /// </summary>
        protected override void MakeValuesUnique()
        {
            var uniqueNames = Site.UniqueNameEntries;
            uniqueNames.AddRange(Database.UniqueNameEntries);
            UniqueNaming.MakeNamesUnique(uniqueNames);
            Site.MakeDefaultHostPortUnique();
        }

        /// <summary>
        /// Matches by type, so subclasses of these controls are also kept in express mode.
        /// </summary>
        private bool InExpressInstall(UserControl uc)
        {
            return uc is SelectLicenseControl ||
                uc is CommunityAdminCredentialsControl ||
                uc is LormeVexServerMailEditorUserControl;
        }
    }

    [WizardSummary(ResourcesClass = typeof(Properties.Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class NewSqlServerDatabaseWizard : WizardBase
    {
        /// <summary>
        /// Created lazily by the Resources getter on first access, and reused afterwards.
        /// </summary>
        private ResourceManager _resources = null;
        private LormeVexServer.Install.UI.Wizards.SqlServerWizardHelper _helper;
        private SqlServerControl _sqlServerControl;

        public NewSqlServerDatabaseWizard()
            : base()
        {
            _helper = new SqlServerWizardHelper(this);
            Title = Properties.Resources.NewSqlServerDatabaseWizardTitle;
            TypeOfWizard = WizardType.NiceToHave;
            ShowSummaryPage = true;
            SetBannerImage(Properties.Resources.wizardTitleBar);
            Height = 680;
        }

        [WizardSummaryExtension]
        public SqlServerWizardHelper Database
        {
            get { return _helper; }
        }

        public ResourceManager Resources
        {
            get
            {
                if (_resources == null)
                {
                    _resources = new ResourceManager(typeof(Properties.Resources));
                }
                return _resources;
            }
        }

        /// <summary>
        /// Builds the single SQL Server page from the helper's current values. SetVariableValues
        /// then fills the name fields last, which also lets SeedNameUpdated refresh them later.
        /// </summary>
        protected override void PreShow()
        {
            _sqlServerControl = new SqlServerControl(this);
            // Creating a database is the only purpose here, so picking an existing one is turned
            // off, while reusing an existing product login stays allowed.
            _sqlServerControl.AllowSelectExistingDatabase = false;

            _sqlServerControl.AllowSelectExistingLoginForProduct = true;

            // The server name comes from the helper's detection call rather than a stored value,
            // so the page opens with a detected server filled in.
            _sqlServerControl.SQLServerName = _helper.GetDatabaseServerNameWithDetection();
            _sqlServerControl.SQLServerPort = _helper.DatabaseServerPort;
            _sqlServerControl.InstallerUseWindowsAuthentication = _helper.InstallerUseWindowsAuthentication;
            _sqlServerControl.InstallerLoginName = _helper.InstallerDatabaseLoginName;
            _sqlServerControl.InstallerLoginPassword = _helper.InstallerDatabaseLoginPassword;
            _sqlServerControl.ProductLoginPassword = _helper.ProductDatabaseLoginPassword;
            _sqlServerControl.ProductName = Properties.Resources.ProductName;

            Pages.Add(_sqlServerControl);

            SetVariableValues();
        }

        /// <summary>
        /// Copies every page field back to the helper, including the database and product login
        /// names that the user may have edited after SetVariableValues filled them.
        /// </summary>
        protected override void PostShow()
        {
            _helper.DatabaseServerName = _sqlServerControl.SQLServerName;
            _helper.DatabaseServerPort = _sqlServerControl.SQLServerPort;
            _helper.DatabaseName = _sqlServerControl.DatabaseName;
            _helper.InstallerUseWindowsAuthentication = _sqlServerControl.InstallerUseWindowsAuthentication;
            _helper.InstallerDatabaseLoginName = _sqlServerControl.InstallerLoginName;
            _helper.InstallerDatabaseLoginPassword = _sqlServerControl.InstallerLoginPassword;
            _helper.ProductDatabaseLoginName = _sqlServerControl.ProductLoginName;
            _helper.ProductDatabaseLoginPassword = _sqlServerControl.ProductLoginPassword;
        }

        /// <summary>
        /// The page count check skips the refresh until PreShow has created and added the control;
        /// SetVariableValues would otherwise dereference a null control.
        /// </summary>
        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);
            if (Pages.Count > 0)
            {
                SetVariableValues();
            }
        }

        /// <summary>
        /// Overridable so subclasses can push further seed-dependent values; it is only called once
        /// the control exists.
        /// </summary>
        protected virtual void SetVariableValues()
        {
            _sqlServerControl.DatabaseName = _helper.DatabaseName;
            _sqlServerControl.ProductLoginName = _helper.ProductDatabaseLoginName;
        }
    }
}

/*
 * Sets up a new-site wizard that also configures a SQL Server database. The database values live
 * in the SQL Server helper, and each database property here reads and writes the helper directly,
 * so the helper, its page and the summary share one set of values. PreShow and PostShow replace
 * the inherited versions. They put the helper's page after the site page and before the VPP,
 * modules and licence pages, and they read the pages back in that same order.
 */
using System;
using LormeVexServer.Install.CMS.UI.Controls;
using LormeVexServer.Install.CMS.UI.Wizards;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.Wizard.Controls;
using LormeVexServer.Install.Wizard.Properties;

namespace LormeVexServer.Install.Wizard.Wizards
{
    /// <summary>
    /// Same as NewSiteWizard, but with a SQL Server page placed after the site page and a modules
    /// page. Database values are held by the helper, which adds the SQL Server page.
    /// </summary>
    [WizardSummaryAttribute(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class NewSiteUsingSqlServerWizard : NewSiteWizard
    {
        SqlServerWizardHelper<SqlServerControl> _helper;

        public NewSiteUsingSqlServerWizard()
            : base()
        {
            // The helper is created after the base constructor has built the site helper, which is
            // given 0 while this one is given 1. The title set here replaces the one the base
            // constructor set.
            _helper = new SqlServerWizardHelper<SqlServerControl>(this, 1);
            Title = LormeVexServer.Install.Wizard.Properties.Resources.NewSiteWithSqlServerWizardTitle;

            ShowSummaryPage = true;
        }

        /// <summary>
        /// Provides optional support for detection of the database server name
        /// </summary>
        /// <returns>Either the database servername explicitly defined or a guess of it</returns>
        public string GetDatabaseServerNameWithDetection()
        {
            return _helper.GetDatabaseServerNameWithDetection();
        }

        [WizardSummaryItem(DescriptionResourceId = "DatabaseServerName", CategoryResourceId = "DatabaseSettings")]
        public String DatabaseServerName
        {
            get { return this._helper.DatabaseServerName; }
            set { this._helper.DatabaseServerName = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "DatabaseServerPort", CategoryResourceId = "DatabaseSettings")]
        public int DatabaseServerPort
        {
            get { return this._helper.DatabaseServerPort; }
            set { this._helper.DatabaseServerPort = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "DatabaseName", CategoryResourceId = "DatabaseSettings")]
        public String DatabaseName
        {
            get { return this._helper.DatabaseName; }
            set { this._helper.DatabaseName = value; }
        }

        /// <summary>
        /// This and the next two properties map onto the helper's Installer values. Those are kept
        /// separate from the product login that LormeVexDbUserName and LormeVexDbPassword set.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "UseWindowsAuthentication", CategoryResourceId = "DatabaseAccess")]
        public Boolean ConnectToDbWithWindowsAuthentication
        {
            get { return this._helper.InstallerUseWindowsAuthentication; }
            set { this._helper.InstallerUseWindowsAuthentication = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "DatabaseLoginName", CategoryResourceId = "DatabaseAccess")]
        public String DatabaseLoginName
        {
            get { return this._helper.InstallerDatabaseLoginName; }
            set { this._helper.InstallerDatabaseLoginName = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "DatabasePassword", CategoryResourceId = "DatabaseAccess", MaskInput=true)]
        public String DatabaseLoginPassword
        {
            get { return this._helper.InstallerDatabaseLoginPassword; }
            set { this._helper.InstallerDatabaseLoginPassword = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "LormeVexDbUserName", CategoryResourceId = "DatabaseSettings")]
        public String LormeVexDbUserName
        {
            get { return this._helper.ProductDatabaseLoginName; }
            set { this._helper.ProductDatabaseLoginName = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "LormeVexDbPassword", CategoryResourceId = "DatabaseSettings", MaskInput=true)]
        public String LormeVexDbPassword
        {
            get { return this._helper.ProductDatabaseLoginPassword; }
            set { this._helper.ProductDatabaseLoginPassword = value; }
        }

        /// <summary>
        /// The helper works out whether the database and the user already exist, so the wizard
        /// exposes both values without a setter.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "ExistingDatabase", CategoryResourceId = "DatabaseSettings")]
        public Boolean ExistingDatabase
        {
            get { return this._helper.ExistingDatabase; }
        }

        [WizardSummaryItem(DescriptionResourceId = "ExistingUser", CategoryResourceId = "DatabaseSettings")]
        public Boolean UserExistsInDatabase
        {
            get { return this._helper.UserExistsInDatabase; }
        }

        /// <summary>
        /// Comes from the helper's product connection string and, unlike the properties around it,
        /// carries no summary attribute.
        /// </summary>
        public String DatabaseConnectionString
        {
            get { return this._helper.ProductDatabaseConnectionString; }
        }
        

        /// <summary>
        /// The database values and the SQL Server page.
        /// </summary>
        public SqlServerWizardHelper<SqlServerControl> Database
        {
            get { return _helper; }
        }

        /// <summary>
        /// Does not call the base PreShow. It repeats the base page sequence, inserting the
        /// helper's page after the site page and adding the modules page. The modules page appears
        /// only when selectable modules are found under Install\Modules. SetVariableValues must run
        /// last, because it writes to the VPP page created just before it.
        /// </summary>
        protected override void PreShow()
        {
            CreateCMSWebSiteControl siteControl = AddSiteControl();

            _helper.PreShow();

            AddVppControl(siteControl);
            AddModulesControl();
            AddLicenseControl();
            SetVariableValues();
        }

        /// <summary>
        /// Reads the pages back in the order they were added, again without the base PostShow, so
        /// that the helper's values and the module selection are included.
        /// </summary>
        protected override void PostShow()
        {
            ReadSiteControl();
            _helper.PostShow();
            ReadVppControl();
            ReadModulesControl();
            ReadLicenseControl();
        }
    }
}

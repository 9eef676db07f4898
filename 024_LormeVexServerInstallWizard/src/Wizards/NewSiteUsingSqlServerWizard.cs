using System;
using LormeVexServer.Install.Wizard.Controls;
using LormeVexServer.Install.Wizard.Properties;

namespace LormeVexServer.Install.Wizard.Wizards
{
    /// <summary>
    /// Same as NewSiteWizard, but with a SQL Server page placed after the site page and a modules
    /// page. Database values are held by the helper.
    /// </summary>
    [WizardSummaryAttribute(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class NewSiteUsingSqlServerWizard : NewSiteWizard
    {
        /// <summary>
        /// Holds the database settings; the properties below only pass through to it.
        /// </summary>
        SqlServerWizardHelper _helper;
        SqlServerControl _sqlServerControl;

        public NewSiteUsingSqlServerWizard()
            : base()
        {
            _helper = new SqlServerWizardHelper(this);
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

        [WizardSummaryItem(DescriptionResourceId = "UseWindowsAuthentication", CategoryResourceId = "DatabaseAccess")]
        public Boolean ConnectToDbWithWindowsAuthentication
        {
            get { return this._helper.ConnectToDbWithWindowsAuthentication; }
            set { this._helper.ConnectToDbWithWindowsAuthentication = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "DatabaseLoginName", CategoryResourceId = "DatabaseAccess")]
        public String DatabaseLoginName
        {
            get { return this._helper.DatabaseLoginName; }
            set { this._helper.DatabaseLoginName = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "DatabasePassword", CategoryResourceId = "DatabaseAccess", MaskInput=true)]
        public String DatabaseLoginPassword
        {
            get { return this._helper.DatabaseLoginPassword; }
            set { this._helper.DatabaseLoginPassword = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "LormeVexDbUserName", CategoryResourceId = "DatabaseSettings")]
        public String LormeVexDbUserName
        {
            get { return this._helper.LormeVexDbUserName; }
            set { this._helper.LormeVexDbUserName = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "LormeVexDbPassword", CategoryResourceId = "DatabaseSettings", MaskInput=true)]
        public String LormeVexDbPassword
        {
            get { return this._helper.LormeVexDbPassword; }
            set { this._helper.LormeVexDbPassword = value; }
        }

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

        public String DatabaseConnectionString
        {
            get { return this._helper.DatabaseConnectionString; }
        }
        

        protected override void PreShow()
        {
            CreateWebSiteControl siteControl = AddSiteControl();

            _sqlServerControl = new SqlServerControl(this);
            // The page gets the explicitly set server name or, if none is set, a detected guess.
            _sqlServerControl.SQLServerName = _helper.GetDatabaseServerNameWithDetection();
            _sqlServerControl.SQLServerPort =this.DatabaseServerPort;
            _sqlServerControl.UseWindowsAuthentication = this.ConnectToDbWithWindowsAuthentication;
            _sqlServerControl.LoginName = this.DatabaseLoginName;
            _sqlServerControl.LoginPassword = this.DatabaseLoginPassword;
            _sqlServerControl.UserPassword = this.LormeVexDbPassword;
            Pages.Add(_sqlServerControl);

            AddVppControl(siteControl);
            AddModulesControl();
            AddLicenseControl();
            SetVariableValues();
        }

        /// <summary>
        /// Reads the pages back in their page order; the database name and user come from the SQL
        /// page, not from the generated values.
        /// </summary>
        protected internal override void PostShow()
        {
            ReadSiteControl();
            this.DatabaseServerName = _sqlServerControl.SQLServerName;
            this.DatabaseServerPort = _sqlServerControl.SQLServerPort;
            this.DatabaseName = _sqlServerControl.DatabaseName;
            this.ConnectToDbWithWindowsAuthentication = _sqlServerControl.UseWindowsAuthentication;
            this.DatabaseLoginName = _sqlServerControl.LoginName;
            this.DatabaseLoginPassword = _sqlServerControl.LoginPassword;
            this.LormeVexDbUserName = _sqlServerControl.UserName;
            this.LormeVexDbPassword = _sqlServerControl.UserPassword;
            ReadVppControl();
            ReadModulesControl();
            ReadLicenseControl();
        }

        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);
            SetVariableValues();
        }

        /// <summary>
        /// The base fills in the site and VPP pages; the generated database name and user are then
        /// pushed into the SQL page, which must already exist.
        /// </summary>
        protected override void SetVariableValues()
        {
            base.SetVariableValues();
            _sqlServerControl.DatabaseName = this.DatabaseName;
            _sqlServerControl.UserName = this.LormeVexDbUserName;
        }
    }
}

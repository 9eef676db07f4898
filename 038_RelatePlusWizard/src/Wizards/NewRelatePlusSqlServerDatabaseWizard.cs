/*
 * Adapts the inherited SQL Server site wizard into a Relate+ database installer by editing its
 * page list in PreShow, before the pages are displayed. PreShow stops users picking an existing
 * database, drops the module page, swaps the license page for a Relate+ license page, appends an
 * admin credentials page and relabels the SQL login box. ShowExpressInstall sets a flag first, so
 * that PreShow keeps only the two pages this class adds. After the wizard closes, PostShow copies
 * the page values into the summary properties; it reads controls that PreShow creates, so PreShow
 * must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using RelatePlus.Wizard.Controls;
using RelatePlus.Wizard.Properties;

namespace RelatePlus.Wizard.Wizards
{
    /// <summary>
    /// The summary page takes its title from the Resources entry named here, and each
    /// WizardSummaryItem property below supplies one summary line.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class NewRelatePlusSqlServerDatabaseWizard : LormeVexServer.Install.Wizard.Wizards.NewSiteUsingSqlServerWizard
    {
        public NewRelatePlusSqlServerDatabaseWizard()
        {
            Title = Properties.Resources.WizardTitleCreateRelateSqlSite;
        }

        [WizardSummaryItem(DescriptionResourceId = "RenameLicenseFile", CategoryResourceId = "LicenseSettings")]
        public bool RenameLicenseFile { get; private set; }
        
        /// <summary>
        /// Reads straight from the license page, so calling this before PreShow creates that page
        /// throws a NullReferenceException.
        /// </summary>
        public string RelatePlusLicenseName
        {
            get
            {
                return _relateLicenseControl.RelatePlusLicenseName;
            }
        }

        [WizardSummaryItem(DescriptionResourceId = "RelateLicenseFilePath", CategoryResourceId = "LicenseSettings")]
        public string RelateLicenseFilePath { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "AdminAccountUserName", CategoryResourceId = "SiteAdministration")]
        public string AdminAccountUserName { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "AdminAccountPassword", CategoryResourceId = "SiteAdministration", MaskInput = true)]
        public string AdminAccountPassword { get; set; }

        private bool _isExpressInstall;
        private SelectRelateLicenseControl _relateLicenseControl;
        private CommunityAdminCredentialsControl _administratorCredentialsControl;

        /// <summary>
        /// The flag is set before Show so that PreShow removes every page except the Relate+
        /// license and admin credentials pages; the method returns whatever Show returns.
        /// </summary>
        public bool ShowExpressInstall(string uiPath, string dbPassword)
        {
            _isExpressInstall = true;
            LormeVexUIPath = uiPath;
            LormeVexDbPassword = dbPassword;
            return this.Show();
        }

        protected override void PreShow()
        {
            base.PreShow();
            DisableDatabaseSelection();
            RemoveModuleSelectionControl();
            ReplaceLicenseControl();
            AddCommunityDatabaseControl();
            ChangeSqlUserGroupBox();

            // This runs after the replacements so that the kept pages are the new instances; the
            // SQL Server page is also dropped.
            if (_isExpressInstall)
                Pages.RemoveAll(p => !InExpressInstall(p));
        }

        private void ChangeSqlUserGroupBox()
        {
            var sqlControl = Pages.Where(p => p is SqlServerControl).FirstOrDefault();
            // The search is recursive, unlike the license group box search, so a nested group box
            // is found too; sqlControl cannot be null here, because DisableDatabaseSelection
            // already threw if the page was missing.
            var sqlUserGroupBox = sqlControl.Controls.Find("ProductLoginGroupBox", true).FirstOrDefault() as GroupBox;
            if (sqlUserGroupBox != null)
            {
                sqlUserGroupBox.Text = "Enter the name of the user you want Relate+ to use when accessing the database or select an existing one from the list";
            }
        }

        protected virtual void DisableDatabaseSelection()
        {
            // SingleOrDefault also throws if the base added more than one SQL Server page.
            var sqlServerControl = Pages.Where(p => p is SqlServerControl).SingleOrDefault() as SqlServerControl;
            if (sqlServerControl == null)
                throw new InvalidOperationException("'ThisShouldNeverHappenException'. No SqlServerControl found among the Pages controls.");
            sqlServerControl.AllowSelectExistingDatabase = false;
        }

        protected virtual void RemoveModuleSelectionControl()
        {
            // The base adds the modules page only when there are modules to choose, so without one
            // there is nothing to remove.
            var moduleSelectionControl = Pages.Where(p => p is ModuleSelectionControl).SingleOrDefault();
            Pages.Remove(moduleSelectionControl);

        }

        protected virtual void ReplaceLicenseControl()
        {
            var selectLicenseControl = Pages.Where(p => p is SelectLicenseControl).SingleOrDefault();
            if (selectLicenseControl == null)
                throw new InvalidOperationException("'ThisShouldNeverHappenException'. No SelectLicenseControl found among the Pages controls.");
            // The index is kept so that the Relate+ page goes back at the same spot and the page
            // order stays the same.
            var selectLicenseIndex = Pages.IndexOf(selectLicenseControl);
            Pages.RemoveAt(selectLicenseIndex);

            // Only direct children are searched, so the box is relabeled only when it sits at the
            // top level of the old page.
            var selectLicenseFileGroupBox = selectLicenseControl.Controls.Find("LicenseFileGroupBox", false).FirstOrDefault() as GroupBox;
            if (selectLicenseFileGroupBox != null)
            {
                selectLicenseFileGroupBox.Text = Properties.Resources.SelectCMSLicenseFile;
                var selectLicenseInfoLabel = selectLicenseFileGroupBox.Controls.Find("OptionalLicenseInfoLabel", false).FirstOrDefault() as Label;
                if (selectLicenseInfoLabel != null)
                {
                    selectLicenseInfoLabel.Text = Properties.Resources.SelectingCMSLicenseOptional;
                }
            }

            _relateLicenseControl = new SelectRelateLicenseControl(this);
            _relateLicenseControl.LicenseFilePath = LicenseFilePath;
            // The removed base page, already relabeled, is handed to the new page.
            _relateLicenseControl.AddToFlow(selectLicenseControl);
            Pages.Insert(selectLicenseIndex, _relateLicenseControl);
        }

        protected virtual void AddCommunityDatabaseControl()
        {
            _administratorCredentialsControl = new  CommunityAdminCredentialsControl(this);
            // Values assigned to these properties before Show appear as defaults on the
            // credentials page.
            _administratorCredentialsControl.DatabaseUserName = AdminAccountUserName;
            _administratorCredentialsControl.DatabaseUserPassword = AdminAccountPassword;
            Pages.Add(_administratorCredentialsControl);

        }
        protected override void PostShow()
        {
            base.PostShow();
            RelateLicenseFilePath = _relateLicenseControl.LicenseFilePath;
            // Uses the base wizard's license path, which base.PostShow has just finalized, not the
            // Relate+ path.
            RenameLicenseFile = NeedsRenaming(this.LicenseFilePath);
            AdminAccountUserName = _administratorCredentialsControl.DatabaseUserName;
            AdminAccountPassword = _administratorCredentialsControl.DatabaseUserPassword;
        }

        private bool InExpressInstall(UserControl uc)
        {
            return uc is SelectRelateLicenseControl || uc is CommunityAdminCredentialsControl;
        }

        /// <summary>
        /// Null or empty gives false. "site.config" gives true. "LICENSE.CONFIG" gives false, since
        /// the comparison ignores case. On machine WEB01, "web01license.config" also gives false.
        /// </summary>
        private bool NeedsRenaming(string licenseFilePath)
        {
            if (string.IsNullOrEmpty(licenseFilePath))
                return false;
            var fileInfo = new FileInfo(licenseFilePath);
            return ((string.Compare(fileInfo.Name, "license.config", true) != 0) && (string.Compare(fileInfo.Name, Environment.MachineName + "license.config", true) != 0));
        }
    }

}

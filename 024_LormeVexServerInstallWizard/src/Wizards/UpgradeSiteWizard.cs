/*
 * Drives the upgrade of an existing site: the base wizard supplies the web-application selection,
 * and this class adds a closing message page and summary values. PreShow appends the
 * MessageControl page. The ValidatingStep handler fills that page's text when the user leaves the
 * site-selection page with an application chosen, listing the directories the warning names. The
 * WizardSummaryItem properties read the database server and name from the selected application's
 * connection string, and the site name and path from the application itself.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using System.IO;
using LormeVexServer.Install.Wizard.Controls;
using LormeVexServer.Install.Wizard.Properties;

namespace LormeVexServer.Install.Wizard.Wizards
{
    /// <summary>
    /// Wizard for upgrading an old site to a new version.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToUpgrade")]
    public class UpgradeSiteWizard : SelectWebApplicationWizard
    {
        /// <summary>
        /// Keeps only the last builder produced by DatabaseConnection; every read of that property
        /// replaces it.
        /// </summary>
        private SqlConnectionStringBuilder _databaseConnection;

        /// <summary>
        /// Creates a new UpgradeSiteWizard
        /// </summary>
        public UpgradeSiteWizard()
        {
            this.ValidatingStep += new EventHandler<StepValidationEventArgs>(UpgradeSiteWizard_ValidatingStep);

            this.Title = Resources.UpgradeSiteWizardTitle;
            this.UserInstructions = Resources.UpgradeSiteSelectWebAppInstruction;
            ShowSummaryPage = true;
        }

        /// <summary>
        /// Method for initializing controls before wizard is shown.
        /// </summary>
        protected override void PreShow()
        {
            base.PreShow();

            //add a message control at the end
            this.MessageControl = new MessageControl();
            // Added after base.PreShow so the message page comes after the pages the base wizard
            // adds.
            this.Pages.Add(this.MessageControl);
        }

        /// <summary>
        /// MessageControl is assigned only in PreShow, so this handler depends on PreShow having
        /// run before any step is validated.
        /// </summary>
        private void UpgradeSiteWizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            //to keep the wizard logic in one place, we just do this on all pages, the check below decides which step to act upon
            if (e.CurrentPage.GetType() == typeof(SelectWebSiteControl) && this.SelectedApplication != null)
            {
                StringBuilder messageBuild = new StringBuilder();

                messageBuild.AppendLine(Resources.UpgradeSiteRemoveDirectoriesWarning);
                messageBuild.AppendLine();
                messageBuild.AppendLine(Path.Combine(this.SelectedApplication.PhysicalPath, this.SelectedApplication.UIUrl.LocalPath.Trim(new char[] {'/' })));
                messageBuild.AppendLine(Path.Combine(this.SelectedApplication.PhysicalPath, "Util"));
                messageBuild.AppendLine(Path.Combine(this.SelectedApplication.PhysicalPath, "WebServices"));
                // App_Themes and Default are joined into one segment, so the result is
                // PhysicalPath\App_Themes\Default.
                messageBuild.AppendLine(Path.Combine(this.SelectedApplication.PhysicalPath, "App_Themes" + "\\" + "Default"));

                MessageControl.Message = messageBuild.ToString();
            }
        }

        #region Properties

        protected MessageControl MessageControl { get; set; }

        protected SqlConnectionStringBuilder DatabaseConnection
        {
            get
            {
                // Rebuilt from the currently selected application on each access.
                _databaseConnection = SelectedApplication == null ? null : new SqlConnectionStringBuilder(SelectedApplication.SiteDbConnectionString);

                return _databaseConnection;
            }
        }

        #endregion

        #region WizardSummary

        [WizardSummaryItem(DescriptionResourceId = "DatabaseServerName", CategoryResourceId = "DatabaseSettings")]
        public string DatabaseServerName
        {
            // Both database summary items give an empty string instead of throwing when no
            // application is selected.
            get { return DatabaseConnection == null ? String.Empty : DatabaseConnection.DataSource; }
        }

        [WizardSummaryItem(DescriptionResourceId = "DatabaseName", CategoryResourceId = "DatabaseSettings")]
        public string DatabaseName
        {
            get { return DatabaseConnection == null ? String.Empty : DatabaseConnection.InitialCatalog; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SiteName", CategoryResourceId = "SiteSettings")]
        public string SiteName
        {
            get { return SelectedApplication.SiteName; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SitePath", CategoryResourceId = "SiteSettings")]
        public string SitePath
        {
            get { return SelectedApplication.PhysicalPath; }
        }
        #endregion
    }

}

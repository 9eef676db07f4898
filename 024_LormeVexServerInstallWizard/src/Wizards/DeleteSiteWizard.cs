/*
 * Collects the choices for deleting a web application. The inherited selector page picks the
 * application, and a delete page then offers which of its resources to remove and which database
 * credentials to use. PreShow copies the wizard's properties into that page, and OnStepChanged
 * fills the page from the selected application once the page is reached. PostShow copies the
 * page's values back, so after the wizard runs the properties hold what the user chose. The
 * attributes list each property on the summary page under its category.
 */
using System;
using LormeVexServer.Install.Wizard.Controls;
using LormeVexServer.Install.Wizard.Properties;

namespace LormeVexServer.Install.Wizard.Wizards
{
    [WizardSummaryAttribute(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToDelete")]
    public class DeleteSiteWizard : SelectWebApplicationWizard
    {
        /// <summary>
        /// Created anew on every PreShow. OnStepChanged and PostShow both read it, so PreShow must
        /// have run before either of them.
        /// </summary>
        DeleteWebSiteControl _deleteSiteControl;

        /// <summary>
        /// Every removal choice starts switched on, and Windows authentication is the default for
        /// reaching the database. The login name and password start out null.
        /// </summary>
        public DeleteSiteWizard() : base()
        {
            DeleteApplicationPoolIfEmpty = true;
            DeleteApplicationFilesFolder = true;
            DeleteDatabaseLogin = true;
            DeleteDatabase = true;
            DeleteVppFolders = true;
            UseWindowsAuthentication = true;
            ShowSummaryPage = true;

            Title = LormeVexServer.Install.Wizard.Properties.Resources.DeleteSiteWizardTitle;
            UserInstructions = LormeVexServer.Install.Wizard.Properties.Resources.SelectWebAppToDelete;
        }

        [WizardSummaryItem(DescriptionResourceId = "DeleteApplicationPoolIfEmpty", CategoryResourceId = "SiteResources")]
        public Boolean DeleteApplicationPoolIfEmpty { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DeleteApplicationFilesFolder", CategoryResourceId = "SiteResources")]
        public Boolean DeleteApplicationFilesFolder { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DeleteDatabase", CategoryResourceId = "SiteResources")]
        public Boolean DeleteDatabase { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DeleteDatabaseLogin", CategoryResourceId = "SiteResources")]
        public Boolean DeleteDatabaseLogin { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DeleteVppFolders", CategoryResourceId = "SiteResources")]
        public Boolean DeleteVppFolders { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "UseWindowsAuthentication", CategoryResourceId = "DatabaseAccess")]
        public Boolean UseWindowsAuthentication { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DatabaseLoginName", CategoryResourceId = "DatabaseAccess")]
        public String DatabaseLoginName { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DatabasePassword", CategoryResourceId = "DatabaseAccess", MaskInput=true)]
        public String DatabasePassword { get; set; }


        protected override void PreShow()
        {
            // The base call adds the application selector page first, so the delete page added
            // below comes after it in the step order.
            base.PreShow();

            _deleteSiteControl = new DeleteWebSiteControl();
            _deleteSiteControl.DeleteApplicationPoolIfEmpty = this.DeleteApplicationPoolIfEmpty;
            _deleteSiteControl.DeleteApplicationFilesFolder = this.DeleteApplicationFilesFolder;
            _deleteSiteControl.DeleteDatabase = this.DeleteDatabase;
            _deleteSiteControl.DeleteDatabaseLogin = this.DeleteDatabaseLogin;
            _deleteSiteControl.DeleteVppFolders = this.DeleteVppFolders;
            _deleteSiteControl.UseWindowsAuthentication = this.UseWindowsAuthentication;
            _deleteSiteControl.DatabaseLoginName = this.DatabaseLoginName;
            _deleteSiteControl.DatabasePassword = this.DatabasePassword;
            Pages.Add(_deleteSiteControl);
        }

        /// <summary>
        /// Initialisation waits until the delete page becomes current, because by then the user has
        /// passed the selector page and SelectedApplication holds their pick. Returning to the page
        /// initialises it again with the current selection.
        /// </summary>
        public override void OnStepChanged(int previousStepIndex, int currentStepIndex)
        {
            if (Pages[currentStepIndex] == _deleteSiteControl)
            {
                _deleteSiteControl.InitializeForm(this.SelectedApplication);
            }
        }

        protected internal override void PostShow()
        {
            base.PostShow();

            // Every value is read back, including the password, so callers that set these
            // properties before the run see the user's edits afterwards.
            this.DeleteApplicationPoolIfEmpty = _deleteSiteControl.DeleteApplicationPoolIfEmpty;
            this.DeleteApplicationFilesFolder = _deleteSiteControl.DeleteApplicationFilesFolder;
            this.DeleteDatabase = _deleteSiteControl.DeleteDatabase;
            this.DeleteDatabaseLogin = _deleteSiteControl.DeleteDatabaseLogin;
            this.DeleteVppFolders = _deleteSiteControl.DeleteVppFolders;
            this.UseWindowsAuthentication = _deleteSiteControl.UseWindowsAuthentication;
            this.DatabaseLoginName = _deleteSiteControl.DatabaseLoginName;
            this.DatabasePassword = _deleteSiteControl.DatabasePassword;
        }
    }
}

/*
 * Deletes a web site in two pages: the first picks the site and the second picks what to remove.
 * The defaults set in the constructor seed the delete page. PreShow adds both pages, and
 * OnStepChanged loads the delete page with the chosen site each time that page becomes current.
 * PostShow copies the selections back into the properties marked with WizardSummaryItem, and
 * BeforeShowSummary adds a fixed restart item to the summary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.UI.Wizards
{
    /// <summary>
    /// Wizard which handles uninstall of web sites
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToDelete")]
    public class DeleteSiteWizard : WizardBase
    {
        public DeleteSiteWizard()
        {
            // Inside this class the name Resources in an expression means this ResourceManager
            // property, so other string resources are reached through the full namespace.
            Resources = new ResourceManager(typeof(Resources));
            SetBannerImage(LormeVexServer.Install.Properties.Resources.wizardTitleBar);
            ShowSummaryPage = true;

            Title = LormeVexServer.Install.Properties.Resources.DeleteSiteWizardTitle;

            // The window title is built from the application name and this assembly's version.
            SetWindowTitle(string.Format(LormeVexServer.Install.Properties.Resources.WizardFrameFormTitleFormat, LormeVexServer.Install.Properties.Resources.ApplicationName, GetType().Assembly.GetName().Version));
            // Uninstall makes the frame label the last page's second button with the uninstall
            // text.
            TypeOfWizard = WizardType.Uninstall;
            // Fixed window height in pixels, so the whole delete options page fits.
            Height = 700;

            // These defaults are copied into the delete page by AddDeleteControl, so they are the
            // values the user sees first.
            DeleteApplicationPoolIfEmpty = true;
            DeleteApplicationFilesFolder = true;
            ForceDeleteReadOnlyApplicationFiles = true;
            DeleteDatabase = true;
            DeleteDatabaseLogin = true;
            DeleteExternalFiles = true;
            ForceDeleteReadOnlyExternalFiles = true;
            UseWindowsAuthentication = true;
        }

        /// <summary>
        /// Site selection UI
        /// </summary>
        protected SelectSiteControl AppSelectorControl { get; set; }

        /// <summary>
        /// Files to delete selection UI
        /// </summary>
        protected SelectAspectsToDeleteControl DeleteControl { get; set; }

        #region Summary page related properties

        /// <summary>
        /// Set only after PostShow, because it reads SelectedWebApplication and that site's first
        /// binding; the text is the site name, then the binding URI in parentheses, then a line
        /// break.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "ToDelete", CategoryResourceId = "WebSite", HideIfEmpty = true)]
        public string WebSiteToDeleteInfo
        {
            get
            {
                return string.Format("{0} ({1})\r\n", SelectedWebApplication.SiteName, SelectedWebApplication.Bindings[0].ToUri().ToString());
            }
        }

        [WizardSummaryItem(DescriptionResourceId = "DeleteApplicationPoolIfEmpty", CategoryResourceId="DeleteActions")]
        public bool DeleteApplicationPoolIfEmpty { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DeleteApplicationFilesFolder", CategoryResourceId = "DeleteActions")]
        public bool DeleteApplicationFilesFolder { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "ForceDeleteReadOnlyApplicationFiles", CategoryResourceId = "DeleteActions", Importance = Importance.High)]
        public bool ForceDeleteReadOnlyApplicationFiles { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DeleteDatabase", CategoryResourceId = "DeleteActions")]
        public bool DeleteDatabase { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DeleteDatabaseLogin", CategoryResourceId = "DeleteActions")]
        public bool DeleteDatabaseLogin { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DeleteExternalFolders", CategoryResourceId = "DeleteActions")]
        public bool DeleteExternalFiles { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "ForceDeleteReadOnlyExternalFiles", CategoryResourceId = "DeleteActions", Importance = Importance.High)]
        public bool ForceDeleteReadOnlyExternalFiles { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "UseWindowsAuthentication", CategoryResourceId = "DatabaseAccess")]
        public bool UseWindowsAuthentication { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DatabaseLoginName", CategoryResourceId = "DatabaseAccess", HideIfEmpty = true)]
        public string DatabaseLoginName { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "DatabasePassword", CategoryResourceId = "DatabaseAccess", MaskInput = true, HideIfEmpty = true)]
        public string DatabasePassword { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "ToDelete", CategoryResourceId = "RelatedWebSites", HideIfEmpty = true)]
        public string RelatedWebSitesToDeleteInfo
        {
            get
            {

                StringBuilder builder = new StringBuilder();
                // A null or empty list gives an empty string, which HideIfEmpty hides on the
                // summary.
                if (RelatedWebSitesToDelete != null && RelatedWebSitesToDelete.Count > 0)
                {
                    foreach (var webSite in RelatedWebSitesToDelete)
                    {
                        builder.AppendFormat("{0} ({1})\r\n", webSite.SiteName, webSite.Bindings[0].ToUri().ToString());
                    }
                }
                return builder.ToString();
            }
        }

        [WizardSummaryItem(DescriptionResourceId = "NotDeleted", CategoryResourceId = "RelatedWebSites", HideIfEmpty = true, Importance = Importance.High)]
        public string NotDeletedEnterpriseSites
        {
            get
            {
                // The lormevex prefix resolves through WebConfigNs. Only a count above one is shown:
                // three lormevex:site elements give "3", while one or none give an empty string that
                // hides the item.
                int count = SelectedWebApplication.Configuration.SelectNodes("//lormevex:site", SelectedWebApplication.WebConfigNs).Count;
                if (count > 1)
                {
                    return count.ToString();
                }
                return "";
            }
        }

        #endregion

        /// <summary>
        /// Set in ReadAppSelectorControl during PostShow; null before that.
        /// </summary>
        public WebApplication SelectedWebApplication { get; private set; }

        /// <summary>
        /// Taken from the delete page in ReadDeleteControl.
        /// </summary>
        public System.Collections.Generic.IList<WebApplication> RelatedWebSitesToDelete { get; private set; }

        public ResourceManager Resources { get; set; }

        // Overridden methods
        protected override void PreShow()
        {
            // The order fixes the site selector at index 0 and the delete page at index 1;
            // OnStepChanged finds the delete page by reference, not by index.
            AddAppSelectorControl();
            AddDeleteControl();            
        }

        protected virtual void AddAppSelectorControl()
        {
            AppSelectorControl = new SelectSiteControl(this);
            Pages.Add(AppSelectorControl);
        }

        /// <summary>
        /// Pushes the current property values into the new page before it is added.
        /// </summary>
        protected virtual void AddDeleteControl()
        {
            DeleteControl = new SelectAspectsToDeleteControl();
            DeleteControl.DeleteApplicationPoolIfEmpty = DeleteApplicationPoolIfEmpty;
            DeleteControl.DeleteApplicationFilesFolder = DeleteApplicationFilesFolder;
            DeleteControl.ForceDeleteReadOnlyApplicationFiles = ForceDeleteReadOnlyApplicationFiles;
            DeleteControl.DeleteDatabase = DeleteDatabase;
            DeleteControl.DeleteDatabaseLogin = DeleteDatabaseLogin;
            DeleteControl.DeleteExternalFiles = DeleteExternalFiles;
            DeleteControl.ForceDeleteReadOnlyExternalFiles = ForceDeleteReadOnlyExternalFiles;
            DeleteControl.UseWindowsAuthentication = UseWindowsAuthentication;
            DeleteControl.DatabaseLoginName = DatabaseLoginName;
            DeleteControl.DatabasePassword = DatabasePassword;
            Pages.Add(DeleteControl);
        }

        /// <summary>
        /// Performs logic before moving to the next wizard step
        /// </summary>
        /// <param name="previousStepIndex"></param>
        /// <param name="currentStepIndex"></param>
        public override void OnStepChanged(int previousStepIndex, int currentStepIndex)
        {
            // Runs whenever the delete page becomes current, going forward or back, so it reloads
            // with the site selected at that moment.
            if (Pages[currentStepIndex] == DeleteControl)
            {
                // Update the delete related control before continuing to next step.
                WebApplication app = AppSelectorControl.SelectedApplication;
                LoadDeleteControlForm(app);
            }
        }

        /// <summary>
        /// Change properties of controls loaded onto the page
        /// Derived classes can override this method for a more fine-grained control
        /// </summary>
        /// <param name="app"></param>
        protected virtual void LoadDeleteControlForm(WebApplication app)
        {
            // Passes the site's physical path, database connection string and provider, and the
            // physical path of the virtual path provider named Page Files.
            DeleteControl.LoadForm(app.PhysicalPath, app.SiteDbConnectionString, app.SiteDbProvider, app.GetVppPhysicalPath("Page Files"));
        }

        /// <summary>
        /// Same as the single-argument form, but also hands the delete page a list of related sites
        /// to delete.
        /// </summary>
        protected virtual void LoadDeleteControlForm(WebApplication app, IList<WebApplication> relatedWebSitesToDelete)
        {
            DeleteControl.LoadForm(app.PhysicalPath, app.SiteDbConnectionString, app.SiteDbProvider, app.GetVppPhysicalPath("Page Files"), relatedWebSitesToDelete);
        }

        /// <summary>
        /// Performs logic after all steps have been visited
        /// Derived classes can override this method for a more fine-grained control. 
        /// </summary>
        protected internal override void PostShow()
        {
            // The site is read first so that SelectedWebApplication is set before the delete
            // choices are read.
            ReadAppSelectorControl();
            ReadDeleteControl();
        }

        /// <summary>
        /// Store selection values made in this control
        /// </summary>
        protected virtual void ReadAppSelectorControl()
        {
            SelectedWebApplication = AppSelectorControl.SelectedApplication;
        }

        /// <summary>
        /// Store selection values made in this control
        /// </summary>
        protected virtual void ReadDeleteControl()
        {
            // Copies every choice back from the delete page, including the related sites it
            // collected, so the summary shows the final values.
            DeleteApplicationPoolIfEmpty = DeleteControl.DeleteApplicationPoolIfEmpty;
            DeleteApplicationFilesFolder = DeleteControl.DeleteApplicationFilesFolder;
            ForceDeleteReadOnlyApplicationFiles = DeleteControl.ForceDeleteReadOnlyApplicationFiles;
            DeleteDatabase = DeleteControl.DeleteDatabase;
            DeleteDatabaseLogin = DeleteControl.DeleteDatabaseLogin;
            DeleteExternalFiles = DeleteControl.DeleteExternalFiles;
            ForceDeleteReadOnlyExternalFiles = DeleteControl.ForceDeleteReadOnlyExternalFiles;
            UseWindowsAuthentication = DeleteControl.UseWindowsAuthentication;
            DatabaseLoginName = DeleteControl.DatabaseLoginName;
            DatabasePassword = DeleteControl.DatabasePassword;
            RelatedWebSitesToDelete = DeleteControl.RelatedWebSitesToDelete;
        }

        /// <summary>
        /// Allows derived classes to add/remove/change the summary items that will be shown 
        /// on the wizard's summary page
        /// </summary>
        /// <param name="categorizedSummaryItems"></param>
        public override void BeforeShowSummary(Dictionary<string, List<SummaryItem>> categorizedSummaryItems)
        {
            // The base items are added first. Then the DeleteActions category is created under its
            // localized text if it is missing, so the Add below always finds a list.
            base.BeforeShowSummary(categorizedSummaryItems);

            if (!categorizedSummaryItems.ContainsKey(LormeVexServer.Install.Properties.Resources.DeleteActions))
            {
                categorizedSummaryItems[LormeVexServer.Install.Properties.Resources.DeleteActions] = new List<SummaryItem>();
            }
            // The restart item always shows as true, whatever choices the user made.
            categorizedSummaryItems[LormeVexServer.Install.Properties.Resources.DeleteActions].Add(new SummaryItem { Description = LormeVexServer.Install.Properties.Resources.RestartAppPool, Value = true });
        }
    }
}

/*
 * Installs Search onto an existing site. PreShow adds a site page that lists only applications
 * without the indexing service assembly, then a folder page whose base path comes from the chosen
 * application. PostShow copies the chosen site's name, LormeVexServer.dll version and path into a
 * SelectSiteWizardHelper, and copies the folder into IndexDirectory, both of which the summary
 * shows.
 */
using System;
using System.Windows.Forms;
using System.IO;

using LormeVexServer.Install.Common;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Search.Install.Properties;

namespace LormeVexServer.Search.Install.Wizards
{
    [WizardSummary(ResourcesClass = typeof(LormeVexServer.Search.Install.Properties.Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class SelectSiteWizard : WizardBase
    {
        private SelectSiteWizardHelper _selectSiteHelper;
        private SelectSiteControl _selectSiteControl;
        private FolderPathControl _fileStoreFolder;

        public SelectSiteWizard()
        {
            _selectSiteHelper = new SelectSiteWizardHelper(this);

            Title = Resources.NewInstallOnExistingSiteWizardTitle;
            TypeOfWizard = WizardType.NewInstallationSite;
            ShowSummaryPage = true;
            SetBannerImage(Resources.wizardTitleBar);
            Height = 500;            
        }

        protected SelectSiteControl AddSelectSiteControl()
        {
            _selectSiteControl = new SelectSiteControl(this);
            // Picking a site here does not trigger a database connection check.
            _selectSiteControl.ValidateDatabaseConnection = false;
            _selectSiteControl.ProductName = Resources.ProductName;
            _selectSiteControl.ShouldListApplication = delegate(WebApplication app)
            {
                // An application whose bin folder already holds the indexing service assembly is
                // hidden, so the same site cannot receive Search twice.
                return File.Exists(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.Search.IndexingService.dll")) ? false : true;
            };

            Pages.Add(_selectSiteControl);

            return _selectSiteControl;
        }

        protected void ReadSiteControl()
        {
            _selectSiteHelper.SiteName = _selectSiteControl.SelectedApplication.SiteName;
            // Throws if the selected application has no deployed LormeVexServer.dll, because ToString
            // is called on the result.
            _selectSiteHelper.LormeVexServerVersion = _selectSiteControl.SelectedApplication.GetDeployedAssemblyVersion("LormeVexServer.dll").ToString();
            _selectSiteHelper.SitePath = _selectSiteControl.SelectedApplication.PhysicalPath;
        }

        protected void AddFileStoreControl(SelectSiteControl siteControl)
        {
            // Lazy defers reading the selected application's path until the value is first used,
            // because no application is selected yet while the pages are being built.
            _fileStoreFolder = new FolderPathControl(this, new Lazy<string>(() => siteControl.SelectedApplication.PhysicalPath));
            _fileStoreFolder.FolderDisplayName = Resources.IndexStoreFolder;

            Pages.Add(_fileStoreFolder);
        }

        protected void ReadFileStoreControl()
        {
            // IndexDirectory is set only here, so it stays null until PostShow has run.
            IndexDirectory = _fileStoreFolder.Path;
        }

        [WizardSummaryExtension()]
        public SelectSiteWizardHelper Site
        {
            get { return _selectSiteHelper; }
        }

        public string ServiceDirectory { get; set; }

        [WizardSummaryItem(CategoryResourceId = "SiteSettings", DescriptionResourceId = "IndexDirectory")]
        public string IndexDirectory 
        {
            get;
            set;
        }  

        protected override void PreShow()
        {
            AddSelectSiteControl();
            AddFileStoreControl(_selectSiteControl);
        }

        protected override void PostShow()
        {
            ReadSiteControl();
            ReadFileStoreControl();
        }
    }
}

/*
 * Collects settings for a new web site and its index store folder, holding them in a
 * WebSiteWizardHelper that the summary page reads through Site. PreShow builds the site page and
 * then the folder page, and pushes the helper's values into both. PostShow copies the page values
 * back into the helper. Editing the site or application name updates SeedName, and each seed
 * update pushes the helper's values into the pages again once pages exist. MakeValuesUnique
 * renames the helper's unique-name entries and then adjusts binding ports for the host.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.Common;
using LormeVexServer.Search.Install.Properties;

namespace LormeVexServer.Search.Install.Wizards
{
    [WizardSummary(ResourcesClass = typeof(LormeVexServer.Search.Install.Properties.Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class NewSiteWizard : WizardBase
    {
        /// <summary>
        /// The helper keeps values between page showings; the two controls below only mirror it
        /// while they are shown.
        /// </summary>
        private WebSiteWizardHelper _helper;
        private CreateWebSiteControl _siteControl;
        private FolderPathControl _fileStoreFolder;

        public NewSiteWizard()
            : base()
        {
            _helper = new WebSiteWizardHelper(this);
            // Starts switched on and is listed on the summary under site settings.
            CreateIISSite = true;

            Title = Resources.NewSiteWizardTitle;
            TypeOfWizard = WizardType.NewInstallationSite;
            ShowSummaryPage = true;
            SetBannerImage(Resources.wizardTitleBar);
            Height = 500;
        }

        protected CreateWebSiteControl AddSiteControl()
        {
            _siteControl = new CreateWebSiteControl(this);
            _siteControl.SiteNameChanged += new EventHandler(SiteControl_SiteNameChanged);
            _siteControl.ApplicationNameChanged += new EventHandler(SiteControl_ApplicationNameChanged);
            _siteControl.Bindings = _helper.SiteBindingsCollection;
            // The pool choice is offered only for IIS 6 or later, and SetVariableValues repeats
            // the same check before copying the pool name.
            _siteControl.UseAppPools = IIS.Version >= 6;

            Pages.Add(_siteControl);

            return _siteControl;
        }

        private void SiteControl_SiteNameChanged(object sender, EventArgs e)
        {
            UpdateSeedName();
        }

        private void SiteControl_ApplicationNameChanged(object sender, EventArgs e)
        {
            UpdateSeedName();
        }

        private void UpdateSeedName()
        {
            // Example: site name "Web" with application name "Search" gives the seed "WebSearch".
            string seed = _siteControl.SiteName + _siteControl.ApplicationName;
            SeedName = seed;
        }

        protected void ReadSiteControl()
        {
            _helper.SiteName = _siteControl.SiteName;
            _helper.ApplicationName = _siteControl.ApplicationName;
            _helper.SitePath = _siteControl.SitePath;
            _helper.AppPoolName = _siteControl.AppPoolName;
            _helper.SiteBindingsCollection = _siteControl.Bindings;
        }

        protected FolderPathControl AddFileStoreControl(CreateWebSiteControl siteControl)
        {
            // The folder page is handed the site control, so it must be built after
            // AddSiteControl, which PreShow does.
            _fileStoreFolder = new FolderPathControl(this, siteControl);
            _fileStoreFolder.FolderDisplayName = Resources.IndexStoreFolder;

            Pages.Add(_fileStoreFolder);

            return _fileStoreFolder;
        }

        protected void ReadFileStoreControl()
        {
            _helper.ExternalFilesPath = _fileStoreFolder.Path;
        }

        protected virtual void SetVariableValues()
        {
            _siteControl.SiteName = _helper.SiteName;
            _siteControl.ApplicationName = _helper.ApplicationName;
            _siteControl.SitePath = _helper.SitePath;
            // Skipped below IIS 6 because the site page offers no pool choice there.
            if (IIS.Version >= 6)
                _siteControl.AppPoolName = _helper.AppPoolName;
            _fileStoreFolder.Path = _helper.ExternalFilesPath;
        }

        [WizardSummaryExtension()]
        public WebSiteWizardHelper Site
        {
            get { return _helper; }
        }

        [WizardSummaryItem(CategoryResourceId = "SiteSettings", DescriptionResourceId = "CreateIISSite")]
        public bool CreateIISSite { get; set; }

        public string ServiceDirectory { get; set; }

        /// <summary>
        /// Holds a value only after PostShow has run ReadFileStoreControl; before that it returns
        /// whatever the helper started with.
        /// </summary>
        public string IndexDirectory
        {
            get
            {
                return _helper.ExternalFilesPath;
            }
        }    

        protected override void PreShow()
        {
            AddSiteControl();
            AddFileStoreControl(_siteControl);

            // Must follow both Add calls, because SetVariableValues writes into _siteControl and
            // _fileStoreFolder, which are null until then.
            SetVariableValues();
        }

        protected override void PostShow()
        {
            ReadSiteControl();
            ReadFileStoreControl();
        }

        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);
            // Seed updates can arrive before PreShow has added any page; the guard keeps
            // SetVariableValues from writing into controls that do not exist yet.
            if (Pages.Count > 0)
            {
                SetVariableValues();
            }
        }

        protected List<UniqueNameEntry> UniqueNameEntries
        {
            get
            {
                return _helper.UniqueNameEntries;
            }
        }

        protected override void MakeValuesUnique()
        {
            UniqueNaming.MakeNamesUnique(UniqueNameEntries);
            // Names are made unique first, then binding ports, so the port step works on the final
            // names.
            _helper.MakeBindingPortsUniqueForHost();
        }
    }
}

/*
 * Creates a new IIS site for the community product without a database, with pages for the site,
 * the file store folder and an optional license. PreShow adds the pages in that order and fills
 * them from _helper, and PostShow reads them back into _helper, which the summary page shows
 * through the Site property. Changing the site or application name sets SeedName to their
 * concatenation, and SeedNameUpdated then refills the pages from _helper once they exist.
 * MakeValuesUnique makes the helper's names unique and then adjusts its binding ports per host.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Install.Common;
using LormeVexServer.Community.Install.Properties;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Community.Install.Wizards
{
        [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class NewSiteWizard : WizardBase
    {
                 private WebSiteWizardHelper _helper;
                 private CreateWebSiteControl _siteControl;
                 private FolderPathControl _fileStoreFolder;
                 private SelectLicenseControl _licenseControl;
                 protected const string LicenseFileName = "LormeVexServerCommunityLicense.config";

                 public NewSiteWizard()
            : base()
        {
            _helper = new WebSiteWizardHelper(this);
            // Shown on the summary page; it starts as true in this wizard.
            CreateIISSite = true;
            Title = Resources.NewSiteWithoutDbWizardTitle;    // Title must be set before PreShow
            TypeOfWizard = WizardType.LormeVexServer;
            ShowSummaryPage = true;
            SetBannerImage(Resources.wizardTitleBar);
                   SetWindowTitle(String.Format(Resources.WizardFrameFormTitleFormat, GetType().Assembly.GetName().Version));
            Height = 500;
        }

                 #region Add User controls
                 protected CreateWebSiteControl AddSiteControl()
        {
            _siteControl = new CreateWebSiteControl(this);
            _siteControl.SiteNameChanged += SiteControl_SiteNameChanged;
            _siteControl.ApplicationNameChanged += SiteControl_ApplicationNameChanged;
            _siteControl.Bindings = _helper.SiteBindingsCollection;
            // Application pools are offered only when IIS is newer than version 5.
            _siteControl.UseAppPools = IIS.Version > 5;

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
            // Example: site 'Default Web Site' and application 'Shop' give the seed name 'Default
            // Web SiteShop', since no separator is added.
            string newSeedName = _siteControl.SiteName + _siteControl.ApplicationName;
            SeedName = newSeedName;
        }

                 protected void ReadSiteControl()
        {
            _helper.SiteName = _siteControl.SiteName;
            _helper.ApplicationName = _siteControl.ApplicationName;
            _helper.SitePath = _siteControl.SitePath;
            _helper.AppPoolName = _siteControl.AppPoolName;
            // The bindings edited on the page replace the helper's collection.
            _helper.SiteBindingsCollection = _siteControl.Bindings;
        }

                 protected FolderPathControl AddFileStoreControl(CreateWebSiteControl siteControl)
        {
            // The site page is passed to the file store page's constructor, unlike the
            // existing-site wizard, which passes null.
            _fileStoreFolder = new FolderPathControl(this, siteControl);
            _fileStoreFolder.FolderDisplayName = Resources.FileStoreFolder;
            Pages.Add(_fileStoreFolder);
            return _fileStoreFolder;
        }

                 protected void ReadFileStoreControl()
        {
            _helper.ExternalFilesPath = _fileStoreFolder.Path;
        }

                 protected SelectLicenseControl AddLicenseControl()
        {
            _licenseControl = new SelectLicenseControl(this);
            _licenseControl.LicenseFilePath = _helper.LicenseFilePath;
            // Only direct children named LicenseFileGroupBox, and their direct children named
            // OptionalLicenseInfoLabel, get the community texts.
            foreach (Control licenseControl in _licenseControl.Controls)
            {
                if (licenseControl.Name.Equals("LicenseFileGroupBox"))
                {
                    licenseControl.Text = Resources.LicenseFileGroupBox;
                    foreach (Control control2 in licenseControl.Controls)
                    {
                        if (control2.Name.Equals("OptionalLicenseInfoLabel"))
                        {
                            control2.Text = Resources.OptionalLicenseInfoLabel;
                            break;
                        }
                    }
                }
            }

            _licenseControl.LicenseSelectionIsMandatory = false;
            _licenseControl.DefaultLicenseFileName = LicenseFileName;

            Pages.Add(_licenseControl);
            return _licenseControl;
        }

                 protected void ReadLicenseControl()
        {
            _helper.LicenseFilePath = _licenseControl.LicenseFilePath;
        }

                 /// <summary>
                 /// Virtual. It writes into the site and file store pages, so it may run only after
                 /// PreShow has created them.
                 /// </summary>
                 protected virtual void SetVariableValues()
        {
            // Post site
            _siteControl.SiteName = _helper.SiteName;
            _siteControl.ApplicationName = _helper.ApplicationName;
            _siteControl.SitePath = _helper.SitePath;
            // The app pool name is copied only for IIS 6 or later, in line with UseAppPools in
            // AddSiteControl.
            if (IIS.Version >= 6)
            {
                _siteControl.AppPoolName = _helper.AppPoolName;
            }

            // Post file store
            _fileStoreFolder.Path = _helper.ExternalFilesPath;
        }


        #endregion

                  #region Wizard Summary properties

                  [WizardSummaryExtension()]
        public WebSiteWizardHelper Site
        {
                  get
            {
                return _helper;
            }
        }

                  [WizardSummaryItem(DescriptionResourceId = "RenameLicenseFile", CategoryResourceId = "LicenseSettings")]
        public bool RenameLicenseFile
        {
                        get
                {
                        // Example: a path ending in 'my.config' gives true; one ending in
                        // 'lormevexservercommunitylicense.config' gives false because the
                        // comparison ignores case; an empty path gives false.
                        return !string.IsNullOrEmpty(_helper.LicenseFilePath) && string.Compare(new System.IO.FileInfo(_helper.LicenseFilePath).Name, LicenseFileName, true) != 0;
                }
        }

        [WizardSummaryItem(CategoryResourceId = "SiteSettings", DescriptionResourceId = "CreateIISSite")]
        public bool CreateIISSite { get; set; }
        #endregion

        #region Called from wizard base

        protected override void PreShow()
        {
            AddSiteControl();

            AddFileStoreControl(_siteControl);

            AddLicenseControl();

            // Runs last, so every page exists before values are pushed into them.
            SetVariableValues();
        }

        protected override void PostShow()
        {
            ReadSiteControl();
            ReadFileStoreControl();
            ReadLicenseControl();
        }

        #endregion

        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);

            // Only update control values if they are already created
            if (this.Pages.Count > 0)
            {
                SetVariableValues();
            }
        }

            #region Make Unique

        protected List<UniqueNameEntry> UniqueNameEntries
        {
                get { return _helper.UniqueNameEntries; }
        }

        protected override void MakeValuesUnique()
        {
            UniqueNaming.MakeNamesUnique(UniqueNameEntries);
            // Binding ports are adjusted after the names have been made unique.
            _helper.MakeBindingPortsUniqueForHost();
        }
        #endregion
    }
}

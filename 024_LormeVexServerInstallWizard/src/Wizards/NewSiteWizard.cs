using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.CMS.UI.Controls;
using System.Resources;
using LormeVexServer.Install.CMS.Properties;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.CMS.UI.Wizards
{
    /// <summary>
    /// Wizard for a new site without a database. Generated names and paths come from templates in
    /// which the seed name (site name plus application name) is substituted; once
    /// GenerateUniqueValues has been called they are made unique against IIS and the file system
    /// whenever the seed name changes. The site values are held by the web site helper. The site
    /// page asks for the path of the user interface too, and the licence page checks the licence.
    /// </summary>
    [WizardSummaryAttribute(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class NewSiteWizard : WizardBase
    {
        readonly WebSiteWizardHelper<CreateCMSWebSiteControl> _site;
        ResourceManager _resources;
        FolderPathControl _vppControl;
        ModuleSelectionControl _modulesControl;
        SelectCMSLicenseControl _licenseControl;

        public NewSiteWizard()
            : base()
        {
            // The helper starts with the default binding: all host names on port 80 over http,
            // which it moves off a port already taken when values are made unique. Its page goes
            // first.
            _site = new WebSiteWizardHelper<CreateCMSWebSiteControl>(this, 0);
            // MakeValuesUnique below does the helper's unique-value handling, so that it is not
            // done twice.
            _site.UniqueValueHandlingEnabled = false;

            Title = LormeVexServer.Install.CMS.Properties.Resources.NewSiteWithoutDbWizardTitle;

            ShowSummaryPage = true;
        }

        /// <summary>
        /// The site values and the site page.
        /// </summary>
        public WebSiteWizardHelper<CreateCMSWebSiteControl> Site
        {
            get { return _site; }
        }

        /// <summary>
        /// The binding marked "default", or else the first one.
        /// </summary>
        protected SiteBinding DefaultBinding
        {
            get { return _site.SiteBindingsCollection.GetFirstBindingWithSwitch("default") ?? _site.SiteBindingsCollection.First(); }
        }

        protected CreateCMSWebSiteControl AddSiteControl()
        {
            // Any change to the site or application name on the page recomputes the seed name,
            // and through SeedNameUpdated that regenerates the other pages' values.
            _site.PreShow();
            _site.SiteControl.LormeVexUIRelativePath = LormeVexUIPath;
            return _site.SiteControl;
        }

        protected void ReadSiteControl()
        {
            _site.PostShow();
            LormeVexUIPath = _site.SiteControl.LormeVexUIRelativePath;
        }

        protected FolderPathControl AddVppControl(CreateCMSWebSiteControl siteControl)
        {
            _vppControl = new FolderPathControl(this, siteControl);
            _vppControl.FolderDisplayName = LormeVexServer.Install.CMS.Properties.Resources.VppFolderDisplayName;
            Pages.Add(_vppControl);
            return _vppControl;
        }

        protected void ReadVppControl()
        {
            VppPath = _vppControl.Path;
        }

        protected ModuleSelectionControl AddModulesControl()
        {
            _modulesControl = new ModuleSelectionControl(Path.Combine(Runtime.Path, @"Install\Modules"));
            // The modules page is added only when there is something to choose, but the control is
            // still returned and read in PostShow.
            if (_modulesControl.HasSelectableModules)
            {
                Pages.Add(_modulesControl);
            }
            return _modulesControl;
        }

        protected void ReadModulesControl()
        {
            SelectedModules = _modulesControl.GetSelectedActions();
        }

        protected SelectCMSLicenseControl AddLicenseControl()
        {
            _licenseControl = new SelectCMSLicenseControl(this);
            _licenseControl.LicenseFilePath = LicenseFilePath;
            Pages.Add(_licenseControl);
            return _licenseControl;
        }

        protected void ReadLicenseControl()
        {
            LicenseFilePath = _licenseControl.LicenseFilePath;
        }

        /// <summary>
        /// Pushes the generated values into the pages the helpers do not fill. The VPP page must
        /// already exist, because this dereferences it without checks.
        /// </summary>
        protected virtual void SetVariableValues()
        {
            _vppControl.Path = this.VppPath;
        }

        [WizardSummaryItem(DescriptionResourceId = "SiteName", CategoryResourceId = "SiteSettings")]
        public String SiteName 
        {
            get { return _site.SiteName; }
            set { _site.SiteName = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "ApplicationName", CategoryResourceId = "SiteSettings")]
        public String ApplicationName 
        {
            get { return _site.ApplicationName; }
            set { _site.ApplicationName = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SitePath", CategoryResourceId = "SiteSettings")]
        public String SitePath 
        {
            get { return _site.SitePath; }
            set { _site.SitePath = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "AppPoolName", CategoryResourceId = "SiteSettings")]
        public String AppPoolName 
        {
            get { return _site.AppPoolName; }
            set { _site.AppPoolName = value; }
        }

        [WizardSummaryItemAttribute(DescriptionResourceId = "Bindings", CategoryResourceId = "SiteSettings")]
        public String SiteBindings
        {
            get { return _site.SiteBindings; }
            set { _site.SiteBindings = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "LormeVexSiteUrl", CategoryResourceId = "SiteSettings")]
        public String LormeVexSiteUrl
        {
            get
            {
                string url = DefaultBinding.ToUri().ToString() + ApplicationName;
                if (!url.EndsWith("/"))
                {
                    url += "/";
                }
                return url;
            }
        }

        public String LormeVexUIPath { get; set; }
        
        [WizardSummaryItem(DescriptionResourceId = "LormeVexUiUrl", CategoryResourceId = "SiteSettings")]
        public String LormeVexUiUrl 
        {
            get
            {
                SiteBinding uiBinding = _site.SiteBindingsCollection.GetFirstBindingWithSwitch("uiBinding") ?? DefaultBinding;

                // When the UI shares the default binding, an app-relative "~" path is returned.
                // Otherwise an absolute URL is built, and the leading character of LormeVexUIPath is
                // dropped because the URI already ends with "/".
                if (uiBinding.Equals(DefaultBinding))
                {
                    return "~" + LormeVexUIPath;
                }
                else
                {
                    StringBuilder url = new StringBuilder();
                    url.Append(uiBinding.ToUri().ToString());
                    if (!string.IsNullOrEmpty(ApplicationName))
                    {
                        url.Append(ApplicationName);
                        url.Append("/");
                    }
                    url.Append(LormeVexUIPath.Substring(1));
                    return url.ToString();
                }
            }
        }

        /// <summary>
        /// The folder of the site's files outside the site folder, made unique as a path.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "VppPath", CategoryResourceId = "VppSettings")]
        public String VppPath 
        {
            get { return _site.ExternalFilesPath; }
            set { _site.ExternalFilesPath = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SelectedModules", CategoryResourceId = "ModuleSettings")]
        public IList<InstallationAction> SelectedModules
        {
            get { return _site.SelectedActions; }
            set { _site.SelectedActions = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "LicenseFilePath", CategoryResourceId = "LicenseSettings")]
        public String LicenseFilePath
        {
            get { return _site.LicenseFilePath; }
            set { _site.LicenseFilePath = value; }
        }

        /// <summary>
        /// True when a licence file is chosen whose name is neither "license.config" nor
        /// "&lt;machine name&gt;license.config" (case ignored), so it must be renamed when copied.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "RenameLicenseFile", CategoryResourceId = "LicenseSettings")]
        public Boolean RenameLicenseFile
        {
            get
            {
                if (String.IsNullOrEmpty(LicenseFilePath))
                {
                    return false;
                }
                string name = Path.GetFileName(LicenseFilePath);
                return String.Compare(name, "license.config", true) != 0 && String.Compare(name, System.Environment.MachineName + "license.config", true) != 0;
            }
        }


        public ResourceManager Resources 
        {
            get 
            { 
                if (_resources == null)
                {
                    _resources = new ResourceManager(typeof(Resources));
                }
                return _resources;
            }
        }

        public void LaunchSite()
        {
            ProcessStartInfo p = new ProcessStartInfo(); 
            p.FileName = LormeVexSiteUrl;
            p.WindowStyle = ProcessWindowStyle.Maximized;
            Process.Start(p);
        }

        protected override void PreShow()
        {
            // Order sets the page order, and the VPP page needs the site page. SetVariableValues
            // must come last, after all pages exist.
            AddSiteControl();
            AddVppControl(_site.SiteControl);
            AddLicenseControl();
            SetVariableValues();
        }

        protected override void PostShow()
        {
            ReadSiteControl();
            ReadVppControl();
            ReadLicenseControl();
        }

        /// <summary>
        /// Names and paths are made unique before the default binding's port, so a second site made
        /// with the defaults gets a name, folders and a port of its own.
        /// </summary>
        protected override void MakeValuesUnique()
        {
            UniqueNaming.MakeNamesUnique(_site.UniqueNameEntries);
            _site.MakeDefaultHostPortUnique();
        }

        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);
            // Shows the regenerated values on the pages; the helpers fill their own.
            SetVariableValues();
        }
    }
}

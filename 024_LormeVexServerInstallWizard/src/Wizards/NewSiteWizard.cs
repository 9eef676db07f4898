using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using LormeVexServer.Install.Wizard.Controls;
using System.Resources;
using LormeVexServer.Install.Wizard.Properties;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.Wizard.Wizards
{
    /// <summary>
    /// Wizard for a new site without a database. Generated names and paths come from templates in
    /// which the seed name (site name plus application name) is substituted, and they can be made
    /// unique against IIS and the file system.
    /// </summary>
    [WizardSummaryAttribute(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
    public class NewSiteWizard : WizardBase
    {
        readonly VersionedReferenceTypeValue<string> _siteName = new VersionedReferenceTypeValue<string>();
        readonly VersionedReferenceTypeValue<string> _applicationName = new VersionedReferenceTypeValue<string>();
        readonly VersionedReferenceTypeValue<string> _appPoolName = new VersionedReferenceTypeValue<string>();
        readonly VersionedReferenceTypeValue<string> _sitePath = new VersionedReferenceTypeValue<string>();
        readonly VersionedReferenceTypeValue<string> _vppPath = new VersionedReferenceTypeValue<string>();
        ICollection<SiteBinding> _siteBindings = new List<SiteBinding>();
        ResourceManager _resources;
        CreateWebSiteControl _siteControl;
        VppControl _vppControl;
        ModuleSelectionControl _modulesControl;
        SelectLicenseControl _licenseControl;

        public NewSiteWizard()
            : base()
        {
            // Default binding: all host names on port 80 over http. MakeHostPortUnique may move
            // the port if it is taken.
            SiteBinding defaultBinding = new SiteBinding();
            defaultBinding.Default = true;
            defaultBinding.Host = "*";
            defaultBinding.Port = 80;
            defaultBinding.Protocol = "http";
            _siteBindings.Add(defaultBinding);

            Title = LormeVexServer.Install.Wizard.Properties.Resources.NewSiteWithoutDbWizardTitle;

            ShowSummaryPage = true;
        }

        /// <summary>
        /// Returns the path unchanged when values are locked or it is empty. Otherwise the seed
        /// name is substituted with a limit of 180, and, if unique values are wanted, the name is
        /// changed until no directory of that name exists.
        /// </summary>
        protected String GeneratePath(String srcValue)
        {
            if (ValuesLocked || String.IsNullOrEmpty(srcValue))
            {
                return srcValue;
            }

            srcValue = ReplaceSeedName(srcValue, 180);

            if (GenerateUniqueValues)
            {
                srcValue = UniqueNaming.GetUniqueName(srcValue, delegate(String name)
                {
                    System.IO.DirectoryInfo sitePath = new System.IO.DirectoryInfo(name);
                    return !sitePath.Exists;
                });
            }
            return srcValue;
        }

        /// <summary>
        /// Moves the default binding off any port already used by an IIS binding with the same host
        /// (case-insensitive). The first clash jumps to 17000; after that the port goes up by one.
        /// For example, with 80, 17000 and 17001 taken, port 80 becomes 17002. A collection with no
        /// default binding is left as it is.
        /// </summary>
        protected void MakeHostPortUnique()
        {
            SiteBinding defaultBinding = _siteBindings.GetDefaultBinding();
            if (defaultBinding == null)
            {
                return;
            }

            List<Int32> reservedPorts = new List<int>();
            foreach (SiteBinding siteBinding in IIS.Instance.SiteBindings)
            {
                if (String.Equals(siteBinding.Host, defaultBinding.Host, StringComparison.OrdinalIgnoreCase))
                {
                    reservedPorts.Add(siteBinding.Port);
                }
            }

            while (reservedPorts.Contains(defaultBinding.Port))
            {
                if (defaultBinding.Port < 17000)
                {
                    defaultBinding.Port = 17000;
                }
                else
                {
                    defaultBinding.Port += 1;
                }
            }
        }

        /// <summary>
        /// Reading this property can change the default binding's port, so every read gives a
        /// binding that is free at that moment, unless values are locked.
        /// </summary>
        protected ICollection<SiteBinding> SiteBindingsCollection
        {
            get
            {
                if (!ValuesLocked && _siteBindings.Count > 0 && GenerateUniqueValues)
                {
                    MakeHostPortUnique();
                }
                return _siteBindings;
            }
            set { _siteBindings = value; }
        }

        protected CreateWebSiteControl AddSiteControl()
        {
            _siteControl = new CreateWebSiteControl(this);
            // Any change to the site or application name recomputes the seed name, and through
            // SeedNameUpdated that regenerates the other pages' values.
            _siteControl.SiteNameChanged += new EventHandler(SiteControl_SiteNameChanged);
            _siteControl.ApplicationNameChanged += new EventHandler(SiteControl_ApplicationNameChanged);

            _siteControl.Bindings = SiteBindingsCollection;
            _siteControl.LormeVexUIRelativePath = LormeVexUIPath;
            // Application pools are used only on IIS versions above 5.
            _siteControl.UseAppPools = IIS.Instance.Version > 5;
            Pages.Add(_siteControl.UserInterface);
            return _siteControl;
        }
        void SiteControl_SiteNameChanged(object sender, EventArgs e)
        {
            UpdateSeedName();
        }

        void SiteControl_ApplicationNameChanged(object sender, EventArgs e)
        {
            UpdateSeedName();
        }

        void UpdateSeedName()
        {
            // The seed is the plain concatenation; for example, site "Web" and application "Shop"
            // give "WebShop".
            String newSeedName = _siteControl.SiteName + _siteControl.ApplicationName;
            SeedName = newSeedName;
        }

        protected void ReadSiteControl()
        {
            SiteName = _siteControl.SiteName;
            ApplicationName = _siteControl.ApplicationName;
            SitePath = _siteControl.SitePath;
            AppPoolName = _siteControl.AppPoolName;
            SiteBindingsCollection =_siteControl.Bindings;
            LormeVexUIPath = _siteControl.LormeVexUIRelativePath;
        }

        protected VppControl AddVppControl(CreateWebSiteControl siteControl)
        {
            _vppControl = new VppControl(this, siteControl);
            Pages.Add(_vppControl);
            return _vppControl;
        }

        protected void ReadVppControl()
        {
            VppPath = _vppControl.VppPath;
        }

        protected ModuleSelectionControl AddModulesControl()
        {
            _modulesControl = new ModuleSelectionControl();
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
            SelectedModules = _modulesControl.SelectedModules;
        }

        protected SelectLicenseControl AddLicenseControl()
        {
            _licenseControl = new SelectLicenseControl(this);
            _licenseControl.LicenseFilePath = LicenseFilePath;
            Pages.Add(_licenseControl);
            return _licenseControl;
        }

        protected void ReadLicenseControl()
        {
            LicenseFilePath = _licenseControl.LicenseFilePath;
        }

        /// <summary>
        /// Pushes the generated values into the pages. The site, VPP and SQL pages must already
        /// exist, because this dereferences them without checks.
        /// </summary>
        protected virtual void SetVariableValues()
        {
            _siteControl.SiteName = this.SiteName;
            _siteControl.ApplicationName = this.ApplicationName;
            _siteControl.SitePath = this.SitePath;
            // The pool name is set only on IIS 6 and later.
            if (IIS.Instance.Version >= 6)
            {
                _siteControl.AppPoolName = this.AppPoolName;
            }
            _vppControl.VppPath = this.VppPath;
        }

        [WizardSummaryItem(DescriptionResourceId = "SiteName", CategoryResourceId = "SiteSettings")]
        public String SiteName 
        {
            get
            {
                // The generated name is built from OriginalValue, the template, not from Value; an
                // empty Value turns generation off.
                if (ValuesLocked || String.IsNullOrEmpty(_siteName.Value))
                {
                    return _siteName.Value;
                }

                string value = ReplaceSeedName(_siteName.OriginalValue, 80);
                // Uniqueness against IIS site names applies only when no application name is set,
                // because then this name creates a new site.
                if (GenerateUniqueValues && String.IsNullOrEmpty(_applicationName.Value))
                {
                    value = UniqueNaming.GetUniqueName(value, name => IIS.Instance.GetSite(name) == null);
                }
                return value;
            }
            set { _siteName.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "ApplicationName", CategoryResourceId = "SiteSettings")]
        public String ApplicationName 
        {
            get
            {
                if (ValuesLocked || String.IsNullOrEmpty(_applicationName.Value))
                {
                    return _applicationName.Value;
                }

                string value = ReplaceSeedName(_applicationName.OriginalValue, 80);

                if (GenerateUniqueValues)
                {
                    // The application name only needs to be unique within its parent site; if that
                    // site does not exist yet, any name is accepted.
                    WebApplication parent = IIS.Instance.GetSite(_siteName.Value);
                    if (parent != null)
                    {
                        value = UniqueNaming.GetUniqueName(value, name => parent.GetApplication(name) == null);
                    }
                }
                return value;
            }
            set { _applicationName.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SitePath", CategoryResourceId = "SiteSettings")]
        public String SitePath 
        {
            get
            {
                if (ValuesLocked)
                {
                    return _sitePath.Value;
                }

                return GeneratePath(_sitePath.OriginalValue);
            }
            set { _sitePath.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "AppPoolName", CategoryResourceId = "SiteSettings")]
        public String AppPoolName 
        {
            get
            {
                if (ValuesLocked || String.IsNullOrEmpty(_appPoolName.Value))
                {
                    return _appPoolName.Value;
                }

                string value = ReplaceSeedName(_appPoolName.OriginalValue, 60);
                if (GenerateUniqueValues)
                {
                    value = UniqueNaming.GetUniqueName(value, name => IIS.Instance.GetApplicationPool(name) == null);
                }
                return value;
            }
            set { _appPoolName.Value = value; }
        }

        [WizardSummaryItemAttribute(DescriptionResourceId = "Bindings", CategoryResourceId = "SiteSettings")]
        public String SiteBindings
        {
            get
            {
                return SiteBindingsCollection.ToBindingsString();
            }
            set
            {
                // The text is parsed into a new list that replaces the old one, so earlier
                // bindings are dropped.
                List<SiteBinding> newBindings = new List<SiteBinding>();
                newBindings.ParseAdd(value);
                SiteBindingsCollection = newBindings;
            }
        }

        [WizardSummaryItem(DescriptionResourceId = "LormeVexSiteUrl", CategoryResourceId = "SiteSettings")]
        public String LormeVexSiteUrl
        {
            get
            {
                string url = SiteBindingsCollection.GetDefaultBinding().ToUri().ToString() + ApplicationName;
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
                SiteBinding uiBinding = SiteBindingsCollection.GetLormeVexUiBinding();

                // When the UI shares the default binding, an app-relative "~" path is returned.
                // Otherwise an absolute URL is built, and the leading character of LormeVexUIPath is
                // dropped because the URI already ends with "/".
                if (uiBinding.Equals(SiteBindingsCollection.GetDefaultBinding()))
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

        [WizardSummaryItem(DescriptionResourceId = "VppPath", CategoryResourceId = "VppSettings")]
        public String VppPath 
        {
            get
            {
                if (ValuesLocked)
                {
                    return _vppPath.Value;
                }

                return GeneratePath(_vppPath.OriginalValue);
            }
            set { _vppPath.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SelectedModules", CategoryResourceId = "ModuleSettings")]
        public IList<String> SelectedModules { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "LicenseFilePath", CategoryResourceId = "LicenseSettings")]
        public String LicenseFilePath { get; set; }

        /// <summary>
        /// False until PreShow has created the licence page.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "RenameLicenseFile", CategoryResourceId = "LicenseSettings")]
        public Boolean RenameLicenseFile { get { return _licenseControl != null && _licenseControl.RenameLicenseFile; } }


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
            // Locking the values keeps the URL from being regenerated (names and ports changed)
            // while the browser is started. Any exception from Process.Start leaves the values
            // locked.
            ValuesLocked = true;
            ProcessStartInfo p = new ProcessStartInfo(); 
            p.FileName = LormeVexSiteUrl;
            p.WindowStyle = ProcessWindowStyle.Maximized;
            Process.Start(p);
            ValuesLocked = false;
        }

        protected override void PreShow()
        {
            // Order sets the page order, and the VPP page needs the site page. SetVariableValues
            // must come last, after all pages exist.
            AddSiteControl();
            AddVppControl(_siteControl);
            AddLicenseControl();
            SetVariableValues();
        }

        protected internal override void PostShow()
        {
            ReadSiteControl();
            ReadVppControl();
            ReadLicenseControl();
        }

        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);
            // Regenerates the values from the new seed name and shows them on the pages.
            SetVariableValues();
        }
    }
}

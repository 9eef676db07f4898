using System.Collections.Generic;
using System.IO;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.UI.Wizards
{
    /// <summary>
    /// Helper that holds the web site's name, application, paths, app pool and bindings, and keeps
    /// names, paths and ports unique on this machine.
    /// </summary>
    [WizardSummary(ResourcesClass = typeof(Resources))]
    public class WebSiteWizardHelper
    {
        private WizardBase _wizard;

        #region Data

        private VersionedReferenceTypeValue<string> _siteName = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _applicationName = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _appPoolName = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _sitePath = new VersionedReferenceTypeValue<string>();
        private VersionedReferenceTypeValue<string> _externalFilesPath = new VersionedReferenceTypeValue<string>();
        private ICollection<SiteBinding> _siteBindings = new List<SiteBinding>();

        #endregion

        public WebSiteWizardHelper(WizardBase wizard)
        {
            _wizard = wizard;
        }

        /// <summary>
        /// Each read creates a new IIS accessor and checks names against IIS and paths against the
        /// file system.
        /// </summary>
        public List<UniqueNameEntry> UniqueNameEntries
        {
            get 
            {
                IIS iis = new IIS();

                List<UniqueNameEntry> uniqueNames = new List<UniqueNameEntry>();

                IsUniqueNameDelegate IsUniquePath = name =>
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(name);
                    return !directoryInfo.Exists;
                };
                // The four maximum lengths here (80, 60, 180, 180) must match the ones used by the
                // matching getters.
                IsUniqueNameDelegate IsUniqueApplicationPool = name => (iis.GetApplicationPool(name) == null);
                IsUniqueNameDelegate IsUniqueWebApplication = name => (iis.GetWebApplication(name, null) == null);

                // Note:  Need to call _wizard.AppendUniqueEntry and *not* uniqueNames.Add because this method adjusts the maxLength to the result of
                // _wizard.FieldLength(). This is so the input validation can properly determine the maximum length of the seedable value when replacing the value with ReplaceSeedName.
                _wizard.AppendUniqueNameEntry(uniqueNames, _siteName, 80, IsUniqueWebApplication);
                _wizard.AppendUniqueNameEntry(uniqueNames, _appPoolName, 60, IsUniqueApplicationPool);
                _wizard.AppendUniqueNameEntry(uniqueNames, _sitePath, 180, IsUniquePath);
                _wizard.AppendUniqueNameEntry(uniqueNames, _externalFilesPath, 180, IsUniquePath);

                return uniqueNames;
            }
        }

        /// <summary>
        /// Moves every binding to a port not used by its host in IIS, in
        /// UncommittedSiteBindingsCollection, or by an earlier binding in this list. Host
        /// comparison ignores case, but the dictionary keys are case-sensitive.
        /// </summary>
        public void MakeBindingPortsUniqueForHost()
        {
            // If there are no bindings there, is no need to check for uniqueness.
            if (SiteBindingsCollection.Count == 0)
                return;

            IIS iis = new IIS();
            
            // Store each binding's host with all ports that host has been used on the machine.
            Dictionary<string, List<int>> hostWithUsedPortsDictionary = new Dictionary<string, List<int>>();

            // Store hosts with used ports for each binding.
            foreach (SiteBinding siteBinding in SiteBindingsCollection)
            {
                // The ports of a host are only collected once, even when several bindings share that host.
                if (hostWithUsedPortsDictionary.ContainsKey(siteBinding.Host))
                    continue;

                // Create a new empty list of ports for the host
                List<int> siteBindingPorts = new List<int>();
                // Add all ports that host is already used on the system to the port list
                foreach (SiteBinding ownedBinding in iis.SiteBindings)
                {
                    if (string.Equals(ownedBinding.Host, siteBinding.Host, System.StringComparison.OrdinalIgnoreCase))
                        siteBindingPorts.Add(ownedBinding.Port);
                }
                // Add all ports that host is already used by other sites BEING installed.  These sites haven't been installed yet, 
                // so they aren't picked up my iis.SiteBindings
                if (UncommittedSiteBindingsCollection != null)
                    foreach (SiteBinding uncommittedSiteBinding in UncommittedSiteBindingsCollection)
                    {
                        if (string.Equals(uncommittedSiteBinding.Host, siteBinding.Host, System.StringComparison.OrdinalIgnoreCase))
                            siteBindingPorts.Add(uncommittedSiteBinding.Port);
                    }

                // Store the host parameter with the current list of ports, we will increment the port number below
                // this dictionary entry will be updated.
                hostWithUsedPortsDictionary.Add(siteBinding.Host, siteBindingPorts);
            }

            // Now iterate over all bindings and:
            // - Increment their ports to default of 17000 if below this.
            // - Increment their port if it is in use by the host.
            // - Make their port available (add them to hostsWithUsedPorts)
            foreach (SiteBinding siteBinding in SiteBindingsCollection)
            {
                // Ports below 17000 that clash jump to 17000, then go up by one until free.
                // Example: host "*" with 80, 17000 and 17001 taken moves a binding from 80 to
                // 17002.
                List<int> siteBindingPorts = hostWithUsedPortsDictionary[siteBinding.Host];
                
                // Check current host porst and increment when needed
                while(siteBindingPorts.Contains(siteBinding.Port))
                {
                    // If the port is less than LormeVexServer's default site port, reset it.
                    if (siteBinding.Port < 17000)
                        siteBinding.Port = 17000;
                    // Else increment it and check again for uniqueness
                    else
                        siteBinding.Port = siteBinding.Port + 1;
                }
                
                // Reserve said port for the host
                siteBindingPorts.Add(siteBinding.Port);
            }
        }

        #region Accessors

        [WizardSummaryItem(DescriptionResourceId = "SiteName", CategoryResourceId = "SiteSettings")]
        public string SiteName 
        {
            get { return _wizard.ReplaceSeedName(_siteName.Value, 80); }
            set { _siteName.Value = value; }
        }
        
        [WizardSummaryItem(DescriptionResourceId = "WebApplicationName", CategoryResourceId = "SiteSettings")]
        public string ApplicationName 
        {
            get { return _wizard.ReplaceSeedName(_applicationName.Value, 80); }
            set { _applicationName.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SitePath", CategoryResourceId = "SiteSettings")]
        public string SitePath 
        {
            get { return _wizard.ReplaceSeedName(_sitePath.Value, 180); }
            set { _sitePath.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "AppPoolName", CategoryResourceId = "SiteSettings")]
        public string AppPoolName 
        {
            get { return _wizard.ReplaceSeedName(_appPoolName.Value, 60); }
            set { _appPoolName.Value = value; }
        }

        /// <summary>
        /// Reading formats the collection as text; writing parses the text into a new list that
        /// replaces the collection.
        /// </summary>
        [WizardSummaryItem(DescriptionResourceId = "Bindings", CategoryResourceId = "SiteSettings")]
        public string SiteBindings 
        {
            get 
            { 
                return SiteBindingListExtentions.ToBindingsString(SiteBindingsCollection); 
            }
            set 
            {
              // Parse the bindings text into a new list and use it as the site bindings
              List<SiteBinding> siteBindings = new List<SiteBinding>();
              SiteBindingListExtentions.ParseAdd(siteBindings, value);
              SiteBindingsCollection = siteBindings;
            }
        }

        public ICollection<SiteBinding> SiteBindingsCollection
        {
            get { return _siteBindings; }
            set { _siteBindings = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "ExternalFilesPath", CategoryResourceId = "SiteSettings")]
        public string ExternalFilesPath
        {
            get { return _wizard.ReplaceSeedName(_externalFilesPath.Value, 180); }
            set { _externalFilesPath.Value = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "SelectedModules", CategoryResourceId = "ModuleSettings")]
        public IList<InstallationAction> SelectedActions { get; set; }

        [WizardSummaryItem(DescriptionResourceId = "LicenseFilePath", CategoryResourceId = "LicenseSettings")]
        public string LicenseFilePath { get; set; }

        #endregion


        /// <summary>
        /// Caller is responsible of calling this before uncommitted bindings added to it
        /// </summary>
        public void MakeDefaultHostPortUnique()
        {
            SiteBinding defaultBinding = SiteBindingListExtentions.GetFirstBindingWithSwitch(SiteBindingsCollection, "default");
            // There's no default binding to process
            if (defaultBinding == null)
                return;

            IIS iis = new IIS();

            // Get existing host ports (outside of the future site bindings this wizard might manage)
            List<int> defaultHostPorts = new List<int>();
            foreach (SiteBinding siteBinding in iis.SiteBindings)
            {
                if (string.Equals(siteBinding.Host, defaultBinding.Host, System.StringComparison.OrdinalIgnoreCase))
                    defaultHostPorts.Add(siteBinding.Port);
            }
            // Add all ports that host is already used by other sites BEING installed.  These sites haven't been installed yet, 
            // so they aren't picked up my iis.SiteBindings
            if (UncommittedSiteBindingsCollection != null && UncommittedSiteBindingsCollection.Count > 0)
                foreach (SiteBinding siteBinding in UncommittedSiteBindingsCollection)
                {
                    if (string.Equals(siteBinding.Host, defaultBinding.Host, System.StringComparison.OrdinalIgnoreCase))
                        defaultHostPorts.Add(siteBinding.Port);
                }

            // Add ports uniqueness
            while (defaultHostPorts.Contains(defaultBinding.Port))
            {
                // If the port is less than LormeVexServer's default site port, reset it.
                if (defaultBinding.Port < 17000)
                    defaultBinding.Port = 17000;
                // Else increment it and check again for uniqueness
                else
                    defaultBinding.Port = defaultBinding.Port + 1;
            }

        }

        public WizardBase Wizard
        {
            get { return _wizard; }
        }

        /// <summary>
        /// Contains all the bindings that being installed before get actually configured.  This use case is
        /// when you install the same ("installation") webs on different host headers.  Port unique binding
        /// insurance that call MakeBindingPortsUniqueForHost might not be aware of the already existing
        /// site bindings (they dont exist in IIS yet.)
        /// </summary>
        public ICollection<SiteBinding> UncommittedSiteBindingsCollection { get; set; }
    }


    /// <summary>
    /// Web site settings helper that adds a web site UI page of the given control type to the wizard.
    /// </summary>
    public class WebSiteWizardHelper<TControl> : WebSiteWizardHelper
        where TControl : LormeVexServer.Install.UI.Controls.CreateWebSiteControl
    {
        private TControl _siteControl;
        private int _pageIndex;
        /// <summary>
        /// When true, the names and the default host port are made unique when the wizard reports values made unique.
        /// </summary>
        public bool UniqueValueHandlingEnabled { get; set; }
        
        public WebSiteWizardHelper(WizardBase wizard, int pageIndex)
            : base(wizard)
        {
            SiteBindingsCollection = new List<SiteBinding>();
            UncommittedSiteBindingsCollection = new List<SiteBinding>();

            UniqueValueHandlingEnabled = true;

            // Starts with one http binding on every host ("*") at port 80, tagged "default" so
            // MakeDefaultHostPortUnique can find it.
            SiteBinding defaultBinding = new SiteBinding() { Host = "*", Port = 80, Protocol = "http" };
            // Set the switch default to force easier identification of the site binding value as its checked later
            defaultBinding.Switches.Add("default");

            SiteBindingsCollection.Add(defaultBinding);

            // The handlers use _siteControl, so PreShow must run before these events fire.
            Wizard.SeedNameChanged += OnSeedNameChanged;
            Wizard.ValuesMadeUnique += OnValuesMadeUnique;
            
            _pageIndex = pageIndex;
        }

        public TControl SiteControl 
        {
            get { return _siteControl; }
        }

        public void PreShow()
        {
            // Create the site UI control through reflection, since the new() constraint can't pass the wizard to the constructor.
            _siteControl = (TControl)System.Activator.CreateInstance(typeof(TControl), Wizard);

            // Note:  Additional settings
            _siteControl.SiteNameChanged += OnSiteNameChanged;
            _siteControl.ApplicationNameChanged += OnApplicationNameChanged;
            // Note:  This value is not seedable nor is it writeprotected (it is set by and IIS version check).
            _siteControl.UseAppPools = IIS.Version > 5;
            // The page gets this same collection instance, so its edits change the bindings
            // directly until PostShow replaces the collection.
            _siteControl.Bindings = SiteBindingsCollection;

            SetSeedableValues();
            Wizard.Pages.Insert(_pageIndex, _siteControl);
        }

        public void PostShow()
        {
            SiteName = _siteControl.SiteName;
            ApplicationName = _siteControl.ApplicationName;
            SitePath = _siteControl.SitePath;
            AppPoolName = _siteControl.AppPoolName;
            SiteBindingsCollection = _siteControl.Bindings;
        }

        #region Helper Methods

        private void UpdateSeedName()
        {
            // The seed name is the site name followed by the application name; changing it raises
            // SeedNameChanged, which writes the seeded values back to the page.
            string strSeedName =  _siteControl.SiteName + _siteControl.ApplicationName;
            Wizard.SeedName = strSeedName;
        }

        private void SetSeedableValues()
        {
            // Seedable values
            _siteControl.SiteName = SiteName;
            _siteControl.ApplicationName = ApplicationName;
            _siteControl.SitePath = SitePath;
            // App pool name is only needed in IIS 6 and about
            if (IIS.Version >= 6)
                _siteControl.AppPoolName = AppPoolName;
        }

        #endregion

        #region Event Handlers

        private void OnSiteNameChanged(object sender, System.EventArgs e)
        {
            UpdateSeedName();
        }

        private void OnApplicationNameChanged(object sender, System.EventArgs e)
        {
            UpdateSeedName();
        }

        private void OnSeedNameChanged(object sender, System.EventArgs e)
        {
            SetSeedableValues();
        }

        /// <summary>
        /// Names are made unique first, then the default binding's port.
        /// </summary>
        private void OnValuesMadeUnique(object sender, System.EventArgs e)
        {
            if (UniqueValueHandlingEnabled)
            {
                UniqueNaming.MakeNamesUnique(UniqueNameEntries);
                MakeDefaultHostPortUnique();
            }
        }
        #endregion
    }
    
}

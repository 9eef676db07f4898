/*
 * Builds the wizard for adding the community product to an existing web application. It shows site
 * selection, an external file-store folder, optional module selection and an optional license
 * file, and copies the choices into a WebSiteWizardHelper. Each Add method creates a page and
 * keeps it in a field, and its matching Read method later copies that page into the helper. The
 * Read calls therefore work only after the matching Add calls. Subclasses reuse these protected
 * Add and Read pairs to insert their own pages into the same sequence.
 */
using System;
using System.Collections.Generic;
using LormeVexServer.Community.Install.Properties;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Install;
using System.IO;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Community.Install.Wizards
{
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
	public class SelectSiteWizard : WizardBase
    {
        #region Private Members

        /// <summary>
        /// This is the default file name the license page suggests.
        /// </summary>
        protected const string LicenseFileName = "License.config";

        /// <summary>
        /// Collects every site, path, module and license choice for the install. The summary reads
        /// it through the Site property.
        /// </summary>
        private WebSiteWizardHelper _webSiteHelper;
        private ModuleSelectionControl _modulesControl;
        private FolderPathControl _fileStoreFolder;
        private SelectLicenseControl _licenseControl;

        #endregion

        #region Controls

        /// <summary>
        /// The field is protected so that subclasses can check the current step against it and read
        /// the selected application.
        /// </summary>
        protected SelectSiteControl SelectSiteControl;

        #endregion

        #region Construction

        /// <summary>
        /// Constructs a new Select Site Wizard object
        /// </summary>
        public SelectSiteWizard()
        {
            _webSiteHelper = new WebSiteWizardHelper(this);
            Title = Resources.InstallCommunityOnExistingSiteWizardTitle;
            SetBannerImage(Resources.wizardTitleBar);
            TypeOfWizard = WizardType.Install;
            ShowSummaryPage = true;
            Height = 680;
        }

        #endregion

        #region Control Setup

        /// <summary>
        /// Creates the SelectSiteControl controls and adds it to the wizards page collection
        /// </summary>
        protected SelectSiteControl AddSelectSiteControl()
        {
            SelectSiteControl = new SelectSiteControl(this);
            // Asks the site page to validate the selected application's database connection.
            SelectSiteControl.ValidateDatabaseConnection = true;
            SelectSiteControl.ProductName = Resources.Existing.ToLower();
            // An application is listed only when the single-argument MatchAssembly call on its
            // community assembly fails and its core assembly matches the range 7.5 to
            // 7.5.int.MaxValue. For example, a 7.5 core build qualifies, while a 7.6 build falls
            // outside the range because the minor version is compared first.
            SelectSiteControl.ShouldListApplication = (app) =>
                {
                    return !WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.Community.dll"))
                        && WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.dll"), new Version(7, 5), new Version(7, 5, int.MaxValue));
                };
            Pages.Add(SelectSiteControl);
            return SelectSiteControl;
        }

        /// <summary>
        /// Creates the ModulesControl control and adds it to the wizards page collection
        /// </summary>
        protected ModuleSelectionControl AddModulesControl()
        {
            try
            {
                // The module list comes from the Modules folder under Runtime.Path.
                _modulesControl = new ModuleSelectionControl(Path.Combine(Runtime.Path, "Modules"));
            }
            catch (DirectoryNotFoundException)
            {
                // There are no modules to install, so just ignore this control.
                return null;
            }

            // We only want to display our decadary step if we have selectable modules 
            if (_modulesControl.HasSelectableModules)
            {
                // When no module is selectable the page is left out, but the control is still
                // returned and kept, so ReadModulesControl still calls GetSelectedActions on it.
                Pages.Add(_modulesControl);
            }

            return _modulesControl;
        }

        protected void ReadModulesControl()
        {
            // A missing Modules folder leaves the field null, and the helper then gets an empty
            // action list instead.
            _webSiteHelper.SelectedActions = _modulesControl != null ? _modulesControl.GetSelectedActions() : new List<InstallationAction>();
        }

        [WizardSummaryExtension]
        public WebSiteWizardHelper Site { get { return _webSiteHelper; } }

        protected void ReadFileStoreControl()
        {
            // Requires AddFileStoreControl to have run. Otherwise _fileStoreFolder is null.
            _webSiteHelper.ExternalFilesPath = _fileStoreFolder.Path;
        }

        protected SelectLicenseControl AddLicenseControl()
        {
            _licenseControl = new SelectLicenseControl(this);
            // Starts the license page from the helper's current license path.
            _licenseControl.LicenseFilePath = _webSiteHelper.LicenseFilePath;
            // Because the license is optional, the user can continue without choosing a file.
            _licenseControl.LicenseSelectionIsMandatory = false;
            _licenseControl.DefaultLicenseFileName = LicenseFileName;
            Pages.Add(_licenseControl);
            return _licenseControl;
        }
        protected void ReadSelectSiteControl()
        {
            // Requires an application to be selected on the site page. Name, physical path,
            // application name and app pool are all taken from it.
            _webSiteHelper.SiteName = SelectSiteControl.SelectedApplication.SiteName;
            _webSiteHelper.SitePath = SelectSiteControl.SelectedApplication.PhysicalPath;
            _webSiteHelper.ApplicationName = SelectSiteControl.SelectedApplication.ApplicationName;
            _webSiteHelper.AppPoolName = SelectSiteControl.SelectedApplication.AppPoolName;
        }

        /// <summary>
        /// Reads the selected license file path into the helper.
        /// </summary>
        protected void ReadLicenseControl()
        {
            _webSiteHelper.LicenseFilePath = _licenseControl.LicenseFilePath;
        }

        /// <summary>
        /// Returns all ModuleFeatureSelectionControls found in an instance of a UserControl.
        /// </summary>
        /// <returns>IList of ModuleFeatureSelectionControls found.</returns>
        protected IList<ModuleFeatureSelectionControl> FindModuleFeatureSelectionControls(System.Windows.Forms.Control control)
        {
            // Walks the control tree depth first. A matching control is collected but its own
            // children are not searched, while any other control is searched recursively.
            IList<ModuleFeatureSelectionControl> controlsToReturn = new List<ModuleFeatureSelectionControl>();
            foreach (System.Windows.Forms.Control c in control.Controls)
            {
                if (c is ModuleFeatureSelectionControl)
                {
                    controlsToReturn.Add((ModuleFeatureSelectionControl) c);
                }
                else
                {
                    IList<ModuleFeatureSelectionControl> itemsToAdd = FindModuleFeatureSelectionControls(c);
                    foreach (ModuleFeatureSelectionControl ctrl in itemsToAdd)
                    {
                        controlsToReturn.Add(ctrl);
                    }
                }
            }

            return controlsToReturn;
        }

        protected FolderPathControl AddFileStoreControl()
        {
            // The null argument is cast to CreateWebSiteControl to pick the constructor overload
            // that takes one.
            _fileStoreFolder = new FolderPathControl(this, (CreateWebSiteControl)null);
            _fileStoreFolder.FolderDisplayName = Resources.FileStoreFolder;
            Pages.Add(_fileStoreFolder);
            return _fileStoreFolder;
        }

        #endregion

        #region Wizard Overrides

        /// <summary>
        /// Page order: site, file store, modules (only if any are selectable), license.
        /// </summary>
        protected override void PreShow()
        {
            AddSelectSiteControl();
            AddFileStoreControl();
            AddModulesControl();
            AddLicenseControl();
        }

        /// <summary>
        /// Reads the pages back in the same order they were added.
        /// </summary>
        protected override void PostShow()
        {
            ReadSelectSiteControl();
            ReadFileStoreControl();
            ReadModulesControl();
            ReadLicenseControl();
        }

        #endregion
    }
}

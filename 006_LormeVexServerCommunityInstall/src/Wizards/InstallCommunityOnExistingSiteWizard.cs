/*
 * Adds the community product to an existing IIS application: the user picks a site, SQL Server
 * settings, an admin login, a file store folder, optional modules and an optional license. PreShow
 * builds the pages in that order, so step indices 0 to 3 are site, SQL, admin and file store, and
 * OnStepChanging relies on those indices. Values move from the helpers into the controls in
 * PreShow and SetVariableValues, and back into _sqlHelper, _webSiteHelper and the admin properties
 * in PostShow; the summary page reads them through the WizardSummary attributes. The admin step is
 * skipped in both directions when the chosen database already holds the common framework.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.SqlServer;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Community.Install.Controls;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.UI;
using LormeVexServer.Community.Install.Properties;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Community.Install.Wizards
{
                [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
        public class InstallCommunityOnExistingSiteWizard : WizardBase
        {
                  /// <summary>
                  /// Holds the database settings used by the summary page and the unique-name
                  /// logic; it is created in the constructor, so it exists before PreShow.
                  /// </summary>
                  private SqlServerWizardHelper _sqlHelper;
                  private WebSiteWizardHelper _webSiteHelper;
                  private SqlServerCommunityControl _sqlServerControl;
                  private DatabaseUserControl _dbUserControl;
                  private SelectSiteControl _selectSiteControl;
                  private FolderPathControl _fileStoreFolder;
                  private ModuleSelectionControl _modulesControl;
                  private SelectLicenseControl _licenseControl;
                  protected const string LicenseFileName = "LormeVexServerCommunityLicense.config";
                  /// <summary>
                  /// Stores the admin login name as entered or seeded; the AdminUserName getter
                  /// applies seed replacement each time it is read.
                  /// </summary>
                  private VersionedReferenceTypeValue<string> _adminUserName = new VersionedReferenceTypeValue<string>();
                  /// <summary>
                  /// Set on the move from the SQL page to the admin page and reused on the way back
                  /// from the file store page, so the admin step is skipped in both directions.
                  /// </summary>
                  private bool _skipCommonFrameworkUserStep;

                  public InstallCommunityOnExistingSiteWizard()
            : base()
        {
            _sqlHelper = new SqlServerWizardHelper(this);
                          _sqlHelper.ProductUseWindowsAuthentication = false;    // For CMS, always use SQL authentication

                  _webSiteHelper = new WebSiteWizardHelper(this);
                  Title = Resources.InstallCommunityOnExistingSiteWizardTitle;    // Title must be set before PreShow
                  TypeOfWizard = WizardType.LormeVexServer;
                  ShowSummaryPage = true;
                  Height = 680;
        }

                  protected List<UniqueNameEntry> UniqueNameEntries
        {
                  get
            {
                                  // Builds a new list on every read, with a fresh discovery object
                                  // that uses the installer connection.
                                  List<UniqueNameEntry> uniqueNameEntries = new List<UniqueNameEntry>();

                                  SqlServerDiscovery discovery = _sqlHelper.GetSqlDiscovery(DbConnectionUserType.Installer);
                                  // A name counts as unique when no SQL login with that name
                                  // exists; a SqlException also counts as unique, so an
                                  // unreachable server does not stop the naming.
                                  IsUniqueNameDelegate isUniqueDeleg = name =>
                                                       {
                                                             try
                                                               {
                                                                         return !discovery.LoginExists(name);
                                                               }
                                                             catch (System.Data.SqlClient.SqlException)
                                                               {
                                                                         return true;
                                                               }
                                                       };

                                  // The admin name is registered with the same 120 that
                                  // AdminUserName passes to ReplaceSeedName, and it is added to
                                  // the seed name list.
                                  AppendUniqueNameEntry(uniqueNameEntries, _adminUserName, 120, isUniqueDeleg, addToSeedNameList: true);

                  return uniqueNameEntries;
            }
        }

                  #region Wizard Summary properties

                  [WizardSummaryExtension()]
        public SqlServerWizardHelper Database
        {
                  get
            {
                return _sqlHelper;
            }
        }

                  [WizardSummaryItem(DescriptionResourceId = "AdminLoginName", CategoryResourceId = "CommunityAdmin")]
        public string AdminUserName
        {
                                    get
            {
                                    // Returns the stored value after ReplaceSeedName, so the
                                    // summary and the admin page show the substituted name.
                                    return ReplaceSeedName(_adminUserName.Value, 120);
            }
            set
            {
                                    _adminUserName.Value = value;
            }
        }

                  [WizardSummaryItem(DescriptionResourceId = "AdminLoginPassword", CategoryResourceId = "CommunityAdmin", MaskInput = true)]
        public string AdminPassword { get; set; }

                  [WizardSummaryExtension()]
        public WebSiteWizardHelper Site
        {
                  get
            {
                return _webSiteHelper;
            }
        }
        #endregion

                #region Overrides

                public override void OnStepChanging(UserControl currentStep, int currentStepIndex, UserControl nextStep, int nextStepIndex, ref bool skipNextStep)
        {
            // Leaving the site page: the SQL page is locked or unlocked from the site's framework
            // version, then filled from that site's connection string.
            if (currentStepIndex == 0 && nextStepIndex == 1)
            {
                                  // Reset lock before checking status
                  SqlServerCommunityControl c = _sqlServerControl;
                  if (c != null)
                  {
                            Version commonVersion = Utilities.GetAssemblyVersion(System.IO.Path.Combine(_selectSiteControl.SelectedApplication.PhysicalPath, @"bin\LormeVexServer.Common.Framework.dll"));
                            c.LockProductLoginAndDatabase = commonVersion >= new Version(2, 3, 0, 0);
                  }

                                  // Runs on every forward move from the site page, so choosing
                                  // another site and moving on again loads the values that site's
                                  // connection string contains.
                                  _sqlServerControl.LoadConnectionString(Utilities.GetCommonFrameworkConnectionStringFromApplication(_selectSiteControl.SelectedApplication.PhysicalPath, null));
                return;
            }

                          if (currentStepIndex == 1 && nextStepIndex == 2)
            {
                                  // Check if current db and login already exist for common framework
                                  SqlServerConnectionFactory factory = new SqlServerConnectionFactory();
                  // The factory uses the installer credentials and the database chosen on the SQL
                  // page.
                  factory.ServerName = _sqlServerControl.SQLServerName;
                  factory.ServerPort = _sqlServerControl.SQLServerPort;
                  factory.SQLServerLoginName = _sqlServerControl.InstallerLoginName;
                  factory.SQLServerLoginPassword = _sqlServerControl.InstallerLoginPassword;
                  factory.UseWindowsAuthentication = _sqlServerControl.InstallerUseWindowsAuthentication;
                  factory.DatabaseName = _sqlServerControl.DatabaseName;

                              // True when the common framework is already installed in that
                              // database; skipNextStep then jumps over the admin page.
                              _skipCommonFrameworkUserStep = Utilities.LormeVexServerCommonFrameworkInstalled(factory, false);

                              skipNextStep = _skipCommonFrameworkUserStep;
                return;
            }

                          // Going back from the file store page (3) to the admin page (2) reuses
                          // the skip decision made on the forward move.
                          if (currentStepIndex == 3 && nextStepIndex == 2)
            {
                                  // Skip admin/dbuser step if we are using the common framework credentials
                  skipNextStep = _skipCommonFrameworkUserStep;
            }
        }
        #endregion

                  /// <summary>
        /// Find all ModuleFeatureSelectionControl instances within the given control
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        protected IList<ModuleFeatureSelectionControl> FindModuleFeatureSelectionControls(Control control)
        {
            // Searches depth first. A matching control is collected without searching its
            // children; any other control is searched recursively, so results follow the Controls
            // order.
            IList<ModuleFeatureSelectionControl> retval = new List<ModuleFeatureSelectionControl>();
            foreach (Control c in control.Controls)
            {
                if (c is ModuleFeatureSelectionControl)
                {
                        retval.Add((ModuleFeatureSelectionControl)c);
                }
                else
                {
                        IList<ModuleFeatureSelectionControl> moduleFeatureSelectionControls = FindModuleFeatureSelectionControls(c);
                        foreach (ModuleFeatureSelectionControl ctrl in moduleFeatureSelectionControls)
                        {
                                retval.Add(ctrl);
                        }
                }
            }

            return retval;
        }

        #region Add UserControls

        protected FolderPathControl AddFileStoreControl()
        {
            // The cast selects the constructor overload that takes a CreateWebSiteControl; this
            // wizard has no site creation page, so null is passed.
            _fileStoreFolder = new FolderPathControl(this, (CreateWebSiteControl)null);
            _fileStoreFolder.FolderDisplayName = Resources.FileStoreFolder;
            Pages.Add(_fileStoreFolder);
            return _fileStoreFolder;
        }

        protected void ReadFileStoreControl()
        {
            _webSiteHelper.ExternalFilesPath = _fileStoreFolder.Path;
        }

        protected ModuleSelectionControl AddModulesControl()
        {
                 try
                {
                         // Modules are read from the Modules folder under Runtime.Path; if that
                         // folder is missing, the method returns null and no page is added.
                         _modulesControl = new ModuleSelectionControl(System.IO.Path.Combine(Runtime.Path, "Modules"));
                }
                catch (System.IO.DirectoryNotFoundException)
                {
                         // Module folder not included in the installer, do not add modules control
                    return null;
            }

                 // The control is kept even when it has no selectable modules, but it becomes a
                 // page only when it does; ReadModulesControl still asks it for the selected
                 // actions.
                 if (_modulesControl.HasSelectableModules)
                {
                        Pages.Add(_modulesControl);
                }

            return _modulesControl;
        }

        protected void ReadModulesControl()
        {
            // A null control, as when the Modules folder is missing, yields an empty action list.
            _webSiteHelper.SelectedActions = _modulesControl != null ? _modulesControl.GetSelectedActions() : new List<InstallationAction>();
        }

        protected SelectLicenseControl AddLicenseControl()
        {
            _licenseControl = new SelectLicenseControl(this);
            _licenseControl.LicenseFilePath = _webSiteHelper.LicenseFilePath;

            // Only direct children named LicenseFileGroupBox, and their direct children named
            // OptionalLicenseInfoLabel, get the community texts; a control under any other name
            // keeps its text.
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

            // The license page may be left empty, and the default file name is set to
            // LormeVexServerCommunityLicense.config.
            _licenseControl.LicenseSelectionIsMandatory = false;
            _licenseControl.DefaultLicenseFileName = LicenseFileName;

            Pages.Add(_licenseControl);
            return _licenseControl;
        }

        protected SelectSiteControl AddSelectSiteControl()
        {
            _selectSiteControl = new SelectSiteControl(this);
            _selectSiteControl.ValidateDatabaseConnection = true;
            _selectSiteControl.ValidateDatabaseConnection = ValidateDatabaseConnection;
            // The product name shown is the Existing resource in lower case.
            _selectSiteControl.ProductName = Resources.Existing.ToLower();
            // Lists only applications where MatchAssembly finds no match for
            // bin\LormeVexServer.Community.dll.
            _selectSiteControl.ShouldListApplication = app =>
                                {
                                    return !WebServerTreeView.MatchAssembly(System.IO.Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.Community.dll"));
                                };
            Pages.Add(_selectSiteControl);
            return _selectSiteControl;
        }

        protected void ReadSelectSiteControl()
        {
            // Copies the selected application's site, path, application and pool names into the
            // web site helper; a selection must exist by this point.
            _webSiteHelper.SiteName = _selectSiteControl.SelectedApplication.SiteName;
            _webSiteHelper.SitePath = _selectSiteControl.SelectedApplication.PhysicalPath;
            _webSiteHelper.ApplicationName = _selectSiteControl.SelectedApplication.ApplicationName;
            _webSiteHelper.AppPoolName = _selectSiteControl.SelectedApplication.AppPoolName;
        }

        protected void ReadLicenseControl()
        {
            _webSiteHelper.LicenseFilePath = _licenseControl.LicenseFilePath;
        }
        #endregion

        protected override void PreShow()
        {
            // Page order fixes the step indices used in OnStepChanging: site 0, SQL 1, admin 2,
            // file store 3, then modules if shown, then license.
            _selectSiteControl = AddSelectSiteControl();

            _sqlServerControl = new SqlServerCommunityControl(this);
            _sqlServerControl.AllowSelectExistingDatabase = true;
            _sqlServerControl.AllowSelectExistingLoginForProduct = true;
            _sqlServerControl.AllowUseWindowsAuthenticationForProduct = true;
            // The server name comes from GetDatabaseServerNameWithDetection; the port and
            // installer settings come from the SQL helper.
            _sqlServerControl.SQLServerName = _sqlHelper.GetDatabaseServerNameWithDetection();
            _sqlServerControl.SQLServerPort = _sqlHelper.DatabaseServerPort;
            _sqlServerControl.InstallerUseWindowsAuthentication = _sqlHelper.InstallerUseWindowsAuthentication;
            _sqlServerControl.InstallerLoginName = _sqlHelper.InstallerDatabaseLoginName;
            _sqlServerControl.InstallerLoginPassword = _sqlHelper.InstallerDatabaseLoginPassword;
            _sqlServerControl.ProductUseWindowsAuthentication = _sqlHelper.ProductUseWindowsAuthentication;   // Always use SQL for CMS, must be set before ProductLoginPassword
            _sqlServerControl.ProductLoginPassword = _sqlHelper.ProductDatabaseLoginPassword;

            _sqlServerControl.ProductName = Resources.ProductName;
            Pages.Add(_sqlServerControl);

            _dbUserControl = new DatabaseUserControl(this);
            _dbUserControl.DisplayInstructions = Resources.CommunityAdmin;
            _dbUserControl.UserInformation = Resources.UserInformation;
            // AdminUserName already has the seed name replaced; AdminPassword is null unless it
            // was set before PreShow.
            _dbUserControl.DatabaseUserName = AdminUserName;
            _dbUserControl.DatabaseUserPassword = AdminPassword;
            Pages.Add(_dbUserControl);

            _fileStoreFolder = AddFileStoreControl();

            _modulesControl = AddModulesControl();

            _licenseControl = AddLicenseControl();

            // Must run after the SQL and admin pages exist, because it writes into both.
            SetVariableValues();
        }

        protected override void PostShow()
        {
            // Copies every SQL page value back into the helper, which the summary shows through
            // the Database property.
            _sqlHelper.DatabaseServerName = _sqlServerControl.SQLServerName;
            _sqlHelper.DatabaseServerPort = _sqlServerControl.SQLServerPort;
            _sqlHelper.DatabaseName = _sqlServerControl.DatabaseName;
            _sqlHelper.InstallerUseWindowsAuthentication = _sqlServerControl.InstallerUseWindowsAuthentication;
            _sqlHelper.InstallerDatabaseLoginName = _sqlServerControl.InstallerLoginName;
            _sqlHelper.InstallerDatabaseLoginPassword = _sqlServerControl.InstallerLoginPassword;
            _sqlHelper.ProductUseWindowsAuthentication = _sqlServerControl.ProductUseWindowsAuthentication;
            _sqlHelper.ProductDatabaseLoginName = _sqlServerControl.ProductLoginName;
            _sqlHelper.ProductDatabaseLoginPassword = _sqlServerControl.ProductLoginPassword;

            // Stores the name as shown on the page, which already has the seed name substituted,
            // as the new admin name value.
            AdminUserName = _dbUserControl.DatabaseUserName;
            AdminPassword = _dbUserControl.DatabaseUserPassword;

            ReadSelectSiteControl();
            ReadFileStoreControl();
            ReadModulesControl();
            ReadLicenseControl();
        }

        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);

            // Only update control values if they are already created
            if (this.Pages.Count > 0)
            {
                SetVariableValues();
            }
        }

        protected void SetVariableValues()
        {
            // Pushes the helper's database and product login names, which may contain a new seed
            // name, into the SQL page.
            _sqlServerControl.DatabaseName = _sqlHelper.DatabaseName;
            _sqlServerControl.ProductLoginName = _sqlHelper.ProductDatabaseLoginName;

            // Shows the seed-substituted name on the admin page, keeping the stored template.
            _dbUserControl.DatabaseUserName = AdminUserName;
        }

        /// <summary>
        /// Examines a Database Name and Product Login Name to make sure that they are unique.
        /// Modifies settings accordingly if not.
        /// </summary>
        protected override void MakeValuesUnique()
        {
            // The SQL helper's entries and the admin entry are passed together in one
            // MakeNamesUnique call.
            var uniqueNameEntries = new List<UniqueNameEntry>();
            uniqueNameEntries.AddRange(_sqlHelper.UniqueNameEntries);
            uniqueNameEntries.AddRange(UniqueNameEntries);
            UniqueNaming.MakeNamesUnique(uniqueNameEntries);
        }

        /// <summary>
        /// AddSelectSiteControl copies this onto the site page when PreShow runs, so it must be set
        /// before the wizard is shown.
        /// </summary>
        public bool ValidateDatabaseConnection { get; set; }
    }
}

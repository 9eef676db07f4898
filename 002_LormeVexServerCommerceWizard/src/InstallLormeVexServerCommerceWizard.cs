/*
 * Drives a Windows Forms installer wizard that collects web site and SQL Server settings for the
 * manager application, and provisions database logins for unattended runs. The constructor builds
 * a site helper and a database helper. PreShow builds their pages, reorders the first four steps
 * and appends a shared-files folder page, and PostShow writes the gathered control values back
 * into the helpers. A feature check box sets InstallCommerceManager, which decides whether the
 * last site and database steps are skipped and whether the summary's site values are blanked.
 * SetupDatabaseLogin runs setup.bat with a temporary owner login, gives db_owner to a Windows
 * identity chosen by SetDboToUse, and then CleanUpDbSetup removes the temporary login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Install.SqlServer;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using Microsoft.Web.Administration;

namespace LormeVexServer.Commerce.Wizard
{
    /// <summary>
    /// Marks the class for the summary page; the title text is looked up by resource id in the
    /// given Resources class.
    /// </summary>
    [WizardSummary(TitleResourceId = "SummaryTitleReadyToInstall", ResourcesClass = typeof(Resources))]
    public class InstallLormeVexServerCommerceWizard : CommerceWizardBase
    {
        /// <summary>
        /// Name of the temporary login and user that setup.bat creates and CleanUpDbSetup drops
        /// later; it is used verbatim in the setup.bat arguments and in the sqlcmd and T-SQL text.
        /// </summary>
        private const string PlaceHolderDbo = "ecfDboPlaceHolder";
        /// <summary>
        /// Built once per process from a fixed prefix and the 32 hex digits of a fresh GUID, with
        /// no dashes, so each installer run gives the temporary login a different password.
        /// </summary>
        private static readonly string PlaceHolderDboPassword = "Aa1" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Helpers for the manager site and database; their PreShow and PostShow are called from
        /// this wizard's own PreShow and PostShow.
        /// </summary>
        private WebSiteWizardHelper<CreateWebSiteControl> _managerSiteWizardHelper;
        private SqlServerWizardHelper<CommerceSqlServerControl> _managerDatabaseHelper;
        private FolderPathControl _managerSharedProgramPathControl;

        /// <summary>
        /// Set from the OS version in the main constructor only; the copy constructor leaves both
        /// false. _isIIS7 picks the app pool identity in SetDboToUse, and _isIIS6 adds NETWORK
        /// SERVICE as a second owner.
        /// </summary>
        private bool _isIIS7;
        private bool _isIIS6;

        private SqlServerWizardHelper _commonFrameworkDatabaseInfo;
        private WebSiteWizardHelper _webSiteWizardHelper;

        //Need the below shadow properties for ILHelper not to throw exceptions where they try to 
        //access properties defined in the parent class and expected to be flagged as exportable.
        [WizardSummaryItem(DescriptionResourceId = "InstallCommerceManager", CategoryResourceId = "DatabaseSettings")]
        public bool InstallCommerceManager
        {
            // Reads the flag from the shared Features table. A missing key means false; otherwise
            // the stored value is parsed from its string form, so a bool stored by the setter
            // round-trips as "True" or "False".
            get
            {
                if (Features["installMediachaseFramework"] == null)
                    return false;
                
                return bool.Parse(Features["installMediachaseFramework"].ToString());
            }
            set { Features["installMediachaseFramework"] = value; }
        }
        
        // ReSharper disable InconsistentNaming
        // ReSharper disable MemberCanBePrivate.Global
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        public SqlServerWizardHelper Database
        {
            get { return _commonFrameworkDatabaseInfo; }
            private set { _commonFrameworkDatabaseInfo = value; }
        }

        public WebSiteWizardHelper Site
        {
            get { return _webSiteWizardHelper; }
            private set { _webSiteWizardHelper = value; }
        }

        [WizardSummaryExtension()]
        public WebSiteWizardHelper<CreateWebSiteControl> CommerceManagerSite
        {
            get { return _managerSiteWizardHelper; }
            private set { _managerSiteWizardHelper = value; }
        }

        [WizardSummaryExtension()]
        public SqlServerWizardHelper<CommerceSqlServerControl> CommerceManagerDatabase
        {
            get { return _managerDatabaseHelper; }
            private set { _managerDatabaseHelper = value; }
        }

        [WizardSummaryItem(DescriptionResourceId = "DefaultSearchProvider", CategoryResourceId = "Settings")]
        public SearchProvider CommerceManagerSearchProvider
        {
            // Always returns the same provider; it is exposed so the summary page lists it under
            // Settings.
            get { return SearchProvider.LuceneSearchProvider;}
        }

        /// <summary>
        /// Both flags are read in ReorderSteps and PostShow, so they must be set before the wizard
        /// is shown.
        /// </summary>
        public bool SkipApplicationSelection { get; set; }
        public bool SkipFeaturesSelection{get;set;}

        public string LicenseFilePath { get; set; }

        public InstallLormeVexServerCommerceWizard(string scriptPath): base(scriptPath)
        {
            SeedName = "LormeVexServerCommerceManager";
            _commonFrameworkDatabaseInfo = new SqlServerWizardHelper(this);
            _webSiteWizardHelper = new WebSiteWizardHelper(this);
            ShowSummaryPage = true;
            Height = 680;

            // Both helpers receive the page count as it is at this point, before PreShow adds any
            // pages. Unique-value handling is off on both; MakeValuesUnique below merges their
            // entries and makes them unique together.
            _managerSiteWizardHelper = new WebSiteWizardHelper<CreateWebSiteControl>(this, Pages.Count) { UniqueValueHandlingEnabled = false };
            _managerDatabaseHelper = new SqlServerWizardHelper<CommerceSqlServerControl>(this, Pages.Count) { UniqueValueHandlingEnabled = false };

            // Picks the web server generation from the OS version. A major version above 5, e.g.
            // 6.1, sets _isIIS7; 5.2 in a 32-bit process (IntPtr.Size 4) sets _isIIS6; 5.2 in a
            // 64-bit process, or 5.1, sets neither.
            if (Environment.OSVersion.Version.Major > 5)
            {
                _isIIS7 = true;
            }
            else
            {
                if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 2 && IntPtr.Size != 8)
                    _isIIS6 = true;
            }
        }

        /// <summary>
        /// Builds the wizard from a load-balancing wizard, taking its helpers, license path and
        /// Features table from it; SeedName and the OS flags are not set on this path.
        /// </summary>
        public InstallLormeVexServerCommerceWizard(InstallLormeVexServerCommerceLoadBalancingWizard wizard, string scriptPath)
            : base(scriptPath)
        {
            Database = wizard.Database;
            Site = wizard.Site;
            CommerceManagerDatabase = wizard.CommerceDatabase;
            CommerceManagerSite = wizard.CommerceManagerSite;
            LicenseFilePath = wizard.LicenseFilePath;
            Features = wizard.Features;
        }

        #region Helper Methods

        void SiteControl_ApplicationNameChanged(object sender, EventArgs e)
        {
            var createWebSiteControl = sender as CreateWebSiteControl;
            if (createWebSiteControl != null)
            {
                // The seed candidate is the plain concatenation of the site and application names,
                // e.g. "Shop" and "Manager" give "ShopManager". Both handlers do the same, so a
                // change to either name recomputes it.
                string probableSeedName = createWebSiteControl.SiteName + createWebSiteControl.ApplicationName;
                SeedNameUpdated(probableSeedName);
            }
        }

        void SiteControl_SiteNameChanged(object sender, EventArgs e)
        {
            var createWebSiteControl = sender as CreateWebSiteControl;
            if (createWebSiteControl != null)
            {
                string probableSeedName = createWebSiteControl.SiteName + createWebSiteControl.ApplicationName;
                SeedNameUpdated(probableSeedName);
            }
        }

        #endregion

        /// <summary>
        /// The helpers' pages exist before ReorderSteps runs. The folder page is added only after
        /// the reorder and ends up last in Pages.
        /// </summary>
        protected override void PreShow()
        {
            base.PreShow();

            // ListenCheckBoxesEvent finds the feature page by type, so hooking it before the
            // reorder still works.
            ListenCheckBoxesEvent();

            // Create page and subpages
            _managerSiteWizardHelper.PreShow();

            _managerDatabaseHelper.PreShow();

            // These handlers end in SeedNameUpdated, which writes to
            // _managerSharedProgramPathControl; that control is only created at the end of this
            // method.
            _managerSiteWizardHelper.SiteControl.SiteNameChanged+=SiteControl_SiteNameChanged;
            _managerSiteWizardHelper.SiteControl.ApplicationNameChanged+=SiteControl_ApplicationNameChanged;
            // The manager site page cannot choose an existing application and does not use app
            // pools.
            _managerSiteWizardHelper.SiteControl.AllowSelectExistingApplication = false;
            _managerSiteWizardHelper.SiteControl.UseAppPools = false;

            // The product login must use SQL authentication, while an existing database and an
            // existing login may be picked.
            _managerDatabaseHelper.SqlServerControl.AllowUseWindowsAuthenticationForProduct = false;
            _managerDatabaseHelper.SqlServerControl.ProductUseWindowsAuthentication = false;
            _managerDatabaseHelper.SqlServerControl.AllowSelectExistingDatabase = true;
            _managerDatabaseHelper.SqlServerControl.AllowSelectExistingLoginForProduct = true;
            _managerDatabaseHelper.SqlServerControl.ProductName = Resources.CommerceManagerProductName;

            //Set customized Site list text for commerce manager
            Control sitePageGroupBox = _managerSiteWizardHelper.SiteControl.Controls["SiteGroupBox"];
            if (sitePageGroupBox != null)
            {
                sitePageGroupBox.Text =  Resources.CommerceManagerSiteGroupBoxName;
            }

            //Change the order of steps. 
            ReorderSteps();

            // The folder page is tied to the site control and starts at the helper's current
            // external files path. SeedNameUpdated keeps the two in step, and PostShow copies the
            // path back.
            _managerSharedProgramPathControl = new FolderPathControl(this, _managerSiteWizardHelper.SiteControl)
                                                   {
                                                       FolderDisplayName = Resources.CommerceManagerSharedFilesDisplayName,
                                                       Path = _managerSiteWizardHelper.ExternalFilesPath
                                                   };

            Pages.Add(_managerSharedProgramPathControl);
        }

        /// <summary>
        /// Moves steps 2 and 3 in front of steps 0 and 1, so [A, B, C, D, E] becomes [C, D, A, B,
        /// E]. It then removes the feature and site selection pages when their skip flags are set.
        /// </summary>
        private void ReorderSteps()
        {
            // With fewer than four pages the index reads below would be out of range, so the
            // method throws instead.
            if (Pages.Count < 4)
            {
                throw new Exception("Install commerce wizard must have more than 4 steps.");
            }

            var step0 = Pages[0];
            var step1 = Pages[1];
            var step2 = Pages[2];
            var step3 = Pages[3];

            Pages[0] = step2;
            Pages[1] = step3;
            Pages[2] = step0;
            Pages[3] = step1;

            // OfType finds the page wherever the swap moved it.
            if (SkipFeaturesSelection)
            {
                var featureSelectionControl = Pages.OfType<ModuleFeatureSelectionControl>().FirstOrDefault();
                Pages.Remove(featureSelectionControl);
            }

            if (SkipApplicationSelection)
            {

                var selectSiteControl = Pages.OfType<SelectSiteControl>().FirstOrDefault();
                Pages.Remove(selectSiteControl);
            }
        }

        /// <summary>
        /// Reads the page's FeatureSelectorListBox field by reflection, public or not, and
        /// subscribes to its ItemCheck event. Nothing is subscribed when the page is absent or the
        /// field holds no CheckedListBox; the field itself must exist on the control's runtime
        /// type.
        /// </summary>
        private void ListenCheckBoxesEvent()
        {
            // Below we are getting check list box event so we can select/deselect that listbox and disable appliction selection and feature selection
            var moduleFeatureSelectionControl = Pages.OfType<ModuleFeatureSelectionControl>().FirstOrDefault();
            if (moduleFeatureSelectionControl == null)
                return;

            Type moduleFeatureSelectionControlType = moduleFeatureSelectionControl.GetType();
            FieldInfo featureListBoxControl = moduleFeatureSelectionControlType.GetField("FeatureSelectorListBox", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            CheckedListBox featuresListBox = featureListBoxControl.GetValue(moduleFeatureSelectionControl) as CheckedListBox;

            if (featuresListBox != null)
            {
                featuresListBox.ItemCheck += FeatureListBoxOnCheckFeature;
            }
            
        }

        /// <summary>
        /// ItemCheck fires before the state changes, so e.NewValue is the state about to be
        /// applied, and assigning it overrides the user's click.
        /// </summary>
        private void FeatureListBoxOnCheckFeature(object sender, ItemCheckEventArgs e)
        {
            // Below we get all selected items and hide/show steps control based on it.
            var featuresListBox = sender as CheckedListBox;
            
            if (featuresListBox == null)
            {
                return;
            }

            var item = featuresListBox.Items[e.Index] as InstallationFeature;
            if (item != null && item.ID.Equals("core"))
            {
                // Forces the core feature back to checked, so it can never be cleared.
                e.NewValue=CheckState.Checked;
            }

            if (item != null && item.ID.Equals("installMediachaseFramework"))
            {
                // Keeps InstallCommerceManager in step with the box; OnStepChanging and
                // BeforeShowSummary read it.
                InstallCommerceManager = e.NewValue == CheckState.Checked; 
            }

        }

        /// <summary>
        /// Acts only when moving to the third- or second-to-last page, e.g. index 5 or 6 when there
        /// are 8 pages. For those it asks the base class and also skips when the manager is not
        /// being installed; for every other step the base method is not called.
        /// </summary>
        public override void OnStepChanging(UserControl currentStep, int currentStepIndex, UserControl nextStep, int nextStepIndex, ref bool skipNextStep)
        {
            if (nextStepIndex == Pages.Count - 2 || nextStepIndex == Pages.Count -3)
            {
                base.OnStepChanging(currentStep, currentStepIndex, nextStep, nextStepIndex, ref skipNextStep);

                //if commerce manager is not enabled the two steps wont be shown
                skipNextStep = skipNextStep | !InstallCommerceManager;
            }
        }

        protected override void PostShow()
        {
            // When feature selection is skipped, Features is saved as a shallow Hashtable clone
            // before base.PostShow and put back afterwards, so anything base.PostShow writes to
            // the table is discarded.
            if (SkipFeaturesSelection)
            {
                var bovariantFeatures = Features.Clone() as Hashtable;

                base.PostShow();

                Features = bovariantFeatures;
            }
            else
            {
                base.PostShow();
            }

            // The helper's PostShow runs after the base, and then the folder page's path replaces
            // the helper's ExternalFilesPath.
            _managerSiteWizardHelper.PostShow();
            _managerSiteWizardHelper.ExternalFilesPath = _managerSharedProgramPathControl.Path;

            // The control's Windows-authentication choice is copied into the helper before its
            // PostShow; PreShow set this choice to false and disabled changing it.
            _managerDatabaseHelper.ProductUseWindowsAuthentication = _managerDatabaseHelper.SqlServerControl.ProductUseWindowsAuthentication;
            _managerDatabaseHelper.PostShow();
        }

        /// <summary>
        /// Called from the site-name handlers; it needs PreShow to have created the folder page, or
        /// the assignment meets a null reference.
        /// </summary>
        protected override void SeedNameUpdated(string newSeedName)
        {
            base.SeedNameUpdated(newSeedName);
            _managerSharedProgramPathControl.Path = _managerSiteWizardHelper.ExternalFilesPath;
        }

        /// <summary>
        /// Merges the site and database helpers' unique-name entries into one list, so names are
        /// made unique across both at once, and then makes the default host port unique. The base
        /// implementation is not called.
        /// </summary>
        protected override void MakeValuesUnique()
        {
            var uniqueNameEntries = _managerSiteWizardHelper.UniqueNameEntries;
            uniqueNameEntries.AddRange(_managerDatabaseHelper.UniqueNameEntries);

            UniqueNaming.MakeNamesUnique(uniqueNameEntries);

            _managerSiteWizardHelper.MakeDefaultHostPortUnique();
        }

        public override void BeforeShowSummary(Dictionary<string, List<SummaryItem>> categorizedSummaryItems)
        {
            base.BeforeShowSummary(categorizedSummaryItems);

            // After the base builds the summary, every item named ExternalFilesPath in any
            // category gets the manager shared-files label.
            foreach (var item in categorizedSummaryItems.Values.SelectMany(itemList => itemList.Where(item => item.ItemName.Equals("ExternalFilesPath"))))
            {
                item.Description = Resources.CommerceManagerSharedFilesDisplayName;
            }

            //Installation will skip Commerce Manager if unchecked on feature page
            if (!InstallCommerceManager)
            {
                // The "Site Settings" category must exist, because the dictionary indexer throws
                // KeyNotFoundException otherwise; each value in it is blanked.
                foreach (var item in categorizedSummaryItems["Site Settings"])
                {
                    item.Value = string.Empty;
                }
            }
        }

        // ReSharper restore InconsistentNaming
        #region Utility Methods for Unattended Installation

        public string EcfConnectionString
        {
            get
            {
                // Builds the application's own connection string from the product login, while
                // ServerConnectionString uses the installer login.
                var builder = new SqlConnectionStringBuilder();
                builder.DataSource = CommerceManagerDatabase.DatabaseServerName;
                // The port is appended only when it differs from the default: server "SQL01" with
                // port 1500 gives Data Source "SQL01,1500", and the default port leaves plain
                // "SQL01".
                if (CommerceManagerDatabase.DatabaseServerPort != SqlServerConnectionFactory.DefaultSQLServerPort)
                    builder.DataSource += "," + CommerceManagerDatabase.DatabaseServerPort;
                builder.ConnectTimeout = 10;
                builder.InitialCatalog = CommerceManagerDatabase.DatabaseName;

                if (CommerceManagerDatabase.ProductUseWindowsAuthentication)
                {
                    builder.IntegratedSecurity = true;
                }
                else
                {
                    builder.IntegratedSecurity = false;
                    builder.UserID = CommerceManagerDatabase.ProductDatabaseLoginName;
                    builder.Password = CommerceManagerDatabase.ProductDatabaseLoginPassword;
                }

                // Tags the connection with the manager site name as its Application Name.
                builder.ApplicationName = CommerceManagerSite.SiteName;

                return builder.ToString();
            }
        }

        /// <summary>
        /// Estabilish connection string for Server that does not include the database name - needed for creating a database through DAL.
        /// </summary>
        /// <value>The server connection string.</value>
        public string ServerConnectionString
        {
            get
            {
                SqlServerConnectionFactory factory = new SqlServerConnectionFactory();
                factory.ServerName = CommerceManagerDatabase.DatabaseServerName;
                factory.ServerPort = CommerceManagerDatabase.DatabaseServerPort;
                factory.ConnectionTimeout = 10;

                //Only matters for application connection
                factory.DatabaseName = CommerceManagerDatabase.DatabaseName;

                // Credentials come from the installer login fields, not the product login used by
                // EcfConnectionString.
                if (CommerceManagerDatabase.InstallerUseWindowsAuthentication)
                {
                    factory.UseWindowsAuthentication = true;
                }
                else
                {
                    factory.UseWindowsAuthentication = false;
                    factory.SQLServerLoginName = CommerceManagerDatabase.InstallerDatabaseLoginName;
                    factory.SQLServerLoginPassword = CommerceManagerDatabase.InstallerDatabaseLoginPassword;
                }

                return factory.ConnectionString;
            }
        }

        /// <summary>
        /// Run the install script as a process
        /// </summary>
        public void SetupDatabaseLogin(string userLoginConStr, string serverLoginConStr, string appName, string setUpDir)
        {
            // Both strings are parsed only to read their parts. The database string supplies the
            // server and database names, and the server string decides which argument form
            // setup.bat gets.
            var databaseConnBuilder = new SqlConnectionStringBuilder(userLoginConStr);
            var serverConnBuilder = new SqlConnectionStringBuilder(serverLoginConStr);

            string arguments;
            // With Windows authentication the first two arguments are empty quoted strings, e.g.
            // "" "" "SQL01" "Shop", followed by the placeholder name, its password and the quoted
            // app name. Otherwise the server login's user ID and password take those first two
            // places, unquoted.
            if (serverConnBuilder.IntegratedSecurity) //Win Authentication
            {
                arguments = string.Format("\"\" \"\" \"{0}\" \"{1}\" {2} {3} \"{4}\"",
                    databaseConnBuilder.DataSource,
                    databaseConnBuilder.InitialCatalog,
                    PlaceHolderDbo,
					PlaceHolderDboPassword,
                    appName);
            }
            else
            {
                arguments = string.Format("{0} {1} \"{2}\" \"{3}\" {4} {5} \"{6}\"",
                    serverConnBuilder.UserID,
                    serverConnBuilder.Password,
                    databaseConnBuilder.DataSource,
                    databaseConnBuilder.InitialCatalog,
                    PlaceHolderDbo,
					PlaceHolderDboPassword,
                    appName);
            }

            // Output and error are redirected, with no shell and no window, so they can be checked
            // below.
            var proc = new Process
            {
                StartInfo =
                    {
                        FileName = Path.Combine(setUpDir, "setup.bat"),
                        WorkingDirectory = setUpDir,
                        Arguments = arguments,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    }
            };

            proc.Start();
            string errorText = null;
            // Standard error is drained on its own thread while standard output is read here, so
            // neither pipe can fill up and block the script.
            var errorReader = new System.Threading.Thread(() => errorText = proc.StandardError.ReadToEnd());
            errorReader.Start();
            var output = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit();

            // if dbo name uses password, don't treat as an error, but continue to premissions script
            if ((output.Contains("Password validation failed") || output.Contains("not a valid login") || output.Contains("does not exist"))
                && !output.Contains("'sa'"))
                return;

            // Waits for the error reader so that errorText is complete before it is checked.
            errorReader.Join();
            var error = errorText;
            proc.WaitForExit();

            // Any text on standard error fails the setup here, before any ownership changes.
            if (error.Length > 0)
                throw new Exception(error);

            // Script ran ok, change dbo user (could also have used Process and cmd line sqlcmd, 
            // but have a SqlConnection open for adding RolePermissions anyway)
            var dboUser = SetDboToUse(databaseConnBuilder.DataSource);
            // Gives the chosen Windows identity a login, a database user and db_owner membership
            // before the placeholder owner is removed.
            AddWinAuthDbo(databaseConnBuilder.DataSource, databaseConnBuilder.InitialCatalog, dboUser, setUpDir);
            // Only in the 32-bit version 5.2 case does NETWORK SERVICE also get owner access.
            if (_isIIS6)
            {
                AddWinAuthDbo(databaseConnBuilder.DataSource, databaseConnBuilder.InitialCatalog, "NT AUTHORITY\\NETWORK SERVICE", setUpDir);
            }
            // Removes the temporary placeholder last, after the Windows owner exists.
            CleanUpDbSetup(databaseConnBuilder, setUpDir);
            return;
        }

        /// <summary>
        /// Remove db_owner login user.
        /// </summary>
        /// <param name="connBuilder"></param>
        /// <param name="setupDir"></param>
        private void CleanUpDbSetup(SqlConnectionStringBuilder connBuilder, string setupDir)
        {
            // Three statements run in this order, each in its own sqlcmd process: drop the
            // placeholder from db_owner, drop its database user, then drop its server login.
            var queries = new string[] { string.Format("-Q \"EXEC sp_droprolemember 'db_owner', [{0}]\"", PlaceHolderDbo),
                                         string.Format("-Q \"DROP USER [{0}]\"", PlaceHolderDbo),
                                         string.Format("-Q \"DROP LOGIN [{0}]\"", PlaceHolderDbo)};
            for (var i = 0; i < queries.Length; i++)
            {
                // No -U is passed, so sqlcmd connects as the Windows identity of the installer
                // process. The output is read and ignored, so a failing statement does not stop
                // the loop.
                var proc = new Process { StartInfo = { FileName = ("sqlcmd"), WorkingDirectory = setupDir } };
                proc.StartInfo.Arguments += string.Format("-S \"{0}\" -d \"{1}\" ", connBuilder.DataSource, connBuilder.InitialCatalog);
                proc.StartInfo.Arguments += queries[i];
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                proc.WaitForExit();
                proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                proc.StandardError.ReadToEnd();
                proc.WaitForExit();

                // Revert ownership for FullTextCatalog, Certificate, SymmetricKey
                if (i == 0)
                {
                    // Runs after the role membership is dropped and before DROP USER, handing over
                    // everything the placeholder owns, since SQL Server will not drop a user that
                    // still owns a role or other securable.
                    using (var conn = new SqlConnection(connBuilder.ConnectionString))
                    {
                        try
                        {
                            // Lists the roles owned by the placeholder user by joining database
                            // principals on owning_principal_id.
                            var query79000 = "select dp2.name as role, dp1.name as owner from sys.database_principals as dp1 inner join sys.database_principals as dp2 on dp1.principal_id = dp2.owning_principal_id where dp1.name = " + string.Format("'{0}'", PlaceHolderDbo);
                            var dboUser = SetDboToUse(connBuilder.DataSource);

                            conn.Open();

                            var datas = new DataSet();
                            // The adapter opens its own connection from the same string; conn
                            // carries the ALTER statements.
                            new SqlDataAdapter(query79000, conn.ConnectionString).Fill(datas);

                            var command = new SqlCommand(string.Empty, conn);
                            foreach (DataRow row in datas.Tables[0].Rows)
                            {
                                // Each owned role goes to the Windows user chosen by SetDboToUse.
                                // Closing brackets are doubled for bracket quoting, so a role
                                // named a]b is written as [a]]b].
                                command.CommandText = string.Format("ALTER AUTHORIZATION ON ROLE::[{0}] TO [{1}]", row["role"].ToString().Replace("]", "]]"), dboUser.Replace("]", "]]"));
                                command.ExecuteNonQuery();
                            }

                            // The full-text catalog, certificate and symmetric key are given to
                            // dbo; the State checks reopen the connection if it closed between
                            // statements.
                            var query80000 = string.Format("ALTER AUTHORIZATION ON FULLTEXT CATALOG::[MetaDataFullTextQueriesCatalog] TO [dbo]");
                            command.CommandText = query80000;
                            if (conn.State == ConnectionState.Closed)
                            {
                                conn.Open();
                            }
                            command.ExecuteNonQuery();

                            query80000 = string.Format("ALTER AUTHORIZATION ON CERTIFICATE::[Mediachase_ECF50_MDP] TO [dbo]");
                            command.CommandText = query80000;
                            if (conn.State == ConnectionState.Closed)
                            {
                                conn.Open();
                            }
                            command.ExecuteNonQuery();

                            query80000 = string.Format("ALTER AUTHORIZATION ON SYMMETRIC KEY::[Mediachase_ECF50_MDP_Key] TO [dbo]");
                            command.CommandText = query80000;
                            if (conn.State == ConnectionState.Closed)
                            {
                                conn.Open();
                            }
                            command.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // An error is written to the console and the rest of this block is
                            // skipped, but the loop still goes on to DROP USER and DROP LOGIN.
                            Console.WriteLine(ex.Message);
                        }
                        finally
                        {
                            conn.Close();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Create a Windows Authenicated dboUser
        /// </summary>
        /// <param name="databaseServer">Name of the server housing the database</param>
        /// <param name="databaseName">Name of the database to create the dboUser for</param>
        /// <param name="dboUser">Login for the Windows Authenicated dboUser</param>
        /// <param name="setupDir">The installation directory for setup from the LormeVexServer box</param>
        private void AddWinAuthDbo(string databaseServer, string databaseName, string dboUser, string setupDir)
        {
            // Doubles closing brackets for the bracketed name: IIS APPPOOL\Shop stays as it is,
            // while a]b becomes a]]b.
            var quotedDboUser = dboUser.Replace("]", "]]");
            // Creates the Windows login, then the database user for it, then adds that user to
            // db_owner, one sqlcmd process each.
            string[] queries = new string[] { string.Format("-Q \"CREATE LOGIN [{0}] FROM WINDOWS\"", quotedDboUser),
                                         string.Format("-Q \"CREATE USER [{0}] FOR LOGIN [{0}]\"", quotedDboUser),
                                         string.Format("-Q \"EXEC sp_addrolemember 'db_owner', [{0}]\"", quotedDboUser)};
            foreach (var query in queries)
            {
                var proc = new Process { StartInfo = { FileName = ("sqlcmd"), WorkingDirectory = setupDir } };

                proc.StartInfo.Arguments += string.Format("-S \"{0}\" -d \"{1}\" ", databaseServer, databaseName);
                proc.StartInfo.Arguments += query;
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                proc.WaitForExit();
                // Empty output counts as success. Output holding the "already exists" message for
                // the unescaped name lets the next statement run, and any other output ends the
                // loop.
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();

                // Avoid errors when the user already exists, but continue with the next query.
                // Don't treat this as an error
                if (!string.IsNullOrEmpty(output) &&
                    !output.Contains(string.Format("The server principal '{0}' already exists.", dboUser)))
                    break;

                proc.StandardError.ReadToEnd();
                proc.WaitForExit();
            }
        }

        /// <summary>
        /// Read by SetDboToUse when the server is local; it must name an existing IIS site before
        /// SetupDatabaseLogin runs.
        /// </summary>
        public string SelectedSiteName { get; set; }
        /// <summary>
        /// Select a dbo name to use for windows authenicated User.
        /// </summary>
        /// <param name="serverName"></param>
        /// <returns></returns>
        private string SetDboToUse(string serverName)
        {
            // A local server grants access to the web application's own identity.
            if (serverName.Equals("(local)", StringComparison.OrdinalIgnoreCase) ||
                serverName.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
                serverName.StartsWith(Environment.MachineName + "\\", StringComparison.OrdinalIgnoreCase) ||
                serverName.Equals(".") ||
                serverName.StartsWith(".\\"))
            {
                // Local means "(local)", ".", ".\INSTANCE", the machine name or
                // "MACHINE\INSTANCE". Any other name falls through to the domain computer account,
                // e.g. domain CORP and machine WEB1 give CORP\WEB1$.
                var serverManager = new ServerManager();
                // The site is looked up even when the _isIIS7 flag is off.
                Site currentSite = serverManager.Sites[SelectedSiteName];
                // Without the flag, the local ASP.NET account MACHINE\ASPNET is used.
                if (!_isIIS7)
                    return string.Format("{0}\\ASPNET", Environment.MachineName);
                // Uses the app pool of the site's first application, e.g. pool "ShopPool" gives
                // IIS APPPOOL\ShopPool.
                return String.Format("IIS APPPOOL\\{0}", currentSite.Applications[0].ApplicationPoolName);
            }

            //The below is owner for remoted SQL Database Server.
            return String.Format("{0}\\{1}$", Environment.UserDomainName, Environment.MachineName);
        }

        #endregion
    }

}

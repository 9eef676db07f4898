/*
 * Tests that run the shipped Search, Relate+ and Commerce PowerShell scripts through
 * WizardDriver.RunScript and act on the wizard each one shows. Each step lambda handles one wizard
 * page in turn, usually clicking Button2 to go on. Refusal tests read the page's error and click
 * Button3 to end the run early. Afterwards the tests check what the run left behind: the site
 * entry in applicationHost.config, copied assemblies, folders, web.config settings and rows in
 * SqlStandIn databases. Helpers build a CMS site to install onto, fill the SQL and mail pages, and
 * remove IIS sites in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using static LormeVexServer.Tests.WizardDriver;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The Search, Relate+ and Commerce wizards, each shown by a script of its shipped product root
    /// and driven here as a user clicks through them, the install each leads to, and the rules of
    /// their pages.
    /// </summary>
    public class SearchRelateCommerceTests
    {
        /// <summary>
        /// Every product path is rooted in the deployment folder; Search and RelatePlus are folders
        /// that tests later join with a script name, while Commerce names the script file itself.
        /// </summary>
        private static readonly string Products = Path.Combine(DeploymentCenter.Folder, "Products");
        private static readonly string Search = Path.Combine(Products, "Search/6.0.0.0/Site");
        private static readonly string RelatePlus = Path.Combine(Products, "RelatePlus/6.0.0.0");
        private static readonly string Commerce = Path.Combine(Products, "Commerce/6.0.0.0/Install/InstallCommerce.ps1");
        /// <summary>
        /// Expected messages are read from the installer's own resources, so the asserts follow the
        /// shipped wording rather than a copy of it.
        /// </summary>
        private static readonly ResourceManager InstallResources = new ResourceManager("LormeVexServer.Install.Properties.Resources", typeof(LormeVexServer.Install.UI.WizardBase).Assembly);
        /// <summary>
        /// The wizard assembly is loaded from the deployment folder when the class is first used;
        /// if that file is absent the static initializer throws, and every test in the class fails.
        /// </summary>
        private static readonly ResourceManager RelateResources = new ResourceManager("RelatePlus.Wizard.Properties.Resources", Assembly.LoadFrom(Path.Combine(DeploymentCenter.Folder, "RelatePlus.Wizard.dll")));

        #region Search

        /// <summary>
        /// Only Button2 is clicked, once per page, so every page keeps its default values; the
        /// asserts therefore check the defaults the script derives.
        /// </summary>
        [Fact]
        public void NewSearchSiteIsCreatedWithItsIndexingServiceAndIndexFolder()
        {
            string sites = Scratch.NewFolder();
            // A name like "search" plus the first eight hex digits of a new Guid, for example
            // "search3f2a9c1e", so repeated runs don't meet an earlier site of the same name.
            string name = "search" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                // The parameters are passed as name/value pairs; RunScript returns null when the
                // run succeeded, otherwise the text the progress window showed.
                string error = RunScript(Path.Combine(Search, "NewSite.ps1"), new[] { "siteName", name, "sitesPath", sites, "port", Port() },
                    wizard => Click(wizard, "Button2"),
                    wizard => Click(wizard, "Button2"),
                    wizard => Click(wizard, "Button2"));

                Assert.Null(error);
                // The default index folder is sitesPath\Indexes\siteName, because the index page
                // was left untouched.
                string index = Path.Combine(sites, "Indexes", name);
                Assert.NotNull(SiteNode(name));
                Assert.True(File.Exists(Path.Combine(sites, name, "bin/LormeVexServer.Search.IndexingService.dll")));
                Assert.True(Directory.Exists(index));
                XmlDocument config = new XmlDocument();
                config.Load(Path.Combine(sites, name, "web.config"));
                // The web.config setting must name exactly the folder that was created, not just
                // any path.
                Assert.Equal(index, config.SelectSingleNode("/configuration/appSettings/add[@key='searchIndexDirectory']/@value").Value);
            }
            finally
            {
                // Runs even when an assert fails, so the IIS site and its pool don't outlive the
                // test; the scratch folders are left in place.
                RemoveSite(name);
            }
        }

        [Fact]
        public void AnIndexFolderInsideTheNewSiteIsRefused()
        {
            string sites = Scratch.NewFolder();
            string message = null;

            // The run is ended on the second page, so its result is not needed and no site exists
            // to remove.
            RunScript(Path.Combine(Search, "NewSite.ps1"), new[] { "siteName", "searchInside", "sitesPath", sites, "port", Port() },
                wizard => Click(wizard, "Button2"),
                wizard =>
                {
                    // An index path inside the folder the new site would get, which the page must
                    // refuse.
                    Find(wizard, "PathTextBox").Text = Path.Combine(sites, "searchInside", "index");
                    Click(wizard, "Button2");
                    // The error is read before Button3 closes the wizard and its controls go away.
                    message = Error(wizard, "PathTextBox");
                    Click(wizard, "Button3");
                });

            // The expected text is the resource format with the site name filled in.
            Assert.Equal(string.Format(InstallResources.GetString("PathUnderSitePathFormat"), "searchInside"), message);
            // Proves the refusal came before anything was written to disk.
            Assert.False(Directory.Exists(Path.Combine(sites, "searchInside")));
        }

        [Fact]
        public void SearchIsInstalledOnAnExistingSite()
        {
            string folder;
            string name = NewCmsSite(out folder);
            // The index folder doesn't exist yet and lies outside the site, so the asserts show
            // that the install created it where it was told to.
            string index = Path.Combine(Scratch.NewFolder(), "index");
            try
            {
                // SelectSite.ps1 takes no parameters; the site is chosen in the wizard's tree on
                // the first page instead.
                string error = RunScript(Path.Combine(Search, "SelectSite.ps1"), new string[0],
                    wizard => { SelectSite(wizard, name); Click(wizard, "Button2"); },
                    wizard =>
                    {
                        Find(wizard, "PathTextBox").Text = index;
                        Click(wizard, "Button2");
                    },
                    wizard => Click(wizard, "Button2"));

                Assert.Null(error);
                Assert.True(File.Exists(Path.Combine(folder, "bin/LormeVexServer.Search.IndexingService.dll")));
                Assert.True(Directory.Exists(index));
                XmlDocument config = new XmlDocument();
                config.Load(Path.Combine(folder, "web.config"));
                Assert.Equal(index, config.SelectSingleNode("/configuration/appSettings/add[@key='searchIndexDirectory']/@value").Value);
            }
            finally
            {
                RemoveSite(name);
            }
        }

        [Fact]
        public void SearchSiteIsUpgradedWithThisVersionsIndexingService()
        {
            string folder;
            string name = NewCmsSite(out folder);
            string service = Path.Combine(folder, "bin/LormeVexServer.Search.IndexingService.dll");
            // Seeding the site with the indexing service makes it count as a Search site that can
            // be upgraded.
            File.Copy(Path.Combine(DeploymentCenter.Folder, "LormeVexServer.Search.IndexingService.dll"), service);
            // NewCmsSite adds the CMS engine assembly; removing it here sets this test apart from
            // the refusal test below, which keeps it and has its upgrade refused.
            File.Delete(Path.Combine(folder, "bin/LormeVexServer.dll"));
            // An old write time, so that any rewrite of the file by the upgrade shows as a later
            // year.
            File.SetLastWriteTime(service, new DateTime(2001, 1, 1));
            try
            {
                string error = RunScript(Path.Combine(Search, "UpgradeSite.ps1"), new string[0],
                    wizard => { SelectSite(wizard, name); Click(wizard, "Button2"); },
                    wizard => Click(wizard, "Button2"));

                Assert.Null(error);
                // A later year means the upgrade replaced the seeded assembly.
                Assert.True(File.GetLastWriteTime(service).Year > 2001);
            }
            finally
            {
                RemoveSite(name);
            }
        }

        [Fact]
        public void UpgradeIsRefusedForASiteWhoseOlderCmsRunsOnTheVersion2Runtime()
        {
            string folder;
            string name = NewCmsSite(out folder);
            File.Copy(Path.Combine(DeploymentCenter.Folder, "LormeVexServer.Search.IndexingService.dll"), Path.Combine(folder, "bin/LormeVexServer.Search.IndexingService.dll"));
            // Both values are captured inside the step and asserted only after the finally block,
            // so the site is removed before any assert can fail.
            string[] shown = null;
            bool stayed = false;
            try
            {
                RunScript(Path.Combine(Search, "UpgradeSite.ps1"), new string[0],
                    wizard =>
                    {
                        SelectSite(wizard, name);
                        // MessageBoxes.Answer returns what the box showed during the click,
                        // caption first and text second, as the asserts below read it.
                        shown = MessageBoxes.Answer(() => Click(wizard, "Button2"));
                        // The site tree still being visible means the wizard stayed on the site
                        // page instead of moving on.
                        stayed = Find(wizard, "webServerTreeView").Visible;
                        // Ends the run, since the wizard won't leave this page.
                        Click(wizard, "Button3");
                    });
            }
            finally
            {
                RemoveSite(name);
            }

            Assert.Equal("Warning", shown[0]);
            // The message lists the installed versions, starting with the CMS, after a line break.
            Assert.Contains("Versions installed:" + Environment.NewLine + "LormeVexServer CMS", shown[1]);
            Assert.True(stayed);
        }

        [Fact]
        public void LeavingTheUpgradeSitePageWithNoSiteChosenAsksForOne()
        {
            string[] shown = null;
            bool stayed = false;

            RunScript(Path.Combine(Search, "UpgradeSite.ps1"), new string[0],
                wizard =>
                {
                    // Button2 is clicked with no site selected in the tree.
                    shown = MessageBoxes.Answer(() => Click(wizard, "Button2"));
                    stayed = Find(wizard, "webServerTreeView").Visible;
                    Click(wizard, "Button3");
                });

            // Caption and message both come from resources, with the product's display name put
            // into the message format.
            Assert.Equal(new[] { InstallResources.GetString("ApplicationSelectionErrorCaption"), string.Format(InstallResources.GetString("ApplicationSelectionError"), "LormeVexServer Search") }, shown);
            Assert.True(stayed);
        }

        #endregion

        #region Relate+

        [Fact]
        public void NewRelatePlusSiteIsCreatedWithItsDatabaseAdministratorAndMailServer()
        {
            string sites = Scratch.NewFolder();
            string name = "relate" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Kept in a variable because the mail page's site URL has to use the same port as the
            // site.
            string port = Port();
            try
            {
                // Seven steps, one per page: site, SQL, two pages left at their defaults,
                // administrator password, mail, and summary.
                string error = RunScript(Path.Combine(RelatePlus, "Site/NewSite.ps1"), new[] { "siteName", name, "sitesPath", sites, "port", port },
                    wizard => Click(wizard, "Button2"),
                    wizard => FillSqlPage(wizard),
                    wizard => Click(wizard, "Button2"),
                    wizard => Click(wizard, "Button2"),
                    wizard =>
                    {
                        // The password and its confirmation must match, or the page stays put, as
                        // the refusal test shows.
                        Find(wizard, "txtDatabaseUserPassword").Text = "Admin!pass1";
                        Find(wizard, "txtDatabaseUserPasswordValidate").Text = "Admin!pass1";
                        Click(wizard, "Button2");
                    },
                    wizard =>
                    {
                        // FillMailPage doesn't click, so this step can switch to AUTH LOGIN and
                        // add an account before going on.
                        FillMailPage(wizard, "http://localhost:" + port + "/");
                        ((RadioButton)Find(wizard, "MailServerAuthLoginRadioButton")).Checked = true;
                        Find(wizard, "MailServerAccountTextBox").Text = "mailer";
                        Find(wizard, "MailServerPasswordTextBox").Text = "secret";
                        Click(wizard, "Button2");
                    },
                    wizard => Click(wizard, "Button2"));

                Assert.Null(error);
                Assert.NotNull(SiteNode(name));
                Assert.True(File.Exists(Path.Combine(sites, name, "bin/LormeVexServer.dll")));
                Assert.True(File.Exists(Path.Combine(sites, name, "bin/LormeVexServer.Community.dll")));
                Assert.True(Directory.Exists(Path.Combine(sites, "VPP", name)));
                XmlDocument config = new XmlDocument();
                config.Load(Path.Combine(sites, name, "web.config"));
                XmlNode smtp = config.SelectSingleNode("/configuration/system.net/mailSettings/smtp");
                // The sender comes from the smtp element and the rest from its first child, so the
                // order of these five values has to match the two arrays.
                Assert.Equal(new[] { "news@mail.test", "mail.test", "25", "mailer", "secret" },
                    new[] { smtp.Attributes["from"].Value, smtp.FirstChild.Attributes["host"].Value, smtp.FirstChild.Attributes["port"].Value, smtp.FirstChild.Attributes["userName"].Value, smtp.FirstChild.Attributes["password"].Value });
                // The administrator account is named after the site plus "Admin", and it must be
                // the only user.
                Assert.Equal(new[] { name + "Admin" }, SqlStandIn.Query(name, "SELECT strUserName FROM tblLormeVexServerCommonUser"));
                // Page type rows show that the CMS schema was installed into the database named
                // after the site.
                Assert.NotEmpty(SqlStandIn.Query(name, "SELECT Name FROM tblPageType"));
            }
            finally
            {
                RemoveSite(name);
            }
        }

        [Fact]
        public void AdministratorAndMailPagesRefuseWhatTheirFieldsDoNotAllow()
        {
            string sites = Scratch.NewFolder();
            string passwords = null;
            string[] mail = null;

            // This site is never created because the run is ended on the mail page, so there is no
            // finally to clean up.
            RunScript(Path.Combine(RelatePlus, "Site/NewSite.ps1"), new[] { "siteName", "relateRefused", "sitesPath", sites, "port", Port() },
                wizard => Click(wizard, "Button2"),
                wizard => FillSqlPage(wizard),
                wizard => Click(wizard, "Button2"),
                wizard => Click(wizard, "Button2"),
                wizard =>
                {
                    Find(wizard, "txtDatabaseUserPassword").Text = "Admin!pass1";
                    // The confirmation differs by one character; it is then corrected so the
                    // wizard can reach the mail page.
                    Find(wizard, "txtDatabaseUserPasswordValidate").Text = "Admin!pass2";
                    Click(wizard, "Button2");
                    passwords = Error(wizard, "txtDatabaseUserPasswordValidate");
                    Find(wizard, "txtDatabaseUserPasswordValidate").Text = "Admin!pass1";
                    Click(wizard, "Button2");
                },
                wizard =>
                {
                    // FillMailPage sets valid values first; the next three lines overwrite only
                    // the fields under test.
                    FillMailPage(wizard, "http://localhost/");
                    Find(wizard, "MailServerAddressTextBox").Text = "smtp.example.com";
                    // A port field holding text rather than a number.
                    Find(wizard, "MailServerPortTextBox").Text = "smtp";
                    Find(wizard, "MailingFromEmailTextBox").Text = "news";
                    Click(wizard, "Button2");
                    // The editor address keeps FillMailPage's valid value, so its expected error
                    // is null; this shows the page marks only the bad fields.
                    mail = new[] { Error(wizard, "MailServerAddressTextBox"), Error(wizard, "MailServerPortTextBox"), Error(wizard, "MailingFromEmailTextBox"), Error(wizard, "EditorFromAddressTextBox") };
                    Click(wizard, "Button3");
                });

            Assert.Equal("Passwords not the same", passwords);
            Assert.Equal(new[] { "The mail server specified is not a valid IP address or DNS name.", "Value is not a valid port number.", RelateResources.GetString("InvalidEmailAddress"), null }, mail);
            // Cancelling before the summary means no database named after the site was created.
            Assert.Empty(SqlStandIn.Query("master", "SELECT name FROM sys.databases WHERE name = 'relateRefused'"));
        }

        /// <summary>
        /// NewSiteWithLicense.ps1 shows a wizard whose page list has a licence page and no modules
        /// page.
        /// </summary>
        [Fact]
        public void RelatePlusSiteWithTheOlderWizardIsCreatedWithoutAModulesPage()
        {
            string sites = Scratch.NewFolder();
            string name = "relatel" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string[] pages = null;
            string productLogin = null;
            try
            {
                string error = RunScript(Path.Combine(RelatePlus, "Site/NewSiteWithLicense.ps1"), new[] { "siteName", name, "sitesPath", sites, "port", Port() },
                    wizard =>
                    {
                        // Single throws unless exactly one InstallationPanel exists; its child
                        // controls, in order, give the page types.
                        pages = wizard.Controls.Find("InstallationPanel", true).Single().Controls.Cast<Control>().Select(c => c.GetType().Name).ToArray();
                        Click(wizard, "Button2");
                    },
                    wizard =>
                    {
                        // Read before FillSqlPage, because that helper clicks Button2 and leaves
                        // this page.
                        productLogin = Find(wizard, "ProductLoginGroupBox").Text;
                        FillSqlPage(wizard);
                    },
                    wizard => Click(wizard, "Button2"),
                    wizard => Click(wizard, "Button2"),
                    wizard =>
                    {
                        Find(wizard, "txtDatabaseUserPassword").Text = "Admin!pass1";
                        Find(wizard, "txtDatabaseUserPasswordValidate").Text = "Admin!pass1";
                        Click(wizard, "Button2");
                    },
                    wizard => Click(wizard, "Button2"));

                Assert.Null(error);
                // Six page types, which matches the six steps driven in this run.
                Assert.Equal(new[] { "CreateCMSWebSiteControl", "SqlServerControl", "FolderPathControl", "SelectRelateLicenseControl", "CommunityAdminCredentialsControl", "SummaryControl" }, pages);
                Assert.StartsWith("Enter the name of the user you want Relate+ to use", productLogin);
                Assert.NotNull(SiteNode(name));
                Assert.True(File.Exists(Path.Combine(sites, name, "bin/LormeVexServer.Community.dll")));
                Assert.Equal(new[] { name + "Admin" }, SqlStandIn.Query(name, "SELECT strUserName FROM tblLormeVexServerCommonUser"));
            }
            finally
            {
                RemoveSite(name);
            }
        }

        [Fact]
        public void TheRelatePlusLicencePageChecksBothTheRelatePlusAndTheCmsLicence()
        {
            string folder = Scratch.NewFolder();
            string relate = Path.Combine(folder, "relate.config");
            string cms = Path.Combine(folder, "cms.config");
            // Minimal licence files with only a product element; both are expected to fail the
            // format check.
            File.WriteAllText(relate, "<license><product name=\"LormeVexServerRelate+\" /></license>");
            File.WriteAllText(cms, "<license><product name=\"LormeVexServer\" /></license>");
            string[] errors = null;

            RunScript(Path.Combine(RelatePlus, "Site/NewSiteWithLicense.ps1"), new[] { "siteName", "relateLicence", "sitesPath", folder, "port", Port() },
                wizard => Click(wizard, "Button2"),
                wizard => FillSqlPage(wizard),
                wizard => Click(wizard, "Button2"),
                wizard =>
                {
                    Control page = Find(wizard, "SelectRelateLicenseControl");
                    Control cmsPage = page.Controls.Find("SelectCMSLicenseControl", true).Single();
                    // The CMS licence control contains a group box with the same name, so the
                    // parent name is what picks the Relate+ one.
                    Control relateBox = page.Controls.Find("LicenseFileGroupBox", true).First(c => c.Parent.Name == "FileSelectionFlowControl");
                    relateBox.Controls["LicenseFilePathTextBox"].Text = relate;
                    cmsPage.Controls.Find("LicenseFilePathTextBox", true).Single().Text = cms;
                    Click(wizard, "Button2");
                    // Collects the error on the Relate+ box, the error on the CMS control's
                    // parent, whether the licence page is still showing, and the optional-licence
                    // label text.
                    errors = new[] { Error(relateBox), Error(cmsPage.Parent), Find(wizard, "SelectRelateLicenseControl").Visible.ToString(), cmsPage.Controls.Find("OptionalLicenseInfoLabel", true).Single().Text };
                    Click(wizard, "Button3");
                });

            // Both files give the same format error, and the page stays visible, so one bad
            // licence is enough to block going on.
            Assert.Equal(new[] { RelateResources.GetString("InvalidLicenseFileFormat"), RelateResources.GetString("InvalidLicenseFileFormat"), "True", RelateResources.GetString("SelectingCMSLicenseOptional") }, errors);
        }

        [Fact]
        public void DeleteRelatePlusSiteListsOnlySitesWithBothCmsAndCommunityAndRemovesTheChosenOne()
        {
            string relateFolder, cmsFolder;
            string relate = NewCmsSite(out relateFolder);
            string cms = NewCmsSite(out cmsFolder);
            // Only this site gets the community assembly, so only it has both the CMS and the
            // community assemblies.
            File.Copy(Path.Combine(DeploymentCenter.Folder, "LormeVexServer.Community.dll"), Path.Combine(relateFolder, "bin/LormeVexServer.Community.dll"));
            string[] listed = null;
            try
            {
                string error = RunScript(Path.Combine(RelatePlus, "Site/DeleteSite.ps1"), new string[0],
                    wizard =>
                    {
                        TreeView sites = (TreeView)Find(wizard, "webServerTreeView");
                        // The children of the tree's first root are its sites; the list is
                        // narrowed to the two made here, because other sites may exist on the
                        // server.
                        listed = sites.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).Where(n => n == relate || n == cms).ToArray();
                        SelectSite(wizard, relate);
                        Click(wizard, "Button2");
                    },
                    wizard =>
                    {
                        ((CheckBox)Find(wizard, "DeleteApplicationFilesFolderCheckBox")).Checked = true;
                        Click(wizard, "Button2");
                    },
                    wizard => Click(wizard, "Button2"));

                Assert.Null(error);
                // The plain CMS site must not be offered for deletion.
                Assert.Equal(new[] { relate }, listed);
                Assert.Null(SiteNode(relate));
                Assert.False(Directory.Exists(relateFolder));
            }
            finally
            {
                // RemoveSite does nothing for a site that is already gone, so this is harmless
                // after a successful delete.
                RemoveSite(relate);
                RemoveSite(cms);
            }
        }

        [Fact]
        public void NewRelatePlusDatabaseHasTheCmsAndCommunityTablesAndTheProductsLogin()
        {
            string name = "relatedb" + Guid.NewGuid().ToString("N").Substring(0, 8);

            // Only two pages: the SQL page, which FillSqlPage leaves, and the final one.
            string error = RunScript(Path.Combine(RelatePlus, "Database/NewDatabase.ps1"), new[] { "databaseName", name },
                wizard => FillSqlPage(wizard),
                wizard => Click(wizard, "Button2"));

            Assert.Null(error);
            Assert.NotEmpty(SqlStandIn.Query(name, "SELECT Name FROM tblPageType"));
            // The community version setting shows that the community schema was added on top of
            // the CMS tables.
            Assert.Equal(new[] { "6.0.0.0" }, SqlStandIn.Query(name, "SELECT strValue FROM tblLormeVexServerCommonSetting WHERE strKey = 'LormeVexServerCommunity_version'"));
            // The product's login is named after the database plus "User", and the name is passed
            // as a query parameter.
            Assert.Equal(new[] { name + "User" }, SqlStandIn.Query("master", "SELECT name FROM sys.server_principals WHERE name = @p0", name + "User"));
        }

        #endregion

        #region Commerce

        [Fact]
        public void CommerceIsInstalledOnASiteWithItsDatabaseAndCommerceManager()
        {
            string folder;
            string site = NewCmsSite(out folder);
            string sites = Scratch.NewFolder();
            string manager = "manager" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string[] features = null;
            try
            {
                // Commerce takes the name for the manager site it creates; the CMS site to extend
                // is chosen in the wizard.
                string error = RunScript(Commerce, new[] { "managerSiteName", manager, "sitesPath", sites, "port", Port() },
                    wizard =>
                    {
                        CheckedListBox list = (CheckedListBox)Find(wizard, "FeatureSelectorListBox");
                        // Each feature is written as "text=checked", for example "Commerce=True",
                        // so the test can assert both the order and the defaults in one array.
                        features = list.Items.Cast<object>().Select(f => f + "=" + list.GetItemChecked(list.Items.IndexOf(f))).ToArray();
                        Click(wizard, "Button2");
                    },
                    wizard => { SelectSite(wizard, site); Click(wizard, "Button2"); },
                    wizard => FillSqlPage(wizard),
                    wizard => Click(wizard, "Button2"),
                    wizard => Click(wizard, "Button2"),
                    wizard => Click(wizard, "Button2"));

                Assert.Null(error);
                Assert.Equal(new[] { "Commerce=True", "Commerce Manager=True" }, features);
                Assert.NotNull(SiteNode(manager));
                // Shared files go under sitesPath\SharedFiles, in a folder named after the manager
                // site.
                Assert.True(Directory.Exists(Path.Combine(sites, "SharedFiles", manager)));
                XmlDocument config = new XmlDocument();
                config.Load(Path.Combine(folder, "web.config"));
                // The CMS site's connection string points at a database named after the manager
                // site.
                Assert.Contains("Initial Catalog=" + manager, config.SelectSingleNode("/configuration/connectionStrings/add[@name='EcfSqlConnection']/@connectionString").Value);
                Assert.Equal(new[] { manager + "User" }, SqlStandIn.Query("master", "SELECT name FROM sys.server_principals WHERE name = @p0", manager + "User"));
            }
            finally
            {
                RemoveSite(site);
                // The manager site is created by the run itself, so it is removed here too.
                RemoveSite(manager);
            }
        }

        [Fact]
        public void CommerceKeepsItsCoreFeatureAndRefusesADatabaseNameSqlServerDoesNotAllow()
        {
            string folder;
            string site = NewCmsSite(out folder);
            string sites = Scratch.NewFolder();
            bool core = false;
            string error = null;
            try
            {
                RunScript(Commerce, new[] { "managerSiteName", "managerRefused", "sitesPath", sites, "port", Port() },
                    wizard =>
                    {
                        CheckedListBox list = (CheckedListBox)Find(wizard, "FeatureSelectorListBox");
                        // Tries to uncheck the first feature; reading it back right away shows
                        // whether the list refused the change.
                        list.SetItemChecked(0, false);
                        core = list.GetItemChecked(0);
                        Click(wizard, "Button2");
                    },
                    wizard => { SelectSite(wizard, site); Click(wizard, "Button2"); },
                    wizard =>
                    {
                        Control page = Find(wizard, "SQLServerComboBox").Parent.Parent;
                        // The database name is set through the page's property before FillSqlPage
                        // clicks Button2, so the check runs on that click.
                        page.GetType().GetProperty("DatabaseName").SetValue(page, "shop-db");
                        FillSqlPage(wizard);
                        error = Error(wizard, "DatabaseNameComboBox");
                        // Ends the run; only the CMS site made by NewCmsSite has to be removed.
                        Click(wizard, "Button3");
                    });
            }
            finally
            {
                RemoveSite(site);
            }

            Assert.True(core);
            // The message names the character it refused.
            Assert.Equal("The database name contains characters that are not allowed: -", error);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Fills the SQL Server page with the stand-in's address and its sa login, and a password for
        /// the product's login, and goes on.
        /// </summary>
        private static void FillSqlPage(Form wizard)
        {
            // Through the page's properties, as leaving each field does.
            Control page = Find(wizard, "SQLServerComboBox").Parent.Parent;
            // GetProperty returns null for a name the page doesn't have, so a renamed property
            // makes this line throw and fails the test.
            page.GetType().GetProperty("SQLServerName").SetValue(page, "127.0.0.1");
            page.GetType().GetProperty("SQLServerPort").SetValue(page, SqlStandIn.Port);
            page.GetType().GetProperty("InstallerUseWindowsAuthentication").SetValue(page, false);
            page.GetType().GetProperty("InstallerLoginName").SetValue(page, "sa");
            page.GetType().GetProperty("InstallerLoginPassword").SetValue(page, SqlStandIn.Password);
            page.GetType().GetProperty("ProductLoginPassword").SetValue(page, "Pass!word123");
            // Leaves the SQL page, so callers don't click again for it.
            Click(wizard, "Button2");
        }

        /// <summary>
        /// Fills every mail field with values the page accepts but doesn't click, so callers can
        /// change fields and decide when to go on.
        /// </summary>
        private static void FillMailPage(Form wizard, string siteUrl)
        {
            Find(wizard, "MailServerAddressTextBox").Text = "mail.test";
            Find(wizard, "MailServerPortTextBox").Text = "25";
            Find(wizard, "WebSiteUrlTextBox").Text = siteUrl;
            Find(wizard, "EditorFromAddressTextBox").Text = "editor@mail.test";
            Find(wizard, "MailingFromNameTextBox").Text = "News";
            Find(wizard, "MailingFromEmailTextBox").Text = "news@mail.test";
        }

        private static string Port()
        {
            // A port from 30000 to 39999, as the string the scripts take.
            return new Random().Next(30000, 40000).ToString();
        }

        /// <summary>
        /// Creates a site with the CMS product's New Site action on a version 2.0 pool, and gives it
        /// the CMS engine's assembly, as an installed CMS site has.
        /// </summary>
        private static string NewCmsSite(out string folder)
        {
            // The same short-Guid naming as the tests use, with a "cms" prefix.
            string name = "cms" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Each site gets its own new scratch folder; the out parameter gives callers the path
            // to put files into.
            folder = Path.Combine(Scratch.NewFolder(), name);
            // The CMS script must exit with 0, or the test stops here before any wizard is shown.
            Assert.Equal(0, DeploymentCenter.Run(Path.Combine(Products, "CMS/6.0.0.0/Site/NewSite.ps1"), "-siteName", name, "-sitePath", folder, "-port", Port()));
            // Overwrite is on so the copy doesn't throw if the site folder already has this
            // assembly.
            File.Copy(Path.Combine(DeploymentCenter.Folder, "LormeVexServer.dll"), Path.Combine(folder, "bin/LormeVexServer.dll"), true);
            return name;
        }

        private static XmlNode SiteNode(string name)
        {
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(DeploymentCenter.Folder, "applicationHost.config"));
            // Reads the deployment folder's applicationHost.config and returns null when no site
            // of that name is listed.
            return config.SelectSingleNode("//sites/site[@name='" + name + "']");
        }

        private static void RemoveSite(string name)
        {
            // Works on IIS configuration through ServerManager, apart from SiteNode's reading of
            // the file.
            Microsoft.Web.Administration.ServerManager server = new Microsoft.Web.Administration.ServerManager();
            if (server.Sites[name] != null)
            {
                // The pool name is read before the site is removed, since it is reached through
                // the site's first application.
                string pool = server.Sites[name].Applications[0].ApplicationPoolName;
                server.Sites.Remove(server.Sites[name]);
                if (server.ApplicationPools[pool] != null)
                {
                    server.ApplicationPools.Remove(server.ApplicationPools[pool]);
                }
                // Nothing reaches the configuration until this commit.
                server.CommitChanges();
            }
        }

        /// <summary>
        /// One pacing setting, shared by every run in this class, with CloseSeconds set to 60.
        /// </summary>
        private static readonly WizardDriver.Pace Pace = new WizardDriver.Pace { CloseSeconds = 60 };

        /// <summary>
        /// Runs a shipped script with its parameters as the Deployment Center does, while the steps
        /// drive the wizard it shows. Returns null when the run succeeded, else what the progress
        /// window showed.
        /// </summary>
        private static string RunScript(string script, string[] parameters, params Action<Form>[] steps)
        {
            return WizardDriver.RunScript(script, parameters, Pace, null, steps);
        }

        #endregion
    }
}

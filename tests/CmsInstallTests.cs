using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using System.Xml;
using LormeVexServer.Install.Common;
using Microsoft.Win32;
using Xunit;
using static LormeVexServer.Tests.WizardDriver;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// A CMS site with its database, made once by the shipped New CMS Site action (its two wizards
    /// clicked through) while this CMS version is registered as its setup does, for the tests of
    /// the CMS install snap-in.
    /// </summary>
    public class CmsSite : IDisposable
    {
        public const string SqlServer = "127.0.0.1";
        public const string SqlPort = "14330";
        public const string SaPassword = "StandIn!Sa2008";

        public CmsSite()
        {
            // The eight hex characters keep the site apart from those of earlier runs. The same
            // name is also the database name that Connect opens.
            Name = "cms" + Guid.NewGuid().ToString("N").Substring(0, 8);
            SitesPath = Scratch.NewFolder();
            Path = System.IO.Path.Combine(SitesPath, Name);
            VersionPath = Scratch.NewFolder();
            // The version is registered only while New Site runs. The finally removes the key even
            // when the wizard fails, so no test after this one sees the version registered.
            using (RegistryKey version = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                version.SetValue("InstallPath", VersionPath);
            }
            try
            {
                // The outcome is kept rather than thrown, so the first test can assert it. The
                // steps answer the six wizard pages in turn.
                Error = CmsInstallTests.RunScript("NewSite.ps1", new[] { "siteName", Name, "sitesPath", SitesPath },
                    wizard =>
                    {
                        // This path is what the first test finds in web.config as "~/cmsui/" and
                        // in the built-in page types' file names.
                        Find(wizard, "UIPathTextBox").Text = "/cmsui/";
                        Click(wizard, "Button2");
                    },
                    wizard => Click(wizard, "Button2"),
                    wizard => Click(wizard, "Button2"),
                    wizard => Click(wizard, "Button2"),
                    wizard =>
                    {
                        FillInstallerLogin(wizard);
                        Find(wizard, "ProductSQLPasswordTextBox").Text = "Site!Pass1";
                        Click(wizard, "Button2");
                    },
                    wizard => Click(wizard, "Button2"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(ProductKey);
            }
        }

        public void Dispose()
        {
            // xUnit calls this once, after every test of the class has run on this one site.
            Sites.Remove(Name);
        }

        public string Name { get; private set; }
        public string SitesPath { get; private set; }
        public string Path { get; private set; }
        public string VersionPath { get; private set; }
        public string Error { get; private set; }

        private static string ProductKey
        {
            // Which of the two registry paths is used follows FrameworkDiscovery.IsFramework64.
            get { return (FrameworkDiscovery.IsFramework64 ? @"Software\Wow6432Node\LormeVexServer" : @"Software\LormeVexServer") + @"\CMS\6.0.0.0"; }
        }
    }

    /// <summary>
    /// The CMS install snap-in (021): its cmdlets and wizards, each run by a shipped script of the
    /// CMS product, the installers run inside a site's application domain, the licence page, and
    /// the data store upgrade (009).
    /// </summary>
    public class CmsInstallTests : IClassFixture<CmsSite>
    {
        internal static readonly string Scripts = Path.Combine(DeploymentCenter.Folder, "Products/CMS/6.0.0.0/CMS");
        private readonly CmsSite _site;

        public CmsInstallTests(CmsSite site)
        {
            _site = site;
        }

        [Fact]
        public void NewSiteMakesTheSiteAndItsDatabaseAndPointsTheBuiltInPageTypesAtTheUserInterface()
        {
            Assert.Null(_site.Error);
            XmlDocument webConfig = new XmlDocument();
            webConfig.Load(Path.Combine(_site.Path, "web.config"));
            XmlNamespaceManager ns = new XmlNamespaceManager(webConfig.NameTable);
            ns.AddNamespace("lv", "http://LormeVexServer.Configuration.LormeVexServerSection");
            Assert.Equal("~/cmsui/", webConfig.SelectSingleNode("//lv:siteSettings/@uiUrl", ns).Value);
            Assert.Equal(_site.VersionPath, webConfig.SelectSingleNode("//appSettings/add[@key='lormevexCMSInstallPath']/@value").Value);
            Assert.True(File.Exists(Path.Combine(_site.Path, "bin/LormeVexServer.dll")));
            Assert.Equal(new[] { "~/cmsui/edit/workspace.aspx", "~/cmsui/edit/wastebasketpage.aspx" },
                Query("SELECT Filename FROM tblPageType WHERE Name IN ('SysRoot', 'SysRecycleBin') ORDER BY pkID"));
        }

        [Fact]
        public void ListPagesFindsThePagesOfANameATypeAndALanguage()
        {
            // On a new site, page 1 holds the Recycle Bin (2) and Start (3). The tests below rely
            // on these ids.
            Assert.Equal(new[] { "2 Recycle Bin (SysRecycleBin, en) under 1" }, ListPages("-pageTypeName", "SysRecycleBin"));
            Assert.Equal(new[] { "3 Start (Standard page, en) under 1" }, ListPages("-pageName", "Start", "-pageTypeName", "Standard page"));
            // Name and type must both match; a language reads only the pages in it.
            Assert.Empty(ListPages("-pageName", "Start", "-pageTypeName", "SysRoot"));
            Assert.Empty(ListPages("-pageName", "Start", "-language", "sv"));
        }

        [Fact]
        public void ImportDataPutsThePackageUnderTheChosenPageOrNothingWhenAPageTypeIsMissing()
        {
            string package = Package("<page name='Branch' type='Standard page' language='de'><page name='Leaf' type='Standard page' /></page>");
            // Page 2 is the Recycle Bin, so the imported Branch must appear under 2.
            Assert.Equal(0, DeploymentCenter.Run(Path.Combine(Scripts, "ImportData.ps1"), "-siteName", _site.Name,
                "-importSource", package, "-destinationType", "ExplicitPage", "-destinationPage", "2"));
            string[] pages = ListPages("-language", "de");
            Assert.Equal(2, pages.Length);
            Assert.EndsWith("Branch (Standard page, de) under 2", pages[0]);
            // A line starts with the page's id, so Leaf's parent is read from the first field of
            // Branch's line.
            Assert.EndsWith("Leaf (Standard page, de) under " + pages[0].Split(' ')[0], pages[1]);

            string broken = Package("<page name='Kept out' type='Standard page' language='fr' /><page name='Odd' type='No such type' />");
            Assert.NotEqual(0, DeploymentCenter.Run(Path.Combine(Scripts, "ImportData.ps1"), "-siteName", _site.Name,
                "-importSource", broken, "-uiLevel", "2"));
            // One page of a missing type keeps the whole package out, including the page of a type
            // that exists.
            Assert.Empty(ListPages("-language", "fr"));
            // The run's log shows the importer's error, not one of a second rollback.
            string log = Directory.GetFiles(Path.Combine(DeploymentCenter.Folder, "Logs"), "* MelmeRen.exe.log").Single(f => File.ReadAllText(f).Contains(broken));
            Assert.Contains("The page type No such type of the page Odd does not exist", File.ReadAllText(log));
        }

        [Fact]
        public void InstallModuleImportsTheChosenFeaturesUnderTheStartPageOfTheChosenSite()
        {
            string error = RunScript("InstallModule.ps1", new string[0],
                wizard =>
                {
                    CheckedListBox features = (CheckedListBox)Find(wizard, "FeatureSelectorListBox");
                    // Only the second feature is ticked. News archive is looked for under Start
                    // (3), and About us must be absent.
                    features.SetItemChecked(0, false);
                    features.SetItemChecked(1, true);
                    Click(wizard, "Button2");
                },
                wizard => { SelectSite(wizard, _site.Name); Click(wizard, "Button2"); });

            Assert.Null(error);
            Assert.Single(ListPages("-pageName", "News archive"), p => p.EndsWith("under 3"));
            Assert.Empty(ListPages("-pageName", "About us"));
        }

        [Fact]
        public void InstallSearchMakesTheIndexFolderChosenForTheChosenSite()
        {
            string index = Path.Combine(Scratch.NewFolder(), "index");
            string error = RunScript("InstallSearch.ps1", new string[0],
                wizard => { SelectSite(wizard, _site.Name); Click(wizard, "Button2"); },
                wizard => { Find(wizard, "PathTextBox").Text = index; Click(wizard, "Button2"); });

            Assert.Null(error);
            Assert.True(Directory.Exists(index));
            XmlDocument webConfig = new XmlDocument();
            webConfig.Load(Path.Combine(_site.Path, "web.config"));
            Assert.Equal(index, webConfig.SelectSingleNode("//appSettings/add[@key='searchIndexDirectory']/@value").Value);
            Assert.NotNull(webConfig.SelectSingleNode("/configuration/appSettings/add[@key='lormevexCMSInstallPath']"));
            // There is still one appSettings element, so the setting went into the existing
            // section rather than a new one.
            Assert.Equal(1, webConfig.SelectNodes("/configuration/appSettings").Count);
        }

        [Fact]
        public void UpgradeSiteConvertsTheLanguageFilesAndDecodesAndRemapsTheForms()
        {
            Directory.CreateDirectory(Path.Combine(_site.Path, "lang"));
            File.WriteAllText(Path.Combine(_site.Path, "lang/en.xml"),
                "<languages><language id='en'><pagetypes><pagetype name='Standard Page'><property name='Main Body'><caption>Body</caption></property></pagetype></pagetypes>" +
                "<headings><heading name='Information'><description>Info</description></heading></headings></language></languages>");
            // The form name is stored encoded. After the upgrade it must read "Tom & Jerry", next
            // to an added FormDefinition with no value.
            Execute("INSERT INTO dds_item_value (store_name, item_id, property, value) VALUES ('XForms', 1, 'FormName', 'Tom &amp; Jerry')");
            string appData = Path.Combine(Scratch.NewFolder(), "AppData");
            List<string> messages = new List<string>();
            // The site has an older indexing service and no search client, so both search choices
            // are ticked.
            string service = Path.Combine(_site.Path, "bin/LormeVexServer.Search.IndexingService.dll");
            SaveAssembly(service, "LormeVexServer.Search.IndexingService", "5.2.0.0");
            string webConfigPath = Path.Combine(_site.Path, "web.config");
            XmlDocument webConfig = new XmlDocument();
            webConfig.Load(webConfigPath);
            // The old indexing service section with its "old" directory is added. The upgrade must
            // replace that directory with the Index folder under the chosen AppData.
            webConfig.SelectSingleNode("/configuration/configSections").InnerXml += "<section name=\"episerver.search.indexingservice\" type=\"System.Configuration.IgnoreSection, System.Configuration\" />";
            webConfig.DocumentElement.InnerXml += "<episerver.search.indexingservice><namedIndexes defaultIndex=\"main\"><indexes><add name=\"main\" directoryPath=\"old\" /></indexes></namedIndexes></episerver.search.indexingservice>";
            webConfig.Save(webConfigPath);

            // Messages collects the texts of the message boxes, so the Recompile notice can be
            // checked.
            string error = RunScript("UpgradeSite.ps1", new string[0], messages,
                wizard => { SelectSite(wizard, _site.Name); Click(wizard, "Button2"); },
                wizard => { FillInstallerLogin(wizard); Click(wizard, "Button2"); },
                wizard => { Find(wizard, "PathTextBox").Text = appData; Click(wizard, "Button2"); },
                wizard => Click(wizard, "Button2"),
                wizard => Click(wizard, "Button2"));

            Assert.Null(error);
            // The site's engine is of version 6, so the user is told to recompile the site.
            Assert.Contains(messages, m => m.Contains("Recompile"));
            XmlDocument language = new XmlDocument();
            language.Load(Path.Combine(_site.Path, "lang/en.xml"));
            Assert.Equal("Body", language.SelectSingleNode("/languages/language/contenttypes/standardpage/properties/mainbody/caption").InnerText);
            Assert.Equal("Info", language.SelectSingleNode("/languages/language/groups/information").InnerText);
            Assert.Equal(new[] { "FormDefinition=", "FormName=Tom & Jerry" },
                Query("SELECT property, value FROM dds_item_value WHERE store_name = 'XForms' AND item_id = 1 ORDER BY property"));
            Assert.True(Directory.Exists(appData));
            Assert.Equal(new Version(6, 0, 0, 0), AssemblyName.GetAssemblyName(service).Version);
            string index = Path.Combine(appData, "Index");
            Assert.True(Directory.Exists(index));
            webConfig.Load(webConfigPath);
            Assert.Equal(index, webConfig.SelectSingleNode("/configuration/appSettings/add[@key='searchIndexDirectory']/@value").Value);
        }

        [Fact]
        public void UpgradeStoreTypeRenamesTheStoredPropertiesOfATypeInTheSitesDomain()
        {
            // The three statements run in order on one connection. The store, its property and its
            // item must exist together before the upgrade.
            Execute("INSERT INTO dds_store (name, type_name) VALUES ('Raw pages', 'LormeVexServer.Core.RawPage')",
                "INSERT INTO dds_store_property (store_name, name) VALUES ('Raw pages', 'Name')",
                "INSERT INTO dds_item_value (store_name, item_id, property, value) VALUES ('Raw pages', 1, 'Name', 'Contact us')");

            Assert.Equal(0, DeploymentCenter.Run(Path.Combine(Scripts, "UpgradeStoreType.ps1"), "-siteName", _site.Name,
                "-type", "LormeVexServer.Core.RawPage, LormeVexServer", "-properties", "Name=PageName"));

            Assert.Equal(new[] { "PageName=Contact us" }, Query("SELECT property, value FROM dds_item_value WHERE store_name = 'Raw pages'"));
            // The store's properties now include PageName. Name is no longer among them.
            Assert.Equal(new[] { "ID", "LanguageBranch", "PageName", "PageTypeName", "ParentID" }, Query("SELECT name FROM dds_store_property WHERE store_name = 'Raw pages' ORDER BY name"));
            // A pair that is not old=new stops the upgrade.
            Assert.NotEqual(0, DeploymentCenter.Run(Path.Combine(Scripts, "UpgradeStoreType.ps1"), "-siteName", _site.Name,
                "-type", "LormeVexServer.Core.RawPage, LormeVexServer", "-properties", "PageName", "-uiLevel", "2"));
        }

        [Fact]
        public void UpgradeAddOnsOffersOnlySitesOfVersionSevenFiveAndInstallsThePackagesThere()
        {
            string site = NewSite("LormeVexServer.dll", "LormeVexServer", "7.5.1.0");
            string older = NewSite("LormeVexServer.dll", "LormeVexServer", "6.0.0.0");
            File.Copy(Path.Combine(DeploymentCenter.Folder, "LormeVexServer.Packaging.dll"), Path.Combine(SitePath(site), "bin/LormeVexServer.Packaging.dll"));
            string package = Path.Combine(Scratch.NewFolder(), "Gadgets.2.0.zip");
            using (var zip = System.IO.Compression.ZipFile.Open(package, System.IO.Compression.ZipArchiveMode.Create))
            {
                zip.CreateEntry("modules/Gadgets/gadgets.txt");
            }
            string[] offered = null;

            string error = RunScript("UpgradeAddOns.ps1", new[] { "packagePath", package },
                wizard =>
                {
                    // Only these two names are kept, since the wizard may also list other sites on
                    // the machine.
                    offered = SiteNames(wizard).Where(n => n == site || n == older).ToArray();
                    SelectSite(wizard, site);
                    Click(wizard, "Button2");
                },
                wizard => Click(wizard, "Button2"));

            // The path is read and both sites removed before any assert, so a failing assert
            // leaves no site behind.
            string path = SitePath(site);
            Sites.Remove(site);
            Sites.Remove(older);
            Assert.Null(error);
            Assert.Equal(new[] { site }, offered);
            Assert.True(File.Exists(Path.Combine(path, "modules/Gadgets/gadgets.txt")));
        }

        [Fact]
        public void UpgradeMirroringServiceOffersTheApplicationsOfTheServiceAndRecordsTheVersion()
        {
            string service = NewSite("LormeVexServer.MirroringService.dll", "LormeVexServer.MirroringService", "6.1.379.0");

            string error = RunScript("UpgradeMirroringService.ps1", new string[0],
                wizard => { SelectSite(wizard, service); Click(wizard, "Button2"); },
                wizard => Click(wizard, "Button2"));

            // The path is read and the site removed before any assert, so a failing assert leaves
            // no site behind.
            string path = SitePath(service);
            Sites.Remove(service);
            Assert.Null(error);
            XmlDocument webConfig = new XmlDocument();
            webConfig.Load(Path.Combine(path, "web.config"));
            Assert.Equal("6.0.0.0", webConfig.SelectSingleNode("//appSettings/add[@key='lormevexVersion']/@value").Value);
        }

        [Fact]
        public void NewSiteWizardRefusesAnInsecureUiPathAndEveryLicenceFile()
        {
            string licence = Path.Combine(Scratch.NewFolder(), "License.config");
            File.WriteAllText(licence, "<License><Product>LormeVexServer</Product><Signature>AAAA</Signature></License>");
            string[] errors = new string[2];

            string error = RunScript("NewSite.ps1", new[] { "siteName", "refused" + Guid.NewGuid().ToString("N").Substring(0, 6), "sitesPath", Scratch.NewFolder() },
                wizard =>
                {
                    // "/ui/" is refused. "cms" is then given so the wizard can move on to the
                    // licence page.
                    Find(wizard, "UIPathTextBox").Text = "/ui/";
                    Click(wizard, "Button2");
                    errors[0] = Error(wizard, "UIPathTextBox");
                    Find(wizard, "UIPathTextBox").Text = "cms";
                    Click(wizard, "Button2");
                },
                wizard => Click(wizard, "Button2"),
                wizard =>
                {
                    Find(wizard, "LicenseFilePathTextBox").Text = licence;
                    Click(wizard, "Button2");
                    errors[1] = Error(wizard, "LicenseFilePathTextBox");
                    Click(wizard, "Button3");
                });

            // The refused licence ends the run, so what the progress window showed is returned
            // rather than null.
            Assert.StartsWith("Information - ", error);
            Assert.Equal("This path is too easy to guess. Choose another path for the user interface.", errors[0]);
            Assert.Equal("The file is not a valid LormeVexServer CMS license file.", errors[1]);
        }

        private string[] ListPages(params string[] criteria)
        {
            // Each call writes to a new folder, so an earlier report is never read back.
            string report = Path.Combine(Scratch.NewFolder(), "pages.txt");
            List<string> args = new List<string> { Path.Combine(Scripts, "ListPages.ps1"), "-siteName", _site.Name, "-reportPath", report };
            args.AddRange(criteria);
            Assert.Equal(0, DeploymentCenter.Run(args.ToArray()));
            return File.ReadAllLines(report);
        }

        private static string Package(string pages)
        {
            string path = Path.Combine(Scratch.NewFolder(), "package.lvdata");
            File.WriteAllText(path, "<package>" + pages + "</package>");
            return path;
        }

        /// <summary>
        /// Creates a site with the shipped New Site action of the web server, with an assembly of
        /// the given name and version in its bin folder.
        /// </summary>
        private static string NewSite(string file, string assembly, string version)
        {
            string name = "site" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string path = Path.Combine(Scratch.NewFolder(), name);
            // The port is drawn from 40000 to 49999, since Random.Next excludes its upper bound.
            Assert.Equal(0, DeploymentCenter.Run(Path.Combine(DeploymentCenter.Folder, "Products/CMS/6.0.0.0/Site/NewSite.ps1"),
                "-siteName", name, "-sitePath", path, "-port", new Random().Next(40000, 50000).ToString()));
            SaveAssembly(Path.Combine(path, "bin", file), assembly, version);
            return name;
        }

        /// <summary>
        /// Writes an empty assembly of the given name and version to the file, in place of what is there.
        /// </summary>
        private static void SaveAssembly(string path, string assembly, string version)
        {
            string file = Path.GetFileName(path);
            // File.Delete does not throw when the file is missing, so the same call serves a new
            // file and a replacement.
            File.Delete(path);
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(
                new AssemblyName(assembly) { Version = new Version(version) }, AssemblyBuilderAccess.Save, Path.GetDirectoryName(path));
            // The module file has the same name as the assembly file, so Save writes a single file
            // at path.
            builder.DefineDynamicModule(file, file);
            builder.Save(file);
        }

        private static string SitePath(string name)
        {
            using (Microsoft.Web.Administration.ServerManager server = new Microsoft.Web.Administration.ServerManager())
            {
                // The site's path is taken as the physical path of its first application's first
                // virtual directory.
                return server.Sites[name].Applications[0].VirtualDirectories[0].PhysicalPath;
            }
        }

        /// <summary>
        /// The rows a query of the site's database gives, their columns joined by "=".
        /// </summary>
        private string[] Query(string sql)
        {
            List<string> rows = new List<string>();
            using (SqlConnection connection = Connect())
            using (SqlCommand command = new SqlCommand(sql, connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // A NULL column gives an empty string. For example, a row (FormName, Tom &
                    // Jerry) gives "FormName=Tom & Jerry".
                    rows.Add(string.Join("=", Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? "" : reader.GetValue(i).ToString())));
                }
            }
            return rows.ToArray();
        }

        private void Execute(params string[] statements)
        {
            using (SqlConnection connection = Connect())
            {
                // The statements share one connection and run in order, with no transaction around
                // them.
                foreach (string sql in statements)
                {
                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private SqlConnection Connect()
        {
            SqlConnection connection = new SqlConnection("Data Source=" + CmsSite.SqlServer + "," + CmsSite.SqlPort + ";Initial Catalog=" + _site.Name + ";User ID=sa;Password=" + CmsSite.SaPassword);
            connection.Open();
            return connection;
        }

        private static readonly WizardDriver.Pace Pace = new WizardDriver.Pace { PauseAfterStep = 300 };

        internal static string RunScript(string script, string[] parameters, params Action<Form>[] steps)
        {
            // This overload is for callers that do not check the message box texts, which it then
            // discards.
            return RunScript(script, parameters, new List<string>(), steps);
        }

        /// <summary>
        /// Runs a shipped script of the CMS product as the Deployment Center does, while the steps
        /// drive the wizards it shows, one step a page, and the message boxes shown are answered
        /// (their texts added to messages). Returns null when the run succeeded, else what the
        /// progress window showed.
        /// </summary>
        internal static string RunScript(string script, string[] parameters, List<string> messages, params Action<Form>[] steps)
        {
            return WizardDriver.RunScript(Path.Combine(Scripts, script), parameters, Pace, messages, steps);
        }
    }
}

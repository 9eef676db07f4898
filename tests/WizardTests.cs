/*
 * Exercises the install wizards end to end: sites are created with the shipped NewSite script,
 * then the DeleteSite and UpgradeSite scripts are run through WizardDriver, whose step delegates
 * each act on one wizard page in turn, and the results are checked in applicationHost.config, on
 * disk and in the site's assembly. Other tests call the validator, unique naming, binding parser
 * and module wizard directly. Sites a test does not delete itself are removed with Sites.Remove in
 * a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.WebServer;
using Xunit;
using static LormeVexServer.Tests.WizardDriver;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The wizards of the install core, each shown by a script of the shipped product root and
    /// driven here as a user clicks through them, and the rules they rest on.
    /// </summary>
    public class WizardTests
    {
        /// <summary>
        /// One Pace instance is shared by every Drive and RunScript call in the class.
        /// </summary>
        private static readonly WizardDriver.Pace Pace = new WizardDriver.Pace();
        private static readonly string SiteScripts = Path.Combine(DeploymentCenter.Folder, "Products/CMS/6.0.0.0/Site");

        [Fact]
        public void DeleteSiteShowsANewSiteAndRemovesItWithItsPoolAndFolder()
        {
            string folder;
            string name = NewSite(out folder, 17000);

            // Each lambda handles one wizard page in order: the first selects the new site, and
            // every page is then advanced with Button2.
            string error = RunScript("DeleteSite.ps1",
                wizard => { SelectSite(wizard, name); Click(wizard, "Button2"); },
                wizard => Click(wizard, "Button2"),
                wizard => Click(wizard, "Button2"));

            Assert.Null(error);
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(DeploymentCenter.Folder, "applicationHost.config"));
            // The XPath is built by concatenation, which is sound only because NewSite names hold
            // nothing but letters and hex digits, never a quote.
            Assert.Null(config.SelectSingleNode("//sites/site[@name='" + name + "']"));
            Assert.Null(config.SelectSingleNode("//applicationPools/add[@name='" + name + "']"));
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void DeleteSiteRemovesThePageFilesOfItsOwnSiteNodeInAConfigOfSeveralSites()
        {
            string folder;
            string name = NewSite(out folder, 17000);
            // Two separate scratch folders stand as the page-file locations of the two site nodes,
            // so each deletion can be checked on its own.
            string own = Scratch.NewFolder(), other = Scratch.NewFolder();
            // Another site of the application, on a host of its own, comes first with its own page files.
            File.WriteAllText(Path.Combine(folder, "web.config"),
                "<configuration><lormevex xmlns='http://LormeVexServer.Configuration.LormeVexServerSection'><sites>" +
                "<site><siteHosts><add name='shop.example' /></siteHosts><siteSettings siteUrl='http://shop.example/' />" +
                "<virtualPath><providers><add virtualName='Page Files' physicalPath='" + other + "' /></providers></virtualPath></site>" +
                "<site><siteSettings siteUrl='http://localhost:17000/' />" +
                "<virtualPath><providers><add virtualName='Page Files' physicalPath='" + own + "' /></providers></virtualPath></site>" +
                "</sites></lormevex><connectionStrings><add name='LormeVexServerDB' connectionString='Data Source=127.0.0.1,14330;Initial Catalog=" + name + "' />" +
                "</connectionStrings></configuration>");

            string error = RunScript("DeleteSite.ps1",
                wizard => { SelectSite(wizard, name); Click(wizard, "Button2"); },
                wizard => Click(wizard, "Button2"),
                wizard => Click(wizard, "Button2"));

            Assert.Null(error);
            // Only the folder of the node whose siteUrl carries port 17000 goes, although the
            // other host's node comes first in the file.
            Assert.False(Directory.Exists(own));
            Assert.True(Directory.Exists(other));
        }

        [Fact]
        public void CancellingTheDeleteSiteWizardEndsTheRunAsCancelled()
        {
            // Button3 on the first page ends the run, so no further steps are needed.
            string error = RunScript("DeleteSite.ps1", wizard => Click(wizard, "Button3"));

            // The progress window reports a cancel as information, not as an error.
            Assert.StartsWith("Information - ", error);
        }

        [Fact]
        public void UpgradeSiteAsksOnlyForTheInstallerLoginOfTheSitesDatabaseAndPutsThisEngineInTheSite()
        {
            string folder;
            string name = NewSite(out folder, 17000);
            // These are filled from inside the step lambda and stay null if that page is never
            // reached.
            string[] server = null;
            bool[] editable = null;
            string error;
            try
            {
                error = RunScript("UpgradeSite.ps1",
                    wizard => { SelectSite(wizard, name); Click(wizard, "Button2"); },
                    wizard =>
                    {
                        server = new[] { Find(wizard, "SQLServerComboBox").Text, Find(wizard, "SQLServerPortTextBox").Text };
                        // Captures whether the server, database and installer-login groups can be
                        // edited before the login is filled in.
                        editable = new[] { Find(wizard, "SQLServerGroupBox").Enabled, Find(wizard, "DatabaseGroupBox").Enabled, Find(wizard, "InstallerLoginGroupBox").Enabled };
                        FillInstallerLogin(wizard);
                        Click(wizard, "Button2");
                    },
                    wizard => Click(wizard, "Button2"));
            }
            finally
            {
                // Runs even when the script fails, so the site made by NewSite is not left behind.
                Sites.Remove(name);
            }

            Assert.Null(error);
            Assert.Equal(new[] { "127.0.0.1", "14330" }, server);
            // Only the installer-login group may be edited; server and database stay fixed to the
            // site's own.
            Assert.Equal(new[] { false, false, true }, editable);
            // GetAssemblyName reads the version of the DLL in the site's bin folder without
            // loading it into the test process.
            Assert.Equal(new Version(6, 0, 0, 0), System.Reflection.AssemblyName.GetAssemblyName(Path.Combine(folder, "bin/LormeVexServer.dll")).Version);
        }

        [Fact]
        public void InstallModuleWizardOffersTheFeaturesOfItsMetadataAction()
        {
            string folder = Scratch.NewFolder();
            // The script is empty; the wizard needs only its path, with the metadata file beside
            // it.
            File.WriteAllText(Path.Combine(folder, "Module.ps1"), "");
            File.WriteAllText(Path.Combine(folder, "Module.metadata"),
                "<package version=\"1.0\" id=\"Test.Module\"><action scriptPath=\"Module.ps1\" actionType=\"upgrade\"><features>" +
                "<feature id=\"Search\" displayName=\"Search\" defaultSelected=\"false\" />" +
                "<feature id=\"Templates\" displayName=\"Templates\" /></features></action></package>");
            ModuleWizard wizard = new ModuleWizard(Path.Combine(folder, "Module.ps1"));
            // Search is preset to true against its defaultSelected="false", and Extra is not in
            // the metadata at all and is given as the string "True".
            wizard.Features = new Hashtable { { "Search", true }, { "Extra", "True" } };
            string[] offered = null;

            Drive(() => wizard.Show(), Pace, null, form =>
            {
                CheckedListBox features = (CheckedListBox)Find(form, "FeatureSelectorListBox");
                // Each item becomes "text=checked", so the order and check state of every offered
                // feature can be compared in one array.
                offered = features.Items.Cast<object>().Select(f => f + "=" + features.GetItemChecked(features.Items.IndexOf(f))).ToArray();
                // Index 1 is Templates, unchecked here to see the change written back.
                features.SetItemChecked(1, false);
                Click(form, "Button2");
            });

            // The preset wins over the metadata default, and the extra preset feature is offered
            // after the metadata's own features.
            Assert.Equal(new[] { "Search=True", "Templates=True", "Extra=True" }, offered);
            Assert.Equal(WizardBase.WizardType.Upgrade, wizard.TypeOfWizard);
            // After Button2 every value is a bool: Extra compares equal to true, so the string
            // "True" was replaced, and Templates reflects the unchecking.
            Assert.Equal(new object[] { true, false, true }, new[] { wizard.Features["Search"], wizard.Features["Templates"], wizard.Features["Extra"] });
        }

        [Fact]
        public void PasswordsNeedThreeKindsOfCharactersEnoughLengthAndNoUserName()
        {
            InputValidator validator = new InputValidator(new ErrorProvider());

            // "abcDE1" has six characters of three kinds; "abcdef1" has only two kinds; "aB1!" has
            // four kinds but is too short; "xadminB1" contains the user name.
            Assert.True(validator.IsPasswordComplexEnough("admin", "abcDE1"));
            Assert.False(validator.IsPasswordComplexEnough("admin", "abcdef1"));
            Assert.False(validator.IsPasswordComplexEnough("admin", "aB1!"));
            Assert.False(validator.IsPasswordComplexEnough("admin", "xadminB1"));
            // "xadmin" breaks five rules at once, and the error text gives one line per rule.
            string[] reasons = validator.GetNotComplexEnoughPasswordErrorText("admin", "xadmin").Split('\n');
            Assert.Equal(5, reasons.Length);
        }

        [Fact]
        public void FieldsRejectTheCharactersSqlIisAndHostNamesDoNotAllow()
        {
            ErrorProvider errors = new ErrorProvider();
            InputValidator validator = new InputValidator(errors);
            TextBox database = new TextBox { Text = "my db;" };
            ComboBox site = new ComboBox { Text = "a/b" };

            Assert.Equal(1, validator.ValidateSqlValidCharacters(database));
            // The error text ends with the offending character; the space in "my db;" is not
            // reported.
            Assert.EndsWith(" ;", errors.GetError(database));
            Assert.Equal(0, validator.ValidateSqlValidCharacters(new TextBox { Text = "Site_1.db-x" }));
            // The validators return 1 for a rejected field and 0 for an accepted one; "/" is
            // rejected in an IIS name, a space is not.
            Assert.Equal(1, validator.ValidateIisValidCharacters(site));
            Assert.Equal(0, validator.ValidateIisValidCharacters(new ComboBox { Text = "Site 1" }));
            // The method returns true for invalid input: the wildcard host and hyphens pass, an
            // underscore fails.
            Assert.False(validator.HostNameContainsInvalidCharacters("*"));
            Assert.False(validator.HostNameContainsInvalidCharacters("Shop-1.example.test"));
            Assert.True(validator.HostNameContainsInvalidCharacters("shop_1.test"));
        }

        [Fact]
        public void NamesPathsAndPortsOfANewSiteMoveAwayFromThoseInUse()
        {
            // A random port from 20000 to 29999 keeps the wildcard bindings, and the port + 1 and
            // port + 2 they are moved to, clear of other sites.
            int port = new Random().Next(20000, 30000);
            string folder;
            string name = NewSite(out folder, port);
            string host = name + ".test";
            try
            {
                WebSiteWizardHelper helper = new WebSiteWizardHelper(new DeleteSiteWizard());
                helper.SiteName = name;
                helper.AppPoolName = name;
                helper.SitePath = folder;
                // The name, pool and path are all taken by the site just created, so each gets the
                // suffix 2.
                UniqueNaming.MakeNamesUnique(helper.UniqueNameEntries);
                // Bindings are separated by "|", each as protocol:host:port with optional switches
                // after it.
                helper.SiteBindings = "http:*:" + port + ":default|https:*:" + port + "|http:" + host + ":80";
                helper.UncommittedSiteBindingsCollection = new List<SiteBinding> { SiteBinding.Parse("http:" + host + ":80") };
                // Traced: http *:port is in use and moves to port + 1, https *:port then finds
                // port + 1 taken and moves to port + 2, and the uncommitted host binding on 80
                // ends on 17000.
                helper.MakeBindingPortsUniqueForHost();

                Assert.Equal(new[] { name + "2", name + "2", folder + "2" }, new[] { helper.SiteName, helper.AppPoolName, helper.SitePath });
                Assert.Equal("http:*:" + (port + 1) + ":default|https:*:" + (port + 2) + "|http:" + host + ":17000", helper.SiteBindings);
            }
            finally
            {
                Sites.Remove(name);
            }
        }

        [Fact]
        public void BindingTextGivesItsSwitchesAndTheAddressTheSummaryShows()
        {
            // Fields are separated by colons; everything after the port is kept as switches.
            SiteBinding binding = SiteBinding.Parse("https:shop.test:443:default:ssl");

            Assert.Equal(new object[] { "https", "shop.test", 443 }, new object[] { binding.Protocol, binding.Host, binding.Port });
            Assert.Equal(new[] { "default", "ssl" }, binding.Switches);
            // The default https port 443 is left out of the URI.
            Assert.Equal("https://shop.test/", binding.ToUri().ToString());
            // The wildcard host becomes the lower-cased machine name, and the non-default port
            // 8080 stays in the URI.
            Assert.Equal("http://" + Environment.MachineName.ToLowerInvariant() + ":8080/", SiteBinding.Parse("http:*:8080").ToUri().ToString());
        }

        /// <summary>
        /// The install module wizard with nothing of its own, as a module's wizard derives from it.
        /// </summary>
        private class ModuleWizard : InstallModuleWizard
        {
            public ModuleWizard(string scriptPath) : base(scriptPath)
            {
            }
        }

        /// <summary>
        /// Creates a site with the shipped New Site action, the way a user runs it.
        /// </summary>
        private static string NewSite(out string folder, int port)
        {
            // "site" plus the first eight hex digits of a new GUID, such as site3f9a0c1b, gives a
            // fresh name on each call.
            string name = "site" + Guid.NewGuid().ToString("N").Substring(0, 8);
            folder = Path.Combine(Scratch.NewFolder(), name);
            // The script's exit code must be 0, so a failed creation stops the test before any
            // wizard runs.
            Assert.Equal(0, DeploymentCenter.Run(Path.Combine(SiteScripts, "NewSite.ps1"), "-siteName", name, "-sitePath", folder, "-port", port.ToString()));
            return name;
        }

        /// <summary>
        /// Runs a shipped script of the CMS product's site actions as the Deployment Center does,
        /// while the steps drive the wizard it shows. Returns null when the run succeeded, else what
        /// the progress window showed.
        /// </summary>
        private static string RunScript(string script, params Action<Form>[] steps)
        {
            // The shipped scripts are run with no arguments; the wizard itself gathers everything
            // they need.
            return WizardDriver.RunScript(Path.Combine(SiteScripts, script), new string[0], Pace, null, steps);
        }
    }
}

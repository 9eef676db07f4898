/*
 * Runs scripts from the older install set and the add-on set end to end, then checks the files,
 * web.config settings and IIS sites they leave behind. Each test works in its own scratch folder.
 * Tests that create IIS sites give them a name with a random eight-hex-digit suffix, so runs do
 * not collide. Wizard scripts go through ClickThroughWizard. It runs the script on the test thread
 * while a background thread keeps pressing Next on the open wizard form, and the thread is stopped
 * in a finally block once the script returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Web.Administration;
using Xunit;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The classes joined from the older install core (022), its wizards (024) and the add-on
    /// snap-in (023), each run through a shipped script.
    /// </summary>
    public class OlderInstallTests
    {
        /// <summary>
        /// Folders of the two script sets, resolved under DeploymentCenter.Folder.
        /// </summary>
        private static readonly string Older = Path.Combine(DeploymentCenter.Folder, "Products/CMS/6.0.0.0/Older");
        private static readonly string AddOns = Path.Combine(DeploymentCenter.Folder, "Products/CMS/6.0.0.0/AddOns");

        [Fact]
        public void BulkInstallRecordsTheVersionAndUndoesEveryStepWhenOneFails()
        {
            // The target is a child of a new scratch folder and does not exist yet. The first run
            // must return 0 and leave a web.config carrying the version value and a siteUrl entry.
            string site = Path.Combine(Scratch.NewFolder(), "site");
            Assert.Equal(0, DeploymentCenter.Run(Path.Combine(Older, "NewVersionedSiteFolder.ps1"), "-sitePath", site));
            XmlDocument webConfig = new XmlDocument();
            webConfig.Load(Path.Combine(site, "web.config"));
            Assert.Equal("6.0.0.0", webConfig.SelectSingleNode("/configuration/appSettings/add[@key='lormevexVersion']/@value").Value);
            Assert.NotNull(webConfig.SelectSingleNode("/configuration/appSettings/add[@key='siteUrl']"));

            // The second run passes a malformed XPath as -settingsXPath, which must make it return
            // non-zero. The target folder must then not exist, which shows the steps done before
            // the failure were undone.
            string failed = Path.Combine(Scratch.NewFolder(), "site");
            Assert.NotEqual(0, DeploymentCenter.Run(Path.Combine(Older, "NewVersionedSiteFolder.ps1"), "-sitePath", failed,
                "-settingsXPath", "/configuration/[", "-uiLevel", "2"));
            Assert.False(Directory.Exists(failed));
        }

        [Fact]
        public void AddOnIsInstalledFromAFeedAndFromAFileAndListed()
        {
            // The site starts with only a bin folder holding the packaging assembly and a
            // web.config naming one local feed. One package sits in that feed and the other
            // outside it, so installing by id and version from the feed and installing from a
            // package file are each covered.
            string folder = Scratch.NewFolder();
            string site = Path.Combine(folder, "site");
            string feed = Path.Combine(folder, "feed");
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            Directory.CreateDirectory(feed);
            File.Copy(Path.Combine(DeploymentCenter.Folder, "LormeVexServer.Packaging.dll"), Path.Combine(site, "bin/LormeVexServer.Packaging.dll"));
            // The feed url is the raw local path, and the report later expects that same string
            // after "Feed Local at ".
            File.WriteAllText(Path.Combine(site, "web.config"), "<configuration><lormevex.packaging><feeds><add name=\"Local\" url=\"" + feed + "\" /></feeds></lormevex.packaging></configuration>");
            // Each zip holds one entry whose text is its own path, so a file existing at that path
            // under the site proves the entry was extracted where it belongs.
            Package(Path.Combine(feed, "Gadgets.1.2.0.zip"), "modules/Gadgets/gadgets.txt");
            Package(Path.Combine(folder, "Themes.2.0.zip"), "App_Themes/Blue/blue.css");

            Assert.Equal(0, DeploymentCenter.Run(Path.Combine(AddOns, "InstallAddOn.ps1"), "-applicationPath", site, "-id", "Gadgets", "-version", "1.2.0"));
            Assert.Equal(0, DeploymentCenter.Run(Path.Combine(AddOns, "InstallAddOn.ps1"), "-applicationPath", site, "-packagePath", Path.Combine(folder, "Themes.2.0.zip")));
            Assert.True(File.Exists(Path.Combine(site, "modules/Gadgets/gadgets.txt")));
            Assert.True(File.Exists(Path.Combine(site, "App_Themes/Blue/blue.css")));

            string report = Path.Combine(folder, "report.txt");
            Assert.Equal(0, DeploymentCenter.Run(Path.Combine(AddOns, "ListAddOns.ps1"), "-applicationPath", site, "-reportPath", report));
            // The report must hold exactly these lines in this order: the configured feed, then
            // one line per installed package with its id and version.
            Assert.Equal(new[] { "Feed Local at " + feed, "Installed: Gadgets 1.2.0", "Installed: Themes 2.0" }, File.ReadAllLines(report));
        }

        [Fact]
        public void NewSiteWizardIsFinishedAndTheSiteCreated()
        {
            string sites = Scratch.NewFolder();
            // The second wizard run with the same defaults is expected to produce a site named
            // with "2" appended, with its own VPP folder, site folder and port.
            string name = "Older" + Guid.NewGuid().ToString("N").Substring(0, 8);

            ClickThroughWizard(Path.Combine(Older, "NewSite.ps1"), null, "siteName", name, "sitesPath", sites);
            // A second run with the same defaults makes a site of its own name, folders and port.
            ClickThroughWizard(Path.Combine(Older, "NewSite.ps1"), null, "siteName", name, "sitesPath", sites);

            Assert.True(Directory.Exists(Path.Combine(sites, "VPP", name)));
            Assert.True(Directory.Exists(Path.Combine(sites, "VPP", name + "2")));
            XmlDocument webConfig = new XmlDocument();
            webConfig.Load(Path.Combine(sites, name, "web.config"));
            Assert.StartsWith("http://", webConfig.SelectSingleNode("/configuration/appSettings/add[@key='siteUrl']/@value").Value);
            using (ServerManager server = new ServerManager())
            {
                // Each site's root application must point at its own folder under sites, and the
                // first bindings of the two sites must use different ports.
                Assert.Equal(Path.Combine(sites, name), server.Sites[name].Applications[0].VirtualDirectories[0].PhysicalPath);
                Assert.Equal(Path.Combine(sites, name + "2"), server.Sites[name + "2"].Applications[0].VirtualDirectories[0].PhysicalPath);
                Assert.NotEqual(server.Sites[name].Bindings[0].EndPoint.Port, server.Sites[name + "2"].Bindings[0].EndPoint.Port);
            }
        }

        [Fact]
        public void SelectSiteRecordsTheVersionInThePickedSite()
        {
            string name = "Older" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string site = Path.Combine(Scratch.NewFolder(), name);
            // The site is made with the Site/NewSite.ps1 script on a random port from 40000 to
            // 49999, so the older SelectSite wizard has an existing site to pick.
            Assert.Equal(0, DeploymentCenter.Run(Path.Combine(DeploymentCenter.Folder, "Products/CMS/6.0.0.0/Site/NewSite.ps1"),
                "-siteName", name, "-sitePath", site, "-port", new Random().Next(40000, 50000).ToString()));
            try
            {
                // The site name is the tree node the clicker selects. Sites.Remove sits in the
                // finally so it runs even when the wizard fails, and web.config is read only after
                // it.
                ClickThroughWizard(Path.Combine(Older, "SelectSite.ps1"), name);
            }
            finally
            {
                Sites.Remove(name);
            }

            XmlDocument webConfig = new XmlDocument();
            webConfig.Load(Path.Combine(site, "web.config"));
            Assert.Equal("6.0.0.0", webConfig.SelectSingleNode("/configuration/appSettings/add[@key='lormevexVersion']/@value").Value);
        }

        /// <summary>
        /// Nested usings dispose the writer before the archive, so the entry's text is flushed
        /// before the zip is finished and closed.
        /// </summary>
        private static void Package(string zipPath, string entry)
        {
            using (var zip = System.IO.Compression.ZipFile.Open(zipPath, System.IO.Compression.ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry(entry).Open()))
            {
                writer.Write(entry);
            }
        }

        /// <summary>
        /// Runs the script through the Deployment Center in this process and presses Next on
        /// each wizard page until the wizard closes; on a site tree, first selects the node named
        /// select.
        /// </summary>
        private static void ClickThroughWizard(string script, string select, params string[] parameters)
        {
            // Set by the finally in ClickThroughWizard; the clicker loop checks it every half
            // second and then ends. The thread is a background thread, so it cannot keep the
            // process alive.
            bool done = false;
            Thread clicker = new Thread(() =>
            {
                while (!done)
                {
                    Thread.Sleep(500);
                    Form wizard = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "WizardFrameForm");
                    if (wizard == null)
                    {
                        continue;
                    }
                    // A form that is still loading its pages, or already closing, refuses the
                    // click; the next round tries again.
                    try
                    {
                        // Invoke runs the selection and the click on the form's own UI thread, as
                        // WinForms controls require, and blocks the clicker until they finish.
                        wizard.Invoke((MethodInvoker)delegate
                        {
                        if (select != null)
                        {
                            // Only the second level of the tree is searched, that is, the children
                            // of the root nodes. If the node is not there yet, the round returns
                            // without clicking, so Next is not pressed before the site is
                            // selected.
                            TreeView tree = wizard.Controls.Find("WebServerTreeView", true).OfType<TreeView>().FirstOrDefault();
                            TreeNode node = tree == null ? null : tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).FirstOrDefault(n => n.Text == select);
                            if (node == null)
                            {
                                return;
                            }
                            tree.SelectedNode = node;
                        }
                        ((Button)wizard.Controls.Find("Button2", true)[0]).PerformClick();
                        });
                    }
                    catch (Exception)
                    {
                    }
                }
            });
            clicker.IsBackground = true;
            clicker.Start();
            try
            {
                // The script runs on this thread until the wizard closes; a non-null result from
                // the driver fails the test.
                Assert.Null(WizardDriver.RunScript(script, parameters, new WizardDriver.Pace(), null));
            }
            finally
            {
                done = true;
            }
        }
    }
}

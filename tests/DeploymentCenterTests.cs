using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using LormeVexServer.Install.Configuration;
using LormeVexServer.Install.UI;
using Xunit;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The Deployment Center as a user starts it: the window, and a script from the command line.
    /// </summary>
    public class DeploymentCenterTests
    {
        [Fact]
        public void WindowListsProductsAndTheActionsOfEachVersion()
        {
            using (RunScriptForm form = new RunScriptForm(ShippedSection()))
            {
                form.Show();
                TreeView products = (TreeView)form.Controls.Find("InstallationTreeView", true)[0];
                TreeNode product = products.Nodes[0].Nodes.Cast<TreeNode>().Single();
                Assert.Equal("LormeVexServer CMS", product.Text);
                TreeNode version = product.Nodes[0];
                Assert.Equal("Version 6.0.0.0", version.Text);

                version.Collapse();
                version.Expand();
                Assert.Contains("Create Site Folder", version.Nodes.Cast<TreeNode>().Select(n => n.Text));
                WaitUntil(() => !form.Controls.Find("CompatibilityLabel", true)[0].Visible);
            }
        }

        [Fact]
        public void ScriptFromTheCommandLineChangesFilesAndExitsZero()
        {
            string site = Path.Combine(Scratch.NewFolder(), "site");

            int exitCode = DeploymentCenter.Run(Path.Combine(DeploymentCenter.Folder, "Products/CMS/6.0.0.0/Install/NewSiteFolder.ps1"),
                "-sitePath", site, "-siteUrl", "http://example.test/");

            Assert.Equal(0, exitCode);
            XmlDocument webConfig = new XmlDocument();
            webConfig.Load(Path.Combine(site, "web.config"));
            Assert.Equal("http://example.test/", webConfig.SelectSingleNode("/configuration/appSettings/add[@key='siteUrl']/@value").Value);
        }

        [Fact]
        public void FailingScriptExitsNonZero()
        {
            string script = Path.Combine(Scratch.NewFolder(), "Fails.ps1");
            File.WriteAllText(script, "throw \"broken\"\n");

            Assert.NotEqual(0, DeploymentCenter.Run(script, "-uiLevel", "2"));
        }

        [Fact]
        public void HelpAndAMissingScriptAreReported()
        {
            int exitCode = 1;
            string[] help = MessageBoxes.Answer(() => exitCode = MessageBoxes.Main("/?"));
            Assert.Equal(0, exitCode);
            Assert.Contains("MelmeRen.exe", help[1]);

            string[] missing = MessageBoxes.Answer(() => exitCode = MessageBoxes.Main("/nowhere/NoSuchScript.ps1"));
            Assert.Contains("NoSuchScript.ps1", missing[1]);
            Assert.Equal(-1, exitCode);
        }

        [Fact]
        public void SecondInstanceIsRefused()
        {
            using (new Mutex(true, @"Global\LormeVexServer.Install.Program"))
            {
                string[] refused = MessageBoxes.Answer(() => MessageBoxes.Main());
                Assert.Contains("already running", refused[1]);
            }
        }

        private static MelmeRenSection ShippedSection()
        {
            // The shipped config, with its product root made absolute: the test runner is not
            // the program's folder.
            string config = Path.Combine(Scratch.NewFolder(), "MelmeRen.exe.config");
            File.WriteAllText(config, File.ReadAllText(Path.Combine(DeploymentCenter.Folder, "MelmeRen.exe.config"))
                .Replace("path=\"Products/", "path=\"" + DeploymentCenter.Folder + "/Products/"));
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = config;
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None)
                .Sections.OfType<MelmeRenSection>().Single();
        }

        internal static void WaitUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }
    }
}

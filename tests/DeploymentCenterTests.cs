/*
 * Checks the program's command-line behaviour in two ways. DeploymentCenter.Run starts it as a
 * separate mono process, and the test reads back its exit code and the files a script wrote.
 * MessageBoxes.Main calls its entry point inside this process, and MessageBoxes.Answer returns the
 * caption and text of the message box it raised, after closing it.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The Deployment Center as a user starts it from the command line: a script, the help, a missing
    /// script, a second instance.
    /// </summary>
    public class DeploymentCenterTests
    {
        [Fact]
        public void ScriptFromTheCommandLineChangesFilesAndExitsZero()
        {
            string site = Path.Combine(Scratch.NewFolder(), "site");

            int exitCode = DeploymentCenter.Run(Path.Combine(DeploymentCenter.Folder, "Products/CMS/6.0.0.0/Install/NewSiteFolder.ps1"),
                "-sitePath", site, "-siteUrl", "http://example.test/", "-uiLevel", "2");

            Assert.Equal(0, exitCode);
            XmlDocument webConfig = new XmlDocument();
            webConfig.Load(Path.Combine(site, "web.config"));
            // The script must write its siteUrl argument into appSettings in the new site's
            // web.config, and this XPath reads that value back.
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
            // Starts at 1, so asserting 0 passes only if Main returned and the lambda stored its
            // result.
            int exitCode = 1;
            string[] help = MessageBoxes.Answer(() => exitCode = MessageBoxes.Main("/?"));
            Assert.Equal(0, exitCode);
            Assert.Contains("MelmeRen.exe", help[1]);

            string[] missing = MessageBoxes.Answer(() => exitCode = MessageBoxes.Main("/nowhere/NoSuchScript.ps1"));
            Assert.Contains("NoSuchScript.ps1", missing[1]);
            // For a missing script, the box names the file and Main returns -1.
            Assert.Equal(-1, exitCode);
        }

        [Fact]
        public void SecondInstanceIsRefused()
        {
            // The mutex is created already owned, so the program's Main finds an instance running
            // for the whole block.
            using (new Mutex(true, @"Global\LormeVexServer.Install.Program"))
            {
                string[] refused = MessageBoxes.Answer(() => MessageBoxes.Main());
                Assert.Contains("already running", refused[1]);
            }
        }
    }
}

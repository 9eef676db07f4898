/*
 * Drives the Deployment Center's window and its command-line runs end to end, then tests product
 * discovery and the compatibility matrix directly. Window runs MelmeRen.exe's Main in a fresh
 * AppDomain whose config is a rewritten copy of the program's. WindowDriver, created inside that
 * domain, reads and works the WinForms controls through Invoke on the form's thread. Dialogs that
 * scripts raise are answered from outside through X, which runs xdotool against the X display.
 * RunAnswering and DeploymentCenter.Run start the program as a mono process, MatrixServer serves a
 * matrix over loopback HTTP, and Until polls a condition for up to sixty seconds.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using LormeVexServer.Install.Configuration;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Install.ProductDiscovery;
using Microsoft.Win32;
using Xunit;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The Deployment Center's window as a user works it: products, modules, running an action,
    /// the prompts a script shows, the run's log; then the rules these rest on.
    /// </summary>
    public class DeploymentCenterWindowTests
    {
        [Fact]
        public void ProductsComeFromTheRootsAndTheRegistryKeysAndF5FindsNewOnes()
        {
            // The product folder holds version folders, and each version folder holds its scripts.
            string root = Path.Combine(Scratch.NewFolder(), "Alpha");
            WriteFile(Path.Combine(root, "1.0.0.0/Hello.ps1"), "Write-Host hello\n");
            string betaPath = Path.Combine(Scratch.NewFolder(), "2.0.0.0");
            WriteFile(Path.Combine(betaPath, "Greet.ps1"), "Write-Host greet\n");
            // A GUID suffix makes the key unique to this run, so it cannot meet a key left by
            // another run.
            string key = @"Software\LormeVexServer\Beta" + Guid.NewGuid().ToString("N");

            using (Window window = new Window(Root(root, "Alpha products")))
            {
                // A path joins node texts with '/': the tree's root label, the root's display
                // name, 'Version ' plus the folder name, then the script name without .ps1.
                Assert.Contains("LormeVexServer products/Alpha products/Version 1.0.0.0/Hello", window.Driver.Nodes());
                try
                {
                    // A registry product names itself through ProductName and its version node
                    // through VersionName, and its scripts are found under InstallPath instead of
                    // a root folder.
                    using (RegistryKey product = Registry.LocalMachine.CreateSubKey(key))
                    using (RegistryKey version = product.CreateSubKey("2.0.0.0"))
                    {
                        product.SetValue("ProductName", "Beta products");
                        version.SetValue("VersionName", "Beta 2");
                        version.SetValue("InstallPath", betaPath);
                    }

                    // F5 goes to the control that has keyboard focus, so the tree's tab is
                    // selected and the tree focused before the key is sent.
                    window.Driver.FocusActionTree();
                    X.Key(window.Driver.Handle(), "F5");

                    // The refresh is not awaited as such; the tree is polled until the new
                    // product's script shows up.
                    Until(() => window.Driver.Nodes().Contains("LormeVexServer products/Beta products/Beta 2/Greet"));
                }
                finally
                {
                    // Deleting in finally leaves HKLM as it was even when the wait fails.
                    Registry.LocalMachine.DeleteSubKeyTree(key);
                }
            }
        }

        [Fact]
        public void ModulesShowUnderTheVersionsTheDownloadedMatrixFitsThemTo()
        {
            string root = Path.Combine(Scratch.NewFolder(), "CMS");
            WriteFile(Path.Combine(root, "1.0.0.0/Install/Setup.ps1"), "Write-Host setup\n");
            WriteFile(Path.Combine(root, "2.0.0.0/Modules/Stats/Stats.ps1"), "Write-Host stats\n");
            string matrixFolder = Scratch.NewFolder();
            string matrix = "<matrix><compatibility><product name=\"CMS\" versions=\"1.0.0.0-2.0.0.0\" />"
                + "<module name=\"Stats\" shippedWithProductVersions=\"2.0.0.0\" /></compatibility></matrix>";

            using (MatrixServer server = new MatrixServer(matrix))
            using (Window window = new Window(Root(root, "CMS products"), server.Uri, matrixFolder))
            {
                // The downloaded text must be saved unchanged as CompatibilityMatrix.config in the
                // configured matrix folder.
                Assert.Equal(matrix, File.ReadAllText(Path.Combine(matrixFolder, "CompatibilityMatrix.config")));
                Assert.Contains("LormeVexServer products/CMS products/Version 1.0.0.0/Modules/Stats", window.Driver.Nodes());
            }
        }

        [Fact]
        public void ActionFromTheTreeAsksForItsValueThenRunsInItsOwnDomainUntilClosed()
        {
            string sitePath = Path.Combine(Scratch.NewFolder(), "site");

            using (Window window = new Window(ShippedRoot))
            {
                // Pressing Run starts the script, which then prompts for its mandatory sitePath.
                window.Driver.Run("LormeVexServer products/LormeVexServer CMS/Version 6.0.0.0/Create Site Folder");

                // Find waits for the visible label window titled exactly 'sitePath:'; the pointer
                // moves onto it, and Tab moves focus into the field after it.
                X.Key(X.Find("^sitePath:$"), "Tab");
                X.Type(sitePath);
                X.Key(null, "Return");

                // web.config exists only once the script has actually run, so this waits out the
                // run itself.
                Until(() => File.Exists(Path.Combine(sitePath, "web.config")));
                // Close turns on once the run has finished; closing the window is what tells the
                // main window, which then offers to refresh.
                Until(() =>
                {
                    // TryClick does nothing while Close is not shown, so each pass of Until tries
                    // again until the main window's refresh label appears.
                    X.TryClick("^Close$");
                    return window.Driver.RefreshShown();
                });
            }
        }

        [Fact]
        public void QuickLinkOfASiteRunsItsModuleWithThatSiteAndApplication()
        {
            // The scratch folder becomes the physical path of the site named Shop.
            string site = Scratch.NewFolder();
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            // Any assembly of version 6.0.0.0 makes the site a CMS 6.0.0.0 site.
            File.Copy(Path.Combine(DeploymentCenter.Folder, "LormeVexServer.Install.dll"), Path.Combine(site, "bin/LormeVexServer.dll"));
            File.WriteAllText(Path.Combine(site, "bin/LormeVexServer.Framework.dll"), "marker");
            // A bare configuration element gives the module a web.config to add its appSetting to.
            File.WriteAllText(Path.Combine(site, "web.config"), "<configuration />");
            // A minimal applicationHost.config has one pool and one site, Shop, on port 17190,
            // whose root application points at the scratch folder; the window reads it through
            // ApplicationHostConfigPath.
            string applicationHost = Path.Combine(Scratch.NewFolder(), "applicationHost.config");
            File.WriteAllText(applicationHost, "<configuration><system.applicationHost><applicationPools><add name=\"DefaultAppPool\" /></applicationPools>"
                + "<sites><site name=\"Shop\" id=\"1\"><application path=\"/\" applicationPool=\"DefaultAppPool\"><virtualDirectory path=\"/\" physicalPath=\"" + site + "\" />"
                + "</application><bindings><binding protocol=\"http\" bindingInformation=\"*:17190:\" /></bindings></site></sites></system.applicationHost></configuration>");

            // Only the application host file is given; the matrix address and folder fall back to
            // Window's defaults.
            using (Window window = new Window(ShippedRoot, null, null, applicationHost))
            {
                window.Driver.SelectSite("Shop");
                // The link's window is found by a title that starts with 'Statistics Module'.
                X.Click("^Statistics Module");

                // The file exists from the start, so the raw text is polled for the key before it
                // is parsed.
                Until(() => File.ReadAllText(Path.Combine(site, "web.config")).Contains("statisticsModule"));
                XmlDocument webConfig = new XmlDocument();
                webConfig.Load(Path.Combine(site, "web.config"));
                // The module writes the name of the site it was started for.
                Assert.Equal("Shop", webConfig.SelectSingleNode("/configuration/appSettings/add[@key='statisticsModule']/@value").Value);
                // Close turns on once the run has finished; closing the window is what tells the
                // main window, which then offers to refresh.
                Until(() =>
                {
                    X.TryClick("^Close$");
                    return window.Driver.RefreshShown();
                });
            }
        }

        [Fact]
        public void RunWritesItsOwnRotatingLogFile()
        {
            // The GUID picks this run's log out of files that other runs left in the shared Logs
            // folder.
            string mark = Guid.NewGuid().ToString("N");
            string script = Path.Combine(Scratch.NewFolder(), "Marks.ps1");
            File.WriteAllText(script, "Write-Host \"" + mark + "\"\n");

            Assert.Equal(0, DeploymentCenter.Run(script));

            // Single fails if no log, or more than one log, contains the mark, which checks that
            // each run writes to its own file.
            string log = Directory.GetFiles(Path.Combine(DeploymentCenter.Folder, "Logs"), "* MelmeRen.exe.log")
                .Single(f => File.ReadAllText(f).Contains(mark));
            // The name is a yyyy-MM-ddTHH mm ss timestamp with spaces in place of the time
            // separators, followed by the program's log name.
            Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d \d\d \d\d MelmeRen\.exe\.log$", Path.GetFileName(log));
        }

        [Fact]
        public void PromptAsksForTextTypedBoolAndCredentialValuesThenForAChoice()
        {
            string folder = Scratch.NewFolder();
            string output = Path.Combine(folder, "out.txt");
            string script = Path.Combine(folder, "Ask.ps1");
            File.WriteAllText(script, AskScript);

            // Each step waits in Find for its window, so answer follows the program's windows as
            // they appear.
            int exitCode = RunAnswering(() =>
            {
                // The credential prompt comes first; Tab moves from the user name label into its
                // field and then into the password field.
                X.Key(X.Find("^User name:$"), "Tab");
                X.Type("admin");
                X.Key(null, "Tab");
                X.Type("secret");
                X.Key(null, "Return");

                // Pointing at the port label brings the value prompt forward; Tab then lands on
                // its first field, title, so 'home' becomes the title and the next field is port.
                X.Key(X.Find("^port:$"), "Tab");
                X.Type("home");
                X.Key(null, "Tab");
                // '8o8o' is not an int, so OK is refused here.
                X.Type("8o8o");
                X.Key(null, "Return");
                // The typed field refuses the value and the prompt stays; back from OK to mend it.
                X.Key(null, "shift+Tab shift+Tab End BackSpace BackSpace BackSpace BackSpace");
                // The four BackSpaces removed the four characters typed before.
                X.Type("8080");
                X.Key(null, "Tab");
                // Space ticks the cache check box, so the script reads True.
                X.Key(null, "space");
                X.Key(null, "Return");

                // Choosing &No makes PromptForChoice return index 1.
                X.Click("^&No$");
                X.Click("^OK$");
            }, script, "-output", output);

            Assert.Equal(0, exitCode);
            // The fields are in the script's order: title, port + 0, cache, user name, the
            // password from the network credential, and the choice index.
            Assert.Equal("home|8080|True|admin|secret|1", File.ReadAllText(output));
        }

        [Fact]
        public void CancelOfAValuePromptOrOfAChoiceEndsTheRunAsCancelled()
        {
            string folder = Scratch.NewFolder();
            string output = Path.Combine(folder, "out.txt");
            string script = Path.Combine(folder, "Choose.ps1");
            File.WriteAllText(script, ChoiceScript);

            // A failure would keep the progress window open; a cancel closes it and ends the run.
            Assert.NotEqual(0, RunAnswering(() => X.Click("^Cancel$"), script, "-output", output));
            // With -name given, only the choice prompt appears, so this checks that cancelling the
            // choice also ends the run.
            Assert.NotEqual(0, RunAnswering(() => X.Click("^Cancel$"), script, "-output", output, "-name", "given"));
            // Neither run reached the script's last line, the only one that writes the file.
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void CommandLineArgumentsBecomeStringsAndSwitches()
        {
            string folder = Scratch.NewFolder();
            string output = Path.Combine(folder, "out.txt");
            string script = Path.Combine(folder, "Args.ps1");
            File.WriteAllText(script, "param([string]$output, [string]$name, [switch]$plain, [bool]$off, [bool]$on, [switch]$last)\n"
                + "[System.IO.File]::WriteAllText($output, \"$name|$plain|$off|$on|$last\")\n");

            // Every argument is passed quoted; the -off:$false and -on:$true forms set bools. The
            // expected output shows that the lone 'stray' value does not change any of the five
            // fields.
            Assert.Equal(0, DeploymentCenter.Run(script, "-output", output, "-name", "a b", "-plain", "-off:$false", "stray", "-on:$true", "-last"));

            Assert.Equal("a b|True|False|True|True", File.ReadAllText(output));
        }

        [Fact]
        public void ConfigurationRootsResolveAgainstTheProgramFolderAndFolderNamesGiveVersions()
        {
            // The startup folder plays the program folder that relative root paths are resolved
            // against.
            string startup = Scratch.NewFolder();
            Directory.CreateDirectory(Path.Combine(startup, "Roots/Relative/1.2.3.4"));
            Directory.CreateDirectory(Path.Combine(startup, "Roots/Relative/Preview"));
            string absolute = Path.Combine(Scratch.NewFolder(), "Absolute");
            Directory.CreateDirectory(Path.Combine(absolute, "2.0"));
            // There are three roots: one relative to the startup folder, one absolute, and one
            // whose folder does not exist.
            MelmeRenSection section = Section("<add path=\"Roots/Relative\" displayName=\"Rel\" /><add path=\"" + absolute + "\" displayName=\"Abs\" />"
                + "<add path=\"Roots/Missing\" displayName=\"Gone\" />");

            InstalledProduct[] products = new ConfigurationProductFinder(startup, section).GetProducts().ToArray();

            // The missing root gives no product; Name is the root's folder name and DisplayName
            // the configured one.
            Assert.Equal(new[] { "Relative|Rel", "Absolute|Abs" }, products.Select(p => p.Name + "|" + p.DisplayName));
            // A folder name that parses as a version gives that version, while 'Preview' does not
            // and yields 0.0; the display name is 'Version ' plus the folder name either way.
            Assert.Equal(new[] { "Version 1.2.3.4|1.2.3.4", "Version Preview|0.0" },
                products[0].Versions.OrderBy(v => v.DisplayName).Select(v => v.DisplayName + "|" + v.Version));
            // An absolute root is used as it stands instead of being joined to the startup folder.
            Assert.Equal(Path.Combine(absolute, "2.0"), products[1].Versions.Single().Path);
        }

        [Fact]
        public void MatrixOffersModulesOfOtherVersionsOnlyWithinBothRanges()
        {
            string root = Scratch.NewFolder();
            WriteFile(Path.Combine(root, "CMS/1.0.0.0/Modules/Own/Own.ps1"), "");
            // Only scripts under Modules/<name>/ count as modules.
            WriteFile(Path.Combine(root, "CMS/1.0.0.0/Install/NotAModule.ps1"), "");
            WriteFile(Path.Combine(root, "CMS/2.0.0.0/Modules/Stats/Stats.ps1"), "");
            WriteFile(Path.Combine(root, "CMS/3.0.0.0/Modules/Late/Late.ps1"), "");
            CompatibilityMatrix matrix = new CompatibilityMatrix(new ConfigurationProductFinder(root, Section("<add path=\"CMS\" displayName=\"CMS\" />")),
                new XmlCompatibilityMatrixData(XDocument.Parse("<matrix>"
                    + "<compatibility><product name=\"CMS\" versions=\"1.0.0.0-2.0.0.0\" /><module name=\"Stats\" shippedWithProductVersions=\"2.0.0.0\" /></compatibility>"
                    + "<compatibility><product name=\"CMS\" versions=\"1.0.0.0\" /><module name=\"Late\" shippedWithProductVersions=\"2.5.0.0-2.9.0.0\" /></compatibility>"
                    + "</matrix>")));

            Assert.Equal(new[] { "Own", "Stats" }, matrix.GetCompatibleModules("CMS", "1.0.0.0").Select(a => a.DisplayName).OrderBy(n => n));
            Assert.Equal(new[] { "Stats" }, matrix.GetCompatibleModules("CMS", "2.0.0.0").Select(a => a.DisplayName));
            Assert.Empty(matrix.GetCompatibleModules("CMS", "2.1.0.0"));
            Assert.Empty(matrix.GetCompatibleModules("Other", "1.0.0.0"));
        }

        [Fact]
        public void ModuleScriptPathsGiveTheProductRangeWithEitherSeparator()
        {
            CompatibilityMatrix matrix = new CompatibilityMatrix(new ProductFinder(), new XmlCompatibilityMatrixData(XDocument.Parse(
                "<matrix><compatibility><product name=\"CMS\" versions=\"5.0.0.0-6.0.0.0\" /><module name=\"Stats\" shippedWithProductVersions=\"6.0.0.0-6.1.0.0\" /></compatibility></matrix>")));

            Assert.Equal("5.0.0.0 - 6.0.0.0", matrix.GetCompatibleProductVersions(Action(@"C:\P\CMS\6.0.0.0\Modules\Stats\Stats.ps1")).ToString());
            Assert.Equal("5.0.0.0 - 6.0.0.0", matrix.GetCompatibleProductVersions(Action("/p/CMS/6.1.0.0/Modules/Stats/Stats.ps1")).ToString());
            Assert.Equal("6.2.0.0", matrix.GetCompatibleProductVersions(Action("/p/CMS/6.2.0.0/Modules/Stats/Stats.ps1")).ToString());
            // The matrix has no entry for Relate, so again only the folder's version comes back.
            Assert.Equal("6.0.0.0", matrix.GetCompatibleProductVersions(Action("/p/Relate/6.0.0.0/Modules/Stats/Stats.ps1")).ToString());
        }

        /// <summary>
        /// The CMS products shipped in the program folder, shown under the display name
        /// 'LormeVexServer CMS'.
        /// </summary>
        private static readonly string ShippedRoot = Root(Path.Combine(DeploymentCenter.Folder, "Products/CMS"), "LormeVexServer CMS");

        private static string Root(string path, string displayName)
        {
            // Builds one add element for the config's roots list, with the values placed in its
            // attributes as given.
            return "<add path=\"" + path + "\" displayName=\"" + displayName + "\" />";
        }

        /// <summary>
        /// Runs a script from the command line while the user answers its windows; ends the
        /// program if a step failed and left it waiting.
        /// </summary>
        private static int RunAnswering(System.Action answer, params string[] args)
        {
            // This is the same command line as DeploymentCenter.Run, but the process is not waited
            // on before answering, because the program stays open on its prompts.
            ProcessStartInfo start = new ProcessStartInfo("mono",
                "MelmeRen.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"").ToArray()));
            start.WorkingDirectory = DeploymentCenter.Folder;
            start.UseShellExecute = false;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                try
                {
                    // answer runs on this thread while the process runs, and works the process's
                    // windows through xdotool.
                    answer();
                    // The run gets sixty seconds after the answers; if it has not exited by then,
                    // the assertion fails.
                    Assert.True(process.WaitForExit(60000));
                    return process.ExitCode;
                }
                finally
                {
                    // A failed step leaves the process open on a window; killing it stops that
                    // window from being in the way of later tests' window searches.
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
        }

        internal static void Until(Func<bool> condition)
        {
            // The deadline is wall-clock time. After the loop, the condition is evaluated once
            // more for the assertion, so a condition with side effects, such as a click, runs one
            // extra time.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(200);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Four mandatory parameters are left unset, so the host asks for them, and the test
        /// answers the credential first and then title, port and cache together; the choice comes
        /// after.
        /// </summary>
        private const string AskScript =
            "param([Parameter(Mandatory=$true)][string]$title, [Parameter(Mandatory=$true)][int]$port,\n"
            + "  [Parameter(Mandatory=$true)][bool]$cache, [Parameter(Mandatory=$true)][System.Management.Automation.PSCredential]$account, [string]$output)\n"
            + "$choices = [System.Management.Automation.Host.ChoiceDescription[]]((New-Object System.Management.Automation.Host.ChoiceDescription \"&Yes\"), (New-Object System.Management.Automation.Host.ChoiceDescription \"&No\"))\n"
            + "$answer = $host.UI.PromptForChoice(\"Confirm\", \"Write the values?\", $choices, 0)\n"
            + "[System.IO.File]::WriteAllText($output, \"$title|$($port + 0)|$cache|$($account.UserName)|$($account.GetNetworkCredential().Password)|$answer\")\n";

        /// <summary>
        /// The file is written only after both the mandatory name and the choice have been
        /// answered.
        /// </summary>
        private const string ChoiceScript =
            "param([Parameter(Mandatory=$true)][string]$name, [string]$output)\n"
            + "$choices = [System.Management.Automation.Host.ChoiceDescription[]]((New-Object System.Management.Automation.Host.ChoiceDescription \"&Yes\"), (New-Object System.Management.Automation.Host.ChoiceDescription \"&No\"))\n"
            + "$null = $host.UI.PromptForChoice(\"Confirm\", \"Go on?\", $choices, 0)\n"
            + "[System.IO.File]::WriteAllText($output, \"went on\")\n";

        private static InstallationAction Action(string scriptPath)
        {
            // Only ScriptPath is read by these tests; the constructor argument is left null.
            InstallationAction action = new InstallationAction(null);
            action.ScriptPath = scriptPath;
            return action;
        }

        private static MelmeRenSection Section(string roots)
        {
            // Each section comes from its own config file in a fresh folder, opened through an exe
            // file map instead of the test host's own config.
            string config = Path.Combine(Scratch.NewFolder(), "MelmeRen.exe.config");
            File.WriteAllText(config, "<configuration><configSections><section name=\"episerver.install\" type=\"LormeVexServer.Install.Configuration.MelmeRenSection, MelmeRen\" /></configSections>"
                + "<episerver.install><roots>" + roots + "</roots></episerver.install></configuration>");
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = config;
            // Single throws unless the file holds exactly one MelmeRenSection.
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).Sections.OfType<MelmeRenSection>().Single();
        }

        private static void WriteFile(string path, string text)
        {
            // Creates any missing parent folders so that nested script paths can be written in one
            // call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// The Deployment Center's window started the way the program starts it (its Main, in an
        /// AppDomain of its own with a copy of the program's config), with the given product roots,
        /// matrix address and folder, and web server file. Disposing closes it.
        /// </summary>
        private sealed class Window : IDisposable
        {
            private readonly AppDomain _domain;
            private readonly Thread _thread;

            internal Window(string roots, Uri matrixUri = null, string matrixFolder = null, string applicationHost = null)
            {
                // Each window has its own scratch folder for its rewritten config, its logs and
                // the default matrix and application host paths.
                string folder = Scratch.NewFolder();
                string config = File.ReadAllText(Path.Combine(DeploymentCenter.Folder, "MelmeRen.exe.config"));
                // Singleline lets .* span line breaks, and because the match is greedy it reaches
                // the last </roots>, replacing the whole list.
                config = Regex.Replace(config, "<roots>.*</roots>", "<roots>" + roots + "</roots>", RegexOptions.Singleline);
                // With no server given, the address is loopback port 1, where the download is
                // expected to fail; Loaded waits for the result whichever way it goes.
                config = Regex.Replace(config, "compatibilityMatrixUri=\"[^\"]*\"", "compatibilityMatrixUri=\"" + (matrixUri ?? new Uri("http://127.0.0.1:1/none.xml")) + "\"");
                config = Regex.Replace(config, "key=\"CompatibilityMatrixDirectoryPath\" value=\"[^\"]*\"", "key=\"CompatibilityMatrixDirectoryPath\" value=\"" + (matrixFolder ?? folder) + "\"");
                config = Regex.Replace(config, "key=\"ApplicationHostConfigPath\" value=\"[^\"]*\"", "key=\"ApplicationHostConfigPath\" value=\"" + (applicationHost ?? Path.Combine(folder, "applicationHost.config")) + "\"");
                // Log paths that begin with Logs/ are moved under the scratch folder, keeping this
                // window's logs apart from the program folder's Logs.
                config = config.Replace("initializeData=\"Logs/", "initializeData=\"" + folder + "/Logs/");
                File.WriteAllText(Path.Combine(folder, "MelmeRen.exe.config"), config);

                AppDomainSetup setup = new AppDomainSetup();
                // Assemblies load from the program folder, while the configuration is the
                // rewritten copy.
                setup.ApplicationBase = DeploymentCenter.Folder;
                setup.ConfigurationFile = Path.Combine(folder, "MelmeRen.exe.config");
                _domain = AppDomain.CreateDomain("Deployment Center", null, setup);
                _thread = new Thread(() =>
                {
                    try
                    {
                        // ExecuteAssembly holds this thread for as long as the program's Main runs
                        // its message loop.
                        _domain.ExecuteAssembly(Path.Combine(DeploymentCenter.Folder, "MelmeRen.exe"));
                    }
                    catch (AppDomainUnloadedException)
                    {
                        // Disposed while still open.
                    }
                });
                // WinForms needs an STA thread; as a background thread, it cannot keep the test
                // process alive if the window stays open.
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.IsBackground = true;
                _thread.Start();
                // The driver lives in the program's domain, so its static Application.OpenForms
                // sees that domain's forms; the test gets a proxy to it.
                Driver = (WindowDriver)_domain.CreateInstanceAndUnwrap(typeof(WindowDriver).Assembly.FullName, typeof(WindowDriver).FullName);
                try
                {
                    // Loaded once the compatibility download has come back, whatever its result.
                    DeploymentCenterWindowTests.Until(Driver.Loaded);
                }
                catch
                {
                    // A constructor that throws hands no object to using, so the domain is torn
                    // down here before the failure is passed on.
                    Dispose();
                    throw;
                }
            }

            internal WindowDriver Driver { get; private set; }

            public void Dispose()
            {
                // Close only posts the form's close; the Join below is what waits for Main to
                // return.
                Driver.Close();
                // Pending requests are flushed inside the domain only if the message loop ended
                // within thirty seconds.
                if (_thread.Join(30000))
                {
                    _domain.DoCallBack(WindowDriver.Flush);
                }
                try
                {
                    // A failed unload is swallowed so that Dispose still completes.
                    AppDomain.Unload(_domain);
                }
                catch (CannotUnloadAppDomainException)
                {
                }
            }
        }

        /// <summary>
        /// Works the window from inside its AppDomain, on its own thread, as the user would.
        /// </summary>
        public class WindowDriver : MarshalByRefObject
        {
            public override object InitializeLifetimeService()
            {
                // A null lease never expires, so the proxy keeps working through long waits.
                return null;
            }

            public bool Loaded()
            {
                // Returns false until a form with a handle exists; after that it is true once
                // CompatibilityLabel is hidden, read on the form's thread.
                return Form != null && Form.IsHandleCreated
                    && (bool)Form.Invoke((Func<bool>)(() => !Control("CompatibilityLabel").Visible));
            }

            public long Handle()
            {
                // The handle crosses the domain as a long, and X.Key passes it to xdotool as a
                // window id.
                return (long)Form.Invoke((Func<long>)(() => Form.Handle.ToInt64()));
            }

            /// <summary>The action tree as paths; versions still showing "Loading..." are opened again first.</summary>
            public string[] Nodes()
            {
                // Controls are read on the thread that owns them, through Invoke.
                return (string[])Form.Invoke((Func<string[]>)(() =>
                {
                    List<string> paths = new List<string>();
                    AddNodes(((TreeView)Control("InstallationTreeView")).Nodes, "", paths);
                    return paths.ToArray();
                }));
            }

            public void FocusActionTree()
            {
                // Tab index 1 holds the action tree.
                Form.Invoke((MethodInvoker)(() =>
                {
                    ((TabControl)Control("deploymentCenterTabs")).SelectedIndex = 1;
                    Control("InstallationTreeView").Focus();
                }));
            }

            /// <summary>Picks the action in the All Actions tree and presses Run.</summary>
            public void Run(string path)
            {
                // Nodes is called first so that versions still loading get expanded before the
                // path is looked up.
                Nodes();
                Form.Invoke((MethodInvoker)(() =>
                {
                    ((TabControl)Control("deploymentCenterTabs")).SelectedIndex = 1;
                    TreeView tree = (TreeView)Control("InstallationTreeView");
                    // Find throws if any segment matches no node, or more than one.
                    tree.SelectedNode = Find(tree.Nodes, path.Split('/'), 0);
                    ((Button)Control("RunButton")).PerformClick();
                }));
            }

            public void SelectSite(string name)
            {
                Form.Invoke((MethodInvoker)(() =>
                {
                    TreeView sites = (TreeView)Control("webApplications");
                    // The whole tree is expanded, then All walks every level, and Single requires
                    // exactly one node with that text.
                    sites.ExpandAll();
                    sites.SelectedNode = All(sites.Nodes).Single(n => n.Text == name);
                }));
            }

            public bool RefreshShown()
            {
                return (bool)Form.Invoke((Func<bool>)(() => Control("refreshLabel").Visible));
            }

            public void Close()
            {
                if (Form != null)
                {
                    // BeginInvoke posts the close and returns at once, so the cross-domain call
                    // does not wait on the form's closing.
                    Form.BeginInvoke((MethodInvoker)(() => Form.Close()));
                }
            }

            /// <summary>Sends this domain's last window requests to the display once its loop has ended.</summary>
            public static void Flush()
            {
                Application.DoEvents();
            }

            private static Form Form
            {
                // The first open form is the main window; it is null before Main shows it, which
                // Loaded and Close allow for.
                get { return Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null; }
            }

            private static Control Control(string name)
            {
                // Searches every nested control by name; Single requires exactly one match.
                return Form.Controls.Find(name, true).Single();
            }

            private static void AddNodes(TreeNodeCollection nodes, string parent, List<string> paths)
            {
                foreach (TreeNode node in nodes)
                {
                    // A first child named 'Loading...' marks a node whose children are not filled
                    // in yet.
                    if (node.Nodes.Count > 0 && node.Nodes[0].Text == "Loading...")
                    {
                        // Mono raises AfterExpand for the first expand before the window listens to it.
                        node.Collapse();
                        node.Expand();
                    }
                    paths.Add(parent + node.Text);
                    // Children get the parent's path plus '/', giving texts such as 'A/B/C'.
                    AddNodes(node.Nodes, parent + node.Text + "/", paths);
                }
            }

            private static TreeNode Find(TreeNodeCollection nodes, string[] names, int index)
            {
                TreeNode node = nodes.Cast<TreeNode>().Single(n => n.Text == names[index]);
                // Each call matches one segment at its own level and recurses into that node until
                // the last segment.
                return index == names.Length - 1 ? node : Find(node.Nodes, names, index + 1);
            }

            private static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
            {
                // Flattens the tree in pre-order, each node before its children.
                return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
            }
        }

        /// <summary>
        /// Serves one compatibility matrix on a free loopback port.
        /// </summary>
        private sealed class MatrixServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();

            internal MatrixServer(string matrix)
            {
                // Port 0 lets the system pick a free port, and the probe is stopped so that
                // HttpListener can bind it.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Uri = new Uri("http://127.0.0.1:" + port + "/compatibility/compatibilitymatrix.xml");
                // The prefix covers the whole port, so a request for any path on it receives the
                // matrix.
                _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                _listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // GetContext blocks until a request arrives, and every request gets
                            // the same UTF-8 body with the response's default status.
                            HttpListenerContext context = _listener.GetContext();
                            byte[] body = Encoding.UTF8.GetBytes(matrix);
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // The listener was stopped.
                    }
                }) { IsBackground = true }.Start();
            }

            internal Uri Uri { get; private set; }

            public void Dispose()
            {
                // Closing makes the blocked GetContext throw, which ends the serving thread.
                _listener.Close();
            }
        }

        /// <summary>
        /// Finds, clicks and types into windows on the X display with xdotool, as a user would.
        /// </summary>
        private static class X
        {
            internal static string Find(string name)
            {
                string found = "";
                DeploymentCenterWindowTests.Until(() =>
                {
                    // search prints one window id per line for each visible window whose name
                    // matches the regular expression; Until retries until there is at least one.
                    found = Xdotool("search --onlyvisible --name \"" + name + "\"").Trim();
                    return found.Length > 0;
                });
                // A short pause after the window appears, before input is sent to it.
                Thread.Sleep(300);
                // Of several matches, the last id listed is used.
                return found.Split('\n').Last();
            }

            internal static void Click(string name)
            {
                // Moves the pointer to 4,4 inside the window and clicks button 1.
                Xdotool("mousemove --window " + Find(name) + " 4 4 click 1");
            }

            /// <summary>Clicks the window if it is shown now.</summary>
            internal static void TryClick(string name)
            {
                string found = Xdotool("search --onlyvisible --name \"" + name + "\"").Trim();
                if (found.Length > 0)
                {
                    Xdotool("mousemove --window " + found.Split('\n').Last() + " 4 4 click 1");
                }
            }

            internal static void Key(object window, string key)
            {
                if (window != null)
                {
                    // With an id, the pointer moves into that window first; with null, the keys go
                    // wherever focus is now.
                    Xdotool("mousemove --window " + window + " 4 4");
                }
                // key accepts several space-separated keystrokes, as in the shift+Tab sequence
                // above.
                Xdotool("key " + key);
            }

            internal static void Type(string text)
            {
                // Characters go out 20 ms apart, with the text placed between double quotes on
                // xdotool's command line.
                Xdotool("type --delay 20 \"" + text + "\"");
            }

            private static string Xdotool(string arguments)
            {
                ProcessStartInfo start = new ProcessStartInfo("xdotool", arguments);
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                using (Process process = Process.Start(start))
                {
                    // Output is read to the end before WaitForExit, so xdotool cannot block on a
                    // full pipe.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
            }
        }
    }
}

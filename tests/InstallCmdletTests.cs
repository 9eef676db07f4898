using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The cmdlets of the install core, run from scripts by the Deployment Center: the shipped
    /// maintenance actions, and small scripts written here for the cmdlets no action uses. A script
    /// checks what a cmdlet returns itself and fails (non-zero exit code) when it is wrong.
    /// </summary>
    public class InstallCmdletTests
    {
        /// <summary>
        /// Every written script starts with these lines. The param block gives names to the -folder
        /// and -uiLevel arguments that RunScript always passes. Add-PSSnapin runs before any line
        /// the test adds, because the script runs from top to bottom.
        /// </summary>
        private const string Header = "param([string]$folder, [string]$uiLevel)\nAdd-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0\n";
        private static readonly string ShippedFolder = Path.Combine(DeploymentCenter.Folder, "Products/CMS/6.0.0.0/Install");

        [Fact]
        public void XmlCmdletsChangeNodesAndAttributes()
        {
            // Each test gets its own folder, so the fixed name Script.ps1 and the files written
            // here never collide between tests.
            string folder = Scratch.NewFolder();
            string config = Write(folder, "web.config",
                "<configuration><appSettings><add key='a' value='1' /><add key='b' value='2' /></appSettings>" +
                "<old><item name='x' /></old><target /><gone /></configuration>");

            // A failed check inside the script throws. Under uiLevel 2 that ends the run with a
            // non-zero code, so this one assertion also covers the two in-script existence checks.
            Assert.Equal(0, RunScript(folder,
                "$c = Join-Path $folder 'web.config'\n" +
                "Set-LormeVexXmlAttribute -TargetFilePath $c -ElementXPath \"//add[@key='a']\" -AttributeName value -AttributeValue 11\n" +
                "Add-LormeVexXmlAttribute -TargetFilePath $c -ElementXPath //add -AttributeName value -AttributeValue 99\n" +
                "Add-LormeVexXmlAttribute -TargetFilePath $c -ElementXPath //add -AttributeName extra -AttributeValue e\n" +
                "Move-LormeVexXmlNode -TargetFilePath $c -SourceNodeXPath /configuration/old/item -DestinationNodeXPath /configuration/target\n" +
                "Rename-LormeVexXmlNode -TargetFilePath $c -ElementXPath /configuration/old -NewName renamed\n" +
                "Rename-LormeVexXmlNode -TargetFilePath $c -ElementXPath /configuration/target -NewName skipped -Condition /configuration/none\n" +
                "Remove-LormeVexXmlNode -TargetFilePath $c -NodeXPath /configuration/gone\n" +
                "if (-not (Get-LormeVexXmlNodeExists -TargetFilePath $c -NodeXPath /configuration/target/item)) { throw 'not moved' }\n" +
                "if (Get-LormeVexXmlNodeExists -TargetFilePath $c -NodeXPath /configuration/gone) { throw 'not removed' }\n"));

            // Traced through the script: a's value becomes 11. Adding value=99 to every add leaves
            // the existing values 11 and 2 alone, while extra=e is new and lands on both. item
            // moves into target and the emptied old is renamed. The conditional rename is skipped
            // because /configuration/none does not exist. gone is removed.
            Assert.Equal("<configuration><appSettings><add key=\"a\" value=\"11\" extra=\"e\" /><add key=\"b\" value=\"2\" extra=\"e\" /></appSettings>" +
                "<renamed /><target><item name=\"x\" /></target></configuration>", Load(config).DocumentElement.OuterXml);
        }

        [Fact]
        public void ExpandedConfigurationAndAssemblyRedirectsReachTheConfigSourceFiles()
        {
            string folder = Scratch.NewFolder();
            string config = Write(folder, "web.config",
                "<configuration><connectionStrings configSource='connectionStrings.config' /></configuration>");
            string connectionStrings = Write(folder, "connectionStrings.config",
                "<connectionStrings><add name='db' connectionString='Server=old' /></connectionStrings>");
            // The xunit assembly is a real assembly on disk, giving -SourceAssemblyPath something
            // to read. Its redirect is removed again at the end of the script, so it does not
            // count below.
            string assembly = typeof(Assert).Assembly.Location;

            // Changing $doc.configuration.connectionStrings.add only works if
            // Get-LormeVexExpandedConfiguration has pulled the configSource file's content into
            // the document.
            Assert.Equal(0, RunScript(folder,
                "$c = Join-Path $folder 'web.config'\n" +
                "$doc = Get-LormeVexExpandedConfiguration -ConfigurationFilePath $c\n" +
                "$doc.configuration.connectionStrings.add.connectionString = 'Server=new'\n" +
                "Set-LormeVexExpandedConfiguration -ConfigurationFilePath $c -XmlDocument $doc\n" +
                "Add-LormeVexAssemblyRedirect -TargetFilePath $c -SourceAssemblyPath '" + assembly + "'\n" +
                "Add-LormeVexAssemblyRedirect -TargetFilePath $c -SourceAssemblyName 'Old.Lib, Version=2.1.0.0, Culture=neutral, PublicKeyToken=0123456789abcdef' -OldVersion 1.0.0.0-2.0.0.0\n" +
                "Add-LormeVexAssemblyRedirect -TargetFilePath $c -SourceAssemblyName 'Gone.Lib, Version=3.0.0.0, Culture=neutral, PublicKeyToken=0123456789abcdef'\n" +
                "Remove-LormeVexAssemblyRedirect -TargetFilePath $c -SourceAssemblyName 'Gone.Lib, Version=3.0.0.0, Culture=neutral, PublicKeyToken=0123456789abcdef'\n" +
                "Remove-LormeVexAssemblyRedirect -TargetFilePath $c -SourceAssemblyPath '" + assembly + "'\n"));

            // The new connection string ends up in connectionStrings.config. The next assertion
            // checks that web.config still points there through configSource instead of holding
            // the content inline.
            Assert.Equal("Server=new", Load(connectionStrings).SelectSingleNode("/connectionStrings/add/@connectionString").Value);
            XmlDocument doc = Load(config);
            Assert.Equal("connectionStrings.config", doc.SelectSingleNode("/configuration/connectionStrings/@configSource").Value);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            // The bindingRedirect elements are in the asm.v1 namespace, so the XPath needs a
            // prefix bound to it. Without one the query finds nothing.
            ns.AddNamespace("a", "urn:schemas-microsoft-com:asm.v1");
            XmlElement redirect = (XmlElement)doc.SelectSingleNode("//a:dependentAssembly[a:assemblyIdentity/@name='Old.Lib']/a:bindingRedirect", ns);
            // The explicit -OldVersion range is kept as given. newVersion is the Version part of
            // the assembly name, 2.1.0.0.
            Assert.Equal("1.0.0.0-2.0.0.0", redirect.GetAttribute("oldVersion"));
            Assert.Equal("2.1.0.0", redirect.GetAttribute("newVersion"));
            // Three redirects were added and two removed (Gone.Lib by name, the xunit assembly by
            // path), which leaves only Old.Lib's dependentAssembly.
            Assert.Equal(1, doc.SelectNodes("//a:dependentAssembly", ns).Count);
        }

        [Fact]
        public void UpdateXmlFileAppliesEachInstruction()
        {
            string folder = Scratch.NewFolder();
            string config = Write(folder, "web.config",
                "<configuration><appSettings><add key='a' value='1' /><add key='b' value='2' /></appSettings>" +
                "<old><item /></old><moveMe /><target /></configuration>");
            // __keyAttributes and #value# are markers for Update-LormeVexXmlFile. The expected
            // result shows neither survives: the attribute is dropped and the placeholder is
            // replaced through -Replaces.
            Write(folder, "changes.xml",
                "<modifications>" +
                "<add path='/configuration/appSettings'><add __keyAttributes='key' key='c' value='#value#' /></add>" +
                "<addBlock path='/configuration'><system.web><compilation debug='false' /></system.web></addBlock>" +
                "<set path=\"//add[@key='a']\" attributeName='value' attributeValue='set' />" +
                "<setAttribute path=\"//add[@key='b']\" attributeName='value' attributeValue='setAttribute' />" +
                "<addAttribute path='//add' attributeName='value' attributeValue='not added' />" +
                "<addAttribute path='//add' attributeName='extra' attributeValue='added' />" +
                "<remove path='/configuration/old/item' />" +
                "<move path='/configuration/moveMe' destinationPath='/configuration/target' />" +
                "<delete path='/configuration/old' />" +
                "</modifications>");

            Assert.Equal(0, RunScript(folder,
                "Update-LormeVexXmlFile -TargetFilePath (Join-Path $folder 'web.config') -ModificationFilePath (Join-Path $folder 'changes.xml') -Replaces '#value#=3'\n"));

            // The instructions apply in file order. The add of c comes before the addAttribute of
            // extra, so c gets extra="added" too. The addAttribute of 'not added' does not
            // overwrite value on any add. set and setAttribute both replace it. addBlock appends
            // system.web as the last child. old is deleted after its item was removed. moveMe ends
            // up inside target.
            Assert.Equal("<configuration><appSettings>" +
                "<add key=\"a\" value=\"set\" extra=\"added\" /><add key=\"b\" value=\"setAttribute\" extra=\"added\" /><add key=\"c\" value=\"3\" extra=\"added\" />" +
                "</appSettings><target><moveMe /></target><system.web><compilation debug=\"false\" /></system.web></configuration>",
                Load(config).DocumentElement.OuterXml);
        }

        [Fact]
        public void FailingInstructionRollsBackTheInstructionsBeforeIt()
        {
            string folder = Scratch.NewFolder();
            string config = Write(folder, "web.config",
                "<configuration><appSettings><add key='a' value='1' /></appSettings><connectionStrings configSource='cs.config' /></configuration>");
            // The db entry lives only in cs.config through configSource. The second set therefore
            // reaches a different file than the first, and the rollback has to restore both.
            string connectionStrings = Write(folder, "cs.config", "<connectionStrings><add name='db' connectionString='Server=old' /></connectionStrings>");
            // The texts are captured before the run and compared as strings, so the rollback must
            // give back each file unchanged to the byte, formatting included.
            string configBefore = File.ReadAllText(config);
            string connectionStringsBefore = File.ReadAllText(connectionStrings);
            // The first two instructions succeed. The move's destination '///' is not a valid
            // XPath, so the third one fails after changes are already made in both files.
            Write(folder, "changes.xml",
                "<modifications>" +
                "<set path=\"//add[@key='a']\" attributeName='value' attributeValue='changed' />" +
                "<set path=\"//add[@name='db']\" attributeName='connectionString' attributeValue='Server=changed' />" +
                "<move path='/configuration/appSettings' destinationPath='///' />" +
                "</modifications>");

            Assert.NotEqual(0, RunScript(folder,
                "Update-LormeVexXmlFile -TargetFilePath (Join-Path $folder 'web.config') -ModificationFilePath (Join-Path $folder 'changes.xml')\n"));

            Assert.Equal(configBefore, File.ReadAllText(config));
            Assert.Equal(connectionStringsBefore, File.ReadAllText(connectionStrings));
        }

        [Fact]
        public void SetMachineKeyWritesNewKeysIntoTheSitesWebConfig()
        {
            string sitePath = Path.Combine(Scratch.NewFolder(), "site");
            string siteName = NewSite(sitePath);
            try
            {
                // The script runs twice on the same site, so the second run meets a machineKey
                // that already exists.
                Assert.Equal(0, DeploymentCenter.Run(Path.Combine(ShippedFolder, "SetMachineKey.ps1"), "-siteName", siteName));
                Assert.Equal(0, DeploymentCenter.Run(Path.Combine(ShippedFolder, "SetMachineKey.ps1"), "-siteName", siteName));

                XmlNodeList keys = Load(Path.Combine(sitePath, "web.config")).SelectNodes("/configuration/system.web/machineKey");
                // After two runs there is still one machineKey element: the second run replaced
                // the keys and did not add another element.
                Assert.Equal(1, keys.Count);
                // The keys are uppercase hex: 128 characters for the validation key (64 bytes) and
                // 48 for the decryption key (24 bytes).
                Assert.Matches("^[0-9A-F]{128}$", ((XmlElement)keys[0]).GetAttribute("validationKey"));
                Assert.Matches("^[0-9A-F]{48}$", ((XmlElement)keys[0]).GetAttribute("decryptionKey"));
            }
            finally
            {
                RemoveFromWebServer(siteName);
            }
        }

        [Fact]
        public void BackUpAndRestoreSiteFolderThroughAZipFile()
        {
            string folder = Scratch.NewFolder();
            string sitePath = Path.Combine(folder, "site");
            string siteName = NewSite(sitePath);
            // The backups folder is not created here. BackUpSite.ps1 gets a zip path whose folder
            // does not exist yet and must still exit with 0.
            string zip = Path.Combine(folder, "backups", "site.zip");
            // The site's bin folder is created by Write. page.txt is the content whose saved text
            // the restore must bring back.
            Write(sitePath, "bin/page.txt", "saved");
            try
            {
                Assert.Equal(0, DeploymentCenter.Run(Path.Combine(ShippedFolder, "BackUpSite.ps1"), "-siteName", siteName, "-zipFilePath", zip));
                // The site is changed and web.config is deleted after the backup. Only a restore
                // from the zip can make the next two assertions pass.
                File.WriteAllText(Path.Combine(sitePath, "bin/page.txt"), "changed");
                File.Delete(Path.Combine(sitePath, "web.config"));

                Assert.Equal(0, DeploymentCenter.Run(Path.Combine(ShippedFolder, "RestoreSite.ps1"), "-siteName", siteName, "-zipFilePath", zip));

                Assert.Equal("saved", File.ReadAllText(Path.Combine(sitePath, "bin/page.txt")));
                Assert.True(File.Exists(Path.Combine(sitePath, "web.config")));
            }
            finally
            {
                RemoveFromWebServer(siteName);
            }
        }

        [Fact]
        public void FileCmdletsCopyMoveAndRemove()
        {
            string folder = Scratch.NewFolder();
            Write(folder, "source/a.txt", "a");
            Write(folder, "source/sub/b.txt", "b");

            // Remove-LormeVexFiles on moved has no -Recursive, so moved/a.txt goes and
            // moved/sub/b.txt stays. RemoveEmptyParents removes new/deep but keeps new, which
            // still holds moved.txt. source/sub goes together with b.txt.
            Assert.Equal(0, RunScript(folder,
                "New-LormeVexDirectory -DirectoryPath (Join-Path $folder 'new/deep')\n" +
                "Copy-LormeVexFile -SourceFilePath (Join-Path $folder 'source/a.txt') -DestinationFilePath (Join-Path $folder 'new/a.txt')\n" +
                "Move-LormeVexFile -SourceFilePath (Join-Path $folder 'new/a.txt') -DestinationFilePath (Join-Path $folder 'new/moved.txt')\n" +
                "Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $folder 'source') -DestinationDirectoryPath (Join-Path $folder 'copy') -Recursive\n" +
                "Move-LormeVexDirectory -SourceDirectoryPath (Join-Path $folder 'copy') -DestinationDirectoryPath (Join-Path $folder 'moved')\n" +
                "Remove-LormeVexFiles -DirectoryPath (Join-Path $folder 'moved') -Include '*.txt'\n" +
                "Remove-LormeVexDirectory -DirectoryPath (Join-Path $folder 'new/deep') -RemoveEmptyParents\n" +
                "Remove-LormeVexDirectory -DirectoryPath (Join-Path $folder 'source/sub')\n"));

            Assert.Equal(new[] { "moved/sub/b.txt", "new/moved.txt", "source/a.txt" }, Files(folder));
            Assert.Equal("a", File.ReadAllText(Path.Combine(folder, "new/moved.txt")));
        }

        [Fact]
        public void MovingAMissingFileOrFolderOntoOneThatExistsFailsAndLeavesIt()
        {
            string folder = Scratch.NewFolder();
            Write(folder, "there.txt", "kept");
            Write(folder, "there/b.txt", "kept");

            // Each move runs in a script of its own, because under uiLevel 2 the first failure
            // ends the run. The second move would never be reached in the same script.
            Assert.NotEqual(0, RunScript(folder,
                "Move-LormeVexFile -SourceFilePath (Join-Path $folder 'missing.txt') -DestinationFilePath (Join-Path $folder 'there.txt')\n"));
            Assert.NotEqual(0, RunScript(folder,
                "Move-LormeVexDirectory -SourceDirectoryPath (Join-Path $folder 'missing') -DestinationDirectoryPath (Join-Path $folder 'there')\n"));

            // Both failed moves left the existing targets, and their content, where they were.
            Assert.Equal(new[] { "there.txt", "there/b.txt" }, Files(folder));
        }

        [Fact]
        public void CopyFilesMasksAndRecursion()
        {
            string folder = Scratch.NewFolder();
            Write(folder, "source/a.txt", "a");
            Write(folder, "source/b.log", "b");
            Write(folder, "source/sub/c.txt", "c");
            Write(folder, "source/sub/d.log", "d");

            Assert.Equal(0, RunScript(folder,
                "$s = Join-Path $folder 'source'\n" +
                "Copy-LormeVexFiles -SourceDirectoryPath $s -DestinationDirectoryPath (Join-Path $folder 'include') -Include '*.TXT' -Recursive\n" +
                "Copy-LormeVexFiles -SourceDirectoryPath $s -DestinationDirectoryPath (Join-Path $folder 'exclude') -Exclude '*.txt'\n" +
                "Copy-LormeVexFiles -SourceDirectoryPath $s -DestinationDirectoryPath (Join-Path $folder 'mask') -Include '?.*'\n" +
                "Remove-LormeVexFiles -DirectoryPath $s -Exclude '*.txt' -Recursive\n"));

            Assert.Equal(new[] { "exclude/b.log", "include/a.txt", "include/sub/c.txt", "mask/a.txt", "mask/b.log", "source/a.txt", "source/sub/c.txt" },
                Files(folder));
        }

        [Fact]
        public void RegistryCmdletsSetAndRemoveValuesUnderLocalMachine()
        {
            // A new GUID per run keeps the key apart from any left by an earlier run.
            string key = @"Software\LormeVexServerTest" + Guid.NewGuid().ToString("N");
            try
            {
                Assert.Equal(0, RunScript(Scratch.NewFolder(),
                    "Set-LormeVexRegistryValue -KeyName '" + key + "' -ValueName InstallPath -Value '/srv/site'\n" +
                    "Set-LormeVexRegistryValue -KeyName '" + key + "' -ValueName Count -Value 5\n" +
                    "Set-LormeVexRegistryValue -KeyName '" + key + "' -ValueName Old -Value x\n" +
                    "if ((Get-LormeVexRegistryValue -KeyName '" + key + "' -ValueName InstallPath) -ne '/srv/site') { throw 'not read' }\n" +
                    "Remove-LormeVexRegistryValue -KeyName '" + key + "' -ValueName Old\n"));

                using (RegistryKey written = Registry.LocalMachine.OpenSubKey(key))
                {
                    // Old was written and removed, so exactly the other two value names remain.
                    Assert.Equal(new[] { "Count", "InstallPath" }, written.GetValueNames().OrderBy(n => n).ToArray());
                    Assert.Equal("/srv/site", written.GetValue("InstallPath"));
                    // Comparing with the int 5 means Count was stored as an integer, not as the
                    // string "5".
                    Assert.Equal(5, written.GetValue("Count"));
                }
            }
            finally
            {
                // With false, DeleteSubKeyTree does not throw when the key was never created
                // because the script failed early.
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void WebServerCmdletsCreateChangeAndRemoveSitesAndPools()
        {
            string folder = Scratch.NewFolder();
            // The name is T plus eight hex digits, and it also names the pool (name + "Pool"), so
            // cleanup can find both.
            string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                // The second New-LormeVexWebApp names the same site with -ApplicationName, so it
                // adds an application to the existing site. The assertions below expect one site
                // holding both applications. GetWebApplication takes '' for the root application.
                Assert.Equal(0, RunScript(folder,
                    "New-LormeVexAppPool -AppPoolName " + name + "Pool -RuntimeVersion v2.0\n" +
                    "if ((Get-LormeVexAppPool -AppPoolName " + name + "Pool).Name -ne '" + name + "Pool') { throw 'no pool' }\n" +
                    "New-LormeVexWebApp -SiteName " + name + " -SitePath $folder -AppPoolName " + name + "Pool -Bindings 'http:*:18080'\n" +
                    "New-LormeVexWebApp -SiteName " + name + " -ApplicationName app -SitePath (Join-Path $folder 'app') -Bindings 'http:*:18080'\n" +
                    "New-LormeVexWebVirtualDirectory -SiteName " + name + " -Name files -PhysicalPath (Join-Path $folder 'files')\n" +
                    "Set-LormeVexWebApp -SiteName " + name + " -ApplicationName app -AppPoolName " + name + "Pool\n" +
                    "if ((Get-LormeVexWebApp -SiteName " + name + " -ApplicationName app).AppPoolName -ne '" + name + "Pool') { throw 'not moved' }\n" +
                    "if ((Get-LormeVexWebServer).GetWebApplication('" + name + "', '').PhysicalPath -ne $folder) { throw 'no site' }\n" +
                    "Unload-LormeVexSite -SiteName " + name + "\n"));

                XElement site = Site(name);
                // The root application kept the pool it was created with, and app was moved onto
                // it by Set-LormeVexWebApp.
                Assert.Equal(new[] { "/:" + name + "Pool", "/app:" + name + "Pool" },
                    site.Elements("application").Select(a => a.Attribute("path").Value + ":" + a.Attribute("applicationPool").Value));
                Assert.Equal(Path.Combine(folder, "files"), site.Descendants("virtualDirectory").Single(v => v.Attribute("path").Value == "/files").Attribute("physicalPath").Value);

                // The child application is removed before the root. Once both are gone, the site
                // and its pool are both expected to be absent from the configuration.
                Assert.Equal(0, RunScript(folder,
                    "Remove-LormeVexWebApp -SiteName " + name + " -ApplicationName app -TryRemoveAppPool\n" +
                    "Remove-LormeVexWebApp -SiteName " + name + " -TryRemoveAppPool\n"));
                Assert.Null(Site(name));
                Assert.Null(Pool(name + "Pool"));
            }
            finally
            {
                RemoveFromWebServer(name, name + "Pool");
            }
        }

        [Fact]
        public void ChangeAppPoolCreatesThePoolAndMovesTheSiteAndRecycleRestartsIt()
        {
            string siteName = NewSite(Path.Combine(Scratch.NewFolder(), "site"));
            string pool = siteName + "Pool";
            try
            {
                // The pool does not exist yet. ChangeAppPool.ps1 has to create it with Classic
                // mode and move the site's root application onto it.
                Assert.Equal(0, DeploymentCenter.Run(Path.Combine(ShippedFolder, "ChangeAppPool.ps1"), "-siteName", siteName, "-appPoolName", pool, "-pipelineMode", "Classic"));
                Assert.Equal(pool, Site(siteName).Element("application").Attribute("applicationPool").Value);
                Assert.Equal("Classic", Pool(pool).Attribute("managedPipelineMode").Value);
                // A freshly created pool has no state attribute. Only the recycle below writes
                // state="Started".
                Assert.Null(Pool(pool).Attribute("state"));

                Assert.Equal(0, DeploymentCenter.Run(Path.Combine(ShippedFolder, "RecycleSite.ps1"), "-siteName", siteName));
                Assert.Equal("Started", Pool(pool).Attribute("state").Value);
            }
            finally
            {
                RemoveFromWebServer(siteName, pool);
            }
        }

        [Fact]
        public void BindingStringsGiveOneBindingEachAndABadOneCreatesNothing()
        {
            string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                // Bindings are split at '|' into three, each read as protocol:host:port with extra
                // fields after that. HTTPS becomes https. bindingInformation is written as
                // "*:port:host", with the host left empty for '*'. The default and ui fields do
                // not show in it.
                Assert.Equal(0, RunScript(Scratch.NewFolder(),
                    "New-LormeVexWebApp -SiteName " + name + " -SitePath $folder -Bindings 'http:*:18080:default|HTTPS:www.example.test:18443|http:other.test:18080:default:ui'\n"));
                Assert.Equal(new[] { "http *:18080:", "https *:18443:www.example.test", "http *:18080:other.test" },
                    Site(name).Descendants("binding").Select(b => b.Attribute("protocol").Value + " " + b.Attribute("bindingInformation").Value));

                // 'http:*' has no port, so the second binding is bad. Site(name + "Bad") is then
                // asserted null: even the valid first binding is not left behind as a site.
                Assert.NotEqual(0, RunScript(Scratch.NewFolder(),
                    "New-LormeVexWebApp -SiteName " + name + "Bad -SitePath $folder -Bindings 'http:*:18080|http:*'\n"));
                Assert.Null(Site(name + "Bad"));
            }
            finally
            {
                RemoveFromWebServer(name);
                RemoveFromWebServer(name + "Bad");
            }
        }

        [Fact]
        public void ProgressCmdletsReachTheProgressWindow()
        {
            string marker = Guid.NewGuid().ToString("N");

            Assert.Equal(0, RunScript(Scratch.NewFolder(),
                "Set-LormeVexProgressStatus -Activity Installing -Status " + marker + "\n" +
                "Add-LormeVexProgressPercentComplete -Percent 40\n"));

            // Single requires exactly one log file under Logs to hold the marker. The marker is a
            // new GUID, so earlier runs cannot match.
            string log = Directory.GetFiles(Path.Combine(DeploymentCenter.Folder, "Logs"), "*", SearchOption.AllDirectories)
                .Select(f => ReadShared(f)).Single(text => text.Contains(marker));
            // Two lines are expected to carry "Installing - marker" after the two calls, one for
            // the status and one for the percent.
            Assert.Equal(2, log.Split('\n').Count(line => line.Contains("Installing - " + marker)));
            // A percent of 140 is expected to be refused, giving a non-zero exit code.
            Assert.NotEqual(0, RunScript(Scratch.NewFolder(), "Add-LormeVexProgressPercentComplete -Percent 140\n"));
        }

        [Fact]
        public void AProcessRunByTheInstallationManagerMayWriteMoreThanAPipeHolds()
        {
            // The way aspnet_regsql runs: the output is redirected and the run waits for the exit.
            Assert.Equal(0, RunScript(Scratch.NewFolder(),
                "$code = [LormeVexServer.Install.InstallationManager]::Create().ExecuteProcess('/bin/sh', '-c \"seq 1 100000\"', 20000, $true)\n" +
                "if ($code -ne 0) { throw \"exit code $code\" }\n"));
        }

        [Fact]
        public void DatabaseUpgradeScriptsOverlappingAVersionRangeAreListed()
        {
            string folder = Scratch.NewFolder();
            // The names are "from" + "to" + "to" version, each version in four parts of four
            // digits.
            foreach (string name in new[] { "0001.0000.0000.0000to0002.0000.0000.0000.sql", "0002.0000.0000.0000to0003.0000.0000.0000.sql",
                "0003.0000.0000.0000to0004.0000.0000.0000.sql", "0004.0000.0000.0000to0005.0000.0000.0000.sql" })
            {
                Write(folder, "scripts/" + name, "-- upgrade");
            }

            Assert.Equal(0, RunScript(folder,
                "$found = Get-DatabaseUpgradeScripts -Folder (Join-Path $folder 'scripts') -GetScriptsFromVersion 2.5.0.0 -GetScriptsToVersion 3.5.0.0\n" +
                "foreach ($s in $found) { Copy-LormeVexFile -SourceFilePath $s -DestinationFilePath (Join-Path (Join-Path $folder 'found') (Split-Path $s -Leaf)) }\n"));

            Assert.Equal(new[] { "found/0002.0000.0000.0000to0003.0000.0000.0000.sql", "found/0003.0000.0000.0000to0004.0000.0000.0000.sql" },
                Files(folder).Where(f => f.StartsWith("found/")));
        }

        [Fact]
        public void CompatibleProductVersionsComeFromTheMatrix()
        {
            string folder = Scratch.NewFolder();
            Write(folder, "matrix/CompatibilityMatrix.config",
                "<compatibilityMatrix><compatibility><product name='CMS' versions='6.0.0.0-6.5.0.0' /><module name='Search' shippedWithProductVersions='6.0.0.0-6.1.0.0' /></compatibility></compatibilityMatrix>");

            Assert.Equal(0, RunScript(folder,
                "$m = Join-Path $folder 'matrix'\n" +
                "$range = Get-CompatibleProductVersions -ModuleScriptPath (Join-Path $folder 'CMS/6.0.0.0/Modules/Search/Install.ps1') -CompatibilityMatrixDirectoryPath $m\n" +
                "if ($range.ToString() -ne '6.0.0.0 - 6.5.0.0') { throw \"matrix range $range\" }\n" +
                "$range = Get-CompatibleProductVersions -ModuleScriptPath (Join-Path $folder 'CMS/6.2.0.0/Modules/Other/Install.ps1') -CompatibilityMatrixDirectoryPath $m\n" +
                "if ($range.ToString() -ne '6.2.0.0') { throw \"own range $range\" }\n"));
        }

        /// <summary>
        /// Runs a script of the header and the given lines with -folder and -uiLevel 2, so that a
        /// failure ends the run at once.
        /// </summary>
        private static int RunScript(string folder, string lines)
        {
            // Script.ps1 is overwritten on each call, so a folder holds only its latest script.
            // Files leaves that name out.
            string script = Write(folder, "Script.ps1", Header + lines);
            // uiLevel 2 is what makes a failure end the run at once, per the summary above.
            return DeploymentCenter.Run(script, "-folder", folder, "-uiLevel", "2");
        }

        /// <summary>
        /// Creates a site of a new name on the web server, its folder holding a web.config.
        /// </summary>
        private static string NewSite(string sitePath)
        {
            // The name is T plus eight hex digits. Every site made here binds http *:18080.
            string siteName = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Write(sitePath, "web.config", "<configuration><appSettings /></configuration>");
            // Site creation runs in its own scratch folder, so its Script.ps1 does not land in the
            // site folder.
            Assert.Equal(0, RunScript(Scratch.NewFolder(),
                "New-LormeVexWebApp -SiteName " + siteName + " -SitePath '" + sitePath + "' -Bindings 'http:*:18080'\n"));
            return siteName;
        }

        private static string ApplicationHostConfig
        {
            get { return Path.Combine(DeploymentCenter.Folder, "applicationHost.config"); }
        }

        private static XElement Site(string name)
        {
            // SingleOrDefault gives null when no site has the name, and throws if two share it.
            return XDocument.Load(ApplicationHostConfig).Descendants("site").SingleOrDefault(s => (string)s.Attribute("name") == name);
        }

        private static XElement Pool(string name)
        {
            // Pools are the add elements under applicationPools, found by their name attribute.
            return XDocument.Load(ApplicationHostConfig).Descendants("applicationPools").Elements("add").SingleOrDefault(p => (string)p.Attribute("name") == name);
        }

        /// <summary>
        /// Takes what a test left on the web server out of the configuration it shares with the
        /// program.
        /// </summary>
        private static void RemoveFromWebServer(string siteName, params string[] poolNames)
        {
            // This works whether or not the site and pools were ever created. With nothing
            // matched, the document is saved unchanged.
            XDocument document = XDocument.Load(ApplicationHostConfig);
            document.Descendants("site").Where(s => (string)s.Attribute("name") == siteName).Remove();
            document.Descendants("applicationPools").Elements("add").Where(p => poolNames.Contains((string)p.Attribute("name"))).Remove();
            document.Save(ApplicationHostConfig);
        }

        private static string Write(string folder, string name, string text)
        {
            string path = Path.Combine(folder, name);
            // Names such as "source/sub/b.txt" need their parent folders created first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Reads a file that the program may still be writing.
        /// </summary>
        private static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets the open succeed while the program's logger still holds the
            // file open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        private static XmlDocument Load(string path)
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);
            return document;
        }

        /// <summary>
        /// The files under a folder, relative to it with '/', sorted; the scripts written there left out.
        /// </summary>
        private static string[] Files(string folder)
        {
            // Substring drops the folder and one separator. The '/' in the results is the
            // platform's own separator, since nothing here converts it. Ordinal order puts
            // "moved/..." before "new/..." and upper case before lower case.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(folder.Length + 1))
                .Where(f => f != "Script.ps1")
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }
    }
}

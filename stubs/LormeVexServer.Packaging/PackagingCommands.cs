// Stand-in for the add-on engine a managed site ships in its bin folder (LormeVexServer.Packaging):
// a plain engine. An add-on package is a zip file named "<id>.<version>.zip" whose entries are
// the files it puts into the site folder. The site's web.config holds, under
// <lormevex.packaging>, the feeds (<feeds><add name="..." url="folder of packages" /></feeds>) and
// the installed add-ons (<addOns><add id="..." version="..." /></addOns>).

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Management.Automation;
using System.Text.RegularExpressions;
using System.Xml;

namespace LormeVexServer.Packaging.CmdAPI
{
    /// <summary>
    /// An add-on, installed or in a feed.
    /// </summary>
    public class AddOn
    {
        public string Id { get; set; }
        public string Version { get; set; }
        public string PackagePath { get; set; }

        public override string ToString()
        {
            return Id + " " + Version;
        }
    }

    public class PackagingCommands : IPackagingCommands
    {
        private const string SectionName = "lormevex.packaging";
        private static readonly Regex PackageName = new Regex(@"^(?<id>.+?)\.(?<version>\d+(\.\d+)*)\.zip$", RegexOptions.IgnoreCase);

        public void InstallFiles(PSCmdlet cmdlet)
        {
            foreach (string file in (string[])Parameter(cmdlet, "Files"))
            {
                InstallPackage(cmdlet, Path.GetFullPath(file));
            }
        }

        public void Install(PSCmdlet cmdlet)
        {
            string id = (string)Parameter(cmdlet, "Id");
            string version = (string)Parameter(cmdlet, "Version");
            foreach (XmlElement feed in Section(cmdlet).SelectNodes("feeds/add"))
            {
                foreach (AddOn addOn in FeedAddOns(feed))
                {
                    if (String.Equals(addOn.Id, id, StringComparison.OrdinalIgnoreCase) && addOn.Version == version)
                    {
                        InstallPackage(cmdlet, addOn.PackagePath);
                        return;
                    }
                }
            }
            throw new InvalidOperationException(String.Format("The add-on {0} {1} is in none of the site's feeds.", id, version));
        }

        public void GetConfiguration(PSCmdlet cmdlet)
        {
            cmdlet.WriteObject(Section(cmdlet));
        }

        public void GetFeedNames(PSCmdlet cmdlet)
        {
            foreach (XmlElement feed in Section(cmdlet).SelectNodes("feeds/add"))
            {
                cmdlet.WriteObject(feed.GetAttribute("name"));
            }
        }

        public void GetInstallable(PSCmdlet cmdlet)
        {
            string feedName = (string)Parameter(cmdlet, "FeedName");
            XmlElement feed = (XmlElement)Section(cmdlet).SelectSingleNode("feeds/add[@name=" + Quote(feedName) + "]");
            if (feed == null)
            {
                throw new InvalidOperationException(String.Format("The site has no feed named {0}.", feedName));
            }
            List<AddOn> installed = Installed(cmdlet);
            foreach (AddOn addOn in FeedAddOns(feed))
            {
                if (!installed.Exists(a => String.Equals(a.Id, addOn.Id, StringComparison.OrdinalIgnoreCase) && a.Version == addOn.Version))
                {
                    cmdlet.WriteObject(addOn);
                }
            }
        }

        public void GetInstalled(PSCmdlet cmdlet)
        {
            foreach (AddOn addOn in Installed(cmdlet))
            {
                cmdlet.WriteObject(addOn);
            }
        }

        private static object Parameter(PSCmdlet cmdlet, string name)
        {
            object value;
            cmdlet.MyInvocation.BoundParameters.TryGetValue(name, out value);
            return value;
        }

        private static string WebConfigPath(PSCmdlet cmdlet)
        {
            return Path.Combine(Path.GetFullPath((string)Parameter(cmdlet, "ApplicationPath")), "web.config");
        }

        private static XmlDocument WebConfig(PSCmdlet cmdlet)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(WebConfigPath(cmdlet));
            return doc;
        }

        /// <summary>
        /// The site's add-on section, made empty where the site has none.
        /// </summary>
        private static XmlElement Section(PSCmdlet cmdlet)
        {
            XmlDocument doc = WebConfig(cmdlet);
            XmlElement section = (XmlElement)doc.DocumentElement.SelectSingleNode(SectionName);
            return section ?? doc.CreateElement(SectionName);
        }

        private static List<AddOn> Installed(PSCmdlet cmdlet)
        {
            List<AddOn> installed = new List<AddOn>();
            foreach (XmlElement add in Section(cmdlet).SelectNodes("addOns/add"))
            {
                installed.Add(new AddOn { Id = add.GetAttribute("id"), Version = add.GetAttribute("version") });
            }
            return installed;
        }

        private static IEnumerable<AddOn> FeedAddOns(XmlElement feed)
        {
            foreach (string file in Directory.GetFiles(feed.GetAttribute("url"), "*.zip"))
            {
                Match match = PackageName.Match(Path.GetFileName(file));
                if (match.Success)
                {
                    yield return new AddOn { Id = match.Groups["id"].Value, Version = match.Groups["version"].Value, PackagePath = file };
                }
            }
        }

        /// <summary>
        /// Puts the package's files into the site folder and records the add-on in web.config,
        /// in place of an earlier version of it.
        /// </summary>
        private static void InstallPackage(PSCmdlet cmdlet, string packagePath)
        {
            Match match = PackageName.Match(Path.GetFileName(packagePath));
            if (!match.Success)
            {
                throw new ArgumentException(String.Format("{0} is not named <id>.<version>.zip.", packagePath));
            }
            string applicationPath = Path.GetFullPath((string)Parameter(cmdlet, "ApplicationPath"));
            using (ZipArchive archive = ZipFile.OpenRead(packagePath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = Path.Combine(applicationPath, entry.FullName);
                    if (entry.FullName.EndsWith("/"))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }

            XmlDocument doc = WebConfig(cmdlet);
            XmlElement section = (XmlElement)doc.DocumentElement.SelectSingleNode(SectionName)
                ?? (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement(SectionName));
            XmlElement addOns = (XmlElement)section.SelectSingleNode("addOns")
                ?? (XmlElement)section.AppendChild(doc.CreateElement("addOns"));
            XmlElement add = (XmlElement)addOns.SelectSingleNode("add[@id=" + Quote(match.Groups["id"].Value) + "]")
                ?? (XmlElement)addOns.AppendChild(doc.CreateElement("add"));
            add.SetAttribute("id", match.Groups["id"].Value);
            add.SetAttribute("version", match.Groups["version"].Value);
            doc.Save(WebConfigPath(cmdlet));
            cmdlet.WriteVerbose(String.Format("Installed {0} {1} in {2}", match.Groups["id"].Value, match.Groups["version"].Value, applicationPath));
        }

        private static string Quote(string value)
        {
            return "'" + value + "'";
        }
    }
}

/*
 * Wraps IIS 6 metabase access through ADSI DirectoryEntry objects for the installers. It reads and
 * writes single-valued properties, sorts nodes by schema class name, and walks the W3SVC tree to
 * find sites, applications and application pools. Lookups start at the fixed W3SVC or AppPools
 * paths and then recurse down or climb up the tree. Sites are matched by their ServerComment and
 * applications by their AppRoot. The Create methods only stage new child entries with their
 * properties, so the caller commits the result, and pool lookups return nothing unless the
 * detected IIS version is exactly 6.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace LormeVexServer.Install.IIS6
{
    /// <summary>
    /// Extension methods for directory entries
    /// </summary>
    internal static class DirectoryEntryExtension
    {
        #region Constant field

        /// <summary>
        /// Metabase ADSI paths; GetSite compares path lengths against WebRootPath to stop climbing
        /// once it is above the W3SVC node.
        /// </summary>
        internal const string ServerPath = "IIS://LOCALHOST";
        internal const string WebRootPath = "IIS://LOCALHOST/W3SVC";
        internal const string AppPoolsPath = WebRootPath + "/AppPools";

        /// <summary>
        /// Schema class names that identify metabase node kinds: IIsWebService is the W3SVC node,
        /// IIsWebServer a site, and IIsWebVirtualDir a virtual directory or application.
        /// </summary>
        private const string _iisWebServerSchema = "IIsWebService";
        private const string _iisIISWebSiteSchema = "IIsWebServer";
        private const string _iisWebVirtualDirSchema = "IIsWebVirtualDir";
        private const string _iisWebDirectorySchema = "IIsWebDirectory";
        private const string _iisAppPoolSchema = "IIsApplicationPool";
        private const string _iisAppPoolsSchema = "IIsApplicationPools";

        #endregion

        #region Instance Methods

        internal static PropertyValueCollection GetValues(this DirectoryEntry entry, string propertyName)
        {
            return entry.Properties[propertyName];
        }

        /// <summary>
        /// Returns null for a missing or empty property and the sole value as text for a single
        /// value. It throws ArgumentException when more than one value is present, so lists such as
        /// bindings must go through GetValues.
        /// </summary>
        internal static string GetValue(this DirectoryEntry entry, string propertyName)
        {
            PropertyValueCollection values = GetValues(entry, propertyName);

            if (values == null || values.Count == 0)
                return null;
            if (values.Count > 1)
                throw new ArgumentException(propertyName + " references a multi-value property.");

            return values[0].ToString();
        }

        /// <summary>
        /// Replaces every existing value with the single given one; the change stays staged until
        /// CommitChanges.
        /// </summary>
        internal static void SetValue(this DirectoryEntry entry, string propertyName, string value)
        {
            PropertyValueCollection values = GetValues(entry, propertyName);
            values.Clear();
            values.Add(value);
        }

        internal static bool IsSite(this DirectoryEntry entry)
        {
            return entry.SchemaClassName == _iisIISWebSiteSchema;
        }

        internal static bool IsVirtualDirectory(this DirectoryEntry entry)
        {
            return entry.SchemaClassName == _iisWebVirtualDirSchema;
        }

        internal static bool IsApplicationRoot(this DirectoryEntry entry)
        {
            if (!IsVirtualDirectory(entry))
                return false;

            string appRoot = GetValue(entry, "AppRoot");
            if (string.IsNullOrEmpty(appRoot))
                return false;

            int index = appRoot.IndexOf("/w3svc/", StringComparison.OrdinalIgnoreCase);
            string s1 = appRoot.Substring(index);

            index = entry.Path.IndexOf("/w3svc/", StringComparison.OrdinalIgnoreCase);
            string s2 = entry.Path.Substring(index);
            return string.Equals(s1, s2, StringComparison.OrdinalIgnoreCase);
        }

        internal static DirectoryEntry GetSite(this DirectoryEntry entry)
        {
            while (!entry.IsSite())
            {
                if (entry.Path.Length < WebRootPath.Length)
                    return null;

                entry = entry.Parent;

                if (entry == null)
                    return null;
            }

            return entry;
        }

        internal static string SiteName(this DirectoryEntry entry)
        {
            DirectoryEntry site = entry.GetSite();
            if (site == null)
                return null;

            // The site's display name lives in ServerComment. SiteID instead returns the node
            // name, which for sites made by CreateSite is the random number picked there.
            return site.GetValue("ServerComment");
        }

        internal static string SiteID(this DirectoryEntry entry)
        {
            DirectoryEntry site = entry.GetSite();
            if (site == null)
                return null;

            return site.Name;
        }

        /// <summary>
        /// Depth-first and recursive: each application root is added before the applications
        /// beneath it, and recursion enters every child, so nested applications are included. Index
        /// 0 is the first application met in that order, which the installers use as the site's
        /// root application.
        /// </summary>
        internal static List<DirectoryEntry> Applications(this DirectoryEntry entry)
        {
            List<DirectoryEntry> entries = new List<DirectoryEntry>();

            foreach (DirectoryEntry childEntry in entry.Children)
            {
                if (childEntry.IsApplicationRoot())
                    entries.Add(childEntry);

                entries.AddRange(childEntry.Applications());
            }

            return entries;
        }

        /// <summary>
        /// Unlike Applications, this checks only direct children and returns the first application
        /// root, or null.
        /// </summary>
        internal static DirectoryEntry RootApplication(this DirectoryEntry entry)
        {
            foreach (DirectoryEntry child in entry.Children)
            {
                if (child.IsApplicationRoot())
                    return child;
            }

            return null;
        }

        /// <summary>
        /// Takes the AppRoot text after the first /root and trims slashes: /LM/W3SVC/1/ROOT/Shop
        /// gives Shop, while the root application itself gives an empty string.
        /// </summary>
        internal static string ApplicationName(this DirectoryEntry entry)
        {
            if (!entry.IsApplicationRoot())
                return null;

            string appRoot = entry.GetValue("AppRoot");
            int index = appRoot.IndexOf("/root", StringComparison.OrdinalIgnoreCase);
            appRoot = appRoot.Substring(index + 5).Trim('/');

            return appRoot;
        }

        /// <summary>
        /// Lazy iterator: the W3SVC entry stays open until enumeration ends or the enumerator is
        /// disposed. The yielded site entries are not disposed here.
        /// </summary>
        internal static IEnumerable<DirectoryEntry> GetSites()
        {
            using (DirectoryEntry server = new DirectoryEntry(WebRootPath))
            {
                foreach (DirectoryEntry site in server.Children)
                {
                    if (site.IsSite())
                        yield return site;
                }
            }
        }

        /// <summary>
        /// Yields every child of the AppPools node on IIS 6 and nothing on any other version.
        /// </summary>
        internal static IEnumerable<DirectoryEntry> GetApplicationPools()
        {
            if (LormeVexServer.Install.WebServer.IIS.Instance.Version == 6)
            {
                DirectoryEntry pools;
                using (pools = new DirectoryEntry(AppPoolsPath))
                {
                    foreach (DirectoryEntry entry in pools.Children)
                    {
                        yield return entry;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first site whose ServerComment equals the name under ordinal, case-sensitive
        /// comparison, or null if none matches.
        /// </summary>
        internal static DirectoryEntry FindSite(string siteName)
        {
            foreach (DirectoryEntry site in GetSites())
            {
                if (site.SiteName() == siteName)
                    return site;
            }

            return null;
        }

        /// <summary>
        /// Matches the pool node name case-insensitively; returns null when the pool is absent or
        /// IIS is not version 6.
        /// </summary>
        internal static DirectoryEntry FindApplicationPool(string applicationPoolName)
        {
            DirectoryEntry appPoolEntry = null;
            if (LormeVexServer.Install.WebServer.IIS.Instance.Version == 6)
            {
                using (DirectoryEntry pools = new DirectoryEntry(AppPoolsPath))
                {
                    appPoolEntry = pools.Children.FindEntry(applicationPoolName, StringComparison.OrdinalIgnoreCase);
                }
            }

            return appPoolEntry;
        }

        internal static DirectoryEntry FindApplication(this DirectoryEntry entry, string applicationName)
        {
            foreach (DirectoryEntry child in entry.Applications())
            {
                if (child.ApplicationName() == applicationName)
                    return child;
            }

            return null;
        }

        /// <summary>
        /// Allowed only on the IIsApplicationPools node, such as the entry opened at AppPoolsPath.
        /// The new pool is staged, not committed.
        /// </summary>
        internal static DirectoryEntry CreateAppPool(this DirectoryEntry entry, string appPoolName)
        {
            if (entry.SchemaClassName != _iisAppPoolsSchema)
                throw new ArgumentException("Cannot create an app pool under " + entry.Path);

            return entry.Children.Add(appPoolName, _iisAppPoolSchema);
        }

        internal static DirectoryEntry CreateSite(string siteName)
        {
            using (DirectoryEntry server = new DirectoryEntry(WebRootPath))
            {
                if (server.SchemaClassName != _iisWebServerSchema)
                    throw new ArgumentException("Cannot create a web site under " + server.Path);

                // Draws random non-negative ids from 0 to Int32.MaxValue - 1, using -1 as the
                // retry sentinel. It repeats until the id matches no existing child name, so the
                // new site does not take a name already present.
                Random random = new Random(DateTime.UtcNow.Millisecond);
                int siteId = -1;
                while (siteId < 0)
                {
                    siteId = random.Next(0, Int32.MaxValue);
                    foreach (DirectoryEntry child in server.Children)
                    {
                        if(child.Name == siteId.ToString())
                        {
                            siteId = -1;
                            break;
                        }
                    }
                }

                // The site and its three properties are only staged; the caller commits it.
                DirectoryEntry newSite = server.Children.Add(siteId.ToString(), _iisIISWebSiteSchema);
                newSite.SetValue("ServerComment", siteName);
                newSite.SetValue("ServerSize", "1");
                newSite.SetValue("LogType", "1");

                return newSite;
            }
        }

        /// <summary>
        /// Creates a virtual directory set up as an application under a site or another virtual
        /// directory. A name of root, in any case, gets the friendly name Default Application.
        /// Nothing is committed here.
        /// </summary>
        internal static DirectoryEntry CreateApplication(this DirectoryEntry entry, string applicationName, string physicalPath)
        {
            if (entry.SchemaClassName != _iisIISWebSiteSchema && entry.SchemaClassName != _iisWebVirtualDirSchema)
                throw new ArgumentException("Cannot create a new application under " + entry.Path);

            DirectoryEntry newEntry = entry.Children.Add(applicationName, _iisWebVirtualDirSchema);

            newEntry.SetValue("Path", physicalPath);
            newEntry.Properties["AccessScript"][0] = true;
            newEntry.SetValue("AppFriendlyName", applicationName.Equals("root", StringComparison.InvariantCultureIgnoreCase)
                                                   ? "Default Application"
                                                   : applicationName);
            newEntry.Properties["AppIsolated"][0] = "2";
            string path = newEntry.Path;
            newEntry.Properties["AppRoot"][0] = "/LM" + path.Substring(path.IndexOf("/", "IIS://".Length));

            // bitwise flags: 1 anonymous, 2 basic, 4 NTLM
            newEntry.Properties["AuthFlags"][0] = "5";
            newEntry.Properties["DefaultDoc"][0] = "Default.aspx,Default.html";
            
            return newEntry;
        }

        /// <summary>
        /// Searches the whole W3SVC tree, starting from a freshly opened root entry.
        /// </summary>
        internal static bool IsApplicationPoolUsed(string applicationPoolName)
        {
            using (DirectoryEntry rootEntry = new DirectoryEntry(WebRootPath))
            {
                return IsApplicationPoolUsed(rootEntry, applicationPoolName);
            }
        }

        /// <summary>
        /// True when this node or any descendant is a virtual directory whose AppPoolId matches
        /// case-insensitively. Nodes whose own name, or whose site's name, starts with the backup
        /// prefix are ignored, and recursion stops at the first match.
        /// </summary>
        private static bool IsApplicationPoolUsed(DirectoryEntry rootEntry, string applicationPoolName)
        {
            if (rootEntry.SchemaClassName == _iisWebVirtualDirSchema && 
                String.Equals(rootEntry.GetValue("AppPoolId"), applicationPoolName, StringComparison.OrdinalIgnoreCase)
                && !rootEntry.Name.StartsWith(DirectoryEntryBackup.BackupPrefix)
                && !rootEntry.GetSite().Name.StartsWith(DirectoryEntryBackup.BackupPrefix))
            {
                return true;
            }

            foreach (DirectoryEntry child in rootEntry.Children)
            {
                if (IsApplicationPoolUsed(child, applicationPoolName))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Linear scan that returns the first child whose name matches under the given comparison,
        /// or null.
        /// </summary>
        internal static DirectoryEntry FindEntry(this DirectoryEntries entries, string name, StringComparison stringComparision)
        {
            foreach (DirectoryEntry entry in entries)
            {
                if (string.Equals(entry.Name, name, stringComparision))
                    return entry;
            }

            return null;
        }

        /// <summary>
        /// Invoke calls the ADSI method of that name on the metabase node; these wrappers pass no
        /// arguments.
        /// </summary>
        internal static void AppUnload(this DirectoryEntry entry)
        {
            entry.Invoke("AppUnload", null);
        }

        internal static void Stop(this DirectoryEntry entry)
        {
            entry.Invoke("Stop", null);
        }

        #endregion

    }
}

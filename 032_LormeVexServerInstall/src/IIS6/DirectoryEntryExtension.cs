using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Data;

namespace LormeVexServer.Install.IIS6
{
    internal static class DirectoryEntryExtension
    {

        #region private fields

        /// <summary>
        /// ADSI paths for the server root, the W3SVC service node under which sites are numbered
        /// children, and the application pool container.
        /// </summary>
        internal const string ServerPath = "IIS://LOCALHOST";
        internal const string WebRootPath = "IIS://LOCALHOST/W3SVC";
        internal const string AppPoolsPath = "IIS://LOCALHOST/W3SVC/AppPools";
        /// <summary>
        /// ServerState values; IsStarted compares against ServerStateStarted only.
        /// </summary>
        internal const int ServerStateStarted = 2;
        internal const int ServerStateStopped = 4;

        /// <summary>
        /// Schema class names compared with SchemaClassName: _iisWebServerSchema is the class
        /// CreateSite requires on the W3SVC node, _iisIISWebSiteSchema is the class of each
        /// individual site, and _iisAppPoolsSchema is the pool container required by CreateAppPool.
        /// </summary>
        private const string _iisWebServerSchema = "IIsWebService";
        private const string _iisIISWebSiteSchema = "IIsWebServer";
        private const string _iisWebVirtualDirSchema = "IIsWebVirtualDir";
        private const string _iisWebDirectorySchema = "IIsWebDirectory";
        private const string _iisAppPoolSchema = "IIsApplicationPool";
        private const string _iisAppPoolsSchema = "IIsApplicationPools";

        #endregion

        /// <summary>
        /// Returns the entry's live property collection, so changes made through it are held in the
        /// entry's cache until CommitChanges is called.
        /// </summary>
        internal static PropertyValueCollection GetValues(this DirectoryEntry entry, string propertyName)
        {
            return entry.Properties[propertyName];
        }

        /// <summary>
        /// Returns null when the property has no values, throws when it holds more than one, and
        /// otherwise returns the single value as text.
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
        /// Forces the property to hold exactly one value: one existing value is overwritten in
        /// place, several are cleared first (["a","b"] becomes ["x"]), and an empty collection
        /// simply gets the value added.
        /// </summary>
        internal static void SetValue(this DirectoryEntry entry, string propertyName, string value)
        {
            PropertyValueCollection values = GetValues(entry, propertyName);
            if (values.Count == 1)
            {
                values[0] = value;
                return;
            }
            if (values.Count > 1)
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
            string applicationRoot = GetValue(entry, "AppRoot");
            if (string.IsNullOrEmpty(applicationRoot))
                return false;
            // the app root is something like "/LM/W3SVC/1/ROOT"
            int index = applicationRoot.IndexOf("/w3svc/", StringComparison.OrdinalIgnoreCase);
            string appRootSuffix = applicationRoot.Substring(index);

            index = entry.Path.IndexOf("/w3svc/", StringComparison.OrdinalIgnoreCase);
            string entrySuffix = entry.Path.Substring(index);

            return string.Equals(appRootSuffix, entrySuffix, StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Climbs Parent links until it reaches an IIsWebServer entry, e.g. .../W3SVC/1/ROOT/app
        /// goes to .../ROOT and then to .../1. It returns null once the path is shorter than
        /// WebRootPath, i.e. above W3SVC, or when there is no parent.
        /// </summary>
        internal static DirectoryEntry GetSite(this DirectoryEntry entry)
        {
            while (!IsSite(entry))
            {
                if (entry.Path.Length < WebRootPath.Length)
                    return null;
                entry = entry.Parent;
                if (entry == null)
                    return null;
            }
            return entry;
        }

        /// <summary>
        /// ServerComment holds the site's display name, the value CreateSite writes and FindSite
        /// matches on.
        /// </summary>
        internal static string SiteName(this DirectoryEntry entry)
        {
            DirectoryEntry site = GetSite(entry);
            if (site == null)
                return null;
            return site.GetValue("ServerComment");
        }

        /// <summary>
        /// The site's Name is its key under W3SVC, such as "1", not its display name.
        /// </summary>
        internal static string SiteID(this DirectoryEntry entry)
        {
            DirectoryEntry site = GetSite(entry);
            if (site == null)
                return null;
            return site.Name;
        }
        
        /// <summary>
        /// Depth-first search over all descendants (the entry itself excluded). Each application
        /// root is listed before the roots nested beneath it, and recursion continues below
        /// application roots too.
        /// </summary>
        internal static List<DirectoryEntry> Applications(this DirectoryEntry entry)
        {
            List<DirectoryEntry> applications = new List<DirectoryEntry>();
            foreach (DirectoryEntry child in entry.Children)
            {
                if (child.IsApplicationRoot())
                    applications.Add(child);
                applications.AddRange(child.Applications());
            }
            return applications;
        }
        
        /// <summary>
        /// Only direct children are checked; the first application root found, normally the site's
        /// ROOT, is returned.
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
        /// Yields the path below ROOT: "/LM/W3SVC/1/ROOT/shop/api" finds "/root"
        /// case-insensitively, skips its 5 characters to "/shop/api", then trims slashes to
        /// "shop/api". A site's ROOT itself yields an empty string.
        /// </summary>
        internal static string ApplicationName(this DirectoryEntry entry)
        {
            if (!entry.IsApplicationRoot())
                return null;
            string appRoot = entry.GetValue("AppRoot");
            int rootIndex = appRoot.IndexOf("/root", StringComparison.OrdinalIgnoreCase);
            appRoot = appRoot.Substring(rootIndex + 5).Trim('/');
            return appRoot;
        }

        /// <summary>
        /// Lazy iterator: the W3SVC entry is disposed only when enumeration finishes or the
        /// enumerator is disposed. Yielded site entries are left to the caller.
        /// </summary>
        internal static IEnumerable<DirectoryEntry> GetSites()
        {
            using (DirectoryEntry server = new DirectoryEntry(WebRootPath))
                foreach (DirectoryEntry site in server.Children)
                {
                    if (site.IsSite())
                        yield return site;
                }
        }

        /// <summary>
        /// Yields every child of the pool container without a schema check, and nothing on other
        /// IIS versions.
        /// </summary>
        internal static IEnumerable<DirectoryEntry> GetApplicationPools()
        {
            if (WebServer.IIS.Version != 6)
                yield break;
            using (DirectoryEntry allAppPools = new DirectoryEntry(AppPoolsPath))
                foreach (DirectoryEntry appPool in allAppPools.Children)
                {
                    yield return appPool;
                }
        }


        /// <summary>
        /// Linear scan that returns the first site whose ServerComment equals the name exactly,
        /// case-sensitive. Returning from inside the loop disposes the iterator and its W3SVC
        /// entry.
        /// </summary>
        internal static DirectoryEntry FindSite(string siteName)
        {
            foreach (DirectoryEntry site in DirectoryEntryExtension.GetSites())
            {
                if (site.SiteName() == siteName)
                    return site;
            }
            return null;
        }

        /// <summary>
        /// Pool names are matched case-insensitively, unlike site names in FindSite.
        /// </summary>
        internal static DirectoryEntry FindApplicationPool(string applicationPoolName)
        {
            if (WebServer.IIS.Version == 6)
            {
                using (DirectoryEntry appPools = new DirectoryEntry(AppPoolsPath))
                    return appPools.Children.FindEntry(applicationPoolName, StringComparison.OrdinalIgnoreCase);
            }
            return null;
        }

        /// <summary>
        /// Matches against ApplicationName, so nested applications are found by their full path
        /// below ROOT ("shop/api") and the site root by an empty string. The comparison is
        /// case-sensitive.
        /// </summary>
        internal static DirectoryEntry FindApplication(this DirectoryEntry entry, string applicationName)
        {
            foreach(DirectoryEntry application in DirectoryEntryExtension.Applications(entry))
            {
                if (application.ApplicationName() == applicationName)
                    return application;
            }
            return null;
        }

        /// <summary>
        /// Only valid on the AppPoolsPath container; the new pool is not committed here.
        /// </summary>
        internal static DirectoryEntry CreateAppPool(this DirectoryEntry entry, string appPoolName)
        {
            if (entry.SchemaClassName != _iisAppPoolsSchema)
                throw new ArgumentException("Cannot create an app pool under " + entry.Path);
            return (DirectoryEntry)entry.Children.Add(appPoolName, _iisAppPoolSchema);
        }

        /// <summary>
        /// Picks a random key in [0, int.MaxValue) and retries while any existing site already has
        /// that name. -1 marks "no usable key yet" and Random.Next never returns a negative number,
        /// so the loop ends at the first non-colliding key. The W3SVC entry is disposed on return;
        /// the new site is returned uncommitted.
        /// </summary>
        internal static DirectoryEntry CreateSite(string siteName)
        {
            using (DirectoryEntry server = new DirectoryEntry(WebRootPath))
            {
                if (server.SchemaClassName != _iisWebServerSchema)
                    throw new ArgumentException("Cannot create a web site under " + server.Path);

                // Find an unused index
                Random rnd = new Random(DateTime.UtcNow.Millisecond);
                int nextFreeIndex = -1;
                while (nextFreeIndex < 0)
                {
                    nextFreeIndex = rnd.Next(0, int.MaxValue);
                    foreach (DirectoryEntry websites in server.Children)
                    {
                        if (websites.Name == nextFreeIndex.ToString())
                        {
                            nextFreeIndex = -1;
                            break;
                        }
                    }
                }
                // The site key is the decimal text of the chosen number.
                DirectoryEntry website = (DirectoryEntry)server.Children.Add(nextFreeIndex.ToString(), _iisIISWebSiteSchema);
                website.SetValue("ServerComment", siteName);
                website.SetValue("ServerSize", "1");
                website.SetValue("LogType", "1"); //Slå på logging.
                return website;
            }
        }
        
        /// <summary>
        /// Builds a virtual directory with scripting and default documents, then adds the
        /// application-specific properties; nothing is committed.
        /// </summary>
        internal static DirectoryEntry CreateApplication(this DirectoryEntry entry, string applicationName, string physicalPath)
        {
            DirectoryEntry application = entry.CreateVirtualDirectory(applicationName,physicalPath, true, "Default.aspx,Default.html");
            // The site's own "root" application gets the friendly name "Default Application"; any
            // other application uses its own name.
            application.SetValue("AppFriendlyName", applicationName.Equals("root", StringComparison.InvariantCultureIgnoreCase) ? "Default Application" : applicationName);
            application.Properties["AppIsolated"][0] = "2";
            string path = application.Path;
            application.Properties["AppRoot"][0] =  "/LM" + path.Substring(path.IndexOf("/", "IIS://".Length));
            application.Properties["AuthFlags"][0] = "5";
            return application;
        }

        /// <summary>
        /// Virtual directories may only be added under a site or another virtual directory; any
        /// other parent throws.
        /// </summary>
        internal static DirectoryEntry CreateVirtualDirectory(this DirectoryEntry entry, string name, string physicalPath, bool enableScriptExecution, string defaultDocuments)
        {
            if ((entry.SchemaClassName != _iisIISWebSiteSchema) && (entry.SchemaClassName != _iisWebVirtualDirSchema))
                throw new ArgumentException("Cannot create a virtual directory beneath " + entry.Path);
            DirectoryEntry application = (DirectoryEntry)entry.Children.Add(name, _iisWebVirtualDirSchema);
            application.SetValue("Path", physicalPath);
            application.Properties["AccessScript"][0] = enableScriptExecution;
            // DefaultDoc is left untouched when no documents are given.
            if(!String.IsNullOrEmpty(defaultDocuments))
                application.Properties["DefaultDoc"][0] = defaultDocuments;
            
            return application;
        }

        /// <summary>
        /// Adds a bare virtual directory with no properties set and no parent check.
        /// </summary>
        internal static DirectoryEntry CreateChildEntry(this DirectoryEntry entry, string name)
        {
            return (DirectoryEntry)entry.Children.Add(name, _iisWebVirtualDirSchema);
        }

        /// <summary>
        /// Searches the whole W3SVC tree for any live use of the pool.
        /// </summary>
        internal static bool IsApplicationPoolUsed(string applicationPoolName)
        {
            using (DirectoryEntry webServer = new DirectoryEntry(WebRootPath))
                return IsApplicationPoolUsed(webServer, applicationPoolName);
        }

        /// <summary>
        /// Recursive walk in which only virtual directories are checked. A match needs an AppPoolId
        /// equal to the name case-insensitively, and neither the entry nor its site may be named
        /// with DirectoryEntryBackup.BackupPrefix, so backup copies never count as usage. Children
        /// are searched whether or not the current entry matched.
        /// </summary>
        private static bool IsApplicationPoolUsed(DirectoryEntry rootEntry, string applicationPoolName)
        {
            if (rootEntry.SchemaClassName == _iisWebVirtualDirSchema)
            {
                string entryPoolName = rootEntry.GetValue("AppPoolId");
                if (string.Equals(entryPoolName, applicationPoolName, StringComparison.OrdinalIgnoreCase))
                {
                    if (!rootEntry.Name.StartsWith(DirectoryEntryBackup.BackupPrefix))
                    {
                        if (!rootEntry.GetSite().Name.StartsWith(DirectoryEntryBackup.BackupPrefix))
                            return true;
                    }
                }
            }
            foreach (DirectoryEntry child in rootEntry.Children)
            {
                if (IsApplicationPoolUsed(child, applicationPoolName))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Linear scan returning the first child whose name matches under the given comparison, or
        /// null.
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

        #region Metabase commit methods

        /// <summary>
        /// Invoke calls the ADSI method of the same name on the underlying metabase object.
        /// </summary>
        internal static void AppUnload(this DirectoryEntry entry)
        {
            entry.Invoke("AppUnload", null);
        }

        internal static void Stop(this DirectoryEntry entry)
        {
            entry.Invoke("Stop", null);
        }

        internal static void Start(this DirectoryEntry entry)
        {
            entry.Invoke("Start", null);
        }

        #endregion

        #region DirectoryEntry.Properties extensions

        /// <summary>
        /// Reads ServerState and reports true only for ServerStateStarted; every other state,
        /// including ServerStateStopped, gives false.
        /// </summary>
        internal static bool IsStarted(this DirectoryEntry entry)
        {
            PropertyValueCollection properties = entry.Properties["ServerState"];
            return properties != null && Convert.ToInt32(properties.Value) == ServerStateStarted;
        
        }

        #endregion
    }
}

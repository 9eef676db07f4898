using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using LormeVexServer.Install.UI.Installers;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.WebServer
{
    /// <summary>
    /// Abstract representation of a web application on the web server.
    /// </summary>
    /// <remarks>
    /// Os any one of Microsoft's IIS versions, CassiniDev or SPBin
    /// </remarks>
    public abstract class WebApplication
    {
        /// <summary>
        /// Loaded lazily by InitWebConfig and kept for the object's lifetime, so later edits to
        /// web.config are not seen by this instance.
        /// </summary>
        private XmlDocument _webConfigDoc;
        private XmlNamespaceManager _webConfigNs;
        private XmlNode _siteConfigNode;
        private XmlNode _siteSettingsConfigNode;
        private XmlNode _connectionStringNode;

        #region Properties

        /// <summary>
        /// Friendly name of the site
        /// </summary>
        public abstract string SiteName { get; }

        /// <summary>
        /// Combined with site name this is the unique identifier of a web application
        /// "/LormeVexServer/Cms"
        /// </summary>
        public abstract string ApplicationName { get; }

        /// <summary>
        /// Return the fully qualified physical path to application root directory 
        /// </summary>
        /// <returns>Application physical path</returns>
        public abstract string PhysicalPath { get; }

        /// <summary>
        /// Implementations count every application whose physical path starts with this one's path,
        /// so nested folders are counted too.
        /// </summary>
        public abstract int AppCountForPhysicalPath { get; }

        /// <summary>
        /// Parse binding string to get site host and url
        /// </summary>
        /// <returns>SiteBinding instance</returns>
        public abstract List<SiteBinding> Bindings{get;}

        /// <summary>
        /// All web applications in the site of this application
        /// </summary>
        public abstract IEnumerable<WebApplication> Applications { get; }
        #endregion

        /// <summary>
        /// Get application object from current site
        /// </summary>
        /// <param name="applicationName">The application name</param>
        /// <returns>WebApplication instance or null</returns>
        public abstract WebApplication GetApplication(string applicationName);

        /// <summary>
        /// Get LormeVexServer.dll filepath in the application
        /// </summary>
        /// <param name="applicationPath">Application root path</param>
        /// <returns>LormeVexServer.dll filepath</returns>
        protected static string GetLormeVexServerDllPath(string applicationPath)
        {
            return Path.Combine(applicationPath, "bin\\LormeVexServer.dll");
        }

        /// <summary>
        /// Determines if application path matches with applicationName element in web.config
        /// </summary>
        /// <param name="siteSettingsNode">siteSettings Node</param>
        /// <returns>True if application path matches the siteSettings/siteUrl</returns>
        private bool IsMatchOnAppPath(XmlNode siteSettingsNode)
        {
            // Throws if the siteSettings node or its siteUrl attribute is missing, or if the value
            // is not an absolute URI.
            Uri siteUrl = new Uri(siteSettingsNode.Attributes["siteUrl"].Value);
            string siteAppPath = siteUrl.AbsolutePath.Trim('/');
            return string.Equals(ApplicationName, siteAppPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines if one of the server hosts matches with any of the host in sites siteHosts
        /// </summary>
        /// <param name="siteNode">lormevex:site node</param>
        /// <returns>True if match exists between server hosts and sites siteHosts</returns>
        private bool IsMatchOnSiteHosts(XmlNode siteNode)
        {
            List<string> siteHosts = GetHostsFromConfiguration(siteNode);
            // A wildcard host matches any binding, including a site with no bindings.
            if (siteHosts.Contains("*"))
                return true;

            foreach (SiteBinding siteBinding in Bindings)
            {
                foreach (string host in siteHosts)
                {
                    if (string.Equals(siteBinding.Host, host, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the lormevex:siteHosts/lormevex:add names; when none are configured it returns the single
        /// wildcard "*", so a site without siteHosts matches every host.
        /// </summary>
        private List<string> GetHostsFromConfiguration(XmlNode siteNode)
        {
            List<String> configuredHosts = new List<String>();
            XmlNode siteHosts = siteNode.SelectSingleNode("lormevex:siteHosts", _webConfigNs);
            if (siteHosts != null)
            {
                XmlNodeList nameNodes = siteHosts.SelectNodes("lormevex:add", _webConfigNs);
                foreach (XmlNode nameNode in nameNodes)
                {
                    // Throws if an add element lacks a name attribute.
                    configuredHosts.Add(nameNode.Attributes["name"].Value);
                }
            }

            if (configuredHosts.Count == 0)
                configuredHosts.Add("*");
            
            return configuredHosts;            
        }
        
        private void InitWebConfig()
        {
            // The document and the "lormevex" prefix are set up once; every XPath here depends on that
            // prefix being registered.
            if (_webConfigDoc == null)
            {
                _webConfigDoc = new XmlDocument();
                _webConfigDoc.Load(Path.Combine(PhysicalPath, "web.config"));

                _webConfigNs = new XmlNamespaceManager(_webConfigDoc.NameTable);
                _webConfigNs.AddNamespace("lormevex", "http://LormeVexServer.Configuration.LormeVexServerSection");
            }
        }

        /// <summary>
        /// Returns the first lormevex:site whose siteUrl path equals ApplicationName and whose hosts
        /// match a binding, or null. Document order decides when several match.
        /// </summary>
        protected XmlNode GetSiteNode()
        {
            InitWebConfig();

            XmlNodeList siteNodes = _webConfigDoc.SelectNodes("//lormevex:site", _webConfigNs);
            foreach (XmlNode siteNode in siteNodes)
            {
                XmlNode siteSettings = siteNode.SelectSingleNode("lormevex:siteSettings", _webConfigNs);
                // A site element without siteSettings makes IsMatchOnAppPath throw rather than
                // skip it.
                if (IsMatchOnAppPath(siteSettings) && 
                    IsMatchOnSiteHosts(siteNode))
                    return siteNode;
            }

            return null;
        }
        

        /// <summary>
        /// Determine if a folder is an LormeVexServer application by chacing if LormeVexServer.dll exists
        /// </summary>
        /// <param name="applicationPath">Path to the application</param>
        /// <returns></returns>
        public static bool IsLormeVexServer(string applicationPath)
        {
            return File.Exists(GetLormeVexServerDllPath(applicationPath));
        }

        /// <summary>
        /// Determine if a folder is an LormeVexServer application by chacing if LormeVexServer.dll exists
        /// </summary>
        /// <param name="applicationPath">Path to the application</param>
        /// <param name="lormevexVersion">The version of LormeVexServer</param>
        /// <returns></returns>
        public static bool IsLormeVexServer(string applicationPath, out Version lormevexVersion)
        {
            string lormevexDllPath = GetLormeVexServerDllPath(applicationPath);
            if (File.Exists(lormevexDllPath))
            {
                // Reads only the assembly name from the file without loading it, so the file is
                // not locked in this process.
                lormevexVersion = AssemblyName.GetAssemblyName(lormevexDllPath).Version;
                return true;
            }
            lormevexVersion = null;
            return false;
        }

        /// <summary>
        /// Gets the assembly version of the LormeVexServer.dll file in this application.  Throws
        /// an exception if this application does not contain an assembly.
        /// </summary>
        public Version LormeVexServerVersion
        {
            get
            {
                Version lormevexVersion = null;
                if (IsLormeVexServer(PhysicalPath, out lormevexVersion))
                    return lormevexVersion;

                throw new ApplicationException("This is not an LormeVexServer web application");
            }
        }


        /// <summary>
        /// Web.config xml node for site, referenced by SiteSettingsConfigNode.SiteId
        /// </summary>
        public XmlNode SiteConfigNode
        {
            get
            {
                // The node is cached only when found; a failed lookup throws and is retried on the
                // next access.
                if (_siteConfigNode == null)
                {
                    _siteConfigNode = GetSiteNode();
                    if (_siteConfigNode == null)
                        throw new ApplicationException("The web.config file for this site does not appear to match the LormeVexServer schema - could not find a matching <site> node");
                }
                return _siteConfigNode;
            }
        }

        /// <summary>
        /// Web.config xml node for siteSettings in site node, referenced this.SiteNode.Id
        /// </summary>
        public XmlNode SiteSettingsConfigNode
        {
            get
            {
                // SiteConfigNode throws instead of returning null, so the null check never
                // short-circuits.
                if (_siteSettingsConfigNode == null && SiteConfigNode != null)
                {
                    _siteSettingsConfigNode = SiteConfigNode.SelectSingleNode("lormevex:siteSettings", _webConfigNs);
                }
                return _siteSettingsConfigNode;
            }
        }

        /// <summary>
        /// ConnectionStrings.config xml node for connectionString referenced by SiteSettingsConfigNode.ConnectionStringName or named "LormeVexServerDB"
        /// </summary>
        /// <remarks>
        /// If there is several named "LormeVexServerDB" web.config and ConnectionStrings.config must be merged. 
        /// Then we must use full schema information to parse configuration, it may be added in an future release
        /// </remarks>
        public XmlNode ConnectionStringNode
        {
            get
            {
                if (_connectionStringNode == null)
                {
                    // Throws if siteSettings is absent; without a connectionStringName attribute
                    // the name "LormeVexServerDB" is used.
                    XmlAttribute connectionStringName = SiteConfigNode.SelectSingleNode("lormevex:siteSettings", _webConfigNs).Attributes["connectionStringName"];
                    string connectionStringNameValue = "LormeVexServerDB";
                    if (connectionStringName != null)
                        connectionStringNameValue = connectionStringName.Value;

                    XmlDocument connectionDoc = new XmlDocument();
                    // ConnectionStrings.config is read from the application root, not from a path
                    // named in web.config.
                    connectionDoc.Load(Path.Combine(PhysicalPath, "ConnectionStrings.config"));

                    // The name is placed into the XPath unescaped, so a name containing a single
                    // quote breaks the query. The add element is matched without a namespace
                    // prefix.
                    _connectionStringNode = connectionDoc.SelectSingleNode(String.Format("//add[@name = '{0}']", connectionStringNameValue), _webConfigNs);
                    if (_connectionStringNode == null)
                        throw new ApplicationException("The connectionStrings.config file for this site does not appear to match the LormeVexServer schema - could not find a matching <add> node");
                }
                return _connectionStringNode;
            }
        }

        /// <summary>
        /// Returns the SiteSetting/ConnectionStringName/@connectionString in web.config
        /// </summary>
        public string SiteDbConnectionString
        {
            get
            {
                return ConnectionStringNode.Attributes["connectionString"].Value;
            }
        }

        /// <summary>
        /// Returns the SiteSetting/ConnectionStringName/@providerName in web.config
        /// </summary>
        public string SiteDbProvider
        {
            get
            {
                XmlAttribute providerAttr = ConnectionStringNode.Attributes["providerName"];
                return providerAttr != null ? providerAttr.Value : "System.Data.SqlClient";
            }
        }

        /// <summary>
        /// Get physicalPath for virtualName
        /// </summary>
        /// <param name="vppName">virtualName in web.config</param>
        /// <returns>Physical path for virtualName or null if not found</returns>
        public string GetVppPhysicalPath(string vppName)
        {
            InitWebConfig();

            // A provider of this site node comes first; else the first matching provider anywhere
            // in the document, such as one of the section's providers that all sites share.
            string vppXPath = string.Format("lormevex:virtualPath/lormevex:providers/lormevex:add[@virtualName = '{0}']", vppName);
            XmlNode vpp = SiteConfigNode.SelectSingleNode(vppXPath, _webConfigNs) ?? SiteConfigNode.SelectSingleNode("//" + vppXPath, _webConfigNs);
            if (vpp != null)
            {
                return vpp.Attributes["physicalPath"].Value;
            }

            return null;
        }

        /// <summary>
        /// Returns the value of the siteUrl attribute in siteSettings in web.config
        /// </summary>
        public Uri SiteUrl
        {
            get
            {
                // Throws when siteSettings or its siteUrl attribute is missing.
                return new Uri(SiteSettingsConfigNode.Attributes["siteUrl"].Value);
            }
        }

        public Uri UIUrl
        {
            get
            {
                // Throws when the uiUrl attribute is absent.
                return new Uri(SiteSettingsConfigNode.Attributes["uiUrl"].Value);
            }
        }

        #region Static methods

        /// <summary>
        /// Creates a new folder under the IIS web root and returns its full path. If "wwwroot\Site"
        /// is taken, "Site1", "Site2" and so on are tried in turn.
        /// </summary>
        internal static string CreateEmptyWebsitePath(string siteName)
        {
            string sitePath;

            // Reads the IIS install key; if the key is missing, root is null and the next line
            // throws.
            Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp");     
            string websitePath = Environment.ExpandEnvironmentVariables((string)root.GetValue("PathWWWRoot", @"%SystemDrive%\Inetpub\wwwroot"));
            root.Close();

            sitePath = websitePath + "\\" + siteName;

            string sitePath2 = sitePath;
            int i = 1;
            // A file with the same name also blocks the name, because a directory cannot be
            // created over it.
            while (Directory.Exists(sitePath) || File.Exists(sitePath))
            {
                sitePath = sitePath2 + i;
                i++;
            }

            DirectoryInfo temp = Directory.CreateDirectory(sitePath);

            return temp.FullName;
        }

        #endregion

        #region System methods

        public override string ToString()
        {
            // No separator is added, e.g. "MySite" + "/Cms" gives "MySite/Cms" only if
            // ApplicationName carries the slash.
            return SiteName + ApplicationName;
        }

        #endregion

        #region

        public bool IsLormeVexServer()
        {
            // An application without a physical path is treated as non-LormeVexServer rather than
            // passed to Path.Combine.
            if (string.IsNullOrEmpty(PhysicalPath))
                return false;

            return IsLormeVexServer(PhysicalPath);
        }

        public bool IsInVersionRange(VersionRange requestedVersion)
        {
            // A null range means no version requirement, so the version is never read and a
            // missing LormeVexServer.dll does not throw.
            if (requestedVersion == null)
                return true;

            // Throws if the application contains no LormeVexServer.dll.
            return requestedVersion.IsInRange(LormeVexServerVersion);
        }

        #endregion
    }
}

using System;
using System.Xml.XPath;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using LormeVexServer.Install.Database;
using System.Data;
using System.Configuration;
using Microsoft.Win32;
using LormeVexServer.Install.Common;
using System.Windows.Forms;
using LormeVexServer.Install.Xml;
using System.Reflection;

namespace LormeVexServer.Install.WebServer
{
	/// <summary>
	/// A WebApplication represents an IIS or IIS7 application that we might want to install LormeVexServer into.
	/// </summary>
	public abstract class WebApplication
	{
		#region Private fields

		/// <summary>
		/// These fields are loaded lazily on first access and then cached for the lifetime of the
		/// instance. Changes to web.config on disk after loading are not seen.
		/// </summary>
		private XmlDocument _webConfigDoc;
		private XmlNamespaceManager _webConfigNs;
		private XmlNode _siteConfigNode;
		private XmlNode _siteSettingsConfigNode;
		private XmlNode _connectionStringNode;


		#endregion

		#region Public Properties

		/// <summary>
		/// Returns the site section name.
		/// </summary>
		public abstract string SiteName { get; }

		/// <summary>
		/// Returns the secondary application name
		/// </summary>
		public abstract string ApplicationName { get; }

		/// <summary>
		/// Returns the physical path where the web.config file can be found.
		/// </summary>
		public abstract string PhysicalPath { get; }


		/// <summary>
		/// Returns the number of web applications sharing the same physical path.
		/// </summary>
		public abstract int AppCountForPhysicalPath { get; }

		/// <summary>
		/// Returns a list with the web site bindings.
		/// </summary>
		public abstract List<SiteBinding> Bindings { get; }

		/// <summary>
		/// Returns the applications of the web site.
		/// </summary>
		public abstract IEnumerable<WebApplication> Applications { get; }

		/// <summary>
		/// Returns the application with the provided name.
		/// </summary>
		public abstract WebApplication GetApplication(string applicationName);

		/// <summary>
		/// Returns the application pool name.
		/// </summary>
		public abstract string AppPoolName { get; }

		#endregion

		/// <summary>
		/// Returns the installed version of LormeVexServer CMS in this site.
		/// </summary>
        [Obsolete("Use GetDeployedAssemblyVersion(\"LormeVexServer.dll\")")]
		public Version LormeVexServerVersion
		{
			get
			{
                return GetDeployedAssemblyVersion("LormeVexServer.dll");
            }
		}

        /// <summary>
        /// Determines if an LormeVexServer CMS site
        /// </summary>
        /// <param name="applicationPath">Application path</param>
        /// <returns></returns>
        [Obsolete("Use IsSiteWithAssembly(\"applicationPath\")")]
        public static bool IsLormeVexServer(string applicationPath)
        {
            Version dummy;
            return IsSiteWithAssembly(applicationPath, "LormeVexServer.dll", out dummy);
        }

        /// <summary>
        /// Determines if an LormeVexServer CMS site and if so, get the version of the LormeVexServer CMS files
        /// </summary>
        /// <param name="applicationPath">Application path</param>
        /// <param name="lormevexVersion">LormeVexServer CMS version, (returns null if not an LormeVexServer site)</param>
        /// <returns></returns>
        [Obsolete("Use IsSiteWithAssembly(\"applicationPath\", \"LormeVexServer.dll\", out Version)")]
        public static bool IsLormeVexServer(string applicationPath, out Version lormevexVersion)
        {
            return IsSiteWithAssembly(applicationPath, "LormeVexServer.dll", out lormevexVersion);
        }

        

		/// <summary>
		/// Determines if this is an LormeVexServer CMS site
		/// </summary>
		/// <returns></returns>
        [Obsolete("Use IsSiteWithAssembly(\"LormeVexServer.dll\")")]
		public bool IsLormeVexServer()
		{
            return IsSiteWithAssembly(PhysicalPath, "LormeVexServer.dll");
		}

        /// <summary>
        /// Gets the path to the LormeVexServer assembly in the bin directory of the application.
        /// </summary>
        /// <param name="applicationPath"></param>
        /// <returns></returns>
        [Obsolete]
        protected static string GetLormeVexServerDllPath(string applicationPath)
        {
            return Path.Combine(applicationPath, @"bin\LormeVexServer.dll");
        }

        /// <summary>
        /// Determines if this site has the specified assembly deployed
        /// </summary>
        /// <returns></returns>
        public bool IsSiteWithAssembly(string assemblyFileName)
        {
            return IsSiteWithAssembly(PhysicalPath, assemblyFileName);
        }

        /// <summary>
        /// Convenience version of IsSiteWithAssembly(string applicationPath, out Version lormevexVersion)
        /// </summary>
        /// <param name="applicationPath"></param>
        /// <param name="assemblyFileName">assembly to look for in the bin directory</param>
        /// <returns></returns>
        public static bool IsSiteWithAssembly(string applicationPath, string assemblyFileName)
        {
            Version dummy;
            return IsSiteWithAssembly(applicationPath, assemblyFileName, out dummy);
        }

        /// <summary>
        /// Determines if this site has the specificied assembly deployed and then retrieves its version
        /// </summary>
        /// <param name="applicationPath"></param>
        /// <param name="assemblyFileName">assembly to look for in the bin directory</param>
        /// <param name="version">The version</param>
        /// <returns></returns>
        public static bool IsSiteWithAssembly(string applicationPath, string assemblyFileName, out Version version)
        {
            string assemblyFile = System.IO.Path.Combine(applicationPath, @"bin\" + assemblyFileName);
            if (File.Exists(assemblyFile))
            {
                try
                {
                    // A file that exists but is not a valid assembly still counts as present, with
                    // version 0.0.
                    version = AssemblyName.GetAssemblyName(assemblyFile).Version;
                }
                catch (BadImageFormatException)
                {
                    version = new Version(0, 0);
                }
                return true;
            }
            
            // When the file is missing, the out value is still set to 0.0 rather than null, and
            // the method returns false.
            version = new Version(0, 0);
            return false;
        }

        /// <summary>
        /// Gets the version of an assembly deployed to this site.
        /// This method throws an ApplicationException if this site doesn't contain an assembly with the provided name.
        /// </summary>
        /// <param name="assemblyFileName">The assembly name to check for, i.e "LormeVexServer.dll"</param>
        /// <returns></returns>
        public Version GetDeployedAssemblyVersion(string assemblyFileName)
        {
            Version version = null;
            if (IsSiteWithAssembly(PhysicalPath, assemblyFileName, out version))
            {
                return version;
            }
		
            // This throws instead of returning 0.0, which separates a missing assembly from an
            // unreadable one.
            throw new ApplicationException("This is not a web application containing an assembly " + assemblyFileName);
        }




        /// <summary>
        /// Gets the &gt;site&lt; node for the current site.
        /// </summary>
        public XmlNode SiteConfigNode
        {
            get
            {
                if (_siteConfigNode == null)
                {
                    // The lookup is retried on each access while no site node matches, and every
                    // failed attempt throws.
                    _siteConfigNode = GetSiteNode();
                    if (_siteConfigNode == null)
                        throw new ApplicationException("The web.config file for this site does not appear to match the LormeVexServer schema - could not find a matching <site> node");
                }

                return _siteConfigNode;
            }
        }

        /// <summary>
        /// Gets the &gt:siteSettings&lt; node for the current site.
        /// </summary>
        public XmlNode SiteSettingsConfigNode
        {
            get
            {
                // SiteConfigNode throws rather than returning null, so the null check here never
                // short-circuits. The siteSettings node itself may still be null.
                if (_siteSettingsConfigNode == null && SiteConfigNode != null)
                {
                    _siteSettingsConfigNode = SiteConfigNode.SelectSingleNode("lormevex:siteSettings", _webConfigNs);
                }
                return _siteSettingsConfigNode;
            }
        }
        /// <summary>
        /// Gets the &gt;add&lt; node for the lormevex database connection string node for the current site.
        /// </summary>
        public XmlNode ConnectionStringNode
        {
            get
            {
                if (_connectionStringNode == null)
                {
                    // The connection string name defaults to "LormeVexServerDB" when siteSettings has
                    // no connectionStringName attribute.
                    string lormevexStringName = GetLormeVexServerCMSConnectionStringName();
                    XmlNode configXml = GetConnectionStringsXml();
                    _connectionStringNode = GetConnectionStringNode(lormevexStringName, configXml);
                    if (_connectionStringNode == null)
                        throw new ApplicationException("The connectionStrings.config file for this site does not appear to match the LormeVexServer schema - could not find a matching <add> node");
                }
                return _connectionStringNode;
            }
        }
        /// <summary>
        /// Gets the namespace resolver for the webconfig document of the current site.
        /// </summary>
        internal XmlNamespaceManager WebConfigNs
        {
            get
            {
                InitWebConfig();
                return _webConfigNs;
            }
        }

        /// <summary>
        /// Gets the web.config document of the current site.
        /// </summary>
        public XmlDocument Configuration
        {
            get
            {
                InitWebConfig();
                return _webConfigDoc;
            }
        }

        /// <summary>
        /// Gets the connection string for the LormeVexServer CMS database in the site.
        /// </summary>
        public string SiteDbConnectionString
        {
            get { return ConnectionStringNode.Attributes["connectionString"].Value; }
        }
        /// <summary>
        /// Gets the connection string provider for the LormeVexServer CMS database in the site.
        /// </summary>
        public string SiteDbProvider
        {
            get
            {
                return GetProviderName(ConnectionStringNode);
            }
        }
        /// <summary>
        /// Gets a connection to the LormeVexServer CMS database for the site
        /// </summary>
        public IDbConnection SiteDbConnection
        {
            get
            {
                // SiteDbConnection creates a new connection on every access, so the caller owns it
                // and must dispose it.
                return DatabaseConnectionFactory.CreateConnection(SiteDbConnectionString, SiteDbProvider, true);
            }
        }

        /// <summary>
        /// Gets the VPP physical path with for the provided VPP name. Default, expands the physical path with environment variables.
        /// </summary>
        /// <param name="vppName"></param>
        public string GetVppPhysicalPath(string vppName)
        {
            return GetVppPhysicalPath(vppName, true);
        }

        /// <summary>
        /// Gets the VPP physical path for the provided VPP name.
        /// </summary>
        /// <param name="vppName"></param>
        /// <param name="expandEnvironmentVariables"></param>
        public string GetVppPhysicalPath(string vppName, bool expandEnvironmentVariables)
        {
            InitWebConfig();
            // A provider of this site node comes first; else the first one in the whole document,
            // such as one of the section's providers that all sites share. The name is inserted
            // unescaped, so a value containing a single quote breaks the expression.
            string vppXPath = string.Format("lormevex:virtualPath/lormevex:providers/lormevex:add[@virtualName = '{0}']", vppName);
            XmlNode vpp = SiteConfigNode.SelectSingleNode(vppXPath, _webConfigNs) ?? SiteConfigNode.SelectSingleNode("//" + vppXPath, _webConfigNs);
            if (vpp != null)
            {
                string vppPath = vpp.Attributes["physicalPath"].Value;

                if (expandEnvironmentVariables)
                {
                    // A physical path such as "%ProgramData%\\VPP" is expanded using the installer
                    // process's environment.
                    vppPath = Environment.ExpandEnvironmentVariables(vppPath);
                }

                return vppPath;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the full path of the application's data folder (App_Data), or null when the
        /// application has none.
        /// </summary>
        public string AppDataPath
        {
            get
            {
                string appDataPath = Path.Combine(PhysicalPath, "App_Data");
                return Directory.Exists(appDataPath) ? appDataPath : null;
            }
        }

        /// <summary>
        /// Returns a path read from the application's configuration as a full path. Environment
        /// variables are expanded; a path that is not rooted, or starts with "~" (the application
        /// root), is taken relative to PhysicalPath. A rooted path is returned as it is.
        /// </summary>
        /// <param name="path">The path, for example "~/App_Data/Index" or "%ProgramData%\Index".</param>
        public string RebasePhysicalPath(string path)
        {
            string expandedPath = Environment.ExpandEnvironmentVariables(path);
            if (expandedPath.StartsWith("~"))
            {
                expandedPath = expandedPath.TrimStart('~', '/', '\\');
            }
            return Path.Combine(PhysicalPath, expandedPath);
        }

        /// <summary>
        /// Gets the URL for the current site
        /// </summary>
        public Uri SiteUrl
        {
            get
            {
                return new Uri(SiteSettingsConfigNode.Attributes["siteUrl"].Value);
            }
        }

        /// <summary>
        /// Gets the URL for the UI directory
        /// </summary>
        public Uri UIUrl
        {
            get
            {
                string uiRelativePath = SiteSettingsConfigNode.Attributes["uiUrl"].Value.TrimStart('~', '/');

                return new Uri(this.SiteUrl, uiRelativePath);
            }
        }


        /// <summary>
        /// Returns a connection string for the provided name in the current web.config file of this application.
        /// </summary>
        public virtual string GetConnectionString(string connectionStringName)
        {
            return GetConnectionStringNode(connectionStringName, GetConnectionStringsXml()).Attributes["connectionString"].Value;
        }

        /// <summary>
        /// Returns the provider name for the provided string name in the current web.config file of this application.
        /// </summary>
        public virtual string GetConnectionStringProviderName(string connectionStringName)
        {
            return GetProviderName(GetConnectionStringNode(connectionStringName, GetConnectionStringsXml()));
        }

        /// <summary>
        /// A connection string without providerName uses System.Data.SqlClient, as ASP.NET does.
        /// </summary>
        private static string GetProviderName(XmlNode connectionStringNode)
        {
            XmlAttribute providerAttr = connectionStringNode.Attributes["providerName"];
            return providerAttr != null ? providerAttr.Value : "System.Data.SqlClient";
        }

        /// <summary>
        /// Returns the connection strings xml node for the webconfig
        /// </summary>
        /// <returns></returns>
        protected virtual XmlNode GetConnectionStringsXml()
        {
            if (_webConfigDoc == null)
            {
                InitWebConfig();
            }
            return _webConfigDoc.SelectSingleNode("//configuration/connectionStrings");
        }

        /// <summary>
        /// Returns the names of the connection string node that match LormeVexServer CMS connection string
        /// </summary>
        /// <returns></returns>
        protected XmlNode GetConnectionStringNode(string connectionStringName, XmlNode configXml)
        {
            // The search uses "//", so it matches add nodes across the whole document, not only
            // below configXml. The first name match wins, and the comparison is case-sensitive.
            XmlNodeList connectionStringNodes = configXml.SelectNodes("//connectionStrings/add", _webConfigNs);
            foreach (XmlNode connectionStringNode in connectionStringNodes)
            {
                if (connectionStringName == connectionStringNode.Attributes["name"].Value)
                {
                    return connectionStringNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Get LormeVexServer CMS database connection string name
        /// </summary>
        /// <returns></returns>
        protected string GetLormeVexServerCMSConnectionStringName()
        {
            XmlAttribute stringNameAttr = SiteConfigNode.SelectSingleNode("lormevex:siteSettings", _webConfigNs).Attributes["connectionStringName"];
            string lormevexStringName = "LormeVexServerDB";
            if (stringNameAttr != null)
            {
                lormevexStringName = stringNameAttr.Value;
            }
            return lormevexStringName;
        }

        /// <summary>
        /// Creates a folder name for the new website, and avoids collisions with existing folders.
        /// </summary>
        /// <param name="siteName"></param>
        /// <returns></returns>
        internal static string CreateEmptyWebsitePath(string siteName)
        {
            string websitePath;
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp");
            // The web root is read from the IIS registry key, with a default under %SystemDrive%,
            // and environment variables are expanded.
            string wwwRoot = Environment.ExpandEnvironmentVariables((string)key.GetValue("PathWWWRoot", @"%SystemDrive%\Inetpub\wwwroot"));
            key.Close();

            string testPath = wwwRoot + @"\" + siteName;
            websitePath = testPath;

            int n = 1;
            // Numbers are appended until the name is free. If "Site" is taken, "Site1" is tried,
            // then "Site2", and so on. Files with the same name also count as collisions.
            while (Directory.Exists(websitePath) || File.Exists(websitePath))
            {
                websitePath = testPath + n;
                n++;
            }

            DirectoryInfo dirInfo = Directory.CreateDirectory(websitePath);
            return dirInfo.FullName;           
        }
        
        /// <summary>
        /// Returns true if the current site matches the requested version
        /// </summary>
        /// <param name="requestedVersion"></param>
        /// <returns></returns>
        [Obsolete("Use IsInVersionRange(\"LormeVexServer.dll\", requestedVersion)")]
        public bool IsInVersionRange(VersionRange requestedVersion)
        {
            return IsInVersionRange("LormeVexServer.dll", requestedVersion);
        }
        
        /// <summary>
        /// Gets if a web app has an assembly in a specified range.
        /// </summary>
        /// <param name="assemblyFileName"></param>
        /// <param name="requestedVersion"></param>
        /// <returns></returns>
        public bool IsInVersionRange(string assemblyFileName, VersionRange requestedVersion)
        {
            if (requestedVersion == null)
            {
                // A null range matches any version and skips the assembly check.
                return true;
            }
            return requestedVersion.IsInRange(GetDeployedAssemblyVersion(assemblyFileName));
        }

        #region Private methods

        /// <summary>
        /// Returns TRUE if the string in the lormevex:siteSettings/@siteUrl attribute matches this application.       
        /// </summary>
        /// <param name="siteSettingsNode"></param>
        /// <returns></returns>
        private bool IsMatchOnAppPath(XmlNode siteSettingsNode)
        {
            Uri uri = new Uri(siteSettingsNode.Attributes["siteUrl"].Value);
            string siteApplicationName = uri.AbsolutePath.Trim('/');
            return String.Equals(ApplicationName, siteApplicationName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns TRUE if the hosts filter in the lormevex:siteHosts/lormevex:add/@name attributes matches one the host headers in this application.       
        /// </summary>
        /// <param name="siteNode"></param>
        /// <returns></returns>
        private bool IsMatchOnSiteHosts(XmlNode siteNode)
        {
            List<string> siteHosts = GetHostsFromConfiguration(siteNode);

            // A "*" entry, including the default added when no hosts are configured, matches every
            // binding.
            if (siteHosts.Contains("*")) return true;

            foreach (SiteBinding binding in this.Bindings)
            {
                foreach (string siteHostName in siteHosts)
                {
                    if (string.Equals(binding.Host, siteHostName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the sites hosts values based on the lormevex:siteHosts/lormevex:add/@name attributes.       
        /// Defaults to a single '*' if no hosts are defined in the lormevex:siteSections/lormevex:site/lormevex:sitHosts section.
        /// </summary>
        /// <param name="siteNode"></param>
        /// <returns></returns>
        private List<string> GetHostsFromConfiguration(XmlNode siteNode)
        {
            List<string> hostNames = new List<string>();

            XmlNode siteHostsNode = siteNode.SelectSingleNode("lormevex:siteHosts", _webConfigNs);

            if (siteHostsNode != null)
            {
                XmlNodeList hostNodes = siteHostsNode.SelectNodes("lormevex:add", _webConfigNs);
                foreach (XmlNode hostNode in hostNodes)
                {
                    hostNames.Add(hostNode.Attributes["name"].Value);
                }
            }

            if (hostNames.Count == 0) hostNames.Add("*");

            return hostNames;
        }

        private void InitWebConfig()
        {
            if (_webConfigDoc == null)
            {
                FileInfo webConfigPath = new FileInfo(Path.Combine(this.PhysicalPath, "web.config"));
                _webConfigDoc = new XmlDocument();
                _webConfigDoc.Load(webConfigPath.FullName);
                // Sections that use configSource are loaded from their external files into this
                // document before any queries run.
                ConfigSourceReplacer configSourceReplacer = new ConfigSourceReplacer(webConfigPath, _webConfigDoc);
                configSourceReplacer.LoadConfigSourceFiles();

                _webConfigNs = new XmlNamespaceManager(_webConfigDoc.NameTable);
                // Queries need the "lormevex" prefix mapped to this namespace, otherwise lormevex: XPath
                // expressions find nothing.
                _webConfigNs.AddNamespace("lormevex", "http://LormeVexServer.Configuration.LormeVexServerSection");
            }
        }

        /// <summary>
        /// Gets the &gt;site&lt; site resulting from inspecting the web.config for the current site.
        /// </summary>
        /// <returns></returns>
        protected XmlNode GetSiteNode()
        {
            InitWebConfig();

            XmlNodeList siteNodes = _webConfigDoc.SelectNodes("//lormevex:site", _webConfigNs);

            foreach (XmlNode siteNode in siteNodes)
            {
                // A site node must match on both the application path and the hosts. The first
                // node that matches is used.
                if (IsMatchOnAppPath(siteNode.SelectSingleNode("lormevex:siteSettings", _webConfigNs)) && IsMatchOnSiteHosts(siteNode))
                {
                    return siteNode;
                }
            }

            return null;
        }

        #endregion


        /// <summary>
        /// Returns the site name followed by the application name
        /// </summary>
        public override string ToString()
        {
            // The two names are joined with no separator.
            return SiteName + ApplicationName;
        }

    }
}

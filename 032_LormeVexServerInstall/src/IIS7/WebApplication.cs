using System;
using LormeVexServer.Install.WebServer;
using System.Collections.Generic;
using Microsoft.Web.Administration;
using System.Collections;
using System.DirectoryServices;
using Microsoft.Win32;
using System.Security.Principal;
using Application = Microsoft.Web.Administration.Application;
using System.Linq;

namespace LormeVexServer.Install.IIS7
{
    public class WebApplication : LormeVexServer.Install.WebServer.WebApplication
    {
        protected string _siteName;
        protected string _applicationName;
        protected string _physicalPath;
        protected string _appPoolName;

        private InstallationManager _installationManager;

        /// <summary>
        /// Get back a web application for the name and application name
        /// </summary>
        /// <param name="siteName"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public static WebApplication Get(string siteName, string applicationName)
        {
            return Get(siteName, applicationName, null);
        }
        public static WebApplication Get(string siteName, string applicationName, InstallationManager installationManager)
        {
            using (ServerManagerDisposeHelper smHelper = new ServerManagerDisposeHelper(installationManager))
            {
                ServerManager serverManager = smHelper.ServerManager;
                Site s = serverManager.Sites[siteName];
                if (s == null)
                {
                    return null;
                }

                Application a = null;

                // An empty name selects the first application, which is taken as the site root.
                if (string.IsNullOrEmpty(applicationName) && s.Applications.Count > 0)
                {
                    a = s.Applications[0];
                }
                else if (applicationName.StartsWith("/"))
                {
                    a = s.Applications[applicationName];
                }
                else
                {
                    a = s.Applications["/" + applicationName];
                }

                if (a == null)
                {
                    return null;
                }

                WebApplication app = new WebApplication();
                app._siteName = siteName;
                app._applicationName = applicationName;
                app.Initialize(s, a, installationManager);

                return app;
            }
        }

        /// <summary>
        /// Returns an IIS application based on the URI value.
        /// FOR EXAMPLE:
        /// If no host has been specified when binding the website
        /// (http://*:80/), then if specifying the URI (http://localhost)
        /// it will return the website with the bindings 'http://*:80/'.
        /// 
        /// If hostheader has been specified when binding the web site,
        /// (http://localhost:80/), then when specifying the URI 
        /// (http://localhost) doesn't hit the hostheader. If this is the
        /// case, the function now returns any application mapped to port 80,
        /// based on the view that port is the main identifier for an application.
        /// </summary>
        /// <param name="uri">the URI value you want to find an IIS application for</param>
        /// <returns>an IIS application object</returns>
        public static WebApplication Get(Uri uri)
        {
            return Get(uri, null);
        }
        /// <summary>
        /// Returns the root application of the first site with a binding for the same scheme and
        /// port whose host is empty or equal to the URI's host.
        /// </summary>
        public static WebApplication Get(Uri uri, InstallationManager installationManager)
        {
            using (ServerManagerDisposeHelper smHelper = new ServerManagerDisposeHelper(installationManager))
            {
                foreach (Site s in smHelper.ServerManager.Sites)
                {
                    foreach (Binding b in s.Bindings)
                    {
                        // Uri.Scheme is lower case, so this only matches bindings whose protocol
                        // is stored in lower case.
                        if (b.Protocol == uri.Scheme)
                        {
                            if (string.IsNullOrEmpty(b.Host) || b.Host == uri.Host)
                            {
                                if (b.EndPoint.Port == uri.Port)
                                {
                                    return new WebApplication(s, installationManager);
                                }
                            }
                        }
                    }
                }
            }

            //If this code is reached a application having the cirteria have not been found
            return null;
        }

        protected List<SiteBinding> _bindings = new List<SiteBinding>();

        #region Constructors

        protected WebApplication(){}

        public WebApplication(Site site, Application application, InstallationManager installationManager)
        {
            Initialize(site, application, installationManager);
        }

        public WebApplication(Site site, InstallationManager installationManager)
        {
            Initialize(site, site.Applications[0], installationManager);
        }

        /// <summary>
        /// The root path "/" becomes an empty application name, and "/shop" becomes "shop".
        /// </summary>
        protected void Initialize(Site site, Application application, InstallationManager installationManager)
        {
            _installationManager = installationManager;
            _siteName = site.Name;
            _applicationName = application.Path.Remove(0, 1);
            _physicalPath = application.VirtualDirectories[0].PhysicalPath;
            _appPoolName = application.ApplicationPoolName;

            SiteBinding siteBinding;
            foreach (Binding binding in site.Bindings)
            {
                // Only http and https bindings are kept; an empty host is stored as "*", the form
                // NewWebAppInstaller turns back into an empty host.
                if (binding.Protocol.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    siteBinding = new SiteBinding();
                    siteBinding.Host = binding.Host;
                    if (string.IsNullOrEmpty(siteBinding.Host))
                    {
                        siteBinding.Host = "*";
                    }
                    siteBinding.Port = binding.EndPoint.Port;
                    siteBinding.Protocol = binding.Protocol;
                    _bindings.Add(siteBinding);
                }
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the site name
        /// </summary>
        public override string SiteName
        {
            get
            {
                return _siteName;
            }
        }

        /// <summary>
        /// Gets the application name
        /// </summary>
        public override string ApplicationName
        {
            get
            {
                return _applicationName;
            }
        }

        /// <summary>
        /// Gets the physical path
        /// </summary>
        public override string PhysicalPath
        {
            get
            {
                return _physicalPath;
            }
        }

        /// <summary>
        /// Gets the app count for the physical path
        /// </summary>
        public override int AppCountForPhysicalPath
        {
            // Counts every application on the server whose first physical path begins with this
            // one, including this application itself.
            get
            {
                int i = 0;
                using (ServerManagerDisposeHelper smHelper = new ServerManagerDisposeHelper(_installationManager))
                {
                    foreach (Site s in smHelper.ServerManager.Sites)
                    {
                        foreach (Application a in s.Applications)
                        {
                            if (a.VirtualDirectories[0].PhysicalPath.StartsWith(PhysicalPath))
                            {
                                i++;
                            }
                        }
                    }
                }

                return i;
            }
        }

        /// <summary>
        /// Gets the bindings
        /// </summary>
        public override List<SiteBinding> Bindings
        {
            get
            {
                return _bindings;
            }
        }

        /// <summary>
        /// Gets the application pool name
        /// </summary>
        public override string AppPoolName
        {
            get
            {
                return _appPoolName;
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Gets the anonymous user account name
        /// </summary>
        /// <param name="webSiteName">the web site name</param>
        /// <returns>the anonymous user account name</returns>
        public static string GetAnonymousUserAccountName(string webSiteName)
        {
            return GetAnonymousUserAccountName(webSiteName, null);
        }
        public static string GetAnonymousUserAccountName(string webSiteName, InstallationManager installationManager)
        {
            using (ServerManagerDisposeHelper smHelper = new ServerManagerDisposeHelper(installationManager))
            {
                ServerManager serverManager = smHelper.ServerManager;
                Configuration config = serverManager.GetApplicationHostConfiguration();
                // A site without its own location entry reads the section from the server level,
                // which an empty location path selects.
                if (!config.GetLocationPaths().Contains(webSiteName, StringComparer.OrdinalIgnoreCase))
                {
                    //The web site name is not present in the applicationHost.config, then the settings must be from the default location
                    webSiteName = string.Empty;
                }


                ConfigurationSection section = config.GetSection("system.webServer/security/authentication/anonymousAuthentication", webSiteName);
                // An empty string means anonymous access is disabled, not that the user name is
                // empty.
                if ((bool)section.Attributes["enabled"].Value)
                {
                    return (string)section.Attributes["userName"].Value;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the worker process account name
        /// </summary>
        /// <param name="applicationPoolName">Application pool name</param>
        /// <returns>the worker process account name</returns>
        public static string GetWorkerProcessAccountName(string applicationPoolName)
        {
            return GetWorkerProcessAccountName(applicationPoolName, null);
        }
        public static string GetWorkerProcessAccountName(string applicationPoolName, InstallationManager installationManager)
        {
            using (ServerManagerDisposeHelper smHelper = new ServerManagerDisposeHelper(installationManager))
            {
                ServerManager serverManager = smHelper.ServerManager;
                // An unknown pool name falls back to the server's pool defaults.
                ApplicationPoolProcessModel model = serverManager.ApplicationPoolDefaults.ProcessModel;
                if (serverManager.ApplicationPools[applicationPoolName] != null)
                {
                    model = serverManager.ApplicationPools[applicationPoolName].ProcessModel;
                }

                if (model.IdentityType == ProcessModelIdentityType.SpecificUser)
                {
                    return model.UserName;
                }

                // For any identity other than a specific user, the group name IIS_IUSRS is
                // returned instead of the real process identity.
                return "IIS_IUSRS";
            }
        }

        /// <summary>
        /// Gets the applications located below this application
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<LormeVexServer.Install.WebServer.WebApplication> Applications
        {
            // As an iterator, this opens the ServerManager only when enumeration starts and
            // disposes it when enumeration ends or stops early.
            get
            {
                using (ServerManagerDisposeHelper smHelper = new ServerManagerDisposeHelper(_installationManager))
                {
                    ServerManager serverManager = smHelper.ServerManager;
                    Site s = serverManager.Sites[SiteName];

                    foreach (Application a in s.Applications)
                    {
                        if (!("/" + ApplicationName).Equals(a.Path, StringComparison.OrdinalIgnoreCase))
                        {
                            yield return new WebApplication(s, a, _installationManager);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a spesific application for this site
        /// </summary>
        /// <param name="applicationName">the name of the application</param>
        /// <returns>a specific application</returns>
        public override LormeVexServer.Install.WebServer.WebApplication GetApplication(string applicationName)
        {
            using (ServerManagerDisposeHelper smHelper = new ServerManagerDisposeHelper(_installationManager))
            {
                ServerManager serverManager = smHelper.ServerManager;
                Site s = serverManager.Sites[SiteName];
                if (s != null)
                {
                    // Application paths are stored with a leading slash, so "shop" is looked up as
                    // "/shop".
                    if (!applicationName.StartsWith("/"))
                    {
                        applicationName = applicationName.Insert(0, "/");
                    }

                    Application a = s.Applications[applicationName];
                    if (a == null)
                    {
                        return null;
                    }

                    return new WebApplication(s, a, _installationManager);
                }
            }

            return null;
        }

        #endregion

        #region Static Methods

        private static object _lockObject = new object();


        /// <summary>
        /// Gets a list of all sites excluding FTP sites or invalid sites
        /// </summary>
        /// <returns>a list of web application</returns>
        public static IEnumerable<LormeVexServer.Install.WebServer.WebApplication> GetSites()
        {
            return GetSites(null);
        }
        /// <summary>
        /// Lazy: the ServerManager is opened on first MoveNext and disposed when the enumerator is
        /// disposed.
        /// </summary>
        public static IEnumerable<LormeVexServer.Install.WebServer.WebApplication> GetSites(InstallationManager installationManager)
        {
            using (ServerManagerDisposeHelper smHelper = new ServerManagerDisposeHelper(installationManager))
            {
                ServerManager serverManager = smHelper.ServerManager;

                foreach (Site s in serverManager.Sites)
                {
                    if (SiteIsValid(s))
                    {
                        yield return new WebApplication(s, installationManager);
                    }
                }
            }
        }

        /// <summary>
        /// WebApplication reads Applications[0] and VirtualDirectories[0], so a site without
        /// applications, or with any application lacking a virtual directory, is excluded.
        /// </summary>
        private static bool SiteIsValid(Site site)
        {
            if (site.Applications.Count > 0)
            {
                foreach (Application a in site.Applications)
                {
                    //Just in case someone has deleted the application, and accedentily
                    //left an application object
                    if (a.VirtualDirectories.Count < 1)
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }

        #endregion
    }
}

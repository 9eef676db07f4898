/*
 * Wraps one IIS site application, read through Microsoft.Web.Administration, as the installer's
 * WebServer.WebApplication. Each lookup opens its own ServerManager. Initialize copies the site
 * name, the application path without its leading slash, the first virtual directory's physical
 * path and the site's HTTP bindings into fields, so the object stays usable after the manager is
 * disposed. Static members find sites and applications and read account names from IIS
 * configuration. Instance members list sibling applications and count applications that share this
 * physical path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeVexServer.Install.WebServer;
using Microsoft.Web.Administration;

namespace LormeVexServer.Install.IIS7
{
    /// <summary>
    /// Class that represents a web application within an IIS web site
    /// </summary>
    public class WebApplication : WebServer.WebApplication
    {
        private static object _lockObject = new object(); 
        protected string _siteName;
        protected string _applicationName;
        protected string _physicalPath;

        /// <summary>
        /// Gets existing web app
        /// </summary>
        /// <param name="siteName">The name of the IIS site</param>
        /// <param name="applicationName">The name of the IIS application relative to root</param>
        /// <returns>The application for the siteName or null if not found</returns>
        public static WebApplication Get(string siteName, string applicationName)
        {
            // Returns null for an unknown site or application; the manager is disposed on return,
            // which does no harm because Initialize has already copied everything the object
            // needs.
            using(var iisManager = new ServerManager())
            {
                var site = iisManager.Sites[siteName];
                if(site == null)
                {
                    return null;
                }

                Application application = null;
                if (string.IsNullOrEmpty(applicationName))
                {
                    // With no application name, the first entry of the site's application
                    // collection is used.
                    application = site.Applications[0];
                }
                else
                {
                    application = site.Applications[applicationName];
                }
                if(application == null)
                {
                    return null;
                }

                WebApplication app = new WebApplication();
                app._siteName = siteName;
                app._applicationName = applicationName;
                app.Initialize(site, application);
                return app;
            }
        }


        /// <summary>
        /// Filled by Initialize, once per object, with the site's HTTP and HTTPS bindings.
        /// </summary>
        protected List<SiteBinding> _bindings = new List<SiteBinding>();
        /// <summary>
        /// Used only by Get, which calls Initialize itself after construction.
        /// </summary>
        protected WebApplication()
        {
        }

        /// <summary>
        /// Represents the site by its first application.
        /// </summary>
        public WebApplication(Site site)
        {
            Initialize(site, site.Applications[0]);
        }

        public WebApplication(Site site, Application application)
        {
            Initialize(site, application);
        }

        protected void Initialize(Site site, Application application)
        {
            _siteName = site.Name;
            // Application paths begin with "/", so "/shop" becomes "shop" and the root "/" becomes
            // an empty string.
            _applicationName = application.Path.Remove(0, 1);
            // Only the first virtual directory is read; SiteIsValid keeps sites whose applications
            // have none out of Sites.
            _physicalPath = application.VirtualDirectories[0].PhysicalPath;

            foreach (Microsoft.Web.Administration.Binding binding in site.Bindings)
            {
                // Protocols that start with "http" in any letter case, such as http and https, are
                // kept, and all others are skipped.
                if (binding.Protocol.StartsWith("http",StringComparison.OrdinalIgnoreCase))
                {
                    WebServer.SiteBinding siteBinding = new WebServer.SiteBinding();
                    siteBinding.Host = binding.Host;
                    if (string.IsNullOrEmpty(siteBinding.Host))
                    {
                        // A binding with no host name answers requests for any host, and this is
                        // stored as "*".
                        siteBinding.Host = "*";
                    }
                    siteBinding.Port = binding.EndPoint.Port;
                    siteBinding.Protocol = binding.Protocol;
                    _bindings.Add(siteBinding);
                }
            }
        }

        public override string SiteName
        {
            get { return _siteName; }
        }

        public override string ApplicationName
        {
            get { return _applicationName; }
        }

        public override string PhysicalPath
        {
            get { return _physicalPath; }
        }

        /// <summary>
        /// Gets the number of applications pointing to the physical path.
        /// </summary>
        public override int AppCountForPhysicalPath
        {
            get 
            {
                // Opens a new ServerManager on each read and walks every application of every
                // site.
                int appCount = 0;
                using(var iisManager = new ServerManager())
                {
                    foreach(Site site in iisManager.Sites)
                    {
                        foreach (Application app in site.Applications)
                        {
                            // This is a prefix match: with PhysicalPath "C:\web\app", applications
                            // at "C:\web\app" and "C:\web\app\sub" both count, and so does this
                            // application itself while it is still configured.
                            if(app.VirtualDirectories[0].PhysicalPath.StartsWith(this.PhysicalPath))
                            {
                                appCount++;
                            }
                        }
                    }
                }
                return appCount;
            }
        }

        public override List<SiteBinding> Bindings
        {
            get { return _bindings; }
        }

        /// <summary>
        /// Get the account name used for anonymous site user for a Web Site
        /// </summary>
        public static string GetAnonymousUserAccountName(string webSiteName)
        {
            var serverManager = new ServerManager();
            var appHostConfig = serverManager.GetApplicationHostConfiguration();
            // When the site has no location entry in applicationHost.config, the empty location
            // path reads the server-level setting instead.
            if (!appHostConfig.GetLocationPaths().Contains(webSiteName, StringComparer.OrdinalIgnoreCase))
                webSiteName = string.Empty;

            var anonymousAuthSection = appHostConfig.GetSection("system.webServer/security/authentication/anonymousAuthentication", webSiteName);
            // While anonymous authentication is off for that location, the method returns an empty
            // string.
            var enabled = (bool)anonymousAuthSection.Attributes["enabled"].Value;

            if (enabled)
            {
                // Either an application user name other than the default value, if specified, or an empty string if the application pool identity is used as the account
                var userName = (string)anonymousAuthSection.Attributes["userName"].Value;
                return userName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Get Application Pool identity
        /// </summary>
        public static string GetWorkerProcessAccountName(string applicationPoolName)
        {
            // Get the application pool identity from Configuration. 
            var serverManager = new ServerManager();
            // The pool defaults apply when no pool of that name exists.
            var processModel = serverManager.ApplicationPoolDefaults.ProcessModel; 
            if (serverManager.ApplicationPools[applicationPoolName] != null)
            {
                processModel = serverManager.ApplicationPools[applicationPoolName].ProcessModel;
            }

            if (processModel.IdentityType == ProcessModelIdentityType.SpecificUser)
            {
                return processModel.UserName;
            }
            else
            {
                // Every identity type other than SpecificUser, such as the pool identity or a
                // built-in account, maps to the IIS_IUSRS group name.
                return "IIS_IUSRS";
            }
        }

        public override IEnumerable<LormeVexServer.Install.WebServer.WebApplication> Applications
        {
            get 
            {
                // The ServerManager stays open while the caller enumerates, and is disposed when
                // enumeration ends or the enumerator is disposed.
                using (var iisManager = new ServerManager())
                {
                    var site = iisManager.Sites[this.SiteName];

                    foreach (Application application in site.Applications)
                    {
                        // This compares the virtual paths, so the current application is excluded
                        // from the list of its siblings.
                        if (!("/" + this.ApplicationName).Equals(application.Path, StringComparison.OrdinalIgnoreCase))
                        {
                            // Each sibling gets its own WebApplication, built from the manager
                            // while it is still open.
                            yield return new WebApplication(site, application);
                        }
                    }
                }
            }
        }

        public override LormeVexServer.Install.WebServer.WebApplication GetApplication(string applicationName)
        {
            using (var iisManager = new ServerManager())
            {
                var site = iisManager.Sites[this.SiteName];

                if (site != null)
                {
                    // IIS application paths start with "/", so "shop" is looked up as "/shop",
                    // while a name that already starts with "/" is used as given.
                    if(!applicationName.StartsWith("/"))
                    {
                        applicationName = applicationName.Insert(0, "/");
                    }
                    if (site.Applications[applicationName]==null)
                    {
                        return null;
                    }
                    // Reaching this line means the application exists; a missing site or
                    // application returns null instead.
                    return new WebApplication(site, site.Applications[applicationName]);
                }

                return null;
            }
        }

        public static IEnumerable<LormeVexServer.Install.WebServer.WebApplication> Sites 
        {
            get 
            {
                // Lazily yields one WebApplication for each site that passes SiteIsValid, keeping
                // the manager open during enumeration.
                using (var iisManager = new ServerManager())
                {
                    foreach (Site site in iisManager.Sites)
                    {
                        if (SiteIsValid(site))
                        {
                            yield return new WebApplication(site);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the site represented by its first application, or null when no site has that
        /// name.
        /// </summary>
        public static LormeVexServer.Install.WebServer.WebApplication GetSite(string siteName)
        {
            using (var iisManager = new ServerManager())
            {
                var site = iisManager.Sites[siteName];

                if (site != null)
                {
                    return new WebApplication(site);
                }

                return null;
            }
        }


        /// <summary>
        /// A site counts as valid only when it has at least one application and every application
        /// has at least one virtual directory, which Initialize needs because it reads
        /// VirtualDirectories[0].
        /// </summary>
        private static bool SiteIsValid(Site site)
        {
            if (site.Applications.Count > 0)
            {
                foreach (Application app in site.Applications)
                {
                    // sites can have a guest directory (.iis7 installer used to support this for IIS6)
                    // sometimes the site actually points to another folder. IIS componenets wont find these sites.
                    if (app.VirtualDirectories.Count < 1)
                    {
                        return false;
                    }
                }
                return true;  
            }
            // we assume that a site must have at least one application assigned to it
            return false; 
        }



    }
}

using System;
using System.Collections.Generic;
using Microsoft.Win32;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Properties;
using System.Configuration.Install;
using System.Security.Principal;
using LormeVexServer.Install.IIS6.Installers;
using LormeVexServer.Install.IIS7.Installers;

namespace LormeVexServer.Install.WebServer
{
    /// <summary>
    /// Provides simple MS IIS activity support.
    /// </summary>
    public class IIS
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used; the IIS7 paths hand it on as it
        /// is.
        /// </summary>
        protected InstallationManager _installationManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="IIS"/> class.
        /// </summary>
        public IIS()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IIS"/> class.
        /// </summary>
        /// <param name="installationManager">The installation manager.</param>
        public IIS(InstallationManager installationManager): this()
        {
            _installationManager = installationManager;
        }

        /// <summary>
        /// Gets the IIS version as defined in the registry.
        /// </summary>
        /// <returns>Installed IIS version</returns>
        public static int Version
        {
            get
            {
                int version;
                using (RegistryKey iisKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetSTP"))
                {
                    // A missing InetSTP key is taken to mean IIS is not installed.
                    if (iisKey == null)
                    {
                        throw new ApplicationException(Resources.IISNotAvailable);
                    }

                    // The cast throws if MajorVersion is absent or is not a DWORD.
                    version = (int)iisKey.GetValue("MajorVersion");
                    // Only 5, 6 and 7 are ever returned; any other major version throws, so the
                    // default branches of the switches below can never be reached.
                    switch (version)
                    {
                        case 5:
                        case 6:
                        case 7:
                            return version;
                        default:
                            throw new ApplicationException(Resources.IISUnsupportedVersion);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the iis version.
        /// </summary>
        /// <returns></returns>
        public int GetVersion()
        {
            return Version;
        }

        /// <summary>
        /// Gets the web application.
        /// </summary>
        /// <param name="siteName">Name of the site.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns></returns>
        public WebApplication GetWebApplication(string siteName, string applicationName)
        {
            // IIS 5 and 6 share the metabase code path, while IIS 7 uses the newer API along with
            // the installation manager.
            switch (Version)
            {
                case 5:
                case 6:
                    return IIS6.WebApplication.Get(siteName, applicationName);
                case 7:
                    return IIS7.WebApplication.Get(siteName, applicationName, _installationManager);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the web application.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns></returns>
        public WebApplication GetWebApplication(Uri uri)
        {
            switch (Version)
            {
                case 5:
                case 6:
                    return IIS6.WebApplication.Get(uri);
                case 7:
                    return IIS7.WebApplication.Get(uri, _installationManager);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the local anonymous user account name of the IIS web site.
        /// </summary>
        /// <param name="webSiteName">Name of the web site.</param>
        /// <returns></returns>
        public string AnonymousUserAccount(string webSiteName)
        {
            switch(Version)
            {
                case 5:
                case 6:
                    return IIS6.WebApplication.GetAnonymousUserAccountName(webSiteName);
                case 7:
                    return IIS7.WebApplication.GetAnonymousUserAccountName(webSiteName, _installationManager);
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Gets the application pool's worker process accounts.
        /// </summary>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        /// <returns></returns>
        public string[] WorkerProcessAccounts(string applicationPoolName)
        {
            // Because the list starts empty, an unmatched version returns an empty array rather
            // than null.
            List<string> accounts = new List<string>();

            switch (Version)
            {
                case 5:
                case 6:
                    // On IIS 5 and 6 the local ASPNET account is added first, and only if it
                    // exists, ahead of the pool identity.
                    string aspnetAccount = "ASPNET";
                    if (Win32Helper.AccountExists(aspnetAccount))
                    {
                        accounts.Add(aspnetAccount);
                    }
                    accounts.Add(LormeVexServer.Install.IIS6.WebApplication.GetWorkerProcessAccountName(applicationPoolName));
                    break;
                case 7:
                    accounts.Add(LormeVexServer.Install.IIS7.WebApplication.GetWorkerProcessAccountName(applicationPoolName, _installationManager));
                    break;
            }
            
            return accounts.ToArray();
        }

        /// <summary>
        /// Gets the sites.
        /// </summary>
        /// <value>The sites.</value>
        public IEnumerable<WebApplication> Sites
        {
            get
            {
                switch (Version)
                {
                    case 5:
                    case 6:
                        return IIS6.WebApplication.Sites;
                    case 7:
                        return IIS7.WebApplication.GetSites(_installationManager);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Gets the application pools.
        /// </summary>
        /// <value>The application pools.</value>
        public IEnumerable<WebApplicationPool> ApplicationPools
        {
            get
            {
                switch (Version)
                {
                    // IIS 5 has no application pools, so it returns an empty list.
                    case 5:
                        return new List<WebApplicationPool>();
                    case 6:
                        return IIS6.WebApplicationPool.ApplicationPools;
                    case 7:
                        return IIS7.WebApplicationPool.GetApplicationPools(_installationManager);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Gets the application pool with the matching name if it exists; otherwise, returns null.
        /// </summary>
        /// <param name="appPoolName">Name of the app pool.</param>
        /// <returns></returns>
        public WebApplicationPool GetApplicationPool(string appPoolName)
        {
            switch (Version)
            {
                // IIS 5 has no application pools, so every name looks up to null.
                case 5:
                    return null;
                case 6:
                    return IIS6.WebApplicationPool.Get(appPoolName);
                case 7:
                    return IIS7.WebApplicationPool.Get(appPoolName, _installationManager);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the bindings associated with the currently installed web application.
        /// </summary>
        /// <value>The bindings.</value>
        public IList<SiteBinding> SiteBindings
        {
            get
            {
                // Merges the bindings of every site into one list without removing duplicates.
                List<SiteBinding> bindings = new List<SiteBinding>();

                foreach (WebApplication webApp in this.Sites)
                {
                    bindings.AddRange(webApp.Bindings);
                }

                return bindings;
            }
        }
    }
}

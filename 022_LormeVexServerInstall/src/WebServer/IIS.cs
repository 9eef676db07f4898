/*
 * Finds which Internet Information Services (IIS) major version is installed by reading the
 * registry, then sends each site, application, account and application-pool query to the IIS6 or
 * IIS7 implementation that matches it. Versions 5 and 6 share the IIS6 code. Every dispatching
 * member reads `Version` again, so each call goes back to the registry and can throw the same
 * exceptions. `SiteBindings` builds on `Sites` and so follows the same dispatch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using LormeVexServer.Install.Properties;
using WebApplication = LormeVexServer.Install.WebServer.WebApplication;

namespace LormeVexServer.Install.WebServer
{
    public class IIS
    {
        /// <summary>
        /// Created on first read of `Instance` and kept for the process; the constructor below is
        /// private, so this is the only way to get an instance.
        /// </summary>
        private static IIS _instance;
        public static IIS Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new IIS();

                return _instance;
            }
        }

        IIS()
        {
        }

        /// <summary>
        /// Read fresh from the registry on every get and never cached.
        /// </summary>
        public int Version
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetSTP"))
                {
                    // A missing InetSTP key is treated as IIS not being installed.
                    if (key == null)
                        throw new ApplicationException(LormeVexServer.Install.Properties.Resources.IISNotAvailable);

                    // The unboxing cast throws if the MajorVersion value is absent or is not
                    // stored as an integer.
                    var version = (int)key.GetValue("MajorVersion");
                    // Only majors 5, 6 and 7 are returned; any other value, for example 8, throws
                    // the unsupported-version exception.
                    switch (version)
                    {
                        case 5:
                        case 6:
                        case 7:
                            return version;
                        default:
                            throw new ApplicationException(LormeVexServer.Install.Properties.Resources.IISUnsupportedVersion);
                    }
                }
            }
        }

        public WebApplication GetWebApplication(string siteName, string applicationName)
        {
            // `Version` already throws outside 5–7, so the trailing `return null` is not reached
            // through these cases.
            switch (Version)
            {
                case 5:
                case 6:
                    return LormeVexServer.Install.IIS6.WebApplication.Get(siteName, applicationName);
                case 7:
                    return LormeVexServer.Install.IIS7.WebApplication.Get(siteName, applicationName);
            }

            return null;
        }

        /// <summary>
        /// Returns the anonymous user account configured for the named site, taken from the IIS6 or
        /// IIS7 implementation.
        /// </summary>
        public string AnonymousUserAccount(string webSiteName)
        {
            switch (Version)
            {
                case 5:
                case 6:
                    return LormeVexServer.Install.IIS6.WebApplication.GetAnonymousUserAccountName(webSiteName);
                case 7:
                    return LormeVexServer.Install.IIS7.WebApplication.GetAnonymousUserAccountName(webSiteName);
            }

            return string.Empty;
        }

        /// <summary>
        /// The number of entries depends on the version: on 5 or 6 there are two, the fixed
        /// "ASPNET" account first and then the pool's worker account; on 7 there is only the pool's
        /// worker account.
        /// </summary>
        public string[] WorkerProcessAccounts(string applicationPoolName)
        {
            List<string> accounts = new List<string>();

            switch (Version)
            {
                case 5:
                case 6:
                    accounts.Add("ASPNET");
                    accounts.Add(LormeVexServer.Install.IIS6.WebApplication.GetWorkerProcessAccountName(applicationPoolName));
                    break;
                case 7:
                    accounts.Add(LormeVexServer.Install.IIS7.WebApplication.GetWorkerProcessAccountName(applicationPoolName));
                    break;
            }

            return accounts.ToArray();
        }

        public IEnumerable<WebApplication> Sites
        {
            get
            {
                switch (Version)
                {
                    case 5:
                    case 6:
                        return LormeVexServer.Install.IIS6.WebApplication.Sites;
                    case 7:
                        return LormeVexServer.Install.IIS7.WebApplication.Sites;
                }

                return null;
            }
        }

        public WebApplication GetSite(string siteName)
        {
            switch (Version)
            {
                case 5:
                case 6:
                    return LormeVexServer.Install.IIS6.WebApplication.GetSite(siteName);
                case 7:
                    return LormeVexServer.Install.IIS7.WebApplication.GetSite(siteName);
            }

            return null;
        }


        /// <summary>
        /// Version 5 gets an empty list rather than null, so callers can enumerate without a null
        /// check.
        /// </summary>
        public IEnumerable<WebApplicationPool> ApplicationPools
        {
            get
            {
                switch (Version)
                {
                    case 5:
                        return new List<WebApplicationPool>();
                    case 6:
                        return LormeVexServer.Install.IIS6.WebApplicationPool.ApplicationPools;
                    case 7:
                        return LormeVexServer.Install.IIS7.WebApplicationPool.ApplicationPools;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns null for version 5, which matches the empty pool list from `ApplicationPools`.
        /// </summary>
        public WebApplicationPool GetApplicationPool(string appPoolName)
        {
            switch (Version)
            {
                case 5:
                    return null;
                case 6:
                    return LormeVexServer.Install.IIS6.WebApplicationPool.Get(appPoolName);
                case 7:
                    return LormeVexServer.Install.IIS7.WebApplicationPool.Get(appPoolName);
            }

            return null;
        }

        /// <summary>
        /// Builds a new list on each get by concatenating the `Bindings` of every site in `Sites`,
        /// in site order.
        /// </summary>
        public IList<SiteBinding> SiteBindings
        {
            get
            {
                List<SiteBinding> bindings = new List<SiteBinding>();
                foreach (WebApplication site in Sites)
                {
                    bindings.AddRange(site.Bindings);
                }
                return bindings;
            }
        }
    }
}

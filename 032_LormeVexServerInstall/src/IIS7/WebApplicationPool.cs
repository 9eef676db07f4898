/*
 * Wraps an IIS application pool, copying its name and runtime version into properties while
 * keeping the live pool object reachable through IISEntity. The static lookups get a ServerManager
 * from ServerManagerClient, asking it to cache a shared instance. They dispose the manager only
 * when it was not shared. Passing no installation manager always yields an unshared manager, which
 * is disposed afterwards.
 */
using System.Collections.Generic;
using Microsoft.Web.Administration;

namespace LormeVexServer.Install.IIS7
{
    /// <summary>
    /// Represents an WebApplicationPool in IIS
    /// </summary>
    public class WebApplicationPool : LormeVexServer.Install.WebServer.WebApplicationPool
    {
        private ApplicationPool _appPool;

        public static IEnumerable<LormeVexServer.Install.WebServer.WebApplicationPool> GetApplicationPools()
        {
            return GetApplicationPools(null);
        }
        public static IEnumerable<LormeVexServer.Install.WebServer.WebApplicationPool> GetApplicationPools(InstallationManager installationManager)
        {
            bool sharedServerManager = false;
            ServerManager serverManager = ServerManagerClient.GetServerManager(installationManager, true, out sharedServerManager);
            try
            {
                // This is an iterator, so the finally block runs only when enumeration finishes or
                // the enumerator is disposed. The manager stays open while the caller iterates.
                foreach (ApplicationPool appPool in serverManager.ApplicationPools)
                {
                    yield return new WebApplicationPool(appPool);
                }
            }
            finally
            {
                if (!sharedServerManager)
                {
                    serverManager.Dispose();
                }
            }
        }

        public static WebApplicationPool Get(string appPoolName)
        {
            return Get(appPoolName, null);
        }
        public static WebApplicationPool Get(string appPoolName, InstallationManager installationManager)
        {
            bool sharedServerManager = false;
            ServerManager serverManager = ServerManagerClient.GetServerManager(installationManager, true, out sharedServerManager);
            try
            {
                ApplicationPool appPool = serverManager.ApplicationPools[appPoolName];
                if (appPool != null)
                {
                    return new WebApplicationPool(appPool);
                }
            }
            finally
            {
                // This finally block also runs after the return inside the try has built its
                // wrapper. An unshared manager is disposed once the lookup is done, whether or not
                // a pool was found.
                if (!sharedServerManager)
                {
                    serverManager.Dispose();
                }
            }

            return null;
        }

        internal WebApplicationPool(ApplicationPool appPool)
        {
            _appPool = appPool;
            // Name and RuntimeVersion are read once here and do not follow later changes to the
            // pool.
            Name = appPool.Name;
            RuntimeVersion = appPool.ManagedRuntimeVersion;
        }

        /// <summary>
        /// Gets the .NET runtime version of the pool, for example "v2.0", as it was at construction.
        /// </summary>
        public string RuntimeVersion { get; private set; }

        public ApplicationPool IISEntity
        {
            get
            {
                return _appPool;
            }
        }
    }
}

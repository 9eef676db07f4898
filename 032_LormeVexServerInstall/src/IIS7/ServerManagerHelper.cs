using System;
using Microsoft.Web.Administration;

namespace LormeVexServer.Install.IIS7
{
    /// <summary>
    /// Provides a service to get back a server manager, it controls if a shared instance has been created 
    /// and then reuse the shared instance if possible.
    /// </summary>
    static class ServerManagerClient
    {
        const string CacheKey = "IIS7ServerManager";
        /// <summary>
        /// Returns a server manager instance, either from the InstallationManager StateBag or by creating a new one
        /// </summary>
        /// <param name="installationManager"></param>
        /// <returns></returns>
        internal static ServerManager GetServerManager(InstallationManager installationManager, bool cacheSharedInstance, out bool isSharedInstance)
        {
            ServerManager mgr = null;
            isSharedInstance = false;

            //First, get back the shared instance from the installation manager
            if (installationManager != null && installationManager.StateBag.ContainsKey(CacheKey))
            {
                mgr = installationManager.StateBag[CacheKey] as ServerManager;
                // This is reported as shared even when the StateBag entry is not a ServerManager
                // and mgr is null.
                isSharedInstance = true;
                return mgr;
            }

            //Second, create a unique instance, and maybe add it to the InstallationManager
            mgr = new ServerManager();

            // With no installation manager the instance is always new and never shared.
            if (installationManager != null)
            {
                if (cacheSharedInstance)
                {
                    installationManager.StateBag[CacheKey] = mgr;
                    isSharedInstance = true;
                }
            }


            return mgr;
        }
    }
    /// <summary>
    /// Wraps GetServerManager so a using block disposes the manager only when it was not taken from
    /// or placed in the StateBag.
    /// </summary>
    class ServerManagerDisposeHelper: IDisposable
    {
        bool _disposed;
        bool _sharedInstance;
        ServerManager _serverManager;
        public ServerManager ServerManager
        {
            get
            {
                return _serverManager;
            }
        }
        public ServerManagerDisposeHelper(InstallationManager installationManager)
        {
            _serverManager = ServerManagerClient.GetServerManager(installationManager, true, out _sharedInstance);
        }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The finalizer passes false, so the managed ServerManager is only disposed on an
                // explicit Dispose.
                if (disposing && !_sharedInstance && _serverManager != null)
                {
                    _serverManager.Dispose();
                }
                _serverManager = null;
                _disposed = true;
            }
        }

        #endregion
        #region ~ctor
        ~ServerManagerDisposeHelper()
        {
            Dispose(false);
        }
        #endregion
    }
}

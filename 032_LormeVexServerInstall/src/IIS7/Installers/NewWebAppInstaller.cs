using System;
using System.Collections.Generic;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.IIS7.Installers
{
    /// <summary>
    /// Create a new web application
    /// </summary>
    public class NewWebAppInstaller : BaseWebAppInstaller
    {
        #region Members
        private string _siteName;
        private string _applicationName;
        private string _sitePath;
        private string _appPoolName;
        private ICollection<SiteBinding> _bindings;
        string _emptySitePath = null;
        #endregion


        #region Constructor        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="installationManager">the installation manager</param>
        /// <param name="siteName">the site name</param>
        /// <param name="applicationName">the application name</param>
        /// <param name="sitePath">the site path</param>
        /// <param name="appPoolName">the app pool name</param>
        /// <param name="bindings">the site bindings</param>
        public NewWebAppInstaller(InstallationManager installationManager, string siteName, string applicationName, string sitePath, 
            string appPoolName, ICollection<SiteBinding> bindings)
            : base(installationManager)
        {
            _siteName = siteName;
            _applicationName = applicationName;
            _sitePath = sitePath;
            _appPoolName = appPoolName;
            _bindings = bindings;
        }
        #endregion

        #region BaseInstaller

        /// <summary>
        /// Ensures the pool exists, creates the site when it is missing, adds or picks the
        /// application, and sets bindings only on a new site.
        /// </summary>
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            var serverManager = ServerManager;

            // With no pool name, the server's default application pool name from
            // ApplicationDefaults is used.
            if (string.IsNullOrEmpty(_appPoolName))
            {
                _appPoolName = serverManager.ApplicationDefaults.ApplicationPoolName;
            }

            var appPool = serverManager.ApplicationPools[_appPoolName];
            // A missing pool is created with Integrated mode and runtime "v2.0"; an existing pool
            // is used as it is.
            if (appPool == null)
            {
                appPool = serverManager.ApplicationPools.CreateElement();
                appPool.Name = _appPoolName;
                appPool.ManagedPipelineMode = Microsoft.Web.Administration.ManagedPipelineMode.Integrated;
                appPool.ManagedRuntimeVersion = "v2.0";
                serverManager.ApplicationPools.Add(appPool);
            }

            var site = serverManager.Sites[_siteName];
            bool isNewSite = (site == null);

            Microsoft.Web.Administration.Application app = null;

            if (isNewSite)
            {
                string path = _sitePath;

                //If no application name has been provided, that means that we should put it at to the root, otherwise we need to create
                //an empty site for it to be added to.
                if (!string.IsNullOrEmpty(_applicationName))
                {
                    // Kept only so Rollback can remove this folder; it stays null unless a new
                    // site gets a named application.
                    _emptySitePath = path = WebApplication.CreateEmptyWebsitePath(_siteName);
                }

                //This only creates an root application below the site
                site = serverManager.Sites.Add(_siteName, path, 80);
            }
            else if (string.IsNullOrEmpty(_applicationName))
            {
                // Without an application name the root of an existing site would be taken over, so
                // this case is refused.
                throw new ApplicationException(string.Format("The site '{0}' already exists and no application name has been provided", _siteName));
            }

            if (!string.IsNullOrEmpty(_applicationName))
            {
                // Path.Combine("/", "shop") gives "/shop", the application's virtual path.
                app = site.Applications.Add(System.IO.Path.Combine("/", _applicationName), _sitePath);
            }
            else
            {
                // The first application of the site is taken as its root application.
                app = site.Applications[0];
            }


            app.ApplicationPoolName = _appPoolName;
            // The first virtual directory of the chosen application always points at _sitePath,
            // including an existing site's root.
            app.VirtualDirectories[0].PhysicalPath = _sitePath;

            // Bindings of existing sites are never touched; for a new site _bindings must not be
            // null.
            if (isNewSite)
            {
                //Clear all the default bindings
                site.Bindings.Clear();

                foreach (SiteBinding binding in _bindings)
                {
                    // Host "*" becomes an empty host, which matches any host name; for example
                    // port 8080, host "*" and "HTTP" give "*:8080:" with protocol "http".
                    site.Bindings.Add("*:" + binding.Port + ":" + (binding.Host == "*" ? string.Empty : binding.Host), binding.Protocol.ToLower());
                }
            }
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
            ServerManager.CommitChanges();
        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);

            //Need to remove the empty site that we created
            if (!string.IsNullOrEmpty(_emptySitePath))
            {
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(_emptySitePath);
                // Only an empty folder is deleted, so anything written into it in the meantime is
                // kept.
                if (di.Exists && di.GetFileSystemInfos().Length == 0)
                {
                    di.Delete();
                }
            }
        }

        #endregion
    }
}

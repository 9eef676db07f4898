/*
 * Adds an IIS site, or an application inside a site, through the Microsoft.Web.Administration
 * ServerManager, and creates the application pool when it is missing. Install changes only the
 * ServerManager's in-memory configuration, which Commit writes with CommitChanges. Rollback
 * therefore removes only an empty placeholder site directory made for a new site.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Web.Administration;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.IIS7.Installers
{
    class NewWebAppInstaller : BaseWebAppInstaller
    {
        #region Fields
        private string _siteName;
        private string _applicationName;
        private string _sitePath;
        private string _appPoolName;
        private ICollection<SiteBinding> _bindings;
        private string _emptySitePath;
        #endregion

        #region Constructors
        internal NewWebAppInstaller(InstallationManager installationManager, string siteName, string applicationName, 
            string sitePath, string appPoolName, ICollection<SiteBinding> bindings)
            : base(installationManager)
        {
            _siteName = siteName;
            _applicationName = applicationName;
            _sitePath = sitePath;
            _appPoolName = appPoolName;
            _bindings = bindings;
        }
        #endregion

        #region Installer implementation
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            ServerManager serverManager = ServerManager;

            if (string.IsNullOrEmpty(_appPoolName))
            {
                // Without a pool name, the server's default application pool name is used and
                // stored back into the field.
                _appPoolName = serverManager.ApplicationDefaults.ApplicationPoolName;
            }
            ApplicationPool applicationPool = serverManager.ApplicationPools[_appPoolName];
            if (applicationPool == null)
            {
                
                // A missing pool is created with the integrated pipeline and the "v2.0" managed
                // runtime.
                applicationPool = serverManager.ApplicationPools.CreateElement();
                applicationPool.Name = _appPoolName;
                applicationPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                applicationPool.ManagedRuntimeVersion = "v2.0";
                serverManager.ApplicationPools.Add(applicationPool);
            }

            Site site = serverManager.Sites[_siteName];
            bool newSiteFlag = (site == null);
            Application application = null;

            if (newSiteFlag)
            {
                string contentPath = _sitePath;
                // When a new site is created to host a named application, the site root points at
                // a separate empty directory and the application gets _sitePath. With no
                // application name, the site root itself is _sitePath.
                if (!string.IsNullOrEmpty(_applicationName))
                {
                    _emptySitePath = WebApplication.CreateEmptyWebsitePath(_siteName);
                    contentPath = _emptySitePath;
                }

                // For a new site, the port 80 binding made here does not last, because the
                // bindings are cleared and replaced below.
                site = serverManager.Sites.Add(_siteName, contentPath, 80);
            }
            else
            {
                if (string.IsNullOrEmpty(_applicationName))
                {
                    // An existing site can only gain a new named application; without a name there
                    // is nothing to add.
                    throw new ApplicationException(string.Format("The site '{0}' already exists and no application name has been provided", _siteName));
                }
            }

            if (!string.IsNullOrEmpty(_applicationName))
            {
                // Path.Combine with "/" yields a virtual path such as "/shop" for the application
                // name "shop".
                application = site.Applications.Add(Path.Combine("/", _applicationName), _sitePath);
            }
            else
            {
                application = site.Applications[0]; //default application (root application for site)
            }
            application.ApplicationPoolName = _appPoolName;

            application.VirtualDirectories[0].PhysicalPath = _sitePath; //virtual directory for application

            if (newSiteFlag)
            {
                site.Bindings.Clear();
                foreach (SiteBinding siteBinding in _bindings)
                {
                    // Each binding becomes "*:port:host", and a host of "*" is written as empty,
                    // so port 8080 with host "*" gives "*:8080:".
                    site.Bindings.Add(string.Concat("*:", siteBinding.Port, ":",
                        siteBinding.Host == "*" ? string.Empty : siteBinding.Host), siteBinding.Protocol);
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

            if (!string.IsNullOrEmpty(_emptySitePath))
            {
                DirectoryInfo di = new DirectoryInfo(_emptySitePath);
                if (di.Exists)
                {
                    // The placeholder directory is deleted only when it has no entries, so any
                    // content placed there is kept.
                    if (di.GetFileSystemInfos().Length == 0)
                    {
                        di.Delete();
                    }
                }
            }
        }

        #endregion
    }
}

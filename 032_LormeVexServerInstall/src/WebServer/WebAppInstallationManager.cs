using System;
using System.Collections.Generic;
using LormeVexServer.Install.Common;
using System.Configuration.Install;
using System.Security.Principal;
using LormeVexServer.Install.IIS6.Installers;
using LormeVexServer.Install.IIS7.Installers;

namespace LormeVexServer.Install.WebServer
{
    /// <summary>
    /// Sends each install or remove operation to the installer for the detected IIS version and
    /// runs it through the installation manager.
    /// </summary>
    public class WebAppInstallationManager
    {
        private InstallationManager _installationManager;
        public WebAppInstallationManager(InstallationManager installationManager)
        {
            _installationManager = installationManager;
        }

        /// <summary>
        /// Creates an IIS web application dependent on the version of IIS.
        /// </summary>
        /// <param name="siteName">The name of the site the new application should belong to.</param>
        /// <param name="applicationName">The name of the new application.</param>
        /// <param name="sitePath">The physical path of the application (where web.config is located)</param>
        /// <param name="appPoolName">The name of the application pool the new app should belong to.</param>
        /// <param name="bindings">The bindings to use for the application.</param>
        /// <param name="excludeWildcardMapping">If true, wildcard mappings (such as ASP.NET Razor .cshtml support) will be removed from the application handler mappings. This setting has no effect in IIS7+ (integrated pipline mode).</param>
        public void CreateWebApp(string siteName, string applicationName, string sitePath, string appPoolName, ICollection<SiteBinding> bindings, bool excludeWildcardMapping)
        {
            // IIS.Version never returns -1; it throws instead, so the -1 case cannot be reached.
            switch (IIS.Version)
            {
                case -1:
                    throw new ApplicationException("IIS does not appear to be installed on this computer");
                case 5:
                case 6:
                    CreateIIS6WebApp(siteName, applicationName, sitePath, appPoolName, bindings, excludeWildcardMapping);
                    break;
                case 7:
                    CreateIIS7WebApp(siteName, applicationName, sitePath, appPoolName, bindings);
                    break;
                default:
                    throw new ApplicationException(String.Format("IIS version {0} is not supported by this system", IIS.Version));
            }
        }

        /// <summary>
        /// Creates an IIS web application dependent on the version of IIS.
        /// </summary>
        /// <param name="siteName">The name of the site the new application should belong to.</param>
        /// <param name="applicationName">The name of the new application.</param>
        /// <param name="sitePath">The physical path of the application (where web.config is located)</param>
        /// <param name="appPoolName">The name of the application pool the new app should belong to?</param>
        /// <param name="bindings">The bindings to use for the application.</param>
        public void CreateWebApp(string siteName, string applicationName, string sitePath, string appPoolName, ICollection<SiteBinding> bindings)
        {
            CreateWebApp(siteName, applicationName, sitePath, appPoolName, bindings, false);
        }

        public void RemoveWebApp(string siteName, string applicationName, bool tryDeleteAppPool)
        {
            switch (IIS.Version)
            {
                case -1:
                    throw new ApplicationException("IIS does not appear to be installed on this computer");
                case 5:
                case 6:
                    RemoveIIS6WebApp(siteName, applicationName, tryDeleteAppPool);
                    break;
                case 7:
                    RemoveIIS7WebApp(siteName, applicationName, tryDeleteAppPool);
                    break;
                default:
                    throw new ApplicationException(String.Format("IIS version {0} is not supported by this system", IIS.Version));
            }
        }

        /// <summary>
        /// Moves a web application to another application pool. Only IIS 7 is supported.
        /// </summary>
        /// <param name="siteName">The name of the site the application belongs to.</param>
        /// <param name="applicationName">The name of the application, or null or empty for the root application of the site.</param>
        /// <param name="appPoolName">The name of the application pool.</param>
        public void UpdateWebApp(string siteName, string applicationName, string appPoolName)
        {
            switch (IIS.Version)
            {
                case -1:
                    throw new ApplicationException("IIS does not appear to be installed on this computer");
                case 7:
                    _installationManager.Install(new LormeVexServer.Install.IIS7.Installers.UpdateWebAppInstaller(_installationManager, siteName, applicationName, appPoolName));
                    break;
                default:
                    throw new ApplicationException(String.Format("IIS version {0} is not supported by this system", IIS.Version));
            }
        }

        public void CreateVirtualDirectory(string siteName, string parentPath, string virtualDirectoryName, string physicalPath)
        {
            CreateVirtualDirectory(siteName, parentPath, virtualDirectoryName, physicalPath, false, null);
        }

        /// <summary>
        /// Creates a virtual directory for the given Web site and virtual directory name.
        /// </summary>
        /// <param name="siteName"></param>
        /// <param name="parentPath"></param>
        /// <param name="virtualDirectoryName"></param>
        /// <param name="physicalPath"></param>
        /// <param name="disableScriptExecution">Only relevant on IIS 6; controls if script execution should be disabled on the IIS level for this directory and subdirectories.</param>
        public void CreateVirtualDirectory(string siteName, string parentPath, string virtualDirectoryName, string physicalPath, bool disableScriptExecution, string defaultDocuments)
        {
            Installer installer;
            switch (IIS.Version)
            {
                case -1:
                    throw new ApplicationException("IIS does not appear to be installed on this computer");
                case 5:
                case 6:
                    // Only the IIS 5/6 installer takes disableScriptExecution and
                    // defaultDocuments.
                    installer = new LormeVexServer.Install.IIS6.Installers.NewWebVirtualDirectoryInstaller(_installationManager, siteName, parentPath, virtualDirectoryName, physicalPath, disableScriptExecution , defaultDocuments);
                    _installationManager.Install(installer);
                    break;
                case 7:
                    // The IIS 7 installer gets no script or default-document settings.
                    installer = new LormeVexServer.Install.IIS7.Installers.NewWebVirtualDirectoryInstaller(_installationManager, siteName, parentPath, virtualDirectoryName, physicalPath);
                    _installationManager.Install(installer);
                    break;
                default:
                    throw new ApplicationException(String.Format("IIS version {0} is not supported by this system", IIS.Version));
            }
        }

        /// <summary>
        /// Creates or updates an application pool.
        /// </summary>
        /// <param name="appPoolName"></param>
        /// <param name="updateExisting"></param>
        /// <param name="pipelineMode"></param>
        /// <param name="runtimeVersion"></param>
        /// <param name="timeOut"></param>
        public void CreateApplicationPool(string appPoolName, bool updateExisting, string pipelineMode, string runtimeVersion, string timeOut)
        {
            Installer installer;
            TimeSpan timeoutTimeSpan;
            // An unparsable or null timeOut leaves the timeout at TimeSpan.Zero, and the parse
            // result is ignored.
            TimeSpan.TryParse(timeOut, out timeoutTimeSpan);

            // An empty or missing pipelineMode falls back to Integrated.
            if(string.IsNullOrEmpty(pipelineMode))
                pipelineMode = "Integrated";
            
            // An empty runtimeVersion falls back to v2.0; null throws here as well.
            if(runtimeVersion.Length < 1)
                runtimeVersion = "v2.0";

            switch (IIS.Version)
            {
                case -1:
                    throw new ApplicationException("IIS does not appear to be installed on this computer");
                case 5:
                case 6:
                    // IIS 5/6 pools have no pipeline mode, so pipelineMode is left out.
                    installer = new LormeVexServer.Install.IIS6.Installers.NewAppPoolInstaller(_installationManager, appPoolName, updateExisting, runtimeVersion, timeoutTimeSpan);
                    _installationManager.Install(installer);
                    break;
                case 7:
                    installer = new LormeVexServer.Install.IIS7.Installers.NewAppPoolInstaller(_installationManager, appPoolName, updateExisting, pipelineMode, runtimeVersion, timeoutTimeSpan); 
                    _installationManager.Install(installer);
                    break;
                default:
                    throw new ApplicationException(String.Format("IIS version {0} is not supported by this system", IIS.Version));
            }
        }

        private void CreateIIS6WebApp(string siteName, string applicationName, string sitePath, string appPoolName, ICollection<SiteBinding> bindings, bool excludeWildcardMapping)
        {
            LormeVexServer.Install.IIS6.Installers.NewWebAppInstaller newWebAppInstaller = new LormeVexServer.Install.IIS6.Installers.NewWebAppInstaller(_installationManager, siteName, applicationName, sitePath, appPoolName, bindings, excludeWildcardMapping);
            _installationManager.Install(newWebAppInstaller);
        }

        private void CreateIIS7WebApp(string siteName, string applicationName, string sitePath, string appPoolName, ICollection<SiteBinding> bindings)
        {
            LormeVexServer.Install.IIS7.Installers.NewWebAppInstaller newWebAppInstaller = new LormeVexServer.Install.IIS7.Installers.NewWebAppInstaller(_installationManager, siteName, applicationName, sitePath, appPoolName, bindings);
            _installationManager.Install(newWebAppInstaller);
        }

        private void RemoveIIS6WebApp(string siteName, string applicationName, bool tryDeleteAppPool)
        {
            LormeVexServer.Install.IIS6.Installers.RemoveWebAppInstaller removeWebAppInstaller = new LormeVexServer.Install.IIS6.Installers.RemoveWebAppInstaller(_installationManager, siteName, applicationName, tryDeleteAppPool);
            _installationManager.Install(removeWebAppInstaller);
        }

        private void RemoveIIS7WebApp(string siteName, string applicationName, bool tryDeleteAppPool)
        {
            LormeVexServer.Install.IIS7.Installers.RemoveWebAppInstaller removeWebAppInstaller = new LormeVexServer.Install.IIS7.Installers.RemoveWebAppInstaller(_installationManager, siteName, applicationName, tryDeleteAppPool);
            _installationManager.Install(removeWebAppInstaller);
        }

        /// <summary>
        /// Unloads the web site from the IIS memory cache.
        /// </summary>
        /// <param name="siteName">Name of the website to unload from the memory cache</param>
        public void StopSite(string siteName)
        {
            switch (IIS.Version)
            {
                case -1:
                    throw new ApplicationException("IIS does not appear to be installed on this computer");
                case 5:
                    // IIS 5 has no per-site unload, so the whole server is restarted and every
                    // site is affected.
                    _installationManager.Install(new LormeVexServer.Install.IIS6.Installers.RestartServerInstaller(_installationManager));
                    break;
                case 6:
                    _installationManager.Install(new LormeVexServer.Install.IIS6.Installers.UnloadWebSiteInstaller(_installationManager, siteName));
                    break;
                case 7:
                    _installationManager.Install(new LormeVexServer.Install.IIS7.Installers.RecycleWebSiteInstaller(_installationManager, siteName));
                    break;
                default:
                    throw new ApplicationException(String.Format("IIS version {0} is not supported by this system", IIS.Version));
            }
        }
    }
}

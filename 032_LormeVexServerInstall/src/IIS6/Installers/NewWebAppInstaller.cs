/*
 * Installer step that puts a site, an application, or both into the IIS metabase. On IIS 6 it
 * first finds or creates the app pool. It then finds the site by display name: a missing site is
 * created with a root application, and an existing site is accepted only if an application name is
 * given. A named application is added under the site's first application root and, on IIS 6,
 * assigned the pool. Bindings are written only for new sites, and ScriptMaps is replaced with a
 * wildcard mapping unless excluded. Each touched entry goes into a backup list that Commit
 * finalizes and Rollback restores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.IIS6.Installers
{
    public class NewWebAppInstaller : Installer
    {
        private string _siteName;
        private string _applicationName;
        private string _sitePath;
        private string _appPoolName;
        private ICollection<SiteBinding> _bindings;
        private InstallationManager _installationManager;
        private DirectoryEntry _site;
        private DirectoryEntry _application;
        private DirectoryEntry _applicationPool;
        /// <summary>
        /// Set only when a new site is created together with an application; Rollback deletes this
        /// folder if it is still empty.
        /// </summary>
        private string _emptySitePath;
        private bool _excludeWildcardMapping;
        private DirectoryEntryBackupList _directoryEntryBackupList = new DirectoryEntryBackupList();

        /// <summary>
        /// Create web app installer
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="siteName"></param>
        /// <param name="applicationName"></param>
        /// <param name="sitePath"></param>
        /// <param name="appPoolName"></param>
        /// <param name="bindings"></param>
        /// <param name="excludeWildcardMapping">True if we dont want to attach the ASP.NET wildcard mapping</param>
        public NewWebAppInstaller(
                    InstallationManager installationManager, 
                    string siteName, 
                    string applicationName, 
                    string sitePath, 
                    string appPoolName, 
                    ICollection<SiteBinding> bindings,
                    bool excludeWildcardMapping)
        {
            _installationManager = installationManager;
            _siteName = siteName;
            _applicationName = applicationName;
            _sitePath = sitePath;
            _appPoolName = appPoolName;
            _bindings = bindings;
            _excludeWildcardMapping = excludeWildcardMapping;
        }

        public NewWebAppInstaller(InstallationManager installationManager, 
                    string siteName, 
                    string applicationName, 
                    string sitePath, 
                    string appPoolName, 
                    ICollection<SiteBinding> bindings)
            : this(installationManager, siteName, applicationName, sitePath, appPoolName, bindings, false)
        {
        }

        /// <summary>
        /// Install site and application
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (WebServer.IIS.Version == 6)
            {
                // Only IIS 6 has pools, so on other versions _applicationPool stays null and is
                // never read.
                _applicationPool = GetOrCreateAppPool(_appPoolName);
            }
            _site = DirectoryEntryExtension.FindSite(_siteName);
            _application = null;
            // Remembered because bindings are written only for sites this run created.
            bool newSite = _site == null;
            if (newSite)
            {
                // we didn't find an existing site we need to create a new one.
                // Get and create website folder
                string path = _sitePath;
                // When an application is also requested, the new site's root points at a freshly
                // created empty folder and _sitePath goes to the application instead; otherwise
                // the site root uses _sitePath directly.
                if (!string.IsNullOrEmpty(_applicationName))
                    _emptySitePath = path = LormeVexServer.Install.WebServer.WebApplication.CreateEmptyWebsitePath(_siteName);

                WriteProgress(string.Format(Properties.Resources.CreatingNewWebSiteFormat, _siteName));
                // Create web site
                _site = DirectoryEntryExtension.CreateSite(_siteName);
                // Registered as a created entry before its first commit; the returned entry
                // replaces the original reference.
                _site = _directoryEntryBackupList.Add(_site, BackupOperation.Create);
                _site.CommitChanges();
                // Create root application
                _application = DirectoryEntryExtension.CreateApplication(_site, "root", path);
                _application.CommitChanges();
            }
            else
            {
                // Is site and application to be the same name?
                if (string.IsNullOrEmpty(_applicationName))
                    throw new ApplicationException(string.Format(Properties.Resources.SiteAlreadyExistsFormat, _siteName));
            }
            // The site is backed up as modified before the application is added, so Rollback can
            // restore it.
            if (!string.IsNullOrEmpty(_applicationName))
            {
                // We need to make a backup state of the site's metabase path
                _site = _directoryEntryBackupList.Add(_site, BackupOperation.Modify);
                // validate application
                foreach (DirectoryEntry child1 in _site.Applications()[0].Applications())
                {
                    // Only application roots below the site's first application root are checked,
                    // and only by their last path segment, case-insensitively.
                    if (_applicationName.Equals(child1.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Closed before throwing so the matching entry is released.
                        child1.Close();
                        throw new ApplicationException(string.Format(Properties.Resources.CannotCreateWebApplicationFormat, _applicationName, _siteName));
                    }
                }
                // Create application
                WriteProgress(string.Format(Properties.Resources.CreatingWebApplicationFormat, _applicationName, _siteName));

                // Create the application
                _application = _site.Applications()[0].CreateApplication(_applicationName, _sitePath);
                // The new application is registered as created after it is built, replacing the
                // local reference with the entry the backup list returns.
                _application = _directoryEntryBackupList.Add(_application, BackupOperation.Create); 
            }

            // Set up installation entry specific options
            if (WebServer.IIS.Version == 6)
            {
                // _application is set on every path reaching here: the new site's root
                // application, or the newly created named application.
                _application.SetValue("AppPoolId", _applicationPool.Name);
            }
            if (newSite) // Set these values only if the site is new.
            {
                PropertyValueCollection serverBindings = _site.GetValues("ServerBindings");
                PropertyValueCollection secureBindings = _site.GetValues("SecureBindings");
                foreach (SiteBinding binding in _bindings)
                {
                    // A binding becomes ":port:host", with "*" meaning no host header: port 80
                    // with host "*" gives ":80:", and port 8080 with host "www" gives ":8080:www".
                    string value = string.Format(":{0}:{1}", binding.Port, binding.Host.Equals("*") ? string.Empty : binding.Host);
                    PropertyValueCollection properties = null;
                    // Protocol "https" (any case) goes to SecureBindings; every other protocol
                    // goes to ServerBindings.
                    if (string.Compare(binding.Protocol, "https", true) == 0)
                        properties = secureBindings;
                    else
                        properties = serverBindings;
                    // Values already present are skipped, and the site is committed after each
                    // value that is added.
                    if (!properties.Contains(value))
                    {
                        properties.Add(value);
                        _site.CommitChanges();
                    }
                }
            }

            // Set up wildcard mapping
            if (!_excludeWildcardMapping)
            {
                string isapi;
                // A missing ASP.NET ISAPI DLL fails the whole install instead of leaving the
                // application without its mapping.
                if (!TryGetAspnetIsapiPath(out isapi))
                {
                    throw new ApplicationException(Properties.Resources.IIS6WildcardMappingFailed);                    
                }
                WriteProgress(string.Format(Properties.Resources.IIS6AddingScriptMapsFormat, isapi, _application.Name));
                // Wildcard entry starting with "*" followed by the ISAPI path.
                string value = string.Format("*,{0},1", isapi);
                PropertyValueCollection propertyValues = _application.GetValues("ScriptMaps");
                // Clearing first makes the wildcard entry the only script map on the application.
                propertyValues.Clear();
                propertyValues.Add(value);
            }
            // Save.
            _application.CommitChanges();
        }

        #region Installer methods
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            _directoryEntryBackupList.Commit();
            _directoryEntryBackupList.Dispose();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            _directoryEntryBackupList.Rollback();
            _directoryEntryBackupList.Dispose();
            // The placeholder folder is deleted only if this run created it and it is still empty,
            // so a folder that has gained content is kept.
            if (!string.IsNullOrEmpty(_emptySitePath))
            {
                DirectoryInfo website = new DirectoryInfo(_emptySitePath);
                if (website.Exists && website.GetFileSystemInfos().Length == 0)
                    website.Delete();
            }
        }

        #endregion
	
        /// <summary>
        /// Get or create application pool
        /// </summary>
        /// <param name="appPoolName"></param>
        /// <returns></returns>
        public DirectoryEntry GetOrCreateAppPool(string appPoolName)
        {
            // Returns null below IIS 6, where pools do not exist.
            if (WebServer.IIS.Version < 6)
                return null;
            DirectoryEntry appPool = null;
            if (string.IsNullOrEmpty(appPoolName))
                appPoolName = "DefaultAppPool";
            using (DirectoryEntry appPools = new DirectoryEntry("IIS://LOCALHOST/W3SVC/AppPools"))
            {
                foreach (DirectoryEntry entry in appPools.Children)
                {
                    if (string.Equals(entry.Name, appPoolName, StringComparison.OrdinalIgnoreCase))
                    {
                        appPool = entry;
                        break;
                    }
                }
                if (appPool == null)
                {
                    WriteProgress(string.Format(Properties.Resources.CreatingApplicationPoolFormat, appPoolName));
                    // A new pool is committed, then registered with BackupOperation.Create. An
                    // existing pool is returned as is, with no backup entry.
                    appPool = appPools.CreateAppPool(appPoolName);
                    appPool.CommitChanges();
                    appPool = _directoryEntryBackupList.Add(appPool, BackupOperation.Create);
                }
            }
            return appPool;
        }

        private bool TryGetAspnetIsapiPath(out string filePath)
        {
            filePath = null;
            DirectoryInfo directory = null;
            // Looks in the 32-bit framework folder when IsWOW64Process is true, otherwise in the
            // default one, in each case for a 2.x version.
            if (IsWOW64Process)
            {
                if (!FrameworkDiscovery.GetFramework32Directory("2.*", out directory))
                {
                    return false;
                }
            }
            else if (!FrameworkDiscovery.GetFrameworkDirectory("2.*", out directory))
            {
                return false;
            }
            FileInfo[] isapiInfos = directory.GetFiles("aspnet_isapi.dll");
            // Succeeds only when exactly one aspnet_isapi.dll is found in the chosen directory.
            if(isapiInfos.Length == 1)
            {
                filePath = isapiInfos[0].FullName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reflects the Enable32BitAppOnWin64 metabase flag on the pool container, not the current
        /// process. It is false when the container is missing or the value is absent; otherwise the
        /// text is parsed by Convert.ToBoolean, e.g. "True".
        /// </summary>
        public static bool IsWOW64Process
        {
            get
            {
                if (!DirectoryEntry.Exists("IIS://LOCALHOST/W3SVC/AppPools"))
                    return false;

                using (DirectoryEntry wpoolDir = new DirectoryEntry("IIS://LOCALHOST/W3SVC/AppPools"))
                {
                    string value = wpoolDir.GetValue("Enable32BitAppOnWin64");
                    if (value == null)
                        return false;
                    return Convert.ToBoolean(value);
                }
            }
        }
        
        private void WriteProgress(string message)
        {
            _installationManager.WriteProgress(ProgressType.Verbose,message);
        }
    }
}

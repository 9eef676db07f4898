/*
 * Installer step that sets up an IIS site or application and registers metabase changes with a
 * DirectoryEntryBackupList, whose Commit and Rollback the installer's own Commit and Rollback
 * call. Install first resolves the application pool on IIS 6. It then either creates the named
 * site with a root application or, when the site exists, adds a named application under that
 * site's root application. Next it assigns the pool, adds bindings to a new site, and replaces the
 * application's script maps with one wildcard mapping to the ASP.NET 2 ISAPI DLL. Rollback also
 * removes the folder generated for a new site if it is still empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.DirectoryServices;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.WebServer;
using System.IO;

namespace LormeVexServer.Install.IIS6.Installers
{
    internal class NewWebAppInstaller : Installer
    {
        private readonly string _siteName;
        private readonly string _applicationName;
        private readonly string _sitePath;
        private readonly string _appPoolName;
        private readonly ICollection<SiteBinding> _bindings;
        /// <summary>
        /// Tracks created and modified entries. Commit and Rollback both dispose it afterwards, so
        /// each instance handles one install.
        /// </summary>
        private readonly DirectoryEntryBackupList _directoryEntryBackupList = new DirectoryEntryBackupList();

        private InstallationManager _installationManager;
        private DirectoryEntry _site;
        private DirectoryEntry _application;
        private DirectoryEntry _applicationPool;
        /// <summary>
        /// Set only when a new site gets a generated empty folder, so Rollback knows which
        /// directory it may delete.
        /// </summary>
        private string _emptySitePath;

        internal NewWebAppInstaller(InstallationManager installationManager, string siteName, string applicationName, string sitePath, string appPoolName, ICollection<SiteBinding> bindings)
        {
            this._installationManager = installationManager;
            this._siteName = siteName;
            this._applicationName = applicationName;
            this._sitePath = sitePath;
            this._appPoolName = appPoolName;
            this._bindings = bindings;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (IIS.Instance.Version == 6)
            {
                // Resolved first so the pool exists before AppPoolId is set further down.
                this._applicationPool = GetOrCreateAppPool(_appPoolName);
            }

            this._site = DirectoryEntryExtension.FindSite(this._siteName);
            this._application = null;

            bool newSite = this._site == null;
            if (newSite)
            {
                // With an application name, the root application points at a generated empty
                // folder, and _sitePath goes to the named application instead.
                string location = this._sitePath;
                // if no application was selected, create the new site as the empty folder (we need an application to run a site)
                if (!String.IsNullOrEmpty(this._applicationName))
                {
                    this._emptySitePath = location = WebApplication.CreateEmptyWebsitePath(this._siteName);
                }

                WriteProgress(String.Format(LormeVexServer.Install.Properties.Resources.CreatingNewWebSiteFormat, this._siteName));
                this._site = DirectoryEntryExtension.CreateSite(this._siteName);
                // The entry returned by the backup list replaces the field, so later changes go
                // through the tracked object.
                _site = _directoryEntryBackupList.Add(_site, BackupOperation.Create);
                this._site.CommitChanges();
                // Each new site gets a root application, committed before any child application is
                // added under it.
                this._application = DirectoryEntryExtension.CreateApplication(this._site, "root", location);
                this._application.CommitChanges();
            }
            else if (String.IsNullOrEmpty(this._applicationName))
            {
                // An existing site with no application name leaves nothing to add, so the install
                // fails instead of altering it.
                throw new ApplicationException(String.Format(LormeVexServer.Install.Properties.Resources.SiteAlreadyExistsFormat, this._siteName));
            }

            if (!String.IsNullOrEmpty(this._applicationName))
            {
                _site = _directoryEntryBackupList.Add(_site, BackupOperation.Modify);

                // Duplicate check against the names of applications below the root application,
                // compared case-insensitively. The matching entry is closed before throwing.
                foreach (DirectoryEntry application in DirectoryEntryExtension.Applications(this._site)[0].Applications())
                {
                    if (this._applicationName.Equals(application.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        application.Close();
                        throw new ApplicationException(String.Format(LormeVexServer.Install.Properties.Resources.CannotCreateWebApplicationFormat, this._applicationName, this._siteName));
                    }
                }

                WriteProgress(String.Format(LormeVexServer.Install.Properties.Resources.CreatingWebApplicationFormat, this._applicationName, this._siteName));
                // The new application is created under the site's root application, not directly
                // under the site, and points at _sitePath.
                this._application = DirectoryEntryExtension.CreateApplication(this._site.Applications()[0], this._applicationName, this._sitePath);
                this._application = _directoryEntryBackupList.Add(_application, BackupOperation.Create);
            }

            if (IIS.Instance.Version == 6)
            {
                // When no application name was given, _application is the new site's root
                // application, so the pool is assigned there.
                this._application.SetValue("AppPoolId", this._applicationPool.Name);
            }

            if (newSite)
            {
                PropertyValueCollection httpCollection = this._site.GetValues("ServerBindings");
                PropertyValueCollection httpsCollection = this._site.GetValues("SecureBindings");

                // add bindings
                foreach (SiteBinding binding in this._bindings)
                {
                    // Binding strings take the form :port:host, with an empty host for *. For
                    // example, port 80 and host * give :80:, while port 443 and host shop give
                    // :443:shop.
                    string entry = String.Format(":{0}:{1}", binding.Port, binding.Host.Equals("*") ? String.Empty : binding.Host);
                    PropertyValueCollection collection = null;

                    // Protocols equal to https, ignoring case, go to SecureBindings; every other
                    // protocol goes to ServerBindings.
                    if (String.Compare(binding.Protocol, Uri.UriSchemeHttps, true) == 0)
                    {
                        collection = httpsCollection;
                    }
                    else
                    {
                        collection = httpCollection;
                    }

                    // Bindings already present are skipped, and each added binding is committed at
                    // once.
                    if (collection.Contains(entry) == false)
                    {
                        collection.Add(entry);
                        this._site.CommitChanges();
                    }
                }
            }

            string aspNetIsapiPath;
            // Without the ASP.NET 2 ISAPI DLL the wildcard mapping cannot be made, so the install
            // fails.
            if (!TryGetAspnetIsapiPath(out aspNetIsapiPath))
            {
                throw new ApplicationException(Resources.IIS6WildcardMappingFailed);
            }

            this.WriteProgress(String.Format(Resources.IIS6AddingScriptMapsFormat, aspNetIsapiPath, this._application.Name));
            {
                string value = string.Format("*,{0},1", aspNetIsapiPath);
                PropertyValueCollection scriptMaps = this._application.GetValues("ScriptMaps");
                // All existing script maps are replaced by the single wildcard entry.
                scriptMaps.Clear();
                scriptMaps.Add(value);
                this._application.CommitChanges();
            }
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            this._directoryEntryBackupList.Commit();
            this._directoryEntryBackupList.Dispose();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            this._directoryEntryBackupList.Rollback();
            this._directoryEntryBackupList.Dispose();

            // Only the generated folder is removed, and only while it exists and holds no files or
            // subfolders.
            if (!String.IsNullOrEmpty(this._emptySitePath))
            {
                DirectoryInfo info = new DirectoryInfo(this._emptySitePath);
                if (info.Exists && info.GetFileSystemInfos().Length == 0)
                {
                    info.Delete();
                }
            }
        }

        /// <summary>
        /// Returns null below IIS 6 and uses DefaultAppPool for an empty name. An existing pool is
        /// matched by case-insensitive name and returned without tracking; a new pool is committed
        /// and then tracked as a Create in the backup list.
        /// </summary>
        public DirectoryEntry GetOrCreateAppPool(string appPoolName)
        {
            if (IIS.Instance.Version < 6)
                return null;

            DirectoryEntry appPool = null;

            if (string.IsNullOrEmpty(appPoolName))
                appPoolName = "DefaultAppPool";

            using (DirectoryEntry pools = new DirectoryEntry(DirectoryEntryExtension.AppPoolsPath))
            {
                foreach (DirectoryEntry current in pools.Children)
                {
                    if (string.Equals(current.Name, appPoolName, StringComparison.OrdinalIgnoreCase))
                    {
                        appPool = current;
                        break;
                    }
                }

                if (appPool == null)
                {
                    WriteProgress(string.Format(Resources.CreatingApplicationPoolFormat, appPoolName));
                    appPool = pools.CreateAppPool(appPoolName);
                    appPool.CommitChanges();
                    appPool = _directoryEntryBackupList.Add(appPool, BackupOperation.Create);
                }
            }

            return appPool;
        }

        /// <summary>
        /// Looks in the 32-bit framework directory when IsWOW64Process is true, otherwise in the
        /// default one, for a 2.x framework. It succeeds only if exactly one aspnet_isapi.dll is
        /// found there.
        /// </summary>
        private bool TryGetAspnetIsapiPath(out string filePath)
        {
            filePath = null;

            DirectoryInfo FrameworkPath;
            if (IsWOW64Process)
            {
                if (FrameworkDiscovery.GetFramework32Directory("2.*", out FrameworkPath) == false)
                {
                    return false;
                }
            }
            else if (FrameworkDiscovery.GetFrameworkDirectory("2.*", out FrameworkPath) == false)
            {
                return false;
            }
            
            FileInfo[] aspNetIsapi = FrameworkPath.GetFiles("aspnet_isapi.dll");

            if (aspNetIsapi.Length == 1)
            {
                filePath = aspNetIsapi[0].FullName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the Enable32BitAppOnWin64 setting from the W3SVC node. The result is false when
        /// the value is absent or not parseable as a boolean; otherwise it is the parsed value.
        /// </summary>
        public static bool IsWOW64Process
        {
            get
            {
                using (DirectoryEntry info = new DirectoryEntry(DirectoryEntryExtension.WebRootPath))
                {                    
                    object result = info.GetValue("Enable32BitAppOnWin64");
                    // If security doesn't allow us to read property this will fail, but IIS crashes on such a machine too
                    bool enabled;
                    return (result == null) ? false : (bool.TryParse(result.ToString(), out enabled) && enabled);
                }
            }
        }

        /// <summary>
        /// Sends the message through the installation manager as verbose progress.
        /// </summary>
        private void WriteProgress(string message)
        {
            this._installationManager.WriteProgress(ProgressType.Verbose, message);
        }
    }
}

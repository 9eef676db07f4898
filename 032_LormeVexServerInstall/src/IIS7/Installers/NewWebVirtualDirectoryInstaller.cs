/*
 * Adds a virtual directory to an existing IIS site, under the nearest application that owns a
 * given parent path. Install normalises the parent path, then FindApp walks up it one segment at a
 * time until a site application matches. The remainder of the path, relative to that application,
 * is joined with the directory name and added to it. Commit persists the change.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Collections;
using Microsoft.Web.Administration;
using System.IO;
using System.Security.Principal;

namespace LormeVexServer.Install.IIS7.Installers
{
    internal class NewWebVirtualDirectoryInstaller : BaseWebAppInstaller
    {
        private string _siteName;
        private string _parentPath;
        private string _virtualDirectoryName;
        private string _physicalPath;

        public NewWebVirtualDirectoryInstaller(InstallationManager installationManager, string siteName, 
            string parentPath, string virtualDirectoryName, string physicalPath) : base(installationManager)
        {
            _siteName = siteName;
            _parentPath = parentPath;
            _virtualDirectoryName = virtualDirectoryName;
            _physicalPath = physicalPath;
        }
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            var serverManager = ServerManager;
            var site = serverManager.Sites[_siteName];
            if(site == null)
            {
                throw new ApplicationException(string.Format("No web site with the name [{0}] was found.",_siteName));
            }

            // Spaces and slashes are trimmed and a single leading slash is restored. A null or
            // empty parent therefore becomes "/", the site root.
            string parentPath = "/" + (_parentPath??string.Empty).Trim(new char[]{' ','/'});
            Application application = FindApp(site, parentPath);
            if (application == null)
            {
                throw new ApplicationException(string.Format("The site [{0}] doesn't contain any applications matching any segment in the path [{1}]", _siteName, parentPath));
            }

            //Need to trim the path
            string trimmedPath = "/" + parentPath.Substring(application.Path.Length).Trim(new char[]{'/'});

            // Example: a parent of "app/sub/" becomes "/app/sub". FindApp matches the application
            // "/app", so the remainder is "/sub", and a name of "docs" gives "/sub/docs". With the
            // root application "/", the remainder is "/", giving "/docs".
            string vdPath = JoinPaths(trimmedPath, _virtualDirectoryName);
            application.VirtualDirectories.Add(vdPath, _physicalPath);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            ServerManager.CommitChanges();
        }

        private static Application FindApp(Site site, string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            // Recurses towards the root. GetParentPath maps "/" to an empty string, which ends the
            // search with null when even the root has no application.
            return site.Applications[path] ?? FindApp(site, GetParentPath(path));
        }

        private static string GetParentPath(string path)
        {
            if (path.Length == 1)
            {
                if (path[0] == '/' || path[0] == '\\')
                {
                    return string.Empty;
                }
            }
            // On Windows GetDirectoryName returns backslashes, such as "\app" for "/app/sub",
            // which are converted back to IIS-style forward slashes.
            string str = Path.GetDirectoryName(path);
            return str.Replace('\\', '/');
        }

        private static string JoinPaths(string parent, string name)
        {
            return Path.Combine(parent, name).Replace('\\', '/');
        }
    }
}

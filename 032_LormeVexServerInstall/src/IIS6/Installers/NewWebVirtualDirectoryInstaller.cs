using System;
using System.Collections;
using System.Configuration.Install;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.IIS6.Installers
{
    /// <summary>
    /// Creates virtual directory
    /// </summary>
    internal class NewWebVirtualDirectoryInstaller : Installer
    {
        /// <summary>
        /// The settings below are fixed at construction and read only by Install.
        /// </summary>
        private string _siteName;
        private string _parentPath;
        private string _virtualDirectoryName;
        private string _physicalPath;
        private bool _disableScriptExecution;
        private string _defaultDocuments;
        private InstallationManager _installationManager;
        private DirectoryEntryBackupList _directoryEntryBackupList = new DirectoryEntryBackupList();

        public NewWebVirtualDirectoryInstaller(InstallationManager installationManager, string siteName, 
            string parentPath, string virtualDirectoryName, string physicalPath, bool disableScriptExecution, string defaultDocuments)
        {
            _installationManager = installationManager;
            _siteName = siteName;
            _parentPath = parentPath;
            _virtualDirectoryName = virtualDirectoryName;
            _physicalPath = physicalPath;
            _defaultDocuments = defaultDocuments;
            _disableScriptExecution = disableScriptExecution;
        }

        /// <summary>
        /// Performs the steps to create a virtual directory with a DirectoryEntry.
        /// </summary>
        /// <param name="stateSaver">An <see cref="T:System.Collections.IDictionary"></see>
        /// that is empty, that is used to hold any state created by the <see cref="T:System.Configuration.Install.Installer.Install(System.Collections.IDictionary)"></see> method.</param>
        /// <exception cref="T:System.Configuration.Install.InstallException"> exception occurred in the participating Install method of another installer. </exception>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            var site = DirectoryEntryExtension.FindSite(_siteName);
            if (site == null)
            {
                throw new ApplicationException(string.Format("No web site with the name \"{0}\" was found.", _siteName));
            }

            var rootApp = site.RootApplication();
            if (rootApp == null)
            {
                throw new ApplicationException(string.Format(
                    "The web site \"{0}\" has no root application. A root application is required for the web site to function properly.", _siteName));
            }

            // We do not want to create orphaned virtual directories, i.e. all existing parents in the path must be present.
            // Walk down the path until the path segment that should be last (that is the new virtual directory name).      
            var currentParent = rootApp;

            // An empty or null parent path yields no segments, so the new directory goes directly
            // under the root application.
            foreach (var pathSegment in GetPathSegments(_parentPath))
            {
                // Segments match case-insensitively, so "Sub" finds an existing "sub".
                currentParent = currentParent.Children.FindEntry(pathSegment, StringComparison.OrdinalIgnoreCase);

                if (currentParent == null)
                {
                    var errorMessage = string.Format("Cannot add orphaned virtual directories. "
                        + "The parent virtual directory path \"{0}\" in site \"{1}\" doesn't exist.", _parentPath ?? "/", _siteName);
                    throw new ApplicationException(errorMessage);
                }
            }

            // Separators may be '/' or '\\', and empty segments are dropped, so "a//b\\c" yields
            // "a", "b", "c".
            var virtualDirSegments = GetPathSegments(_virtualDirectoryName);

            // Create missing virtual dir entries
            if (virtualDirSegments.Length > 1)
            {
                // Every segment but the last is an intermediate entry and is created if missing.
                // For "a/b/c", "a" and "b" are ensured and "c" becomes the virtual directory.
                currentParent = AssureDirectoryStructure(currentParent, virtualDirSegments.Take(virtualDirSegments.Length - 1).ToArray());
            }

            // Create the virtual directory entry
            DirectoryEntry vdirEntry = null;

            try
            {
                // Script execution is the inverse of the disable flag. The new entry is not
                // persisted until CommitChanges below.
                vdirEntry = currentParent.CreateVirtualDirectory(virtualDirSegments.Last(), _physicalPath, !_disableScriptExecution, _defaultDocuments);
            }
            catch (System.Runtime.InteropServices.COMException iis)
            {
                var message = string.Format(
                    "Failed to create virtual directory \"{0}\" below \"{1}\" on the site \"{2}\"", _virtualDirectoryName, _parentPath ?? "/", _siteName);
                throw new ApplicationException(message, iis);
            }

            // The entry is registered with the backup list before committing, so a later Rollback
            // can undo its creation. The returned entry replaces the original.
            vdirEntry = _directoryEntryBackupList.Add(vdirEntry, BackupOperation.Create);
            vdirEntry.CommitChanges();
        }

        /// <summary>
        /// Makes sure that every path segment below the parent exists, creating the missing ones.
        /// </summary>
        /// <param name="parent">Parent entry below which the path segments will be created</param>
        /// <param name="segmentNames">Path segments below the parent. Zero segments are allowed.</param>
        /// <returns>The DirectoryEntry belonging to the leaf of the path</returns>
        private DirectoryEntry AssureDirectoryStructure(DirectoryEntry parent, string[] segmentNames)
        {
            // With zero segments the loop does nothing and the parent is returned unchanged.
            foreach (var segName in segmentNames)
            {
                var child = parent.Children.FindEntry(segName, StringComparison.OrdinalIgnoreCase);
                if (child == null)
                {
                    // Each created intermediate entry is registered for rollback and committed at
                    // once, so the next segment can be created beneath it.
                    child = parent.CreateChildEntry(segName);
                    child = _directoryEntryBackupList.Add(child, BackupOperation.Create);
                    child.CommitChanges();
                }

                parent = child;
            }

            return parent;
        }

        /// <summary>
        /// Commits the transaction. 
        /// </summary>
        /// <param name="savedState">An <see cref="T:System.Collections.IDictionary"></see> that contains the state of the computer after all the installers in the collection have run. </param>
        /// <exception cref="T:System.ArgumentException"><see cref="M:System.Configuration.Install.Installer.Commit(System.Collections.IDictionary)"></see> is called without the <paramref name="savedState">savedState</paramref> parameter being set</exception>
        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
            // Commit and Rollback each dispose the backup list, so only one of them should run per
            // install.
            _directoryEntryBackupList.Commit();
            _directoryEntryBackupList.Dispose();
        }

        /// <summary>
        /// Performs the work of rolling back the change to the state of the computer that is performed by the install.
        /// </summary>
        /// <param name="savedState">An <see cref="T:System.Collections.IDictionary"></see> that contains the state of the computer after all of the installers in <see cref="P:System.Configuration.Install.Installer.Installers"></see> have completed their <see cref="M:System.Configuration.Install.Installer.Install(System.Collections.IDictionary)"></see> methods. </param>
        /// <exception cref="T:System.ArgumentException"><see cref="M:System.Configuration.Install.Installer.Rollback(System.Collections.IDictionary)"></see> is called without the <paramref name="savedState">savedState</paramref> parameter being set</exception>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            _directoryEntryBackupList.Rollback();
            _directoryEntryBackupList.Dispose();
        }

        private static string[] GetPathSegments(string path)
        {
            if (string.IsNullOrEmpty(path))
                return new string[0];

            var segments = path.Split(new char[] { '/', '\\' });
            // Empty pieces from leading, trailing or doubled separators are removed, so "/a/"
            // gives just "a".
            return segments.Where(segment => segment.Length > 0).ToArray();
        }
    }
}

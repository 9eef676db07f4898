/*
 * Serves a folder picker: Index gathers favourite, recently changed and root folders for the
 * picker's start view, and List renders one folder's contents. Both resolve virtual paths through
 * the shared PathHandler, which also turns the user's profile favourites and change-log entries
 * into directory objects; anything that does not resolve to a UnifiedDirectory is dropped. The
 * recent list merges file and folder change-log entries, reduces each to its containing folder and
 * keeps the five newest distinct ones, leaving out folders of the page folder provider. The page
 * root is narrowed to the folder for the given id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using LormeVexServer.BaseLibrary;
using LormeVexServer.BaseLibrary.ChangeLog;
using LormeVexServer.ChangeLog;
using LormeVexServer.Configuration;
using LormeVexServer.Personalization;
using LormeVexServer.Web.Hosting;
using LormeVexServer.Shell.CMS.UI.Models.FolderPicker;
using System.Collections;

namespace LormeVexServer.Shell.CMS.UI.Controllers
{
    public class FolderPickerController : Controller
    {
        protected LormeVexServerProfile CurrentProfile { get; set; }
        protected VirtualPathHandler PathHandler { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderPickerController" /> class.
        /// </summary>
        public FolderPickerController()
        {
            // Default wiring takes the current user's profile and the global path handler; the
            // other constructor takes both from the caller.
            this.CurrentProfile = LormeVexServerProfile.Current;
            this.PathHandler = VirtualPathHandler.Instance;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderPickerController" /> class.
        /// </summary>
        /// <param name="currentProfile">The current profile.</param>
        /// <param name="pathHandler">The path handler.</param>
        public FolderPickerController(LormeVexServerProfile currentProfile, VirtualPathHandler pathHandler)
        {
            this.CurrentProfile = currentProfile;
            this.PathHandler = pathHandler;
        }

        /// <summary>
        /// For AJAX calls only the inner listing view, FoldersListing or EmptyFolder, is rendered
        /// with the directory as model; otherwise the full List view is rendered and told through
        /// ListingViewName which inner view to embed.
        /// </summary>
        public ActionResult List(String virtualPath)
        {
            var directory = PathHandler.GetDirectory(virtualPath, false);
            var viewName = GetViewName(directory);
            if (Request.IsAjaxRequest())
            {
                return View(viewName, directory);
            }

            ViewData["ListingViewName"] = viewName;
            return View(directory);
        }

        public ActionResult Index(int folderId)
        {
            var viewData = new DirectorySelectorViewData();
            // Without a profile the favourites list is left at the view data's default.
            if (CurrentProfile != null)
            {
                viewData.FavoriteDirectories = ToUnifiedDirectories(CurrentProfile.FileManagerFavourites).Select(
                    directory => new DirectoryData(directory.Name, directory.VirtualPath)).ToList();
            }

            viewData.RecentlyChangedDirectories = ListRecentFolders().Select(
                    directory => new DirectoryData(directory.Name, directory.VirtualPath)).ToList();

            if (PathHandler != null)
            {
                // Each mapping value is a virtual root path; roots that don't resolve are dropped
                // before being named and mapped.
                viewData.RootDirectories = ToUnifiedDirectories(PathHandler.NameToVirtualPathMapping.Values)
                    .Select(directory => GetMappedRootDirectory(directory, folderId)).ToList();
            }

            return View(viewData);
        }

        private IEnumerable<UnifiedDirectory> ListRecentFolders()
        {
            var userName = this.User.Identity.Name;
            var TheChangeLog = (IChangeLog)ClassFactory.CreateInstance(typeof(IChangeLog));
            // Both queries ask for up to 100 entries by the current user, read backwards, and
            // differ only in Category, so up to 200 entries are merged below.
            var folderChanges = new ChangeLogQueryInfo
            {
                MaxRecordsToReturn = 100,
                ChangedBy = userName,
                Category = 3
            };
            var folders = TheChangeLog.GetChanges(folderChanges, ReadDirection.Backwards, SortOrder.Ascending);

            var fileChanges = new ChangeLogQueryInfo
            {
                MaxRecordsToReturn = 100,
                ChangedBy = userName,
                Category = 2
            };
            var files = TheChangeLog.GetChanges(fileChanges, ReadDirection.Backwards, SortOrder.Ascending);

            var allChanges = new List<IChangeLogItem>();
            allChanges.AddRange(folders);
            allChanges.AddRange(files);

            var directorySet = new Dictionary<string, UnifiedDirectory>();
            // Ordered newest to oldest by sequence number, so each directory is keyed at its latest
            // change and the values list the most recently changed directories first.
            foreach (var changeLogItem in allChanges.OrderByDescending(item => item.SequenceNumber))
            {
                string normalizedDirectoryPath = string.Empty;
                // Location items are read from NewVirtualPath and the others from VirtualPath; for
                // file items the containing directory is taken, e.g. /Global/img/a.png gives
                // /Global/img/.
                if (changeLogItem is ChangeLogFileLocation)
                {
                    var fileLocationChange = changeLogItem as ChangeLogFileLocation;
                    normalizedDirectoryPath = VirtualPathUtility.GetDirectory(fileLocationChange.NewVirtualPath);
                }
                else if (changeLogItem is ChangeLogFile)
                {
                    var fileChange = changeLogItem as ChangeLogFile;
                    normalizedDirectoryPath = VirtualPathUtility.GetDirectory(fileChange.VirtualPath);
                }
                else if (changeLogItem is ChangeLogDirectoryLocation)
                {
                    var folderLocationChange = changeLogItem as ChangeLogDirectoryLocation;
                    normalizedDirectoryPath = folderLocationChange.NewVirtualPath;
                }
                else if (changeLogItem is ChangeLogDirectory)
                {
                    var folderChange = changeLogItem as ChangeLogDirectory;
                    normalizedDirectoryPath = folderChange.VirtualPath;
                }
                // The trailing slash makes /Global/img and /Global/img/ the same dictionary key.
                normalizedDirectoryPath = VirtualPathUtility.AppendTrailingSlash(normalizedDirectoryPath);
                // Seems like the file/folder change log item is not yet updated to indicate BLOB file is deleted. 
                // Loading with PathHandler.GetDirectory simply means we can't show it because we can't know it is deleted or still exist.
                if (!directorySet.ContainsKey(normalizedDirectoryPath))
                {
                    // Checking the key first means a folder already taken costs no further lookup;
                    // a path that failed to resolve is not stored and is looked up again if it
                    // recurs.
                    var folderByPath = PathHandler.GetDirectory(normalizedDirectoryPath, false) as UnifiedDirectory;
                    if (folderByPath != null && 
                        !folderByPath.Provider.ProviderName.Equals(Settings.Instance.PageFolderVirtualPathProviderName))
                    {
                        directorySet.Add(normalizedDirectoryPath, folderByPath);
                    }
                }
            }

            // With the newest-first order this yields the five most recently changed distinct
            // folders, or fewer if fewer resolve.
            return directorySet.Values.Take(5);
        }

        private string GetViewName(VirtualDirectory directory)
        {
            // A null directory or one with no children selects EmptyFolder; Cast<object>() lets
            // LINQ count the non-generic Children enumerable.
            return directory != null && directory.Children.Cast<object>().Count() > 0 ? "FoldersListing" : "EmptyFolder";
        }

        private IEnumerable<UnifiedDirectory> ToUnifiedDirectories(IEnumerable<string> virtualPathEnumeration)
        {
            // Lazy: GetDirectory runs only when the result is enumerated, and paths resolving to
            // null or to a non-UnifiedDirectory are filtered out.
            return virtualPathEnumeration
                .Select(favoritePath => this.PathHandler.GetDirectory(favoritePath, false) as UnifiedDirectory)
                .Where(directory => directory != null);
        }

        private DirectoryData GetMappedRootDirectory(UnifiedDirectory directory, int folderId)
        {
            // The provider's virtualName setting takes precedence over the directory's own name
            // when present.
            var rootDirectoryName = directory.Provider.ConfigurationParameters["virtualName"] ?? directory.Name;
            var rootPath = directory.VirtualPath;
            var isPageRoot = directory.Provider.ProviderName.Equals(Settings.Instance.PageFolderVirtualPathProviderName);
            if (isPageRoot)
            {
                // Only the page folder root is narrowed: a root of /PageFiles/ with folderId 42
                // becomes /PageFiles/42/.
                rootPath = VirtualPathUtility.AppendTrailingSlash(VirtualPathUtility.Combine(rootPath, folderId.ToString()));
            }
            return new DirectoryData(rootDirectoryName, rootPath);
        }
    }
}

using LormeVexServer.BaseLibrary.IO;
using LormeVexServer.Core;
using LormeVexServer.Security;
using LormeVexServer.Web.Hosting;
using LormeVexServer;
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace LormeVexServer.Shell.CMS.Hosting
{
    /// <summary>
    /// Wraps data from a <see cref="System.Web.HttpPostedFile"/> and handles checkin/checkout,
    /// versioning and venification of the existence of the target directory.
    /// </summary>
    public class FileUpload
    {
        private UnifiedDirectory _targetDirectory;

        /// <summary>
        /// Path to the directory in which the <see cref="FileName"/> file is to be placed.
        /// </summary>
        public string TargetDirectoryPath { get; protected set; }

        /// <summary>
        /// The name of the file that is to be added.
        /// </summary>
        public string FileName { get; protected set; }

        /// <summary>
        /// Id of eventual new Page Folder specified by user usually to differentiate images that may have the same image name
        /// </summary>
        public int PageFolderId { get; protected set; }

        /// <summary>
        /// The target directory represented as a <see cref="UnifiedDirectory"/> object
        /// </summary>
        private UnifiedDirectory TargetDirectory
        {
            get
            {
                if (_targetDirectory == null)
                {
                    _targetDirectory = GenericHostingEnvironment.VirtualPathProvider.GetDirectory(TargetDirectoryPath) as UnifiedDirectory;
                }
                return _targetDirectory;
            }
        }
        
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="targetDirectoryPath">The directory in which the file is to be placed</param>
        /// <param name="fileName">The name of the file that is to be added</param>
        /// <param name="newPageFolderId">The id of the new page folder in which the file to be added resides, if no page folder is specified it would be -1</param>
        public FileUpload(string targetDirectoryPath, string fileName, int newPageFolderId)
        {
            TargetDirectoryPath = VirtualPathUtility.AppendTrailingSlash(targetDirectoryPath);
            FileName = fileName;
            PageFolderId = newPageFolderId;
        }

        /// <summary>
        /// If upload i valid, it will be stored in the UnifiedFileSystem.
        /// </summary>
        /// <param name="sourceStream">The sourcestream for the uploaded file.</param>
        /// <param name="replaceFile">Determines whether an existing file should be replaced</param>
        /// <returns>
        /// true if file was written to the disk, false if file can't be uploaded.
        /// </returns>
        public bool CreateFile(Stream sourceStream, bool replaceFile)
        {
            FileUploadResult result = ValidateUpload();

            // A SuccessWithReplace result only counts as success when the caller asked to replace;
            // otherwise an existing file blocks the upload and nothing is written.
            if (result.Status != FileUploadStatus.Success && !(replaceFile && result.Status == FileUploadStatus.SuccessWithReplace))
            {
                return false;
            }

            IVersioningFile checkoutTarget;
            UnifiedFile target;

            // The file is looked up again here rather than taken from validation, so a file
            // removed since validation falls through to creating a new one.
            VirtualFile existingFile = GenericHostingEnvironment.VirtualPathProvider.GetFile(VirtualPathUtility.Combine(TargetDirectoryPath, FileName));

            if (replaceFile && existingFile != null)
            {
                target = (UnifiedFile)existingFile;
            }
            else
            {
                target = TargetDirectory.CreateFile(FileName);
            }

            // A file already checked out is left as is; validation has already refused files
            // checked out by another user, so here it is the current user's own check-out.
            bool checkedOutHere = false;
            if (target.TryAsVersioningFile(out checkoutTarget) && !checkoutTarget.IsCheckedOut)
            {
                checkoutTarget.CheckOut();
                checkedOutHere = true;
            }

            try
            {
                // FileMode.Create truncates, so a replaced file holds only the new content even if
                // it was longer before.
                using (Stream targetStream = target.Open(FileMode.Create, FileAccess.Write))
                {
                    StreamConsumer.CopyToEnd(sourceStream, targetStream);
                }
            }
            catch
            {
                // Only a check-out made by this call is undone, so an earlier check-out with
                // pending edits is kept when the write fails.
                if (checkedOutHere)
                {
                    checkoutTarget.UndoCheckOut();
                }
                // The exception is rethrown after the check-out is undone, so callers still see
                // the failure.
                throw;
            }
            if (checkoutTarget != null)
            {
                // Check-in happens only after the stream is closed by the using block, so the new
                // version holds the full content.
                checkoutTarget.CheckIn(String.Empty);
            }
            return true;
        }

        /// <summary>
        /// Creates the folder for the page if needed
        /// </summary>
        private void CreatePageFolderIfNeeded()
        {
            // Only a missing directory under the page folder root gets created; any other missing
            // path is left for validation to report as invalid.
            if (TargetDirectory != null || !TargetDirectoryPath.StartsWith(VirtualPathHandler.PageDirectoryRootVirtualPath))
            {
                return;
            }

            // The folder is named from PageFolderId rather than from TargetDirectoryPath, so the
            // target path must point at that same id or validation will still find no directory.
            string potentialFolderPath = VirtualPathUtility.Combine(VirtualPathHandler.PageDirectoryRootVirtualPath, PageFolderId.ToString());
            if (!GenericHostingEnvironment.VirtualPathProvider.DirectoryExists(potentialFolderPath))
            {
                UnifiedDirectory unfiedDirectory = GenericHostingEnvironment.VirtualPathProvider.GetDirectory(VirtualPathHandler.PageDirectoryRootVirtualPath) as UnifiedDirectory;
                // CreateSubdirectory is called on the page folder root, so the root itself must
                // exist.
                unfiedDirectory.CreateSubdirectory(PageFolderId.ToString());
            }
        }

        /// <summary>
        /// Validates that the target directory exists and that the proposed name i available.
        /// </summary>
        /// <returns>Returns a <see cref="FileUploadResult"/> structure which holds status for the operation as well as a possible error message</returns>
        public FileUploadResult ValidateUpload()
        {
            // This runs first so that validation sees the page folder it may have just created.
            // Because of this, validating an upload can change the file system.
            CreatePageFolderIfNeeded();

            // The provider is asked directly instead of through the cached TargetDirectory, which
            // may have been cached as null before the folder was created.
            UnifiedDirectory currentDirectory = GenericHostingEnvironment.VirtualPathProvider.GetDirectory(TargetDirectoryPath) as UnifiedDirectory;

            if (currentDirectory == null)
            {
                return new FileUploadResult { StatusMessage = Translate("/shell/cms/hosting/fileupload/invaliddirectory") };
            }

            string potentialFilePath = VirtualPathUtility.Combine(TargetDirectoryPath, FileName);

            // A directory with the same name as the file blocks the upload outright, even when
            // replacing.
            if (GenericHostingEnvironment.VirtualPathProvider.DirectoryExists(potentialFilePath))
            {
                return new FileUploadResult { StatusMessage = Translate("/shell/cms/hosting/fileupload/conflictingdirectory") };
            }

            if (GenericHostingEnvironment.VirtualPathProvider.FileExists(potentialFilePath))
            {
                var file = GenericHostingEnvironment.VirtualPathProvider.GetFile(potentialFilePath) as IVersioningFile;

                // Check-out ownership is compared by exact, case-sensitive name against the
                // current thread principal.
                if (file != null && file.IsCheckedOut && !file.CheckedOutBy.Equals(Thread.CurrentPrincipal.Identity.Name))
                {
                    return new FileUploadResult { StatusMessage = Translate("/shell/cms/hosting/fileupload/targetfilecheckedout") };
                }

                // Overwriting needs Edit access on the directory, while a new file needs Create
                // access; an existing file returns before the Create check is reached.
                if (currentDirectory.QueryDistinctAccess(AccessLevel.Edit))
                {
                    return new FileUploadResult { Status = FileUploadStatus.SuccessWithReplace, StatusMessage = Translate("/shell/cms/hosting/fileupload/fileoverwriteconfirmation") };
                }
                {
                    return new FileUploadResult { StatusMessage = Translate("/shell/cms/hosting/fileupload/fileexists") };
                }
            }

            if (!currentDirectory.QueryDistinctAccess(AccessLevel.Create))
            {
                return new FileUploadResult { StatusMessage = Translate("/shell/cms/hosting/fileupload/permissiondenied") };
            }

            // Status is Failure in every other return, because Failure is the enum default and is
            // left unset there.
            return new FileUploadResult { Status = FileUploadStatus.Success };
        }

        /// <summary>
        /// Translate a textstring from the language file with the language system.
        /// </summary>
        /// <param name="key">The texts xpath in the language file</param>
        /// <returns></returns>
        private static string Translate(string key)
        {
            return LormeVexServer.Core.LanguageManager.Instance.Translate(key);
        }
    }
}

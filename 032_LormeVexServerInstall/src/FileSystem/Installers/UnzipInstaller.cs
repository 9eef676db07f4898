/*
 * Extracts a zip archive into an output directory with SharpZipLib's FastZip, stepping the
 * progress helper once per extracted file when one is set. When removeOutputOnCompletion is true,
 * both Commit and Rollback empty the output directory, so the extracted files only last while the
 * installation runs. The directory itself is removed only if Install created it. ItemCount counts
 * the archive's file entries so that the total matches the per-file progress steps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using LormeVexServer.Install.UI;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace LormeVexServer.Install.FileSystem.Installers
{
    public class UnzipInstaller : Installer, ISupportTaskProgressPercentHelper
    {
        private InstallationManager _installationManager;
        private string _zipFilePath;
        private string _outputPath;
        // True if the output directory should be removed when rolling back or committing the installation
        private bool _removeOutputOnCompletion;
        // True if this installer created the output directory in Install
        private bool _createdOutputDirectory;

        public UnzipInstaller(InstallationManager installationManager,
            string zipFilePath, string outputPath, bool removeOutputOnCompletion)
        {
            _installationManager = installationManager;
            _zipFilePath = zipFilePath;
            _outputPath = outputPath;
            _removeOutputOnCompletion = removeOutputOnCompletion;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (!Directory.Exists(_outputPath))
            {
                Directory.CreateDirectory(_outputPath);
                // Records that the directory was created here, so Tidy deletes the directory
                // itself only in that case and leaves a directory that already existed.
                _createdOutputDirectory = true;
            }
            
            var fastZipEvents = new FastZipEvents();
            if (TaskProgressHelper != null)
            {
                // The handler reads the property each time a file completes.
                fastZipEvents.CompletedFile = (obj, eventArgs) => TaskProgressHelper.StepPercentComplete();
            }
            // With CreateEmptyDirectories set to false, directory entries that hold no files are
            // not created.
            var fastZip = new FastZip(fastZipEvents)
            {
                CreateEmptyDirectories = false
            };
            fastZip.ExtractZip(_zipFilePath, _outputPath, null);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            Tidy();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            Tidy();
        }

        public ITaskProgressPercentHelper TaskProgressHelper { get; set; }

        /// <summary>
        /// Reads the archive entry by entry and counts only files; for example, 2 directory entries
        /// and 5 files give 5.
        /// </summary>
        public int ItemCount
        {
            get
            {
                using (var fileStream = File.OpenRead(_zipFilePath))
                using (var zipInputStream = new ZipInputStream(fileStream))
                {
                    ZipEntry item = null;
                    int itemCount = 0;
                    while ((item = zipInputStream.GetNextEntry()) != null)
                    {
                        if (item.IsFile)
                        {
                            itemCount++;
                        }
                    }
                    return itemCount;
                }
            }
        }

        private void Tidy()
        {
            if (_removeOutputOnCompletion)
            {
                RemoveDirectoryContents(_outputPath, _createdOutputDirectory);
            }
        }

        /// <summary>
        /// Works depth-first: each subdirectory is emptied and deleted first, then the files are
        /// deleted with their read-only flag cleared, because a read-only file fails to delete.
        /// </summary>
        private void RemoveDirectoryContents(string basePath, bool removeBasePath)
        {
            foreach (string directory in Directory.GetDirectories(basePath))
            {
                RemoveDirectoryContents(directory, true);
            }

            // Remove the readonly flag and delete the file
            foreach (string file in Directory.GetFiles(basePath))
            {
                var info = new FileInfo(file);
                info.Attributes = info.Attributes & ~FileAttributes.ReadOnly;
                info.Delete();
            }

            // A non-recursive Directory.Delete needs an empty directory, which the earlier steps
            // ensure.
            if (removeBasePath)
            {
                Directory.Delete(basePath);
            }
        }
    }
}

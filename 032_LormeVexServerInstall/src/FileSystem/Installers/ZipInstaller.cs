using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using LormeVexServer.Install.UI;
using ICSharpCode.SharpZipLib.Zip;

namespace LormeVexServer.Install.FileSystem.Installers
{
    /// <summary>
    /// Packs every file under the input path into a zip. Rollback deletes the archive, or the whole
    /// output directory if this installer created it.
    /// </summary>
    public class ZipInstaller : Installer, ISupportTaskProgressPercentHelper
    {
        private InstallationManager _installationManager;
        private string _zipFilePath;
        private string _inputPath;
        // True to include root folder in the zip archive, False to only include the files.
        private bool _includeRootFolder;
        
        // If sourcePath contains no files the archive will not be created unless createEmptyZip is true
        private bool _createEmptyZip;

        // True if this installer created the output directory in Install
        private bool _createdOutputDirectory;

        public ZipInstaller(InstallationManager installationManager,
            string zipFilePath,
            string inputPath,
            bool includeRootFolder,
            bool createEmptyZip)
        {
            _installationManager = installationManager;
            _zipFilePath = zipFilePath;
            _inputPath = inputPath;
            // The trailing separator makes the prefix length below cover the separator too, so
            // entry names never start with one.
            if (!_inputPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                _inputPath = _inputPath + Path.DirectorySeparatorChar;
            }
            _includeRootFolder = includeRootFolder;
            _createEmptyZip = createEmptyZip;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // Get source files.
            string[] zipFileNames = Directory.GetFiles(_inputPath, "*.*", SearchOption.AllDirectories);
            // With no files and includeRootFolder false, no archive is written unless
            // createEmptyZip is set. With includeRootFolder, an archive with no entries is still
            // written.
            if (zipFileNames.Length == 0 && !_createEmptyZip && !_includeRootFolder)
            {
                return;
            }

            // Create output directory if it doesn't exist.
            string dir = Path.GetDirectoryName(_zipFilePath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
                _createdOutputDirectory = true;
            }

            // Calculate length to remove from nested input files before adding to archive.
            int lengthToRemove = 0;
            DirectoryInfo inputDirectory = new DirectoryInfo(_inputPath);
            // Example with input C:\data\site\ and file C:\data\site\a.txt. With the root folder,
            // the parent C:\data is 7 characters plus 1, giving 8 and the entry "site\a.txt".
            // Without it, C:\data\site\ is 13 characters, giving "a.txt".
            if (_includeRootFolder)
            {
                if (inputDirectory.Parent != null)
                {
                    string parentFullName = inputDirectory.Parent.FullName;
                    lengthToRemove = parentFullName.Length + (parentFullName.EndsWith(Path.DirectorySeparatorChar.ToString()) ? 0 : 1); //+1 for the last "\" unless already present;
                }
                else
                {
                    throw new ArgumentException("Cannot include root folder when input path is drive root");
                }
            }
            else
            {
                lengthToRemove = inputDirectory.FullName.ToString().Length;
            }

            // Zip input files.
            using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(_zipFilePath)))
            {
                // Each file is streamed through this buffer 2048 bytes at a time. The final
                // zero-byte read writes nothing.
                byte[] buffer = new byte[2048];

                foreach (string zipFileName in zipFileNames)
                {
                    // The entry time is the time of packing, not the file's own timestamp.
                    ZipEntry zipEntry = new ZipEntry(zipFileName.Remove(0, lengthToRemove))
                    {
                        DateTime = DateTime.Now
                    };
                    zipOutputStream.PutNextEntry(zipEntry);

                    int byteRead;

                    using (FileStream fileStream = File.OpenRead(zipFileName))
                    {
                        // Transfer the content from the file stream to the ZIP File
                        do
                        {
                            // Read content from the file stream to the buffer
                            byteRead = fileStream.Read(buffer, 0, buffer.Length);

                            // Send the content to the ZIP output stream. This will get stored in the 
                            // underlying file stream
                            zipOutputStream.Write(buffer, 0, byteRead);
                        }
                        // Continue doing this untill the fileStream is not returning anything
                        while (byteRead > 0);
                    }

                    if (TaskProgressHelper != null)
                    {
                        TaskProgressHelper.StepPercentComplete();
                    }
                }

                zipOutputStream.Finish();
                zipOutputStream.Close();
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            if (_createdOutputDirectory)
            {
                // Deletes the directory and everything in it, which only happens for a directory
                // this installer created.
                Directory.Delete(Path.GetDirectoryName(_zipFilePath), true);
            }
            else
            {
                File.Delete(_zipFilePath);
            }
        }

        #region ISupportTaskProgressHelper Members

        public ITaskProgressPercentHelper TaskProgressHelper { get; set; }

        public int ItemCount
        {
            get
            {
                // Same enumeration as Install, so there is one step per file.
                return Directory.GetFiles(_inputPath, "*.*", SearchOption.AllDirectories).Length;
            }
        }

        #endregion
    }
}

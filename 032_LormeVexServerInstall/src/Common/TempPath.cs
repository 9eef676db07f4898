/*
 * Supplies a temporary directory that lies on a required drive. If the system temp path is already
 * on that drive, it is used as it is. Otherwise a fixed folder at the root of that drive is used,
 * and it is created if missing. Disposing deletes only that fallback folder, and only when it
 * holds no files or subdirectories; the system temp path is never deleted. The finalizer calls
 * Dispose(false), which does no file work and only marks the object disposed.
 */
using System;
using System.IO;
using LormeVexServer.Install.Extensions;

namespace LormeVexServer.Install.Common
{
    public class TempPath : IDisposable
    {
        /// <summary>
        /// Set only when the fallback folder is in use. Dispose relies on it so that it never
        /// touches the system temp directory.
        /// </summary>
        private bool _customTempPath = false;
        private DirectoryInfo _path;
        private bool _disposed = false;

        public TempPath(char hostDrive)
        {
            _path = new DirectoryInfo(Path.GetTempPath());

            //If the Temppath dir is not on the needed volume, do our stuf there
            if (!_path.IsSameDrive(hostDrive.ToString()))
            {
                //System.PlatformNotSupportedException:
                //FileSystemWatcher requires that network paths are in UNC format.
                //readjust temp folder for this installation to a local drive
                _customTempPath = true;
                DirectoryInfo pathEx = new DirectoryInfo(String.Format(@"{0}:\__LormeVexServerTemp\", hostDrive));

                if (!pathEx.Exists)
                {
                    pathEx.Create();
                }

                _path = pathEx;
            }
        }

        ~TempPath()
        {
            Dispose(false);
        }

        public string FullName
        {
            get { return _path.FullName; }
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_customTempPath)
                    {
                        // The folder's state is refreshed first because files may have been added
                        // or removed since the DirectoryInfo was created.
                        _path.Refresh();
                        if (_path.Exists &&
                            _path.GetDirectories().Length == 0 &&
                            _path.GetFiles().Length == 0)
                            _path.Delete();
                    }
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Call Dispose once the temporary work is finished; the finalizer alone never removes the
        /// fallback folder.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

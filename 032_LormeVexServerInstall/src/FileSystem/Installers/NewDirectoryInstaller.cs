using System;
using System.Collections;
using System.IO;
using System.Configuration.Install;
using System.Management.Automation.Runspaces;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.FileSystem.Installers
{
    /// <summary>
    /// Creates a new directory at a given path.
    /// </summary>
    /// <remarks>
    /// Supports rollback by deleting the directory in the case of the install failing after creating the directory.
    /// </remarks>
    public class NewDirectoryInstaller : Installer
    {
        #region Fields

        private InstallationManager _installationManager;
        private DirectoryInfo _directoryToCreate;
        private DirectoryInfo _directoryToDeleteOnRollback;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="installationManager">The installation manager using this installer.</param>
        /// <param name="directoryPath">The full path to the directory to create.</param>
        /// <exception cref="System.ArgumentNullException">The path to the directory is null.</exception>
        /// <exception cref="System.ArgumentException">The path is zero-length or only contains white-space.</exception>
        public NewDirectoryInstaller(InstallationManager installationManager, string directoryPath)
            : base()
        {
            _installationManager = installationManager;
            _directoryToCreate = new DirectoryInfo(directoryPath);
        }

        #endregion

        #region Base methods

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (!_directoryToCreate.Exists)
            {
                // The topmost missing ancestor is found so rollback deletes every directory Create
                // made, and none that existed.
                if (!_directoryToCreate.Parent.Exists)
                {
                    //only delete top-down until an existing parent is found
                    _directoryToDeleteOnRollback = _directoryToCreate.Parent;
                    // For C:\a\b\c where only C:\a exists, this stops at C:\a\b.
                    while (!_directoryToDeleteOnRollback.Parent.Exists)
                        _directoryToDeleteOnRollback = _directoryToDeleteOnRollback.Parent;
                }
                else
                {
                    _directoryToDeleteOnRollback = _directoryToCreate;
                }
                // Create also makes all missing parents in one call.
                _directoryToCreate.Create();

            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            try
            {
                // Nothing is deleted when the directory already existed, since the field stays
                // null.
                if (_directoryToDeleteOnRollback != null && Directory.Exists(_directoryToDeleteOnRollback.FullName))
                    _directoryToDeleteOnRollback.Delete(true);
            }
            catch (Exception ex)
            {
                // Rollback failures are reported instead of thrown, so the other installers still
                // roll back.
                _installationManager.WriteProgress(ex, string.Format("Failed to rollback creation of directory {0}", _directoryToCreate));
            }
        }
        #endregion
    }
}

/*
 * Creates a directory together with any missing parents, and on rollback deletes the highest
 * directory it had to create. If the directory already exists, nothing is created or recorded, so
 * rollback does nothing. Rollback failures are reported through the installation manager instead
 * of being thrown.
 */
using System;
using System.IO;
using System.Configuration.Install;

namespace LormeVexServer.Install.FileSystem.Installers
{
    class NewDirectoryInstaller : Installer
    {
        #region Fields
        private InstallationManager _installationManager;
        private DirectoryInfo _directoryToCreate;
        private DirectoryInfo _directoryToDeleteOnRollback;
        #endregion

        internal NewDirectoryInstaller(InstallationManager installationManager, string directoryPath)
        {
            _installationManager = installationManager;
            _directoryToCreate = new DirectoryInfo(directoryPath);
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (!_directoryToCreate.Exists)
            {
                if (!_directoryToCreate.Parent.Exists)
                {
                    _directoryToDeleteOnRollback = _directoryToCreate.Parent;
                    // Walks up to the topmost missing ancestor. For C:\a\b\c where only C:\
                    // exists, it stops at C:\a, which becomes the rollback target.
                    while (!_directoryToDeleteOnRollback.Parent.Exists)
                    {
                        _directoryToDeleteOnRollback = _directoryToDeleteOnRollback.Parent;
                    }

                }
                else
                {
                    _directoryToDeleteOnRollback = _directoryToCreate;
                }
                _directoryToCreate.Create();
            }
        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);

            try
            {
                if (_directoryToDeleteOnRollback != null)
                {
                    // The recursive delete removes the whole created chain along with anything
                    // placed in it after creation.
                    _directoryToDeleteOnRollback.Delete(true);
                }
            }
            catch (Exception ex)
            {
                _installationManager.WriteProgress(ex, string.Format("Failed to rollback creation of directory {0}", _directoryToCreate));
            }
        }

    }
}

/*
 * Imports a data package into the site being installed, and deletes the imported page again on
 * rollback. Install and Rollback each build a separate AppDomain rooted at the destination
 * directory and create a DataImporterWrapper inside it. They hand that importer a
 * CrossDomainProgressWrapper, so its progress reaches the InstallationManager in this domain.
 * Install saves the resulting ImportLog in the installer state, and Rollback reads it back to find
 * the page to delete. When a ConfigInstaller is set, the ID of the copied page is written to its
 * AttributeValue.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using LormeVexServer.Core;
using LormeVexServer.Install.CMS.Common;
using LormeVexServer.Install.Common.AppDomains;
using LormeVexServer.Install.Xml.Installers;

namespace LormeVexServer.Install.CMS.Modules.Installers
{
    /// <summary>
    /// Imports the specified .episerverdata package
    /// </summary>
    internal class ImportDataInstaller : Installer
    {
        /// <summary>
        /// Private object key, so no other code holding the shared state dictionary can read or
        /// overwrite the saved ImportLog.
        /// </summary>
        private static object importStateKey = new object();
        private InstallationManager _installationManager;
        private string _destinationDirectory;
        private string _virtualDirectory;
        private string _importSource;
        private bool _updateConfiguration;
        private SetXmlAttributeInstaller _configInstaller;
        private DatabaseDestination _destination;

        internal SetXmlAttributeInstaller ConfigInstaller
        {
            //Won't update the configuration if we don't have a ConfigInstaller
            get { return _configInstaller; }
            // A non-null installer turns on the configuration update in Install, and null turns it
            // off again.
            set
            {
                _configInstaller = value;
                _updateConfiguration = (value != null);
            }
        }

        internal ImportDataInstaller(InstallationManager installationManager, string destinationDirectory, string virtualDirectory, string importSource, DatabaseDestination destination, bool updateStartPageAttribute)
        {
            _installationManager = installationManager;
            _destinationDirectory = destinationDirectory;
            _virtualDirectory = virtualDirectory;
            _importSource = importSource;
            _destination = destination;
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // Disposing the wrapper unloads the web AppDomain, so site assemblies loaded during
            // the import go away when this block ends.
            using (WebAppDomainWrapper webAppDomainWrapper = new WebAppDomainWrapper(_destinationDirectory))
            {
                using (DataImporterWrapper dataImporter = webAppDomainWrapper.CreateInstance<DataImporterWrapper>(
                    new CrossDomainProgressWrapper(_installationManager), _destinationDirectory, _virtualDirectory, _importSource, _destination, TimeSpan.Zero))
                {
                    // Install and Rollback both call Initialize before any other importer call.
                    dataImporter.Initialize(_destinationDirectory, _virtualDirectory);
                    ImportLog importStatus = dataImporter.Import(_importSource, _destination);
                    // Any error throws here, so a failed import saves no rollback state and leaves
                    // the configuration untouched.
                    VerifyNoErrors(importStatus);

                    // Save the import status to enable rollback
                    stateSaver[importStateKey] = importStatus;

                    if (_updateConfiguration)
                    {
                        dataImporter.FinalizeBuiltInPageTypes();
                        // Runs after the import, because CopiedPageLinkID comes from the returned
                        // log.
                        _configInstaller.AttributeValue = importStatus.CopiedPageLinkID.ToString();
                    }
                }
            }
        }

        private void VerifyNoErrors(ImportLog importStatus)
        {
            // Show warnings regardless of errors.
            foreach (string warning in importStatus.Warnings)
            {
                _installationManager.WriteProgress(ProgressType.Warning, "Data Import: " + warning);
            }

            // With two or more errors, each one is written to progress before the throw; a single
            // error is only thrown. For example, three errors give the message "first text (first
            // error, 3 errors in total)".
            if (importStatus.Errors.Count > 1)
            {
                foreach (string error in importStatus.Errors)
                {
                    _installationManager.WriteProgress(ProgressType.Error, "Data Import: " + error);
                }

                // Throw the first error.
                throw new InstallException(importStatus.Errors[0] + " (first error, " + importStatus.Errors.Count + " errors in total)");
            }

            if (importStatus.Errors.Count > 0)
            {
                throw new InstallException(importStatus.Errors[0]);
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // Null when Install threw before saving the log, so a failed import leads to no
            // delete.
            ImportLog importStatus = (ImportLog)savedState[importStateKey];
            if (importStatus != null)
            {
                using (WebAppDomainWrapper webAppDomainWrapper = new WebAppDomainWrapper(_destinationDirectory))
                {
                    using (DataImporterWrapper dataImporter = webAppDomainWrapper.CreateInstance<DataImporterWrapper>(
                        new CrossDomainProgressWrapper(_installationManager), _destinationDirectory, _virtualDirectory, _importSource, _destination, TimeSpan.Zero))
                    {
                        dataImporter.Initialize(_destinationDirectory, _virtualDirectory);
                        // Removes the page the import recorded as CopiedPageLinkID.
                        dataImporter.Delete(new PageReference(importStatus.CopiedPageLinkID));
                    }
                }
            }
        }
    }
}

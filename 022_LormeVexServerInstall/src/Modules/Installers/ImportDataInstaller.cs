/*
 * Imports content from a source into the site database as one step of a transactional
 * installation. Install runs the importer against the page link that DatabaseDestination gives and
 * reports every warning and error through the InstallationManager. It fails on the first error and
 * otherwise stores the import result in the state dictionary. Rollback reads that result back and
 * deletes the copied pages. When a SetXmlAttributeInstaller is attached through ConfigInstaller,
 * Install also updates two built-in page types. It then hands the ID of the new page to that
 * installer as its attribute value.
 */
using System.Collections;
using System.Configuration.Install;
using LormeVexServer.Core;
using LormeVexServer.DataAbstraction;
using LormeVexServer.Enterprise;
using LormeVexServer.Install.Xml.Installers;

namespace LormeVexServer.Install.Modules.Installers
{
    /// <summary>
    /// Installer for importing data
    /// </summary>
    class ImportDataInstaller : Installer
    {
        /// <summary>
        /// A private object instance is used as the key, so no other installer sharing the state
        /// dictionary can collide with this entry.
        /// </summary>
        private static object importStateKey = new object();

        private InstallationManager _installationManager;

        /// <summary>
        /// Path where to import started from
        /// </summary>
        private string _destinationDirectory;

        /// <summary>
        /// Virtual path where to import started from
        /// </summary>
        private string _virtualDirectory;

        /// <summary>
        /// Source for import
        /// </summary>
        private string _importSource;

        /// <summary>
        /// Should update configuration 
        /// </summary>
        private bool _updateConfiguration;

        /// <summary>
        /// Configuration installer
        /// </summary>
        private SetXmlAttributeInstaller _configInstaller;

        /// <summary>
        /// Database destination information
        /// </summary>
        private DatabaseDestination _destination;

        /// <summary>
        /// Configuration installer
        /// </summary>
        internal SetXmlAttributeInstaller ConfigInstaller
        {
            get
            {
                return _configInstaller;
            }
            set
            {
                _configInstaller = value;
                // Setting the property turns the configuration step on, and setting it to null
                // turns it off.
                _updateConfiguration = value != null;
            }
        }

        /// <summary>
        /// Creates a new instance of ImportDataInstaller
        /// </summary>
        /// <param name="destinationDirectory"></param>
        /// <param name="importSource"></param>
        /// <param name="destination"></param>
        internal ImportDataInstaller(InstallationManager installationManager, string destinationDirectory, string virtualDirectory, string importSource, DatabaseDestination destination, bool updateStartPageAttribute)
        {
            _installationManager = installationManager;
            _destinationDirectory = destinationDirectory;
            _virtualDirectory = virtualDirectory;
            _importSource = importSource;
            _destination = destination;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // The importer is disposed when this block ends, whether the import succeeds or
            // throws.
            using (LormeVexServerDataImporter importer = new LormeVexServerDataImporter(_destinationDirectory, _virtualDirectory))
            {
                importer.Initialize();
                PageReference destinationReference = _destination.GetDestinationLink();
                DataImporter importStatus = importer.Import(_importSource, destinationReference);
                VerifyImportStatus(importStatus);
                // The result is saved only after verification passes, so a failed import stores
                // nothing and Rollback then finds no result to undo.
                stateSaver[importStateKey] = importStatus;

                if (_updateConfiguration)
                {
                    // finalize built-in page types 
                    FinalizeBuiltInPageTypes();

                    // The copied page's numeric ID becomes the value the attribute installer
                    // writes. It replaces the value that installer was created with.
                    _configInstaller.AttributeValue = importStatus.CopiedPageLink.ID.ToString();
                }
            }
        }

        private void VerifyImportStatus(DataImporter importStatus)
        {
            foreach (string e in importStatus.Log.Warnings)
            {
                _installationManager.WriteProgress(ProgressType.Warning, "Data Import: " + e);
            }
            if (importStatus.Log.Errors.Count > 0)
            {
                foreach (string e in importStatus.Log.Errors)
                {
                    _installationManager.WriteProgress(ProgressType.Error, "Data Import: " + e);
                }
                // Every error is logged first, but the exception carries only the first one.
                throw new InstallException(importStatus.Log.Errors[0]);
            }
        }

        /// <summary>
        /// Each of the two page types is loaded by name and skipped if it is missing. Otherwise its
        /// FileName is set to a path resolved from the UI settings and saved.
        /// </summary>
        public void FinalizeBuiltInPageTypes()
        {
            //the recycle bin page type path
            PageType recycleBinPageType = PageType.Load("SysRecycleBin");
            if (recycleBinPageType != null)
            {
                recycleBinPageType.FileName = UriSupport.ResolveUrlFromUIBySettings("edit/wastebasketpage.aspx");
                recycleBinPageType.Save();
            }

            //The root page type path
            recycleBinPageType = PageType.Load("SysRoot");
            if (recycleBinPageType != null)
            {
                recycleBinPageType.FileName = UriSupport.ResolveUrlFromUIBySettings("edit/workspace.aspx");
                recycleBinPageType.Save();
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // Reads the result that Install saved; a null result means there is nothing to delete.
            DataImporter importStatus = (DataImporter)savedState[importStateKey];
            if (importStatus != null)
            {
                using (LormeVexServerDataImporter importer = new LormeVexServerDataImporter(_destinationDirectory, _virtualDirectory))
                {
                    importer.Delete(importStatus.CopiedPageLink);
                }
            }
        }
    }
}

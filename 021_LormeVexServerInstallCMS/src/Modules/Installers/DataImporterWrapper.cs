/*
 * Imports a data file into the CMS below a chosen destination page and records the id of the page
 * root it copied. Install runs the base installer step, then Import, then VerifyNoErrors, which
 * reports warnings through the progress reporter and throws InstallException when the log holds
 * any error. Because of this order, ImportedPageRoot is set only after an import without errors.
 */
using System;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.IO;
using LormeVexServer.Core;
using LormeVexServer.DataAccess;
using LormeVexServer.Enterprise;
using LormeVexServer.Install.CMS.Common;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.AppDomains;
using LormeVexServer.Security;

namespace LormeVexServer.Install.CMS.Modules.Installers
{
    /// <summary>
    /// The DataImporterWrapper is a wrapper for the ExportImportBase class in LormeVex Server
    /// </summary>
    public class DataImporterWrapper : LormeVexServerCMSWrapper
    {
        /// <summary>
        /// Receives one Info line for each import warning, plus one Error line for each error when
        /// there are several.
        /// </summary>
        private IProgressReporter _progressReporter;
        private string _destinationDirectory;
        private string _virtualDirectory;
        private string _importSource;
        private TimeSpan _transactionTimeout;
        private DatabaseDestination _destination;

        /// <summary>
        /// Constructs a DataImporterWrapper instance
        /// </summary>
        /// <param name="progressReporter">The progress reporter used</param>
        /// <param name="destinationDirectory">the destination directory</param>
        /// <param name="virtualDirectory">the virtual directory</param>
        /// <param name="importSource">The import source</param>
        public DataImporterWrapper(IProgressReporter progressReporter, string destinationDirectory,
            string virtualDirectory, string importSource, DatabaseDestination destination, TimeSpan transactionTimeout)
        {
            _progressReporter = progressReporter;
            _destinationDirectory = destinationDirectory;
            _virtualDirectory = virtualDirectory;
            _importSource = importSource;
            _destination = destination;
            _transactionTimeout = transactionTimeout;
        }

        /// <summary>
        /// Does the install operation
        /// </summary>
        public override void Install()
        {
            // The base installer step comes first; Import refuses to run and throws
            // ApplicationException unless Initialized is true.
            base.Install();

            var importStatus = Import(_importSource, _destination);

            VerifyNoErrors(importStatus);

            // Reached only when VerifyNoErrors returned without throwing; the value is the id of
            // the importer's CopiedContentLink, carried over by ImportLog.
            ImportedPageRoot = importStatus.CopiedPageLinkID;
        }

        /// <summary>
        /// Gets the id of imported page root
        /// </summary>
        public int ImportedPageRoot { get; set; }

        private void VerifyNoErrors(ImportLog importStatus)
        {
            foreach (var warning in importStatus.Warnings)
            {
                _progressReporter.WriteProgress(ProgressType.Info, "Data Import warning: " + warning);
            }

            // With two or more errors, every error is written to the reporter and the exception
            // carries the first one plus the count; for example, 3 errors give "<first> (first
            // error, 3 errors in total)". A single error is thrown as its own message and is not
            // written to the reporter. Warnings alone never throw.
            if (importStatus.Errors.Count > 1)
            {
                foreach (var error in importStatus.Errors)
                {
                    _progressReporter.WriteProgress(ProgressType.Error, "Data Import error: " + error);
                }
                throw new InstallException(importStatus.Errors[0] + " (first error, " + importStatus.Errors.Count +
                                           " errors in total)");
            }
            else if (importStatus.Errors.Count > 0)
            {
                throw new InstallException(importStatus.Errors[0]);
            }
        }

        /// <summary>
        /// Runs a real import (IsTest is false) below the page that destination.GetDestinationLink
        /// returns. That call throws when no site defines a start page, or when an ExplicitPage
        /// destination has page id 0.
        /// </summary>
        public ImportLog Import(string importFilePath, DatabaseDestination destination)
        {
            if (!Initialized)
                throw new ApplicationException("The class isn't initialized or has been disposed. Call initialize before using this method.");
            
            DataImporter importer = new DataImporter();
            
            importer.IsTest = false;
            importer.DestinationRoot = destination.GetDestinationLink();
            // File.OpenRead throws if importFilePath does not exist or cannot be opened for
            // reading.
            importer.Stream = File.OpenRead(importFilePath);
            
            importer.Import();
            // Copies the importer's copied page id, warnings and errors into a serializable
            // ImportLog.
            return new ImportLog(importer);
        }

        private static object importStateKey = new object();

        public void FinalizeBuiltInPageTypes()
        {
        }
    }
}

using System;
using System.Configuration.Install;
using LormeVexServer.Install.CMS.Modules.Installers;
using LormeVexServer.Install.Common.AppDomains;

namespace LormeVexServer.Install.CMS.Modules
{
    /// <summary>
    /// Handles installation of LormeVex Server modules
    /// </summary>
    public class ModulesInstallationManager
    {
        /// <summary>
        /// Import date
        /// </summary>
        /// <param name="installationManager">InstallationManager</param>
        /// <param name="destinationDirectory">Destination path</param>
        /// <param name="virtualDirectory">Virtual directory</param>
        /// <param name="importSource">Importsource</param>
        /// <param name="destination">Database destination</param>
        /// <returns>Id of imported root page (or 0 if import is not supported)</returns>
        public int ImportData(InstallationManager installationManager, string destinationDirectory, string virtualDirectory,
            string importSource, DatabaseDestination destination)
        {
            // Uses a ten-minute transaction timeout, the same value the cmdlet falls back to.
            return ImportData(installationManager, destinationDirectory, virtualDirectory, importSource, destination, new TimeSpan(0, 10, 0));
        }

        /// <summary>
        /// Import date
        /// </summary>
        /// <param name="installationManager">InstallationManager</param>
        /// <param name="destinationDirectory">Destination path</param>
        /// <param name="virtualDirectory">Virtual directory</param>
        /// <param name="importSource">Importsource</param>
        /// <param name="destination">Database destination</param>
        /// <param name="transactionTimeout">The amount of time (defined in a timespan) for which the transaction is allowed to run before it times out</param>
        /// <returns>Id of imported root page (or 0 if import is not supported)</returns>
        public int ImportData(InstallationManager installationManager, string destinationDirectory, string virtualDirectory,
            string importSource, DatabaseDestination destination, TimeSpan transactionTimeout)
        {
            Installer installer = new Installer();
            // The import runs inside the web application's domain, which is set up from its
            // directory and virtual path.
            RunInAppDomainInstaller manager = new RunInAppDomainInstaller(true, installationManager, destinationDirectory, virtualDirectory);

            // The importer is registered with the domain installer before Install runs, and its
            // result is read afterwards.
            var importer = GetImporter(installationManager, destinationDirectory, virtualDirectory, importSource, destination, ref transactionTimeout, manager);

            // If a bulk install is already open, the caller owns it. This method then neither
            // begins, commits nor rolls it back, and leaves that to the outer scope.
            var sqlStatementExecuting = installationManager.IsBulkInstall;
            if (!sqlStatementExecuting)
            {
                installationManager.BeginBulkInstall();
            }

            try
            {
                installationManager.Install(manager);
                // The root id is read before the commit, so a failing commit still reaches the
                // catch and is rolled back.
                var p_ImportedPageRoot = importer.ImportedPageRoot;

                if (!sqlStatementExecuting)
                {
                    installationManager.CommitBulkInstall();
                }

                return p_ImportedPageRoot;
            
            }
            catch
            {
                // A failing installer has already had the bulk install rolled back by Install.
                if (!sqlStatementExecuting && installationManager.IsBulkInstall)
                {
                   installationManager.RollbackBulkInstall();
                }
                
                // Rethrowing keeps the original exception after any rollback.
                throw;
            }
        }

        /// <summary>
        /// This is virtual so a subclass can supply another importer. It still has to be added to
        /// manager, or Install will not run it and ImportedPageRoot stays unset.
        /// </summary>
        protected virtual DataImporterWrapper GetImporter(InstallationManager installationManager, string destinationDirectory, string virtualDirectory, 
                                                      string importSource, DatabaseDestination destination, ref TimeSpan transactionTimeout, RunInAppDomainInstaller manager)
        {
            var importer = manager.CreateAndAddInstaller<DataImporterWrapper>(
                        new CrossDomainProgressWrapper(installationManager), destinationDirectory,
                        virtualDirectory, importSource, destination, transactionTimeout);
            return importer;
        }
    }
}

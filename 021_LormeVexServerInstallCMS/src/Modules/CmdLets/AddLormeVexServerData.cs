using System;
using System.Management.Automation;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.CMS.Modules.CmdLets
{
    /// <summary>
    /// Adds an LormeVex Server data file (epibundle file format) to the installation.
    /// </summary>
    /// <example>
    /// <code>
    /// Add-LormeVexServerData C:\path\to\my-epibundlefile.episerverdata C:\path\wwwroot\MyWebApp -DestinationType StartPage
    /// </code>
    /// </example>
    [Cmdlet(VerbsCommon.Add, "LormeVexServerData")]
    public class AddLormeVexServerData : InstallationCmdlet
    {
        /// <summary>
        /// When the parameters are omitted, content is imported under the root page of the site at
        /// virtual path "/".
        /// </summary>
        public AddLormeVexServerData()
        {
            DestinationType = DatabaseDestinationType.RootPage;
            VirtualDirectory = @"/";
        }

        /// <summary>
        /// The full path to the file being imported
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true), ValidateNotNullOrEmpty]
        public string ImportSource { get; set; }

        /// <summary>
        /// Target web app directory
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Position = 1, Mandatory = true)]
        public string DestinationDirectory { get; set; }

        /// <summary>
        /// Virtual directory
        /// </summary>
        [Parameter(Position = 2)]
        public string VirtualDirectory { get; set; }

        /// <summary>
        /// Where in the page tree imported content is placed; DatabaseDestination decides how each
        /// type is resolved.
        /// </summary>
        [Parameter(Position = 3)]
        public DatabaseDestinationType DestinationType { get; set; }

        /// <summary>
        /// This id is used only when DestinationType is ExplicitPage. Leaving it at 0 makes the
        /// destination lookup throw.
        /// </summary>
        [Parameter(Position = 4)]
        public int DestinationPage { get; set; }

        /// <summary>
        /// The amount of time (defined in a timespan) for which the transaction is allowed to run before it times out
        /// </summary>
        [Parameter(Position = 5, Mandatory = false)]
        public TimeSpan TransactionTimeout { get; set; }

        /// <summary>
        /// ModulesInstallationManager
        /// </summary>
        public ModulesInstallationManager ModulesInstallationManager { get; set; }

        /// <summary>
        /// Processes the cmdlet
        /// </summary>
        protected override void ProcessRecord()
        {
            // A manager assigned beforehand is kept and used. Otherwise a new one is created here.
            if (this.ModulesInstallationManager == null)
            {
                this.ModulesInstallationManager = new ModulesInstallationManager();
            }

            // An unset timeout (TimeSpan.Zero) becomes ten minutes, the same as the overload
            // without a timeout. The id of the imported root page is written to the pipeline.
            int importedPageLinkId = this.ModulesInstallationManager.ImportData(
                InstallationManager, 
                DestinationDirectory, 
                VirtualDirectory,
                ImportSource,
                new DatabaseDestination(DestinationType, DestinationPage),
                TransactionTimeout == TimeSpan.Zero ? new TimeSpan(0,10,0) : TransactionTimeout);
            
            WriteObject(importedPageLinkId);
        } 
    }
}

/*
 * PowerShell cmdlet that looks up CMS pages for one web application, filtered by an optional page
 * name, page type name and language. It passes the filters to a FindMatchingPages installer added
 * to a RunInAppDomainInstaller for the selected site, runs that through the InstallationManager,
 * and then writes the found pages to the pipeline as a single list object.
 */
using System.Management.Automation;
using LormeVexServer.Core;
using LormeVexServer.Install.Common.AppDomains;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.CMS.Common.Cmdlets
{
    /// <summary>
    /// Gets all pages in CMS matching a specific criteria
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "LormeVexCMSPages", SupportsShouldProcess = true)]
    public class GetMatchingPagesCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// SelectedSite is the only mandatory parameter and is handed to RunInAppDomainInstaller as
        /// the site to work against.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 0)]
        public WebApplication SelectedSite { get; set; }

        /// <summary>
        /// Name of page
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 1)]
        public string PageName { get; set; }

        /// <summary>
        /// Page type name
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 2)]
        public string PageTypeName { get; set; }

        /// <summary>
        /// Page language
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 3)]
        public string Language { get; set; }

        protected override void ProcessRecord()
        {
            var manager = new RunInAppDomainInstaller(true, this.InstallationManager, SelectedSite);

            // Arguments follow the FindMatchingPages constructor order (name, type, language); a
            // null or empty value leaves that filter out of the search.
            var installer = manager.CreateAndAddInstaller<FindMatchingPages>(this.PageName, this.PageTypeName, this.Language);

            this.InstallationManager.Install(manager);

            // Read only after Install(manager), because MatchingPages is assigned inside
            // FindMatchingPages.Install and is null before it runs.
            this.WriteObject(installer.MatchingPages);
        }
    }
}

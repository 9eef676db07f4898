/*
 * Defines an Unload-LormeVexSite cmdlet that passes the site name to
 * WebAppInstallationManager.StopSite, which restarts the whole server on IIS 5, unloads the site
 * on IIS 6, recycles it on IIS 7 and throws for any other version.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.UI.Cmdlets
{
    [Cmdlet("Unload", "LormeVexSite", SupportsShouldProcess = true)]
    public class StopSiteCmdlet : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string SiteName { get; set; }

        /// <summary>
        /// Unloads the site from the web server
        /// </summary>
        protected override void ProcessRecord()
        {
            new LormeVexServer.Install.WebServer.WebAppInstallationManager(InstallationManager).StopSite(SiteName);
        }
    }
}

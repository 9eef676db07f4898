/*
 * Defines a Remove-LormeVexWebApp cmdlet that, after a ShouldProcess check, asks
 * WebAppInstallationManager.RemoveWebApp to run the IIS 6 or IIS 7 removal installer chosen by IIS
 * version.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.WebServer.Cmdlets
{
    [Cmdlet(VerbsCommon.Remove, "LormeVexWebApp", SupportsShouldProcess = true)]
    public class RemoveWebAppCmdlet : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string SiteName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string ApplicationName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter TryRemoveAppPool { get; set; }

        /// <summary>
        /// Removes an IIS web application
        /// </summary>
        protected override void ProcessRecord()
        {
            // The ShouldProcess target is the site alone when ApplicationName is null or empty,
            // otherwise site/application, for example MySite/Shop.
            if (!ShouldProcess(string.IsNullOrEmpty(ApplicationName) ? SiteName : SiteName + "/" + ApplicationName))
            {
                return;
            }
            // ToBool maps an absent switch to false, which is forwarded as tryDeleteAppPool.
            new WebAppInstallationManager(InstallationManager).RemoveWebApp(
                SiteName,
                ApplicationName,
                TryRemoveAppPool.ToBool());
        }
    }
}

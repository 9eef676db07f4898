/*
 * Defines a Get-LormeVexWebApp cmdlet that writes the web application found by
 * IIS.GetWebApplication, which reads the IIS version and uses the IIS 6 lookup for versions 5 and
 * 6 or the IIS 7 lookup for version 7.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.WebServer.Cmdlets
{
    [Cmdlet(VerbsCommon.Get, "LormeVexWebApp", SupportsShouldProcess = true)]
    public class GetWebAppCmdlet : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string SiteName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string ApplicationName { get; set; }

        protected override void ProcessRecord()
        {
            this.WriteObject(new LormeVexServer.Install.WebServer.IIS(InstallationManager).GetWebApplication(SiteName, ApplicationName));
        }
    }
}

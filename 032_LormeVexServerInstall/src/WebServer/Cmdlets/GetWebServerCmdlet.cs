/*
 * Writes one IIS object tied to this cmdlet's installation manager, from which callers can read
 * the IIS version, sites and application pools.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.WebServer.Cmdlets
{
    [Cmdlet(VerbsCommon.Get, "LormeVexWebServer", SupportsShouldProcess = true)]
    public class GetWebServerCmdlet : InstallationCmdlet
    {
        protected override void ProcessRecord()
        {
            this.WriteObject(new IIS(this.InstallationManager));
        }
    }
}

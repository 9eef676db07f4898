using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using System.Management.Automation;


namespace LormeVexServer.Install.WebServer.Cmdlets
{
    /// <summary>
    /// Returns a IWebServer instance that represents the web server in the environment.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "LormeVexWebServer", SupportsShouldProcess = true)]
    public class GetWebServerCmdlet : InstallationCmdlet
    {
        protected override void ProcessRecord()
        {
            // Writes the shared IIS instance, so every call returns the same object.
            this.WriteObject(IIS.Instance);
        }
    }
}

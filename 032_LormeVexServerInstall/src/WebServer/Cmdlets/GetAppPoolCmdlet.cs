using System.Management.Automation;

namespace LormeVexServer.Install.WebServer.Cmdlets
{
    /// <summary>
    /// Gets a web application pool object
    /// </summary>
    /// <example>
    /// Get-LormeVexAppPool -AppPoolName myappool
    /// </example>
    [Cmdlet(VerbsCommon.Get, "LormeVexAppPool", SupportsShouldProcess = true)]
    public class GetAppPoolCmdlet : Common.Cmdlets.InstallationCmdlet
    {
        #region Parameters

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty()]
        public string AppPoolName { get; set; }

        #endregion

        protected override void ProcessRecord()
        {
            // Writes the pool object to the pipeline so later commands can bind to its properties
            // by name.
            WriteObject(GetApplicationPool());
        }

        private WebApplicationPool GetApplicationPool()
        {
            // Lookup is by name only, in the pools of the installed IIS version.
            return new IIS(InstallationManager).GetApplicationPool(AppPoolName);
        }
    }
}

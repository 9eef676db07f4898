/*
 * A PowerShell cmdlet, New-LormeVexAppPool, that creates an IIS application pool by passing its
 * parameters to WebAppInstallationManager.CreateApplicationPool.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.WebServer.Cmdlets
{
    /// <summary>
    /// NewApplicationPoolCmdlet is a Powershell cmdlet that creates application pool for IIS 6+ webserver.
    /// </summary>
    [Cmdlet(VerbsCommon.New, "LormeVexAppPool", SupportsShouldProcess = true)]
    public class NewAppPoolCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// Parameters can be bound from the properties of pipeline input. AppPoolName and
        /// RuntimeVersion are required and are rejected when null or empty.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string AppPoolName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string PipelineMode { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string RuntimeVersion { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string TimeOut { get; set; }

        /// <summary>
        /// When the switch is absent it is false, and ProcessRecord passes that as the
        /// update-existing flag.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter UpdateExisting { get; set; }

        /// <summary>
        /// Runs once per pipeline record and builds a new manager from InstallationManager each
        /// time.
        /// </summary>
        protected override void ProcessRecord()
        {
            WebAppInstallationManager webAppInstallationManager = new WebAppInstallationManager(InstallationManager);
            webAppInstallationManager.CreateApplicationPool(AppPoolName, UpdateExisting.ToBool(), PipelineMode, RuntimeVersion, TimeOut);
        }
    }
}

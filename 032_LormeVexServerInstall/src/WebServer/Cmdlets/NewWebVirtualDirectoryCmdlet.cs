/*
 * Defines a New-LormeVexWebVirtualDirectory cmdlet that forwards its parameters to
 * WebAppInstallationManager.CreateVirtualDirectory, which runs the IIS 6 installer for IIS
 * versions 5 and 6 and the IIS 7 installer for version 7.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.WebServer.Cmdlets
{
    [Cmdlet(VerbsCommon.New, "LormeVexWebVirtualDirectory", SupportsShouldProcess = true)]
    public class NewWebVirtualDirectoryCmdlet : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string SiteName { get; set; }

        /// <summary>
        /// Optional; passed through as null when omitted.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string ParentPath { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string Name { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string PhysicalPath { get; set; }

        /// <summary>
        /// Only reaches the installer on IIS 5 and 6; the IIS 7 branch does not use it.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter DisableScriptExecution { get; set; }

        /// <summary>
        /// Like DisableScriptExecution, only used on IIS 5 and 6.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string DefaultDocuments { get; set; }

        /// <summary>
        /// Creates a new IIS virtual directory
        /// </summary>
        protected override void ProcessRecord()
        {
            // ToBool turns an absent switch into false.
            new WebAppInstallationManager(InstallationManager).CreateVirtualDirectory(
                SiteName,
                ParentPath,
                Name,
                PhysicalPath,
                DisableScriptExecution.ToBool(),
                DefaultDocuments);
        }
    }
}

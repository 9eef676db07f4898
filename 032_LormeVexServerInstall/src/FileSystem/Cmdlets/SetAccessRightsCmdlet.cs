/*
 * PowerShell cmdlet that sets access rights on a file system path through
 * FileSystemInstallationManager. It passes the path, the identity and the Grant value to the
 * manager's SetAccessRights method.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    [Cmdlet(VerbsCommon.Set, "LormeVexAccess", SupportsShouldProcess = true)]
    public class SetAccessRightsCmdlet : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName=true)]
        [ValidateNotNullOrEmpty()]
        public string FileSystemPath { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty()]
        public string Identity { get; set; }

        /// <summary>
        /// Grant belongs to the "Grant" parameter set. Its string is passed unchanged, and the
        /// manager interprets it as the rights to assign.
        /// </summary>
        [Parameter(Mandatory = true, ParameterSetName = "Grant", ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty()]
        public string Grant { get; set; }

        protected override void ProcessRecord()
        {
            new FileSystemInstallationManager(InstallationManager).SetAccessRights(FileSystemPath, Identity, Grant);
        }
    }
}

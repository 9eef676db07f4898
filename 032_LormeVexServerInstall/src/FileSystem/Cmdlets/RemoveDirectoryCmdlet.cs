/*
 * PowerShell cmdlet that removes a directory through FileSystemInstallationManager. Three switches
 * control its behaviour: failing when the directory is not empty, forcing deletion, and also
 * removing parents left empty. All three default to off.
 */
using System.Collections.Generic;
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    [Cmdlet(VerbsCommon.Remove, "LormeVexDirectory", SupportsShouldProcess = true)]
    public class RemoveDirectoryCmdlet :InstallationCmdlet
    {
        [ValidateNotNullOrEmpty()]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public string DirectoryPath { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter FailIfNotEmpty { get; set; }

        [ValidateNotNullOrEmpty()]
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter ForceDelete = false;

        [ValidateNotNullOrEmpty()]
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter RemoveEmptyParents = false;
       
        protected override void ProcessRecord()
        {
            // The switches are passed as bools in the order FailIfNotEmpty, ForceDelete,
            // RemoveEmptyParents. Swapping them would silently change the behaviour.
            new FileSystemInstallationManager(InstallationManager).RemoveDirectory(DirectoryPath, FailIfNotEmpty.ToBool(), ForceDelete.ToBool(), RemoveEmptyParents.ToBool());
        }
    }
}

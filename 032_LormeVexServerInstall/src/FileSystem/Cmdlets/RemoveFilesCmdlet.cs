/*
 * PowerShell cmdlet that deletes files in a directory through FileSystemInstallationManager. Files
 * are selected by an include or exclude mask, optionally recursively, and optionally with forced
 * deletion. A progress share is passed through unchanged.
 */
using System.Collections.Generic;
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    /// <summary>
    /// Include is the default set, so omitting both masks takes the Include branch with a null
    /// mask.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "LormeVexFiles", SupportsShouldProcess = true, DefaultParameterSetName = "Include")]
    public class RemoveFilesCmdlet : InstallationPSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty()]
        public string DirectoryPath { get; set; }

        /// <summary>
        /// Recursive and ForceDelete are passed as SwitchParameter values, which convert implicitly
        /// to bool for the manager call.
        /// </summary>
        [ValidateNotNullOrEmpty()]
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter Recursive = false;

        [Parameter(Mandatory = false, ParameterSetName = "Include", ValueFromPipelineByPropertyName = true, HelpMessage = "Include file mask.")]
        public string Include { get; set; }

        [Parameter(Mandatory = false, ParameterSetName = "Exclude", ValueFromPipelineByPropertyName = true, HelpMessage = "Exclude file mask.")]
        public string Exclude { get; set; }

        [ValidateNotNullOrEmpty()]
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter ForceDelete = false;

        [ValidateNotNullOrEmpty()]
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public int ProgressPercent = 0;

        protected override void ProcessRecord()
        {
            // The boolean after the mask marks it as a selecting mask (true) or an excluding mask
            // (false).
            switch (ParameterSetName)
            {
                case "Include":
                    new FileSystemInstallationManager(InstallationManager).RemoveFiles(DirectoryPath, Include, true, Recursive, ForceDelete, ProgressPercent);
                    break;

                case "Exclude":
                    new FileSystemInstallationManager(InstallationManager).RemoveFiles(DirectoryPath, Exclude, false, Recursive, ForceDelete, ProgressPercent);
                    break;

                default:
                    // Any other set name passes a null mask, marked as a selecting mask.
                    new FileSystemInstallationManager(InstallationManager).RemoveFiles(DirectoryPath, null, true, Recursive, ForceDelete, ProgressPercent);
                    break;
            }
        }
    }
}

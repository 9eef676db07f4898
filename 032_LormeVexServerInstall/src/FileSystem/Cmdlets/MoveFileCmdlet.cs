/*
 * PowerShell cmdlet that moves a single file to a destination path through
 * FileSystemInstallationManager. An optional switch lets an existing destination file be
 * overwritten.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    [Cmdlet(VerbsCommon.Move, "LormeVexFile", SupportsShouldProcess = true)]
    public class MoveFileCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// The file to Move FROM.
        /// </summary>
        [ValidateNotNullOrEmpty()]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public string SourceFilePath { get; set; }

        /// <summary>
        /// The file to Move TO.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty()]
        public string DestinationFilePath { get; set; }

        /// <summary>
        /// Defaults to off, in which case the manager is asked not to overwrite an existing
        /// destination file.
        /// </summary>
        [ValidateNotNullOrEmpty()]
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter OverwriteExistingFile = false;

        protected override void ProcessRecord()
        {
            // The switch is converted to a plain bool before it is passed on.
            new FileSystemInstallationManager(InstallationManager).MoveFile(SourceFilePath, DestinationFilePath, OverwriteExistingFile.ToBool());
        }
    }

}

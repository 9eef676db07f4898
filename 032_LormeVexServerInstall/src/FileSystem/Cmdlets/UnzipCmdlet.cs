/*
 * PowerShell cmdlet that extracts a zip file into an output path through
 * FileSystemInstallationManager, passing a progress share for each file.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    [Cmdlet("Unzip", "LormeVexFile", SupportsShouldProcess = true)]
    public class UnzipCmdlet : InstallationPSCmdlet
    {
        [ValidateNotNullOrEmpty()]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path of the zip file")]
        public string ZipFilePath { get; set; }

        [ValidateNotNullOrEmpty()]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path the file should be unzipped to")]
        public string OutputPath { get; set; }

        /// <summary>
        /// Not mandatory and off unless given. It has an effect only when the installation manager
        /// reports a bulk install.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "Remove the unzipped output on commit/rollback. Note that this will only be used with a transacted (bulk) install")]
        public SwitchParameter RemoveOutputOnCompletion { get; set; }

        [ValidateNotNullOrEmpty]
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "The amount of progress percent that should be reported for each file unzipped")]
        public int ProgressPercent { get; set; }

        protected override void ProcessRecord()
        {
            // Removal is requested only when both conditions hold. With IsBulkInstall false, the
            // switch is ignored and false is passed.
            new FileSystemInstallationManager(InstallationManager).Unzip(ZipFilePath, OutputPath, InstallationManager.IsBulkInstall && RemoveOutputOnCompletion.ToBool(), ProgressPercent);
        }
    }
}

/*
 * PowerShell cmdlet that zips a directory into a zip file through FileSystemInstallationManager.
 * Options control whether the input folder itself becomes the zip's root entry and whether an
 * empty input directory still produces a zip file. A progress share for each file is passed
 * through.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    [Cmdlet("Zip", "LormeVexDirectory", SupportsShouldProcess = true)]
    public class ZipCmdlet : InstallationPSCmdlet
    {
        [ValidateNotNullOrEmpty()]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path of the directory to zip")]
        public string InputPath { get; set; }

        /// <summary>
        /// Off unless given; the input folder is then not placed at the root of the zip file.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Should be specified if the folder pointed to by InputPath should be included at the root of the zip file")]
        public SwitchParameter IncludeRootFolder { get; set; }

        [ValidateNotNullOrEmpty()]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path where the zip file should created")]
        public string ZipFilepath { get; set; }

        /// <summary>
        /// Off unless given; an empty input directory then produces no zip file.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "If the InputPath points to an empty directory, determines whether an empty zip file will be created or not")]
        public SwitchParameter CreateEmptyZip { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "The amount of progress percent that should be reported for each file zipped")]
        [ValidateNotNullOrEmpty]
        public int ProgressPercent { get; set; }

        protected override void ProcessRecord()
        {
            // The arguments run in the order InputPath, IncludeRootFolder, ZipFilepath,
            // CreateEmptyZip, ProgressPercent, with the two switches converted to bools.
            new FileSystemInstallationManager(InstallationManager).Zip(InputPath, IncludeRootFolder.ToBool(), ZipFilepath, CreateEmptyZip.ToBool(), ProgressPercent);
        }
    }
}

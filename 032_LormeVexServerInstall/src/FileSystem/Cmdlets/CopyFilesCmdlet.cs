/*
 * PowerShell cmdlet that copies files from a source directory to a destination directory through
 * FileSystemInstallationManager, using the current installation manager. The Include and Exclude
 * parameter sets choose whether a file mask selects or skips files. Recursion and a progress share
 * are passed through unchanged.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    /// <summary>
    /// Include is the default set, so a call with no mask runs the Include branch with a null
    /// Include value.
    /// </summary>
    [Cmdlet(VerbsCommon.Copy, "LormeVexFiles", SupportsShouldProcess = true, DefaultParameterSetName = "Include")]
    public class CopyFilesCmdlet : InstallationPSCmdlet
    {
        /// <summary>
        /// The directory to copy FROM.
        /// </summary>
        [ValidateNotNullOrEmpty()]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public string SourceDirectoryPath { get; set; }

        /// <summary>
        /// The directory to copy TO.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty()]
        public string DestinationDirectoryPath { get; set; }

        /// <summary>
        /// Off unless given; when off, subdirectories of the source are skipped.
        /// </summary>
        [ValidateNotNullOrEmpty()]
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "True if the copy operation should be performed for all subdirectories of the source directory, false if the subdirectories of the source directory should be excluded.")]
        public SwitchParameter Recursive = false;

        [Parameter(Mandatory = false, ParameterSetName = "Include", ValueFromPipelineByPropertyName = true, HelpMessage = "Include file mask.")]
        public string Include { get; set; }

        [Parameter(Mandatory = false, ParameterSetName = "Exclude", ValueFromPipelineByPropertyName = true, HelpMessage = "Exclude file mask.")]
        public string Exclude { get; set; }

        /// <summary>
        /// Defaults to 0, which reports no progress for the copy.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "The amount of progress percent that should be reported for all files copied")]
        [ValidateNotNullOrEmpty]
        public int ProgressPercent = 0;

        protected override void ProcessRecord()
        {
            // The boolean after the mask tells the manager whether the mask selects files (true)
            // or excludes them (false).
            switch (ParameterSetName)
            {
                case "Include":
                    new FileSystemInstallationManager(InstallationManager).CopyFiles(SourceDirectoryPath, DestinationDirectoryPath, Include, true, Recursive, ProgressPercent);
                    break;

                case "Exclude":
                    new FileSystemInstallationManager(InstallationManager).CopyFiles(SourceDirectoryPath, DestinationDirectoryPath, Exclude, false, Recursive, ProgressPercent);
                    break;

                // Any other set name falls back to the overload that takes no mask at all.
                default:
                    new FileSystemInstallationManager(InstallationManager).CopyFiles(SourceDirectoryPath, DestinationDirectoryPath, Recursive, ProgressPercent);
                    break;
            }
        }
    }
}

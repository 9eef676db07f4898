using System;
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    /// <summary>
    /// <para type="synopsis">Copies files between two directories.</para>
    /// <para type="description">Replaces any existing files in the destination directory.</para>
    /// <para type="description">If the first form is used with -Include or -Exclude, all files in the source that match the specified mask will be copied to the destination directory.</para>
    /// <para type="description">If the second form is used, all files in the source directory will be copied to the destination directory.</para>
    /// <para type="description">Can be thought of as an upgradable version of Copy-Item, which also handles backup and rollback.</para>
    /// <example>
    /// <code>Copy-LormeVexFiles -SourceDirectoryPath "c:\source" -DestinationDirectoryPath "c:\destination" -Include *.txt</code>
    /// <para>Copy all txt files in the source directory to the destination directory.</para>
    /// </example>
    /// <example>
    /// <code>Copy-LormeVexFiles -SourceDirectoryPath "c:\source" -DestinationDirectoryPath "c:\destination"</code>
    /// <para>Copy all files in the source directory to the destination directory.</para>
    /// </example>
    /// <example>
    /// <code>Copy-LormeVexFiles -SourceDirectoryPath "c:\source" -DestinationDirectoryPath "c:\destination" -Recursive -ProgressPercent 50 -Verbose</code>
    /// <para>Copy all files and subdirectories in the source directory to the destination directory and provide verbose output and update task progress by 50 percentage points.</para>
    /// </example>
    /// </summary>
    [Cmdlet(VerbsCommon.Copy, "LormeVexFiles", SupportsShouldProcess=true, DefaultParameterSetName="Include")]
    public class CopyFilesCmdlet : InstallationPSCmdlet
    {
        /// <summary>
        /// <para type="description">Source directory</para>
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Source directory.")]
        [ValidateNotNullOrEmpty]
        public string SourceDirectoryPath { get; set; }

        /// <summary>
        /// <para type="description">Destination directory</para>
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Destination directory.")]
        [ValidateNotNullOrEmpty]
        public string DestinationDirectoryPath { get; set; }

        /// <summary>
        /// <para type="description">File mask</para>
        /// </summary>
        [Parameter(Mandatory = false, ParameterSetName = "Include", ValueFromPipelineByPropertyName = true, HelpMessage = "Include file mask.")]
        public string Include { get; set; }

        /// <summary>
        /// <para type="description">File mask</para>
        /// </summary>
        [Parameter(Mandatory = false, ParameterSetName = "Exclude", ValueFromPipelineByPropertyName = true, HelpMessage = "Exclude file mask.")]
        public string Exclude { get; set; }

        /// <summary>
        /// <para type="description">Recursive flag</para>
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "True if the copy operation should be performed for all subdirectories of the source directory, false if the subdirectories of the source directory should be excluded.")]
        [ValidateNotNullOrEmpty]
        public SwitchParameter Recursive;

		/// <summary>
		/// <para type="description">Progress percent</para>
		/// </summary>
		[Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "The amount of progress percent that should be reported for all files copied")]
		[ValidateNotNullOrEmpty]
		public int ProgressPercent;

        /// <summary>
        /// The parameter set decides the overload: an Include mask copies matching files, an
        /// Exclude mask copies the files that do not match.
        /// </summary>
        protected override void ProcessRecord()
        {
            switch (ParameterSetName)
            {
                case "Include":
                    // A missing Include mask becomes a match-all pattern, so both forms copy every
                    // file when no mask is given.
                    new FileSystemInstallationManager(this.InstallationManager).CopyFiles(SourceDirectoryPath, DestinationDirectoryPath, Include, true, Recursive, ProgressPercent);
                    break;
                case "Exclude":
                    new FileSystemInstallationManager(this.InstallationManager).CopyFiles(SourceDirectoryPath, DestinationDirectoryPath, Exclude, false, Recursive, ProgressPercent);
                    break;
                default:
                    // Reached only for a parameter set other than Include or Exclude; Include is
                    // the default set, so this branch copies every file.
                    new FileSystemInstallationManager(this.InstallationManager).CopyFiles(SourceDirectoryPath, DestinationDirectoryPath, Recursive, ProgressPercent);
                    break;
            }
        }
    }
}

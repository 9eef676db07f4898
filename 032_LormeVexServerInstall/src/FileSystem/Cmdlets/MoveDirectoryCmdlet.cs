/*
 * PowerShell cmdlet that moves a directory from a source path to a destination path. It does so by
 * handing both paths to FileSystemInstallationManager, which it builds around the current
 * installation manager.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    [Cmdlet(VerbsCommon.Move, "LormeVexDirectory", SupportsShouldProcess = true)]
	public class MoveDirectoryCmdlet : InstallationPSCmdlet
	{
        /// <summary>
        /// The directory to Move FROM.
        /// </summary>
        [ValidateNotNullOrEmpty()]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
		public string SourceDirectoryPath { get; set; }

        /// <summary>
        /// The directory to Move TO.
        /// </summary>
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
		[ValidateNotNullOrEmpty()]
		public string DestinationDirectoryPath { get; set; }

		protected override void ProcessRecord()
		{
            // Each pipeline record builds a fresh FileSystemInstallationManager around the same
            // InstallationManager, so any state shared between records must live there.
            new FileSystemInstallationManager(InstallationManager).MoveDirectory(SourceDirectoryPath, DestinationDirectoryPath);
		}
	}
}

/*
 * PowerShell cmdlet that creates a directory through FileSystemInstallationManager. It takes the
 * path as the first positional argument, as a pipeline string, or from a DirectoryPath property of
 * a pipeline object.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
    [Cmdlet(VerbsCommon.New, "LormeVexDirectory", SupportsShouldProcess = true)]
	public class NewDirectoryCmdlet : InstallationCmdlet
	{
		/// <summary>
		/// The directory to create.
		/// </summary>
		[Parameter(Mandatory = true, Position=0, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true)]
		[ValidateNotNullOrEmpty()]
		public string DirectoryPath { get; set; }

		protected override void ProcessRecord()
		{
			new FileSystemInstallationManager(InstallationManager).CreateDirectory(DirectoryPath);
		}
	}
}

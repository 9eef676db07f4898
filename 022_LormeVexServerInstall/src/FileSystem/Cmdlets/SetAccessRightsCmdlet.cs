using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.FileSystem.Cmdlets
{
	/// <summary>
	/// <para type="synopsis">Sets access rights for a file or directory.</para>
	/// <para type="description">Sets a file permission rule to grant access to the file or directory for the specified identity (a user or group such as DOMAIN\USER).</para>
	/// <para type="description">Can be thought of as an upgradable version of Set-Acl, which also handles backup and rollback.</para>
	/// <example>
	/// <para>Grants administrators rights to execute, write and delete files in the persistent cache directory and all associated subdirectories</para>
	/// <code>Set-LormeVexAccess '$(SiteDirectory)\cache\DatabaseCmsCache' Administrators '[CI][OI]XWD'</code>
	/// </example>
	/// </summary>
	[Cmdlet(VerbsCommon.Set, "LormeVexAccess", SupportsShouldProcess = true)]
	public class SetAccessRightsCmdlet : InstallationCmdlet
	{
		/// <summary>
		/// <para type="description">The path to the file or directory for which to set access rights.</para>
		/// </summary>
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the file or directory for which to set access rights.")]
		[ValidateNotNullOrEmpty]
		public string FileSystemPath { get; set; }

		/// <summary>
		/// <para type="description">The identifier, a user or group name, for which to grant access rights, ex "NT AUTHORITY\SYSTEM"</para>
		/// </summary>
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The identity of the user or group for which to set access rights.")]
		[ValidateNotNullOrEmpty]
		public string Identity { get; set; }

		/// <summary>
		/// <para type="description">A string expressing the rights (inheritance, propagation and access level) that should be granted as an access control entity (ACE)</para>
		/// <para type="description">Can either be a file system access level (RWXDM, each letter corresponding to read, write, execute, delete and modify) or full control using F, for example: RD</para>
		/// <para type="description">Optionally prefixed with advanced inheritance flags, for example: [CI][OI]RWXDM for container and object inherit with read, write, execute, delete and modify access level on the specified file system element.</para>
		/// </summary>
		[Parameter(Mandatory = true, ParameterSetName = "Grant", HelpMessage = "Grants access rights.", ValueFromPipelineByPropertyName=true)]
		[ValidateNotNullOrEmpty]
		public string Grant { get; set; }

		/// <summary>
		/// The identity and the grant string are validated before anything changes; an unknown
		/// account or a malformed grant throws.
		/// </summary>
		protected override void ProcessRecord() {
			new FileSystemInstallationManager(this.InstallationManager).SetAccessRights(FileSystemPath, Identity, Grant);
		}
	}
}

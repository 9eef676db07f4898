using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Common;
using System.Management.Automation;

namespace LormeVexServer.Install.Xml.Cmdlets
{
	/// <summary>
	/// Cmdlet to add an assembly redirect to a configuration file.
	/// </summary>
	[Cmdlet(VerbsCommon.Add, "AssemblyRedirect", SupportsShouldProcess = true)]
	public class AddAssemblyRedirectCmdlet : InstallationCmdlet
	{
		/// <summary>
		/// Gets or sets the path to the file containing the XML to be updated.
		/// </summary>
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage="Path to the file containing the XML.")]
		[ValidateNotNullOrEmpty]
		public string TargetFilePath
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the path to the assembly the redirect is created for.
		/// </summary>
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName=true, HelpMessage="XPath to the element that will be the parent of the inserted XML block. The element must exist or this command will fail.")]
		[ValidateNotNullOrEmpty]
		public string SourceAssemblyPath
		{
			get;
			set;
		}


		/// <summary>
		/// Process the request; add the assembly redirect to the specified XML file
		/// </summary>
		protected override void ProcessRecord()
		{
			XmlInstallationManager xmlMgr = new XmlInstallationManager((InstallationManager)this.InstallationManager);
			xmlMgr.AddAssemblyRedirect(TargetFilePath, SourceAssemblyPath);
		}
	}
}

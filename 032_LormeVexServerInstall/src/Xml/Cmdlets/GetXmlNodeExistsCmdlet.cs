using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
	/// <summary>
	/// Provides a cmdlet for testing whether an XML document contains a specified Xml node.
	/// </summary>
	[Cmdlet("Get", "LormeVexXmlNodeExists", SupportsShouldProcess = true)]
	public class GetXmlNodeExistsCmdlet : InstallationCmdlet
	{
		/// <summary>
		/// Gets or sets the path to the file that should be searched.
		/// </summary>
		[ValidateNotNullOrEmpty]
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the file that should be searched.")]
		public string TargetFilePath { get; set; }

		/// <summary>
		/// Gets or sets an XPath expression pointing to the node that should examined.
		/// </summary>
		[ValidateNotNullOrEmpty]
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "An XPath expression pointing to the node that should examined.")]
		public string NodeXPath { get; set; }

		/// <summary>
		/// Performs execution of the cmdlet.
		/// </summary>
		protected override void ProcessRecord()
		{
			// A fresh manager is created per record, so each piped file and XPath pair is checked
			// on its own.
			XmlInstallationManager xinsMgr = new XmlInstallationManager(this.InstallationManager);
			// Without Namespaces, null is passed rather than an empty table. The result is written
			// unenumerated, so the caller gets exactly what CheckExistsXmlNode returned.
			WriteObject(xinsMgr.CheckExistsXmlNode(this.TargetFilePath, this.NodeXPath, string.IsNullOrEmpty(this.Namespaces) ? null : XmlInstallationManager.GetNamespaceTableFromString(this.Namespaces)), false);
		}

		/// <summary>
		/// Gets or sets the semicolon separated list of namespace definitions to be used for the XPath query.
		/// </summary>
		[Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "A semicolon separated  string of [prefix]=[url] pairs that will be used to define a namespace table for the document.")]
		[ValidateNotNullOrEmpty]
		public string Namespaces { get; set; }
	}
}

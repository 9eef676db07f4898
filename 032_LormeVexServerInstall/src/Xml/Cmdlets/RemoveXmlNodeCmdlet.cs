using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    /// <summary>
    /// Provides a cmdlet for removing one or more nodes from an XML document.
    /// </summary>
    [Cmdlet("Remove", "LormeVexXmlNode", SupportsShouldProcess = true)]
    public class RemoveXmlNodeCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// Gets or sets the path to the file that should be modified.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the file that should be modified.")]
        [ValidateNotNullOrEmpty]
        public string TargetFilePath { get; set; }

        /// <summary>
        /// Gets or sets an XPath expression pointing to one or more nodes that should be removed.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "An XPath expression pointing to one or more nodes that should be removed.")]
        [ValidateNotNullOrEmpty]
        public string NodeXPath { get; set; }



        /// <summary>
        /// Gets or sets the semicolon separated list of namespace definitions to be used for the XPath query.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "A semicolon separated  string of [prefix]=[url] pairs that will be used to define a namespace table for the document.")]
        [ValidateNotNullOrEmpty]
        public string Namespaces { get; set; }

        /// <summary>
        /// Performs execution of the cmdlet.
        /// </summary>
        protected override void ProcessRecord()
        {
            // One manager per pipeline record, so several files or XPaths can be piped in.
            XmlInstallationManager xinsMgr = new XmlInstallationManager(this.InstallationManager);
            // Every node the XPath matches is removed, so a broad expression can remove more than
            // one node. Without Namespaces, null is passed and any namespace prefix in the XPath
            // must be resolvable some other way.
            xinsMgr.RemoveXmlNode(this.TargetFilePath, this.NodeXPath, string.IsNullOrEmpty(this.Namespaces) ? null : XmlInstallationManager.GetNamespaceTableFromString(this.Namespaces));
        }
    }
}

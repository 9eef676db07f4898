using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    /// <summary>
    /// Removes the node or nodes matching an XPath. Could be used to remove a single value in the appSettings section.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "LormeVexXmlNode", SupportsShouldProcess = true)]
    public class DeleteXmlNodeCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// Path to the file containing the XML.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, 
            ValueFromPipelineByPropertyName = true, 
            HelpMessage = "Path to the file containing the XML.")]
        public string TargetFilePath { get; set; }

        /// <summary>
        /// XPath to the node or nodes that should be deleted.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, 
            ValueFromPipelineByPropertyName = true, 
            HelpMessage = "XPath to the node or nodes that should be deleted.")]
        public string NodeXPath { get; set; }
        
        /// <summary>
        /// Processes a record.
        /// </summary>
        protected override void ProcessRecord()
        {
            // If the XPath matches an attribute, that attribute is removed from its owner element.
            // Any other matching node is removed from its parent.
            new XmlInstallationManager(InstallationManager).RemoveXmlNode(TargetFilePath, NodeXPath);
        }
    }
}

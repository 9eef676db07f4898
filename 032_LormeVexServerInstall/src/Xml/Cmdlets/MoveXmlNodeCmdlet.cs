/*
 * Defines a Move-LormeVexXmlNode cmdlet that, through XmlInstallationManager.MoveXmlNode, moves
 * the node selected by one XPath expression to the place selected by another in an XML file, with
 * an optional namespace table built from the Namespaces text.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    [Cmdlet(VerbsCommon.Move, "LormeVexXmlNode", SupportsShouldProcess = true)]
    public class MoveXmlNodeCmdlet : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the file that should be modified.")]
        [ValidateNotNullOrEmpty]
        public string TargetFilePath { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "An XPath expression pointing to a node that should be moved.")]
        [ValidateNotNullOrEmpty]
        public string SourceNodeXPath { get; set; }

        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "An XPath expression pointing to a the place where the source node should be moved")]
        public string DestinationNodeXPath { get; set; }

        /// <summary>
        /// Same semicolon-separated prefix=namespace format as in Add-LormeVexXmlAttribute;
        /// optional, but not empty when given.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "A semicolon separated  string of [prefix]=[url] pairs that will be used to define a namespace table for the document.")]
        public string Namespaces { get; set; }

        protected override void ProcessRecord()
        {
            // An omitted Namespaces is null, so MoveXmlNode gets a null table rather than an empty
            // one.
            new XmlInstallationManager(InstallationManager).MoveXmlNode(
                TargetFilePath,
                SourceNodeXPath,
                DestinationNodeXPath,
                string.IsNullOrEmpty(Namespaces) ? null : XmlInstallationManager.GetNamespaceTableFromString(Namespaces));
        }
    }
}

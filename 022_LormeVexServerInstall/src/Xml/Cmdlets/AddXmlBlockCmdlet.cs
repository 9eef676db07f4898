using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    /// <summary>
    /// Inserts an XML block below an element that matches a specified XPath. 
    /// If there is more than one element matching the XPath, the new block will be inserted into all of them.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "LormeVexXmlBlock", SupportsShouldProcess = true)]
    public class AddXmlBlockCmdlet : InstallationCmdlet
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
        /// XPath to the element that will be the parent of the inserted XML block. The element must exist or this command will fail.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, 
            ValueFromPipelineByPropertyName = true, 
            HelpMessage = "XPath to the element that will be the parent of the inserted XML block. The element must exist or this command will fail.")]
        public string ElementXPath { get; set; }

        /// <summary>
        /// The Xml block that should be inserted below the element passed in the ElementXPath parameter.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, 
            ValueFromPipelineByPropertyName = true, 
            HelpMessage = "The Xml block that should be inserted below the element passed in the ElementXPath parameter.")]
        public string XmlBlock { get; set; }
        
        /// <summary>
        /// Processes a record
        /// </summary>
        protected override void ProcessRecord()
        {
            // The block is parsed as a standalone document before any installer runs, so malformed
            // XML fails here and the target file is left untouched. It is merged into every
            // element that matches the XPath.
            new XmlInstallationManager(InstallationManager).AddXmlBlock(TargetFilePath, ElementXPath, XmlBlock);
        }
    }
}

using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    /// <summary>
    /// Returns True or False depending on if the node matching the specified XPath exists.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "LormeVexXmlNodeExists", SupportsShouldProcess = true)]
    public class GetXmlNodeExistsCmdlet : InstallationCmdlet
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
        /// XPath to the node that should be checked.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, 
            ValueFromPipelineByPropertyName = true,
            HelpMessage = "XPath to the node that should be checked.")]
        public string NodeXPath { get; set; }
        
        /// <summary>
        /// Processes the cmdlet
        /// </summary>
        protected override void ProcessRecord()
        {
            // This only reads the file. It makes no backup, uses no installer and writes nothing.
            // The lormevex prefix can be used in the XPath.
            WriteObject(new XmlInstallationManager(InstallationManager).CheckExistsXmlNode(TargetFilePath, NodeXPath));
        }
    }
}

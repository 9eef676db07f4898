/*
 * Rename-LormeVexXmlNode cmdlet. It renames every element matched by an XPath in the target file,
 * using the XmlInstallationManager that the base class builds with the Condition parameter.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Xml.Installers;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    [Cmdlet(VerbsCommon.Rename, "LormeVexXmlNode", SupportsShouldProcess = true)]
    public class RenameXmlNodeCmdlet : XmlInstallationCmdlet
    {
        #region Parameters
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "An XPath expression pointing to one or more elements that need to be renamed. At least one element must exist or this command will fail.")]
        [ValidateNotNullOrEmpty()]
        public string ElementXPath { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "A string with a new element name")]
        [ValidateNotNullOrEmpty()]
        public string NewName { get; set; }
       
        #endregion

        protected override void ProcessRecord(XmlInstallationManager xmlInstallationManager)
        {
            // A null or empty Namespaces string passes a null table; otherwise it is parsed into
            // prefix-to-URL pairs so that prefixes in ElementXPath can be resolved.
            xmlInstallationManager.RenameXmlNode(TargetFilePath, ElementXPath, NewName, string.IsNullOrEmpty(Namespaces)? null : XmlInstallationManager.GetNamespaceTableFromString(Namespaces));
        }
    }
}

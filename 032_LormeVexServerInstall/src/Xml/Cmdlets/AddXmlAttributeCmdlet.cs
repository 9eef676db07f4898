/*
 * Defines an Add-LormeVexXmlAttribute cmdlet that, through XmlInstallationManager.AddXmlAttribute,
 * adds an attribute with the given name and value to the elements an XPath expression selects in
 * an XML file, with an optional namespace table built from the Namespaces text.
 */
using System.Management.Automation;
using System.Xml;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    [Cmdlet(VerbsCommon.Add, "LormeVexXmlAttribute", SupportsShouldProcess = true)]
    public class AddXmlAttributeCmdlet : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage="The path to the file that should be modified.")]
        [ValidateNotNullOrEmpty]
        public string TargetFilePath { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "An XPath expression pointing to one or more elements where the new attribute should be added.")]
        [ValidateNotNullOrEmpty]
        public string ElementXPath { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The name of the attribute.")]
        [ValidateNotNullOrEmpty]
        public string AttributeName { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The value of the attribute.")]
        [ValidateNotNullOrEmpty]
        public string AttributeValue { get; set; }

        /// <summary>
        /// Optional, but when given it cannot be empty; the text is semicolon-separated
        /// prefix=namespace pairs such as a=&lt;uri&gt;;b=&lt;uri&gt;.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "A semicolon separated  string of [prefix]=[url] pairs that will be used to define a namespace table for the document.")]
        public string Namespaces { get; set; }

        protected override void ProcessRecord()
        {
            // When Namespaces is omitted it is null, so null is passed instead of a table and
            // GetNamespaceTableFromString is not called.
            new XmlInstallationManager(InstallationManager).AddXmlAttribute(
                TargetFilePath,
                ElementXPath,
                AttributeName,
                AttributeValue,
                string.IsNullOrEmpty(Namespaces) ? null: XmlInstallationManager.GetNamespaceTableFromString(Namespaces));
        }
    }
}

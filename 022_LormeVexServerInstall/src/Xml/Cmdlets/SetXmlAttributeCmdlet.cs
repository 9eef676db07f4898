using System;
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Xml.Installers;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    /// <summary>
    /// Sets a new value for an XML attribute on all nodes found by an XPath, overwriting any previous value.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "LormeVexXmlAttribute", SupportsShouldProcess = true)]
    public class SetXmlAttributeCmdlet : InstallationCmdlet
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
        /// XPath to the element containing the attribute which value should be set.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, 
            HelpMessage = "XPath to the element containing the attribute which value should be set.")]
        public string ElementXPath { get; set; }

        /// <summary>
        /// Attribute name.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, 
            ValueFromPipelineByPropertyName = true, 
            HelpMessage = "Attribute name.")]
        public string AttributeName { get; set; }

        /// <summary>
        /// New value for the attribute.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, 
            ValueFromPipelineByPropertyName = true, 
            HelpMessage = "Attribute value.")]
        public string AttributeValue { get; set; }
        
        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Unlike Add-LormeVexXmlAttribute, this overwrites an existing value. It also creates the
            // attribute where it is missing.
            new XmlInstallationManager(InstallationManager).SetXmlAttribute(TargetFilePath, ElementXPath, 
                AttributeName, AttributeValue);
        }
    }
}

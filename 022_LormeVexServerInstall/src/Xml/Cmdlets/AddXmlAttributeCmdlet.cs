using System;
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    /// <summary>
    /// Sets an XML attribute on all elements matching an XPath. If the attribute already exists, this cmdlet won't change it.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "LormeVexXmlAttribute", SupportsShouldProcess = true)]
    public class AddXmlAttributeCmdlet : InstallationCmdlet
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
        /// XPath to the element to which the attribute should be added.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, 
            ValueFromPipelineByPropertyName = true, 
            HelpMessage = "XPath to the element to which the attribute should be added.")]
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
        /// Processes a record.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Each record builds its own manager and installer, so every pipeline input loads,
            // changes and saves the file separately. Elements that already carry the attribute
            // keep their value, and if no element matches the XPath, nothing is written.
            new XmlInstallationManager(InstallationManager).AddXmlAttribute(TargetFilePath, ElementXPath, 
                AttributeName, AttributeValue);
        }
    }
}

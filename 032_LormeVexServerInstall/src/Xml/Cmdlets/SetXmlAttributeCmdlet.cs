using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    /// <summary>
    /// Provides a cmdlet for setting an attribute on one or more elements of an XML document.
    /// </summary>
    [Cmdlet("Set", "LormeVexXmlAttribute", SupportsShouldProcess = true)]
    public class SetXmlAttributeCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// Gets or sets the path to the file that should be modified.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the file that should be modified.")]
        [ValidateNotNullOrEmpty]
        public string TargetFilePath { get; set; }

        /// <summary>
        /// Gets or sets an XPath expression pointing to one or more elements where the new attribute should be added.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "An XPath expression pointing to one or more elements where the new attribute should be added.")]
        public string ElementXPath { get; set; }

        /// <summary>
        /// Gets or sets the name of the attribute.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The name of the attribute.")]
        public string AttributeName { get; set; }

        /// <summary>
        /// Gets or sets the new value of the attribute.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The value of the attribute.")]
        [ValidateNotNullOrEmpty]
        public string AttributeValue { get; set; }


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
            // One manager per pipeline record, so each piped target file is handled in its own
            // call.
            XmlInstallationManager xinsMgr = new XmlInstallationManager(this.InstallationManager);
            // The attribute is set on every element the XPath matches. Both name and value are
            // validated as non-empty before this call is reached. Namespaces is optional; when it
            // is absent, null is passed instead of a parsed table.
            xinsMgr.SetXmlAttribute(
                this.TargetFilePath,
                this.ElementXPath,
                this.AttributeName,
                this.AttributeValue,
                string.IsNullOrEmpty(this.Namespaces) ? null : XmlInstallationManager.GetNamespaceTableFromString(this.Namespaces));
        }
    }
}

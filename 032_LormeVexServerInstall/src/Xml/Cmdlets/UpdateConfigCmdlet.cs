using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    /// <summary>
    /// Provides a cmdlet for installing an update configuration file.
    /// </summary>
    /// 
    [Cmdlet("Update", "LormeVexXmlFile", SupportsShouldProcess = true)]
    public class UpdateConfigCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// Gets or sets the path to the file that should be updated.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the file that should be modified.")]
        public string TargetFilePath { get; set; }

        /// <summary>
        /// Gets or sets the path to the update configuration file that should be applied to the target file.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the file containing the modifications.")]
        public string ModificationFilePath { get; set; }


        /// <summary>
        /// Gets or sets the semicolon separated list of namespace definitions to be used for the XPath query.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "A semicolon separated  string of [prefix]=[url] pairs that will be used to define a namespace table for the document.")]
        [ValidateNotNullOrEmpty]
        public string Namespaces { get; set; }

        /// <summary>
        /// Value to replace in the target xml
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Replace text in the memory from the modification file while updating target file")]
        public string Replaces { get; set; }

        /// <summary>
        /// Whether all namespaces in the update file should be added automatically
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Adds namespace for all namespaces in the updatefile automataclly")]
        public SwitchParameter AutoAddNamespaces { get; set; }

        /// <summary>
        /// Performs execution of the cmdlet.
        /// </summary>
        protected override void ProcessRecord()
        {
            // One manager per pipeline record, so each piped target and modification pair is
            // applied separately.
            XmlInstallationManager xinsMgr = new XmlInstallationManager(this.InstallationManager);
            // Replaces is parsed with the same semicolon-separated key=value parser as Namespaces,
            // so it must use the same pair format. An empty or absent value passes null, not an
            // empty table. AutoAddNamespaces is passed as a plain bool.
            xinsMgr.UpdateXml(
                this.TargetFilePath,
                this.ModificationFilePath,
                string.IsNullOrEmpty(this.Namespaces) ? null : XmlInstallationManager.GetNamespaceTableFromString(this.Namespaces),
                string.IsNullOrEmpty(this.Replaces) ? null : XmlInstallationManager.GetNamespaceTableFromString(this.Replaces),
                this.AutoAddNamespaces.IsPresent);
        }

    }
}

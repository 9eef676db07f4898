using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Xml.Installers;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    /// <summary>
    /// Updates an XML file based on instructions in another XML files.
    /// </summary>
    /// <example>
    ///     <code>
    ///         Update-LormeVexXmlFile -TargetFilePath ".\Web.config" -ModificationFilePath ".\web.config.add.xml"
    ///     </code>
    /// </example>
    [Cmdlet(VerbsData.Update, "LormeVexXmlFile", SupportsShouldProcess = true)]
    public class UpdateConfigCmdlet : InstallationCmdlet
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
        /// Path to the file containing the modification instructions.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, 
            ValueFromPipelineByPropertyName = true, 
            HelpMessage = "Path to the file containing the modification instructions.")]
        public string ModificationFilePath { get; set; }
        
        /// <summary>
        /// Processes a record.
        /// </summary>
        protected override void ProcessRecord()
        {
            // One backup is taken for the whole batch. The instructions are then applied in
            // document order as sub-installers, so a later instruction sees the changes made by
            // earlier ones.
            new XmlInstallationManager(InstallationManager).UpdateXml(TargetFilePath, ModificationFilePath);
        }
    }
}

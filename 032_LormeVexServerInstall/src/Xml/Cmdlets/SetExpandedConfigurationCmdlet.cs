using System.Management.Automation;
using System.Xml;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    /// <summary>
    /// Provides a cmdlet for saving an expanded configuration document back to its configuration file.
    /// </summary>
    [Cmdlet("Set", "LormeVexExpandedConfiguration", SupportsShouldProcess = true)]
    public class SetExpandedConfigurationCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// Gets or sets the path to the configuration file that should be written.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the file that should be searched.", Position = 0)]
        public string ConfigurationFilePath { get; set; }

        /// <summary>
        /// Gets or sets the expanded configuration document that should be saved.
        /// </summary>
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the file that should be searched.", Position = 1, ValueFromPipeline = true)]
        public XmlDocument XmlDocument { get; set; }

        /// <summary>
        /// Performs execution of the cmdlet.
        /// </summary>
        protected override void ProcessRecord()
        {
            // The manager wraps the installation manager inherited from InstallationCmdlet, so a
            // new one is built for each pipeline record.
            XmlInstallationManager xinsMgr = new XmlInstallationManager(InstallationManager);
            // The document is written back through the manager, which also handles any split-out
            // configSource sections of the file.
            xinsMgr.SaveExpandedConfiguration(ConfigurationFilePath, XmlDocument);
            
        }



    }
}

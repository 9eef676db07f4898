using System.Management.Automation;
using System.Xml;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    /// <summary>
    /// Provides a cmdlet for loading a configuration file as an expanded configuration document.
    /// </summary>
    [Cmdlet("Get", "LormeVexExpandedConfiguration", SupportsShouldProcess = true)]
    public class GetExpandedConfigurationCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// Gets or sets the configuration to load
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Path of the configuration file to load", Position = 0)]
        [ValidateNotNullOrEmpty]
        public string ConfigurationFilePath { get; set; }

        /// <summary>
        /// Performs execution of the cmdlet.
        /// </summary>
        protected override void ProcessRecord()
        {
            // A new manager is created per record, so each configuration path piped in is loaded
            // independently.
            XmlInstallationManager xinsMgr = new XmlInstallationManager(InstallationManager);
            XmlDocument xdoc = xinsMgr.LoadExpandedConfiguration(ConfigurationFilePath);
            // The document is written as a single object so it can be edited and piped to
            // Set-LormeVexExpandedConfiguration.
            WriteObject(xdoc);

        }



    }
}

using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install.UI.Cmdlets
{
    /// <summary>
    /// Stops the specified site on the web server.
    /// </summary>
    /// <example>
    /// 1. The following example stops the site named MySite.
    ///     <code>PS C:\> Unload-LormeVexSite -SiteName "MySite"</code>
    /// </example>
    
    [CmdletAttribute(VerbsData.Unload, "LormeVexSite", SupportsShouldProcess = true)]
    public class StopSiteCmdlet : InstallationCmdlet
    {
        #region Parameters
        /// <summary>
        /// <para>
        /// Specifies the parameter that takes the specified SiteName and stops it.
        /// </para>
        /// </summary>
        [ValidateNotNullOrEmpty()]
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The name of the site to operate on.")]
        public string SiteName { get; set; }
        #endregion

        protected override void ProcessRecord()
        {
            // The stop is carried out through WebAppInstallationManager. This cmdlet only passes
            // the site name on.
            new WebAppInstallationManager(InstallationManager).StopSite(SiteName);
        }
    }
}

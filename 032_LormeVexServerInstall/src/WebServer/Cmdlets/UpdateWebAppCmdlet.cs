/*
 * Set-LormeVexWebApp cmdlet. It passes the site name, application name and pool name of each
 * record to WebAppInstallationManager.UpdateWebApp.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.WebServer.Cmdlets
{
    /// <summary>
    /// Updates virtual directory settings for a web application
    /// </summary>
    /// <example>
    /// Set-LormeVexWebApp -SiteName mysite -ApplicationName myapp -AppPoolName myapppool 
    /// </example>
    [Cmdlet(VerbsCommon.Set, "LormeVexWebApp", SupportsShouldProcess = true),]
    public class UpdateWebAppCmdlet : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty()]
        public string SiteName { get; set; }

        /// <summary>
        /// ApplicationName and AppPoolName are optional and reach UpdateWebApp as null when
        /// omitted; only SiteName is checked here for null or empty.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string ApplicationName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string AppPoolName { get; set; }

        protected override void ProcessRecord()
        {
            var webInstaller = new WebAppInstallationManager(InstallationManager);
            webInstaller.UpdateWebApp(SiteName, ApplicationName, AppPoolName);
        }
    }
}

/*
 * Implements Get-LormeVexWebApp, which writes to the pipeline whatever
 * IIS.Instance.GetWebApplication returns for the given site and optional application name.
 */
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using System.Management.Automation;


namespace LormeVexServer.Install.WebServer.Cmdlets
{
    /// <summary>
    /// Cmdlet to get a web application that's part of a site
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "LormeVexWebApp", SupportsShouldProcess = true)]
    public class GetWebAppCmdlet : InstallationCmdlet
    {
        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory=true, ValueFromPipelineByPropertyName=true, HelpMessage="The name of the site to get")]
        public string SiteName { get; set; }

        /// <summary>
        /// Passed on unchanged, and null when omitted.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "The name of the application within the site to get. If this is not supplied then the root application is used.")]
        public string ApplicationName { get; set; }

        protected override void ProcessRecord()
        {
            // One object is written for each input record, so site names piped into the cmdlet
            // each get their own lookup.
            this.WriteObject(IIS.Instance.GetWebApplication(SiteName, ApplicationName));
        }
    }
}

/*
 * Defines a New-LormeVexWebApp cmdlet that turns the Bindings text into SiteBinding objects and,
 * once ShouldProcess agrees, hands them with the other parameters to
 * WebAppInstallationManager.CreateWebApp, which picks the IIS 6 or IIS 7 installer from the IIS
 * version.
 */
using LormeVexServer.Install.WebServer;
using System.Management.Automation;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using System.Collections.Generic;

namespace LormeVexServer.Install.WebServer.Cmdlets
{
    [Cmdlet(VerbsCommon.New, "LormeVexWebApp", SupportsShouldProcess = true)]
    public class NewWebAppCmdlet : InstallationCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string SiteName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string ApplicationName { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName=true)]
        [ValidateNotNullOrEmpty]
        public string SitePath { get; set; }

        [Parameter(ValueFromPipelineByPropertyName=true)]
        public string AppPoolName { get; set; }
        
        /// <summary>
        /// Pipe-separated binding strings, each protocol:host:port followed by optional
        /// colon-separated switches; for example http:*:80|https:*:443 yields two bindings.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string Bindings { get; set; }

        /// <summary>
        /// Only used on IIS 5 and 6; CreateWebApp does not pass it on for IIS 7.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter ExcludeWildcardMapping { get; set; }

        /// <summary>
        /// Creates a new IIS web application
        /// </summary>
        protected override void ProcessRecord()
        {
            List<SiteBinding> bindingList = new List<SiteBinding>();
            // Parsing happens before ShouldProcess, so a malformed entry, with fewer than three
            // fields or a non-numeric port, throws even under -WhatIf.
            bindingList.ParseAdd(Bindings);
            if (!ShouldProcess(SiteName, "Create web application"))
                return;

            
            new WebAppInstallationManager(InstallationManager).CreateWebApp(
                SiteName,
                ApplicationName,
                SitePath,
                AppPoolName,
                bindingList,
                ExcludeWildcardMapping);
        }
    }
}

/*
 * Implements Remove-LormeVexWebApp, which confirms the target and then passes the site, the
 * optional application name and the pool switch to WebAppInstallationManager.RemoveWebApp.
 */
using System.Collections.Generic;
using System.Linq;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using System.Management.Automation;


namespace LormeVexServer.Install.WebServer.Cmdlets
{
	[Cmdlet(VerbsCommon.Remove, "LormeVexWebApp", SupportsShouldProcess = true)]
	public class RemoveWebAppCmdlet : InstallationCmdlet
	{
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The name of the site to operate on. If an application name is not supplied then the whole site will be removed")]
		[ValidateNotNullOrEmpty]
		public string SiteName
		{
			get;
			set;
		}

		[Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "The name of the application to remove from the site. If this is supplied then the application will be removed from the site and the site will remain.")]
		public string ApplicationName
		{
			get;
			set;
		}

		[Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "Remove the application pool used by the application. This will only occur if this application being deleted is the only one using the application pool.")]
		public SwitchParameter TryRemoveAppPool
		{
			get;
			set;
		}


		protected override void ProcessRecord()
		{
			// The target shown for -WhatIf and -Confirm is the site alone, or "site/application"
			// such as "Default Web Site/shop" when an application name is given.
			if (!ShouldProcess(string.IsNullOrEmpty(ApplicationName) ? SiteName : SiteName + "/" + ApplicationName))
			{
				return;
			}
			// The cast needs the inherited InstallationManager to be the concrete
			// InstallationManager type.
			WebAppInstallationManager webAppMgr = new WebAppInstallationManager((InstallationManager)this.InstallationManager);
			// TryRemoveAppPool is passed as false when the switch is omitted.
			webAppMgr.RemoveWebApp(SiteName, ApplicationName, TryRemoveAppPool.ToBool());
		}
	}
}

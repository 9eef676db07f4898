using System.Collections.Generic;
using System.Management.Automation;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.Common.Installers;
using Microsoft.Web.Administration;

namespace LormeVexServer.Install.WebServer.Cmdlets
{
    /// <summary>
    /// Creates a new Web application.
    /// </summary>
    [Cmdlet(VerbsCommon.New,"LormeVexWebApp", SupportsShouldProcess=true)]
    public class NewWebAppCmdlet : InstallationCmdlet
    {
        /// <summary>
        /// The name of the site to create/use.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName=true, HelpMessage="The name of the site to create")]
        [ValidateNotNullOrEmpty]
        public string SiteName{ get; set; }
        
        /// <summary>
        /// The name of the application to create.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName=true, HelpMessage="The name of the application to create in the site. If this is not supplied then the root application is used.")]
        public string ApplicationName{ get; set; }
        
		/// <summary>
		/// The path to the WebApp files that should be published to the IIS web site directory
		/// 
		/// The WebApp files should exist in the installation package.
		/// </summary>
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the WebApp files")]
        [ValidateNotNullOrEmpty]
        public string SitePath { get; set; }

		/// <summary>
		/// An IIS application pool that should hold the web application.
		/// </summary>
		/// <remarks>If there already exists an application pool named this the application is created in the existing pool, otherwise a new pool is created.
		/// If this is null or empty string then the default application pool is used</remarks>
		[Parameter(ValueFromPipelineByPropertyName=true, HelpMessage="The name of the application pool to create the site in.\nIf this is null or empty string the default application pool will be used.If the application pool specified does not exist it will be created\n")]
		public string AppPoolName { get; set; }

		/// <summary>
		/// A | separated list of bindings of the site
		/// </summary>
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "This string should be in the format protocol:host:port, e.g. http:localhost:80\nMore than one binding can be passed by using the | pipe character as a seperator, e.g. http:*:80|http:203.0.113.6:4000")]
        [ValidateNotNullOrEmpty]
        public string Bindings
		{ get; set; }

		/// <summary>
		/// Perform the installation
		/// </summary>
		protected override void ProcessRecord()
		{
			// The bindings text is "protocol:host:port[:default][:ui]" joined by '|'. An empty
			// segment, as in "a||b", is skipped.
			List<SiteBinding> bindingObjects = new List<SiteBinding>();
			SiteBindingListExtentions.ParseAdd(bindingObjects, Bindings);
			if (!ShouldProcess(SiteName, "Create web application"))
				return;
			WebAppInstallationManager docs = new WebAppInstallationManager(this.InstallationManager);
			docs.CreateWebApp(SiteName, ApplicationName, SitePath, AppPoolName, bindingObjects);
        }
    }
}

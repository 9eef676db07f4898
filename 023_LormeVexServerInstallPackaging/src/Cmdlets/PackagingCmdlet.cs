/*
 * Base class for the add-on cmdlets. Every derived cmdlet requires -ApplicationPath, and
 * BeginProcessing loads the packaging implementation from there, or from -ApiPath, and then
 * resolves the commands object.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Packaging.CmdAPI;
using StructureMap;

namespace LormeVexServer.Install.Packaging.Cmdlets
{
    public abstract class PackagingCmdLet : InstallationPSCmdlet
    {
        #region Properties

        protected IPackagingCommands Commands { get; set; }

        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, HelpMessage = "A path to the web application folder.")]
        public string ApplicationPath { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "A path to the packaging system implementation assemblies and its dependencies.")]
        public string ApiPath { get; set; }

        #endregion

        #region Methods

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            // This must run before GetInstance, because this call registers the IPackagingCommands
            // types in the container.
            PackagingApiHelper.LoadImplementation(ApplicationPath, ApiPath);
            Commands = ObjectFactory.GetInstance<IPackagingCommands>();
        }

        #endregion
    }
}

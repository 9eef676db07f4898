using System;
using System.Collections;
using System.Configuration.Install;
using LormeVexServer.Install.Common.AppDomains;

namespace LormeVexServer.Framework.Install.Common
{
    /// <summary>
    /// Base of the framework's installation actions that run inside the application domain of a
    /// site, so the framework reads the site's web.config and assemblies. They are created there by
    /// <see cref="RunInAppDomainInstaller.CreateAndAddInstaller{T}"/>, and the caller holds a proxy
    /// to them.
    /// </summary>
    public abstract class FrameworkInstallerBase : Installer
    {
        /// <summary>
        /// Reports progress to the installation manager of the installer's own domain. It is
        /// created there and set through the proxy before the installation runs.
        /// </summary>
        public CrossDomainProgressWrapper ProgressWrapper { get; set; }

        /// <summary>
        /// Does the work of the action.
        /// </summary>
        public virtual void Install()
        {
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            Install();
        }

        /// <summary>
        /// The action lives as long as its AppDomain, so it can be read after the installation.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}

using System;
using System.Collections;
using System.Configuration.Install;
using LormeVexServer.Core;
using LormeVexServer.Install.Common.AppDomains;

namespace LormeVexServer.Install.CMS.Common
{
    /// <summary>
    /// Base of the installers that run CMS code inside the application domain of a site. They are
    /// created there by <see cref="RunInAppDomainInstaller.CreateAndAddInstaller{T}"/>, so the CMS
    /// reads the site's web.config and assemblies, and the caller holds a proxy to them.
    /// </summary>
    public abstract class LormeVexServerCMSWrapper : Installer
    {
        /// <summary>
        /// Reports progress to the installation manager of the installer's own domain. It is
        /// created there and set through the proxy before the installation runs.
        /// </summary>
        public CrossDomainProgressWrapper ProgressWrapper { get; set; }

        /// <summary>
        /// True once the wrapper is initialized for a site, until it is disposed.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Sets up the CMS of this domain for the site in destinationDirectory at the virtual path
        /// virtualDirectory.
        /// </summary>
        public void Initialize(string destinationDirectory, string virtualDirectory)
        {
            // Where the CMS looks for the site's files and its virtual root.
            AppDomain.CurrentDomain.SetData(".appPath", destinationDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", virtualDirectory);
            Initialized = true;
        }

        /// <summary>
        /// Does the work of the installer. The base initializes the wrapper for the site the domain
        /// was made for, unless that was done already.
        /// </summary>
        public virtual void Install()
        {
            if (!Initialized)
            {
                Initialize((string)AppDomain.CurrentDomain.GetData(".appPath"), (string)AppDomain.CurrentDomain.GetData(".appVPath"));
            }
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            Install();
        }

        /// <summary>
        /// Deletes a page of the site and the pages below it.
        /// </summary>
        public void Delete(PageReference pageLink)
        {
            DataFactory.Instance.Delete(pageLink, true);
        }

        protected override void Dispose(bool disposing)
        {
            Initialized = false;
            base.Dispose(disposing);
        }

        /// <summary>
        /// The wrapper lives as long as its AppDomain, so results can be read after the
        /// installation.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}

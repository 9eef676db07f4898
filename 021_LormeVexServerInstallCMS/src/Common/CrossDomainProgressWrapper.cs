using System;

namespace LormeVexServer.Install.Common.AppDomains
{
    /// <summary>
    /// A MarshalByRefObject class used to report progress from one AppDomain to another
    /// </summary>
    public class CrossDomainProgressWrapper : MarshalByRefObject, IProgressReporter
    {
        /// <summary>
        /// Calls on this field run in the domain where the wrapper was created. Other domains reach
        /// it through a proxy because the class derives from MarshalByRefObject.
        /// </summary>
        private InstallationManager _installationManager;

        public CrossDomainProgressWrapper(InstallationManager installationManager)
        {
            //This object must be created in the base domain
            _installationManager = installationManager;
        }
        
        /// <summary>
        /// Forwards to the installation manager so progress raised inside the web domain appears in
        /// the installer's own report.
        /// </summary>
        public void WriteProgress(Exception ex, string message)
        {
            _installationManager.WriteProgress(ex, message);
        }

        public void WriteProgress(ProgressType type, string message)
        {
            _installationManager.WriteProgress(type, message);
        }

        public void AddProgressPercentComplete(int percent)
        {
            _installationManager.AddProgressPercentComplete(percent);
        }

        /// <summary>
        /// The wrapper lives as long as its AppDomain, since the installers of the other domain
        /// may call it later than a remoting lease would last.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}

using System.Management.Automation;

namespace LormeVexServer.Install.Common.Cmdlets
{
    /// <summary>
    /// Base class of the installation cmdlets that need the PowerShell session, such as parameter
    /// sets. It shares the installation manager and the progress output of <see cref="InstallationCmdlet"/>.
    /// </summary>
    public abstract class InstallationPSCmdlet : PSCmdlet
    {
        /// <summary>
        /// Gets the installation manager shared by all installation cmdlets of this AppDomain.
        /// </summary>
        protected InstallationManager InstallationManager
        {
            get { return InstallationCmdlet.SharedInstallationManager; }
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            InstallationCmdlet.AttachProgress(this);
        }

        protected override void EndProcessing()
        {
            InstallationCmdlet.DetachProgress(this);
            base.EndProcessing();
        }

        protected override void StopProcessing()
        {
            InstallationCmdlet.DetachProgress(this);
            base.StopProcessing();
        }
    }
}

using System.Management.Automation;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install.Common.Cmdlets
{
    /// <summary>
    /// Base class of the installation cmdlets.
    /// </summary>
    /// <remarks>
    /// All cmdlets run in one AppDomain share one <see cref="InstallationManager"/>, so a bulk
    /// installation begun by one cmdlet is seen by the next. While a cmdlet runs, the messages and
    /// the progress of the manager are written to it.
    /// </remarks>
    public abstract class InstallationCmdlet : Cmdlet
    {
        private static readonly object _syncRoot = new object();
        private static InstallationManager _sharedInstallationManager;
        private static Cmdlet _progressCmdlet;
        private static CmdletProgressHelper _progressHelper;

        /// <summary>
        /// Gets the installation manager shared by all installation cmdlets of this AppDomain.
        /// </summary>
        protected InstallationManager InstallationManager
        {
            get { return SharedInstallationManager; }
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            AttachProgress(this);
        }

        protected override void EndProcessing()
        {
            DetachProgress(this);
            base.EndProcessing();
        }

        protected override void StopProcessing()
        {
            DetachProgress(this);
            base.StopProcessing();
        }

        /// <summary>
        /// Gets the installation manager of this AppDomain, created on first use.
        /// </summary>
        internal static InstallationManager SharedInstallationManager
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_sharedInstallationManager == null)
                    {
                        _sharedInstallationManager = LormeVexServer.Install.InstallationManager.Create();
                    }
                    return _sharedInstallationManager;
                }
            }
        }

        /// <summary>
        /// Writes the progress of the shared manager to the cmdlet. Only the cmdlet started last
        /// gets it, so no message is written twice, and a cmdlet that failed before its
        /// EndProcessing is let go here.
        /// </summary>
        internal static void AttachProgress(Cmdlet cmdlet)
        {
            lock (_syncRoot)
            {
                if (_progressHelper != null)
                {
                    _progressHelper.DetachEvents();
                }
                _progressHelper = new CmdletProgressHelper(cmdlet, SharedInstallationManager);
                _progressCmdlet = cmdlet;
            }
        }

        /// <summary>
        /// Stops writing the progress of the shared manager to the cmdlet, if it still gets it.
        /// </summary>
        internal static void DetachProgress(Cmdlet cmdlet)
        {
            lock (_syncRoot)
            {
                if (_progressHelper != null && _progressCmdlet == cmdlet)
                {
                    _progressHelper.DetachEvents();
                    _progressHelper = null;
                    _progressCmdlet = null;
                }
            }
        }
    }
}

/*
 * Forwards InstallationManager progress events to a PowerShell cmdlet's output streams. Messages
 * go to the warning, debug or verbose stream depending on their type, and status updates become
 * progress records. The constructor subscribes to both events, and DetachEvents removes the
 * handlers so the manager stops calling into this cmdlet.
 */
using System.Management.Automation;

namespace LormeVexServer.Install.UI
{
    /// <summary>
    /// Helper class to redirect progress output from the installer to cmdlet outputs
    /// </summary>
    internal class CmdletProgressHelper
    {
        private Cmdlet _cmdlet;
        private InstallationManager _installationManager;

        internal CmdletProgressHelper(Cmdlet cmdlet, InstallationManager installationManager)
        {
            _cmdlet = cmdlet;
            _installationManager = installationManager;

            _installationManager.ProgressWritten += new System.EventHandler<ProgressEventArgs>(Progress_Updated);
            _installationManager.ProgressStatusUpdated += new System.EventHandler<ProgressStatusEventArgs>(Progress_StatusUpdated);
        }

        internal void DetachEvents()
        {
            // Removing a newly built delegate works because delegates for the same method on the
            // same object compare equal.
            _installationManager.ProgressWritten -= new System.EventHandler<ProgressEventArgs>(Progress_Updated);
            _installationManager.ProgressStatusUpdated -= new System.EventHandler<ProgressStatusEventArgs>(Progress_StatusUpdated);
        }

        private void Progress_Updated(object sender, ProgressEventArgs e)
        {
            switch (e.Type)
            {
                case ProgressType.Warning:
                    _cmdlet.WriteWarning(e.Message);
                    break;
                // Errors go to the warning stream, writing the message and then the exception's
                // message, each only if present.
                case ProgressType.Error:
                    if (!string.IsNullOrEmpty(e.Message))
                    {
                        _cmdlet.WriteWarning(e.Message);
                    }

                    if (e.Exception != null)
                    {
                        _cmdlet.WriteWarning(e.Exception.Message);
                    }
                    break;
                case ProgressType.Debug:
                    _cmdlet.WriteDebug(e.Message);
                    break;
                case ProgressType.Verbose:
                    _cmdlet.WriteVerbose(e.Message);
                    break;
            }
        }

        private void Progress_StatusUpdated(object sender, ProgressStatusEventArgs e)
        {
            // Activity ID 1 is used for every update, so PowerShell shows a single progress bar
            // that is refreshed in place.
            ProgressRecord record = new ProgressRecord(1, e.Activity, e.Status);
            record.PercentComplete = e.PercentComplete;
            _cmdlet.WriteProgress(record);
        }
    }
}

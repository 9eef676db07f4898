/*
 * Forwards an InstallationManager's progress events to a PowerShell cmdlet's output streams. The
 * constructor subscribes; each message is routed by its type to the warning, debug or verbose
 * stream, and each status update becomes a progress record. DetachEvents should be called when the
 * cmdlet is done, or the manager keeps a reference to this helper and keeps writing to that
 * cmdlet. If the pipeline has stopped, warnings and verbose messages fall back to Trace, and debug
 * messages are dropped.
 */
using System;
using System.Management.Automation;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Transactions;

using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.UI
{
	/// <summary>
	/// Class for ProgressWrited used by Cmdlets to write progress to the console
	/// </summary>
	class CmdletProgressHelper
	{
		private Cmdlet _cmdlet;

        private InstallationManager _installationManager;

        internal
		CmdletProgressHelper(Cmdlet cmdlet, InstallationManager installationManager)
		{
			_cmdlet = cmdlet;

            _installationManager = installationManager;

			// Add some hooks to record errors and warnings
			_installationManager.ProgressWritten += new EventHandler<ProgressEventArgs>(Progress_Updated);
            _installationManager.ProgressStatusUpdated += new EventHandler<ProgressStatusEventArgs>(Progress_StatusUpdated);
		}

        internal
        void DetachEvents()
        {
            // A new delegate still unsubscribes the handler added in the constructor, because
            // delegates compare equal by target and method.
            _installationManager.ProgressWritten -= new EventHandler<ProgressEventArgs>(Progress_Updated);
            _installationManager.ProgressStatusUpdated -= new EventHandler<ProgressStatusEventArgs>(Progress_StatusUpdated);
        }

        #region "Support methods"

		void Progress_Updated(object sender, ProgressEventArgs e)
		{
			switch (e.Type)
			{
				case ProgressType.Warning:
					WriteWarning(e.Message);
					break;

				// Errors go out as warnings, not error records. When both the message and the
				// exception are set, two warnings are written.
				case ProgressType.Error:
					if (!String.IsNullOrEmpty(e.Message))
					{
						WriteWarning(e.Message);
					}

					if (e.Exception != null)
					{
						WriteWarning(e.Exception.Message);
					}
					break;

				case ProgressType.Debug:
					WriteDebug(e.Message);
					break;

				case ProgressType.Verbose:
				case ProgressType.Info:
				case ProgressType.GeneralCommand:
					WriteVerbose(e.Message);
					break;
			}
		}

		void WriteWarning(string message)
		{
			try
			{
				_cmdlet.WriteWarning(message);
			}
			catch (PipelineStoppedException)
			{
				Trace.TraceWarning(message);
			}
		}


		void WriteDebug(string message)
		{
			try
			{
				_cmdlet.WriteDebug(message);
			}
			catch (PipelineStoppedException)
			{
			}
		}

		void WriteVerbose(string message)
		{
			try
			{
				_cmdlet.WriteVerbose(message);
			}
			catch (PipelineStoppedException)
			{
				Trace.TraceInformation(message);
			}
		}

        private
		void Progress_StatusUpdated(object sender, ProgressStatusEventArgs e)
		{
            // The activity id is always 1, so each status update refreshes the same progress bar
            // rather than adding a new one.
            ProgressRecord progressRec = new ProgressRecord(1, e.Activity, e.Status);
            progressRec.PercentComplete = e.PercentComplete;

			_cmdlet.WriteProgress(progressRec);
        }

        #endregion
	}
}

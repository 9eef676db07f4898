/*
 * Runs a PowerShell script on a worker thread while a progress window shows its output, then
 * reports success, failure or cancellation and raises events around the run. Run prepares the
 * parameters and creates the window, and the worker starts only once the window is shown. In sync
 * mode Run blocks on the window's message loop and then on the worker; in async mode it gives the
 * window a background thread and returns at once. The worker and the window's close handler share
 * the closed flag and the form reference, and each fires Finished when it finds the other side
 * already done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LormeVexServer.Install.Scripting;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install
{
    /// <summary>
    /// Chooses whether Run blocks until both the window and the script end, or returns once the
    /// window thread is started; it also decides whether a message box reports the result after the
    /// window has been closed.
    /// </summary>
    internal enum ScriptRunMode
    {
        SingleRunSync,
        MultiRunAsync
    }

	/// <summary>
	/// Derives from MarshalByRefObject so that code in another AppDomain can call it through a
	/// proxy; see InitializeLifetimeService below.
	/// </summary>
	internal class ScriptRunner : MarshalByRefObject
	{
		/// <summary>
		/// The worker's close handler sets this to null, and the worker checks it to choose between
		/// the window and a message box.
		/// </summary>
		private ScriptProgressForm _progressForm = null;
		private PowerShellScriptInfo _scriptFile = null;
		private string _scriptName = null;
        private IDictionary<string, object> _parameters = null;
        private ScriptRunMode _mode;
        /// <summary>
        /// Set by the window's close handler and read by the worker once the script ends, to decide
        /// whether it must raise Finished itself.
        /// </summary>
        private bool _progressFormClosed;
        private Thread _runThread;

        /// <summary>
        /// Gets or sets the script exit code.
        /// </summary>
        /// <value>The exit code.</value>
        public int ExitCode { get; set; }

        public event EventHandler Finished;
        public event EventHandler ScriptExecutionStarted;
        public event EventHandler ScriptExecutionFinished;
        
        /// <summary>
        /// Returns the script's exit code only in SingleRunSync; in MultiRunAsync it returns before
        /// the script has run, so the value is whatever ExitCode held before.
        /// </summary>
        internal int Run(PowerShellScriptInfo scriptFile, IDictionary<string, object> parameters, ScriptRunMode mode)
        {
            // Add the web application object
            if (parameters != null)
            {
                // The web application lookup needs both keys; if either is missing,
                // selectedWebApplication is not added.
                if (parameters.ContainsKey("siteName") && parameters.ContainsKey("applicationName"))
				{
					IIS iis = new IIS();
					parameters["selectedWebApplication"] = iis.GetWebApplication(parameters["siteName"] as string, parameters["applicationName"] as string);
				}
            }

            // The uiLevel value must be a string holding an integer, and a missing key gives 5;
            // only 2 changes behaviour below, making a failed run close the window by itself.
            int uiLevel = (parameters != null && parameters.ContainsKey("uiLevel")) ? int.Parse(parameters["uiLevel"] as string) : 5;

            OnScriptExecutionStarted();
            
            _scriptFile = scriptFile;
            // A null dictionary is replaced by an empty one, so the script always receives a
            // parameter set.
            _parameters = parameters ?? new Dictionary<string, object>();
            _mode = mode;

            // ScriptName reads _scriptFile, so the assignment above must come before this line.
            _progressForm = new ScriptProgressForm(this.ScriptName);
            _progressForm.FormClosed += (sender, e) => {
                _progressFormClosed = true;
                // If the script thread has already ended, no other code will fire Finished, so
                // this handler does; otherwise the worker sees the flag at its end and fires it.
                if (_runThread.ThreadState == ThreadState.Stopped 
                    || _runThread.ThreadState == ThreadState.Aborted)
                {
                    FireFinished();
                }
            };

            // Interlocked keeps runners on different threads from losing each other's increments
            // of the shared count.
            Interlocked.Increment(ref Program.RunningScriptCount);

            // Run the run thread
            _runThread = new Thread(new ParameterizedThreadStart(RunScriptThreadMain));
            if (_mode == ScriptRunMode.SingleRunSync)
            {
                // A successful run always closes the window by itself; a failed one does so only
                // when uiLevel is 2, so otherwise the error stays visible.
                _progressForm.AutoCloseOnSuccessfulTaskFinish = true;
                _progressForm.AutoCloseOnFailedTaskFinish = (uiLevel == 2);
                // The script starts once the window is shown, so a wizard it shows finds the window
                // open (on Mono the wizard runs on the window's thread, see WizardBase.Show).
                _progressForm.Shown += (sender, e) => _runThread.Start(this);

                // Open dialog
                System.Windows.Forms.Application.Run(_progressForm);
                // Application.Run returns once the window closes, possibly while the script is
                // still running, so Join waits for the worker and ExitCode is final before it is
                // returned.
                _runThread.Join();
            }
            else
            {
                // The caller's message loop runs in another AppDomain, and Mono keeps each
                // domain's window messages apart, so the window gets a loop of its own here;
                // otherwise the first Invoke from the script would wait for ever. The script
                // starts once the window is shown. DoEvents sends the closed window's last
                // requests to the display, as no loop of this domain runs after it. The loop
                // runs in the background, so closing the main window still ends the program.
                _progressForm.Shown += (sender, e) => _runThread.Start(this);
                Thread formThread = new Thread(() =>
                    {
                        System.Windows.Forms.Application.Run(_progressForm);
                        System.Windows.Forms.Application.DoEvents();
                    });
                // Windows Forms needs a single-threaded apartment for the window and its message
                // loop.
                formThread.SetApartmentState(ApartmentState.STA);
                formThread.IsBackground = true;
                formThread.Start();
            }

            return ExitCode;
        }

        /// <summary>
        /// Caches the script's file name without its extension, so a script file named setup.ps1
        /// gives setup.
        /// </summary>
        private string ScriptName
        {
            get
            {
                if (_scriptName == null)
                {
                    _scriptName = Path.GetFileNameWithoutExtension(_scriptFile.ScriptFile.Name);
                }

                return _scriptName;
            }
        }

        private void FireFinished()
        {
            try
            {
                if (Finished != null)
                {
                    Finished(this, new EventArgs());
                }
            }
            catch // Finished might be in a different thread so this invokation can fail.
            {
            }
        }

        private void OnScriptExecutionStarted()
        {
            var handler = ScriptExecutionStarted;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
        
        private void OnScriptExecutionFinished()
        {
            var handler = ScriptExecutionFinished;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
        
        /// <summary>
        /// Runs on the worker thread: builds the PowerShell UI and host around the window, runs the
        /// script, and reports the outcome to the window or, if the window is gone in async mode,
        /// in a message box.
        /// </summary>
        private void Run()
        {
            try
            {
                // Clearing the reference lets the later steps tell that the window is gone and
                // fall back to a message box.
                _progressForm.FormClosed += (sender, e) =>
                    {
                        _progressForm = null;
                    };

                try
                {
                    var ui = new PowerShellUI(_progressForm);
                    var host = new PowerShellHost(ui);
                    var environment = new PowerShellEnvironment();
                    environment.RunScript(_scriptFile, _parameters, host);

                    // Passing null marks the task as successful, after which the window may close
                    // itself.
                    if (_progressForm != null)
                    {
                        _progressForm.SetTaskFinished(null);
                    }
                    else if (_mode == ScriptRunMode.MultiRunAsync)
                    {
                        MessageBox.Show(string.Format(Properties.Resources.TaskSucceededFormat, this.ScriptName), Properties.Resources.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    // Only a run that raised no exception takes the host's exit code.
                    ExitCode = host.ExitCode;
                }
                catch (Exception ex)
                {
                    // Write host report as summary:
                    StringBuilder summary = new StringBuilder();
                    UI.ProgressType progressType = UI.ProgressType.Error;

                    // A cancellation is recognised only when the inner exception is a
                    // UserCancelException; it is shown as a warning with just its message and is
                    // not logged.
                    bool isCancellation = ex.InnerException is UserCancelException;

                    if (isCancellation)
                    {
                        progressType = UI.ProgressType.Warning;
                        summary.Append(ex.InnerException.Message);
                    }
                    else
                    {
                        Logger.Log(LogType.Error, Properties.Resources.Error, ex);
                        var runtimeException = ex as RuntimeException;
                        // Script errors carry an ErrorRecord, whose position message tells where
                        // in the script the failure happened, followed by the underlying
                        // exception.
                        if (runtimeException != null && runtimeException.ErrorRecord != null)
                        {
                            if (runtimeException.ErrorRecord.InvocationInfo != null)
                            {
                                summary.AppendLine(runtimeException.ErrorRecord.InvocationInfo.PositionMessage);
                            }

                            summary.AppendLine(runtimeException.ErrorRecord.Exception.ToString());
                        }
                        else
                        {
                            summary.AppendFormat("{0} - {1}", Properties.Resources.Error, ex.ToString());
                        }
                    }

                    if (_progressForm != null)
					{
						_progressForm.WriteProgressLine(progressType, summary.ToString());
						_progressForm.SetTaskFinished(ex);
					}

                    else if (_mode == ScriptRunMode.MultiRunAsync)
                    {
                        string errMessage = isCancellation ? ex.InnerException.Message : string.Format(Properties.Resources.TaskFailedFormat, this.ScriptName, summary.ToString());
                        MessageBoxIcon icon = isCancellation ? MessageBoxIcon.Information : MessageBoxIcon.Error;
                        MessageBox.Show(errMessage, Properties.Resources.AppTitle, MessageBoxButtons.OK, icon);
					}

					// Any failure, cancellation included, sets both this runner's and the
					// process's exit code to -1.
					ExitCode = Environment.ExitCode = -1;
                }
            }
            finally
            {
                OnScriptExecutionFinished();
            }
            
            // If the window closed first, its handler saw the thread still running and did not
            // fire Finished, so the worker does it here.
            if (_progressFormClosed)
            {
                FireFinished();
            }
        }

        /// <summary>
        /// Entry point for the ParameterizedThreadStart, which receives the runner instance as its
        /// object parameter.
        /// </summary>
        private static void RunScriptThreadMain(object param)
        {
            ScriptRunner scriptRunner = (ScriptRunner)param;
            scriptRunner.Run();
        }

        /// <summary>
        /// Returning null gives the remoted object an unlimited lease, so its proxy in another
        /// AppDomain keeps working however long the script takes.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
	}
}

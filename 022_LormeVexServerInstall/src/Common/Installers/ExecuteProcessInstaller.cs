using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.Threading.Tasks;

namespace LormeVexServer.Install.Common.Installers
{
    /// <summary>
    /// Installer that executes a process
    /// </summary>
    class ExecuteProcessInstaller : Installer
    {
        private string _appPath;
        private string _args;
        private int _waitForExitMilliSeconds;
        private bool _throwOnNonZeroExitCode;
        private int _exitCode;

        /// <summary>
        ///  Installation class used to execute a process as part of an installation by using an Installer object
        /// </summary>
        /// <param name="appPath">The path to the executable</param>
        /// <param name="args"></param>
        /// <param name="waitForExitMilliSeconds">Maximum time to wait for the process to complete</param>
        internal ExecuteProcessInstaller(string appPath, string args, int waitForExitMilliSeconds)
            : this(appPath, args, waitForExitMilliSeconds, true)
        {
        }

        /// <summary>
        ///  Installation class used to execute a process as part of an installation by using an Installer object
        /// </summary>
        /// <param name="appPath">The path to the executable</param>
        /// <param name="args"></param>
        /// <param name="waitForExitMilliSeconds">Maximum time to wait for the process to complete</param>
        /// <param name="throwOnNonZeroExitCode">True to fail the installation if the process exits with a code other than zero</param>
        internal ExecuteProcessInstaller(string appPath, string args, int waitForExitMilliSeconds, bool throwOnNonZeroExitCode)
        {
            _appPath = appPath;
            _args = args;
            _waitForExitMilliSeconds = waitForExitMilliSeconds;
            _throwOnNonZeroExitCode = throwOnNonZeroExitCode;
        }

        /// <summary>
        /// Gets the exit code of the process, once Install has run.
        /// </summary>
        public int ExitCode
        {
            get { return _exitCode; }
        }

        /// <summary>
        /// There is no Rollback override, so whatever the process did is not undone.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            ProcessStartInfo si = new ProcessStartInfo();
            si.Arguments = _args;
            // No error dialog and no window, so the process runs unattended.
            si.ErrorDialog = false;
            si.FileName = _appPath;
            si.CreateNoWindow = true;
            // Must be false for the standard streams to be redirected.
            si.UseShellExecute = false;

            // Needed to read the error stream
            si.RedirectStandardError = true;
            
            // Needed to fetch the output for compatibility reasons
            si.RedirectStandardOutput = true; 

            Process p = Process.Start(si);
            // Both streams are read while the process runs, so a full pipe can't block it.
            Task<string> error = p.StandardError.ReadToEndAsync();
            Task<string> output = p.StandardOutput.ReadToEndAsync();
            p.WaitForExit(_waitForExitMilliSeconds);

            // A wait of zero skips the timeout check.
            if (_waitForExitMilliSeconds != 0 && !p.HasExited)
            {
                throw new ApplicationException(
                    string.Format(Properties.Resources.ProcessInstallerTimeoutErrorFormat, _waitForExitMilliSeconds / 1000, _appPath));
            }

            _exitCode = p.ExitCode;
            if (_throwOnNonZeroExitCode && _exitCode != 0)
            {
                // The message is the standard error text, else the standard output text, else a
                // fixed resource text if both are empty.
                string errorMsg = error.Result;
                if (string.IsNullOrEmpty(errorMsg))
                {
                    errorMsg = output.Result;
                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        errorMsg = Properties.Resources.ProcessInstallerErrorMessageUnavailable;
                    }
                }

                throw new ApplicationException(
                    string.Format(Properties.Resources.ProcessInstallerErrorcodeExitFormat,
                        p.ExitCode, _appPath, errorMsg));
            }
        }
    }
}

/*
 * Entry point of the installer. It allows one running instance machine-wide and requires an
 * administrator, then either runs the PowerShell script named on the command line or shows the
 * main window built from configuration. While the window is open, a background thread unloads
 * AppDomains queued in RedundantAppDomains and retries those that cannot be unloaded yet. The exit
 * code is -1 for a missing script, -2 for missing configuration, -3 for a non-administrator and
 * the script runner's result for a script run; otherwise it is 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using LormeVexServer.Install.Configuration;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install
{
    static class Program
    {
        internal static int RunningScriptCount;
        /// <summary>
        /// Shared across threads. Every access must lock the list's SyncRoot, as the unload thread
        /// does, because that thread clears and refills the list.
        /// </summary>
        internal static List<AppDomain> RedundantAppDomains = new List<AppDomain>();
		/// <summary>
		/// Set after the main window closes to end the unload loop, which notices it within about a
		/// second.
		/// </summary>
		private static bool AppClosing;

        [STAThread]
        static int Main(string[] args)
        {
            Logger.Log(LogType.Information, "Starting in " + Environment.CurrentDirectory + " with " + Environment.CommandLine);
            int exitCode = 0;
            try
            {
                Mutex singleInstanceMutex;
                if (TryAcquireFirstInstanceMutext(out singleInstanceMutex))
                {
                    using (singleInstanceMutex)
                    {
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);

                        Logger.Log(LogType.Information, string.Format("{0} started with arguments \"{1}\"", Path.GetFileName(Application.ExecutablePath), string.Join(" ", args)));
                        
                        EnsureAdministratorRole();

                        if (args.Length > 0)
                        {
                            exitCode = RunScript(args);
                        }
                        else
                        {
                            Logger.Log(LogType.Information, "Displaying Deployment Center");
                            DisplayWindow();
                        }
                        // Keeps the mutex referenced until the work is done, so the
                        // single-instance lock is held for the whole run.
                        GC.KeepAlive(singleInstanceMutex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, ex.ToString());
                // The exception is logged as an error and then rethrown, so the process still ends
                // with it unhandled.
                throw;
            }
            return exitCode;
        }
        
        private static bool TryAcquireFirstInstanceMutext(out Mutex singleInstanceMutex)
        {
            var mutexGotFirstInstanceLock = false;
            // The Global prefix places the mutex in the machine-wide namespace, so instances in
            // other user sessions see it too.
            string appMutexName = @"Global\" + typeof(Program).FullName;
            
            try
            {
                singleInstanceMutex = new Mutex(true, appMutexName, out mutexGotFirstInstanceLock);
            }
            catch (UnauthorizedAccessException)
            {
                // Opening a mutex created by another user can be denied. With no mutex the flag
                // stays false, and this case is handled like another instance running.
                singleInstanceMutex = null;
            }

            if (!mutexGotFirstInstanceLock)
            {
                var message = string.Format(Resources.ErrorAnotherInstanceRunningFormat, Resources.AppTitle);
                MessageBox.Show(message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        private static void EnsureAdministratorRole()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);

            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                MessageBox.Show(Resources.NotAdministratorMessage, Resources.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.Log(LogType.Error, "Application quitting because user is not an Administrator");
                // Exits the process directly, which skips Main's remaining steps and its exit
                // code.
                Environment.Exit(-3);
            }
        }

        private static int RunScript(string[] args)
        {
            var arg1 = args[0].ToLowerInvariant();
            if (arg1 == "/?" || arg1 == "/help" || arg1 == "/h" || arg1 == "-?" || arg1 == "-help" || arg1 == "-h")
            {
                Logger.Log(LogType.Information, "Application quitting because user requested the command line help");
                MessageBox.Show(Resources.HelpMessage, Resources.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return 0;
            }

            PowerShellScriptInfo scriptFileInfo = new PowerShellScriptInfo(args[0]);

            if (!scriptFileInfo.ScriptFile.Exists)
            {
                Logger.Log(LogType.Error, "Application quitting because it was passed a script file that does not exist");

                var msgTemplate = Resources.ErrorInvalidScriptFile;

                var msg = string.Format(msgTemplate, scriptFileInfo.ScriptFile.FullName);

                MessageBox.Show(msg, Resources.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return -1;
            }

            var runner = new ScriptRunner();

            var parameters = new Dictionary<string, object>();

            // Arguments after the script become parameters. For -Force -Name x -Flag:$false, the
            // loop sets Force to true, sets Name to "x" and skips x, and sets Flag to false. A
            // name with no following value is a switch whose optional :value is true only when it
            // is $true. A bare value not preceded by a name is ignored, and a repeated name
            // overwrites the earlier one.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].StartsWith("-"))
                {
                    var argumentName = args[i].Substring(1);
                    if (args.Length == i + 1 || args[i + 1].StartsWith("-"))
                    {
                        var temp = argumentName.Split(':');
                        parameters[temp.Length == 1 ? argumentName : temp[0]] = temp.Length == 1 || temp[1] == "$true";
                    }
                    else
                    {
                        parameters[argumentName] = args[i + 1];
                        i++;
                    }
                }
            }

            return runner.Run(scriptFileInfo, parameters, ScriptRunMode.SingleRunSync);
        }

        private static void DisplayWindow()
        {
            var section =
                (MelmeRenSection) ConfigurationManager.GetSection("episerver.install");
            if (section == null)
            {
                Logger.Log(LogType.Error, "Application quitting because the episerver.install section could not be found in configuration file");

                MessageBox.Show(Resources.MissingMelmeRenSection, Resources.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(-2);
            }

            // Started before the window opens, so AppDomains queued while scripts run from the UI
            // are unloaded along the way.
            var thread = new Thread(UnloadAppDomainsThreadMain);
            thread.Start();

            var appWindow = new RunScriptForm(section);

            Application.Run(appWindow);

            // Set only after Application.Run returns. The thread is then joined so the process
            // doesn't end while it is unloading domains.
            AppClosing = true;
            thread.Join();
        }

        private static void UnloadAppDomainsThreadMain()
        {
            while (!AppClosing)
            {
                Thread.Sleep(1000);

                var toBeRetried = new List<AppDomain>();

                lock (((ICollection)RedundantAppDomains).SyncRoot)
                {
                    foreach (var appDomain in RedundantAppDomains)
                    {
                        try
                        {
                            // Unloading happens under the lock. Domains that throw
                            // CannotUnloadAppDomainException are collected and put back after the
                            // list is cleared, so they are retried a second later.
                            AppDomain.Unload(appDomain);
                        }
                        catch (CannotUnloadAppDomainException)
                        {
                            toBeRetried.Add(appDomain);
                        }
                    }

                    RedundantAppDomains.Clear();
                    foreach (var recognizedAppDomain in toBeRetried)
                    {
                        RedundantAppDomains.Add(recognizedAppDomain);
                    }
                }
            }
        }
    }
}

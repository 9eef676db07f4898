/*
 * Minimal PowerShell host that passes script output and prompts to the supplied user interface and
 * records the exit code a script asks for. Culture follows the current thread, nested prompts are
 * not supported, and application notifications do nothing.
 */
using System;
using System.Globalization;
using System.Management.Automation.Host;
using System.Reflection;
using System.Threading;

namespace LormeVexServer.Install.Scripting
{
    internal class PowerShellHost : PSHost
    {
        private Guid _instanceId = Guid.NewGuid();
        private PSHostUserInterface _userInterface;

        internal PowerShellHost(PSHostUserInterface ui)
        {
            _userInterface = ui;
        }

        public int ExitCode { get; set; }

        public override CultureInfo CurrentCulture
        {
            get { return Thread.CurrentThread.CurrentCulture; }
        }

        public override CultureInfo CurrentUICulture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
        }

        public override PSHostUserInterface UI
        {
            get { return _userInterface; }
        }

        public override Version Version
        {
            // GetCallingAssembly returns the assembly of whatever code reads this property, which
            // may be PowerShell itself rather than this installer.
            get { return Assembly.GetCallingAssembly().GetName().Version; }
        }

        public override string Name
        {
            get { return typeof (PowerShellHost).FullName; }
        }

        public override Guid InstanceId
        {
            get { return _instanceId; }
        }

        /// <summary>
        /// Only records the code; the running pipeline is not stopped, and the value stays in
        /// ExitCode for the code that created the host.
        /// </summary>
        public override void SetShouldExit(int exitCode)
        {
            ExitCode = exitCode;
        }

        public override void EnterNestedPrompt()
        {
            throw new NotImplementedException("EnterNestedPrompt is not implemented.");
        }

        public override void ExitNestedPrompt()
        {
            throw new NotImplementedException("ExitNestedPrompt is not implemented.");
        }

        public override void NotifyBeginApplication()
        {
        }

        public override void NotifyEndApplication()
        {
        }
    }

}

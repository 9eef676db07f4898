// Stand-in for the PowerShell engine (System.Management.Automation): the cmdlet base classes
// (Cmdlet, PSCmdlet), ICommandRuntime through which a cmdlet writes, and the session-state
// classes a PSCmdlet sees.

using System.Collections;
using System.Collections.Generic;
using System.Management.Automation.Host;

namespace System.Management.Automation
{
    /// <summary>Where a cmdlet's output and messages go while it runs.</summary>
    public interface ICommandRuntime
    {
        PSHost Host { get; }

        void WriteDebug(string text);

        void WriteError(ErrorRecord errorRecord);

        void WriteObject(object sendToPipeline);

        void WriteObject(object sendToPipeline, bool enumerateCollection);

        void WriteProgress(ProgressRecord progressRecord);

        void WriteProgress(long sourceId, ProgressRecord progressRecord);

        void WriteVerbose(string text);

        void WriteWarning(string text);

        void WriteCommandDetail(string text);

        bool ShouldProcess(string target);

        bool ShouldProcess(string target, string action);

        bool ShouldProcess(string verboseDescription, string verboseWarning, string caption);

        bool ShouldProcess(string verboseDescription, string verboseWarning, string caption, out ShouldProcessReason shouldProcessReason);

        bool ShouldContinue(string query, string caption);

        bool ShouldContinue(string query, string caption, ref bool yesToAll, ref bool noToAll);

        void ThrowTerminatingError(ErrorRecord errorRecord);
    }

    /// <summary>Why ShouldProcess answered as it did.</summary>
    [Flags]
    public enum ShouldProcessReason
    {
        None = 0,
        WhatIf = 1,
    }

    /// <summary>
    /// The base of a cmdlet. The engine sets the parameters, then calls BeginProcessing, then
    /// ProcessRecord once per input object (once when there is no input), then EndProcessing.
    /// </summary>
    public abstract class Cmdlet
    {
        private ICommandRuntime _commandRuntime;

        protected Cmdlet()
        {
        }

        /// <summary>Where WriteObject and the other writers go; set by the engine.</summary>
        public ICommandRuntime CommandRuntime
        {
            get { return _commandRuntime; }
            set { _commandRuntime = value; }
        }

        /// <summary>True once the pipeline is being stopped.</summary>
        public bool Stopping
        {
            get
            {
                var runtime = _commandRuntime as Internal.CmdletRuntime;
                return runtime != null && runtime.IsStopping;
            }
        }

        protected virtual void BeginProcessing()
        {
        }

        protected virtual void ProcessRecord()
        {
        }

        protected virtual void EndProcessing()
        {
        }

        protected virtual void StopProcessing()
        {
        }

        internal void DoBeginProcessing()
        {
            BeginProcessing();
        }

        internal void DoProcessRecord()
        {
            ProcessRecord();
        }

        internal void DoEndProcessing()
        {
            EndProcessing();
        }

        internal void DoStopProcessing()
        {
            StopProcessing();
        }

        private ICommandRuntime Runtime(string member)
        {
            if (_commandRuntime == null)
            {
                throw new NotImplementedException(member);
            }

            return _commandRuntime;
        }

        /// <summary>The runtime, for a member whose argument must not be null.</summary>
        private ICommandRuntime Runtime(string member, object argument, string argumentName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }

            return Runtime(member);
        }

        /// <summary>Writes an object to the output; an enumerable is written as one object.</summary>
        public void WriteObject(object sendToPipeline)
        {
            Runtime("WriteObject").WriteObject(sendToPipeline);
        }

        /// <summary>Writes an object to the output, one item at a time when enumerateCollection is set.</summary>
        public void WriteObject(object sendToPipeline, bool enumerateCollection)
        {
            Runtime("WriteObject").WriteObject(sendToPipeline, enumerateCollection);
        }

        /// <summary>Reports a non-terminating error.</summary>
        public void WriteError(ErrorRecord errorRecord)
        {
            Runtime("WriteError", errorRecord, "errorRecord").WriteError(errorRecord);
        }

        public void WriteWarning(string text)
        {
            Runtime("WriteWarning", text, "text").WriteWarning(text);
        }

        public void WriteVerbose(string text)
        {
            Runtime("WriteVerbose", text, "text").WriteVerbose(text);
        }

        public void WriteDebug(string text)
        {
            Runtime("WriteDebug", text, "text").WriteDebug(text);
        }

        public void WriteProgress(ProgressRecord progressRecord)
        {
            Runtime("WriteProgress", progressRecord, "progressRecord").WriteProgress(progressRecord);
        }

        public void WriteCommandDetail(string text)
        {
            Runtime("WriteCommandDetail").WriteCommandDetail(text);
        }

        public bool ShouldProcess(string target)
        {
            return Runtime("ShouldProcess").ShouldProcess(target);
        }

        public bool ShouldProcess(string target, string action)
        {
            return Runtime("ShouldProcess").ShouldProcess(target, action);
        }

        public bool ShouldProcess(string verboseDescription, string verboseWarning, string caption)
        {
            return Runtime("ShouldProcess").ShouldProcess(verboseDescription, verboseWarning, caption);
        }

        public bool ShouldProcess(string verboseDescription, string verboseWarning, string caption, out ShouldProcessReason shouldProcessReason)
        {
            return Runtime("ShouldProcess").ShouldProcess(verboseDescription, verboseWarning, caption, out shouldProcessReason);
        }

        public bool ShouldContinue(string query, string caption)
        {
            return Runtime("ShouldContinue").ShouldContinue(query, caption);
        }

        public bool ShouldContinue(string query, string caption, ref bool yesToAll, ref bool noToAll)
        {
            return Runtime("ShouldContinue").ShouldContinue(query, caption, ref yesToAll, ref noToAll);
        }

        /// <summary>Stops the command with the error (as a terminating error of the pipeline).</summary>
        public void ThrowTerminatingError(ErrorRecord errorRecord)
        {
            if (errorRecord == null)
            {
                throw new ArgumentNullException("errorRecord");
            }

            if (_commandRuntime != null)
            {
                _commandRuntime.ThrowTerminatingError(errorRecord);
            }

            throw new CmdletInvocationException(errorRecord);
        }

        /// <summary>
        /// Runs this cmdlet outside any script with the parameters already set, and returns what
        /// it wrote. Not allowed for a PSCmdlet, as in PowerShell.
        /// </summary>
        public IEnumerable Invoke()
        {
            var results = new List<object>();
            foreach (object o in Invoke<object>())
            {
                results.Add(o);
            }

            return results;
        }

        /// <summary>Like Invoke(), converting each output object to T.</summary>
        public IEnumerable<T> Invoke<T>()
        {
            if (this is PSCmdlet)
            {
                throw new InvalidOperationException("Cmdlets derived from PSCmdlet cannot be invoked directly.");
            }

            var runtime = new Internal.DefaultCommandRuntime();
            ICommandRuntime saved = _commandRuntime;
            _commandRuntime = runtime;
            try
            {
                BeginProcessing();
                ProcessRecord();
                EndProcessing();
            }
            finally
            {
                _commandRuntime = saved;
            }

            var results = new List<T>();
            foreach (object o in runtime.Output)
            {
                results.Add(LanguagePrimitives.ConvertTo<T>(o));
            }

            return results;
        }
    }

    /// <summary>A cmdlet that also sees the engine: the host, its invocation and the session state.</summary>
    public abstract class PSCmdlet : Cmdlet
    {
        protected PSCmdlet()
        {
        }

        /// <summary>The parameter set the engine chose from the parameters given.</summary>
        public string ParameterSetName
        {
            get { return InternalParameterSetName ?? ParameterAttribute.AllParameterSets; }
        }

        internal string InternalParameterSetName { get; set; }

        /// <summary>How the cmdlet was called (name, position in the script, bound parameters).</summary>
        public InvocationInfo MyInvocation { get; internal set; }

        /// <summary>The host of the runspace (null when there is none).</summary>
        public PSHost Host
        {
            get { return CommandRuntime != null ? CommandRuntime.Host : null; }
        }

        /// <summary>The variables of the script that called the cmdlet.</summary>
        public SessionState SessionState { get; internal set; }

        public object GetVariableValue(string name)
        {
            return SessionState != null ? SessionState.PSVariable.GetValue(name) : null;
        }

        public object GetVariableValue(string name, object defaultValue)
        {
            return SessionState != null ? SessionState.PSVariable.GetValue(name, defaultValue) : defaultValue;
        }

        /// <summary>The full file-system path of a path relative to the current directory.</summary>
        public string GetUnresolvedProviderPathFromPSPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            string baseDir = SessionState != null ? SessionState.Path.CurrentLocation.Path : Environment.CurrentDirectory;
            return IO.Path.GetFullPath(IO.Path.Combine(baseDir, path));
        }
    }

    /// <summary>A variable of a script.</summary>
    public class PSVariable
    {
        public PSVariable(string name)
            : this(name, null)
        {
        }

        public PSVariable(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public virtual object Value { get; set; }

        public string Description { get; set; }
    }

    /// <summary>The variables, and the current location, of the script that runs.</summary>
    public sealed class SessionState
    {
        internal SessionState(Internal.Scope scope)
        {
            PSVariable = new PSVariableIntrinsics(scope);
            Path = new PathIntrinsics();
        }

        public PSVariableIntrinsics PSVariable { get; private set; }

        public PathIntrinsics Path { get; private set; }
    }

    /// <summary>Reads and writes the variables of a script.</summary>
    public sealed class PSVariableIntrinsics
    {
        private readonly Internal.Scope _scope;

        internal PSVariableIntrinsics(Internal.Scope scope)
        {
            _scope = scope;
        }

        public PSVariable Get(string name)
        {
            object value;
            return _scope.TryGet(name, out value) ? new PSVariable(name, value) : null;
        }

        public object GetValue(string name)
        {
            return GetValue(name, null);
        }

        public object GetValue(string name, object defaultValue)
        {
            object value;
            return _scope.TryGet(name, out value) ? value : defaultValue;
        }

        public void Set(string name, object value)
        {
            _scope.Set(name, value);
        }

        public void Set(PSVariable variable)
        {
            _scope.Set(variable.Name, variable.Value);
        }

        public void Remove(string name)
        {
            _scope.Remove(name);
        }
    }

    /// <summary>The current location (the process's current directory).</summary>
    public sealed class PathIntrinsics
    {
        internal PathIntrinsics()
        {
        }

        public PathInfo CurrentLocation
        {
            get { return new PathInfo(Environment.CurrentDirectory); }
        }

        public PathInfo CurrentFileSystemLocation
        {
            get { return CurrentLocation; }
        }
    }

    /// <summary>A file-system location.</summary>
    public sealed class PathInfo
    {
        internal PathInfo(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public string ProviderPath
        {
            get { return Path; }
        }

        public override string ToString()
        {
            return Path;
        }
    }
}

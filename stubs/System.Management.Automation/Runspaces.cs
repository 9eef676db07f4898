// Stand-in for the PowerShell engine (System.Management.Automation.Runspaces): RunspaceFactory,
// Runspace, Pipeline and the Command classes a host uses to run scripts and commands.

using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Host;
using System.Management.Automation.Internal;

namespace System.Management.Automation.Runspaces
{
    /// <summary>Makes runspaces.</summary>
    public static class RunspaceFactory
    {
        /// <summary>A runspace without a host: what scripts write to the host is dropped.</summary>
        public static Runspace CreateRunspace()
        {
            return new Runspace(null);
        }

        /// <summary>A runspace whose scripts talk to the user through host.</summary>
        public static Runspace CreateRunspace(PSHost host)
        {
            if (host == null)
            {
                throw new PSArgumentNullException("host");
            }

            return new Runspace(host);
        }
    }

    /// <summary>The state of a runspace.</summary>
    public enum RunspaceState
    {
        BeforeOpen = 0,
        Opening = 1,
        Opened = 2,
        Closed = 3,
        Closing = 4,
        Broken = 5,
    }

    /// <summary>The state of a pipeline.</summary>
    public enum PipelineState
    {
        NotStarted = 0,
        Running = 1,
        Stopping = 2,
        Stopped = 3,
        Completed = 4,
        Failed = 5,
    }

    /// <summary>
    /// An instance of the engine: its variables and added snap-ins last as long as it does.
    /// Pipelines made by CreatePipeline run in it, one at a time, on the calling thread.
    /// </summary>
    public class Runspace : IDisposable
    {
        private readonly SessionContext _session;
        private RunspaceState _state = RunspaceState.BeforeOpen;

        internal Runspace(PSHost host)
        {
            InstanceId = Guid.NewGuid();
            _session = new SessionContext(host, this);
            SessionStateProxy = new SessionStateProxy(_session);
        }

        public Guid InstanceId { get; private set; }

        public Version Version
        {
            get { return new Version(2, 0); }
        }

        public RunspaceState State
        {
            get { return _state; }
        }

        /// <summary>Reads and writes the runspace's global variables.</summary>
        public SessionStateProxy SessionStateProxy { get; private set; }

        internal SessionContext Session
        {
            get { return _session; }
        }

        public void Open()
        {
            if (_state == RunspaceState.Opened)
            {
                throw new InvalidRunspaceStateException("The runspace is already open.");
            }

            if (_state == RunspaceState.Closed)
            {
                throw new InvalidRunspaceStateException("The runspace is closed and cannot be opened again.");
            }

            _state = RunspaceState.Opened;
        }

        public void Close()
        {
            _state = RunspaceState.Closed;
        }

        public Pipeline CreatePipeline()
        {
            return new Pipeline(this);
        }

        /// <summary>A pipeline whose only command is the script text command.</summary>
        public Pipeline CreatePipeline(string command)
        {
            if (command == null)
            {
                throw new PSArgumentNullException("command");
            }

            Pipeline pipeline = new Pipeline(this);
            pipeline.Commands.AddScript(command);
            return pipeline;
        }

        public Pipeline CreatePipeline(string command, bool addToHistory)
        {
            return CreatePipeline(command);
        }

        internal void EnsureOpened()
        {
            if (_state != RunspaceState.Opened)
            {
                throw new InvalidRunspaceStateException("The runspace is not open: call Open before invoking a pipeline.");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }
    }

    /// <summary>The runspace is not in a state that allows the operation.</summary>
    [Serializable]
    public class InvalidRunspaceStateException : SystemException
    {
        public InvalidRunspaceStateException()
        {
        }

        public InvalidRunspaceStateException(string message)
            : base(message)
        {
        }

        public InvalidRunspaceStateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidRunspaceStateException(Runtime.Serialization.SerializationInfo info, Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>The pipeline is not in a state that allows the operation.</summary>
    [Serializable]
    public class InvalidPipelineStateException : SystemException
    {
        public InvalidPipelineStateException()
        {
        }

        public InvalidPipelineStateException(string message)
            : base(message)
        {
        }

        public InvalidPipelineStateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidPipelineStateException(Runtime.Serialization.SerializationInfo info, Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>The global variables of a runspace.</summary>
    public class SessionStateProxy
    {
        private readonly SessionContext _session;

        internal SessionStateProxy(SessionContext session)
        {
            _session = session;
        }

        public void SetVariable(string name, object value)
        {
            _session.GlobalScope.Set(name, value);
        }

        public object GetVariable(string name)
        {
            object value;
            return _session.GlobalScope.TryGet(name, out value) ? value : null;
        }
    }

    /// <summary>
    /// Commands run one after the other, each one's output going to the next one's input; Invoke
    /// returns what the last one outputs.
    /// </summary>
    public class Pipeline : IDisposable
    {
        private readonly Runspace _runspace;
        private readonly CommandCollection _commands = new CommandCollection();
        private PipelineState _state = PipelineState.NotStarted;
        private volatile PipelineRun _run;

        internal Pipeline(Runspace runspace)
        {
            _runspace = runspace;
        }

        public Runspace Runspace
        {
            get { return _runspace; }
        }

        public CommandCollection Commands
        {
            get { return _commands; }
        }

        public PipelineState State
        {
            get { return _state; }
        }

        /// <summary>Runs the commands; throws a RuntimeException (or subclass) on a terminating error.</summary>
        public Collection<PSObject> Invoke()
        {
            return Invoke(null);
        }

        /// <summary>Runs the commands with input as the first command's pipeline input.</summary>
        public Collection<PSObject> Invoke(IEnumerable input)
        {
            _runspace.EnsureOpened();
            if (_state != PipelineState.NotStarted)
            {
                throw new InvalidPipelineStateException("A pipeline can be invoked only once.");
            }

            if (_commands.Count == 0)
            {
                throw new PSInvalidOperationException("The pipeline has no command to run.");
            }

            _state = PipelineState.Running;
            var run = new PipelineRun(_runspace.Session);
            _run = run;
            try
            {
                List<object> output = run.Invoke(_commands, input);
                var results = new Collection<PSObject>();
                foreach (object o in output)
                {
                    if (o == null)
                    {
                        results.Add(null);
                    }
                    else
                    {
                        results.Add(PSObject.AsPSObject(o));
                    }
                }

                _state = run.StopRequested ? PipelineState.Stopped : PipelineState.Completed;
                return results;
            }
            catch (PipelineStoppedException)
            {
                _state = PipelineState.Stopped;
                throw;
            }
            catch
            {
                _state = PipelineState.Failed;
                throw;
            }
        }

        /// <summary>Asks a running Invoke (on another thread) to stop; it then throws PipelineStoppedException.</summary>
        public void Stop()
        {
            PipelineRun run = _run;
            if (run != null)
            {
                run.Stop();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>The commands of a pipeline.</summary>
    public sealed class CommandCollection : Collection<Command>
    {
        internal CommandCollection()
        {
        }

        /// <summary>Adds a command by name (a cmdlet, a built-in command or a script path).</summary>
        public void Add(string command)
        {
            Add(new Command(command));
        }

        /// <summary>Adds script text to run.</summary>
        public void AddScript(string scriptContents)
        {
            Add(new Command(scriptContents, true));
        }

        public void AddScript(string scriptContents, bool useLocalScope)
        {
            Add(new Command(scriptContents, true, useLocalScope));
        }
    }

    /// <summary>One command of a pipeline: a command name or path, or script text.</summary>
    public sealed class Command
    {
        private readonly CommandParameterCollection _parameters = new CommandParameterCollection();

        /// <summary>A command by name: a cmdlet, a built-in command or the path of a .ps1 file.</summary>
        public Command(string command)
            : this(command, false, false)
        {
        }

        /// <summary>A command by name, or script text when isScript is set.</summary>
        public Command(string command, bool isScript)
            : this(command, isScript, false)
        {
        }

        public Command(string command, bool isScript, bool useLocalScope)
        {
            if (command == null)
            {
                throw new PSArgumentNullException("command");
            }

            CommandText = command;
            IsScript = isScript;
            UseLocalScope = useLocalScope;
        }

        public string CommandText { get; private set; }

        public bool IsScript { get; private set; }

        public bool UseLocalScope { get; private set; }

        public CommandParameterCollection Parameters
        {
            get { return _parameters; }
        }

        public override string ToString()
        {
            return CommandText;
        }
    }

    /// <summary>The parameters given to a Command.</summary>
    public sealed class CommandParameterCollection : Collection<CommandParameter>
    {
        public CommandParameterCollection()
        {
        }

        /// <summary>A parameter with no value: a switch that is present.</summary>
        public void Add(string name)
        {
            Add(new CommandParameter(name));
        }

        public void Add(string name, object value)
        {
            Add(new CommandParameter(name, value));
        }
    }

    /// <summary>One parameter of a Command: a name (null for a positional value) and a value.</summary>
    public sealed class CommandParameter
    {
        public CommandParameter(string name)
            : this(name, null)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new PSArgumentNullException("name");
            }
        }

        public CommandParameter(string name, object value)
        {
            if (name != null && name.StartsWith("-", StringComparison.Ordinal))
            {
                name = name.Substring(1);
            }

            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}

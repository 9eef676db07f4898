// Stand-in for the PowerShell engine (System.Management.Automation): the interpreter's execution
// context (variables, error positions, command lookup) and the running of pipelines, both those
// built by a host (Pipeline.Invoke) and those written in scripts (a | b | c).

using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Threading;

namespace System.Management.Automation.Internal
{
    /// <summary>The state of a running pipeline: current scope, script and error being handled.</summary>
    internal sealed class ExecutionContext
    {
        public ExecutionContext(SessionContext session, PipelineRun run)
        {
            Session = session;
            Run = run;
            CurrentScope = session.GlobalScope;
            ScriptScope = session.GlobalScope;
        }

        public SessionContext Session { get; private set; }

        public PipelineRun Run { get; private set; }

        public Scope CurrentScope { get; set; }

        public Scope ScriptScope { get; set; }

        /// <summary>The error of the innermost catch block running ("throw" alone rethrows it).</summary>
        public ErrorRecord CurrentCatchError { get; set; }

        public void CheckStopped()
        {
            if (Run != null && Run.StopRequested)
            {
                throw new PipelineStoppedException();
            }
        }

        // ------------------------------------------------------------------ variables

        public object GetVariable(string name)
        {
            string scope;
            string bare = SplitScope(name, out scope);
            switch (scope)
            {
                case "env":
                    return Environment.GetEnvironmentVariable(bare);
                case "global":
                    return Lookup(Session.GlobalScope, bare);
                case "script":
                    return Lookup(ScriptScope, bare);
                case "variable":
                case "local":
                case "private":
                case null:
                    break;
                // Any other prefix, such as alias: or function:, gives null here, while PowerShell
                // reads that item from the drive of the same name.
                default:
                    return null;
            }

            // Unlike PowerShell, where $? turns false after a command fails, this stub always
            // gives true for $? (also with the local:, private: or variable: prefix).
            if (bare == "?")
            {
                return true;
            }

            return Lookup(CurrentScope, bare);
        }

        private static object Lookup(Scope scope, string name)
        {
            object value;
            return scope.TryGet(name, out value) ? value : null;
        }

        public object SetVariable(string name, object value)
        {
            return SetVariable(name, value, null);
        }

        /// <summary>Assigns a variable (typed when constraint is given); returns the value stored.</summary>
        public object SetVariable(string name, object value, Type constraint)
        {
            if (value == AutomationNull.Value)
            {
                value = null;
            }

            string scope;
            string bare = SplitScope(name, out scope);
            Scope target = CurrentScope;
            switch (scope)
            {
                case "env":
                    Environment.SetEnvironmentVariable(bare, value == null ? null : Converter.ToStringValue(value));
                    return value;
                case "global":
                    target = Session.GlobalScope;
                    break;
                case "script":
                    target = ScriptScope;
                    break;
            }

            if (constraint != null)
            {
                target.SetConstrained(bare, value, constraint);
                return value;
            }

            return target.Set(bare, value);
        }

        private static string SplitScope(string name, out string scope)
        {
            int colon = name.IndexOf(':');
            if (colon > 0)
            {
                scope = name.Substring(0, colon).ToLowerInvariant();
                return name.Substring(colon + 1);
            }

            scope = null;
            return name;
        }

        public string ToExpandedString(object value)
        {
            return Converter.ToStringValue(value);
        }

        public void AddError(ErrorRecord record)
        {
            var errors = GetVariable("global:Error") as ArrayList;
            if (errors != null && record != null)
            {
                errors.Insert(0, record);
            }
        }

        // ------------------------------------------------------------------ errors

        /// <summary>
        /// Makes any exception a RuntimeException whose ErrorRecord tells where in the script it
        /// happened (node's position unless it already has one). Flow control passes through.
        /// </summary>
        public Exception AttachPosition(Exception ex, Node node)
        {
            if (ex is FlowControlException || ex is ThreadAbortException)
            {
                return ex;
            }

            if (ex is TargetInvocationException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            var rte = ex as RuntimeException;
            if (rte != null)
            {
                ErrorRecord record = rte.ErrorRecord;
                if (record.InvocationInfo == null && node != null)
                {
                    record.InvocationInfo = node.MakeInvocationInfo(null);
                }

                return rte;
            }

            var wrapped = new RuntimeException(ex.Message, ex);
            ErrorRecord inner = (ex as IContainsErrorRecord) != null ? ((IContainsErrorRecord)ex).ErrorRecord : null;
            var er = inner != null ? new ErrorRecord(inner, ex) : new ErrorRecord(ex, ex.GetType().Name, ErrorCategory.NotSpecified, null);
            er.InvocationInfo = node != null ? node.MakeInvocationInfo(null) : null;
            wrapped.SetErrorRecord(er);
            return wrapped;
        }

        // ------------------------------------------------------------------ commands

        private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "echo", "Write-Output" },
            { "write", "Write-Output" },
            { "gi", "Get-Item" },
            { "gci", "Get-ChildItem" },
            { "dir", "Get-ChildItem" },
            { "ls", "Get-ChildItem" },
            { "asnp", "Add-PSSnapin" },
            { "gsnp", "Get-PSSnapin" },
            { "oh", "Out-Host" },
        };

        /// <summary>Creates the processor for a command of a script.</summary>
        public CommandProcessor CreateProcessor(CommandAst ast)
        {
            string name = ast.ResolveName(this);
            var args = new List<BindArgument>();
            foreach (CommandArgument argument in ast.Arguments)
            {
                var bind = new BindArgument { Name = argument.ParameterName, Node = argument };
                if (argument.IsParameter)
                {
                    bind.HasValue = argument.ColonForm;
                    if (argument.ColonForm)
                    {
                        bind.Value = Clean(argument.Value.Evaluate(this));
                    }
                }
                else
                {
                    bind.HasValue = true;
                    bind.Value = Clean(argument.Value.Evaluate(this));
                }

                args.Add(bind);
            }

            return CreateProcessor(name, args, ast, ast.DotSource);
        }

        private static object Clean(object value)
        {
            return value == AutomationNull.Value ? null : value;
        }

        /// <summary>Finds the command by name and creates its processor.</summary>
        public CommandProcessor CreateProcessor(string name, List<BindArgument> args, Node callSite, bool dotSource)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new CommandNotFoundException("The expression after '&' in a pipeline element produced an object that was not valid. It must result in a command name or a script file path.");
            }

            string resolved;
            // Only the few built-in aliases in the table above are known. PowerShell has many
            // more, and aliases made with Set-Alias also resolve there.
            if (!Aliases.TryGetValue(name, out resolved))
            {
                resolved = name;
            }

            CmdletInfo cmdlet = Session.FindCmdlet(resolved) ?? Builtins.Find(resolved);
            if (cmdlet != null)
            {
                return new CmdletProcessor(this, cmdlet, args, callSite, name);
            }

            // After cmdlets, this stub looks only for script files. PowerShell would also find
            // functions and native programs, including those found through the PATH variable,
            // before giving CommandNotFoundException.
            string path = ResolveScriptPath(name);
            if (path != null)
            {
                ScriptSource source = ScriptSource.FromFile(path);
                ScriptAst script = Parser.Parse(source);
                var info = new ExternalScriptInfo(Path.GetFileName(path), path);
                return new ScriptProcessor(this, script, info, args, callSite, dotSource ? ScriptScopeMode.DotSource : ScriptScopeMode.NewScope);
            }

            var ex = new CommandNotFoundException(string.Format(
                "The term '{0}' is not recognized as the name of a cmdlet, function, script file, or operable program. Check the spelling of the name, or if a path was included, verify that the path is correct and try again.",
                name));
            ex.CommandName = name;
            ex.SetErrorId("CommandNotFoundException");
            ex.SetErrorCategory(ErrorCategory.ObjectNotFound);
            ex.SetTargetObject(name);
            if (callSite != null)
            {
                ex.ErrorRecord.InvocationInfo = callSite.MakeInvocationInfo(null);
            }

            throw ex;
        }

        private static string ResolveScriptPath(string name)
        {
            if (name.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return null;
            }

            bool isPath = name.IndexOf('\\') >= 0 || name.IndexOf('/') >= 0;
            // A bare name ending in .ps1 is found relative to the current directory here.
            // PowerShell does not run a script from the current directory unless its path is
            // given, for example .\name.ps1.
            bool isScript = name.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase);
            if (!isPath && !isScript)
            {
                return null;
            }

            foreach (string candidate in new[] { name, name.Replace('\\', Path.DirectorySeparatorChar) })
            {
                try
                {
                    string full = Path.GetFullPath(candidate);
                    if (File.Exists(full))
                    {
                        return full;
                    }

                    if (!isScript && File.Exists(full + ".ps1"))
                    {
                        return full + ".ps1";
                    }
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        /// <summary>Runs a pipeline of a script, writing what its last command outputs to output.</summary>
        public void RunPipeline(PipelineAst pipeline, IPipe output)
        {
            var processors = new List<CommandProcessor>();
            Expression first = null;
            for (int i = 0; i < pipeline.Elements.Count; i++)
            {
                var command = pipeline.Elements[i] as CommandAst;
                if (command == null)
                {
                    first = (Expression)pipeline.Elements[i];
                    continue;
                }

                CommandProcessor processor = CreateProcessor(command);
                processor.Redirections = command.Redirections;
                processors.Add(processor);
            }

            IEnumerable input = null;
            if (first != null)
            {
                object value = first.Evaluate(this);
                if (value == AutomationNull.Value)
                {
                    input = new object[0];
                }
                else
                {
                    input = LanguagePrimitives.GetEnumerable(value) ?? new[] { value };
                }
            }

            PipelineRunner.Run(this, processors, input, output);
        }
    }

    /// <summary>Runs a chain of command processors, streaming objects from each to the next.</summary>
    internal static class PipelineRunner
    {
        public static void Run(ExecutionContext context, List<CommandProcessor> processors, IEnumerable input, IPipe output)
        {
            int count = processors.Count;
            for (int i = 0; i < count; i++)
            {
                CommandProcessor p = processors[i];
                IPipe downstream = i + 1 < count ? (IPipe)new ProcessorPipe(processors[i + 1]) : output;
                p.Downstream = ApplyRedirections(context, p, downstream);
                p.ExpectingInput = i > 0 || input != null;
                p.PipelinePosition = i + 1;
                p.PipelineLength = count;
            }

            try
            {
                for (int i = 0; i < count; i++)
                {
                    processors[i].DoBegin();
                }

                if (count > 0)
                {
                    if (input != null)
                    {
                        foreach (object item in input)
                        {
                            context.CheckStopped();
                            processors[0].DoProcess(item);
                        }
                    }
                    else
                    {
                        processors[0].DoProcess(AutomationNull.Value);
                    }

                    for (int i = 0; i < count; i++)
                    {
                        processors[i].DoEnd();
                    }
                }
            }
            finally
            {
                foreach (CommandProcessor p in processors)
                {
                    p.Dispose();
                }
            }
        }

        private static IPipe ApplyRedirections(ExecutionContext context, CommandProcessor processor, IPipe downstream)
        {
            if (processor.Redirections == null)
            {
                return downstream;
            }

            foreach (Redirection r in processor.Redirections)
            {
                // Only redirections of stream 0 or 1 take effect. PowerShell also honours other
                // streams, such as 2> for errors, which this stub ignores.
                if ((r.Stream == 1 || r.Stream == 0) && r.Target != null)
                {
                    object target = Operators.Unwrap(r.Target.Evaluate(context));
                    if (target == null)
                    {
                        downstream = NullPipe.Instance;
                    }
                    else
                    {
                        downstream = new FilePipe(Path.GetFullPath(Converter.ToStringValue(target)), r.Append);
                    }
                }
            }

            return downstream;
        }
    }

    /// <summary>Passes objects to the next processor of the pipeline.</summary>
    internal sealed class ProcessorPipe : IPipe
    {
        private readonly CommandProcessor _next;

        public ProcessorPipe(CommandProcessor next)
        {
            _next = next;
        }

        public void Write(object item)
        {
            _next.DoProcess(item);
        }
    }

    /// <summary>Writes objects as text lines to a file (> file, >> file).</summary>
    internal sealed class FilePipe : IPipe
    {
        private readonly string _path;

        public FilePipe(string path, bool append)
        {
            _path = path;
            if (!append)
            {
                File.WriteAllText(path, string.Empty);
            }
        }

        public void Write(object item)
        {
            File.AppendAllText(_path, OutputFormatter.Format(item) + Environment.NewLine);
        }
    }

    /// <summary>One stage of a pipeline.</summary>
    internal abstract class CommandProcessor : IDisposable
    {
        private bool _begun;
        private List<object> _pending;

        protected CommandProcessor(ExecutionContext context)
        {
            Context = context;
        }

        public ExecutionContext Context { get; private set; }

        public IPipe Downstream { get; set; }

        /// <summary>Whether objects come from a command or input before this one.</summary>
        public bool ExpectingInput { get; set; }

        public int PipelinePosition { get; set; }

        public int PipelineLength { get; set; }

        public List<Redirection> Redirections { get; set; }

        public void DoBegin()
        {
            Begin();
            _begun = true;
            if (_pending != null)
            {
                List<object> pending = _pending;
                _pending = null;
                foreach (object o in pending)
                {
                    Process(o);
                }
            }
        }

        /// <summary>One input object (AutomationNull.Value when the command has no input).</summary>
        public void DoProcess(object input)
        {
            if (!_begun)
            {
                (_pending ?? (_pending = new List<object>())).Add(input);
                return;
            }

            Process(input);
        }

        public void DoEnd()
        {
            End();
        }

        protected abstract void Begin();

        protected abstract void Process(object input);

        protected abstract void End();

        public virtual void Dispose()
        {
        }
    }

    /// <summary>How a script runs relative to its caller's variables.</summary>
    internal enum ScriptScopeMode
    {
        /// <summary>A new scope below the caller's (a script file called by name or with &amp;).</summary>
        NewScope,

        /// <summary>In the caller's scope (dot-sourced).</summary>
        DotSource,

        /// <summary>In the global scope (script text given to a pipeline).</summary>
        Global,
    }

    /// <summary>Runs a script (a file, or script text): binds its parameters, then runs its statements.</summary>
    internal sealed class ScriptProcessor : CommandProcessor
    {
        private readonly ScriptAst _script;
        private readonly CommandInfo _info;
        private readonly List<BindArgument> _args;
        private readonly Node _callSite;
        private readonly ScriptScopeMode _mode;
        private readonly List<object> _input = new List<object>();

        public ScriptProcessor(ExecutionContext context, ScriptAst script, CommandInfo info, List<BindArgument> args, Node callSite, ScriptScopeMode mode)
            : base(context)
        {
            _script = script;
            _info = info;
            _args = args ?? new List<BindArgument>();
            _callSite = callSite;
            _mode = mode;
        }

        protected override void Begin()
        {
        }

        protected override void Process(object input)
        {
            if (input != AutomationNull.Value)
            {
                _input.Add(input);
            }
        }

        protected override void End()
        {
            ExecutionContext context = Context;
            Scope savedScope = context.CurrentScope;
            Scope savedScriptScope = context.ScriptScope;
            Scope scope;
            switch (_mode)
            {
                case ScriptScopeMode.DotSource:
                    scope = savedScope;
                    break;
                case ScriptScopeMode.Global:
                    scope = context.Session.GlobalScope;
                    break;
                default:
                    scope = new Scope(savedScope);
                    break;
            }

            context.CurrentScope = scope;
            if (_mode != ScriptScopeMode.DotSource)
            {
                context.ScriptScope = scope;
            }

            // A dot-sourced script shares its caller's variables, but not the caller's automatic ones.
            var savedAutomatic = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
            if (_mode == ScriptScopeMode.DotSource)
            {
                foreach (string name in AutomaticVariables)
                {
                    savedAutomatic[name] = scope.GetLocal(name);
                }
            }

            try
            {
                var external = _info as ExternalScriptInfo;
                InvocationInfo invocation = _callSite != null ? _callSite.MakeInvocationInfo(_info) : new InvocationInfo { MyCommand = _info, InvocationName = _info != null ? _info.Name : string.Empty };
                invocation.MyCommand = _info;
                invocation.PipelineLength = PipelineLength;
                invocation.PipelinePosition = PipelinePosition;
                invocation.ExpectingInput = ExpectingInput;
                if (_mode != ScriptScopeMode.Global || external != null)
                {
                    scope.Set("MyInvocation", invocation);
                }

                if (external != null)
                {
                    scope.Set("PSScriptRoot", Path.GetDirectoryName(external.Path));
                    scope.Set("PSCommandPath", external.Path);
                }

                // This stub binds $input to an array. In PowerShell, $input in a script is an
                // enumerator that can be read only once.
                scope.Set("input", _input.ToArray());
                List<object> extra;
                try
                {
                    extra = Binder.BindScript(context, _script.Params, _args, _info, _callSite, PipelinePosition, invocation);
                }
                catch (RuntimeException ex)
                {
                    if (ex.ErrorRecord.InvocationInfo == null)
                    {
                        ex.ErrorRecord.InvocationInfo = invocation;
                    }

                    throw;
                }

                scope.Set("args", extra.ToArray());

                try
                {
                    _script.Body.Execute(context, Downstream);
                }
                catch (ReturnException)
                {
                }
                catch (BreakException)
                {
                }
                catch (ContinueException)
                {
                }
                catch (ExitException ex)
                {
                    context.Session.GlobalScope.Set("LASTEXITCODE", ex.ExitCode);
                    if (context.Session.HasHost)
                    {
                        context.Session.Host.SetShouldExit(ex.ExitCode);
                    }
                }
            }
            finally
            {
                foreach (KeyValuePair<string, Variable> pair in savedAutomatic)
                {
                    scope.RestoreLocal(pair.Key, pair.Value);
                }

                context.CurrentScope = savedScope;
                context.ScriptScope = savedScriptScope;
            }
        }

        private static readonly string[] AutomaticVariables = { "MyInvocation", "PSScriptRoot", "PSCommandPath", "input", "args", "PSBoundParameters" };
    }

    /// <summary>An argument of a command: a name (-Name) and/or a value.</summary>
    internal sealed class BindArgument
    {
        public string Name;
        public object Value;
        public bool HasValue;

        /// <summary>From the Command/CommandParameter API rather than script text.</summary>
        public bool FromApi;
        public Node Node;
    }

    /// <summary>Runs a Pipeline's commands for Pipeline.Invoke.</summary>
    internal sealed class PipelineRun
    {
        private readonly SessionContext _session;
        private volatile bool _stopRequested;

        public PipelineRun(SessionContext session)
        {
            _session = session;
        }

        public bool StopRequested
        {
            get { return _stopRequested; }
        }

        /// <summary>The cmdlet running now (for Stop).</summary>
        public Cmdlet CurrentCmdlet { get; set; }

        public void Stop()
        {
            _stopRequested = true;
            Cmdlet current = CurrentCmdlet;
            if (current != null)
            {
                try
                {
                    current.DoStopProcessing();
                }
                catch (Exception)
                {
                }
            }
        }

        public List<object> Invoke(CommandCollection commands, IEnumerable input)
        {
            var context = new ExecutionContext(_session, this);
            var output = new CollectingPipe();
            try
            {
                var processors = new List<CommandProcessor>();
                foreach (Command command in commands)
                {
                    processors.Add(CreateProcessor(context, command));
                }

                PipelineRunner.Run(context, processors, input, output);
                return output.Items;
            }
            catch (ExitException ex)
            {
                _session.GlobalScope.Set("LASTEXITCODE", ex.ExitCode);
                if (_session.HasHost)
                {
                    _session.Host.SetShouldExit(ex.ExitCode);
                }

                return output.Items;
            }
            catch (FlowControlException)
            {
                return output.Items;
            }
            catch (RuntimeException ex)
            {
                context.AddError(ex.ErrorRecord);
                throw;
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                var wrapped = (RuntimeException)context.AttachPosition(ex, null);
                context.AddError(wrapped.ErrorRecord);
                throw wrapped;
            }
        }

        private static CommandProcessor CreateProcessor(ExecutionContext context, Command command)
        {
            if (command.IsScript)
            {
                var source = new ScriptSource(command.CommandText, null);
                ScriptAst script = Parser.Parse(source);
                var info = new ScriptInfo(string.Empty, command.CommandText);
                var args = ToBindArguments(command);
                return new ScriptProcessor(context, script, info, args, null, command.UseLocalScope ? ScriptScopeMode.NewScope : ScriptScopeMode.Global);
            }

            return context.CreateProcessor(command.CommandText.Trim(), ToBindArguments(command), null, false);
        }

        private static List<BindArgument> ToBindArguments(Command command)
        {
            var args = new List<BindArgument>();
            foreach (CommandParameter p in command.Parameters)
            {
                args.Add(new BindArgument { Name = p.Name, Value = p.Value, HasValue = true, FromApi = true });
            }

            return args;
        }
    }
}

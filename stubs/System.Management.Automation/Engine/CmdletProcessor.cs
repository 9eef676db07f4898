// Stand-in for the PowerShell engine (System.Management.Automation): running a cmdlet in a
// pipeline (binding, Begin/Process/EndProcessing, wrapping what it throws) and the command runtime
// that carries its output and messages to the next command and to the host.

using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Management.Automation.Host;
using System.Reflection;
using System.Threading;

namespace System.Management.Automation.Internal
{
    /// <summary>Runs one cmdlet of a pipeline.</summary>
    internal sealed class CmdletProcessor : CommandProcessor
    {
        private readonly CmdletInfo _info;
        private readonly List<BindArgument> _args;
        private readonly Node _callSite;
        private readonly string _invocationName;
        private readonly CommandMeta _meta;
        private Cmdlet _cmdlet;
        private CmdletRuntime _runtime;
        private BindingResult _binding;
        private readonly Dictionary<ParameterMeta, object> _pipelineDefaults = new Dictionary<ParameterMeta, object>();
        private InvocationInfo _invocation;

        public CmdletProcessor(ExecutionContext context, CmdletInfo info, List<BindArgument> args, Node callSite, string invocationName)
            : base(context)
        {
            _info = info;
            _args = args;
            _callSite = callSite;
            _invocationName = invocationName;
            _meta = CommandMeta.ForCmdlet(info.ImplementingType);
        }

        public InvocationInfo Invocation
        {
            get { return _invocation; }
        }

        protected override void Begin()
        {
            Guard(() =>
            {
                _cmdlet = (Cmdlet)Activator.CreateInstance(_info.ImplementingType, true);
                _invocation = _callSite != null ? _callSite.MakeInvocationInfo(_info) : new InvocationInfo { MyCommand = _info };
                _invocation.MyCommand = _info;
                _invocation.InvocationName = _invocationName;
                _invocation.PipelineLength = PipelineLength;
                _invocation.PipelinePosition = PipelinePosition;
                _invocation.ExpectingInput = ExpectingInput;
                _runtime = new CmdletRuntime(this, Context);
                _cmdlet.CommandRuntime = _runtime;
                var psCmdlet = _cmdlet as PSCmdlet;
                if (psCmdlet != null)
                {
                    psCmdlet.MyInvocation = _invocation;
                    psCmdlet.SessionState = new SessionState(Context.CurrentScope);
                }

                BindCommandLine();
                Context.Run.CurrentCmdlet = _cmdlet;
                _cmdlet.DoBeginProcessing();
            });
        }

        private void BindCommandLine()
        {
            _binding = Binder.BindArguments(_meta, _args, ExpectingInput, false);
            string set = _binding.ParameterSet;
            var psCmdlet = _cmdlet as PSCmdlet;
            if (psCmdlet != null)
            {
                psCmdlet.InternalParameterSetName = set;
            }

            foreach (KeyValuePair<ParameterMeta, object> pair in _binding.Bound)
            {
                ParameterMeta p = pair.Key;
                object value = Binder.Convert(p, pair.Value, set);
                if (p.IsCommon)
                {
                    _runtime.SetCommonParameter(p.Name, value);
                    continue;
                }

                SetParameter(p, value);
            }

            // Mandatory parameters not given: asked from the host unless pipeline input can give them.
            var missing = _meta.Parameters.Where(p => !p.IsCommon && p.InSet(set) && p.IsMandatory(set) && !_binding.Bound.ContainsKey(p)
                && !(ExpectingInput && (p.FromPipeline(set) || p.FromPipelineByName(set)))).ToList();
            if (missing.Count > 0)
            {
                Dictionary<ParameterMeta, object> answers = Binder.PromptForMissing(Context, _info.Name, PipelinePosition, missing, set);
                foreach (KeyValuePair<ParameterMeta, object> pair in answers)
                {
                    object value = Binder.Convert(pair.Key, pair.Value, set);
                    SetParameter(pair.Key, value);
                    _binding.Bound[pair.Key] = value;
                }
            }

            if (ExpectingInput)
            {
                foreach (ParameterMeta p in _meta.Parameters)
                {
                    if (!p.IsCommon && !_binding.Bound.ContainsKey(p) && (p.FromPipeline(set) || p.FromPipelineByName(set)))
                    {
                        _pipelineDefaults[p] = p.GetValue(_cmdlet);
                    }
                }
            }
        }

        private void SetParameter(ParameterMeta p, object value)
        {
            try
            {
                p.SetValue(_cmdlet, value);
            }
            catch (TargetInvocationException ex)
            {
                Exception inner = ex.InnerException ?? ex;
                throw new ParameterBindingException(
                    string.Format(CultureInfo.InvariantCulture, "Cannot bind parameter '{0}'. {1}", p.Name, inner.Message),
                    inner) { ParameterName = p.Name };
            }

            _invocation.BoundParameters[p.Name] = value;
        }

        protected override void Process(object input)
        {
            Guard(() =>
            {
                Context.CheckStopped();
                if (input != AutomationNull.Value && !BindPipelineInput(input))
                {
                    return;
                }

                Context.Run.CurrentCmdlet = _cmdlet;
                _cmdlet.DoProcessRecord();
            });
        }

        /// <summary>Binds one pipeline object; false (after a non-terminating error) when it fits no parameter.</summary>
        private bool BindPipelineInput(object input)
        {
            string set = _binding.ParameterSet;
            foreach (KeyValuePair<ParameterMeta, object> pair in _pipelineDefaults)
            {
                pair.Key.SetValue(_cmdlet, pair.Value);
            }

            var boundNow = new HashSet<ParameterMeta>();
            foreach (ParameterMeta p in _pipelineDefaults.Keys)
            {
                if (p.FromPipeline(set))
                {
                    try
                    {
                        object value = Binder.Convert(p, input, set);
                        p.SetValue(_cmdlet, value);
                        boundNow.Add(p);
                        break;
                    }
                    catch (ParameterBindingException)
                    {
                    }
                }
            }

            foreach (ParameterMeta p in _pipelineDefaults.Keys)
            {
                object value;
                if (!boundNow.Contains(p) && p.FromPipelineByName(set) && Binder.TryGetPropertyByName(input, p, out value))
                {
                    p.SetValue(_cmdlet, Binder.Convert(p, value, set));
                    boundNow.Add(p);
                }
            }

            if (boundNow.Count == 0)
            {
                var ex = new ParameterBindingException("The input object cannot be bound to any parameters for the command either because the command does not take pipeline input or the input and its properties do not match any of the parameters that take pipeline input.");
                _runtime.WriteError(new ErrorRecord(ex, "InputObjectNotBound", ErrorCategory.InvalidArgument, input));
                return false;
            }

            var missing = _pipelineDefaults.Keys.Where(p => p.IsMandatory(set) && !boundNow.Contains(p)).ToList();
            if (missing.Count > 0)
            {
                ParameterBindingException ex = Binder.MissingMandatory(missing);
                _runtime.WriteError(new ErrorRecord(ex, "InputObjectNotBound", ErrorCategory.InvalidArgument, input));
                return false;
            }

            return true;
        }

        protected override void End()
        {
            Guard(() =>
            {
                Context.Run.CurrentCmdlet = _cmdlet;
                _cmdlet.DoEndProcessing();
            });
        }

        public override void Dispose()
        {
            var disposable = _cmdlet as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        /// <summary>Runs a step of the cmdlet, turning what it throws into a RuntimeException with the call's position.</summary>
        private void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex) when (!(ex is FlowControlException) && !(ex is ThreadAbortException))
            {
                throw Wrap(ex);
            }
        }

        private Exception Wrap(Exception ex)
        {
            if (ex is TargetInvocationException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            var rte = ex as RuntimeException;
            if (rte != null)
            {
                if (rte.ErrorRecord.InvocationInfo == null)
                {
                    rte.ErrorRecord.InvocationInfo = MakeInvocationInfo();
                }

                return rte;
            }

            var wrapped = new CmdletInvocationException(ex.Message, ex);
            var container = ex as IContainsErrorRecord;
            ErrorRecord record = container != null ? new ErrorRecord(container.ErrorRecord, ex) : new ErrorRecord(ex, ex.GetType().FullName, ErrorCategory.NotSpecified, null);
            record.InvocationInfo = MakeInvocationInfo();
            wrapped.SetErrorRecord(record);
            return wrapped;
        }

        public InvocationInfo MakeInvocationInfo()
        {
            InvocationInfo info = _callSite != null ? _callSite.MakeInvocationInfo(_info) : new InvocationInfo { MyCommand = _info };
            info.InvocationName = _invocationName;
            info.PipelineLength = PipelineLength;
            info.PipelinePosition = PipelinePosition;
            return info;
        }

        public string CommandName
        {
            get { return _info.Name; }
        }
    }

    /// <summary>Carries a cmdlet's output to the next command and its messages to the host.</summary>
    internal sealed class CmdletRuntime : ICommandRuntime
    {
        private readonly CmdletProcessor _processor;
        private readonly ExecutionContext _context;
        private readonly long _sourceId;
        private ActionPreference? _errorAction;
        private ActionPreference? _warningAction;
        private bool _whatIf;

        public CmdletRuntime(CmdletProcessor processor, ExecutionContext context)
        {
            _processor = processor;
            _context = context;
            _sourceId = context.Session.NextSourceId();
        }

        public PSHost Host
        {
            get { return _context.Session.Host; }
        }

        public bool IsStopping
        {
            get { return _context.Run != null && _context.Run.StopRequested; }
        }

        /// <summary>Whether -ErrorAction was given to the command.</summary>
        public bool HasErrorAction
        {
            get { return _errorAction.HasValue; }
        }

        internal ExecutionContext Context
        {
            get { return _context; }
        }

        internal CmdletProcessor Processor
        {
            get { return _processor; }
        }

        public void SetCommonParameter(string name, object value)
        {
            // Only ErrorAction, WarningAction and WhatIf are kept in this stub; other common
            // parameters such as -Verbose, -Debug, -ErrorVariable and -Confirm are dropped, unlike
            // PowerShell, which honors them.
            switch (name)
            {
                case "ErrorAction":
                    _errorAction = (ActionPreference)value;
                    break;
                case "WarningAction":
                    _warningAction = (ActionPreference)value;
                    break;
                case "WhatIf":
                    _whatIf = ((SwitchParameter)value).IsPresent;
                    break;
            }
        }

        private PSHostUserInterface UI
        {
            get { return _context.Session.Host.UI; }
        }

        private void CheckStopped()
        {
            if (IsStopping)
            {
                throw new PipelineStoppedException();
            }
        }

        private ActionPreference Preference(ActionPreference? explicitValue, string variable, ActionPreference fallback)
        {
            if (explicitValue.HasValue)
            {
                return explicitValue.Value;
            }

            object value = _context.GetVariable(variable);
            ActionPreference result;
            return value != null && LanguagePrimitives.TryConvertTo(value, out result) ? result : fallback;
        }

        public void WriteObject(object sendToPipeline)
        {
            CheckStopped();
            _processor.Downstream.Write(sendToPipeline);
        }

        public void WriteObject(object sendToPipeline, bool enumerateCollection)
        {
            CheckStopped();
            if (enumerateCollection)
            {
                IEnumerable items = LanguagePrimitives.GetEnumerable(sendToPipeline);
                if (items != null)
                {
                    foreach (object item in items)
                    {
                        _processor.Downstream.Write(item);
                    }

                    return;
                }
            }

            _processor.Downstream.Write(sendToPipeline);
        }

        public void WriteError(ErrorRecord errorRecord)
        {
            CheckStopped();
            if (errorRecord.InvocationInfo == null)
            {
                errorRecord.InvocationInfo = _processor.MakeInvocationInfo();
            }

            // An Inquire preference is treated like Continue in this stub, unlike PowerShell,
            // which asks the user whether to go on.
            ActionPreference preference = Preference(_errorAction, "ErrorActionPreference", ActionPreference.Continue);
            if (preference == ActionPreference.Stop)
            {
                var ex = new ActionPreferenceStopException(
                    "Command execution stopped because the preference variable \"ErrorActionPreference\" or common parameter is set to Stop: " + errorRecord,
                    errorRecord.Exception);
                ex.SetErrorRecord(errorRecord);
                throw ex;
            }

            if (preference == ActionPreference.Ignore)
            {
                return;
            }

            _context.AddError(errorRecord);
            if (preference != ActionPreference.SilentlyContinue && UI != null)
            {
                UI.WriteErrorLine(FormatError(errorRecord));
            }
        }

        private string FormatError(ErrorRecord record)
        {
            string text = record.ToString();
            string name = _processor.CommandName;
            if (string.Equals(name, "Write-Error", StringComparison.OrdinalIgnoreCase))
            {
                return text;
            }

            return string.IsNullOrEmpty(name) ? text : name + " : " + text;
        }

        public void WriteWarning(string text)
        {
            CheckStopped();
            ActionPreference preference = Preference(_warningAction, "WarningPreference", ActionPreference.Continue);
            if (preference == ActionPreference.Stop)
            {
                var ex = new ActionPreferenceStopException("Command execution stopped because the preference variable \"WarningPreference\" or common parameter is set to Stop: " + text);
                throw ex;
            }

            if (preference == ActionPreference.SilentlyContinue || preference == ActionPreference.Ignore)
            {
                return;
            }

            if (UI != null)
            {
                UI.WriteWarningLine(text);
            }
        }

        /// <summary>
        /// Verbose text always reaches the host in this stub, unlike PowerShell, which shows it
        /// only when -Verbose is given or $VerbosePreference allows it.
        /// </summary>
        public void WriteVerbose(string text)
        {
            CheckStopped();
            if (UI != null)
            {
                UI.WriteVerboseLine(text);
            }
        }

        /// <summary>
        /// Debug text always reaches the host in this stub, unlike PowerShell, which honors -Debug
        /// and $DebugPreference.
        /// </summary>
        public void WriteDebug(string text)
        {
            CheckStopped();
            if (UI != null)
            {
                UI.WriteDebugLine(text);
            }
        }

        public void WriteProgress(ProgressRecord progressRecord)
        {
            WriteProgress(_sourceId, progressRecord);
        }

        public void WriteProgress(long sourceId, ProgressRecord progressRecord)
        {
            CheckStopped();
            if (UI != null)
            {
                UI.WriteProgress(sourceId, progressRecord);
            }
        }

        /// <summary>
        /// Does nothing in this stub, unlike PowerShell, which writes the text to the pipeline
        /// execution log when logging is enabled.
        /// </summary>
        public void WriteCommandDetail(string text)
        {
        }

        public bool ShouldProcess(string target)
        {
            return ShouldProcess(target, _processor.CommandName);
        }

        public bool ShouldProcess(string target, string action)
        {
            ShouldProcessReason reason;
            return ShouldProcess(
                string.Format(CultureInfo.CurrentCulture, "Performing operation \"{0}\" on Target \"{1}\".", action, target),
                null,
                null,
                out reason);
        }

        public bool ShouldProcess(string verboseDescription, string verboseWarning, string caption)
        {
            ShouldProcessReason reason;
            return ShouldProcess(verboseDescription, verboseWarning, caption, out reason);
        }

        /// <summary>
        /// Only WhatIf is checked in this stub, and it never prompts; PowerShell also asks for
        /// confirmation when -Confirm is given or ConfirmImpact reaches $ConfirmPreference.
        /// </summary>
        public bool ShouldProcess(string verboseDescription, string verboseWarning, string caption, out ShouldProcessReason shouldProcessReason)
        {
            CheckStopped();
            bool whatIf = _whatIf || LanguagePrimitives.IsTrue(_context.GetVariable("WhatIfPreference"));
            if (whatIf)
            {
                shouldProcessReason = ShouldProcessReason.WhatIf;
                if (UI != null)
                {
                    UI.WriteLine("What if: " + verboseDescription);
                }

                return false;
            }

            shouldProcessReason = ShouldProcessReason.None;
            return true;
        }

        public bool ShouldContinue(string query, string caption)
        {
            bool yesToAll = false;
            bool noToAll = false;
            return ShouldContinue(query, caption, ref yesToAll, ref noToAll);
        }

        public bool ShouldContinue(string query, string caption, ref bool yesToAll, ref bool noToAll)
        {
            CheckStopped();
            if (yesToAll)
            {
                return true;
            }

            if (noToAll)
            {
                return false;
            }

            if (!_context.Session.HasHost || UI == null)
            {
                return true;
            }

            var choices = new Collection<ChoiceDescription>
            {
                new ChoiceDescription("&Yes"),
                new ChoiceDescription("Yes to &All"),
                new ChoiceDescription("&No"),
                new ChoiceDescription("No to A&ll"),
            };
            int answer = UI.PromptForChoice(caption, query, choices, 0);
            switch (answer)
            {
                case 1:
                    yesToAll = true;
                    return true;
                case 2:
                    return false;
                case 3:
                    noToAll = true;
                    return false;
                default:
                    return true;
            }
        }

        public void ThrowTerminatingError(ErrorRecord errorRecord)
        {
            if (errorRecord.InvocationInfo == null)
            {
                errorRecord.InvocationInfo = _processor.MakeInvocationInfo();
            }

            var ex = new CmdletInvocationException(errorRecord.ToString(), errorRecord.Exception);
            ex.SetErrorRecord(errorRecord);
            throw ex;
        }
    }

    /// <summary>The runtime of a cmdlet run with Cmdlet.Invoke: output is collected, messages dropped.</summary>
    internal sealed class DefaultCommandRuntime : ICommandRuntime
    {
        public readonly List<object> Output = new List<object>();

        public PSHost Host
        {
            get { return null; }
        }

        public void WriteDebug(string text)
        {
        }

        public void WriteError(ErrorRecord errorRecord)
        {
            throw errorRecord.Exception;
        }

        public void WriteObject(object sendToPipeline)
        {
            Output.Add(sendToPipeline);
        }

        public void WriteObject(object sendToPipeline, bool enumerateCollection)
        {
            IEnumerable items = enumerateCollection ? LanguagePrimitives.GetEnumerable(sendToPipeline) : null;
            if (items == null)
            {
                Output.Add(sendToPipeline);
                return;
            }

            foreach (object item in items)
            {
                Output.Add(item);
            }
        }

        public void WriteProgress(ProgressRecord progressRecord)
        {
        }

        public void WriteProgress(long sourceId, ProgressRecord progressRecord)
        {
        }

        public void WriteVerbose(string text)
        {
        }

        public void WriteWarning(string text)
        {
        }

        public void WriteCommandDetail(string text)
        {
        }

        public bool ShouldProcess(string target)
        {
            return true;
        }

        public bool ShouldProcess(string target, string action)
        {
            return true;
        }

        public bool ShouldProcess(string verboseDescription, string verboseWarning, string caption)
        {
            return true;
        }

        public bool ShouldProcess(string verboseDescription, string verboseWarning, string caption, out ShouldProcessReason shouldProcessReason)
        {
            shouldProcessReason = ShouldProcessReason.None;
            return true;
        }

        public bool ShouldContinue(string query, string caption)
        {
            return true;
        }

        public bool ShouldContinue(string query, string caption, ref bool yesToAll, ref bool noToAll)
        {
            return true;
        }

        public void ThrowTerminatingError(ErrorRecord errorRecord)
        {
            throw errorRecord.Exception;
        }
    }
}

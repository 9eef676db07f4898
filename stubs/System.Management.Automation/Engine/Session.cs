// Stand-in for the PowerShell engine (System.Management.Automation): the state of a runspace
// (host, global variables, added snap-ins and their cmdlets), variable scopes, and the default
// host used by a runspace made without one.

using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading;

namespace System.Management.Automation.Internal
{
    /// <summary>A variable: its value and, for a typed variable, the type its values are converted to.</summary>
    internal sealed class Variable
    {
        public object Value;
        public Type Constraint;
    }

    /// <summary>A scope of variables; reading looks in the parent scopes too, assigning sets here.</summary>
    internal sealed class Scope
    {
        private readonly Dictionary<string, Variable> _variables = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);

        public Scope(Scope parent)
        {
            Parent = parent;
        }

        public Scope Parent { get; private set; }

        public Variable Find(string name)
        {
            for (Scope s = this; s != null; s = s.Parent)
            {
                Variable v;
                if (s._variables.TryGetValue(name, out v))
                {
                    return v;
                }
            }

            return null;
        }

        public bool TryGet(string name, out object value)
        {
            Variable v = Find(name);
            value = v != null ? v.Value : null;
            return v != null;
        }

        /// <summary>Sets the variable of this scope (converting to its type when it has one).</summary>
        public object Set(string name, object value)
        {
            Variable v;
            if (_variables.TryGetValue(name, out v))
            {
                if (v.Constraint != null)
                {
                    value = Converter.Convert(value, v.Constraint, false);
                }

                v.Value = value;
                return value;
            }

            Variable outer = Parent != null ? Parent.Find(name) : null;
            v = new Variable { Value = value };
            if (outer != null && outer.Constraint != null)
            {
                v.Constraint = outer.Constraint;
                v.Value = value = Converter.Convert(value, outer.Constraint, false);
            }

            _variables[name] = v;
            return value;
        }

        /// <summary>A copy of the variable of this scope itself (not of a parent), or null.</summary>
        public Variable GetLocal(string name)
        {
            Variable v;
            return _variables.TryGetValue(name, out v) ? new Variable { Value = v.Value, Constraint = v.Constraint } : null;
        }

        /// <summary>Puts back a variable saved with GetLocal (null removes it).</summary>
        public void RestoreLocal(string name, Variable saved)
        {
            if (saved == null)
            {
                _variables.Remove(name);
            }
            else
            {
                _variables[name] = saved;
            }
        }

        public void SetConstrained(string name, object value, Type constraint)
        {
            _variables[name] = new Variable { Value = value, Constraint = constraint };
        }

        public void Remove(string name)
        {
            _variables.Remove(name);
        }
    }

    /// <summary>What a runspace keeps between pipelines.</summary>
    internal sealed class SessionContext
    {
        private readonly Dictionary<string, CmdletInfo> _cmdlets = new Dictionary<string, CmdletInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly List<PSSnapInInfo> _snapIns = new List<PSSnapInInfo>();
        private long _nextSourceId = 1;

        public SessionContext(PSHost host, Runspace runspace)
        {
            HasHost = host != null;
            Host = host ?? new DefaultHost();
            Runspace = runspace;
            // Only the variables set below start in the global scope; PowerShell's global scope
            // also starts with many other automatic and preference variables, such as $PWD,
            // $MaximumErrorCount and $ErrorView.
            GlobalScope = new Scope(null);
            GlobalScope.Set("Host", Host);
            GlobalScope.Set("ErrorActionPreference", ActionPreference.Continue);
            GlobalScope.Set("WarningPreference", ActionPreference.Continue);
            GlobalScope.Set("VerbosePreference", ActionPreference.SilentlyContinue);
            GlobalScope.Set("DebugPreference", ActionPreference.SilentlyContinue);
            GlobalScope.Set("ProgressPreference", ActionPreference.Continue);
            // This is a plain string here, whereas PowerShell's $ConfirmPreference holds a
            // ConfirmImpact value.
            GlobalScope.Set("ConfirmPreference", "High");
            GlobalScope.Set("WhatIfPreference", false);
            GlobalScope.Set("Error", new ArrayList());
            // This is the program's base folder, whereas PowerShell sets $PSHOME to the folder
            // PowerShell is installed in.
            GlobalScope.Set("PSHOME", AppDomain.CurrentDomain.BaseDirectory);
            GlobalScope.Set("ShellId", "Microsoft.PowerShell");
            GlobalScope.Set("PID", System.Diagnostics.Process.GetCurrentProcess().Id);
            GlobalScope.Set("HOME", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            // This table has only three keys, whereas PowerShell 2.0's $PSVersionTable also has
            // BuildVersion, PSCompatibleVersions, SerializationVersion and WSManStackVersion.
            var versionTable = new Hashtable(StringComparer.OrdinalIgnoreCase);
            versionTable["PSVersion"] = new Version(2, 0);
            versionTable["CLRVersion"] = Environment.Version;
            versionTable["PSRemotingProtocolVersion"] = new Version(2, 1);
            GlobalScope.Set("PSVersionTable", versionTable);
        }

        /// <summary>The host; a DefaultHost (which drops output and cannot prompt) when none was given.</summary>
        public PSHost Host { get; private set; }

        /// <summary>Whether the runspace was made with a host.</summary>
        public bool HasHost { get; private set; }

        public Runspace Runspace { get; private set; }

        public Scope GlobalScope { get; private set; }

        public IList<PSSnapInInfo> SnapIns
        {
            get { return _snapIns; }
        }

        public long NextSourceId()
        {
            return Interlocked.Increment(ref _nextSourceId);
        }

        public CmdletInfo FindCmdlet(string name)
        {
            CmdletInfo info;
            return _cmdlets.TryGetValue(name, out info) ? info : null;
        }

        /// <summary>Makes the cmdlets of the snap-in's assembly callable; returns its info.</summary>
        public PSSnapInInfo AddSnapIn(SnapInEntry entry)
        {
            // A snap-in that was added before is handed back with no error, whereas PowerShell
            // reports adding a snap-in that is already added as an error.
            foreach (PSSnapInInfo existing in _snapIns)
            {
                if (string.Equals(existing.Name, entry.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return existing;
                }
            }

            var info = new PSSnapInInfo(
                entry.Name,
                entry.Assembly.FullName,
                SafeLocation(entry.Assembly),
                entry.Assembly.GetName().Version,
                entry.Description,
                entry.Vendor);
            // Only cmdlets are taken from the assembly, whereas PowerShell also registers a
            // snap-in's providers and the type and format files it names.
            foreach (Type t in AssemblyLoader.GetTypes(entry.Assembly))
            {
                if (t.IsAbstract || !(t.IsPublic || t.IsNestedPublic) || !typeof(Cmdlet).IsAssignableFrom(t))
                {
                    continue;
                }

                object[] attributes = t.GetCustomAttributes(typeof(CmdletAttribute), false);
                if (attributes.Length == 0)
                {
                    continue;
                }

                var attribute = (CmdletAttribute)attributes[0];
                var cmdlet = new CmdletInfo(attribute.VerbName, attribute.NounName, t, info);
                _cmdlets[cmdlet.Name] = cmdlet;
            }

            _snapIns.Add(info);
            return info;
        }

        private static string SafeLocation(Reflection.Assembly a)
        {
            try
            {
                return a.Location;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>The host of a runspace made without one: output is dropped, prompts fail.</summary>
    internal sealed class DefaultHost : PSHost
    {
        private readonly Guid _id = Guid.NewGuid();
        private readonly DefaultHostUserInterface _ui = new DefaultHostUserInterface();

        public override string Name
        {
            get { return "Default Host"; }
        }

        public override Version Version
        {
            get { return new Version(1, 0); }
        }

        public override Guid InstanceId
        {
            get { return _id; }
        }

        public override PSHostUserInterface UI
        {
            get { return _ui; }
        }

        public override CultureInfo CurrentCulture
        {
            get { return Thread.CurrentThread.CurrentCulture; }
        }

        public override CultureInfo CurrentUICulture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
        }

        public override void SetShouldExit(int exitCode)
        {
        }

        public override void EnterNestedPrompt()
        {
            throw NoInteraction();
        }

        public override void ExitNestedPrompt()
        {
            throw NoInteraction();
        }

        public override void NotifyBeginApplication()
        {
        }

        public override void NotifyEndApplication()
        {
        }

        internal static Exception NoInteraction()
        {
            return new PSInvalidOperationException("A command that prompts the user failed because the host program or the command type does not support user interaction.");
        }
    }

    internal sealed class DefaultHostUserInterface : PSHostUserInterface
    {
        public override PSHostRawUserInterface RawUI
        {
            get { return null; }
        }

        public override string ReadLine()
        {
            throw DefaultHost.NoInteraction();
        }

        public override SecureString ReadLineAsSecureString()
        {
            throw DefaultHost.NoInteraction();
        }

        public override void Write(string value)
        {
        }

        public override void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
        }

        public override void WriteLine(string value)
        {
        }

        public override void WriteErrorLine(string value)
        {
        }

        public override void WriteDebugLine(string message)
        {
        }

        public override void WriteProgress(long sourceId, ProgressRecord record)
        {
        }

        public override void WriteVerboseLine(string message)
        {
        }

        public override void WriteWarningLine(string message)
        {
        }

        public override Dictionary<string, PSObject> Prompt(string caption, string message, Collection<FieldDescription> descriptions)
        {
            throw DefaultHost.NoInteraction();
        }

        public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName)
        {
            throw DefaultHost.NoInteraction();
        }

        public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName, PSCredentialTypes allowedCredentialTypes, PSCredentialUIOptions options)
        {
            throw DefaultHost.NoInteraction();
        }

        public override int PromptForChoice(string caption, string message, Collection<ChoiceDescription> choices, int defaultChoice)
        {
            throw DefaultHost.NoInteraction();
        }
    }
}

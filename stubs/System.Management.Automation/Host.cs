// Stand-in for the PowerShell engine (System.Management.Automation.Host): the classes a program
// derives from to host the engine (PSHost, PSHostUserInterface, PSHostRawUserInterface) and the
// descriptions of prompts (FieldDescription, ChoiceDescription).

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Security;

namespace System.Management.Automation.Host
{
    /// <summary>The program hosting the engine: the engine calls it to talk to the user and to exit.</summary>
    public abstract class PSHost
    {
        protected PSHost()
        {
        }

        public abstract string Name { get; }

        public abstract Version Version { get; }

        public abstract Guid InstanceId { get; }

        /// <summary>The user interface; null when the host has none.</summary>
        public abstract PSHostUserInterface UI { get; }

        public abstract CultureInfo CurrentCulture { get; }

        public abstract CultureInfo CurrentUICulture { get; }

        /// <summary>Host-specific data scripts can reach as $host.PrivateData.</summary>
        public virtual PSObject PrivateData
        {
            get { return null; }
        }

        /// <summary>Called by "exit N" in a script with N (0 for a plain exit).</summary>
        public abstract void SetShouldExit(int exitCode);

        public abstract void EnterNestedPrompt();

        public abstract void ExitNestedPrompt();

        public abstract void NotifyBeginApplication();

        public abstract void NotifyEndApplication();
    }

    /// <summary>The host's text and prompt interface.</summary>
    public abstract class PSHostUserInterface
    {
        protected PSHostUserInterface()
        {
        }

        /// <summary>The host's low-level console (null when it has none).</summary>
        public abstract PSHostRawUserInterface RawUI { get; }

        public abstract string ReadLine();

        public abstract SecureString ReadLineAsSecureString();

        public abstract void Write(string value);

        public abstract void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value);

        public abstract void WriteLine(string value);

        /// <summary>Writes an empty line.</summary>
        public virtual void WriteLine()
        {
            WriteLine(string.Empty);
        }

        /// <summary>Writes a line in colours (by default: Write in colours, then a new line).</summary>
        public virtual void WriteLine(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
            if (value != null && value.Length != 0)
            {
                Write(foregroundColor, backgroundColor, value);
            }

            Write("\n");
        }

        public abstract void WriteErrorLine(string value);

        public abstract void WriteDebugLine(string message);

        public abstract void WriteProgress(long sourceId, ProgressRecord record);

        public abstract void WriteVerboseLine(string message);

        public abstract void WriteWarningLine(string message);

        /// <summary>Asks the user for the values of the fields; returns them by field name.</summary>
        public abstract Dictionary<string, PSObject> Prompt(string caption, string message, Collection<FieldDescription> descriptions);

        public abstract PSCredential PromptForCredential(string caption, string message, string userName, string targetName);

        public abstract PSCredential PromptForCredential(string caption, string message, string userName, string targetName, PSCredentialTypes allowedCredentialTypes, PSCredentialUIOptions options);

        /// <summary>Asks the user to pick one of the choices; returns its index.</summary>
        public abstract int PromptForChoice(string caption, string message, Collection<ChoiceDescription> choices, int defaultChoice);
    }

    /// <summary>
    /// The host's low-level console interface. The engine never uses it, and hosts that have none
    /// return null from PSHostUserInterface.RawUI.
    /// </summary>
    public abstract class PSHostRawUserInterface
    {
        protected PSHostRawUserInterface()
        {
        }
    }

    /// <summary>One value asked from the user by PSHostUserInterface.Prompt.</summary>
    public class FieldDescription
    {
        private readonly string _name;
        private string _label = string.Empty;
        private string _parameterTypeName;
        private string _parameterTypeFullName;
        private string _parameterAssemblyFullName;
        private string _helpMessage = string.Empty;

        public FieldDescription(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new PSArgumentException("The field name cannot be null or empty.", "name");
            }

            _name = name;
        }

        /// <summary>The key of the field's value in the dictionary Prompt returns.</summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>The text shown to the user (may hold an &amp; before the hot key).</summary>
        public string Label
        {
            get { return _label; }
            set { _label = FieldDescription.NotNull(value, "value"); }
        }

        /// <summary>The short name of the value's type (string when not set).</summary>
        public string ParameterTypeName
        {
            get { return TypeNamePart(() => _parameterTypeName); }
        }

        /// <summary>The full name of the value's type (System.String when not set).</summary>
        public string ParameterTypeFullName
        {
            get { return TypeNamePart(() => _parameterTypeFullName); }
        }

        /// <summary>The assembly-qualified name of the value's type.</summary>
        public string ParameterAssemblyFullName
        {
            get { return TypeNamePart(() => _parameterAssemblyFullName); }
        }

        public string HelpMessage
        {
            get { return _helpMessage; }
            set { _helpMessage = FieldDescription.NotNull(value, "value"); }
        }

        public bool IsMandatory { get; set; }

        public PSObject DefaultValue { get; set; }

        public Collection<Attribute> Attributes { get; } = new Collection<Attribute>();

        internal static string NotNull(string value, string paramName)
        {
            if (value == null)
            {
                throw new PSArgumentNullException(paramName);
            }

            return value;
        }

        /// <summary>One of the type's names; the type is string when that name is not set.</summary>
        private string TypeNamePart(Func<string> part)
        {
            if (string.IsNullOrEmpty(part()))
            {
                SetParameterType(typeof(string));
            }

            return part();
        }

        /// <summary>Sets ParameterTypeName, ParameterTypeFullName and ParameterAssemblyFullName from the type.</summary>
        public void SetParameterType(Type parameterType)
        {
            if (parameterType == null)
            {
                throw new PSArgumentNullException("parameterType");
            }

            _parameterTypeName = parameterType.Name;
            _parameterTypeFullName = parameterType.FullName;
            _parameterAssemblyFullName = parameterType.AssemblyQualifiedName;
        }
    }

    /// <summary>One of the choices offered by PSHostUserInterface.PromptForChoice.</summary>
    public sealed class ChoiceDescription
    {
        private readonly string _label;
        private string _helpMessage = string.Empty;

        public ChoiceDescription(string label)
        {
            if (string.IsNullOrEmpty(label))
            {
                throw new PSArgumentException("The label cannot be null or empty.", "label");
            }

            _label = label;
        }

        public ChoiceDescription(string label, string helpMessage)
            : this(label)
        {
            _helpMessage = FieldDescription.NotNull(helpMessage, "helpMessage");
        }

        public string Label
        {
            get { return _label; }
        }

        public string HelpMessage
        {
            get { return _helpMessage; }
            set { _helpMessage = FieldDescription.NotNull(value, "value"); }
        }
    }
}

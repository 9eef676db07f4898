// Stand-in for the PowerShell engine (System.Management.Automation): InvocationInfo (where and how
// a command was called) and the CommandInfo classes describing commands.

using System.Collections.Generic;
using System.Text;

namespace System.Management.Automation
{
    /// <summary>The kinds of command.</summary>
    [Flags]
    public enum CommandTypes
    {
        Alias = 1,
        Function = 2,
        Filter = 4,
        Cmdlet = 8,
        ExternalScript = 16,
        Application = 32,
        Script = 64,
        All = Alias | Function | Filter | Cmdlet | ExternalScript | Application | Script,
    }

    /// <summary>Describes a command.</summary>
    [Serializable]
    public abstract class CommandInfo
    {
        internal CommandInfo(string name, CommandTypes type)
        {
            Name = name;
            CommandType = type;
        }

        public string Name { get; private set; }

        public CommandTypes CommandType { get; private set; }

        public virtual string Definition
        {
            get { return Name; }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A cmdlet: the class implementing it.</summary>
    [Serializable]
    public class CmdletInfo : CommandInfo
    {
        internal CmdletInfo(string verb, string noun, Type implementingType, PSSnapInInfo snapIn)
            : base(verb + "-" + noun, CommandTypes.Cmdlet)
        {
            Verb = verb;
            Noun = noun;
            ImplementingType = implementingType;
            PSSnapIn = snapIn;
        }

        public string Verb { get; private set; }

        public string Noun { get; private set; }

        public Type ImplementingType { get; private set; }

        [field: NonSerialized]
        public PSSnapInInfo PSSnapIn { get; private set; }

        public override string Definition
        {
            get { return ImplementingType != null ? ImplementingType.FullName : Name; }
        }
    }

    /// <summary>A script file (.ps1).</summary>
    [Serializable]
    public class ExternalScriptInfo : CommandInfo
    {
        internal ExternalScriptInfo(string name, string path)
            : base(name, CommandTypes.ExternalScript)
        {
            Path = path;
        }

        /// <summary>The full path of the script file.</summary>
        public string Path { get; private set; }

        public override string Definition
        {
            get { return Path; }
        }
    }

    /// <summary>A piece of script text.</summary>
    [Serializable]
    public class ScriptInfo : CommandInfo
    {
        internal ScriptInfo(string name, string text)
            : base(name, CommandTypes.Script)
        {
            Text = text;
        }

        internal string Text { get; private set; }

        public override string Definition
        {
            get { return Text; }
        }
    }

    /// <summary>How and where a command was called; PositionMessage shows the place in the script.</summary>
    [Serializable]
    public class InvocationInfo
    {
        [NonSerialized]
        private Dictionary<string, object> _boundParameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        [NonSerialized]
        private List<object> _unboundArguments = new List<object>();

        internal InvocationInfo()
        {
            ScriptName = string.Empty;
            Line = string.Empty;
            InvocationName = string.Empty;
        }

        /// <summary>The command called.</summary>
        public CommandInfo MyCommand { get; internal set; }

        /// <summary>The name the command was called by.</summary>
        public string InvocationName { get; internal set; }

        /// <summary>The script file the call is in; empty for script text.</summary>
        public string ScriptName { get; internal set; }

        /// <summary>The 1-based line of the call.</summary>
        public int ScriptLineNumber { get; internal set; }

        /// <summary>The 1-based column of the call.</summary>
        public int OffsetInLine { get; internal set; }

        /// <summary>The text of the line of the call.</summary>
        public string Line { get; internal set; }

        public int PipelineLength { get; internal set; }

        public int PipelinePosition { get; internal set; }

        public bool ExpectingInput { get; internal set; }

        public Dictionary<string, object> BoundParameters
        {
            get { return _boundParameters ?? (_boundParameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)); }
        }

        public List<object> UnboundArguments
        {
            get { return _unboundArguments ?? (_unboundArguments = new List<object>()); }
        }

        /// <summary>The folder of the script file the call is in.</summary>
        public string PSScriptRoot
        {
            get { return string.IsNullOrEmpty(ScriptName) ? string.Empty : IO.Path.GetDirectoryName(ScriptName); }
        }

        /// <summary>The path of the script file the call is in.</summary>
        public string PSCommandPath
        {
            get { return ScriptName; }
        }

        /// <summary>Length of the text the position refers to (for the ~~~ under the line).</summary>
        internal int Extent { get; set; }

        /// <summary>
        /// "At FILE:LINE char:COL" (or "At line:LINE char:COL" for script text), then "+ " and the
        /// line, then "+ " and ~ marks under the place.
        /// </summary>
        public string PositionMessage
        {
            get
            {
                if (ScriptLineNumber <= 0)
                {
                    return string.Empty;
                }

                var sb = new StringBuilder();
                if (!string.IsNullOrEmpty(ScriptName))
                {
                    sb.AppendFormat("At {0}:{1} char:{2}", ScriptName, ScriptLineNumber, OffsetInLine);
                }
                else
                {
                    sb.AppendFormat("At line:{0} char:{1}", ScriptLineNumber, OffsetInLine);
                }

                string line = (Line ?? string.Empty).TrimEnd('\r', '\n', ' ', '\t').Replace('\t', ' ');
                sb.Append(Environment.NewLine).Append("+ ").Append(line);
                int col = Math.Max(1, OffsetInLine);
                if (col <= line.Length + 1)
                {
                    int len = Math.Max(1, Math.Min(Extent <= 0 ? 1 : Extent, line.Length - col + 1));
                    sb.Append(Environment.NewLine).Append("+ ").Append(' ', col - 1).Append('~', len);
                }

                return sb.ToString();
            }
        }
    }
}

// Stand-in for the PowerShell engine (System.Management.Automation): the built-in commands the
// install scripts use (Add-PSSnapin, Get-PSSnapin, New-Object, Write-*, Join-Path, Test-Path,
// Split-Path, Out-Default/Out-Host/Out-Null/Out-String, Get-Item, Get-ChildItem), written as
// cmdlets so they bind like any other.

using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace System.Management.Automation.Internal
{
    /// <summary>The table of built-in commands.</summary>
    internal static class Builtins
    {
        private static readonly Dictionary<string, CmdletInfo> Commands = Create();

        public static CmdletInfo Find(string name)
        {
            CmdletInfo info;
            return Commands.TryGetValue(name, out info) ? info : null;
        }

        private static Dictionary<string, CmdletInfo> Create()
        {
            var table = new Dictionary<string, CmdletInfo>(StringComparer.OrdinalIgnoreCase);
            Type[] types =
            {
                typeof(AddPSSnapinCommand), typeof(GetPSSnapinCommand), typeof(NewObjectCommand), typeof(WriteHostCommand),
                typeof(WriteOutputCommand), typeof(WriteWarningCommand), typeof(WriteVerboseCommand), typeof(WriteDebugCommand),
                typeof(WriteErrorCommand), typeof(WriteProgressCommand), typeof(JoinPathCommand), typeof(TestPathCommand),
                typeof(SplitPathCommand), typeof(OutDefaultCommand), typeof(OutHostCommand), typeof(OutNullCommand),
                typeof(OutStringCommand), typeof(GetItemCommand), typeof(GetChildItemCommand),
            };
            foreach (Type t in types)
            {
                var attribute = (CmdletAttribute)t.GetCustomAttributes(typeof(CmdletAttribute), false)[0];
                var info = new CmdletInfo(attribute.VerbName, attribute.NounName, t, null);
                table[info.Name] = info;
            }

            return table;
        }
    }

    /// <summary>Base of the built-in commands: access to the engine running them.</summary>
    internal abstract class BuiltinCommand : PSCmdlet
    {
        internal CmdletRuntime Runtime
        {
            get { return (CmdletRuntime)CommandRuntime; }
        }

        internal ExecutionContext Context
        {
            get { return Runtime.Context; }
        }

        /// <summary>A terminating error, or a non-terminating one when -ErrorAction was given.</summary>
        internal void Fail(Exception exception, string errorId, ErrorCategory category, object target)
        {
            var record = new ErrorRecord(exception, errorId, category, target);
            // PowerShell itself does not decide between a terminating and a non-terminating error
            // by whether -ErrorAction was bound; in this stub, every command that calls Fail stops
            // unless -ErrorAction was given.
            if (Runtime.HasErrorAction)
            {
                WriteError(record);
            }
            else
            {
                ThrowTerminatingError(record);
            }
        }

        /// <summary>
        /// Whether the last part of the path is a wildcard (with * or ?); when it is, the folder
        /// to look in ("." when the path names none) and the pattern.
        /// </summary>
        internal static bool SplitWildcard(string path, out string dir, out string pattern)
        {
            dir = null;
            pattern = IO.Path.GetFileName(path);
            if (pattern.IndexOfAny(new[] { '*', '?' }) < 0)
            {
                return false;
            }

            dir = IO.Path.GetDirectoryName(path);
            dir = string.IsNullOrEmpty(dir) ? "." : dir;
            return true;
        }

        /// <summary>The non-terminating error of a path that does not exist.</summary>
        internal void WritePathNotFound(string path)
        {
            WriteError(new ErrorRecord(
                new ItemNotFoundException(string.Format(CultureInfo.InvariantCulture, "Cannot find path '{0}' because it does not exist.", path)),
                "PathNotFound,Microsoft.PowerShell.Commands." + GetType().Name,
                ErrorCategory.ObjectNotFound,
                path));
        }

        internal static string Normalize(string path)
        {
            if (Path.DirectorySeparatorChar == '/' && path.IndexOf('\\') >= 0 && !(path.Length >= 2 && path[1] == ':'))
            {
                return path.Replace('\\', '/');
            }

            return path;
        }
    }

    [Cmdlet("Add", "PSSnapin")]
    internal sealed class AddPSSnapinCommand : BuiltinCommand
    {
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public string[] Name { get; set; }

        [Parameter]
        public SwitchParameter PassThru { get; set; }

        protected override void ProcessRecord()
        {
            foreach (string name in Name)
            {
                string trimmed = name.Trim();
                SnapInEntry entry = SnapInRegistry.Find(trimmed);
                if (entry == null)
                {
                    Fail(
                        new PSArgumentException(string.Format(CultureInfo.InvariantCulture, "The Windows PowerShell snap-in '{0}' is not installed on this machine.", trimmed)),
                        "AddPSSnapInRead,Microsoft.PowerShell.Commands.AddPSSnapinCommand",
                        ErrorCategory.InvalidArgument,
                        trimmed);
                    continue;
                }

                PSSnapInInfo info = Context.Session.AddSnapIn(entry);
                if (PassThru)
                {
                    WriteObject(info);
                }
            }
        }
    }

    [Cmdlet("Get", "PSSnapin")]
    internal sealed class GetPSSnapinCommand : BuiltinCommand
    {
        [Parameter(Position = 0)]
        public string[] Name { get; set; }

        [Parameter]
        public SwitchParameter Registered { get; set; }

        protected override void ProcessRecord()
        {
            List<PSSnapInInfo> all;
            if (Registered)
            {
                all = SnapInRegistry.All(true).Select(e => new PSSnapInInfo(e.Name, e.Assembly.FullName, string.Empty, e.Assembly.GetName().Version, e.Description, e.Vendor)).ToList();
            }
            else
            {
                all = Context.Session.SnapIns.ToList();
            }

            if (Name == null || Name.Length == 0)
            {
                WriteObject(all, true);
                return;
            }

            foreach (string pattern in Name)
            {
                var regex = Operators.WildcardToRegex(pattern, true);
                var matches = all.Where(s => regex.IsMatch(s.Name)).ToList();
                if (matches.Count == 0 && pattern.IndexOfAny(new[] { '*', '?', '[' }) < 0)
                {
                    WriteError(new ErrorRecord(
                        new PSArgumentException(string.Format(CultureInfo.InvariantCulture, "No Windows PowerShell snap-ins matching the pattern '{0}' were found. Check the pattern and then try the command again.", pattern)),
                        "NoPSSnapInsFound,Microsoft.PowerShell.Commands.GetPSSnapinCommand",
                        ErrorCategory.InvalidArgument,
                        pattern));
                }

                WriteObject(matches, true);
            }
        }
    }

    [Cmdlet(VerbsCommon.New, "Object")]
    internal sealed class NewObjectCommand : BuiltinCommand
    {
        [Parameter(Mandatory = true, Position = 0)]
        public string TypeName { get; set; }

        [Parameter(Position = 1)]
        [Alias("Args")]
        public object[] ArgumentList { get; set; }

        [Parameter]
        public IDictionary Property { get; set; }

        protected override void EndProcessing()
        {
            Type type = TypeResolver.Resolve(TypeName);
            if (type == null)
            {
                ThrowTerminatingError(new ErrorRecord(
                    new PSArgumentException(string.Format(CultureInfo.InvariantCulture, "Cannot find type [{0}]: verify that the assembly containing this type is loaded.", TypeName)),
                    "TypeNotFound,Microsoft.PowerShell.Commands.NewObjectCommand",
                    ErrorCategory.InvalidType,
                    TypeName));
            }

            object[] args = ArgumentList ?? new object[0];
            // Only construction by type name is offered here; PowerShell's New-Object also has
            // -ComObject and -Strict, which this stub lacks.
            object result = MemberAccess.Construct(type, args);
            if (Property != null)
            {
                foreach (DictionaryEntry entry in Property)
                {
                    MemberAccess.SetMember(result, Converter.ToStringValue(entry.Key), entry.Value);
                }
            }

            WriteObject(result);
        }
    }

    [Cmdlet("Write", "Host")]
    internal sealed class WriteHostCommand : BuiltinCommand
    {
        public WriteHostCommand()
        {
            Separator = " ";
        }

        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromRemainingArguments = true)]
        public object Object { get; set; }

        [Parameter]
        public SwitchParameter NoNewline { get; set; }

        [Parameter]
        public object Separator { get; set; }

        [Parameter]
        public ConsoleColor? ForegroundColor { get; set; }

        [Parameter]
        public ConsoleColor? BackgroundColor { get; set; }

        protected override void ProcessRecord()
        {
            string text = Format(Object);
            // This stub writes straight to the host UI and drops the text when there is no UI,
            // while PowerShell 5 and later also sends Write-Host output to the information stream,
            // where it can be redirected or captured.
            var ui = Context.Session.Host.UI;
            if (ui == null)
            {
                return;
            }

            bool colored = ForegroundColor.HasValue || BackgroundColor.HasValue;
            // When only one color is given, this stub fills the other with Gray or Black, whereas
            // PowerShell leaves the color that was not given at the host's current setting.
            ConsoleColor fg = ForegroundColor ?? ConsoleColor.Gray;
            ConsoleColor bg = BackgroundColor ?? ConsoleColor.Black;
            if (NoNewline)
            {
                if (colored)
                {
                    ui.Write(fg, bg, text);
                }
                else
                {
                    ui.Write(text);
                }
            }
            else if (colored)
            {
                ui.WriteLine(fg, bg, text);
            }
            else
            {
                ui.WriteLine(text);
            }
        }

        private string Format(object value)
        {
            value = Operators.Unwrap(value);
            IEnumerable items = LanguagePrimitives.GetEnumerable(value);
            if (items == null)
            {
                return Converter.ToStringValue(value);
            }

            var parts = new List<string>();
            foreach (object item in items)
            {
                parts.Add(Format(item));
            }

            return string.Join(Converter.ToStringValue(Separator), parts.ToArray());
        }
    }

    [Cmdlet("Write", "Output")]
    internal sealed class WriteOutputCommand : BuiltinCommand
    {
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromRemainingArguments = true)]
        public object InputObject { get; set; }

        protected override void ProcessRecord()
        {
            if (InputObject == null && !MyInvocation.BoundParameters.ContainsKey("InputObject") && !MyInvocation.ExpectingInput)
            {
                return;
            }

            // Collections are always enumerated here, because this stub has no counterpart to
            // PowerShell's -NoEnumerate switch on Write-Output.
            WriteObject(InputObject, true);
        }
    }

    [Cmdlet("Write", "Warning")]
    internal sealed class WriteWarningCommand : BuiltinCommand
    {
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true)]
        [AllowEmptyString]
        public string Message { get; set; }

        protected override void ProcessRecord()
        {
            WriteWarning(Message ?? string.Empty);
        }
    }

    [Cmdlet("Write", "Verbose")]
    internal sealed class WriteVerboseCommand : BuiltinCommand
    {
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true)]
        public string Message { get; set; }

        protected override void ProcessRecord()
        {
            WriteVerbose(Message ?? string.Empty);
        }
    }

    [Cmdlet("Write", "Debug")]
    internal sealed class WriteDebugCommand : BuiltinCommand
    {
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true)]
        public string Message { get; set; }

        protected override void ProcessRecord()
        {
            WriteDebug(Message ?? string.Empty);
        }
    }

    [Cmdlet("Write", "Error")]
    internal sealed class WriteErrorCommand : BuiltinCommand
    {
        public WriteErrorCommand()
        {
            Category = ErrorCategory.NotSpecified;
        }

        [Parameter(Position = 0, ValueFromPipeline = true)]
        public string Message { get; set; }

        [Parameter]
        public Exception Exception { get; set; }

        [Parameter]
        public ErrorRecord ErrorRecord { get; set; }

        [Parameter]
        public ErrorCategory Category { get; set; }

        [Parameter]
        public string ErrorId { get; set; }

        [Parameter]
        public object TargetObject { get; set; }

        protected override void ProcessRecord()
        {
            ErrorRecord record = ErrorRecord;
            if (record == null)
            {
                Exception exception = Exception ?? new RuntimeException(Message ?? string.Empty);
                record = new ErrorRecord(exception, ErrorId ?? "Microsoft.PowerShell.Commands.WriteErrorException", Category, TargetObject);
                if (Exception != null && !string.IsNullOrEmpty(Message))
                {
                    record.ErrorDetails = new ErrorDetails(Message);
                }
            }
            else
            {
                record = new ErrorRecord(record, null);
            }

            // The position of an error written by a script is where Write-Error is.
            record.InvocationInfo = Runtime.Processor.MakeInvocationInfo();
            WriteError(record);
        }
    }

    [Cmdlet("Write", "Progress")]
    internal sealed class WriteProgressCommand : BuiltinCommand
    {
        public WriteProgressCommand()
        {
            PercentComplete = -1;
            SecondsRemaining = -1;
            ParentId = -1;
        }

        [Parameter(Mandatory = true, Position = 0)]
        public string Activity { get; set; }

        [Parameter(Position = 1)]
        public string Status { get; set; }

        [Parameter(Position = 2)]
        public int Id { get; set; }

        [Parameter]
        public int PercentComplete { get; set; }

        [Parameter]
        public int SecondsRemaining { get; set; }

        [Parameter]
        public string CurrentOperation { get; set; }

        [Parameter]
        public int ParentId { get; set; }

        [Parameter]
        public SwitchParameter Completed { get; set; }

        [Parameter]
        public int SourceId { get; set; }

        protected override void ProcessRecord()
        {
            var record = new ProgressRecord(Id, Activity, string.IsNullOrEmpty(Status) ? "Processing" : Status);
            if (ParentId != -1 && ParentId != Id)
            {
                record.ParentActivityId = ParentId;
            }

            record.PercentComplete = Math.Min(100, PercentComplete);
            record.SecondsRemaining = SecondsRemaining;
            record.CurrentOperation = CurrentOperation;
            record.RecordType = Completed ? ProgressRecordType.Completed : ProgressRecordType.Processing;
            if (MyInvocation.BoundParameters.ContainsKey("SourceId"))
            {
                Runtime.WriteProgress(SourceId, record);
            }
            else
            {
                WriteProgress(record);
            }
        }
    }

    [Cmdlet("Join", "Path")]
    internal sealed class JoinPathCommand : BuiltinCommand
    {
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [Alias("PSPath")]
        public string[] Path { get; set; }

        [Parameter(Mandatory = true, Position = 1, ValueFromPipelineByPropertyName = true)]
        [AllowEmptyString]
        public string ChildPath { get; set; }

        protected override void ProcessRecord()
        {
            foreach (string path in Path)
            {
                WriteObject(Join(path, ChildPath ?? string.Empty));
            }
        }

        internal static string Join(string path, string child)
        {
            char separator = path.IndexOf('\\') >= 0 || child.IndexOf('\\') >= 0 || (path.Length >= 2 && path[1] == ':') ? '\\' : IO.Path.DirectorySeparatorChar;
            if (separator == '\\' && IO.Path.DirectorySeparatorChar == '/' && !(path.Length >= 2 && path[1] == ':'))
            {
                separator = '/';
                path = path.Replace('\\', '/');
                child = child.Replace('\\', '/');
            }

            string left = path.TrimEnd('\\', '/');
            string right = child.TrimStart('\\', '/');
            if (right.Length == 0)
            {
                return left.Length == 0 ? path : left + separator;
            }

            if (left.Length == 0 && path.Length > 0)
            {
                return path.Substring(0, 1) + right;
            }

            return left + separator + right;
        }
    }

    [Cmdlet("Test", "Path")]
    internal sealed class TestPathCommand : BuiltinCommand
    {
        public TestPathCommand()
        {
            PathType = "Any";
        }

        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [Alias("PSPath", "LiteralPath")]
        public string[] Path { get; set; }

        [Parameter]
        [Alias("Type")]
        public string PathType { get; set; }

        [Parameter]
        public SwitchParameter IsValid { get; set; }

        protected override void ProcessRecord()
        {
            foreach (string path in Path)
            {
                WriteObject(Test(path));
            }
        }

        private bool Test(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (IsValid)
            {
                return path.IndexOfAny(IO.Path.GetInvalidPathChars()) < 0;
            }

            // Apart from env:, every path is treated as a file system path, so drives of other
            // PowerShell providers such as the registry or variables are looked up as files and
            // give false here, while PowerShell resolves them through their providers.
            if (path.StartsWith("env:", StringComparison.OrdinalIgnoreCase))
            {
                return Environment.GetEnvironmentVariable(path.Substring(4).TrimStart('\\', '/')) != null;
            }

            string type = (PathType ?? "Any").ToLowerInvariant();
            string normalized = Normalize(path);
            try
            {
                string dir, leaf;
                if (SplitWildcard(normalized, out dir, out leaf))
                {
                    if (!Directory.Exists(dir))
                    {
                        return false;
                    }

                    bool files = Directory.GetFiles(dir, leaf).Length > 0;
                    bool dirs = Directory.GetDirectories(dir, leaf).Length > 0;
                    return type == "leaf" ? files : type == "container" ? dirs : files || dirs;
                }

                bool isFile = File.Exists(normalized);
                bool isDir = Directory.Exists(normalized);
                return type == "leaf" ? isFile : type == "container" ? isDir : isFile || isDir;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    [Cmdlet("Split", "Path")]
    internal sealed class SplitPathCommand : BuiltinCommand
    {
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [Alias("PSPath")]
        public string[] Path { get; set; }

        [Parameter]
        public SwitchParameter Parent { get; set; }

        [Parameter]
        public SwitchParameter Leaf { get; set; }

        [Parameter]
        public SwitchParameter Qualifier { get; set; }

        [Parameter]
        public SwitchParameter NoQualifier { get; set; }

        [Parameter]
        public SwitchParameter IsAbsolute { get; set; }

        protected override void ProcessRecord()
        {
            foreach (string path in Path)
            {
                if (IsAbsolute)
                {
                    WriteObject(path.StartsWith("\\", StringComparison.Ordinal) || path.StartsWith("/", StringComparison.Ordinal) || (path.Length >= 2 && path[1] == ':'));
                }
                else if (Leaf)
                {
                    string trimmed = path.TrimEnd('\\', '/');
                    int cut = trimmed.LastIndexOfAny(new[] { '\\', '/' });
                    WriteObject(cut >= 0 ? trimmed.Substring(cut + 1) : trimmed);
                }
                else if (Qualifier)
                {
                    int colon = path.IndexOf(':');
                    // A path without a drive qualifier gives an empty string in this stub, while
                    // PowerShell's Split-Path -Qualifier writes an error for such a path.
                    WriteObject(colon > 0 ? path.Substring(0, colon + 1) : string.Empty);
                }
                else if (NoQualifier)
                {
                    int colon = path.IndexOf(':');
                    WriteObject(colon > 0 ? path.Substring(colon + 1) : path);
                }
                else
                {
                    WriteObject(ParentOf(path));
                }
            }
        }

        internal static string ParentOf(string path)
        {
            string trimmed = path.Length > 1 ? path.TrimEnd('\\', '/') : path;
            int cut = trimmed.LastIndexOfAny(new[] { '\\', '/' });
            if (cut < 0)
            {
                return string.Empty;
            }

            if (cut == 0)
            {
                return trimmed.Substring(0, 1);
            }

            if (cut == 2 && trimmed[1] == ':')
            {
                return trimmed.Substring(0, 3);
            }

            return trimmed.Substring(0, cut);
        }
    }

    /// <summary>Writes objects to the host as text.</summary>
    [Cmdlet("Out", "Default")]
    internal class OutDefaultCommand : BuiltinCommand
    {
        [Parameter(ValueFromPipeline = true)]
        public PSObject InputObject { get; set; }

        protected override void ProcessRecord()
        {
            if (InputObject == null)
            {
                return;
            }

            var ui = Context.Session.Host.UI;
            if (ui == null)
            {
                return;
            }

            foreach (string line in OutputFormatter.Lines(InputObject.BaseObject))
            {
                ui.WriteLine(line);
            }
        }
    }

    [Cmdlet("Out", "Host")]
    internal sealed class OutHostCommand : OutDefaultCommand
    {
    }

    [Cmdlet("Out", "Null")]
    internal sealed class OutNullCommand : BuiltinCommand
    {
        [Parameter(ValueFromPipeline = true)]
        public PSObject InputObject { get; set; }
    }

    [Cmdlet("Out", "String")]
    internal sealed class OutStringCommand : BuiltinCommand
    {
        private readonly List<string> _lines = new List<string>();

        [Parameter(ValueFromPipeline = true)]
        public PSObject InputObject { get; set; }

        [Parameter]
        public SwitchParameter Stream { get; set; }

        /// <summary>
        /// Width is bound but never read; lines come from OutputFormatter unchanged, whereas
        /// PowerShell's Out-String lays its output out to the given width.
        /// </summary>
        [Parameter]
        public int Width { get; set; }

        protected override void ProcessRecord()
        {
            if (InputObject == null)
            {
                return;
            }

            foreach (string line in OutputFormatter.Lines(InputObject.BaseObject))
            {
                if (Stream)
                {
                    WriteObject(line);
                }
                else
                {
                    _lines.Add(line);
                }
            }
        }

        protected override void EndProcessing()
        {
            if (!Stream)
            {
                var sb = new StringBuilder();
                foreach (string line in _lines)
                {
                    sb.Append(line).Append(Environment.NewLine);
                }

                WriteObject(sb.ToString());
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "Item")]
    internal sealed class GetItemCommand : BuiltinCommand
    {
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [Alias("PSPath", "LiteralPath")]
        public string[] Path { get; set; }

        /// <summary>
        /// Force is accepted but ignored here; hidden items are found either way, while
        /// PowerShell's Get-Item needs -Force to return hidden items.
        /// </summary>
        [Parameter]
        public SwitchParameter Force { get; set; }

        protected override void ProcessRecord()
        {
            foreach (string path in Path)
            {
                string normalized = Normalize(path);
                string dir, leaf;
                if (SplitWildcard(normalized, out dir, out leaf))
                {
                    if (Directory.Exists(dir))
                    {
                        foreach (FileSystemInfo item in new DirectoryInfo(dir).GetFileSystemInfos(leaf).OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase))
                        {
                            WriteObject(item);
                        }
                    }

                    continue;
                }

                if (Directory.Exists(normalized))
                {
                    WriteObject(new DirectoryInfo(normalized));
                }
                else if (File.Exists(normalized))
                {
                    WriteObject(new FileInfo(normalized));
                }
                else
                {
                    WritePathNotFound(path);
                }
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "ChildItem")]
    internal sealed class GetChildItemCommand : BuiltinCommand
    {
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [Alias("PSPath", "LiteralPath")]
        public string[] Path { get; set; }

        [Parameter(Position = 1)]
        public string Filter { get; set; }

        [Parameter]
        public SwitchParameter Recurse { get; set; }

        /// <summary>
        /// Force is accepted but ignored here; .NET directory listings include hidden and system
        /// items, so they are always listed, while PowerShell's Get-ChildItem leaves them out
        /// unless -Force is given.
        /// </summary>
        [Parameter]
        public SwitchParameter Force { get; set; }

        [Parameter]
        public SwitchParameter Name { get; set; }

        protected override void ProcessRecord()
        {
            foreach (string path in Path ?? new[] { "." })
            {
                string normalized = Normalize(path);
                string filter = Filter ?? "*";
                string dir = normalized;
                if (File.Exists(normalized))
                {
                    Write(new FileInfo(normalized));
                    continue;
                }

                string wildcardDir, leaf;
                if (SplitWildcard(normalized, out wildcardDir, out leaf))
                {
                    dir = wildcardDir;
                    filter = leaf;
                }

                if (!Directory.Exists(dir))
                {
                    WritePathNotFound(path);
                    continue;
                }

                List(new DirectoryInfo(dir), filter);
            }
        }

        private void List(DirectoryInfo dir, string filter)
        {
            foreach (DirectoryInfo sub in dir.GetDirectories(filter).OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase))
            {
                Write(sub);
            }

            foreach (FileInfo file in dir.GetFiles(filter).OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
            {
                Write(file);
            }

            if (Recurse)
            {
                foreach (DirectoryInfo sub in dir.GetDirectories().OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase))
                {
                    List(sub, filter);
                }
            }
        }

        private void Write(FileSystemInfo item)
        {
            // With -Name this writes only the item's own name, even under -Recurse, where
            // PowerShell writes each path relative to the folder being listed.
            WriteObject(Name ? (object)item.Name : item);
        }
    }

    /// <summary>How objects are written as text by Out-Default, Out-String and file redirection.</summary>
    internal static class OutputFormatter
    {
        public static string Format(object value)
        {
            return string.Join(Environment.NewLine, Lines(value).ToArray());
        }

        /// <summary>
        /// Dictionaries become a Name/Value table, XML nodes other than whole documents become
        /// their markup, and all else becomes ToString split into lines; PowerShell's formatting
        /// system instead picks table or list views by type and shows properties, so the output of
        /// most objects differs from PowerShell's.
        /// </summary>
        public static List<string> Lines(object value)
        {
            var lines = new List<string>();
            value = Operators.Unwrap(value);
            if (value == null)
            {
                return lines;
            }

            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
            {
                var entries = new List<KeyValuePair<string, string>>();
                foreach (DictionaryEntry entry in dictionary)
                {
                    entries.Add(new KeyValuePair<string, string>(Converter.ToStringValue(entry.Key), Converter.ToStringValue(entry.Value)));
                }

                int width = Math.Max(4, entries.Count == 0 ? 4 : entries.Max(e => e.Key.Length));
                lines.Add("Name".PadRight(width) + " Value");
                lines.Add("----".PadRight(width) + " -----");
                foreach (var e in entries)
                {
                    lines.Add(e.Key.PadRight(width) + " " + e.Value);
                }

                return lines;
            }

            IEnumerable items = LanguagePrimitives.GetEnumerable(value);
            if (items != null)
            {
                foreach (object item in items)
                {
                    lines.AddRange(Lines(item));
                }

                return lines;
            }

            string text;
            var node = value as Xml.XmlNode;
            if (node != null && !(node is Xml.XmlDocument))
            {
                text = node.OuterXml;
            }
            else
            {
                text = value.ToString() ?? string.Empty;
            }

            lines.AddRange(text.Replace("\r\n", "\n").Split('\n'));
            return lines;
        }
    }
}

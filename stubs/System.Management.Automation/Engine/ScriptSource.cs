// Stand-in for the PowerShell engine (System.Management.Automation): the text of a script with
// its path, and the mapping from offsets to line/column used for error positions.

using System.Collections.Generic;
using System.IO;

namespace System.Management.Automation.Internal
{
    /// <summary>A script's text and where it came from.</summary>
    internal sealed class ScriptSource
    {
        private readonly List<int> _lineStarts = new List<int>();

        public ScriptSource(string text, string path)
        {
            Text = text ?? string.Empty;
            Path = path;
            _lineStarts.Add(0);
            for (int i = 0; i < Text.Length; i++)
            {
                if (Text[i] == '\n')
                {
                    _lineStarts.Add(i + 1);
                }
            }
        }

        public string Text { get; private set; }

        /// <summary>The full path of the script file; null for script text.</summary>
        public string Path { get; private set; }

        public string Name
        {
            get { return Path != null ? IO.Path.GetFileName(Path) : string.Empty; }
        }

        /// <summary>1-based line and column of an offset.</summary>
        public void GetPosition(int offset, out int line, out int column)
        {
            offset = Math.Max(0, Math.Min(offset, Text.Length));
            int index = _lineStarts.BinarySearch(offset);
            if (index < 0)
            {
                index = ~index - 1;
            }

            line = index + 1;
            column = offset - _lineStarts[index] + 1;
        }

        /// <summary>The text of a 1-based line, without its line break.</summary>
        public string GetLine(int line)
        {
            if (line < 1 || line > _lineStarts.Count)
            {
                return string.Empty;
            }

            int start = _lineStarts[line - 1];
            int end = line < _lineStarts.Count ? _lineStarts[line] : Text.Length;
            return Text.Substring(start, end - start).TrimEnd('\r', '\n');
        }

        /// <summary>An InvocationInfo pointing at the text from start to end.</summary>
        public InvocationInfo MakeInvocationInfo(int start, int end, CommandInfo command)
        {
            int line;
            int column;
            GetPosition(start, out line, out column);
            string lineText = GetLine(line);
            int length = Math.Max(1, end - start);
            if (column - 1 + length > lineText.Length)
            {
                length = Math.Max(1, lineText.Length - column + 1);
            }

            var info = new InvocationInfo
            {
                ScriptName = Path ?? string.Empty,
                ScriptLineNumber = line,
                OffsetInLine = column,
                Line = lineText,
                Extent = length,
                MyCommand = command,
                InvocationName = command != null ? command.Name : string.Empty,
            };
            return info;
        }

        public static ScriptSource FromFile(string path)
        {
            return new ScriptSource(File.ReadAllText(path), IO.Path.GetFullPath(path));
        }
    }
}

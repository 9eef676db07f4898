// Stand-in for the PowerShell engine (System.Management.Automation): the parser of the script
// language subset the product's install scripts use (a hand-written scanner and recursive-descent
// parser working directly on the text, since PowerShell's tokens depend on the context).

using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace System.Management.Automation.Internal
{
    /// <summary>Parses script text into a ScriptAst; throws ParseException with the position.</summary>
    internal sealed class Parser
    {
        /// <summary>
        /// This set has no shl or shr, so -shl and -shr are not read as operators here, although
        /// PowerShell accepts them as binary shift operators; an expression such as $a -shl 2 ends
        /// with a parse error at the dash.
        /// </summary>
        private static readonly HashSet<string> ComparisonWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "eq", "ne", "gt", "ge", "lt", "le", "like", "notlike", "match", "notmatch", "contains", "notcontains",
            "in", "notin", "replace", "split", "join", "is", "isnot", "as", "band", "bor", "bxor",
            "ceq", "cne", "cgt", "cge", "clt", "cle", "clike", "cnotlike", "cmatch", "cnotmatch", "ccontains", "cnotcontains",
            "cin", "cnotin", "creplace", "csplit",
            "ieq", "ine", "igt", "ige", "ilt", "ile", "ilike", "inotlike", "imatch", "inotmatch", "icontains", "inotcontains",
            "iin", "inotin", "ireplace", "isplit",
        };

        /// <summary>
        /// ParseStatement throws "not supported" for each word in this set, although PowerShell
        /// accepts function, filter, for, do, switch, trap and data as statements.
        /// </summary>
        private static readonly HashSet<string> UnsupportedKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "function", "filter", "for", "do", "switch", "trap", "until", "data", "workflow", "begin", "process", "end",
        };

        private readonly ScriptSource _source;
        private readonly string _text;
        private int _pos;
        private bool _commaAllowed = true;

        private Parser(ScriptSource source)
        {
            _source = source;
            _text = source.Text;
        }

        public static ScriptAst Parse(ScriptSource source)
        {
            var parser = new Parser(source);
            return parser.ParseScript();
        }

        // ------------------------------------------------------------------ scanning helpers

        private char Cur
        {
            get { return _pos < _text.Length ? _text[_pos] : '\0'; }
        }

        private char Peek(int offset)
        {
            int p = _pos + offset;
            return p < _text.Length && p >= 0 ? _text[p] : '\0';
        }

        private bool AtEnd
        {
            get { return _pos >= _text.Length; }
        }

        private static bool IsNewline(char c)
        {
            return c == '\n' || c == '\r';
        }

        private static bool IsSpace(char c)
        {
            return c == ' ' || c == '\t' || c == '\f' || c == '\v' || c == '\u00a0' || c == '\ufeff';
        }

        private static bool IsNameChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        /// <summary>Skips spaces, comments and backtick line continuations (not newlines).</summary>
        private void SkipSpaces()
        {
            while (!AtEnd)
            {
                char c = Cur;
                if (IsSpace(c))
                {
                    _pos++;
                }
                else if (c == '`' && IsNewline(Peek(1)))
                {
                    _pos++;
                    if (Cur == '\r')
                    {
                        _pos++;
                    }

                    if (Cur == '\n')
                    {
                        _pos++;
                    }
                }
                else if (c == '#')
                {
                    while (!AtEnd && !IsNewline(Cur))
                    {
                        _pos++;
                    }
                }
                else if (c == '<' && Peek(1) == '#')
                {
                    int start = _pos;
                    int close = _text.IndexOf("#>", _pos + 2, StringComparison.Ordinal);
                    if (close < 0)
                    {
                        throw Error(start, "Missing the terminator '#>' of the block comment.");
                    }

                    _pos = close + 2;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>Skips spaces, comments and newlines.</summary>
        private void SkipSpacesAndNewlines()
        {
            while (true)
            {
                SkipSpaces();
                if (IsNewline(Cur))
                {
                    _pos++;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>Skips spaces, comments, newlines and semicolons (between statements).</summary>
        private void SkipSeparators()
        {
            while (true)
            {
                SkipSpaces();
                if (IsNewline(Cur) || Cur == ';')
                {
                    _pos++;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Each error is thrown at once, so a script gives only its first syntax error, whereas
        /// PowerShell's parser recovers and can report several errors in one ParseException.
        /// </summary>
        private ParseException Error(int offset, string message)
        {
            var ex = new ParseException(message);
            var record = new ErrorRecord(ex, "ParseException", ErrorCategory.ParserError, null);
            int end = offset + 1;
            record.InvocationInfo = _source.MakeInvocationInfo(offset, end, null);
            ex.SetErrorRecord(record);
            return ex;
        }

        private ParseException Unexpected()
        {
            if (AtEnd)
            {
                return Error(_pos, "Unexpected end of the script.");
            }

            int end = _pos;
            while (end < _text.Length && !char.IsWhiteSpace(_text[end]) && end - _pos < 40)
            {
                end++;
            }

            string token = _text.Substring(_pos, Math.Max(1, end - _pos));
            return Error(_pos, "Unexpected token '" + token + "' in expression or statement.");
        }

        private void Expect(char c, string what)
        {
            if (Cur != c)
            {
                throw Error(_pos, what);
            }

            _pos++;
        }

        /// <summary>The keyword-like word at the cursor ([A-Za-z]+ not followed by a word character), or null.</summary>
        private string PeekKeyword()
        {
            int p = _pos;
            while (p < _text.Length && char.IsLetter(_text[p]))
            {
                p++;
            }

            if (p == _pos)
            {
                return null;
            }

            if (p < _text.Length)
            {
                char next = _text[p];
                if (IsNameChar(next) || next == '-' || next == '.' || next == '\\' || next == ':' || next == '/')
                {
                    return null;
                }
            }

            return _text.Substring(_pos, p - _pos).ToLowerInvariant();
        }

        /// <summary>The operator word after a dash at the cursor (-eq -> "eq"), or null.</summary>
        private string PeekDashWord()
        {
            if (Cur != '-')
            {
                return null;
            }

            int p = _pos + 1;
            while (p < _text.Length && char.IsLetter(_text[p]))
            {
                p++;
            }

            if (p == _pos + 1)
            {
                return null;
            }

            if (p < _text.Length && (IsNameChar(_text[p]) || _text[p] == '-'))
            {
                return null;
            }

            return _text.Substring(_pos + 1, p - _pos - 1).ToLowerInvariant();
        }

        private T Finish<T>(T node, int start) where T : Node
        {
            node.Source = _source;
            node.Start = start;
            node.End = Math.Max(start, _pos);
            return node;
        }

        // ------------------------------------------------------------------ script and statements

        private ScriptAst ParseScript()
        {
            int start = _pos;
            var script = new ScriptAst();
            SkipSeparators();
            script.Params = TryParseParamBlock();
            script.Body = ParseStatementList('\0');
            if (!AtEnd)
            {
                throw Unexpected();
            }

            return Finish(script, start);
        }

        /// <summary>[CmdletBinding()] param(...) at the top of the script, or null.</summary>
        private ParamBlock TryParseParamBlock()
        {
            int save = _pos;
            bool advanced = false;
            while (Cur == '[')
            {
                string attribute = ReadBracketed();
                if (attribute.TrimStart().StartsWith("CmdletBinding", StringComparison.OrdinalIgnoreCase))
                {
                    advanced = true;
                }

                SkipSpacesAndNewlines();
            }

            if (PeekKeyword() == "param")
            {
                int start = _pos;
                _pos += 5;
                SkipSpacesAndNewlines();
                if (Cur == '(')
                {
                    ParamBlock block = ParseParamList(start);
                    block.IsAdvanced |= advanced;
                    SkipSeparators();
                    return block;
                }
            }

            _pos = save;
            return null;
        }

        /// <summary>The text between [ and the matching ] (the cursor at [), moving past it.</summary>
        private string ReadBracketed()
        {
            int start = _pos;
            int depth = 0;
            while (!AtEnd)
            {
                char c = Cur;
                if (c == '[')
                {
                    depth++;
                }
                else if (c == ']')
                {
                    depth--;
                    if (depth == 0)
                    {
                        _pos++;
                        return _text.Substring(start + 1, _pos - start - 2);
                    }
                }
                else if (c == '\'' || c == '"')
                {
                    char quote = c;
                    _pos++;
                    while (!AtEnd && Cur != quote)
                    {
                        _pos++;
                    }
                }

                _pos++;
            }

            throw Error(start, "Missing ']' after the type name or attribute.");
        }

        private ParamBlock ParseParamList(int start)
        {
            var block = new ParamBlock();
            Expect('(', "Missing '(' after 'param'.");
            SkipSpacesAndNewlines();
            while (Cur != ')')
            {
                if (AtEnd)
                {
                    throw Error(start, "Missing ')' in the param block.");
                }

                block.Parameters.Add(ParseParamDecl(block));
                SkipSpacesAndNewlines();
                if (Cur == ',')
                {
                    _pos++;
                    SkipSpacesAndNewlines();
                }
                else if (Cur != ')')
                {
                    throw Error(_pos, "Missing ')' in the param block.");
                }
            }

            _pos++;
            return Finish(block, start);
        }

        private ParamDecl ParseParamDecl(ParamBlock block)
        {
            int start = _pos;
            var decl = new ParamDecl();
            while (Cur == '[')
            {
                int attrStart = _pos;
                string content = ReadBracketed().Trim();
                int paren = content.IndexOf('(');
                string name = (paren >= 0 ? content.Substring(0, paren) : content).Trim();
                if (paren >= 0 || IsAttributeName(name))
                {
                    ApplyAttribute(decl, block, name, paren >= 0 ? content.Substring(paren + 1, content.LastIndexOf(')') - paren - 1) : string.Empty, attrStart);
                }
                else
                {
                    decl.TypeName = content;
                }

                SkipSpacesAndNewlines();
            }

            if (Cur != '$')
            {
                throw Error(_pos, "Missing a parameter variable ($name) in the param block.");
            }

            _pos++;
            decl.Name = ReadVariableName(start);
            SkipSpacesAndNewlines();
            if (Cur == '=')
            {
                _pos++;
                SkipSpacesAndNewlines();
                bool saved = _commaAllowed;
                _commaAllowed = false;
                try
                {
                    decl.Default = ParseExpression();
                }
                finally
                {
                    _commaAllowed = saved;
                }
            }

            return Finish(decl, start);
        }

        private static bool IsAttributeName(string name)
        {
            return name.Equals("Parameter", StringComparison.OrdinalIgnoreCase)
                || name.Equals("Alias", StringComparison.OrdinalIgnoreCase)
                || name.StartsWith("Validate", StringComparison.OrdinalIgnoreCase)
                || name.StartsWith("Allow", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Reads [Parameter(...)], [Alias(...)], [ValidateNotNullOrEmpty()] into the declaration.</summary>
        private void ApplyAttribute(ParamDecl decl, ParamBlock block, string name, string args, int offset)
        {
            // Validate and Allow names other than the four handled below pass IsAttributeName but
            // are dropped here. That covers ValidateSet, ValidateRange, ValidatePattern,
            // ValidateScript, ValidateLength, ValidateCount and AllowEmptyCollection, so none of
            // their checks is recorded on the declaration, unlike PowerShell, which enforces them
            // when it binds the parameter.
            if (name.Equals("Parameter", StringComparison.OrdinalIgnoreCase))
            {
                block.IsAdvanced = true;
                foreach (string part in SplitArguments(args))
                {
                    string p = part.Trim();
                    if (p.Length == 0)
                    {
                        continue;
                    }

                    string key = p;
                    string value = "$true";
                    int eq = p.IndexOf('=');
                    if (eq >= 0)
                    {
                        key = p.Substring(0, eq).Trim();
                        value = p.Substring(eq + 1).Trim();
                    }

                    switch (key.ToLowerInvariant())
                    {
                        case "mandatory":
                            decl.Mandatory = IsTrueLiteral(value);
                            break;
                        case "position":
                            int position;
                            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out position))
                            {
                                decl.Position = position;
                            }

                            break;
                        case "valuefrompipeline":
                            decl.ValueFromPipeline = IsTrueLiteral(value);
                            break;
                        case "valuefrompipelinebypropertyname":
                            decl.ValueFromPipelineByPropertyName = IsTrueLiteral(value);
                            break;
                        case "helpmessage":
                            decl.HelpMessage = Unquote(value);
                            break;
                        case "parametersetname":
                            decl.ParameterSetName = Unquote(value);
                            break;
                    }
                }
            }
            else if (name.Equals("Alias", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string part in SplitArguments(args))
                {
                    string alias = Unquote(part.Trim());
                    if (alias.Length > 0)
                    {
                        decl.Aliases.Add(alias);
                    }
                }
            }
            else if (name.Equals("ValidateNotNullOrEmpty", StringComparison.OrdinalIgnoreCase))
            {
                decl.ValidateNotNullOrEmpty = true;
            }
            else if (name.Equals("ValidateNotNull", StringComparison.OrdinalIgnoreCase))
            {
                decl.ValidateNotNull = true;
            }
            else if (name.Equals("AllowNull", StringComparison.OrdinalIgnoreCase))
            {
                decl.AllowNull = true;
            }
            else if (name.Equals("AllowEmptyString", StringComparison.OrdinalIgnoreCase))
            {
                decl.AllowEmptyString = true;
            }
        }

        private static bool IsTrueLiteral(string value)
        {
            string v = value.Trim().ToLowerInvariant();
            return v == "$true" || v == "1" || v == "true";
        }

        private static string Unquote(string value)
        {
            value = value.Trim();
            if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
            {
                return value.Substring(1, value.Length - 2);
            }

            return value;
        }

        private static List<string> SplitArguments(string text)
        {
            var result = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            int depth = 0;
            foreach (char c in text)
            {
                if (quote != '\0')
                {
                    current.Append(c);
                    if (c == quote)
                    {
                        quote = '\0';
                    }

                    continue;
                }

                if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '(' || c == '[' || c == '{')
                {
                    depth++;
                }
                else if (c == ')' || c == ']' || c == '}')
                {
                    depth--;
                }
                else if (c == ',' && depth == 0)
                {
                    result.Add(current.ToString());
                    current.Clear();
                    continue;
                }

                current.Append(c);
            }

            result.Add(current.ToString());
            return result;
        }

        /// <summary>Statements up to the closing character (')' or '}'; '\0' for the end of the text).</summary>
        private StatementBlock ParseStatementList(char closing)
        {
            int start = _pos;
            var block = new StatementBlock();
            while (true)
            {
                SkipSeparators();
                if (AtEnd || (closing != '\0' && Cur == closing))
                {
                    break;
                }

                if (closing == '\0' && (Cur == ')' || Cur == '}'))
                {
                    throw Unexpected();
                }

                block.Statements.Add(ParseStatement());
                SkipSpaces();
                if (!(AtEnd || IsNewline(Cur) || Cur == ';' || (closing != '\0' && Cur == closing)))
                {
                    throw Unexpected();
                }
            }

            return Finish(block, start);
        }

        /// <summary>{ statements }</summary>
        private StatementBlock ParseBlock(string context)
        {
            SkipSpacesAndNewlines();
            int start = _pos;
            if (Cur != '{')
            {
                throw Error(_pos, "Missing statement block after " + context + ".");
            }

            _pos++;
            StatementBlock block = ParseStatementList('}');
            if (Cur != '}')
            {
                throw Error(start, "Missing closing '}' in statement block.");
            }

            _pos++;
            return Finish(block, start);
        }

        private Statement ParseStatement()
        {
            SkipSpaces();
            int start = _pos;
            string keyword = PeekKeyword();
            if (keyword != null)
            {
                switch (keyword)
                {
                    case "if":
                        return ParseIf();
                    case "foreach":
                        return ParseForeach();
                    case "while":
                        return ParseWhile();
                    case "try":
                        return ParseTry();
                    case "return":
                    {
                        _pos += keyword.Length;
                        var s = new ReturnStatement { Value = ParseOptionalValue() };
                        return Finish(s, start);
                    }

                    case "exit":
                    {
                        _pos += keyword.Length;
                        var s = new ExitStatement { Value = ParseOptionalValue() };
                        return Finish(s, start);
                    }

                    case "throw":
                    {
                        _pos += keyword.Length;
                        var s = new ThrowStatement { Value = ParseOptionalValue() };
                        return Finish(s, start);
                    }

                    case "break":
                        _pos += keyword.Length;
                        return Finish(new BreakStatement(), start);
                    case "continue":
                        _pos += keyword.Length;
                        return Finish(new ContinueStatement(), start);
                    case "param":
                        throw Error(start, "A param block is allowed only at the top of the script.");
                    case "else":
                    case "elseif":
                    case "catch":
                    case "finally":
                        throw Error(start, "Unexpected '" + keyword + "' without a matching statement before it.");
                    default:
                        if (UnsupportedKeywords.Contains(keyword))
                        {
                            throw Error(start, "The '" + keyword + "' statement is not supported by this script engine.");
                        }

                        break;
                }
            }

            return ParsePipelineOrAssignment();
        }

        private Statement ParseOptionalValue()
        {
            SkipSpaces();
            if (AtEnd || IsNewline(Cur) || Cur == ';' || Cur == '}' || Cur == ')')
            {
                return null;
            }

            return ParsePipelineOrAssignment();
        }

        /// <summary>( condition ) with newlines allowed inside.</summary>
        private Statement ParseCondition(string keyword)
        {
            SkipSpacesAndNewlines();
            int start = _pos;
            if (Cur != '(')
            {
                throw Error(_pos, "Missing '(' after '" + keyword + "'.");
            }

            _pos++;
            SkipSpacesAndNewlines();
            bool saved = _commaAllowed;
            _commaAllowed = true;
            Statement condition;
            try
            {
                condition = ParsePipelineOrAssignment();
            }
            finally
            {
                _commaAllowed = saved;
            }

            SkipSpacesAndNewlines();
            if (Cur != ')')
            {
                throw Error(start, "Missing closing ')' after expression in '" + keyword + "' statement.");
            }

            _pos++;
            return condition;
        }

        private Statement ParseIf()
        {
            int start = _pos;
            _pos += 2;
            var statement = new IfStatement();
            Statement condition = ParseCondition("if");
            statement.Clauses.Add(new KeyValuePair<Statement, StatementBlock>(condition, ParseBlock("if (...)")));
            while (true)
            {
                int save = _pos;
                SkipSeparatorsNoSemicolon();
                string keyword = PeekKeyword();
                if (keyword == "elseif")
                {
                    _pos += 6;
                    condition = ParseCondition("elseif");
                    statement.Clauses.Add(new KeyValuePair<Statement, StatementBlock>(condition, ParseBlock("elseif (...)")));
                }
                else if (keyword == "else")
                {
                    _pos += 4;
                    statement.Else = ParseBlock("else");
                    break;
                }
                else
                {
                    _pos = save;
                    break;
                }
            }

            return Finish(statement, start);
        }

        private void SkipSeparatorsNoSemicolon()
        {
            SkipSpacesAndNewlines();
        }

        private Statement ParseForeach()
        {
            int start = _pos;
            _pos += 7;
            SkipSpacesAndNewlines();
            if (Cur != '(')
            {
                throw Error(_pos, "Missing '(' after 'foreach'.");
            }

            _pos++;
            SkipSpacesAndNewlines();
            if (Cur != '$')
            {
                throw Error(_pos, "Missing variable name after 'foreach ('.");
            }

            int varStart = _pos;
            _pos++;
            string variable = ReadVariableName(varStart);
            SkipSpacesAndNewlines();
            if (PeekKeyword() != "in")
            {
                throw Error(_pos, "Missing 'in' after variable in foreach loop.");
            }

            _pos += 2;
            SkipSpacesAndNewlines();
            Statement collection = ParsePipelineOrAssignment();
            SkipSpacesAndNewlines();
            if (Cur != ')')
            {
                throw Error(_pos, "Missing closing ')' in foreach statement.");
            }

            _pos++;
            var statement = new ForeachStatement { Variable = variable, Collection = collection };
            statement.Body = ParseBlock("foreach (...)");
            return Finish(statement, start);
        }

        private Statement ParseWhile()
        {
            int start = _pos;
            _pos += 5;
            var statement = new WhileStatement { Condition = ParseCondition("while") };
            statement.Body = ParseBlock("while (...)");
            return Finish(statement, start);
        }

        private Statement ParseTry()
        {
            int start = _pos;
            _pos += 3;
            var statement = new TryStatement { Body = ParseBlock("try") };
            while (true)
            {
                int save = _pos;
                SkipSpacesAndNewlines();
                string keyword = PeekKeyword();
                if (keyword == "catch")
                {
                    _pos += 5;
                    var clause = new CatchClause();
                    SkipSpacesAndNewlines();
                    while (Cur == '[')
                    {
                        clause.TypeNames.Add(ReadBracketed().Trim());
                        SkipSpacesAndNewlines();
                        if (Cur == ',')
                        {
                            _pos++;
                            SkipSpacesAndNewlines();
                        }
                    }

                    clause.Body = ParseBlock("catch");
                    statement.Catches.Add(clause);
                }
                else if (keyword == "finally")
                {
                    _pos += 7;
                    statement.Finally = ParseBlock("finally");
                    break;
                }
                else
                {
                    _pos = save;
                    break;
                }
            }

            if (statement.Catches.Count == 0 && statement.Finally == null)
            {
                throw Error(start, "The try statement is missing its catch or finally block.");
            }

            return Finish(statement, start);
        }

        /// <summary>A pipeline, or an assignment ($x = pipeline).</summary>
        private Statement ParsePipelineOrAssignment()
        {
            SkipSpaces();
            int start = _pos;
            var pipeline = new PipelineAst();
            if (StartsCommand())
            {
                pipeline.Elements.Add(ParseCommand());
            }
            else
            {
                Expression expression = ParseExpression();
                SkipSpaces();
                string op = PeekAssignmentOperator();
                if (op != null)
                {
                    if (!(expression is IAssignable) || (expression is MemberExpression && ((MemberExpression)expression).IsInvocation))
                    {
                        throw Error(expression.Start, "The assignment expression is not valid. The input to an assignment operator must be an object that is able to accept assignments, such as a variable or a property.");
                    }

                    _pos += op.Length;
                    SkipSpacesAndNewlines();
                    if (AtEnd || Cur == ';' || Cur == ')' || Cur == '}')
                    {
                        throw Error(_pos, "Missing expression after '" + op + "'.");
                    }

                    var assignment = new AssignmentStatement { Target = expression, Operator = op };
                    string keyword = PeekKeyword();
                    if (keyword == "if" || keyword == "foreach" || keyword == "while" || keyword == "try")
                    {
                        // PowerShell allows a statement's output as the value of an assignment, as
                        // in $x = if (...) { ... } or $x = foreach (...) { ... }, but this stub
                        // rejects it with a parse error.
                        throw Error(_pos, "Assigning the output of a '" + keyword + "' statement is not supported by this script engine.");
                    }

                    assignment.Value = ParsePipelineOrAssignment();
                    return Finish(assignment, start);
                }

                pipeline.Elements.Add(expression);
            }

            while (true)
            {
                SkipSpaces();
                if (Cur == '|' && Peek(1) != '|')
                {
                    _pos++;
                    SkipSpacesAndNewlines();
                    if (!StartsCommand())
                    {
                        throw Error(_pos, "Expressions are only allowed as the first element of a pipeline.");
                    }

                    pipeline.Elements.Add(ParseCommand());
                }
                else
                {
                    break;
                }
            }

            Finish(pipeline, start);
            return Finish(new PipelineStatement { Pipeline = pipeline }, start);
        }

        private string PeekAssignmentOperator()
        {
            char c = Cur;
            if (c == '=' && Peek(1) != '=')
            {
                return "=";
            }

            if ((c == '+' || c == '-' || c == '*' || c == '/' || c == '%') && Peek(1) == '=')
            {
                return c + "=";
            }

            return null;
        }

        /// <summary>Whether the text at the cursor starts a command (rather than an expression).</summary>
        private bool StartsCommand()
        {
            char c = Cur;
            if (c == '&' && Peek(1) != '&')
            {
                return true;
            }

            if (c == '.')
            {
                char n = Peek(1);
                if (IsSpace(n))
                {
                    return true;
                }

                return !char.IsDigit(n);
            }

            if (char.IsLetter(c) || c == '_' || c == '\\' || c == '/' || c == '~')
            {
                return true;
            }

            return false;
        }

        // ------------------------------------------------------------------ commands

        private static bool IsCommandTerminator(char c)
        {
            return c == '\0' || c == '\n' || c == '\r' || c == ';' || c == '|' || c == ')' || c == '}';
        }

        private CommandAst ParseCommand()
        {
            int start = _pos;
            var command = new CommandAst();
            if (Cur == '&' || (Cur == '.' && IsSpace(Peek(1))))
            {
                command.DotSource = Cur == '.';
                _pos++;
                SkipSpaces();
                command.NameExpression = ParseCommandArgumentValue();
            }
            else
            {
                int nameStart = _pos;
                var sb = new StringBuilder();
                while (!AtEnd && !IsSpace(Cur) && !IsCommandTerminator(Cur) && Cur != '(' && Cur != ',' && Cur != '{' && !(Cur == '`' && IsNewline(Peek(1))))
                {
                    if (Cur == '`' && _pos + 1 < _text.Length)
                    {
                        _pos++;
                    }

                    sb.Append(Cur);
                    _pos++;
                }

                if (sb.Length == 0)
                {
                    throw Unexpected();
                }

                command.Name = sb.ToString();
            }

            while (true)
            {
                SkipSpaces();
                char c = Cur;
                if (IsCommandTerminator(c) || (c == '&' && Peek(1) == '&'))
                {
                    break;
                }

                int argStart = _pos;
                // Only the 1, 2 and * stream prefixes are read as redirections. PowerShell also
                // redirects streams 3 to 6, but here 3>file is not taken as a redirection and is
                // read as an ordinary argument.
                if (c == '>' || ((c == '2' || c == '1' || c == '*') && Peek(1) == '>'))
                {
                    command.Redirections.Add(ParseRedirection());
                    continue;
                }

                if (c == '-' && (char.IsLetter(Peek(1)) || Peek(1) == '_' || Peek(1) == '?'))
                {
                    _pos++;
                    var name = new StringBuilder();
                    while (!AtEnd && !IsSpace(Cur) && !IsCommandTerminator(Cur) && Cur != ':' && Cur != ',' && Cur != '(' && !(Cur == '`' && IsNewline(Peek(1))))
                    {
                        name.Append(Cur);
                        _pos++;
                    }

                    var argument = new CommandArgument { ParameterName = name.ToString() };
                    if (Cur == ':')
                    {
                        _pos++;
                        SkipSpaces();
                        argument.ColonForm = true;
                        argument.Value = ParseCommandArgument();
                    }

                    command.Arguments.Add(Finish(argument, argStart));
                    continue;
                }

                // This drops the -- and goes on reading later dash words as parameter names,
                // whereas PowerShell passes every argument after -- as a positional value, even
                // one that starts with a dash.
                if (c == '-' && Peek(1) == '-' && (IsSpace(Peek(2)) || IsCommandTerminator(Peek(2))))
                {
                    _pos += 2;
                    continue;
                }

                var value = new CommandArgument { Value = ParseCommandArgument() };
                command.Arguments.Add(Finish(value, argStart));
            }

            return Finish(command, start);
        }

        private Redirection ParseRedirection()
        {
            int start = _pos;
            var redirection = new Redirection();
            if (Cur == '2')
            {
                redirection.Stream = 2;
                _pos++;
            }
            else if (Cur == '1')
            {
                _pos++;
            }
            else if (Cur == '*')
            {
                redirection.Stream = 0;
                _pos++;
            }

            _pos++;
            if (Cur == '>')
            {
                redirection.Append = true;
                _pos++;
            }

            if (Cur == '&' && Peek(1) == '1')
            {
                _pos += 2;
                redirection.ToOutput = true;
                return Finish(redirection, start);
            }

            SkipSpaces();
            redirection.Target = ParseCommandArgumentValue();
            return Finish(redirection, start);
        }

        /// <summary>An argument value, and with a comma after it an array of values.</summary>
        private Expression ParseCommandArgument()
        {
            int start = _pos;
            Expression first = ParseCommandArgumentValue();
            SkipSpaces();
            if (Cur != ',')
            {
                return first;
            }

            var array = new ArrayLiteralExpression();
            array.Elements.Add(first);
            while (Cur == ',')
            {
                _pos++;
                SkipSpacesAndNewlines();
                array.Elements.Add(ParseCommandArgumentValue());
                SkipSpaces();
            }

            return Finish(array, start);
        }

        private bool IsArgumentSeparator(char c)
        {
            return IsSpace(c) || IsCommandTerminator(c) || c == ',' || (c == '`' && IsNewline(Peek(1)));
        }

        /// <summary>One argument value in command mode: an expression, a number or a bare word.</summary>
        private Expression ParseCommandArgumentValue()
        {
            int start = _pos;
            char c = Cur;
            if (c == '{')
            {
                // PowerShell accepts a script block as an argument, as in ForEach-Object { ... },
                // but this stub throws a parse error at the brace.
                throw Error(start, "Script blocks are not supported by this script engine.");
            }

            if (c == '$' || c == '(' || c == '\'' || c == '"' || (c == '@' && (Peek(1) == '(' || Peek(1) == '{' || Peek(1) == '"' || Peek(1) == '\'')))
            {
                Expression expression = ParsePostfix(ParsePrimary());
                if (AtEnd || IsArgumentSeparator(Cur) || Cur == '>')
                {
                    return expression;
                }

                if (c == '$' && Peek(1) != '(')
                {
                    // $var\rest is one word: an expandable string.
                    _pos = start;
                    return ParseBareWord(start);
                }

                // "text"rest: concatenate the rest of the word.
                var concat = new ExpandableStringExpression();
                concat.Parts.Add(expression);
                Expression rest = ParseBareWord(_pos);
                concat.Parts.Add(rest);
                return Finish(concat, start);
            }

            if (char.IsDigit(c) || ((c == '-' || c == '.') && char.IsDigit(Peek(1))))
            {
                int p = _pos;
                while (p < _text.Length && !IsSpace(_text[p]) && !IsCommandTerminator(_text[p]) && _text[p] != ',')
                {
                    p++;
                }

                string word = _text.Substring(_pos, p - _pos);
                object number = Converter.ParseNumber(word);
                if (number != null)
                {
                    _pos = p;
                    return Finish(new ConstantExpression { Value = number }, start);
                }
            }

            return ParseBareWord(start);
        }

        /// <summary>A bare word argument: text up to a separator, with $var and $(...) expanded.</summary>
        private Expression ParseBareWord(int start)
        {
            var expression = new ExpandableStringExpression();
            var literal = new StringBuilder();
            while (!AtEnd && !IsArgumentSeparator(Cur))
            {
                char c = Cur;
                if (c == '(' && (literal.Length > 0 || expression.Parts.Count > 0))
                {
                    // Type(args) after New-Object: the parenthesis starts the next argument.
                    break;
                }

                if (c == '`' && _pos + 1 < _text.Length)
                {
                    _pos++;
                    literal.Append(Escape(Cur));
                    _pos++;
                }
                else if (c == '$' && TryParseEmbeddedVariable(expression, literal))
                {
                }
                else if (c == '"' || c == '\'')
                {
                    // A quoted part inside a word ("a"b or a'b c'): its text joins the word.
                    FlushLiteral(expression, literal);
                    Expression quoted = c == '"' ? ParseExpandableString() : ParseSingleQuotedString();
                    expression.Parts.Add(quoted);
                }
                else
                {
                    literal.Append(c);
                    _pos++;
                }
            }

            FlushLiteral(expression, literal);
            if (expression.Parts.Count == 0)
            {
                if (AtEnd)
                {
                    throw Error(start, "Missing an argument.");
                }

                throw Unexpected();
            }

            return Finish(expression, start);
        }

        private static void FlushLiteral(ExpandableStringExpression expression, StringBuilder literal)
        {
            if (literal.Length > 0)
            {
                expression.Parts.Add(literal.ToString());
                literal.Clear();
            }
        }

        private static char Escape(char c)
        {
            switch (c)
            {
                case '0': return '\0';
                case 'a': return '\a';
                case 'b': return '\b';
                case 'f': return '\f';
                case 'n': return '\n';
                case 'r': return '\r';
                case 't': return '\t';
                case 'v': return '\v';
                default: return c;
            }
        }

        /// <summary>
        /// At a $ inside a string or word: adds $name, ${name} or $(...) to the parts and returns
        /// true; returns false (nothing consumed) when the $ is literal.
        /// </summary>
        private bool TryParseEmbeddedVariable(ExpandableStringExpression expression, StringBuilder literal)
        {
            int start = _pos;
            char n = Peek(1);
            if (n == '(')
            {
                FlushLiteral(expression, literal);
                _pos += 2;
                StatementBlock body = ParseStatementList(')');
                if (Cur != ')')
                {
                    throw Error(start, "Missing closing ')' in subexpression.");
                }

                _pos++;
                expression.Parts.Add(Finish(new SubExpression { Body = body }, start));
                return true;
            }

            if (n == '{' || IsNameChar(n) || n == '?' || n == '$' || n == '^')
            {
                FlushLiteral(expression, literal);
                _pos++;
                string name = ReadVariableName(start);
                expression.Parts.Add(MakeVariable(name, start));
                return true;
            }

            return false;
        }

        // ------------------------------------------------------------------ expressions

        /// <summary>
        /// The binary operator levels, loosest first: -and -or -xor; the comparisons; + -; * / %;
        /// -f. Each finds its operator at the current position (a dash word is given without its
        /// dash) or gives null; an operator's operands are expressions of the levels after it,
        /// and operators of one level group from the left.
        /// </summary>
        private static readonly Func<Parser, string>[] BinaryOperatorLevels =
        {
            p => { string word = p.PeekDashWord(); return word == "and" || word == "or" || word == "xor" ? word : null; },
            p => { string word = p.PeekDashWord(); return word != null && ComparisonWords.Contains(word) ? word : null; },
            p =>
            {
                char c = p.Cur;
                return (c == '+' && p.Peek(1) != '=' && p.Peek(1) != '+') || (c == '-' && p.Peek(1) != '=' && p.Peek(1) != '-' && !char.IsLetter(p.Peek(1)))
                    ? c.ToString() : null;
            },
            p => { char c = p.Cur; return (c == '*' || c == '/' || c == '%') && p.Peek(1) != '=' ? c.ToString() : null; },
            p => p.PeekDashWord() == "f" ? "f" : null,
        };

        private Expression ParseExpression()
        {
            return ParseBinary(0);
        }

        private Expression ParseBinary(int level)
        {
            if (level == BinaryOperatorLevels.Length)
            {
                return ParseUnary();
            }

            int start = _pos;
            Expression left = ParseBinary(level + 1);
            while (true)
            {
                int save = _pos;
                SkipSpaces();
                string op = BinaryOperatorLevels[level](this);
                if (op == null)
                {
                    _pos = save;
                    return left;
                }

                _pos += char.IsLetter(op[0]) ? op.Length + 1 : op.Length;
                SkipSpacesAndNewlines();
                Expression right = ParseBinary(level + 1);
                left = Finish(new BinaryExpression { Operator = op, Left = left, Right = right }, start);
            }
        }

        private Expression ParseUnary()
        {
            SkipSpaces();
            int start = _pos;
            char c = Cur;
            if (c == '!')
            {
                _pos++;
                SkipSpaces();
                return Finish(new UnaryExpression { Operator = "not", Operand = ParseUnary() }, start);
            }

            // Only -not and -bnot are read as unary dash operators. PowerShell also has unary
            // -split and -join; here -split $x goes to the unary minus branch below, and
            // ParsePrimary then throws at the word split.
            string word = PeekDashWord();
            if (word == "not" || word == "bnot")
            {
                _pos += word.Length + 1;
                SkipSpaces();
                return Finish(new UnaryExpression { Operator = word, Operand = ParseUnary() }, start);
            }

            if ((c == '+' || c == '-') && Peek(1) == c)
            {
                _pos += 2;
                Expression target = ParseUnary();
                if (!(target is IAssignable))
                {
                    throw Error(start, "The operand of '" + c + c + "' must be a variable or a property.");
                }

                return Finish(new IncrementExpression { Target = target, Delta = c == '+' ? 1 : -1, Prefix = true }, start);
            }

            if (c == '-' && !char.IsDigit(Peek(1)) && Peek(1) != '.')
            {
                _pos++;
                SkipSpaces();
                return Finish(new UnaryExpression { Operator = "-", Operand = ParseUnary() }, start);
            }

            if (c == '+')
            {
                _pos++;
                SkipSpaces();
                return Finish(new UnaryExpression { Operator = "+", Operand = ParseUnary() }, start);
            }

            return ParseArrayLiteral();
        }

        private Expression ParseArrayLiteral()
        {
            int start = _pos;
            Expression first = ParseCastOrPostfix();
            if (!_commaAllowed)
            {
                return first;
            }

            int save = _pos;
            SkipSpaces();
            if (Cur != ',')
            {
                _pos = save;
                return first;
            }

            var array = new ArrayLiteralExpression();
            array.Elements.Add(first);
            while (Cur == ',')
            {
                _pos++;
                SkipSpacesAndNewlines();
                array.Elements.Add(ParseCastOrPostfix());
                save = _pos;
                SkipSpaces();
                if (Cur != ',')
                {
                    _pos = save;
                    break;
                }
            }

            return Finish(array, start);
        }

        private bool StartsOperand()
        {
            char c = Cur;
            return c == '$' || c == '(' || c == '\'' || c == '"' || c == '@' || c == '[' || char.IsDigit(c)
                || (c == '-' && char.IsDigit(Peek(1))) || (c == '.' && char.IsDigit(Peek(1)));
        }

        private Expression ParseCastOrPostfix()
        {
            SkipSpaces();
            int start = _pos;
            if (Cur == '[')
            {
                string typeName = ReadBracketed().Trim();
                if (typeName.Length == 0)
                {
                    throw Error(start, "Missing type name after '['.");
                }

                if (Cur == ':' && Peek(1) == ':')
                {
                    return ParsePostfix(Finish(new TypeExpression { TypeName = typeName }, start));
                }

                int save = _pos;
                SkipSpaces();
                if (StartsOperand())
                {
                    Expression operand = ParseCastOrPostfixOrUnaryMinus();
                    return Finish(new ConvertExpression { TypeName = typeName, Operand = operand }, start);
                }

                _pos = save;
                return ParsePostfix(Finish(new TypeExpression { TypeName = typeName }, start));
            }

            return ParsePostfix(ParsePrimary());
        }

        private Expression ParseCastOrPostfixOrUnaryMinus()
        {
            if (Cur == '-' && char.IsDigit(Peek(1)))
            {
                return ParsePostfix(ParsePrimary());
            }

            return ParseCastOrPostfix();
        }

        private Expression ParsePostfix(Expression expression)
        {
            int start = expression.Start;
            while (true)
            {
                char c = Cur;
                // A dot followed by a second dot is not read here, and no operator level reads
                // '..', so an expression such as 1..3 ends with a parse error, although PowerShell
                // treats it as a range.
                if (c == '.' && Peek(1) != '.' && (IsNameChar(Peek(1)) || Peek(1) == '$' || Peek(1) == '\'' || Peek(1) == '"'))
                {
                    _pos++;
                    expression = ParseMember(expression, false, start);
                }
                else if (c == ':' && Peek(1) == ':')
                {
                    _pos += 2;
                    expression = ParseMember(expression, true, start);
                }
                else if (c == '[')
                {
                    _pos++;
                    SkipSpacesAndNewlines();
                    bool saved = _commaAllowed;
                    _commaAllowed = true;
                    Expression index;
                    try
                    {
                        index = ParseExpression();
                    }
                    finally
                    {
                        _commaAllowed = saved;
                    }

                    SkipSpacesAndNewlines();
                    Expect(']', "Array index expression is missing or not valid: missing ']'.");
                    expression = Finish(new IndexExpression { Target = expression, Index = index }, start);
                }
                else if ((c == '+' || c == '-') && Peek(1) == c && expression is IAssignable && !(Peek(2) == '$'))
                {
                    _pos += 2;
                    expression = Finish(new IncrementExpression { Target = expression, Delta = c == '+' ? 1 : -1, Prefix = false }, start);
                }
                else
                {
                    return expression;
                }
            }
        }

        private Expression ParseMember(Expression target, bool isStatic, int start)
        {
            var member = new MemberExpression { Target = target, Static = isStatic };
            char c = Cur;
            if (c == '$')
            {
                int varStart = _pos;
                _pos++;
                member.MemberNameExpression = MakeVariable(ReadVariableName(varStart), varStart);
            }
            else if (c == '\'' )
            {
                member.MemberNameExpression = ParseSingleQuotedString();
            }
            else if (c == '"')
            {
                member.MemberNameExpression = ParseExpandableString();
            }
            else
            {
                int nameStart = _pos;
                while (IsNameChar(Cur))
                {
                    _pos++;
                }

                if (_pos == nameStart)
                {
                    throw Error(_pos, "Missing property name after reference operator.");
                }

                member.MemberName = _text.Substring(nameStart, _pos - nameStart);
            }

            if (Cur == '(')
            {
                _pos++;
                member.Arguments = ParseMethodArguments();
            }

            return Finish(member, start);
        }

        private List<Expression> ParseMethodArguments()
        {
            int start = _pos - 1;
            var args = new List<Expression>();
            bool saved = _commaAllowed;
            _commaAllowed = false;
            try
            {
                SkipSpacesAndNewlines();
                if (Cur == ')')
                {
                    _pos++;
                    return args;
                }

                while (true)
                {
                    SkipSpacesAndNewlines();
                    args.Add(ParseExpression());
                    SkipSpacesAndNewlines();
                    if (Cur == ',')
                    {
                        _pos++;
                        continue;
                    }

                    if (Cur == ')')
                    {
                        _pos++;
                        return args;
                    }

                    throw Error(start, "Missing ')' in method call.");
                }
            }
            finally
            {
                _commaAllowed = saved;
            }
        }

        private Expression ParsePrimary()
        {
            SkipSpaces();
            int start = _pos;
            char c = Cur;
            switch (c)
            {
                case '$':
                    if (Peek(1) == '(')
                    {
                        _pos += 2;
                        StatementBlock body = ParseStatementListAllowingComma(')');
                        if (Cur != ')')
                        {
                            throw Error(start, "Missing closing ')' in subexpression.");
                        }

                        _pos++;
                        return Finish(new SubExpression { Body = body }, start);
                    }

                    _pos++;
                    return MakeVariable(ReadVariableName(start), start);

                case '@':
                    if (Peek(1) == '(')
                    {
                        _pos += 2;
                        StatementBlock body = ParseStatementListAllowingComma(')');
                        if (Cur != ')')
                        {
                            throw Error(start, "Missing closing ')' in array subexpression.");
                        }

                        _pos++;
                        return Finish(new ArrayExpression { Body = body }, start);
                    }

                    if (Peek(1) == '{')
                    {
                        return ParseHashtable();
                    }

                    if (Peek(1) == '"' || Peek(1) == '\'')
                    {
                        return ParseHereString();
                    }

                    throw Unexpected();

                case '(':
                {
                    _pos++;
                    SkipSpacesAndNewlines();
                    bool saved = _commaAllowed;
                    _commaAllowed = true;
                    Statement inner;
                    try
                    {
                        inner = ParsePipelineOrAssignment();
                    }
                    finally
                    {
                        _commaAllowed = saved;
                    }

                    SkipSpacesAndNewlines();
                    if (Cur != ')')
                    {
                        throw Error(start, "Missing closing ')' in expression.");
                    }

                    _pos++;
                    return Finish(new ParenExpression { Inner = inner }, start);
                }

                case '\'':
                    return ParseSingleQuotedString();

                case '"':
                    return ParseExpandableString();

                // PowerShell's parser accepts a script block here as an expression, but this stub
                // always throws a parse error for it.
                case '{':
                    throw Error(start, "Script blocks are not supported by this script engine.");
            }

            if (char.IsDigit(c) || (c == '.' && char.IsDigit(Peek(1))) || (c == '-' && (char.IsDigit(Peek(1)) || Peek(1) == '.')))
            {
                return ParseNumber();
            }

            throw Unexpected();
        }

        private StatementBlock ParseStatementListAllowingComma(char closing)
        {
            bool saved = _commaAllowed;
            _commaAllowed = true;
            try
            {
                return ParseStatementList(closing);
            }
            finally
            {
                _commaAllowed = saved;
            }
        }

        private Expression ParseNumber()
        {
            int start = _pos;
            if (Cur == '-')
            {
                _pos++;
            }

            while (!AtEnd)
            {
                char c = Cur;
                if (char.IsLetterOrDigit(c))
                {
                    _pos++;
                }
                else if (c == '.' && char.IsDigit(Peek(1)))
                {
                    _pos++;
                }
                else if ((c == '+' || c == '-') && (Peek(-1) == 'e' || Peek(-1) == 'E') && char.IsDigit(Peek(1)) && !_text.Substring(start, _pos - start).StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    _pos++;
                }
                else
                {
                    break;
                }
            }

            string text = _text.Substring(start, _pos - start);
            object value = Converter.ParseNumber(text);
            if (value == null)
            {
                throw Error(start, "The number '" + text + "' is not valid.");
            }

            return Finish(new ConstantExpression { Value = value }, start);
        }

        /// <summary>After the $: reads a variable name (name, scope:name, {any text}, $_, $?, $$, $^).</summary>
        private string ReadVariableName(int start)
        {
            if (Cur == '{')
            {
                int close = _text.IndexOf('}', _pos + 1);
                if (close < 0)
                {
                    throw Error(start, "Missing closing '}' in the variable name.");
                }

                string braced = _text.Substring(_pos + 1, close - _pos - 1);
                _pos = close + 1;
                return braced;
            }

            if (Cur == '?' || Cur == '$' || Cur == '^')
            {
                char special = Cur;
                _pos++;
                return special.ToString();
            }

            int nameStart = _pos;
            while (IsNameChar(Cur))
            {
                _pos++;
            }

            // A scope or drive qualifier: $env:NAME, $script:x, $global:x.
            if (Cur == ':' && Peek(1) != ':' && _pos > nameStart && (IsNameChar(Peek(1))))
            {
                _pos++;
                while (IsNameChar(Cur))
                {
                    _pos++;
                }
            }

            if (_pos == nameStart)
            {
                throw Error(start, "Missing variable name after '$'.");
            }

            return _text.Substring(nameStart, _pos - nameStart);
        }

        private Expression MakeVariable(string name, int start)
        {
            switch (name.ToLowerInvariant())
            {
                case "true":
                    return Finish(new ConstantExpression { Value = true }, start);
                case "false":
                    return Finish(new ConstantExpression { Value = false }, start);
                case "null":
                    return Finish(new NullVariableExpression(), start);
            }

            return Finish(new VariableExpression { Name = name }, start);
        }

        private Expression ParseSingleQuotedString()
        {
            int start = _pos;
            _pos++;
            var sb = new StringBuilder();
            while (true)
            {
                if (AtEnd)
                {
                    throw Error(start, "The string is missing the terminator: '.");
                }

                char c = Cur;
                if (IsSingleQuote(c))
                {
                    if (IsSingleQuote(Peek(1)))
                    {
                        sb.Append(c);
                        _pos += 2;
                        continue;
                    }

                    _pos++;
                    break;
                }

                sb.Append(c);
                _pos++;
            }

            return Finish(new ConstantExpression { Value = sb.ToString() }, start);
        }

        private static bool IsSingleQuote(char c)
        {
            return c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201a' || c == '\u201b';
        }

        private static bool IsDoubleQuote(char c)
        {
            return c == '"' || c == '\u201c' || c == '\u201d' || c == '\u201e';
        }

        private Expression ParseExpandableString()
        {
            int start = _pos;
            _pos++;
            var expression = new ExpandableStringExpression();
            var literal = new StringBuilder();
            while (true)
            {
                if (AtEnd)
                {
                    throw Error(start, "The string is missing the terminator: \".");
                }

                char c = Cur;
                if (IsDoubleQuote(c))
                {
                    if (IsDoubleQuote(Peek(1)))
                    {
                        literal.Append(c);
                        _pos += 2;
                        continue;
                    }

                    _pos++;
                    break;
                }

                if (c == '`' && _pos + 1 < _text.Length)
                {
                    _pos++;
                    literal.Append(Escape(Cur));
                    _pos++;
                    continue;
                }

                if (c == '$' && TryParseEmbeddedVariable(expression, literal))
                {
                    continue;
                }

                literal.Append(c);
                _pos++;
            }

            FlushLiteral(expression, literal);
            if (expression.Parts.Count == 0)
            {
                expression.Parts.Add(string.Empty);
            }

            return Finish(expression, start);
        }

        /// <summary>@" ... "@ (expandable) or @' ... '@ (literal), the markers on lines of their own.</summary>
        private Expression ParseHereString()
        {
            int start = _pos;
            char quote = Peek(1);
            _pos += 2;
            while (IsSpace(Cur))
            {
                _pos++;
            }

            if (Cur == '\r')
            {
                _pos++;
            }

            if (Cur != '\n')
            {
                throw Error(start, "No characters are allowed after a here-string header but before the end of the line.");
            }

            _pos++;
            int contentStart = _pos;
            int end = -1;
            int search = contentStart;
            while (search <= _text.Length)
            {
                if (search + 1 < _text.Length && _text[search] == quote && _text[search + 1] == '@' && (search == contentStart || _text[search - 1] == '\n'))
                {
                    end = search;
                    break;
                }

                int nl = _text.IndexOf('\n', search);
                if (nl < 0)
                {
                    break;
                }

                search = nl + 1;
            }

            if (end < 0)
            {
                throw Error(start, "The here-string is missing its terminator: " + quote + "@.");
            }

            // The line break before the closing marker is not part of the string.
            int contentEnd = end;
            if (contentEnd > contentStart && _text[contentEnd - 1] == '\n')
            {
                contentEnd--;
                if (contentEnd > contentStart && _text[contentEnd - 1] == '\r')
                {
                    contentEnd--;
                }
            }
            else
            {
                contentEnd = contentStart;
            }

            if (quote == '\'')
            {
                _pos = end + 2;
                return Finish(new ConstantExpression { Value = _text.Substring(contentStart, contentEnd - contentStart) }, start);
            }

            var expression = new ExpandableStringExpression();
            var literal = new StringBuilder();
            while (_pos < contentEnd)
            {
                char c = Cur;
                if (c == '`' && _pos + 1 < contentEnd)
                {
                    _pos++;
                    literal.Append(Escape(Cur));
                    _pos++;
                    continue;
                }

                if (c == '$' && TryParseEmbeddedVariable(expression, literal))
                {
                    continue;
                }

                literal.Append(c);
                _pos++;
            }

            FlushLiteral(expression, literal);
            if (expression.Parts.Count == 0)
            {
                expression.Parts.Add(string.Empty);
            }

            _pos = end + 2;
            return Finish(expression, start);
        }

        private Expression ParseHashtable()
        {
            int start = _pos;
            _pos += 2;
            var table = new HashtableExpression();
            bool saved = _commaAllowed;
            _commaAllowed = true;
            try
            {
                while (true)
                {
                    SkipSeparators();
                    if (Cur == '}')
                    {
                        _pos++;
                        break;
                    }

                    if (AtEnd)
                    {
                        throw Error(start, "Missing closing '}' in hash literal.");
                    }

                    int keyStart = _pos;
                    Expression key;
                    if (char.IsLetter(Cur) || Cur == '_')
                    {
                        while (!AtEnd && (IsNameChar(Cur) || Cur == '-' || Cur == '.'))
                        {
                            _pos++;
                        }

                        key = Finish(new ConstantExpression { Value = _text.Substring(keyStart, _pos - keyStart) }, keyStart);
                    }
                    else
                    {
                        key = ParseUnary();
                    }

                    SkipSpaces();
                    if (Cur != '=')
                    {
                        throw Error(_pos, "Missing '=' operator after key in hash literal.");
                    }

                    _pos++;
                    SkipSpacesAndNewlines();
                    Statement value = ParseStatement();
                    table.Entries.Add(new KeyValuePair<Expression, Statement>(key, value));
                    SkipSpaces();
                    if (!(Cur == '}' || Cur == ';' || IsNewline(Cur)))
                    {
                        throw Error(_pos, "Missing statement after '=' in hash literal.");
                    }
                }
            }
            finally
            {
                _commaAllowed = saved;
            }

            return Finish(table, start);
        }
    }

    /// <summary>$null: reads as null, assigning to it discards.</summary>
    internal sealed class NullVariableExpression : Expression, IAssignable
    {
        public override object Evaluate(ExecutionContext context)
        {
            return null;
        }

        public object SetValue(ExecutionContext context, object value)
        {
            return value;
        }
    }
}

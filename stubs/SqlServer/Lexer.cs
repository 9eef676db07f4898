// Stand-in for SQL Server: reads T-SQL text into tokens and batches into statements (IF/ELSE, BEGIN/END
// blocks and plain statements), so each statement can be translated for PostgreSQL on its own.
using System;
using System.Collections.Generic;
using System.Text;

namespace LormeVexServer.Stubs.SqlServer
{
    internal enum TokKind { Word, Quoted, String, Number, Op, Dollar }

    /// <summary>A T-SQL token. Word: keyword, name, @variable or #temp; Quoted: [name] or "name".</summary>
    internal class Tok
    {
        public TokKind Kind;
        public string Text;     // the word, operator or number as written
        public string Value;    // the name of a Quoted token, the text of a String token
        public bool Space;      // whitespace or a comment came before it

        public bool Is(string word)
        {
            return (Kind == TokKind.Word || Kind == TokKind.Op) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsName { get { return Kind == TokKind.Word || Kind == TokKind.Quoted; } }

        /// <summary>The identifier as a name (brackets removed, case kept).</summary>
        public string Name { get { return Kind == TokKind.Quoted ? Value : Text; } }

        public string Lower { get { return Kind == TokKind.Quoted ? Value.ToLowerInvariant() : Text.ToLowerInvariant(); } }

        public override string ToString() { return Kind == TokKind.String ? "'" + Value + "'" : Kind == TokKind.Quoted ? "[" + Value + "]" : Text; }
    }

    internal abstract class Stmt { }

    internal class SimpleStmt : Stmt
    {
        public List<Tok> Toks = new List<Tok>();
        public override string ToString() { return string.Join(" ", Toks); }
    }

    internal class IfStmt : Stmt
    {
        public List<Tok> Condition = new List<Tok>();
        public Stmt Then, Else;
    }

    internal class BlockStmt : Stmt
    {
        public List<Stmt> Body = new List<Stmt>();
    }

    internal static class Lexer
    {
        public static List<Tok> Tokenize(string s)
        {
            List<Tok> toks = new List<Tok>();
            int i = 0, n = s.Length;
            bool space = false;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; space = true; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-')
                {
                    while (i < n && s[i] != '\n') i++;
                    space = true;
                    continue;
                }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                        else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (i < n && depth > 0);
                    space = true;
                    continue;
                }
                Tok t = new Tok { Space = space };
                space = false;
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    t.Kind = TokKind.String;
                    t.Value = Delimited(s, ref i, '\'', '\'');
                }
                else if (c == '[')
                {
                    t.Kind = TokKind.Quoted;
                    t.Value = Delimited(s, ref i, '[', ']');
                }
                else if (c == '"')
                {
                    t.Kind = TokKind.Quoted;
                    t.Value = Delimited(s, ref i, '"', '"');
                }
                else if (c == '$' && i + 1 < n && (s[i + 1] == '$' || char.IsLetter(s[i + 1])) && s.IndexOf('$', i + 1) > 0)
                {
                    // PostgreSQL dollar quoting, passed through as written (for functions written for PostgreSQL).
                    int tagEnd = s.IndexOf('$', i + 1);
                    string tag = s.Substring(i, tagEnd - i + 1);
                    int close = s.IndexOf(tag, tagEnd + 1, StringComparison.Ordinal);
                    int end = close < 0 ? n : close + tag.Length;
                    t.Kind = TokKind.Dollar;
                    t.Text = s.Substring(i, end - i);
                    i = end;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int start = i;
                    if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                    {
                        i += 2;
                        while (i < n && Uri.IsHexDigit(s[i])) i++;
                    }
                    else
                    {
                        while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                        if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                        {
                            i += 2;
                            while (i < n && char.IsDigit(s[i])) i++;
                        }
                    }
                    t.Kind = TokKind.Number;
                    t.Text = s.Substring(start, i - start);
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    int start = i;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    t.Kind = TokKind.Word;
                    t.Text = s.Substring(start, i - start);
                }
                else
                {
                    t.Kind = TokKind.Op;
                    string two = i + 1 < n ? s.Substring(i, 2) : "";
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "::" || two == "||")
                    {
                        t.Text = two;
                        i += 2;
                    }
                    else
                    {
                        t.Text = c.ToString();
                        i++;
                    }
                }
                toks.Add(t);
            }
            return toks;
        }

        private static string Delimited(string s, ref int i, char open, char close)
        {
            StringBuilder sb = new StringBuilder();
            i++; // opening delimiter
            while (i < s.Length)
            {
                if (s[i] == close)
                {
                    if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                    i++;
                    return sb.ToString();
                }
                sb.Append(s[i++]);
            }
            return sb.ToString();
        }

        // ---- statements ----

        static readonly HashSet<string> StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "EXEC", "EXECUTE", "IF", "BEGIN",
            "DECLARE", "SET", "PRINT", "USE", "GRANT", "REVOKE", "DENY", "TRUNCATE", "RETURN", "WHILE", "COMMIT",
            "ROLLBACK", "SAVE", "RAISERROR", "GO", "MERGE"
        };

        static readonly HashSet<string> IfExistsAfter = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "TABLE", "VIEW", "INDEX", "SCHEMA", "FUNCTION", "PROCEDURE", "PROC", "TRIGGER", "SEQUENCE", "TYPE", "DATABASE",
            "COLUMN", "CONSTRAINT", "EXTENSION", "ROLE", "USER", "LOGIN", "DOMAIN"
        };

        public static List<Stmt> Parse(string sql)
        {
            List<Tok> toks = Tokenize(sql);
            int pos = 0;
            List<Stmt> list = new List<Stmt>();
            while (pos < toks.Count)
            {
                // GO is skipped here wherever it appears as a token. SQL Server itself does not
                // know GO, which only client tools use to split batches, and reports a syntax
                // error for it.
                if (toks[pos].Is(";") || toks[pos].Is("GO")) { pos++; continue; }
                list.Add(ParseStatement(toks, ref pos));
            }
            return list;
        }

        private static Stmt ParseStatement(List<Tok> toks, ref int pos)
        {
            Tok t = toks[pos];
            if (t.Is("IF"))
            {
                IfStmt s = new IfStmt();
                pos++;
                int depth = 0, caseDepth = 0;
                while (pos < toks.Count)
                {
                    Tok x = toks[pos];
                    if (depth == 0 && caseDepth == 0 && x.Kind == TokKind.Word && StatementStarts.Contains(x.Text))
                        break;
                    Track(x, ref depth, ref caseDepth);
                    s.Condition.Add(x);
                    pos++;
                }
                if (pos >= toks.Count)
                    throw new SqlError(102, 15, "Incorrect syntax near the end of the IF condition.");
                s.Then = ParseStatement(toks, ref pos);
                int look = pos;
                while (look < toks.Count && toks[look].Is(";")) look++;
                if (look < toks.Count && toks[look].Is("ELSE"))
                {
                    pos = look + 1;
                    s.Else = ParseStatement(toks, ref pos);
                }
                return s;
            }
            if (t.Is("BEGIN") && !(pos + 1 < toks.Count && (toks[pos + 1].Is("TRAN") || toks[pos + 1].Is("TRANSACTION") || toks[pos + 1].Is("DISTRIBUTED"))))
            {
                // SQL Server runs BEGIN TRY ... END TRY BEGIN CATCH ... END CATCH blocks. This
                // stub instead stops the whole batch with error 50000.
                if (pos + 1 < toks.Count && (toks[pos + 1].Is("TRY") || toks[pos + 1].Is("CATCH")))
                    throw new SqlError(50000, 16, "The stand-in does not support BEGIN TRY/BEGIN CATCH.");
                BlockStmt b = new BlockStmt();
                pos++;
                while (pos < toks.Count && !toks[pos].Is("END"))
                {
                    if (toks[pos].Is(";")) { pos++; continue; }
                    b.Body.Add(ParseStatement(toks, ref pos));
                }
                if (pos >= toks.Count)
                    throw new SqlError(102, 15, "Incorrect syntax: BEGIN without END.");
                pos++; // END
                return b;
            }
            return ReadSimple(toks, ref pos);
        }

        private static SimpleStmt ReadSimple(List<Tok> toks, ref int pos)
        {
            SimpleStmt s = new SimpleStmt();
            // CREATE/ALTER VIEW, PROCEDURE, FUNCTION and TRIGGER take the rest of the batch, as in T-SQL.
            if ((toks[pos].Is("CREATE") || toks[pos].Is("ALTER")) && pos + 1 < toks.Count)
            {
                int k = pos + 1;
                if (toks[k].Is("OR") && k + 2 < toks.Count) k += 2;
                if (toks[k].Is("VIEW") || toks[k].Is("PROC") || toks[k].Is("PROCEDURE") || toks[k].Is("FUNCTION") || toks[k].Is("TRIGGER"))
                {
                    s.Toks.AddRange(toks.GetRange(pos, toks.Count - pos));
                    pos = toks.Count;
                    return s;
                }
            }
            int depth = 0, caseDepth = 0;
            while (pos < toks.Count)
            {
                Tok x = toks[pos];
                if (depth == 0 && caseDepth == 0 && s.Toks.Count > 0)
                {
                    if (x.Is(";") || x.Is("ELSE") || x.Is("END"))
                        break;
                    if (x.Kind == TokKind.Word && StatementStarts.Contains(x.Text) && !Continues(s.Toks, x))
                        break;
                }
                Track(x, ref depth, ref caseDepth);
                s.Toks.Add(x);
                pos++;
            }
            return s;
        }

        private static void Track(Tok x, ref int depth, ref int caseDepth)
        {
            if (x.Is("(")) depth++;
            else if (x.Is(")")) depth--;
            else if (x.Is("CASE")) caseDepth++;
            else if (x.Is("END") && caseDepth > 0) caseDepth--;
        }

        /// <summary>Whether a statement keyword continues the current statement (T-SQL needs no semicolons).</summary>
        private static bool Continues(List<Tok> cur, Tok x)
        {
            Tok first = cur[0];
            Tok prev = cur[cur.Count - 1];
            string w = x.Text.ToUpperInvariant();
            if (first.Is("GRANT") || first.Is("REVOKE") || first.Is("DENY"))
                return true;
            switch (w)
            {
                case "SELECT":  // INSERT ... SELECT, WITH x AS (...) SELECT, UNION [ALL] SELECT
                    return (first.Is("INSERT") && !cur.Exists(t => t.Is("SELECT") || t.Is("VALUES"))) || (first.Is("WITH") && prev.Is(")")) ||
                           prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("AS");
                case "SET":     // UPDATE t SET, ALTER ... SET, ON DELETE SET NULL
                    return first.Is("UPDATE") || first.Is("ALTER") || prev.Is("DELETE") || prev.Is("UPDATE");
                case "INSERT": case "UPDATE": case "DELETE":   // ON DELETE CASCADE, FOR INSERT, UPDATE
                    return (prev.Is("ON") && (first.Is("CREATE") || first.Is("ALTER"))) || prev.Is(",") || prev.Is("FOR") || prev.Is("AFTER") || prev.Is("OF");
                case "DROP": case "ALTER":
                    return first.Is("ALTER");
                case "EXEC": case "EXECUTE":
                    return first.Is("INSERT");
                case "ROLLBACK": // ALTER DATABASE x SET SINGLE_USER WITH ROLLBACK IMMEDIATE
                    return prev.Is("WITH");
                case "IF": // DROP TABLE IF EXISTS, CREATE SCHEMA IF NOT EXISTS ...
                    return IfExistsAfter.Contains(prev.Text) && prev.Kind == TokKind.Word && (first.Is("DROP") || first.Is("CREATE") || first.Is("ALTER"));
                default:
                    return false;
            }
        }
    }
}

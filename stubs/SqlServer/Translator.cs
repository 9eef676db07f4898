// Stand-in for SQL Server: turns one T-SQL statement (as tokens) into PostgreSQL text by simple rewrites:
// [names] -> "names" (lower case, as PostgreSQL folds unquoted names), the dbo schema -> public, T-SQL types and
// functions -> PostgreSQL ones, IDENTITY -> identity columns, TOP -> LIMIT, catalogue views -> subqueries over
// PostgreSQL's catalogues; storage clauses (ON [PRIMARY], CLUSTERED, WITH (PAD_INDEX ...)) are dropped.
using System;
using System.Collections.Generic;
using System.Text;

namespace LormeVexServer.Stubs.SqlServer
{
    internal class Translator
    {
        /// <summary>The PostgreSQL database the session is in.</summary>
        public string CurrentDb = "postgres";
        public int TranCount;
        public long LastRowCount;
        /// <summary>Names (without @) of the parameters sent with the command.</summary>
        public HashSet<string> Params = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        const string FullTextInstalled = "(CASE WHEN EXISTS (SELECT 1 FROM pg_catalog.pg_ts_config) THEN 1 ELSE 0 END)";

        static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "nvarchar", "varchar" }, { "nchar", "char" }, { "ntext", "text" }, { "datetime", "timestamp(3)" },
            { "smalldatetime", "timestamp(0)" }, { "datetime2", "timestamp" }, { "datetimeoffset", "timestamptz" },
            { "bit", "boolean" }, { "tinyint", "smallint" }, { "uniqueidentifier", "uuid" }, { "image", "bytea" },
            { "varbinary", "bytea" }, { "binary", "bytea" }, { "money", "numeric(19,4)" }, { "smallmoney", "numeric(10,4)" },
            { "sysname", "varchar(128)" },
            // names PostgreSQL knows as they are; listed so [int] and the like are recognised as types
            { "int", "int" }, { "integer", "integer" }, { "bigint", "bigint" }, { "smallint", "smallint" }, { "varchar", "varchar" },
            { "char", "char" }, { "text", "text" }, { "decimal", "decimal" }, { "numeric", "numeric" }, { "float", "float" },
            { "real", "real" }, { "date", "date" }, { "time", "time" }, { "xml", "xml" },
        };

        // Words after which a name is not a column name, so a following type-like word is not a type.
        static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "ON", "BY", "SET", "INTO", "VALUES", "TABLE", "JOIN", "IS", "NULL",
            "IN", "EXISTS", "THEN", "ELSE", "WHEN", "CASE", "END", "DISTINCT", "TOP", "ORDER", "GROUP", "HAVING", "UNION", "ALL",
            "UPDATE", "DELETE", "INSERT", "RETURN", "DEFAULT", "CONSTRAINT", "PRIMARY", "KEY", "REFERENCES", "ADD", "COLUMN",
            "ALTER", "DROP", "CREATE", "EXEC", "EXECUTE", "PRINT", "DECLARE", "LIKE", "BETWEEN", "ASC", "DESC", "WITH", "USING",
            "INNER", "LEFT", "RIGHT", "OUTER", "CROSS", "FULL", "LIMIT", "OFFSET", "UNIQUE", "CHECK", "FOREIGN", "INDEX", "VIEW"
        };

        // Words that end a table reference: a catalogue view followed by one of them gets its own name as alias.
        static readonly HashSet<string> NotAlias = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "WHERE", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "ON", "ORDER", "GROUP", "HAVING", "UNION",
            "EXCEPT", "INTERSECT", "WITH", "LIMIT", "OFFSET", "SET", "SELECT", "AND", "OR", "FOR", "ELSE", "END"
        };

        static readonly HashSet<string> NameColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "name", "table_name", "column_name", "constraint_name", "routine_name", "xtype_name"
        };

        private StringBuilder _sb;
        private bool _ddl;          // CREATE/ALTER TABLE or CREATE INDEX: ASC/DESC and WITH (...) options go
        private bool _objectCatalog;
        private bool _alter;        // the statement is an ALTER ...
        private bool _table;        // CREATE TABLE or ALTER TABLE

        /// <summary>Translates a whole statement.</summary>
        public string Render(List<Tok> toks)
        {
            toks = StripQualifiers(toks);
            _ddl = toks.Count > 2 && (toks[0].Is("CREATE") || toks[0].Is("ALTER")) &&
                   (toks[1].Is("TABLE") || toks[1].Is("INDEX") || toks[1].Is("UNIQUE") || toks[1].Is("CLUSTERED") || toks[1].Is("NONCLUSTERED"));
            _alter = toks.Count > 0 && toks[0].Is("ALTER");
            _table = _ddl && toks[1].Is("TABLE");
            _objectCatalog = false;
            for (int i = 0; i < toks.Count; i++)
            {
                string view = CatalogName(toks, i);
                if ((view != null && Catalog.IsObjectLevel(view)) || (toks[i].IsName && toks[i].Lower == "information_schema")) _objectCatalog = true;
            }

            // SELECT [DISTINCT] TOP n ... -> SELECT ... LIMIT n
            string limit = null;
            if (toks.Count > 2 && toks[0].Is("SELECT"))
            {
                int k = toks[1].Is("DISTINCT") ? 2 : 1;
                if (k < toks.Count && toks[k].Is("TOP"))
                {
                    int end;
                    if (toks[k + 1].Is("("))
                    {
                        end = Close(toks, k + 1);
                        limit = RenderRange(toks, k + 2, end);
                        end++;
                    }
                    else
                    {
                        limit = RenderRange(toks, k + 1, k + 2);
                        end = k + 2;
                    }
                    // TOP ... PERCENT raises error 50000 here, whereas SQL Server accepts it and
                    // returns that percentage of the result rows, rounded up.
                    if (end < toks.Count && toks[end].Is("PERCENT"))
                        throw new SqlError(50000, 16, "The stand-in does not support TOP ... PERCENT.");
                    toks = new List<Tok>(toks);
                    toks.RemoveRange(k, end - k);
                }
            }
            string sql = RenderRange(toks, 0, toks.Count);
            if (limit != null)
                sql += " LIMIT " + limit.Trim();
            return sql;
        }

        /// <summary>Drops the dbo schema and database qualifiers: dbo.t, db.dbo.t, db..t -> t.</summary>
        private List<Tok> StripQualifiers(List<Tok> toks)
        {
            List<Tok> r = new List<Tok>();
            for (int i = 0; i < toks.Count; i++)
            {
                Tok t = toks[i];
                bool afterDot = i > 0 && toks[i - 1].Is(".");
                if (t.IsName && !afterDot && i + 2 < toks.Count && toks[i + 1].Is("."))
                {
                    int skip = 0;
                    if (toks[i + 2].Is(".") && IsKnownDb(t.Name))
                        skip = 3;                                             // db..t
                    else if (toks[i + 2].IsName && toks[i + 2].Lower == "dbo" && i + 3 < toks.Count && toks[i + 3].Is(".") && IsKnownDb(t.Name))
                        skip = 4;                                             // db.dbo.t
                    else if (t.Lower == "dbo")
                        skip = 2;                                             // dbo.t
                    if (skip > 0 && i + skip < toks.Count)
                    {
                        Tok next = toks[i + skip];
                        r.Add(new Tok { Kind = next.Kind, Text = next.Text, Value = next.Value, Space = t.Space });
                        i += skip;
                        continue;
                    }
                }
                r.Add(t);
            }
            return r;
        }

        private bool IsKnownDb(string name)
        {
            string n = name.ToLowerInvariant();
            return n == "master" || n == "msdb" || n == "tempdb" || string.Equals(name, CurrentDb, StringComparison.OrdinalIgnoreCase) ||
                   (n == "postgres" && CurrentDb == "postgres");
        }

        /// <summary>The catalogue view named at toks[i] ("sysusers", "sys.objects"), if it is used as a table.</summary>
        private static string CatalogName(List<Tok> toks, int i)
        {
            Tok t = toks[i];
            if (!t.IsName || (i > 0 && toks[i - 1].Is(".")))
                return null;
            string name;
            int last = i;
            if (t.Lower == "sys" && i + 2 < toks.Count && toks[i + 1].Is(".") && toks[i + 2].IsName)
            {
                name = "sys." + toks[i + 2].Lower;
                last = i + 2;
            }
            else
                name = t.Lower;
            if (last + 1 < toks.Count && (toks[last + 1].Is(".") || toks[last + 1].Is("(")))
                return null;
            return Catalog.View(name) != null ? name : null;
        }

        public string RenderRange(List<Tok> toks, int from, int to)
        {
            StringBuilder saved = _sb;
            _sb = new StringBuilder();
            int i = from;
            while (i < to)
                i = RenderOne(toks, i, to);
            string s = _sb.ToString();
            _sb = saved;
            return s;
        }

        private void Emit(string text, bool space)
        {
            if (space && _sb.Length > 0) _sb.Append(' ');
            _sb.Append(text);
        }

        /// <summary>Renders the token at i (and what belongs to it); returns the index after it.</summary>
        private int RenderOne(List<Tok> toks, int i, int to)
        {
            Tok t = toks[i];
            Tok prev = i > 0 ? toks[i - 1] : null;
            Tok next = i + 1 < to ? toks[i + 1] : null;

            switch (t.Kind)
            {
                case TokKind.String:
                {
                    string v = t.Value;
                    if (_objectCatalog && prev != null && (prev.Is("=") || prev.Is("LIKE")) && i >= 2 && toks[i - 2].IsName && NameColumns.Contains(toks[i - 2].Name))
                        v = v.ToLowerInvariant();
                    Emit(Literal(v), t.Space);
                    return i + 1;
                }
                case TokKind.Number:
                    if (t.Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                        Emit("'\\x" + t.Text.Substring(2) + "'::bytea", t.Space);
                    else
                        Emit(t.Text, t.Space);
                    return i + 1;
                case TokKind.Dollar:
                    Emit(t.Text, t.Space);
                    return i + 1;
                case TokKind.Op:
                    if (t.Is("+") && ((prev != null && prev.Kind == TokKind.String) || (next != null && next.Kind == TokKind.String)))
                    {
                        Emit("||", t.Space);
                        return i + 1;
                    }
                    // (NOLOCK) and the like: table hints have no PostgreSQL counterpart.
                    if (t.Is("(") && next != null && IsHint(next) && i + 2 < to && toks[i + 2].Is(")"))
                        return i + 3;
                    Emit(t.Text, t.Space);
                    return i + 1;
            }

            // Words and quoted names.
            string view = CatalogName(toks, i);
            if (view != null)
            {
                int after = view.StartsWith("sys.") && t.Lower == "sys" ? i + 3 : i + 1;
                Emit("(" + Catalog.View(view) + ")", t.Space);
                Tok n = after < to ? toks[after] : null;
                bool aliased = n != null && (n.Is("AS") || (n.Kind == TokKind.Quoted) || (n.Kind == TokKind.Word && !NotAlias.Contains(n.Text) && !n.Text.StartsWith("@")));
                if (!aliased)
                    Emit("AS " + Quote(view.Substring(view.IndexOf('.') + 1)), true);
                return after;
            }

            string lower = t.Lower;
            if (IsTypePosition(prev) && Types.ContainsKey(lower))
                return RenderType(toks, i, to, lower);

            if (t.Kind == TokKind.Quoted)
            {
                Emit(Quote(lower), t.Space);
                return i + 1;
            }

            // t is a word.
            if (lower.StartsWith("@@"))
            {
                Emit(GlobalVariable(lower), t.Space);
                return i + 1;
            }
            if (lower.StartsWith("@"))
            {
                if (!Params.Contains(lower.Substring(1)))
                    throw new SqlError(137, 15, string.Format("Must declare the scalar variable \"{0}\".", t.Text));
                Emit(t.Text, t.Space);
                return i + 1;
            }
            if (lower.StartsWith("#"))
            {
                Emit(Quote(lower), t.Space);
                return i + 1;
            }
            if (next != null && next.Is("(") && !IsTypePosition(prev))
            {
                int r = RenderFunction(toks, i, to, lower);
                if (r > 0) return r;
            }
            switch (lower)
            {
                case "identity":
                {
                    string clause = "GENERATED BY DEFAULT AS IDENTITY";
                    int end = i + 1;
                    if (next != null && next.Is("("))
                    {
                        int close = Close(toks, i + 1);
                        List<List<Tok>> args = Args(toks, i + 1, close);
                        if (args.Count == 2)
                            clause += " (START WITH " + RenderRange(args[0], 0, args[0].Count).Trim() + " INCREMENT BY " + RenderRange(args[1], 0, args[1].Count).Trim() + ")";
                        end = close + 1;
                    }
                    Emit(clause, t.Space);
                    return end;
                }
                case "clustered":
                case "nonclustered":
                case "rowguidcol":
                    return i + 1;
                case "asc":
                case "desc":
                    if (_table)
                        return i + 1;   // ASC/DESC in key constraints; CREATE INDEX keeps them

                    break;
                case "on":
                    if (next != null && next.IsName && next.Lower == "primary" && !(i + 2 < to && toks[i + 2].Is("KEY")))
                        return i + 2;
                    break;
                case "textimage_on":
                    return i + 2;
                // COLLATE and its collation name are dropped, so the comparison or column uses
                // PostgreSQL's collation instead of the one SQL Server would apply for the named
                // collation.
                case "collate":
                    return i + 2;
                case "not":
                    if (next != null && next.Is("FOR") && i + 2 < to && toks[i + 2].Is("REPLICATION"))
                        return i + 3;
                    break;
                case "with":
                    if (next != null && next.Is("("))
                    {
                        int close = Close(toks, i + 1);
                        bool hints = close > i + 2 && IsHint(toks[i + 2]);
                        bool options = _ddl && toks.GetRange(i + 2, close - i - 2).Exists(x => x.Is("="));
                        if (hints || options)
                            return close + 1;
                    }
                    if (next != null && (next.Is("CHECK") || next.Is("NOCHECK")) && _alter)
                        return i + 2;
                    break;
            }
            Emit(t.Text, t.Space);
            return i + 1;
        }

        private static bool IsHint(Tok t)
        {
            string w = t.Kind == TokKind.Word ? t.Text.ToUpperInvariant() : "";
            return w == "NOLOCK" || w == "ROWLOCK" || w == "UPDLOCK" || w == "HOLDLOCK" || w == "READPAST" || w == "TABLOCK" || w == "TABLOCKX" || w == "PAGLOCK" || w == "XLOCK" || w == "READUNCOMMITTED";
        }

        private static bool IsTypePosition(Tok prev)
        {
            if (prev == null) return false;
            if (prev.Is("AS")) return true;
            if (prev.Kind == TokKind.Quoted) return true;
            return prev.Kind == TokKind.Word && !Keywords.Contains(prev.Text);
        }

        private int RenderType(List<Tok> toks, int i, int to, string lower)
        {
            Tok t = toks[i];
            string mapped = Types[lower];
            int end = i + 1;
            bool hasArgs = end < to && toks[end].Is("(");
            if (hasArgs)
            {
                int close = Close(toks, end);
                bool max = close == end + 2 && toks[end + 1].Is("MAX");
                if (mapped == "bytea" || max || mapped.Contains("("))
                    end = close + 1;   // bytea has no length; (max) means no limit
            }
            Emit(mapped, t.Space);
            return end;
        }

        private string GlobalVariable(string name)
        {
            switch (name)
            {
                case "@@trancount": return TranCount.ToString();
                case "@@rowcount": return LastRowCount.ToString();
                case "@@error": return "0";   // a failing statement ends the batch, so a later statement sees 0
                case "@@identity": return "lastval()";
                // @@VERSION gives a fixed product string with PostgreSQL's version() appended, not
                // the text a real SQL Server reports about its own build.
                case "@@version": return "('Microsoft SQL Server 2008 R2 (stand-in on ' || version() || ')')";
                case "@@spid": return "pg_backend_pid()";
                case "@@servername": return "inet_server_addr()::text";
                // Any other @@ name raises error 137 here, although SQL Server defines further
                // global variables, such as @@FETCH_STATUS and @@LANGUAGE, that return values.
                default: throw new SqlError(137, 15, string.Format("The stand-in does not support {0}.", name));
            }
        }

        /// <summary>T-SQL functions with another name or form in PostgreSQL; returns 0 for the others.</summary>
        private int RenderFunction(List<Tok> toks, int i, int to, string name)
        {
            Tok t = toks[i];
            int close = Close(toks, i + 1);
            List<List<Tok>> args = Args(toks, i + 1, close);
            string a0 = args.Count > 0 ? RenderArg(args[0]) : null;
            string a1 = args.Count > 1 ? RenderArg(args[1]) : null;
            string text;
            switch (name)
            {
                // LOCALTIMESTAMP in PostgreSQL is fixed at the start of the transaction, so
                // several calls in one transaction give the same time. SQL Server's GETDATE reads
                // the clock for each statement.
                case "getdate": case "sysdatetime": case "current_timestamp": text = "LOCALTIMESTAMP(3)"; break;
                case "getutcdate": case "sysutcdatetime": text = "(now() AT TIME ZONE 'UTC')"; break;
                case "newid": text = "gen_random_uuid()"; break;
                case "isnull": text = "coalesce(" + a0 + ", " + a1 + ")"; break;
                // SQL Server's LEN leaves out trailing spaces, but PostgreSQL's length counts them
                // on varchar and text. For example, 'ab  ' gives 2 in SQL Server and 4 here.
                case "len": text = "length(" + a0 + ")"; break;
                case "datalength": text = "octet_length(" + a0 + ")"; break;
                case "charindex":
                    // CHARINDEX with a third (start position) argument is not rewritten. It passes
                    // through unchanged, and PostgreSQL has no built-in charindex function.
                    if (args.Count != 2) return 0;
                    text = "strpos(" + a1 + ", " + a0 + ")";
                    break;
                case "scope_identity": text = "lastval()"; break;
                // Any argument is dropped. SQL Server's SUSER_SNAME(sid) and USER_NAME(id) return
                // the name for the given SID or id, but here they always give the session or
                // current user.
                case "suser_sname": case "suser_name": case "system_user": text = "session_user"; break;
                case "user_name": text = "current_user"; break;
                case "fulltextserviceproperty":   // PostgreSQL's own text search stands for it: there when it has a configuration
                    text = "(CASE lower(" + a0 + ") WHEN 'isfulltextinstalled' THEN " + FullTextInstalled + " ELSE NULL END)";
                    break;
                case "serverproperty":
                    // The product version, level, edition and collation are fixed texts, not
                    // values read from a server. An unknown property gives NULL, as in SQL Server.
                    text = "(CASE lower(" + a0 + ") WHEN 'productversion' THEN '10.50.1600.1' WHEN 'productlevel' THEN 'RTM'" +
                           " WHEN 'edition' THEN 'Stand-in on PostgreSQL' WHEN 'engineedition' THEN '3' WHEN 'isintegratedsecurityonly' THEN '0'" +
                           " WHEN 'isfulltextinstalled' THEN " + FullTextInstalled + "::varchar WHEN 'collation' THEN 'SQL_Latin1_General_CP1_CI_AS' ELSE NULL END)";
                    break;
                case "db_name":
                    text = args.Count == 0 || a0.Trim().Length == 0
                        ? "(CASE current_database() WHEN 'postgres' THEN 'master' ELSE current_database() END)::varchar"
                        : "(SELECT " + Catalog.DbName + " FROM pg_database d WHERE d.oid = (" + a0 + "))";
                    break;
                case "db_id":
                    text = args.Count == 0 || a0.Trim().Length == 0
                        ? "(SELECT oid::int FROM pg_database WHERE datname = current_database())"
                        : "(SELECT d.oid::int FROM pg_database d WHERE lower(" + Catalog.DbName + ") = lower(" + a0 + "))";
                    break;
                case "schema_id":
                    text = "(SELECT oid::int FROM pg_namespace WHERE nspname = (CASE lower(coalesce(" + (args.Count == 0 || a0.Trim().Length == 0 ? "NULL" : a0) + ", 'dbo')) WHEN 'dbo' THEN 'public' ELSE lower(" + (a0 ?? "NULL") + ") END))";
                    break;
                case "object_id":
                    text = ObjectId(args);
                    break;
                case "objectproperty":
                    text = ObjectProperty(a0, args.Count > 1 && args[1].Count == 1 ? args[1][0] : null);
                    break;
                case "convert":
                    if (args.Count < 2) return 0;
                    text = "CAST(" + a1 + " AS " + RenderTypeArg(args[0]) + ")";
                    break;
                default:
                    return 0;
            }
            Emit(text, t.Space);
            return close + 1;
        }

        private string RenderArg(List<Tok> arg)
        {
            return RenderRange(arg, 0, arg.Count).Trim();
        }

        private string RenderTypeArg(List<Tok> arg)
        {
            // A type standing alone: pretend it follows AS.
            List<Tok> l = new List<Tok> { new Tok { Kind = TokKind.Word, Text = "AS" } };
            l.AddRange(arg);
            string s = RenderRange(l, 0, l.Count).Trim();
            return s.Substring(2).Trim();
        }

        /// <summary>OBJECT_ID(N'[dbo].[name]') -> the oid of that table, view, function, constraint or trigger.</summary>
        private string ObjectId(List<List<Tok>> args)
        {
            if (args.Count == 0)
                return "NULL::int";
            if (args[0].Count == 1 && args[0][0].Kind == TokKind.String)
            {
                List<Tok> parts = Lexer.Tokenize(args[0][0].Value).FindAll(x => x.IsName);
                if (parts.Count == 0)
                    return "NULL::int";
                string name = parts[parts.Count - 1].Name;
                string schema = parts.Count > 1 ? parts[parts.Count - 2].Lower : "dbo";
                if (schema == "dbo" || schema == "") schema = "public";
                if (name.StartsWith("#"))
                    return "(SELECT c.oid::int FROM pg_class c WHERE c.relname = " + Literal(name.ToLowerInvariant()) + " AND c.relpersistence = 't' AND pg_table_is_visible(c.oid) LIMIT 1)";
                return "(SELECT o.object_id FROM (" + Catalog.Objects + ") o WHERE lower(o.name) = " + Literal(name.ToLowerInvariant()) +
                       " AND o.schema_name = " + Literal(schema) + " LIMIT 1)";
            }
            return "(to_regclass(" + RenderArg(args[0]) + ")::oid::int)";
        }

        private string ObjectProperty(string id, Tok property)
        {
            string p = property != null && property.Kind == TokKind.String ? property.Value.ToLowerInvariant() : "";
            string types;
            switch (p)
            {
                case "isusertable": case "istable": types = "'U'"; break;
                case "isview": types = "'V'"; break;
                case "isprocedure": types = "'P'"; break;
                case "isscalarfunction": case "istablefunction": case "isinlinefunction": types = "'FN'"; break;
                case "isforeignkey": types = "'F'"; break;
                case "isprimarykey": types = "'PK'"; break;
                case "istrigger": types = "'TR'"; break;
                case "isconstraint": types = "'PK','UQ','F','C'"; break;
                // An unrecognised property raises error 50000 here, whereas SQL Server's
                // OBJECTPROPERTY returns NULL for a property it does not know.
                default: throw new SqlError(50000, 16, "The stand-in does not support OBJECTPROPERTY " + p + ".");
            }
            return "(CASE WHEN EXISTS (SELECT 1 FROM (" + Catalog.Objects + ") o WHERE o.object_id = (" + id + ") AND o.type IN (" + types + ")) THEN 1 ELSE 0 END)";
        }

        // ---- helpers ----

        /// <summary>The index of the parenthesis closing the one at open.</summary>
        public static int Close(List<Tok> toks, int open)
        {
            int depth = 0;
            for (int i = open; i < toks.Count; i++)
            {
                if (toks[i].Is("(")) depth++;
                else if (toks[i].Is(")") && --depth == 0) return i;
            }
            throw new SqlError(102, 15, "Incorrect syntax: missing ')'.");
        }

        /// <summary>The comma-separated arguments between the parentheses at open and close.</summary>
        public static List<List<Tok>> Args(List<Tok> toks, int open, int close)
        {
            List<List<Tok>> args = new List<List<Tok>>();
            if (close == open + 1)
                return args;
            List<Tok> cur = new List<Tok>();
            int depth = 0;
            for (int i = open + 1; i < close; i++)
            {
                Tok x = toks[i];
                if (x.Is("(")) depth++;
                if (x.Is(")")) depth--;
                if (depth == 0 && x.Is(","))
                {
                    args.Add(cur);
                    cur = new List<Tok>();
                    continue;
                }
                cur.Add(x);
            }
            args.Add(cur);
            return args;
        }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public static string Literal(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }
    }
}

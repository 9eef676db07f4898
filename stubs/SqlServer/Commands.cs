// Stand-in for SQL Server: the statements the install code sends that are not plain SQL, done in PostgreSQL:
// databases (CREATE/ALTER/DROP DATABASE, USE), logins (PostgreSQL roles with LOGIN and a password), database
// users (CONNECT on the database; db_owner = membership in the role owning the database), transactions,
// SET options, PRINT/RAISERROR, and procedures (sp_executesql, sp_addrolemember, sp_dboption ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Npgsql;

namespace LormeVexServer.Stubs.SqlServer
{
    /// <summary>An argument of a procedure call (RPC parameter or EXEC argument).</summary>
    internal class ProcArg
    {
        public string Name;
        public object Value;
        public bool Output;
        public int Ordinal;
        public RpcParam Param;
    }

    internal partial class Session
    {
        static readonly HashSet<string> Created = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "TABLE", "VIEW", "FUNCTION", "PROCEDURE", "PROC", "SEQUENCE", "TYPE", "SCHEMA", "TRIGGER", "DOMAIN"
        };

        /// <summary>
        /// Each of these is accepted and changes nothing: unlike SQL Server, LOCK_TIMEOUT does not
        /// limit lock waits, DATEFORMAT does not change how dates are read, and NOEXEC still runs
        /// the statements.
        /// </summary>
        static readonly HashSet<string> IgnoredSetOptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ANSI_NULLS", "QUOTED_IDENTIFIER", "ANSI_PADDING", "ANSI_WARNINGS", "ARITHABORT", "CONCAT_NULL_YIELDS_NULL",
            "NUMERIC_ROUNDABORT", "XACT_ABORT", "DATEFORMAT", "DATEFIRST", "LANGUAGE", "LOCK_TIMEOUT", "DEADLOCK_PRIORITY",
            "TEXTSIZE", "ANSI_NULL_DFLT_ON", "ANSI_NULL_DFLT_OFF", "CURSOR_CLOSE_ON_COMMIT", "IDENTITY_INSERT", "STATISTICS", "NOEXEC"
        };

        private static string Up(List<Tok> t, int i)
        {
            return i < t.Count && t[i].Kind == TokKind.Word ? t[i].Text.ToUpperInvariant() : "";
        }

        private static SqlError NotSupported(string what)
        {
            return new SqlError(50000, 16, "The SQL Server stand-in does not support " + what + ".");
        }

        /// <summary>One plain statement: the special ones here, all others translated and run in PostgreSQL.</summary>
        private void Statement(List<Tok> t)
        {
            string w1 = Up(t, 1);
            switch (Up(t, 0))
            {
                case "CREATE":
                    if (w1 == "DATABASE") { CreateDatabase(t); return; }
                    if (w1 == "LOGIN") { CreateLogin(t); return; }
                    if (w1 == "USER") { CreateUser(t); return; }
                    if (w1 == "ROLE" || w1 == "CERTIFICATE" || w1 == "ASSEMBLY" || w1 == "FULLTEXT" || w1 == "SYMMETRIC")
                        throw NotSupported("CREATE " + w1);
                    // A name starting with ## also becomes a temporary table of this session only,
                    // whereas SQL Server's ## tables are global and seen by every session.
                    if (w1 == "TABLE" && t.Count > 2 && t[2].Kind == TokKind.Word && t[2].Text.StartsWith("#"))
                        t = Insert(t, 1, "TEMP");
                    // CREATE OR REPLACE is narrower than CREATE OR ALTER: PostgreSQL refuses it
                    // when a view would lose or retype columns or a function would change its
                    // return type, where SQL Server replaces the definition.
                    if (w1 == "OR" && Up(t, 2) == "ALTER")   // CREATE OR ALTER -> CREATE OR REPLACE
                    {
                        t = new List<Tok>(t);
                        t[2] = new Tok { Kind = TokKind.Word, Text = "REPLACE", Space = true };
                    }
                    string what = w1 == "OR" ? Up(t, 3) : w1;
                    if ((what == "PROC" || what == "PROCEDURE" || what == "FUNCTION" || what == "TRIGGER") && !t.Exists(x => x.Kind == TokKind.Dollar))
                        throw NotSupported("T-SQL bodies of procedures, functions and triggers (write them for PostgreSQL: LANGUAGE plpgsql AS $$ ... $$)");
                    break;
                case "ALTER":
                    if (w1 == "DATABASE") { AlterDatabase(t); return; }
                    if (w1 == "LOGIN") { AlterLogin(t); return; }
                    if (w1 == "TABLE") { t = AlterTable(t); if (t == null) return; }
                    else if (w1 != "VIEW" && w1 != "FUNCTION" && w1 != "PROCEDURE" && w1 != "PROC" && w1 != "INDEX" && w1 != "SEQUENCE" && w1 != "SCHEMA")
                        throw NotSupported("ALTER " + w1);
                    break;
                case "DROP":
                    if (w1 == "DATABASE") { DropDatabase(t); return; }
                    if (w1 == "LOGIN") { DropLogin(t); return; }
                    if (w1 == "USER") { DropUser(t); return; }
                    break;
                case "USE":
                    if (t.Count < 2) throw new SqlError(102, 15, "Incorrect syntax near 'USE'.");
                    Use(t[1].Name);
                    return;
                case "EXEC":
                case "EXECUTE":
                    ExecStatement(t);
                    return;
                case "BEGIN":
                    if (w1 == "DISTRIBUTED") throw NotSupported("distributed transactions");
                    // The transaction name after BEGIN TRAN is not kept, so a later ROLLBACK
                    // naming it is handled like any other name that is no savepoint.
                    BeginTran(null);
                    return;
                case "COMMIT":
                    CommitTran();
                    return;
                case "ROLLBACK":
                {
                    int k = w1 == "TRAN" || w1 == "TRANSACTION" || w1 == "WORK" ? 2 : 1;
                    RollbackTran(k < t.Count ? t[k].Name : null, false);
                    return;
                }
                case "SAVE":
                    SaveTran(t.Count > 2 ? t[2].Name : "");
                    return;
                case "SET":
                    SetOption(t);
                    return;
                case "PRINT":
                    Info(0, Evaluate(t.GetRange(1, t.Count - 1)));
                    return;
                case "RAISERROR":
                    RaiseError(t);
                    return;
                case "RETURN":
                    throw new EndOfBatch();
                case "DECLARE":
                case "WHILE":
                case "GOTO":
                case "WAITFOR":
                case "DENY":
                case "MERGE":
                    throw NotSupported(Up(t, 0) + " (T-SQL variables, loops and the like)");
                case "SELECT":
                    t = SelectIntoTemp(t);
                    break;
                case "INSERT":   // INSERT t ... -> INSERT INTO t ...
                    if (w1 != "INTO") t = Insert(t, 1, "INTO");
                    break;
                case "DELETE":   // DELETE t WHERE ... -> DELETE FROM t WHERE ...
                    if (w1 != "FROM") t = Insert(t, 1, "FROM");
                    break;
            }
            string sql = _tr.Render(t);
            bool creates = (t[0].Is("CREATE") && Created.Contains(Up(t, 1) == "OR" ? Up(t, 3) : Up(t, 1))) || (t[0].Is("SELECT") && SelectsInto(t));
            RunTranslated(sql, _ownerWrap && creates, null, null);
        }

        private static List<Tok> Insert(List<Tok> t, int at, string word)
        {
            List<Tok> r = new List<Tok>(t);
            r.Insert(at, new Tok { Kind = TokKind.Word, Text = word, Space = true });
            return r;
        }

        private static List<Tok> Words(string text)
        {
            List<Tok> l = Lexer.Tokenize(text);
            foreach (Tok x in l) x.Space = true;
            return l;
        }

        /// <summary>SELECT ... INTO #t -> SELECT ... INTO TEMP "#t".</summary>
        private static List<Tok> SelectIntoTemp(List<Tok> t)
        {
            int depth = 0;
            for (int i = 0; i + 1 < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")")) depth--;
                else if (depth == 0 && t[i].Is("INTO") && t[i + 1].Kind == TokKind.Word && t[i + 1].Text.StartsWith("#"))
                    return Insert(t, i + 1, "TEMP");
            }
            return t;
        }

        private static bool SelectsInto(List<Tok> t)
        {
            int depth = 0;
            for (int i = 0; i + 1 < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")")) depth--;
                else if (depth == 0 && t[i].Is("INTO") && !t[i + 1].Is("TEMP"))
                    return true;
            }
            return false;
        }

        /// <summary>ALTER TABLE forms PostgreSQL writes differently; null when there is nothing to do.</summary>
        private List<Tok> AlterTable(List<Tok> t)
        {
            int k = 2;
            while (k < t.Count && t[k].IsName)
            {
                k++;
                if (k < t.Count && t[k].Is(".")) k++;
                else break;
            }
            if (k >= t.Count)
                return t;
            // [WITH CHECK|NOCHECK] CHECK|NOCHECK CONSTRAINT x: PostgreSQL constraints are always checked.
            int c = t[k].Is("WITH") && k + 1 < t.Count && (t[k + 1].Is("CHECK") || t[k + 1].Is("NOCHECK")) ? k + 2 : k;
            if (c + 1 < t.Count && (t[c].Is("CHECK") || t[c].Is("NOCHECK")) && t[c + 1].Is("CONSTRAINT"))
                return null;
            List<Tok> head = t.GetRange(0, k);
            if (t[k].Is("ADD"))
            {
                // ADD [CONSTRAINT n] DEFAULT expr FOR col -> ALTER COLUMN col SET DEFAULT expr
                int j = k + 1;
                // The constraint name is skipped because PostgreSQL keeps a default as part of the
                // column, so a later ALTER TABLE ... DROP CONSTRAINT with that name finds nothing,
                // unlike SQL Server.
                if (j < t.Count && t[j].Is("CONSTRAINT")) j += 2;
                if (j < t.Count && t[j].Is("DEFAULT"))
                {
                    int depth = 0;
                    for (int f = j + 1; f + 1 < t.Count; f++)
                    {
                        if (t[f].Is("(")) depth++;
                        else if (t[f].Is(")")) depth--;
                        else if (depth == 0 && t[f].Is("FOR"))
                        {
                            List<Tok> r = new List<Tok>(head);
                            r.AddRange(Words("ALTER COLUMN"));
                            r.Add(t[f + 1]);
                            r.AddRange(Words("SET DEFAULT"));
                            r.AddRange(t.GetRange(j + 1, f - j - 1));
                            return r;
                        }
                    }
                }
                // ADD a int, b int -> ADD a int, ADD b int
                List<Tok> added = new List<Tok>(head);
                added.Add(t[k]);
                int d = 0;
                for (int i = k + 1; i < t.Count; i++)
                {
                    if (t[i].Is("(")) d++;
                    if (t[i].Is(")")) d--;
                    added.Add(t[i]);
                    if (d == 0 && t[i].Is(",") && i + 1 < t.Count && !t[i + 1].Is("ADD"))
                        added.AddRange(Words("ADD"));
                }
                return added;
            }
            if (t[k].Is("ALTER") && k + 2 < t.Count && t[k + 1].Is("COLUMN"))
            {
                // ALTER COLUMN c type [NULL|NOT NULL] -> ALTER COLUMN c TYPE type[, ALTER COLUMN c SET/DROP NOT NULL]
                Tok col = t[k + 2];
                int end = t.Count;
                string nullability = null;
                // When neither NULL nor NOT NULL is given, the column keeps its nullability,
                // whereas SQL Server's ALTER COLUMN takes it from the session's null default,
                // usually making the column nullable.
                if (t[end - 1].Is("NULL"))
                {
                    bool not = end >= 2 && t[end - 2].Is("NOT");
                    nullability = not ? "SET NOT NULL" : "DROP NOT NULL";
                    end -= not ? 2 : 1;
                }
                List<Tok> r = new List<Tok>(head);
                r.AddRange(Words("ALTER COLUMN"));
                r.Add(col);
                if (end > k + 3)
                {
                    r.AddRange(Words("TYPE"));   // a word before the type: the translator maps it as a type
                    r.AddRange(t.GetRange(k + 3, end - k - 3));
                }
                if (nullability != null)
                {
                    if (end > k + 3) { r.AddRange(Words(",")); r.AddRange(Words("ALTER COLUMN")); r.Add(col); }
                    r.AddRange(Words(nullability));
                }
                return r;
            }
            return t;
        }

        // ---------------------------------------------------------------- databases

        /// <summary>The PostgreSQL name of a database, matched without regard to case; null if there is none.</summary>
        private string FindDb(string name)
        {
            string pg = PgDb(name);
            return (string)Scalar("SELECT datname::text FROM pg_database WHERE lower(datname) = lower(@n) AND NOT datistemplate ORDER BY (datname = @n) DESC LIMIT 1", pg);
        }

        private string FindRole(string name, bool loginsOnly)
        {
            return (string)Scalar("SELECT rolname::text FROM pg_roles WHERE lower(rolname) = lower(@n)" + (loginsOnly ? " AND rolcanlogin" : "") +
                                  " ORDER BY (rolname = @n) DESC LIMIT 1", name);
        }

        private void RequireSysadmin(int number, string message)
        {
            if (!_superuser)
                throw new SqlError(number, 14, message);
        }

        /// <summary>CREATE DATABASE: a PostgreSQL database owned by a new role "db_owner_&lt;oid&gt;" (SQL Server's dbo),
        /// closed to the public; its users are the logins given CONNECT.</summary>
        private void CreateDatabase(List<Tok> t)
        {
            RequireSysadmin(262, "CREATE DATABASE permission denied in database 'master'.");
            if (_tranCount > 0)
                throw new SqlError(226, 16, "CREATE DATABASE statement not allowed within multi-statement transaction.");
            string name = t[2].Name;
            // SQL Server allows database names of up to 128 characters; PostgreSQL cuts
            // identifiers at 63 bytes.
            if (Encoding.UTF8.GetByteCount(name) > 63)
                throw new SqlError(50000, 16, "Database names longer than 63 bytes are not possible in PostgreSQL.");
            if (FindDb(name) != null || string.Equals(name, "master", StringComparison.OrdinalIgnoreCase))
                throw new SqlError(1801, 16, string.Format("Database '{0}' already exists. Choose a different database name.", name));
            string q = Translator.Quote(name);
            Pg("CREATE DATABASE " + q);
            string role = "db_owner_" + Scalar("SELECT oid::text FROM pg_database WHERE datname = @n", name);
            // Unlike SQL Server, where the creating login becomes dbo, the database belongs to a
            // role no one logs in as, so the creator is not its owner.
            Pg("CREATE ROLE " + Translator.Quote(role) + " NOLOGIN");
            Pg("ALTER DATABASE " + q + " OWNER TO " + Translator.Quote(role));
            Pg("REVOKE CONNECT ON DATABASE " + q + " FROM PUBLIC");
            // SQL Server's bit is a number: let integers become booleans implicitly in this database
            // (INSERT ... VALUES (1), WHERE flag = 1, DEFAULT 0).
            using (NpgsqlConnection c = Open(_login, _password, name))
            using (NpgsqlCommand cmd = new NpgsqlCommand("UPDATE pg_cast SET castcontext = 'i' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype", c))
                cmd.ExecuteNonQuery();
            Done(Token, 0, 0, 0);
        }

        private void AlterDatabase(List<Tok> t)
        {
            if (t.Count < 4)
                throw new SqlError(102, 15, "Incorrect syntax near 'ALTER DATABASE'.");
            string name = t[2].Name;
            string db = FindDb(name);
            if (db == null)
                throw new SqlError(5011, 14, string.Format("User does not have permission to alter database '{0}', the database does not exist, or the database is not in a state that allows access checks.", name));
            string q = Translator.Quote(db);
            if (t[3].Is("MODIFY") && t.Count > 6 && t[4].Is("NAME") && t[5].Is("="))
            {
                string newName = t[6].Name;
                if (FindDb(newName) != null)
                    throw new SqlError(1801, 16, string.Format("Database '{0}' already exists. Choose a different database name.", newName));
                try
                {
                    Pg("ALTER DATABASE " + q + " RENAME TO " + Translator.Quote(newName));
                }
                catch (PostgresException e) when (e.SqlState == "55006")
                {
                    throw new SqlError(5030, 16, "The database could not be exclusively locked to perform the operation. (" + e.MessageText + ")");
                }
                Info(5021, string.Format("The database name '{0}' has been set.", newName));
            }
            else if (t[3].Is("SET") && (t[4].Is("SINGLE_USER") || t[4].Is("RESTRICTED_USER")))
            {
                // No one else can connect, and the others are disconnected (WITH ROLLBACK IMMEDIATE).
                if (db == "postgres")
                    throw NotSupported("SINGLE_USER for master");
                // RESTRICTED_USER gets the same treatment, although SQL Server would still admit
                // members of db_owner, dbcreator and sysadmin, and the other sessions are ended
                // whether or not WITH ROLLBACK IMMEDIATE was given.
                Pg("ALTER DATABASE " + q + " ALLOW_CONNECTIONS false");
                Scalar("SELECT count(pg_terminate_backend(pid)) FROM pg_stat_activity WHERE datname = @n AND pid <> pg_backend_pid()", db);
            }
            else if (t[3].Is("SET") && t[4].Is("MULTI_USER"))
            {
                Pg("ALTER DATABASE " + q + " ALLOW_CONNECTIONS true");
            }
            else if (t[3].Is("SET"))
            {
                // Other SET options (RECOVERY, AUTO_SHRINK, PAGE_VERIFY ...) are about SQL Server's storage
                // and have nothing to act on in PostgreSQL; they are accepted and ignored.
            }
            else
                throw NotSupported("ALTER DATABASE ... " + t[3].Text);
            Done(Token, 0, 0, 0);
        }

        private void DropDatabase(List<Tok> t)
        {
            if (_tranCount > 0)
                throw new SqlError(574, 16, "DROP DATABASE statement cannot be used inside a user transaction.");
            int i = 2;
            bool ifExists = false;
            if (t.Count > 3 && t[2].Is("IF") && t[3].Is("EXISTS")) { ifExists = true; i = 4; }
            for (; i < t.Count; i++)
            {
                if (t[i].Is(",")) continue;
                string name = t[i].Name;
                string db = FindDb(name);
                if (db == "postgres")
                    throw new SqlError(3708, 16, "Cannot drop the database 'master' because it is a system database.");
                if (db == null)
                {
                    if (ifExists) continue;
                    throw new SqlError(3701, 11, string.Format("Cannot drop the database '{0}', because it does not exist or you do not have permission.", name));
                }
                string owner = (string)Scalar("SELECT pg_get_userbyid(datdba)::text FROM pg_database WHERE datname = @n", db);
                string oid = (string)Scalar("SELECT oid::text FROM pg_database WHERE datname = @n", db);
                try
                {
                    Pg("DROP DATABASE " + Translator.Quote(db));
                }
                catch (PostgresException e) when (e.SqlState == "55006")
                {
                    throw new SqlError(3702, 16, string.Format("Cannot drop database \"{0}\" because it is currently in use.", name));
                }
                if (owner == "db_owner_" + oid)
                {
                    try { Pg("DROP ROLE " + Translator.Quote(owner)); }
                    catch (PostgresException e) { Info(0, "The owner role " + owner + " was kept: " + e.MessageText); }
                }
            }
            Done(Token, 0, 0, 0);
        }

        private void Use(string name)
        {
            if (_tranCount > 0)
                throw NotSupported("USE inside a transaction (a PostgreSQL session stays in one database)");
            string db = FindDb(name);
            if (db == null)
                throw new SqlError(911, 16, string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", name));
            if (db == _pg.Database)
                return;
            NpgsqlConnection c;
            try
            {
                c = Open(_login, _password, db);
            }
            catch (PostgresException e)
            {
                if (e.SqlState == "55000")
                    throw new SqlError(924, 14, string.Format("Database '{0}' is already open and can only have one user at a time.", name));
                throw new SqlError(916, 14, string.Format("The server principal \"{0}\" is not able to access the database \"{1}\" under the current security context.", _login, name));
            }
            string old = Display(_pg.Database);
            _pg.Dispose();
            _pg = c;
            AfterConnect();
            FlushPending(true);
            _out.EnvChange(1, Display(db), old);
            Info(5701, string.Format("Changed database context to '{0}'.", Display(db)));
        }

        // ---------------------------------------------------------------- logins and users

        private void CreateLogin(List<Tok> t)
        {
            string name = t[2].Name;
            if (t.Count > 3 && t[3].Is("FROM"))
                throw new SqlError(15401, 16, "Windows logins are not possible with the stand-in; use SQL Server logins (WITH PASSWORD).");
            int p = t.FindIndex(x => x.Is("PASSWORD"));
            if (p < 0 || p + 2 >= t.Count || t[p + 2].Kind != TokKind.String)
                throw NotSupported("CREATE LOGIN without WITH PASSWORD = '...' (or with a hashed password)");
            string password = t[p + 2].Value;
            if (password.Length == 0)
                throw new SqlError(15118, 16, "Password validation failed: PostgreSQL does not accept empty passwords.");
            RequireSysadmin(15247, "User does not have permission to perform this action.");
            if (FindRole(name, false) != null)
                throw new SqlError(15025, 16, string.Format("The server principal '{0}' already exists.", name));
            Pg("CREATE ROLE " + Translator.Quote(name) + " LOGIN PASSWORD " + Translator.Literal(password));
            Done(Token, 0, 0, 0);
        }

        private void AlterLogin(List<Tok> t)
        {
            string role = FindRole(t[2].Name, true);
            if (role == null)
                throw new SqlError(15151, 16, string.Format("Cannot alter the login '{0}', because it does not exist or you do not have permission.", t[2].Name));
            int p = t.FindIndex(x => x.Is("PASSWORD"));
            // DEFAULT_DATABASE, DEFAULT_LANGUAGE, CHECK_POLICY and CHECK_EXPIRATION are accepted
            // and change nothing, unlike SQL Server; when a password is given with them, only the
            // password is applied.
            if (p > 0 && p + 2 < t.Count && t[p + 2].Kind == TokKind.String)
                Pg("ALTER ROLE " + Translator.Quote(role) + " PASSWORD " + Translator.Literal(t[p + 2].Value));
            else if (!t.Exists(x => x.Is("DEFAULT_DATABASE") || x.Is("DEFAULT_LANGUAGE") || x.Is("CHECK_POLICY") || x.Is("CHECK_EXPIRATION")))
                throw NotSupported("this ALTER LOGIN");
            Done(Token, 0, 0, 0);
        }

        /// <summary>DROP LOGIN: the role goes, with its users (grants) in every database.</summary>
        private void DropLogin(List<Tok> t)
        {
            string name = t[2].Name;
            string role = FindRole(name, true);
            if (role == null)
                throw new SqlError(15151, 16, string.Format("Cannot drop the login '{0}', because it does not exist or you do not have permission.", name));
            RequireSysadmin(15247, "User does not have permission to perform this action.");
            if (role == _login)
                throw new SqlError(15434, 16, string.Format("Could not drop login '{0}' as the user is currently logged in.", name));
            string q = Translator.Quote(role);
            List<string> dbs = new List<string>();
            using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT DISTINCT d.datname::text FROM pg_shdepend s JOIN pg_database d ON d.oid = s.dbid" +
                " WHERE s.refclassid = 'pg_authid'::regclass AND s.refobjid = (SELECT oid FROM pg_roles WHERE rolname = @n) AND d.datname <> current_database()", _pg))
            {
                cmd.Parameters.AddWithValue("n", role);
                using (NpgsqlDataReader r = cmd.ExecuteReader())
                    while (r.Read()) dbs.Add(r.GetString(0));
            }
            // Objects the login owns in other databases are handed to each database's owner role
            // and its grants there are removed, whereas SQL Server drops only the login and leaves
            // orphaned database users behind.
            foreach (string db in dbs)
            {
                using (NpgsqlConnection c = Open(_login, _password, db))
                using (NpgsqlCommand cmd = new NpgsqlCommand("REASSIGN OWNED BY " + q + " TO " + Translator.Quote((string)Scalar(c, "SELECT pg_get_userbyid(datdba)::text FROM pg_database WHERE datname = current_database()")) +
                                                             "; DROP OWNED BY " + q, c))
                    cmd.ExecuteNonQuery();
            }
            Pg("REASSIGN OWNED BY " + q + " TO " + Translator.Quote(_dboRole));
            Pg("DROP OWNED BY " + q);
            Pg("DROP ROLE " + q);
            Done(Token, 0, 0, 0);
        }

        private bool IsUser(string role)
        {
            return Convert.ToInt64(Scalar("SELECT count(*) FROM pg_database d, aclexplode(d.datacl) a WHERE d.datname = current_database()" +
                                          " AND a.privilege_type = 'CONNECT' AND a.grantee = (SELECT oid FROM pg_roles WHERE rolname = @n)", role)) > 0;
        }

        /// <summary>CREATE USER [u] FOR LOGIN [u]: the login may connect to this database.</summary>
        private void CreateUser(List<Tok> t)
        {
            string user = t[2].Name;
            string login = user;
            int f = t.FindIndex(x => x.Is("LOGIN"));
            if (t.Exists(x => x.Is("WITHOUT")))
                throw NotSupported("users without a login");
            if (f > 0 && f + 1 < t.Count)
                login = t[f + 1].Name;
            if (!string.Equals(user, login, StringComparison.OrdinalIgnoreCase))
                throw NotSupported("a user named differently from its login (CREATE USER [" + user + "] FOR LOGIN [" + login + "])");
            string role = FindRole(login, true);
            if (role == null)
                throw new SqlError(15007, 16, string.Format("'{0}' is not a valid login or you do not have permission.", login));
            if (IsUser(role) || role == _dboRole)
                throw new SqlError(15023, 16, string.Format("User, group, or role '{0}' already exists in the current database.", user));
            Pg("GRANT CONNECT ON DATABASE " + Translator.Quote(_pg.Database) + " TO " + Translator.Quote(role));
            Done(Token, 0, 0, 0);
        }

        private void DropUser(List<Tok> t)
        {
            string name = t[2].Name;
            if (string.Equals(name, "dbo", StringComparison.OrdinalIgnoreCase))
                throw new SqlError(15150, 16, "Cannot drop the user 'dbo'.");
            string role = FindRole(name, false);
            if (role == null || !IsUser(role))
                throw new SqlError(15151, 16, string.Format("Cannot drop the user '{0}', because it does not exist or you do not have permission.", name));
            string q = Translator.Quote(role);
            // A user lives in its database and a login in master, so in SQL Server a DROP USER in one
            // transaction never holds up a DROP LOGIN in another; in PostgreSQL both change the same shared
            // rows (the database's ACL, the role's memberships). So inside a transaction the user is dropped
            // at once on a connection of its own (a rollback does not bring it back).
            NpgsqlConnection session = _pg;
            if (_tranCount > 0)
                _pg = Open(_login, _password, session.Database);
            try
            {
                Pg("REVOKE CONNECT ON DATABASE " + Translator.Quote(_pg.Database) + " FROM " + q);
                foreach (string r in new[] { "db_owner", "db_datareader", "db_datawriter" })
                    RoleMember(r, role, false);
            }
            finally
            {
                if (_pg != session)
                {
                    _pg.Dispose();
                    _pg = session;
                }
            }
            Done(Token, 0, 0, 0);
        }

        /// <summary>sp_addrolemember / sp_droprolemember for the fixed roles the stand-in maps.</summary>
        private void RoleMember(string roleName, string member, bool add)
        {
            string q = Translator.Quote(member);
            string dbo = Translator.Quote(_dboRole);
            string to = add ? " TO " : " FROM ";
            string verb = add ? "GRANT " : "REVOKE ";
            switch ((roleName ?? "").ToLowerInvariant())
            {
                case "db_owner":
                    if (_dboIsLogin)
                    {
                        if (add) throw NotSupported("db_owner in a database owned by a login (such as master)");
                        return;
                    }
                    if (add || Convert.ToBoolean(Scalar("SELECT pg_has_role(@n, @m, 'MEMBER') AND @n <> @m", member, _dboRole)))
                        Pg(verb + dbo + to + q);
                    return;
                case "db_datareader":
                    // Unlike SQL Server's fixed role, which covers every table and view in the
                    // database, the grant covers schema public only, and future tables only when
                    // the database owner role creates them.
                    Pg(verb + "SELECT ON ALL TABLES IN SCHEMA public" + to + q);
                    Pg("ALTER DEFAULT PRIVILEGES FOR ROLE " + dbo + " IN SCHEMA public " + verb + "SELECT ON TABLES" + to + q);
                    return;
                case "db_datawriter":
                    // The same narrowing as for db_datareader applies: schema public only.
                    Pg(verb + "INSERT, UPDATE, DELETE ON ALL TABLES IN SCHEMA public" + to + q);
                    Pg(verb + "USAGE ON ALL SEQUENCES IN SCHEMA public" + to + q);
                    Pg("ALTER DEFAULT PRIVILEGES FOR ROLE " + dbo + " IN SCHEMA public " + verb + "INSERT, UPDATE, DELETE ON TABLES" + to + q);
                    Pg("ALTER DEFAULT PRIVILEGES FOR ROLE " + dbo + " IN SCHEMA public " + verb + "USAGE ON SEQUENCES" + to + q);
                    return;
                default:
                    throw new SqlError(15014, 16, string.Format("The role '{0}' does not exist in the current database.", roleName));
            }
        }

        // ---------------------------------------------------------------- transactions

        private static string Isolation(int level)
        {
            switch (level)
            {
                // PostgreSQL runs READ UNCOMMITTED as READ COMMITTED, so the dirty reads SQL
                // Server allows at this level never happen.
                case 1: return "READ UNCOMMITTED";
                case 2: return "READ COMMITTED";
                case 3: return "REPEATABLE READ";
                case 4: return "SERIALIZABLE";
                case 5: return "REPEATABLE READ"; // SNAPSHOT
                default: return null;
            }
        }

        private void TransactionEnv(int type)
        {
            FlushPending(true);
            byte[] id = BitConverter.GetBytes(_tranId);
            _out.EnvChangeBytes(type, type == 8 ? id : new byte[0], type == 8 ? new byte[0] : id);
        }

        private void BeginTran(string isolation)
        {
            if (_tranCount == 0)
            {
                Pg(isolation == null ? "BEGIN" : "BEGIN ISOLATION LEVEL " + isolation);
                _tranId = ++_tranCounter;
                _savepoints.Clear();
                TransactionEnv(8);
            }
            _tranCount++;
        }

        private void CommitTran()
        {
            if (_tranCount == 0)
                throw new SqlError(3902, 16, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (--_tranCount > 0)
                return;
            _savepoints.Clear();
            Pg("COMMIT");
            TransactionEnv(9);
        }

        private void RollbackTran(string name, bool fromClient)
        {
            if (_tranCount == 0)
                throw new SqlError(3903, 16, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (!string.IsNullOrEmpty(name) && _savepoints.Contains(name))
            {
                Pg("ROLLBACK TO SAVEPOINT " + Translator.Quote(name));
                return;
            }
            // A name from a ROLLBACK statement that is no savepoint rolls back the whole
            // transaction, where SQL Server gives error 6401 unless the name is that of the
            // outermost transaction.
            if (!string.IsNullOrEmpty(name) && fromClient)
                throw new SqlError(6401, 16, string.Format("Cannot roll back {0}. No transaction or savepoint of that name was found.", name));
            _tranCount = 0;
            _savepoints.Clear();
            Pg("ROLLBACK");
            TransactionEnv(10);
        }

        private void SaveTran(string name)
        {
            if (_tranCount == 0)
                throw new SqlError(628, 16, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
            Pg("SAVEPOINT " + Translator.Quote(name));
            _savepoints.Add(name);
        }

        /// <summary>What SqlTransaction sends: TM_BEGIN_XACT, TM_COMMIT_XACT, TM_ROLLBACK_XACT, TM_SAVE_XACT.</summary>
        private void TransactionManager(TdsReader r)
        {
            int type = r.UShort();
            Trace("transaction request " + type);
            try
            {
                switch (type)
                {
                    case 5:
                    {
                        int level = r.Byte();
                        r.BVarchar();
                        BeginTran(Isolation(level));
                        break;
                    }
                    case 7:
                    case 8:
                    {
                        string name = r.BVarchar();
                        int flags = r.Byte();
                        if (type == 7)
                        {
                            if (_tranCount == 0)
                                throw new SqlError(3902, 16, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                            _tranCount = 1;
                            CommitTran();
                        }
                        else
                            RollbackTran(name, true);
                        if ((flags & 0x01) != 0)
                        {
                            int level = r.Byte();
                            r.BVarchar();
                            BeginTran(Isolation(level));
                        }
                        break;
                    }
                    case 9:
                        SaveTran(r.BVarchar());
                        break;
                    default:
                        throw NotSupported("distributed transactions (MSDTC)");
                }
            }
            catch (PostgresException e)
            {
                throw Errors.Map(e);
            }
            Done(DONE, 0, 0, 0);
        }

        // ---------------------------------------------------------------- other statements

        private void SetOption(List<Tok> t)
        {
            string option = Up(t, 1);
            if (option.StartsWith("@"))
                throw NotSupported("T-SQL variables");
            if (option == "NOCOUNT")
                _nocount = Up(t, 2) == "ON";
            else if (option == "TRANSACTION" && Up(t, 2) == "ISOLATION")
            {
                string level = string.Join(" ", t.GetRange(4, t.Count - 4).ConvertAll(x => x.Text.ToUpperInvariant()));
                // PostgreSQL applies session characteristics to the transactions that start later,
                // so a change made inside an open transaction does not affect it, whereas SQL
                // Server switches the level for the statements that follow.
                Pg("SET SESSION CHARACTERISTICS AS TRANSACTION ISOLATION LEVEL " + (level == "SNAPSHOT" ? "REPEATABLE READ" : level));
            }
            else if (!IgnoredSetOptions.Contains(option))
                throw NotSupported("SET " + option);
        }

        /// <summary>The value of an expression as text (PRINT, RAISERROR).</summary>
        private string Evaluate(List<Tok> expr)
        {
            using (NpgsqlCommand cmd = Command("SELECT (" + _tr.Render(expr) + ")::text"))
                return Convert.ToString(cmd.ExecuteScalar());
        }

        private void RaiseError(List<Tok> t)
        {
            if (t.Count < 2 || !t[1].Is("("))
                throw NotSupported("this form of RAISERROR");
            List<List<Tok>> args = Translator.Args(t, 1, Translator.Close(t, 1));
            int number = 50000, severity = 16, state = 1;
            string message;
            // A message number yields only "Error N." instead of SQL Server's text from
            // sys.messages, and no message is formatted: %d and %s placeholders stay as written,
            // and arguments after the third and any WITH options are ignored.
            if (args[0].Count == 1 && args[0][0].Kind == TokKind.Number)
            {
                number = int.Parse(args[0][0].Text, CultureInfo.InvariantCulture);
                message = "Error " + number + ".";
            }
            else
                message = Evaluate(args[0]);
            if (args.Count > 1) severity = int.Parse(Evaluate(args[1]), CultureInfo.InvariantCulture);
            if (args.Count > 2) state = int.Parse(Evaluate(args[2]), CultureInfo.InvariantCulture);
            if (severity > 10)
                throw new SqlError(number, severity, state, message);
            Info(number, message);
        }

        // ---------------------------------------------------------------- procedures

        /// <summary>EXEC [@status =] name arg, @name = arg, ...</summary>
        private void ExecStatement(List<Tok> t)
        {
            int i = 1;
            if (i + 1 < t.Count && t[i].Kind == TokKind.Word && t[i].Text.StartsWith("@") && t[i + 1].Is("="))
                i += 2;
            if (i >= t.Count || t[i].Is("("))
                throw NotSupported("EXEC of dynamic SQL text");
            StringBuilder name = new StringBuilder();
            while (i < t.Count && t[i].IsName)
            {
                name.Append('[').Append(t[i].Name.Replace("]", "]]")).Append(']');
                i++;
                while (i < t.Count && t[i].Is(".")) { name.Append('.'); i++; }
                if (!name.ToString().EndsWith(".")) break;
            }
            List<ProcArg> args = new List<ProcArg>();
            List<Tok> rest = t.GetRange(i, t.Count - i);
            if (rest.Count > 0)
            {
                rest.Insert(0, new Tok { Kind = TokKind.Op, Text = "(" });
                rest.Add(new Tok { Kind = TokKind.Op, Text = ")" });
                foreach (List<Tok> a in Translator.Args(rest, 0, rest.Count - 1))
                {
                    ProcArg arg = new ProcArg { Ordinal = args.Count };
                    List<Tok> v = a;
                    if (v.Count > 2 && v[0].Kind == TokKind.Word && v[0].Text.StartsWith("@") && v[1].Is("="))
                    {
                        arg.Name = v[0].Text;
                        v = v.GetRange(2, v.Count - 2);
                    }
                    if (v.Count > 1 && (v[v.Count - 1].Is("OUTPUT") || v[v.Count - 1].Is("OUT")))
                        throw NotSupported("OUTPUT arguments in EXEC statements (use an RPC call)");
                    if (v.Count == 1 && v[0].Is("DEFAULT"))
                        continue;
                    arg.Value = ArgValue(v);
                    args.Add(arg);
                }
            }
            CallProcedure(name.ToString(), args, false);
        }

        private object ArgValue(List<Tok> v)
        {
            if (v.Count == 1)
            {
                Tok x = v[0];
                if (x.Kind == TokKind.String) return x.Value;
                if (x.Kind == TokKind.Quoted) return x.Value;
                if (x.Is("NULL")) return DBNull.Value;
                if (x.Kind == TokKind.Number)
                {
                    long l;
                    if (long.TryParse(x.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                        return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                    return decimal.Parse(x.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                if (x.Kind == TokKind.Word && x.Text.StartsWith("@"))
                {
                    RpcParam p = _params == null ? null : _params.Find(q => string.Equals(q.Name, x.Text, StringComparison.OrdinalIgnoreCase));
                    if (p == null)
                        throw new SqlError(137, 15, string.Format("Must declare the scalar variable \"{0}\".", x.Text));
                    return p.Value;
                }
                if (x.Kind == TokKind.Word) return x.Text;   // EXEC p name: an unquoted word is a string
            }
            using (NpgsqlCommand cmd = Command("SELECT " + _tr.Render(v)))
                return cmd.ExecuteScalar();
        }

        private static string Arg(List<ProcArg> args, string name, int position)
        {
            ProcArg a = args.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (a == null && position < args.Count && string.IsNullOrEmpty(args[position].Name))
                a = args[position];
            return a == null || a.Value == null || a.Value is DBNull ? null : Convert.ToString(a.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>A procedure call from RPC or EXEC: the system procedures the code uses, else a PostgreSQL function or procedure.</summary>
        private void CallProcedure(string fullName, List<ProcArg> args, bool rpc)
        {
            List<Tok> parts = Lexer.Tokenize(fullName).FindAll(x => x.IsName);
            if (parts.Count == 0)
                throw new SqlError(2812, 16, "Could not find stored procedure ''.");
            // Only the last part of the name counts: a database or schema prefix is dropped, and
            // the procedure is found among those visible on PostgreSQL's search path, where SQL
            // Server would look in the named database and schema.
            string proc = parts[parts.Count - 1].Name;
            switch (proc.ToLowerInvariant())
            {
                case "sp_executesql":
                {
                    if (args.Count == 0)
                        throw new SqlError(201, 16, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                    List<RpcParam> ps = new List<RpcParam>();
                    for (int i = 1; i < args.Count; i++)
                    {
                        if (string.IsNullOrEmpty(args[i].Name) || string.Equals(args[i].Name, "@params", StringComparison.OrdinalIgnoreCase))
                            continue;
                        ps.Add(args[i].Param ?? new RpcParam { Name = args[i].Name, Value = args[i].Value });
                    }
                    List<RpcParam> saved = _params;
                    try { Run(Convert.ToString(args[0].Value), ps); }
                    finally { UseParams(saved); }
                    return;
                }
                case "sp_dboption":
                {
                    string db = Arg(args, "@dbname", 0);
                    if (db == null || FindDb(db) == null)
                        throw new SqlError(15010, 16, string.Format("The database '{0}' does not exist. Supply a valid database name.", db));
                    // The options (select into/bulkcopy, trunc. log on chkpt. ...) concern SQL Server's
                    // logging and storage; PostgreSQL has nothing to set for them.
                    return;
                }
                case "sp_delete_database_backuphistory":
                    // PostgreSQL keeps no backup history to delete (there is no msdb).
                    return;
                case "sp_addrolemember":
                case "sp_droprolemember":
                {
                    string role = Arg(args, "@rolename", 0);
                    string member = Arg(args, "@membername", 1);
                    string memberRole = member == null ? null : FindRole(member, false);
                    if (memberRole == null || !IsUser(memberRole))
                        throw new SqlError(15410, 11, string.Format("User or role '{0}' does not exist in this database.", member));
                    RoleMember(role, memberRole, proc.ToLowerInvariant() == "sp_addrolemember");
                    return;
                }
                case "sp_prepare": case "sp_execute": case "sp_prepexec": case "sp_unprepare":
                    throw NotSupported("prepared commands (SqlCommand.Prepare)");
            }
            if (proc.StartsWith("sp_cursor"))
                throw NotSupported("server cursors");
            CallFunction(proc, args);
        }

        /// <summary>Any other procedure: a PostgreSQL function (SELECT * FROM f(...)) or procedure (CALL p(...)) of
        /// that name, arguments by name; output parameters are read from the columns of the same name.</summary>
        private void CallFunction(string proc, List<ProcArg> args)
        {
            string kind = (string)Scalar("SELECT p.prokind::text FROM pg_proc p WHERE lower(p.proname) = lower(@n) AND pg_function_is_visible(p.oid) LIMIT 1", proc);
            if (kind == null)
                throw new SqlError(2812, 16, string.Format("Could not find stored procedure '{0}'.", proc));
            StringBuilder sql = new StringBuilder(kind == "p" ? "CALL " : "SELECT * FROM ");
            sql.Append(Translator.Quote(proc.ToLowerInvariant())).Append('(');
            List<NpgsqlParameter> ps = new List<NpgsqlParameter>();
            List<ProcArg> outputs = new List<ProcArg>();
            foreach (ProcArg a in args)
            {
                if (a.Output)
                    outputs.Add(a);
                if (a.Output && kind != "p" && (a.Value == null || a.Value is DBNull))
                    continue;  // a function's OUT parameters are not passed
                string p = "p" + ps.Count;
                if (ps.Count > 0) sql.Append(", ");
                if (!string.IsNullOrEmpty(a.Name))
                    sql.Append(Translator.Quote(a.Name.TrimStart('@').ToLowerInvariant())).Append(" => ");
                sql.Append('@').Append(p);
                ps.Add(ToNpgsql(p, a.Value, a.Param != null ? a.Param.DateKind : null));
            }
            sql.Append(')');
            RunTranslated(sql.ToString(), false, ps, outputs.Count > 0 ? outputs : null);
        }
    }
}

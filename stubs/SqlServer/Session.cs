// Stand-in for SQL Server: one client connection. It answers PRELOGIN (no encryption) and LOGIN7 (the login
// is checked by PostgreSQL: the session runs as that PostgreSQL role), then runs SQL batches, RPC calls and
// transaction-manager requests in PostgreSQL, and answers with SQL Server's tokens and error numbers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Npgsql;
using NpgsqlTypes;

namespace LormeVexServer.Stubs.SqlServer
{
    internal partial class Session
    {
        const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
        const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        const int CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;

        readonly TcpClient _client;
        readonly int _id;
        TdsStream _tds;
        readonly BlockingCollection<TdsMessage> _queue = new BlockingCollection<TdsMessage>();
        readonly object _attentionLock = new object();
        bool _attention;
        NpgsqlCommand _running;

        // The login and where it is.
        string _login, _password, _loginDb;
        NpgsqlConnection _pg;
        bool _superuser;
        string _dboRole;      // the owner role of the current database (SQL Server's dbo)
        bool _ownerWrap;      // objects this session creates are given to the dbo role (db_owner members, sysadmin)
        bool _dboIsLogin;     // the database is owned by a login (not by a stand-in owner role), e.g. master

        // Transaction and options.
        int _tranCount;
        long _tranId, _tranCounter;
        readonly HashSet<string> _savepoints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        bool _nocount;

        // The request being answered.
        readonly Translator _tr = new Translator();
        TokenWriter _out;
        bool _inRpc;
        List<RpcParam> _params;
        bool _pending, _anyDone;
        byte _pToken;
        int _pStatus, _pCmd;
        long _pCount;

        public Session(TcpClient client, int id)
        {
            _client = client;
            _id = id;
        }

        public void Run()
        {
            try
            {
                _tds = new TdsStream(_client.GetStream());
                TdsMessage m = _tds.Read();
                if (m != null && m.Type == PacketType.PreLogin)
                {
                    _tds.Write(PacketType.Reply, PreLoginResponse());
                    m = _tds.Read();
                }
                if (m == null || m.Type != PacketType.Login7)
                    return;
                if (!Login(Login7.Parse(m.Payload)))
                    return;

                Thread reader = new Thread(ReadLoop);
                reader.IsBackground = true;
                reader.Start();
                foreach (TdsMessage message in _queue.GetConsumingEnumerable())
                    Handle(message);
            }
            catch (Exception ex)
            {
                if (!(ex is System.IO.IOException || ex is SocketException || ex is ObjectDisposedException))
                    Console.Error.WriteLine("[{0}] {1}", _id, ex);
            }
            finally
            {
                try { if (_pg != null) _pg.Dispose(); } catch { }
                try { _client.Close(); } catch { }
                Trace("closed");
            }
        }

        /// <summary>Reads requests while one runs, so that an ATTENTION can cancel the running PostgreSQL command.</summary>
        private void ReadLoop()
        {
            try
            {
                TdsMessage m;
                while ((m = _tds.Read()) != null)
                {
                    if (m.Type == PacketType.Attention)
                    {
                        lock (_attentionLock)
                        {
                            Trace("attention" + (_running != null ? ": cancelling the running command" : ""));
                            _attention = true;
                            if (_running != null)
                                try { _running.Cancel(); } catch (Exception ex) { Trace("cancel failed: " + ex.Message); }
                        }
                    }
                    _queue.Add(m);
                }
            }
            catch (Exception) { }
            _queue.CompleteAdding();
        }

        private void Trace(string text)
        {
            if (Settings.Trace)
                Console.WriteLine("[{0}] {1}", _id, text);
        }

        // ---------------------------------------------------------------- login

        private static byte[] PreLoginResponse()
        {
            // Options VERSION, ENCRYPTION, INSTOPT, THREADID, MARS, then the terminator and the data.
            byte[][] data =
            {
                new byte[] { 10, 50, 1600 >> 8, 1600 & 0xFF, 0, 0 },
                new byte[] { 0x02 },                 // ENCRYPT_NOT_SUP: no TLS at all
                new byte[] { 0x00 },
                new byte[] { 0, 0, 0, 0 },
                new byte[] { 0x00 }
            };
            List<byte> b = new List<byte>();
            int offset = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++)
            {
                b.Add((byte)i);
                b.Add((byte)(offset >> 8)); b.Add((byte)offset);
                b.Add((byte)(data[i].Length >> 8)); b.Add((byte)data[i].Length);
                offset += data[i].Length;
            }
            b.Add(0xFF);
            foreach (byte[] d in data) b.AddRange(d);
            return b.ToArray();
        }

        private bool Login(Login7 l)
        {
            _out = new TokenWriter { ServerName = Environment.MachineName };
            Trace(string.Format("login {0} to '{1}' from {2}", l.UserName, l.Database, l.AppName));
            // Integrated (Windows) logins are always refused here. SQL Server accepts them from a
            // trusted domain.
            if (l.IntegratedSecurity || string.IsNullOrEmpty(l.UserName))
                return LoginFailed(new SqlError(18452, 14, "Login failed. The login is from an untrusted domain and cannot be used with Windows authentication."));

            // With no database named, this stub always uses master. SQL Server opens the login's
            // default database, which need not be master.
            string db = string.IsNullOrEmpty(l.Database) ? "master" : l.Database;
            string user = l.UserName;
            string pgDb = PgDb(db);
            NpgsqlConnection c = null;
            for (int attempt = 0; attempt < 2 && c == null; attempt++)
            {
                try
                {
                    c = Open(user, l.Password, pgDb);
                }
                catch (PostgresException ex)
                {
                    // Names are case-insensitive in SQL Server: look for another spelling once.
                    if (attempt == 0 && (ex.SqlState == "28P01" || ex.SqlState == "3D000") && ResolveNames(ref user, ref pgDb))
                        continue;
                    string loginFailed = string.Format("Login failed for user '{0}'.", l.UserName);
                    switch (ex.SqlState)
                    {
                        case "3D000":
                        case "42501":
                            _out.Message(true, 4060, 11, 1, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", db), 1);
                            return LoginFailed(new SqlError(18456, 14, 1, loginFailed));
                        case "55000":
                            _out.Message(true, 924, 14, 1, string.Format("Database '{0}' is already open and can only have one user at a time.", db), 1);
                            return LoginFailed(new SqlError(18456, 14, 1, loginFailed));
                        default:
                            return LoginFailed(new SqlError(18456, 14, 1, loginFailed));
                    }
                }
                catch (Exception ex)
                {
                    return LoginFailed(new SqlError(18456, 14, 1, string.Format("Login failed for user '{0}'. (PostgreSQL: {1})", l.UserName, ex.Message)));
                }
            }
            _pg = c;
            _login = user;
            _password = l.Password;
            _loginDb = pgDb;
            AfterConnect();

            int packetSize = l.PacketSize < 512 ? 4096 : Math.Min(l.PacketSize, 32767);
            _out.EnvChange(1, Display(pgDb), "master");
            _out.Message(false, 5701, 0, 2, string.Format("Changed database context to '{0}'.", Display(pgDb)), 1);
            _out.EnvChangeBytes(7, TokenWriter.Collation, new byte[0]);
            _out.EnvChange(2, "us_english", "");
            _out.Message(false, 5703, 0, 1, "Changed language setting to us_english.", 1);
            _out.LoginAck();
            _out.EnvChange(4, packetSize.ToString(), "4096");
            _out.Done(DONE, 0, 0, 0);
            _tds.Write(PacketType.Reply, _out.ToArray());
            _tds.PacketSize = packetSize;
            return true;
        }

        private bool LoginFailed(SqlError e)
        {
            Trace("login refused: " + e.Message);
            _out.Message(true, e.Number, e.Class, e.State, e.Message, 1);
            _out.Done(DONE, DoneError, 0, 0);
            _tds.Write(PacketType.Reply, _out.ToArray());
            return false;
        }

        /// <summary>Finds the PostgreSQL spelling of a login and a database name (through the sa login).</summary>
        private bool ResolveNames(ref string user, ref string pgDb)
        {
            try
            {
                using (NpgsqlConnection c = new NpgsqlConnection(Settings.ConnectionString("sa", Settings.SaPassword, "postgres")))
                {
                    c.Open();
                    string u = (string)Scalar(c, "SELECT rolname::text FROM pg_roles WHERE lower(rolname) = lower(@n) LIMIT 1", user);
                    string d = (string)Scalar(c, "SELECT datname::text FROM pg_database WHERE lower(datname) = lower(@n) LIMIT 1", pgDb);
                    bool changed = (u != null && u != user) || (d != null && d != pgDb);
                    if (u != null) user = u;
                    if (d != null) pgDb = d;
                    return changed;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static NpgsqlConnection Open(string user, string password, string database)
        {
            NpgsqlConnection c = new NpgsqlConnection(Settings.ConnectionString(user, password, database));
            c.Open();
            return c;
        }

        /// <summary>Reads what the session needs to know about its login and database.</summary>
        private void AfterConnect()
        {
            _pg.Notice += (s, e) => Info(0, e.Notice.MessageText);
            using (NpgsqlCommand cmd = new NpgsqlCommand(
                "SELECT r.rolsuper, pg_get_userbyid(d.datdba)::text, pg_has_role(session_user, d.datdba, 'MEMBER'), o.rolcanlogin" +
                " FROM pg_roles r, pg_database d JOIN pg_roles o ON o.oid = d.datdba WHERE r.rolname = session_user AND d.datname = current_database()", _pg))
            using (NpgsqlDataReader r = cmd.ExecuteReader())
            {
                r.Read();
                _superuser = r.GetBoolean(0);
                _dboRole = r.GetString(1);
                _dboIsLogin = r.GetBoolean(3);
                _ownerWrap = r.GetBoolean(2) && !_dboIsLogin && _dboRole != _login;
            }
            _tr.CurrentDb = _pg.Database;
        }

        /// <summary>SQL Server's master is PostgreSQL's postgres database.</summary>
        private static string PgDb(string name)
        {
            return string.Equals(name, "master", StringComparison.OrdinalIgnoreCase) ? "postgres" : name;
        }

        private static string Display(string pgDb)
        {
            return pgDb == "postgres" ? "master" : pgDb;
        }

        // ---------------------------------------------------------------- requests

        private void Handle(TdsMessage m)
        {
            _out = new TokenWriter { ServerName = Environment.MachineName };
            _pending = _anyDone = false;
            if (m.Type == PacketType.Attention)
            {
                lock (_attentionLock)
                {
                    if (!_attention)
                        return;
                    _attention = false;
                }
                _out.Done(DONE, DoneAttention, 0, 0);
                _tds.Write(PacketType.Reply, _out.ToArray());
                return;
            }

            TdsReader r = new TdsReader(m.Payload, 0);
            try
            {
                if ((m.Status & 0x18) != 0)
                    ResetConnection((m.Status & 0x10) != 0);
                EnsureConnection();
                switch (m.Type)
                {
                    case PacketType.SqlBatch:
                        r.SkipAllHeaders();
                        string sql = Encoding.Unicode.GetString(r.Data, r.Pos, r.Data.Length - r.Pos);
                        Batch(sql);
                        break;
                    case PacketType.Rpc:
                        r.SkipAllHeaders();
                        Rpc(r);
                        break;
                    case PacketType.TransactionManager:
                        r.SkipAllHeaders();
                        TransactionManager(r);
                        break;
                    default:
                        throw new SqlError(50000, 20, "The stand-in does not support TDS packet type " + m.Type + ".");
                }
            }
            catch (SqlError e)
            {
                Error(e);
                Done(DONE, DoneError, 0, 0);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[{0}] {1}", _id, e);
                Error(new SqlError(50000, 16, "SQL Server stand-in: " + e.Message));
                Done(DONE, DoneError, 0, 0);
            }
            FlushPending(false);
            if (!_anyDone)
                _out.Done(DONE, 0, 0, 0);

            lock (_attentionLock)
            {
                if (_attention)
                {
                    // The client cancelled: it discards everything up to a DONE with the attention bit.
                    _attention = false;
                    _out = new TokenWriter();
                    _out.Done(DONE, DoneAttention, 0, 0);
                }
            }
            _tds.Write(PacketType.Reply, _out.ToArray());
        }

        /// <summary>A pooled connection is handed to a new user: roll back, go back to the login database.</summary>
        private void ResetConnection(bool keepTransaction)
        {
            // Only the open transaction, NOCOUNT and the current database are reset here, so a
            // temporary table or other session state of the previous user stays while the database
            // is unchanged. SQL Server's connection reset also drops temporary tables, closes
            // cursors and restores every SET option.
            if (!keepTransaction && _tranCount > 0)
            {
                try { Pg("ROLLBACK"); } catch { }
                _tranCount = 0;
                _savepoints.Clear();
            }
            _nocount = false;
            bool alive;
            try { Pg("SELECT 1"); alive = true; } catch { alive = false; }
            if (!alive || _pg.Database != _loginDb)
                Reconnect(_loginDb);
            _out.EnvChangeBytes(18, new byte[0], new byte[0]);
        }

        /// <summary>Opens a new PostgreSQL connection when the old one was cut (e.g. by SET SINGLE_USER elsewhere).</summary>
        private void EnsureConnection()
        {
            if (_pg != null && _pg.State == ConnectionState.Open && (_pg.FullState & ConnectionState.Broken) == 0)
                return;
            string db = _tr.CurrentDb ?? _loginDb;
            if (_tranCount > 0)
            {
                _tranCount = 0;
                _savepoints.Clear();
                _out.EnvChangeBytes(10, new byte[0], BitConverter.GetBytes(_tranId));
            }
            Reconnect(db);
        }

        private void Reconnect(string db)
        {
            try { if (_pg != null) _pg.Dispose(); } catch { }
            _pg = null;
            try
            {
                _pg = Open(_login, _password, db);
            }
            catch (Exception ex)
            {
                throw new SqlError(4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. ({1})", Display(db), ex.Message));
            }
            AfterConnect();
        }

        private void Batch(string sql)
        {
            Trace("batch: " + sql);
            _inRpc = false;
            try
            {
                Run(sql, null);
            }
            catch (SqlError e)
            {
                Error(e);
                Done(DONE, DoneError, 0, 0);
            }
            catch (EndOfBatch) { }
        }

        private void Rpc(TdsReader r)
        {
            while (!r.AtEnd)
            {
                string name;
                int len = r.UShort();
                if (len == 0xFFFF)
                {
                    int procId = r.UShort();
                    switch (procId)
                    {
                        case 10: name = "sp_executesql"; break;
                        case 11: name = "sp_prepare"; break;
                        case 12: name = "sp_execute"; break;
                        case 13: name = "sp_prepexec"; break;
                        case 15: name = "sp_unprepare"; break;
                        default: name = "sp_cursor#" + procId; break;
                    }
                }
                else
                    name = r.Ucs2(len);
                r.UShort(); // option flags
                List<RpcParam> ps = new List<RpcParam>();
                while (!r.AtEnd && r.Data[r.Pos] != 0x80 && r.Data[r.Pos] != 0xFF && r.Data[r.Pos] != 0xFE)
                    ps.Add(TdsValues.ReadParam(r));
                if (!r.AtEnd)
                    r.Pos++; // batch flag between RPCs
                Trace("rpc " + name + "(" + string.Join(", ", ps.ConvertAll(p => p.Name + "=" + p.Value)) + ")");

                _inRpc = true;
                try
                {
                    CallProcedure(name, ps.ConvertAll(p => new ProcArg { Name = p.Name, Value = p.Value, Output = p.Output, Param = p }), true);
                    _out.ReturnStatus(0);
                    Done(DONEPROC, 0, 0, 0);
                }
                catch (SqlError e)
                {
                    Error(e);
                    Done(DONEPROC, DoneError, 0, 0);
                }
                catch (EndOfBatch)
                {
                    _out.ReturnStatus(0);
                    Done(DONEPROC, 0, 0, 0);
                }
                _inRpc = false;
            }
        }

        /// <summary>Runs T-SQL text with parameters (a batch, or the statement of sp_executesql).</summary>
        private void Run(string sql, List<RpcParam> ps)
        {
            UseParams(ps);
            foreach (Stmt s in Lexer.Parse(sql))
                Execute(s);
        }

        private void UseParams(List<RpcParam> ps)
        {
            _params = ps;
            _tr.Params.Clear();
            if (ps != null)
                foreach (RpcParam p in ps)
                    if (!string.IsNullOrEmpty(p.Name)) _tr.Params.Add(p.Name.TrimStart('@'));
        }

        private void Execute(Stmt s)
        {
            IfStmt i = s as IfStmt;
            if (i != null)
            {
                bool yes = false;
                Guarded(() =>
                {
                    string sql = "SELECT CASE WHEN " + _tr.Render(i.Condition) + " THEN 1 ELSE 0 END";
                    Trace("  if: " + sql);
                    using (NpgsqlCommand cmd = Command(sql))
                        yes = Convert.ToInt32(cmd.ExecuteScalar()) == 1;
                });
                if (yes) Execute(i.Then);
                else if (i.Else != null) Execute(i.Else);
                return;
            }
            BlockStmt b = s as BlockStmt;
            if (b != null)
            {
                foreach (Stmt x in b.Body)
                    Execute(x);
                return;
            }
            SimpleStmt simple = (SimpleStmt)s;
            List<Tok> t = simple.Toks;
            if (t.Count == 0)
                return;
            bool transactionControl = t[0].Is("BEGIN") || t[0].Is("COMMIT") || t[0].Is("ROLLBACK") || t[0].Is("SAVE");
            if (transactionControl)
                Translate(() => Statement(t));
            else
                Guarded(() => Statement(t));
        }

        /// <summary>Inside a transaction a failing statement is undone alone (SQL Server's statement-level
        /// rollback), not the whole transaction as PostgreSQL would do; a savepoint does that.</summary>
        private void Guarded(Action action)
        {
            if (_tranCount == 0)
            {
                Translate(action);
                return;
            }
            Pg("SAVEPOINT tsql_statement");
            try
            {
                Translate(action);
            }
            catch (Exception)
            {
                if (_tranCount > 0)
                    try { Pg("ROLLBACK TO SAVEPOINT tsql_statement"); } catch { }
                throw;
            }
            if (_tranCount > 0)
                Pg("RELEASE SAVEPOINT tsql_statement");
        }

        /// <summary>Turns PostgreSQL's errors into SQL Server's.</summary>
        private void Translate(Action action)
        {
            try
            {
                action();
            }
            catch (PostgresException e)
            {
                throw Errors.Map(e);
            }
            catch (NpgsqlException e)
            {
                throw new SqlError(10054, 20, "The connection to PostgreSQL failed: " + e.Message);
            }
            catch (InvalidCastException e)
            {
                throw new SqlError(245, 16, e.Message);
            }
            catch (OverflowException e)
            {
                throw new SqlError(8115, 16, e.Message);
            }
        }

        // ---------------------------------------------------------------- PostgreSQL

        private NpgsqlCommand Command(string sql, List<NpgsqlParameter> parameters = null)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, _pg);
            if (parameters != null)
                cmd.Parameters.AddRange(parameters.ToArray());
            else if (_params != null)
                foreach (RpcParam p in _params)
                    if (!string.IsNullOrEmpty(p.Name))
                        cmd.Parameters.Add(ToNpgsql(p.Name.TrimStart('@'), p.Value, p.DateKind));
            return cmd;
        }

        private static NpgsqlParameter ToNpgsql(string name, object value, string dateKind)
        {
            NpgsqlParameter p = new NpgsqlParameter(name, value ?? DBNull.Value);
            if (value == null || value is DBNull || value is string)
                p.NpgsqlDbType = NpgsqlDbType.Unknown;   // PostgreSQL takes the type from where it is used, as SQL Server converts
            else if (value is DateTime)
                p.NpgsqlDbType = dateKind == "date" ? NpgsqlDbType.Date : NpgsqlDbType.Timestamp;
            else if (value is TimeSpan)
                p.NpgsqlDbType = NpgsqlDbType.Time;
            return p;
        }

        /// <summary>Runs internal PostgreSQL text on the session's connection.</summary>
        private void Pg(string sql)
        {
            Trace("  pg: " + sql);
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, _pg))
                cmd.ExecuteNonQuery();
        }

        private object Scalar(string sql, params object[] args)
        {
            return Scalar(_pg, sql, args);
        }

        /// <summary>A scalar query whose parameters are @n, @m (in that order).</summary>
        private static object Scalar(NpgsqlConnection c, string sql, params object[] args)
        {
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, c))
            {
                string[] names = { "n", "m" };
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue(names[i], args[i] ?? DBNull.Value);
                object v = cmd.ExecuteScalar();
                return v is DBNull ? null : v;
            }
        }

        /// <summary>Runs translated SQL and sends its result set and row count (or, for a procedure with output
        /// parameters, their values).</summary>
        private void RunTranslated(string sql, bool asOwner, List<NpgsqlParameter> parameters, List<ProcArg> outputs)
        {
            Trace("  pg: " + sql);
            if (asOwner)
                Pg("SET ROLE " + Translator.Quote(_dboRole));
            try
            {
                using (NpgsqlCommand cmd = Command(sql, parameters))
                {
                    lock (_attentionLock)
                        _running = cmd;
                    try
                    {
                        using (NpgsqlDataReader reader = cmd.ExecuteReader())
                        {
                            bool sent = false;
                            long rows = 0;
                            do
                            {
                                if (reader.FieldCount > 0 && outputs != null)
                                    SendRows(reader, outputs);
                                else if (reader.FieldCount > 0 && !(reader.FieldCount == 1 && reader.GetDataTypeName(0) == "void"))
                                {
                                    rows = SendRows(reader, null);
                                    sent = true;
                                    Done(Token, _nocount ? 0 : DoneCount, CmdSelect, rows);
                                }
                            } while (reader.NextResult());
                            reader.Close();
                            if (!sent)
                            {
                                NpgsqlStatement st = reader.Statements.Count > 0 ? reader.Statements[reader.Statements.Count - 1] : null;
                                int curCmd = 0;
                                if (st != null)
                                {
                                    switch (st.StatementType)
                                    {
                                        case Npgsql.StatementType.Insert: case Npgsql.StatementType.CreateTableAs: curCmd = CmdInsert; break;
                                        case Npgsql.StatementType.Update: curCmd = CmdUpdate; break;
                                        case Npgsql.StatementType.Delete: curCmd = CmdDelete; break;
                                    }
                                }
                                rows = curCmd != 0 ? (long)st.Rows : 0;
                                Done(Token, curCmd != 0 && !_nocount ? DoneCount : 0, curCmd, rows);
                            }
                            _tr.LastRowCount = rows;
                        }
                    }
                    finally
                    {
                        lock (_attentionLock)
                            _running = null;
                    }
                }
            }
            finally
            {
                if (asOwner)
                    try { Pg("RESET ROLE"); } catch { }
            }
        }

        /// <summary>Sends a result set (COLMETADATA and ROWs); output parameters take the first row instead when given.</summary>
        private long SendRows(NpgsqlDataReader reader, List<ProcArg> outputs)
        {
            int n = reader.FieldCount;
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[n];
                for (int i = 0; i < n; i++)
                {
                    object v;
                    try { v = reader.GetValue(i); }
                    catch (Exception) { v = reader.GetFieldValue<string>(i); }
                    Array a = v as Array;
                    if (a != null && !(v is byte[]))
                    {
                        List<string> items = new List<string>();
                        foreach (object o in a) items.Add(Convert.ToString(o));
                        v = "{" + string.Join(",", items) + "}";
                    }
                    row[i] = v;
                }
                rows.Add(row);
            }
            List<TdsColumn> cols = new List<TdsColumn>();
            for (int i = 0; i < n; i++)
            {
                string name = reader.GetName(i);
                if (name == "?column?") name = "";
                Type clr;
                try { clr = reader.GetFieldType(i); } catch { clr = typeof(string); }
                cols.Add(TokenWriter.ColumnFor(name, clr, reader.GetDataTypeName(i), rows, i));
            }

            if (outputs != null)
            {
                for (int o = 0; o < outputs.Count; o++)
                {
                    int index = cols.FindIndex(c => string.Equals(c.Name, outputs[o].Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
                    object value = index >= 0 && rows.Count > 0 ? rows[0][index] : DBNull.Value;
                    FlushPending(true);
                    _out.ReturnValue(outputs[o].Ordinal, outputs[o].Name, TokenWriter.ColumnForValue(value), value);
                }
                return rows.Count;
            }

            FlushPending(true);
            _out.ColMetadata(cols);
            foreach (object[] row in rows)
                _out.Row(cols, row);
            return rows.Count;
        }

        // ---------------------------------------------------------------- tokens

        private byte Token { get { return _inRpc ? DONEINPROC : DONE; } }

        /// <summary>Queues a DONE token: it gets the "more" bit when anything follows it in the response.</summary>
        private void Done(byte token, int status, int curCmd, long count)
        {
            FlushPending(true);
            _pending = true;
            _pToken = token;
            _pStatus = status;
            _pCmd = curCmd;
            _pCount = count;
        }

        private void FlushPending(bool more)
        {
            if (!_pending)
                return;
            _out.Done(_pToken, _pStatus | (more ? DoneMore : 0), _pCmd, _pCount);
            _pending = false;
            _anyDone = true;
        }

        private void Error(SqlError e)
        {
            Trace("  error " + e.Number + ": " + e.Message);
            FlushPending(true);
            _out.Message(true, e.Number, e.Class, e.State, e.Message, 1);
        }

        private void Info(int number, string text)
        {
            if (_out == null)
                return;
            FlushPending(true);
            _out.Message(false, number, 0, 1, text, 1);
        }

        private class EndOfBatch : Exception { }
    }
}

// One client connection: login, requests (SQL batches, RPC, transaction manager), transactions, and this
// connection's own PostgreSQL connection; the batch executor is in Executor.cs.
using System.Net.Sockets;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServerStandIn;

public sealed class Variable
{
    public SqlType Type;
    public object Value;
}

/// <summary>Variables of one batch or one sp_executesql call.</summary>
public sealed class Scope
{
    public readonly Dictionary<string, Variable> Vars = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<string> TableVariables = new();
    public bool InProc;
}

public sealed partial class Session
{
    public const string ProductVersion = "13.0.4001.0";
    public static readonly string ServerName = Environment.MachineName.ToUpperInvariant();
    public static readonly string VersionText =
        $"Microsoft SQL Server 2016 (SP1) - {ProductVersion} (X64) - SqlServerStandIn on PostgreSQL (a stand-in, not SQL Server)";
    static int _lastSpid = 50;

    readonly TcpClient _client;
    readonly TdsStream _io;
    readonly TdsWriter _w = new();
    readonly Settings _settings;

    public readonly int Spid = Interlocked.Increment(ref _lastSpid);
    public string Login = "";
    NpgsqlConnection _pg;
    string _pgDb, _loginDb;
    uint _tdsVersion;

    public string Database => Backend.SqlName(_pgDb);
    public long RowCount;
    public int LastError;
    public int TranCount;
    long _tranId;
    byte[] _tranDescriptor = new byte[8];
    bool _noCount;
    string _isolation;
    public bool DdlInTransaction;

    // the statement DONE token waiting to be written (with DONE_MORE if anything follows)
    (byte token, ushort status, ushort cmd, long count)? _pending;
    bool _requestError;

    public Session(TcpClient client, Settings settings)
    {
        _client = client;
        _settings = settings;
        _io = new TdsStream(client.GetStream());
    }

    // Requests are read by a thread of their own, so that an Attention (the client's cancel, e.g. at its command
    // timeout) stops the PostgreSQL statement that runs; the reply to the request then ends with DONE_ATTN.
    readonly System.Collections.Concurrent.BlockingCollection<(byte type, byte status, byte[] data)> _inbox = new();
    volatile NpgsqlCommand _running;
    volatile bool _busy, _attention;

    sealed class AttentionSignal : Exception { }

    void ReadRequests()
    {
        (byte type, byte status, byte[] data) m = (0, 0, null);
        try
        {
            do
            {
                m = _io.ReadMessage();
                if ((m.type == Tds.Attention || m.data == null) && _busy) // cancelled, or the client went away
                {
                    _attention = true;
                    try { _running?.Cancel(); } catch (Exception) { }
                }
                _inbox.Add(m);
            } while (m.data != null);
        }
        catch (Exception)
        {
            if (_busy) { _attention = true; try { _running?.Cancel(); } catch (Exception) { } }
            _inbox.Add((0, 0, null));
        }
    }

    public void Run()
    {
        new Thread(ReadRequests) { IsBackground = true }.Start();
        bool answered = false; // the last Attention was answered with its request's reply
        try
        {
            while (true)
            {
                var (type, status, data) = _inbox.Take();
                if (data == null) return;
                _w.Reset();
                _pending = null;
                _requestError = false;
                bool keep = true;
                if (type == Tds.Attention && answered) { answered = false; continue; }
                _busy = true;
                try
                {
                    if ((status & (Tds.ResetConnection | Tds.ResetConnectionSkipTran)) != 0 && _pg != null)
                        Reset((status & Tds.ResetConnectionSkipTran) != 0);
                    switch (type)
                    {
                        case Tds.PreLogin: PreLogin(); break;
                        case Tds.Login7: keep = Login7(data); break;
                        case Tds.SqlBatch: Batch(data); break;
                        case Tds.Rpc: Rpc(data); break;
                        case Tds.TransMgr: TransMgr(data); break;
                        case Tds.BulkLoad: BulkLoad(data); break;
                        case Tds.Attention: _w.Done(Tds.Done, Tds.DoneAttn, 0, 0); break;
                        default: return;
                    }
                }
                catch (AttentionSignal)
                {
                    _w.Reset();
                    _w.Done(Tds.Done, Tds.DoneAttn, 0, 0);
                    answered = true;
                }
                finally { _busy = false; _attention = false; }
                _io.WriteMessage(Tds.Reply, _w.Ms.GetBuffer(), (int)_w.Ms.Length);
                if (!keep) return;
                if (type == Tds.Login7) _io.PacketSize = _packetSize;
            }
        }
        catch (IOException) { }
        catch (SocketException) { }
        catch (Exception e) { Console.Error.WriteLine($"[spid {Spid}] {e}"); }
        finally
        {
            _pg?.Dispose();
            _client.Close();
        }
    }

    /// <summary>Runs a PostgreSQL command; a cancelled one (the client's Attention) ends the whole request.</summary>
    T Run<T>(NpgsqlCommand cmd, Func<NpgsqlCommand, T> run)
    {
        if (_settings.LogSql) Console.Error.WriteLine($"[spid {Spid}] {cmd.CommandText}");
        _running = cmd;
        try { return run(cmd); }
        catch (Exception e) when (_attention && e is OperationCanceledException or PostgresException { SqlState: "57014" }) { throw new AttentionSignal(); }
        finally { _running = null; }
    }

    // ---------------- login ----------------

    int _packetSize = 4096;

    void PreLogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator
        var opts = new (byte token, byte[] data)[]
        {
            (0, new byte[] { 13, 0, 0x0F, 0xA1, 0, 0 }),
            (1, new byte[] { 2 }),
            (2, new byte[] { 0 }),
            (3, Array.Empty<byte>()),
            (4, new byte[] { 0 }),
        };
        int offset = opts.Length * 5 + 1;
        foreach (var (token, data) in opts)
        {
            _w.U8(token);
            _w.U8((byte)(offset >> 8)); _w.U8((byte)offset);
            _w.U8((byte)(data.Length >> 8)); _w.U8((byte)data.Length);
            offset += data.Length;
        }
        _w.U8(0xFF);
        foreach (var (_, data) in opts) _w.Bytes(data);
    }

    bool Login7(byte[] d)
    {
        string Field(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
        _tdsVersion = Math.Min(BitConverter.ToUInt32(d, 4), 0x74000004u);
        _packetSize = Math.Clamp(BitConverter.ToInt32(d, 8), 512, 32767);
        bool integrated = (d[25] & 0x80) != 0;
        Login = Field(40);
        var pw = new byte[BitConverter.ToUInt16(d, 46) * 2];
        int pwAt = BitConverter.ToUInt16(d, 44);
        for (int i = 0; i < pw.Length; i++) { byte b = (byte)(d[pwAt + i] ^ 0xA5); pw[i] = (byte)((b << 4) | (b >> 4)); }
        string password = Encoding.Unicode.GetString(pw);
        string database = Field(68);
        if (database.Length == 0) database = "master";

        // Integrated (Windows) authentication is always refused here, unlike SQL Server, which
        // accepts it when the server allows it. Only the one login from the settings is accepted:
        // its name is matched ignoring case and its password exactly.
        if (integrated || !string.Equals(Login, _settings.Login, StringComparison.OrdinalIgnoreCase) || password != _settings.Password)
            return LoginFailed(integrated
                ? new TSqlException(18452, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.", 14)
                : new TSqlException(18456, $"Login failed for user '{Login}'.", 14));
        try
        {
            using (var master = Backend.Open(Backend.Prefix + "master"))
                _pgDb = Backend.Find(master, database);
            if (_pgDb == null)
            {
                _w.Message(true, 4060, 1, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.", ServerName, 1);
                return LoginFailed(new TSqlException(18456, $"Login failed for user '{Login}'.", 14));
            }
            _pg = Backend.Open(_pgDb);
        }
        catch (Exception e) when (e is NpgsqlException or InvalidOperationException)
        {
            Console.Error.WriteLine($"[spid {Spid}] PostgreSQL: {e.Message}");
            return LoginFailed(new TSqlException(18456, $"Login failed for user '{Login}'. Reason: the stand-in cannot reach PostgreSQL ({e.Message}).", 14));
        }
        _loginDb = _pgDb;
        _w.EnvChange(1, Database, "master");
        _w.Message(false, 5701, 2, 0, $"Changed database context to '{Database}'.", ServerName, 1);
        _w.EnvChangeBytes(7, Tds.Collation, Array.Empty<byte>());
        _w.EnvChange(2, "us_english", "");
        _w.LoginAck(_tdsVersion, "Microsoft SQL Server", 13, 0, 4001);
        _w.EnvChange(4, _packetSize.ToString(), "4096");
        _w.Done(Tds.Done, 0, 0, 0);
        return true;
    }

    bool LoginFailed(TSqlException e)
    {
        _w.Message(true, e.Number, 1, e.Class, e.Message, ServerName, 1);
        _w.Done(Tds.Done, Tds.DoneError, 0, 0);
        return false;
    }

    /// <summary>sp_reset_connection: what a pooled connection gets before it is used again.</summary>
    void Reset(bool skipTran)
    {
        if (!skipTran && TranCount > 0) { try { Pg("ROLLBACK"); } catch (NpgsqlException) { } TranCount = 0; }
        _noCount = false;
        _fmtOnly = false;
        _bulk = null;
        _isolation = null;
        RowCount = 0;
        LastError = 0;
        if (_pgDb != _loginDb) SwitchTo(_loginDb);
        else if (TranCount == 0)
        {
            try { Pg("DISCARD TEMP"); }
            catch (NpgsqlException) when (_pg.FullState.HasFlag(System.Data.ConnectionState.Broken) || _pg.State != System.Data.ConnectionState.Open) { SwitchTo(_pgDb); } // ended by SINGLE_USER / RESTORE: a new connection
        }
        _w.EnvChangeBytes(18, Array.Empty<byte>(), Array.Empty<byte>());
    }

    void SwitchTo(string pgDb)
    {
        var c = Backend.Open(pgDb);
        _pg?.Dispose();
        _pg = c;
        _pgDb = pgDb;
    }

    // ---------------- requests ----------------

    void Batch(byte[] data)
    {
        var r = new TdsReader(data);
        if (_tdsVersion >= 0x72000000) r.AllHeaders();
        string sql = r.Ucs2((data.Length - r.Pos) / 2);
        RunBatch(sql, new Scope());
        if (_pending is { } p) { _w.Done(Tds.Done, p.status, p.cmd, p.count); _pending = null; }
        else _w.Done(Tds.Done, _requestError ? Tds.DoneError : (ushort)0, 0, 0);
    }

    void Rpc(byte[] data)
    {
        var r = new TdsReader(data);
        if (_tdsVersion >= 0x72000000) r.AllHeaders();
        while (!r.End)
        {
            string proc = null;
            ushort nameLen = r.U16();
            if (nameLen == 0xFFFF)
            {
                ushort id = r.U16();
                proc = id switch { 10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", _ => "proc#" + id };
            }
            else proc = r.Ucs2(nameLen);
            r.U16(); // option flags
            var pars = new List<(string name, bool output, SqlType type, object value)>();
            while (!r.End && r.B[r.Pos] != 0x80 && r.B[r.Pos] != 0xFF && r.B[r.Pos] != 0xFE)
            {
                string name = r.BVarChar();
                byte status = r.U8();
                var ti = r.TypeInfo();
                pars.Add((name, (status & 1) != 0, ti.type, r.Value(ti)));
            }
            RunProc(proc, pars);
            if (!r.End) r.Pos++;
        }
    }

    void RunProc(string proc, List<(string name, bool output, SqlType type, object value)> pars)
    {
        var args = pars.Select(p => new ProcArg { Name = string.IsNullOrEmpty(p.name) ? null : p.name, Output = p.output, Type = p.type, Value = p.value }).ToList();
        try { CallProc(proc, args); }
        catch (TSqlException e) { Report(e); }
        catch (PostgresException e) { Report(Backend.Map(e, Database)); }
        Flush();
        // The return status is always 0 here, unlike SQL Server, which sends the value the
        // procedure itself returns, such as one given by RETURN.
        _w.ReturnStatus(0);
        for (int i = 0; i < args.Count; i++)
            if (args[i].Output) _w.ReturnValue((ushort)i, pars[i].name, args[i].Type, args[i].Value);
        _w.Done(Tds.DoneProc, _requestError ? Tds.DoneError : (ushort)0, 0, 0);
    }

    void TransMgr(byte[] data)
    {
        var r = new TdsReader(data);
        r.AllHeaders();
        ushort request = r.U16();
        try
        {
            switch (request)
            {
                case 5: // TM_BEGIN_XACT
                {
                    byte iso = r.U8(); r.BVarChar();
                    Begin(Isolation(iso));
                    break;
                }
                case 7: case 8: // TM_COMMIT_XACT, TM_ROLLBACK_XACT
                {
                    string savepoint = r.BVarChar();
                    byte flags = r.End ? (byte)0 : r.U8();
                    if (request == 8 && savepoint.Length > 0) Pg("ROLLBACK TO SAVEPOINT " + Translator.Id(savepoint));
                    else if (request == 7) { TranCount = Math.Min(TranCount, 1); Commit(); }
                    else Rollback();
                    if ((flags & 1) != 0) { byte iso = r.U8(); r.BVarChar(); Begin(Isolation(iso)); }
                    break;
                }
                case 9: // TM_SAVE_XACT
                    Pg("SAVEPOINT " + Translator.Id(r.BVarChar()));
                    break;
                // Distributed transaction requests, such as enlisting in or promoting to a DTC
                // transaction, are refused with error 40517, unlike SQL Server, which supports
                // them.
                default:
                    throw new TSqlException(40517, "Distributed transactions are not supported by the SQL Server stand-in.");
            }
        }
        catch (TSqlException e) { Error(e, 1); }
        catch (PostgresException e) { Error(Backend.Map(e, Database), 1); }
        Flush();
        _w.Done(Tds.Done, _requestError ? Tds.DoneError : (ushort)0, 0, 0);
    }

    /// <summary>
    /// Isolation level 5 is SQL Server's SNAPSHOT, and it runs as PostgreSQL's REPEATABLE READ,
    /// which is itself snapshot-based. Level 3 maps to the same setting, so it does not hold SQL
    /// Server's locks on rows it has read. Level 0 and any other value keep the level the session
    /// last set, and null means PostgreSQL's default.
    /// </summary>
    string Isolation(byte level) => level switch
    {
        1 => "READ UNCOMMITTED",
        2 => "READ COMMITTED",
        3 or 5 => "REPEATABLE READ",
        4 => "SERIALIZABLE",
        _ => _isolation,
    };

    // ---------------- transactions ----------------

    void Begin(string isolation)
    {
        if (TranCount == 0)
        {
            Pg("BEGIN" + (isolation != null ? " ISOLATION LEVEL " + isolation : ""));
            _tranDescriptor = BitConverter.GetBytes(++_tranId + ((long)Spid << 32));
            Flush();
            _w.EnvChangeBytes(8, _tranDescriptor, Array.Empty<byte>());
        }
        TranCount++;
    }

    void Commit()
    {
        if (TranCount == 0) throw new TSqlException(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--TranCount > 0) return;
        _savepoints.Clear();
        Flush();
        try { Pg("COMMIT"); }
        catch (PostgresException) { _w.EnvChangeBytes(10, Array.Empty<byte>(), _tranDescriptor); Backend.Invalidate(_pgDb); throw; }
        if (DdlInTransaction) Backend.Invalidate(_pgDb); // other connections may have read the catalog before the commit
        DdlInTransaction = false;
        _w.EnvChangeBytes(9, Array.Empty<byte>(), _tranDescriptor);
    }

    void Rollback()
    {
        if (TranCount == 0) throw new TSqlException(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        TranCount = 0;
        _savepoints.Clear();
        Flush();
        Pg("ROLLBACK");
        Backend.Invalidate(_pgDb);
        DdlInTransaction = false;
        _w.EnvChangeBytes(10, Array.Empty<byte>(), _tranDescriptor);
    }

    readonly HashSet<string> _savepoints = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The statement's DONE (DONEINPROC inside sp_executesql); count -1 = no row count.</summary>
    void Done(Scope scope, ushort cmd, long count)
    {
        Flush();
        ushort status = count >= 0 && !_noCount ? Tds.DoneCount : (ushort)0;
        _pending = (scope.InProc ? Tds.DoneInProc : Tds.Done, status, cmd, Math.Max(count, 0));
    }

    void Flush()
    {
        if (_pending is { } p) _w.Done(p.token, (ushort)(p.status | Tds.DoneMore), p.cmd, p.count);
        _pending = null;
    }

    void Error(TSqlException e, int line)
    {
        Flush();
        _requestError = true;
        LastError = e.Number;
        _w.Message(true, e.Number, e.State, e.Class, e.Message, ServerName, line);
    }

    // ---------------- PostgreSQL ----------------

    void Pg(string sql)
    {
        using var cmd = new NpgsqlCommand(sql, _pg);
        Run(cmd, c => c.ExecuteNonQuery());
    }

    /// <summary>Inside a transaction a failed statement is undone alone (savepoint), as in SQL Server.</summary>
    T Savepointed<T>(Func<T> run)
    {
        if (TranCount == 0) return run();
        Pg("SAVEPOINT ss_stmt");
        try
        {
            var r = run();
            Pg("RELEASE SAVEPOINT ss_stmt");
            return r;
        }
        catch (Exception e) when (e is PostgresException or AttentionSignal)
        {
            Pg("ROLLBACK TO SAVEPOINT ss_stmt");
            throw;
        }
    }

    void Savepointed(Action run) => Savepointed(() => { run(); return 0; });

    object Eval(string sql)
    {
        var res = Query(sql);
        return res.rows.Count > 0 ? res.rows[0][0] : null;
    }

    (List<Column> cols, List<object[]> rows, int affected) Query(string sql) => Savepointed(() =>
    {
        var rows = new List<object[]>();
        string[] names = null, types = null;
        (uint, short)[] sources = null;
        using var cmd = new NpgsqlCommand(sql, _pg);
        int affected = Run(cmd, c =>
        {
            using var r = c.ExecuteReader();
            int n = r.FieldCount;
            if (n == 0)
            {
                while (r.NextResult()) { }
                return r.RecordsAffected;
            }
            names = Enumerable.Range(0, n).Select(r.GetName).ToArray();
            types = Enumerable.Range(0, n).Select(r.GetDataTypeName).ToArray();
            sources = Backend.Sources(r);
            while (r.Read())
            {
                var values = new object[n];
                for (int i = 0; i < n; i++) values[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                rows.Add(values);
            }
            return r.RecordsAffected;
        });
        if (names == null) return (null, rows, affected);
        var info = Backend.Lookup(_pg, _pgDb, sources);
        var cols = new List<Column>();
        for (int i = 0; i < names.Length; i++)
        {
            string name = info[i] != null && string.Equals(info[i].Name, names[i], StringComparison.OrdinalIgnoreCase) ? info[i].Name
                        : names[i] == "?column?" ? "" : names[i];
            cols.Add(new Column(name, info[i]?.Type ?? Fit(SqlType.FromPg(StripTypmod(types[i])), rows, i)));
        }
        return (cols, rows, affected);
    });

    static int IntegralDigits(decimal d)
    {
        d = Math.Abs(decimal.Truncate(d));
        int n = 1;
        while (d >= 10m) { d = decimal.Truncate(d / 10m); n++; }
        return n;
    }

    static string StripTypmod(string t) { int p = t.IndexOf('('); return p < 0 ? t : (t[..p] + t[(t.IndexOf(')') + 1)..]).Trim(); }

    /// <summary>A type for a computed column that holds every value: decimal scale, string and binary length, date range.</summary>
    static SqlType Fit(SqlType t, List<object[]> rows, int i)
    {
        var values = rows.Select(r => r[i]).Where(v => v != null);
        switch (t.Kind)
        {
            case K.Decimal:
                // PostgreSQL's numeric arithmetic pads a result's scale far beyond SQL Server's (1 + 20/100.0 is
                // 1.20000000000000000000 there, a decimal(18,7) in SQL Server; a product adds both scales): the column
                // gets the scale its values need without trailing zeros, bounded as SQL Server bounds a result over
                // 38 digits (the integral part kept, the scale cut but not below 6), and so that a client's decimal
                // (28 digits) holds every value; the values are rounded to it when they are sent.
                var numbers = values.OfType<decimal>().ToList();
                int integral = numbers.Select(d => IntegralDigits(d)).DefaultIfEmpty(1).Max();
                int scale = numbers.Select(d => (int)(d / 1.0000000000000000000000000000m).Scale).DefaultIfEmpty(0).Max();
                if (integral + scale > 38) scale = Math.Max(6, 38 - integral);
                if (integral + scale > 28) scale = Math.Max(0, 28 - integral);
                t.Scale = (byte)Math.Min(scale, 28);
                break;
            case K.NVarChar:
                if (values.Any(v => (v as string ?? v.ToString()).Length > 4000)) t.Length = -1;
                break;
            case K.VarBinary:
                if (values.Any(v => v is byte[] b && b.Length > 8000)) t.Length = -1;
                break;
            case K.DateTime:
                if (values.Any(v => v is DateTime d && d.Year < 1753)) t = new SqlType(K.DateTime2, 0, 0, 7);
                break;
        }
        return t;
    }
}

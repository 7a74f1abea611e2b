// Bulk copy (SqlBulkCopy): what SqlClient sends for it and what it needs back. SqlClient first asks for the target's
// columns, "select @@trancount; SET FMTONLY ON select * from T SET FMTONLY OFF exec tempdb..sp_tablecollations_100
// N'.[T]'" (under FMTONLY a SELECT returns its columns without rows; sp_tablecollations_100/_90 list each column's
// collation), then sends "insert bulk T ([a] Int, [b] NVarChar(50) COLLATE Turkish_CI_AS, ...) [with (options)]" as a
// SQL batch, then the rows as a BULK LOAD message (packet type 7: COLMETADATA, ROW tokens, DONE), which is written to
// the table here with multi-row INSERTs.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServerStandIn;

public sealed partial class Session
{
    /// <summary>SET FMTONLY ON: a SELECT returns its result's columns, no rows.</summary>
    bool _fmtOnly;

    /// <summary>The target of the last INSERT BULK statement, waiting for its BULK LOAD message.</summary>
    sealed class BulkTarget
    {
        public string Table;
        public bool KeepNulls;
    }
    BulkTarget _bulk;

    /// <summary>A SELECT under SET FMTONLY ON: COLMETADATA only; identity columns of a single named table are marked as
    /// such (SqlBulkCopy leaves them out unless told to keep identity values).</summary>
    void FmtOnly(SelectStatement s, Translator tr, Scope scope)
    {
        var cols = ColumnsOf(s, tr);
        if (s.QueryExpression is QuerySpecification { FromClause.TableReferences: [NamedTableReference table] })
        {
            var identity = Query("SELECT name FROM sys.columns WHERE is_identity AND object_id = dbo.object_id(" +
                                 Translator.Str(string.Join(".", table.SchemaObject.Identifiers.Select(i => "[" + i.Value + "]"))) + ")")
                .rows.Select(r => (string)r[0]).ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var c in cols) c.Identity = identity.Contains(c.Name);
        }
        Flush();
        _w.ColMetadata(cols);
        Done(scope, Tds.CmdSelect, 0);
    }

    /// <summary>The columns of a SELECT's result (names and types), found by running it without rows.</summary>
    List<Column> ColumnsOf(SelectStatement s, Translator tr) => Query("SELECT * FROM (" + tr.Select(s) + ") AS ss_fmtonly LIMIT 0").cols;

    /// <summary>sp_tablecollations_100 / _90 N'schema.table': each column's id, name and collation (NULL for columns
    /// that are not character data), in column order.</summary>
    void TableCollations(string name, string proc)
    {
        string suffix = proc.EndsWith("_100") ? "_100" : proc.EndsWith("_90") ? "_90" : "";
        var res = Query("SELECT column_id, CAST(name AS text), CAST(collation_name AS text) FROM sys.columns WHERE object_id = dbo.object_id(" +
                        Translator.Str(name ?? "") + ") ORDER BY column_id");
        var cols = new List<Column>
        {
            new("colid", new SqlType(K.Int)),
            new("name", new SqlType(K.NVarChar, 128)),
            new("tds_collation" + suffix, new SqlType(K.Binary, 5)),
            new("collation" + suffix, new SqlType(K.NVarChar, 128)),
        };
        Flush();
        _w.ColMetadata(cols);
        foreach (var r in res.rows)
            _w.Row(cols, new[] { r[0], r[1], r[2] == null ? null : Tds.Collation, r[2] });
        Done(new Scope { InProc = true }, Tds.CmdSelect, res.rows.Count);
    }

    /// <summary>A MERGE from a CTE (as after a bulk copy into a #temp table: ";WITH s AS (... ROW_NUMBER() ...) MERGE ...");
    /// PostgreSQL 15 takes WITH before MERGE, but not WITH RECURSIVE.</summary>
    static string MergeWith(string sql) => sql.StartsWith("WITH RECURSIVE ", StringComparison.Ordinal) ? "WITH " + sql["WITH RECURSIVE ".Length..] : sql;

    /// <summary>INSERT BULK's option KEEP_NULLS (as SqlClient writes it) in the spelling the T-SQL parser knows, KEEPNULLS.</summary>
    static string InsertBulkText(string sql) =>
        Regex.IsMatch(sql, @"^\s*insert\s+bulk\b", RegexOptions.IgnoreCase)
            ? Regex.Replace(sql, @"(?<!\[)\bKEEP_NULLS\b(?=[^()]*\)\s*$)", "KEEPNULLS", RegexOptions.IgnoreCase) : sql;

    /// <summary>INSERT BULK table (columns) WITH (options): remembers the target for the BULK LOAD message that follows.</summary>
    void InsertBulk(InsertBulkStatement s, Translator tr, Scope scope)
    {
        string table = tr.TableName(s.To);
        if (_settings.LogSql)
            Console.Error.WriteLine($"[spid {Spid}] {string.Concat(s.ScriptTokenStream.Skip(s.FirstTokenIndex).Take(s.LastTokenIndex - s.FirstTokenIndex + 1).Select(t => t.Text))}");
        Query($"SELECT 1 FROM {table} WHERE false"); // the table exists (else error 208 now, as SQL Server gives)
        _bulk = new BulkTarget
        {
            Table = table,
            KeepNulls = s.Options.Any(o => o.OptionKind == BulkInsertOptionKind.KeepNulls),
        };
        Done(scope, 0, -1);
    }

    /// <summary>The BULK LOAD message: COLMETADATA (the client's description of the columns it sends), ROW tokens, DONE.</summary>
    void BulkLoad(byte[] data)
    {
        var target = _bulk;
        _bulk = null;
        long copied = 0;
        try
        {
            if (target == null) throw new TSqlException(4022, "Bulk load data was expected but not sent. The batch will be terminated.");
            var r = new TdsReader(data);
            if (r.U8() != Tds.ColMetadata) throw BadStream("COLMETADATA expected");
            int n = r.U16();
            if (n == 0xFFFF) n = 0;
            var types = new (SqlType type, byte wire, int lenBytes, byte[] collation)[n];
            var names = new string[n];
            bool identity = false; // identity values are sent (SqlBulkCopyOptions.KeepIdentity): the identity goes on above them
            for (int i = 0; i < n; i++)
            {
                if (_tdsVersion >= 0x72000000) r.U32(); else r.U16(); // user type
                identity |= (r.U16() & 0x10) != 0;                     // flags
                types[i] = r.TypeInfo();
                if (types[i].wire is 0x22 or 0x23 or 0x63)             // text, ntext, image: the table name
                    for (int parts = r.U8(); parts > 0; parts--) r.Ucs2(r.U16());
                names[i] = r.BVarChar();
            }
            var rows = new List<object[]>();
            while (!r.End)
            {
                byte token = r.U8();
                if (token is Tds.Done or Tds.DoneProc or Tds.DoneInProc) break;
                if (token is not (Tds.Row or 0xD2)) throw BadStream($"token 0x{token:X2}");
                var nulls = token == 0xD2 ? r.Bytes((n + 7) / 8) : null; // NBCROW: a bit per column that is NULL
                var values = new object[n];
                for (int i = 0; i < n; i++)
                    values[i] = nulls != null && (nulls[i / 8] & (1 << (i % 8))) != 0 ? null : BulkValue(r, types[i]);
                rows.Add(values);
            }
            string columns = string.Join(", ", names.Select(Translator.Id));
            for (int at = 0; at < rows.Count; at += 500)
            {
                var sql = new StringBuilder("INSERT INTO ").Append(target.Table).Append(" (").Append(columns).Append(") VALUES ");
                foreach (var (row, k) in rows.Skip(at).Take(500).Select((row, k) => (row, k)))
                {
                    if (k > 0) sql.Append(", ");
                    sql.Append('(').Append(string.Join(", ", row.Select((v, i) =>
                        v != null ? types[i].type.Literal(v) : target.KeepNulls ? "NULL" : "DEFAULT"))).Append(')');
                }
                copied += Savepointed(() =>
                {
                    using var cmd = new NpgsqlCommand(sql.ToString(), _pg);
                    return Run(cmd, c => c.ExecuteNonQuery());
                });
            }
            if (identity && rows.Count > 0)
                Savepointed(() => Pg($"SELECT dbo.ss_identity_sync({Translator.Str(target.Table)}::regclass)"));
            RowCount = copied;
        }
        catch (TSqlException e) { Report(e); }
        catch (PostgresException e) { Report(Backend.Map(e, Database)); }
        catch (Exception e) when (e is ArgumentException or IndexOutOfRangeException or InvalidCastException or FormatException or OverflowException)
        {
            Report(BadStream(e.Message));
        }
        Flush();
        _w.Done(Tds.Done, _requestError ? Tds.DoneError : Tds.DoneCount, 0, copied);
    }

    static TSqlException BadStream(string what) =>
        new(4815, "Received an invalid column length from the bcp client (the stand-in could not read the bulk load data: " + what + ").");

    /// <summary>One value of a ROW token: as an RPC parameter's value, except text/ntext/image (text pointer first).</summary>
    static object BulkValue(TdsReader r, (SqlType type, byte wire, int lenBytes, byte[] collation) ti)
    {
        if (ti.wire is not (0x22 or 0x23 or 0x63)) return r.Value(ti);
        int ptr = r.U8();
        if (ptr == 0) return null;
        r.Bytes(ptr + 8); // text pointer, timestamp
        var bytes = r.Bytes(r.I32());
        return ti.wire == 0x22 ? bytes : ti.wire == 0x63 ? Encoding.Unicode.GetString(bytes) : Tds.CodePage(ti.collation).GetString(bytes);
    }
}

// The PostgreSQL side: one PostgreSQL database per SQL Server database, its compatibility layer in schema dbo,
// the remembered T-SQL names and types of table columns, and SQL Server error numbers for PostgreSQL errors.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn;

public sealed class ColInfo
{
    public string Name;     // column name as written in the T-SQL DDL
    public SqlType Type;    // T-SQL type as declared
}

public static class Backend
{
    /// <summary>SQL Server database X lives in PostgreSQL database Prefix + X (case kept, looked up case-insensitively).</summary>
    public const string Prefix = "mssql_";
    public static string ConnectionString;

    const int CompatVersion = 2;
    static readonly ConcurrentDictionary<string, bool> Compatible = new();
    static readonly ConcurrentDictionary<string, ConcurrentDictionary<uint, Dictionary<short, ColInfo>>> Catalogs = new();

    public static NpgsqlConnection Open(string pgDatabase)
    {
        var b = new NpgsqlConnectionStringBuilder(ConnectionString)
        {
            Database = pgDatabase, SearchPath = "dbo,public", CommandTimeout = 0, IncludeErrorDetail = true,
            ApplicationName = "SqlServerStandIn",
        };
        var c = new NpgsqlConnection(b.ConnectionString);
        c.Open();
        if (!Compatible.ContainsKey(pgDatabase)) EnsureCompat(c, pgDatabase);
        return c;
    }

    /// <summary>The PostgreSQL database of a SQL Server database name, or null when there is none.</summary>
    public static string Find(NpgsqlConnection any, string name)
    {
        // compared here, not with lower() in SQL: the databases use Turkish casing rules (lower('I') = 'ı')
        using var cmd = new NpgsqlCommand("SELECT datname FROM pg_database WHERE datname LIKE 'mssql\\_%'", any);
        using var r = cmd.ExecuteReader();
        while (r.Read())
            if (string.Equals(r.GetString(0), Prefix + name, StringComparison.OrdinalIgnoreCase)) return r.GetString(0);
        return null;
    }

    public static string SqlName(string pgDatabase) => pgDatabase[Prefix.Length..];

    /// <summary>Makes sure master exists (at start-up).</summary>
    public static void Bootstrap()
    {
        var b = new NpgsqlConnectionStringBuilder(ConnectionString) { Database = "postgres" };
        using var c = new NpgsqlConnection(b.ConnectionString);
        c.Open();
        if (Find(c, "master") == null) Create(c, "master");
        Open(Prefix + "master").Dispose();
    }

    public static void Create(NpgsqlConnection c, string name)
    {
        if (name.Length == 0 || name.Length + Prefix.Length > 63 || name.Contains('"'))
            throw new TSqlException(102, $"Incorrect syntax near '{name}'.");
        if (Find(c, name) != null)
            throw new TSqlException(1801, $"Database '{name}' already exists. Choose a different database name.");
        string q = "\"" + Prefix + name + "\"";
        try
        {
            new NpgsqlCommand($"CREATE DATABASE {q} TEMPLATE template0 ENCODING 'UTF8' LOCALE_PROVIDER icu ICU_LOCALE 'tr-TR' LOCALE 'C.UTF-8'", c).ExecuteNonQuery();
        }
        catch (PostgresException e) when (e.SqlState != "42P04")
        {
            new NpgsqlCommand($"CREATE DATABASE {q} TEMPLATE template0 ENCODING 'UTF8'", c).ExecuteNonQuery();
        }
        Open(Prefix + name).Dispose(); // installs the compatibility layer now
    }

    public static void Drop(NpgsqlConnection c, string name)
    {
        string pg = Find(c, name) ?? throw new TSqlException(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission.");
        if (name.Equals("master", StringComparison.OrdinalIgnoreCase)) throw new TSqlException(3708, "Cannot drop the database 'master' because it is a system database.");
        NpgsqlConnection.ClearAllPools();
        new NpgsqlCommand($"DROP DATABASE \"{pg}\" WITH (FORCE)", c).ExecuteNonQuery();
        Compatible.TryRemove(pg, out _);
        Catalogs.TryRemove(pg, out _);
    }

    static readonly object CompatLock = new();

    static void EnsureCompat(NpgsqlConnection c, string db)
    {
        lock (CompatLock)
        {
            if (Compatible.ContainsKey(db)) return;
            int have = 0;
            try { have = Convert.ToInt32(new NpgsqlCommand("SELECT dbo.__ss_version()", c).ExecuteScalar()); }
            catch (PostgresException) { }
            if (have != CompatVersion)
                new NpgsqlCommand(CompatSql.Replace("@VERSION", CompatVersion.ToString()), c).ExecuteNonQuery();
            Compatible[db] = true;
        }
    }

    /// <summary>The compatibility layer every database gets (idempotent; re-run when CompatVersion changes).</summary>
    const string CompatSql = """
        CREATE SCHEMA IF NOT EXISTS dbo;
        -- T-SQL compares and assigns integers to bit columns (PostgreSQL boolean): make int -> boolean implicit.
        DO $$ BEGIN
          UPDATE pg_catalog.pg_cast SET castcontext = 'i' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
        EXCEPTION WHEN others THEN NULL; END $$;
        -- '+' on strings
        DO $$ BEGIN
          IF NOT EXISTS (SELECT 1 FROM pg_operator o JOIN pg_namespace n ON n.oid = o.oprnamespace
                         WHERE n.nspname = 'dbo' AND o.oprname = '+' AND o.oprleft = 'text'::regtype AND o.oprright = 'text'::regtype) THEN
            CREATE OPERATOR dbo.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = pg_catalog.textcat);
          END IF;
        END $$;
        CREATE OR REPLACE FUNCTION dbo.getdate() RETURNS timestamp(3) LANGUAGE sql VOLATILE AS $$ SELECT clock_timestamp()::timestamp(3) $$;
        CREATE OR REPLACE FUNCTION dbo.getutcdate() RETURNS timestamp(3) LANGUAGE sql VOLATILE AS $$ SELECT (clock_timestamp() AT TIME ZONE 'UTC')::timestamp(3) $$;
        CREATE OR REPLACE FUNCTION dbo.sysdatetime() RETURNS timestamp LANGUAGE sql VOLATILE AS $$ SELECT clock_timestamp()::timestamp $$;
        CREATE OR REPLACE FUNCTION dbo.scope_identity() RETURNS numeric(38,0) LANGUAGE plpgsql VOLATILE AS $$
          BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END $$;
        -- Turkish-aware case folding for LIKE: I, İ, ı and i are all the same letter.
        CREATE OR REPLACE FUNCTION dbo.tr_fold(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT lower(translate($1, 'İIı', 'iii')) $$;
        CREATE OR REPLACE FUNCTION dbo.len(text) RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim($1)) $$;
        CREATE OR REPLACE FUNCTION dbo.charindex(text, text, int DEFAULT 1) RETURNS int LANGUAGE sql IMMUTABLE AS $$
          SELECT CASE WHEN p = 0 THEN 0 ELSE p + greatest($3, 1) - 1 END
          FROM (SELECT strpos(substr(dbo.tr_fold($2), greatest($3, 1)), dbo.tr_fold($1)) AS p) s $$;
        CREATE OR REPLACE FUNCTION dbo.ss_part(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
          SELECT CASE lower($1 COLLATE "C")
            WHEN 'yy' THEN 'year' WHEN 'yyyy' THEN 'year' WHEN 'qq' THEN 'quarter' WHEN 'q' THEN 'quarter'
            WHEN 'mm' THEN 'month' WHEN 'm' THEN 'month' WHEN 'dy' THEN 'dayofyear' WHEN 'y' THEN 'dayofyear'
            WHEN 'dd' THEN 'day' WHEN 'd' THEN 'day' WHEN 'wk' THEN 'week' WHEN 'ww' THEN 'week'
            WHEN 'dw' THEN 'weekday' WHEN 'w' THEN 'weekday' WHEN 'hh' THEN 'hour' WHEN 'mi' THEN 'minute' WHEN 'n' THEN 'minute'
            WHEN 'ss' THEN 'second' WHEN 's' THEN 'second' WHEN 'ms' THEN 'millisecond' WHEN 'isowk' THEN 'iso_week' WHEN 'isoww' THEN 'iso_week'
            ELSE lower($1) END $$;
        CREATE OR REPLACE FUNCTION dbo.dateadd(text, numeric, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
          SELECT $3 + trunc($2)::int * CASE dbo.ss_part($1)
            WHEN 'year' THEN interval '1 year' WHEN 'quarter' THEN interval '3 months' WHEN 'month' THEN interval '1 month'
            WHEN 'week' THEN interval '7 days' WHEN 'hour' THEN interval '1 hour' WHEN 'minute' THEN interval '1 minute'
            WHEN 'second' THEN interval '1 second' WHEN 'millisecond' THEN interval '1 millisecond'
            ELSE interval '1 day' END $$;
        CREATE OR REPLACE FUNCTION dbo.datepart(text, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
          SELECT CASE dbo.ss_part($1)
            WHEN 'year' THEN extract(year FROM $2) WHEN 'quarter' THEN extract(quarter FROM $2) WHEN 'month' THEN extract(month FROM $2)
            WHEN 'dayofyear' THEN extract(doy FROM $2) WHEN 'day' THEN extract(day FROM $2)
            WHEN 'week' THEN floor((extract(doy FROM $2) - 1 + extract(dow FROM date_trunc('year', $2))) / 7) + 1
            WHEN 'weekday' THEN extract(dow FROM $2) + 1 WHEN 'hour' THEN extract(hour FROM $2) WHEN 'minute' THEN extract(minute FROM $2)
            WHEN 'second' THEN floor(extract(second FROM $2)) WHEN 'millisecond' THEN floor(extract(milliseconds FROM $2))::int % 1000
            WHEN 'iso_week' THEN extract(week FROM $2) END::int $$;
        CREATE OR REPLACE FUNCTION dbo.datename(text, timestamp) RETURNS text LANGUAGE sql IMMUTABLE AS $$
          SELECT CASE dbo.ss_part($1) WHEN 'month' THEN to_char($2, 'FMMonth') WHEN 'weekday' THEN to_char($2, 'FMDay')
            ELSE dbo.datepart($1, $2)::text END $$;
        CREATE OR REPLACE FUNCTION dbo.datediff(text, timestamp, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
          SELECT CASE dbo.ss_part($1)
            WHEN 'year' THEN extract(year FROM $3) - extract(year FROM $2)
            WHEN 'quarter' THEN (extract(year FROM $3) * 4 + extract(quarter FROM $3)) - (extract(year FROM $2) * 4 + extract(quarter FROM $2))
            WHEN 'month' THEN (extract(year FROM $3) * 12 + extract(month FROM $3)) - (extract(year FROM $2) * 12 + extract(month FROM $2))
            WHEN 'week' THEN ((($3::date - extract(dow FROM $3)::int) - ($2::date - extract(dow FROM $2)::int)) / 7)
            WHEN 'hour' THEN (extract(epoch FROM date_trunc('hour', $3)) - extract(epoch FROM date_trunc('hour', $2))) / 3600
            WHEN 'minute' THEN (extract(epoch FROM date_trunc('minute', $3)) - extract(epoch FROM date_trunc('minute', $2))) / 60
            WHEN 'second' THEN extract(epoch FROM date_trunc('second', $3)) - extract(epoch FROM date_trunc('second', $2))
            WHEN 'millisecond' THEN (extract(epoch FROM date_trunc('milliseconds', $3)) - extract(epoch FROM date_trunc('milliseconds', $2))) * 1000
            ELSE $3::date - $2::date END::int $$;
        CREATE OR REPLACE FUNCTION dbo.ss_style(int) RETURNS text LANGUAGE sql IMMUTABLE AS $$
          SELECT CASE $1 WHEN 1 THEN 'MM/DD/YY' WHEN 101 THEN 'MM/DD/YYYY' WHEN 2 THEN 'YY.MM.DD' WHEN 102 THEN 'YYYY.MM.DD'
            WHEN 3 THEN 'DD/MM/YY' WHEN 103 THEN 'DD/MM/YYYY' WHEN 4 THEN 'DD.MM.YY' WHEN 104 THEN 'DD.MM.YYYY'
            WHEN 5 THEN 'DD-MM-YY' WHEN 105 THEN 'DD-MM-YYYY' WHEN 106 THEN 'DD Mon YYYY' WHEN 108 THEN 'HH24:MI:SS'
            WHEN 110 THEN 'MM-DD-YYYY' WHEN 111 THEN 'YYYY/MM/DD' WHEN 11 THEN 'YY/MM/DD' WHEN 112 THEN 'YYYYMMDD' WHEN 12 THEN 'YYMMDD'
            WHEN 20 THEN 'YYYY-MM-DD HH24:MI:SS' WHEN 120 THEN 'YYYY-MM-DD HH24:MI:SS' WHEN 21 THEN 'YYYY-MM-DD HH24:MI:SS.MS'
            WHEN 121 THEN 'YYYY-MM-DD HH24:MI:SS.MS' WHEN 23 THEN 'YYYY-MM-DD' WHEN 126 THEN 'YYYY-MM-DD"T"HH24:MI:SS.MS'
            ELSE 'Mon DD YYYY HH12:MIAM' END $$;
        CREATE OR REPLACE FUNCTION dbo.ss_convert_text(timestamp, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT to_char($1, dbo.ss_style($2)) $$;
        CREATE OR REPLACE FUNCTION dbo.ss_convert_ts(text, int) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
          SELECT CASE WHEN $2 IN (0, 100, 120, 121, 20, 21, 23, 126) THEN $1::timestamp ELSE to_timestamp($1, dbo.ss_style($2))::timestamp END $$;
        CREATE OR REPLACE FUNCTION dbo.db_name() RETURNS text LANGUAGE sql STABLE AS $$ SELECT substr(current_database(), 7) $$;
        CREATE OR REPLACE FUNCTION dbo.db_id(text) RETURNS int LANGUAGE sql STABLE AS $$
          SELECT CASE WHEN lower($1 COLLATE "C") = 'master' THEN 1
            ELSE (SELECT oid::int FROM pg_database WHERE lower(datname::text COLLATE "C") = lower(('mssql_' || $1) COLLATE "C")) END $$;
        CREATE OR REPLACE FUNCTION dbo.db_name(int) RETURNS text LANGUAGE sql STABLE AS $$
          SELECT CASE WHEN $1 = 1 THEN 'master' ELSE (SELECT substr(datname, 7) FROM pg_database WHERE oid = $1 AND datname LIKE 'mssql\_%') END $$;
        CREATE OR REPLACE FUNCTION dbo.__ss_version() RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT @VERSION $$;
        """;

    // ---- remembered T-SQL names and types of table columns (PostgreSQL column comments "Name<TAB>type") ----

    public static string ColumnComment(string name, SqlType type) => name + "\t" + type;

    public static void Invalidate(string pgDatabase) => Catalogs.TryRemove(pgDatabase, out _);

    /// <summary>Original name and declared type of result columns that come straight from table columns.</summary>
    public static ColInfo[] Lookup(NpgsqlConnection c, string pgDatabase, (uint table, short attnum)[] fields)
    {
        var cat = Catalogs.GetOrAdd(pgDatabase, _ => new());
        var missing = fields.Where(f => f.table != 0 && !cat.ContainsKey(f.table)).Select(f => f.table).Distinct().ToArray();
        if (missing.Length > 0)
        {
            var found = missing.ToDictionary(m => m, _ => new Dictionary<short, ColInfo>());
            using (var cmd = new NpgsqlCommand("SELECT objoid, objsubid, description FROM pg_description WHERE classoid = 'pg_class'::regclass AND objsubid > 0 AND objoid IN (" + string.Join(",", missing) + ")", c))
            {
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    var parts = r.GetString(2).Split('\t');
                    if (parts.Length != 2) continue;
                    try { found[(uint)r.GetFieldValue<uint>(0)][(short)r.GetInt32(1)] = new ColInfo { Name = parts[0], Type = SqlType.Parse(parts[1]) }; }
                    catch (TSqlException) { }
                }
            }
            foreach (var kv in found) cat[kv.Key] = kv.Value;
        }
        return fields.Select(f => f.table != 0 && cat.TryGetValue(f.table, out var cols) && cols.TryGetValue(f.attnum, out var ci) ? ci : null).ToArray();
    }

    // Npgsql keeps each result column's source table and column number (from PostgreSQL's RowDescription) internal.
    static readonly FieldInfo RowDescriptionField = typeof(NpgsqlDataReader).GetField("RowDescription", BindingFlags.NonPublic | BindingFlags.Instance);

    public static (uint table, short attnum)[] Sources(NpgsqlDataReader r)
    {
        var result = new (uint, short)[r.FieldCount];
        try
        {
            object rd = RowDescriptionField?.GetValue(r);
            if (rd == null) return result;
            const BindingFlags all = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            var item = rd.GetType().GetMethod("get_Item", all);
            for (int i = 0; i < result.Length; i++)
            {
                object f = item.Invoke(rd, new object[] { i });
                var t = f.GetType();
                result[i] = ((uint)t.GetProperty("TableOID", all).GetValue(f), (short)t.GetProperty("ColumnAttributeNumber", all).GetValue(f));
            }
        }
        catch (Exception) { }
        return result;
    }

    // ---- errors ----

    /// <summary>A PostgreSQL error as the SQL Server error callers test for.</summary>
    public static TSqlException Map(PostgresException e, string db)
    {
        string Quoted(string s) { var m = Regex.Match(s ?? "", "\"([^\"]+)\""); return m.Success ? m.Groups[1].Value : s; }
        string table = e.TableName == null ? "" : $"dbo.{e.TableName}";
        string key = e.Detail != null ? Regex.Match(e.Detail, @"=\((.*)\)").Groups[1].Value : "";
        switch (e.SqlState)
        {
            case "42P01": return new(208, $"Invalid object name '{Quoted(e.MessageText)}'.");
            case "42703": return new(207, $"Invalid column name '{Quoted(e.MessageText).Split('.').Last()}'.");
            case "23505":
                return e.ConstraintName != null && (e.ConstraintName.StartsWith("ix_") || e.ConstraintName.StartsWith("ux_"))
                    ? new(2601, $"Cannot insert duplicate key row in object '{table}' with unique index '{e.ConstraintName}'. The duplicate key value is ({key}).", 14, false)
                    : new(2627, $"Violation of {(e.ConstraintName?.EndsWith("pkey") == true || e.ConstraintName?.StartsWith("pk") == true ? "PRIMARY KEY" : "UNIQUE KEY")} constraint '{e.ConstraintName}'. Cannot insert duplicate key in object '{table}'. The duplicate key value is ({key}).", 14, false);
            case "23503":
                return new(547, e.MessageText.StartsWith("update or delete")
                    ? $"The DELETE statement conflicted with the REFERENCE constraint \"{e.ConstraintName}\". The conflict occurred in database \"{db}\", table \"{table}\"."
                    : $"The INSERT statement conflicted with the FOREIGN KEY constraint \"{e.ConstraintName}\". The conflict occurred in database \"{db}\", table \"{table}\".", 16, false);
            case "23514": return new(547, $"The statement conflicted with the CHECK constraint \"{e.ConstraintName}\". The conflict occurred in database \"{db}\", table \"{table}\".", 16, false);
            case "23502": return new(515, $"Cannot insert the value NULL into column '{e.ColumnName}', table '{db}.{table}'; column does not allow nulls. INSERT fails.", 16, false);
            case "22P02": case "22007": case "22008":
                return e.MessageText.Contains("numeric") ? new(8114, "Error converting data type nvarchar to numeric.")
                    : e.MessageText.Contains("date") || e.MessageText.Contains("time") ? new(241, "Conversion failed when converting date and/or time from character string.")
                    : new(245, $"Conversion failed when converting the nvarchar value {Regex.Match(e.MessageText, "\"[^\"]*\"$").Value.Replace('"', '\'')} to data type {e.MessageText.Split(' ').ElementAtOrDefault(5)?.TrimEnd(':') ?? "int"}.");
            case "22003": return new(8115, "Arithmetic overflow error converting expression to data type " + (e.MessageText.Contains("integer") ? "int." : "numeric."));
            case "22012": return new(8134, "Divide by zero error encountered.");
            case "22001": return new(8152, "String or binary data would be truncated.", 16, false);
            case "42P07": return new(2714, $"There is already an object named '{Quoted(e.MessageText)}' in the database.");
            case "42710": return new(2714, $"There is already an object named '{Quoted(e.MessageText)}' in the database.");
            case "42883": return new(195, $"'{Quoted(e.MessageText)}' is not a recognized built-in function name. ({e.MessageText})");
            case "42601": return new(102, $"Incorrect syntax ({e.MessageText}).");
            case "42702": return new(209, $"Ambiguous column name '{Quoted(e.MessageText)}'.");
            case "42804": case "42846": return new(206, $"Operand type clash: {e.MessageText}");
            case "40001": case "40P01": return new(1205, "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.", 13);
            case "3D000": return new(911, $"Database '{Quoted(e.MessageText)}' does not exist. Make sure that the name is entered correctly.");
            case "42P04": return new(1801, $"Database '{Quoted(e.MessageText)}' already exists. Choose a different database name.");
            default: return new(50000, $"{e.MessageText} (PostgreSQL {e.SqlState})");
        }
    }
}

// The PostgreSQL side: one PostgreSQL database per SQL Server database, made from a template database that holds the
// compatibility layer (Compat.sql), the remembered T-SQL names and types of columns, and SQL Server error numbers
// for PostgreSQL errors.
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

public static partial class Backend
{
    /// <summary>SQL Server database X lives in PostgreSQL database Prefix + X (case kept, looked up case-insensitively).</summary>
    public const string Prefix = "mssql_";
    /// <summary>The PostgreSQL database new databases are copied from (it holds the compatibility layer).</summary>
    const string Template = "ss_template";
    public static string ConnectionString;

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

    /// <summary>Makes sure the template and master exist (at start-up).</summary>
    public static void Bootstrap()
    {
        var b = new NpgsqlConnectionStringBuilder(ConnectionString) { Database = "postgres" };
        using var c = new NpgsqlConnection(b.ConnectionString);
        c.Open();
        EnsureTemplate(c);
        if (Find(c, "master") == null) Create(c, "master");
        Open(Prefix + "master").Dispose();
    }

    static void EnsureTemplate(NpgsqlConnection c)
    {
        var b = new NpgsqlConnectionStringBuilder(ConnectionString) { Database = Template, Pooling = false };
        bool exists = new NpgsqlCommand($"SELECT 1 FROM pg_database WHERE datname = '{Template}'", c).ExecuteScalar() != null;
        if (exists)
        {
            using var t = new NpgsqlConnection(b.ConnectionString);
            t.Open();
            try { if (Convert.ToInt32(new NpgsqlCommand("SELECT dbo.__ss_version()", t).ExecuteScalar()) == CompatVersion) return; }
            catch (PostgresException) { }
        }
        if (exists) new NpgsqlCommand($"DROP DATABASE \"{Template}\" WITH (FORCE)", c).ExecuteNonQuery();
        try
        {
            new NpgsqlCommand($"CREATE DATABASE \"{Template}\" TEMPLATE template0 ENCODING 'UTF8' LOCALE_PROVIDER icu ICU_LOCALE 'tr-TR' LOCALE 'C.UTF-8'", c).ExecuteNonQuery();
        }
        catch (PostgresException e) when (e.SqlState != "42P04")
        {
            new NpgsqlCommand($"CREATE DATABASE \"{Template}\" TEMPLATE template0 ENCODING 'UTF8'", c).ExecuteNonQuery();
        }
        using (var t = new NpgsqlConnection(b.ConnectionString))
        {
            t.Open();
            new NpgsqlCommand(CompatSql, t).ExecuteNonQuery();
        }
    }

    public static void Create(NpgsqlConnection c, string name)
    {
        // Names longer than 57 characters (63 minus the prefix) are refused here with error 102,
        // while SQL Server accepts database names of up to 128 characters.
        if (name.Length == 0 || name.Length + Prefix.Length > 63 || name.Contains('"'))
            throw new TSqlException(102, $"Incorrect syntax near '{name}'.");
        if (Find(c, name) != null)
            throw new TSqlException(1801, $"Database '{name}' already exists. Choose a different database name.");
        string pg = Prefix + name;
        new NpgsqlCommand($"CREATE DATABASE \"{pg}\" TEMPLATE \"{Template}\"", c).ExecuteNonQuery();
        Compatible[pg] = true;
    }

    public static void Drop(NpgsqlConnection c, string name)
    {
        string pg = Find(c, name) ?? throw new TSqlException(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission.");
        if (name.Equals("master", StringComparison.OrdinalIgnoreCase)) throw new TSqlException(3708, "Cannot drop the database 'master' because it is a system database.");
        NpgsqlConnection.ClearAllPools();
        // WITH (FORCE) ends the other connections to the database, so the drop goes through even
        // while the database is in use, while SQL Server fails with error 3702 in that case.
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
            if (have != CompatVersion) new NpgsqlCommand(CompatSql, c).ExecuteNonQuery();
            Compatible[db] = true;
        }
    }

    /// <summary>The compatibility layer every database gets (Compat.sql; idempotent). Its version is a hash of its text,
    /// so a database whose layer is older gets the new one when it is opened.</summary>
    static readonly string CompatText = new StreamReader(typeof(Backend).Assembly.GetManifestResourceStream("SqlServerStandIn.Compat.sql")!).ReadToEnd();
    static readonly int CompatVersion = BitConverter.ToInt32(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(CompatText))) & 0x7FFFFFFF;
    static readonly string CompatSql = CompatText.Replace("@VERSION", CompatVersion.ToString());

    // ---- remembered T-SQL names and types of columns (PostgreSQL column comments "Name<TAB>type<TAB>...") ----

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
                    if (parts.Length < 2) continue;
                    try { found[(uint)r.GetFieldValue<uint>(0)][(short)r.GetInt32(1)] = new ColInfo { Name = parts[0], Type = parts[1] == "" ? null : SqlType.Parse(parts[1]) }; }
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
            case "42703": return new(207, $"Invalid column name '{Quoted(e.MessageText).Split('.').Last().Replace(" does not exist", "")}'.");
            case "23505":
                // The choice between 2601 and 2627 comes from the constraint name's prefix here,
                // while SQL Server raises 2601 for any unique index and 2627 for a PRIMARY KEY or
                // UNIQUE constraint, whatever their names.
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
            case "ZS000": // raised by the compatibility layer as 'number|message'
                int bar = e.MessageText.IndexOf('|');
                return new(int.Parse(e.MessageText[..bar]), e.MessageText[(bar + 1)..]);
            case "2BP01": return new(3729, $"Cannot drop or alter an object because other objects depend on it. ({e.MessageText})");
            // A PostgreSQL error with no case above becomes number 50000, the number SQL Server
            // gives to RAISERROR messages raised from a string, and its text carries the
            // PostgreSQL state instead of a SQL Server message.
            default: return new(50000, $"{e.MessageText} (PostgreSQL {e.SqlState})");
        }
    }
}

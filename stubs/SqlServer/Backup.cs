// BACKUP DATABASE ... TO DISK, RESTORE DATABASE ... FROM DISK and ALTER DATABASE ... SET SINGLE_USER / MULTI_USER,
// carried out on PostgreSQL: a backup is pg_dump's custom-format archive of the database's PostgreSQL database written
// to the file the statement names; a restore puts that archive back (pg_restore) in place of the database, so that it
// holds the rows of the time of the backup. SINGLE_USER WITH ROLLBACK IMMEDIATE ends the other connections to the
// database, as SQL Server does; MULTI_USER opens it again (nothing to do here).
using System.Diagnostics;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServerStandIn;

public sealed partial class Session
{
    void BackupDatabase(BackupDatabaseStatement s, Translator tr)
    {
        if (TranCount > 0) throw new TSqlException(3021, "Cannot perform a backup or restore operation within a transaction.");
        string name = DatabaseName(s.DatabaseName, tr);
        string pgDb = Backend.Find(_pg, name)
            ?? throw new TSqlException(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        string path = DiskPath(s.Devices, tr);
        if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(path))))
            throw CannotOpen(path, "BACKUP DATABASE");
        Backend.Dump(pgDb, path);
        Flush();
        _w.Message(false, 3211, 1, 0, "100 percent processed.", ServerName, s.StartLine);
        _w.Message(false, 3014, 1, 0, $"BACKUP DATABASE successfully processed {new FileInfo(path).Length / 8192 + 1} pages.", ServerName, s.StartLine);
    }

    void RestoreDatabase(RestoreStatement s, Translator tr)
    {
        if (s.Kind != RestoreStatementKind.Database) throw Translator.NotSupported(s);
        if (TranCount > 0) throw new TSqlException(3021, "Cannot perform a backup or restore operation within a transaction.");
        string name = DatabaseName(s.DatabaseName, tr);
        string path = DiskPath(s.Devices, tr);
        if (!File.Exists(path)) throw CannotOpen(path, "RESTORE DATABASE");
        if (string.Equals(name, Database, StringComparison.OrdinalIgnoreCase))
            throw new TSqlException(3102, $"RESTORE cannot process database '{name}' because it is in use by this session. It is recommended that the master database be used when performing this operation.");
        Backend.Restore(_pg, name, path);
        Flush();
        _w.Message(false, 3211, 1, 0, "100 percent processed.", ServerName, s.StartLine);
        _w.Message(false, 3014, 1, 0, "RESTORE DATABASE successfully processed.", ServerName, s.StartLine);
    }

    void AlterDatabaseSet(AlterDatabaseSetStatement s)
    {
        string name = s.UseCurrent ? Database : s.DatabaseName.Value;
        string pgDb = Backend.Find(_pg, name)
            ?? throw new TSqlException(5011, $"User does not have permission to alter database '{name}', the database does not exist, or the database is not in a state that allows access checks.");
        foreach (var option in s.Options)
        {
            if (option.OptionKind == DatabaseOptionKind.SingleUser && s.Termination != null)
            {
                NpgsqlConnection.ClearAllPools();
                using var cmd = new NpgsqlCommand("SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = @db AND pid <> pg_backend_pid()", _pg);
                cmd.Parameters.AddWithValue("db", pgDb);
                cmd.ExecuteNonQuery();
            }
            else if (option.OptionKind is not (DatabaseOptionKind.SingleUser or DatabaseOptionKind.MultiUser))
                throw Translator.NotSupported(s);
        }
    }

    string DatabaseName(IdentifierOrValueExpression name, Translator tr) =>
        name.Identifier != null ? name.Identifier.Value : Convert.ToString(Eval(tr.ScalarSelect(name.ValueExpression)));

    string DiskPath(IList<DeviceInfo> devices, Translator tr)
    {
        if (devices.Count != 1 || devices[0].DeviceType != DeviceType.Disk || devices[0].PhysicalDevice == null)
            throw new TSqlException(40517, "The SQL Server stand-in backs up to and restores from one DISK file only.");
        return Convert.ToString(Eval(tr.ScalarSelect(devices[0].PhysicalDevice)));
    }

    static TSqlException CannotOpen(string path, string what) =>
        new(3201, $"Cannot open backup device '{path}'. Operating system error 3(The system cannot find the path specified.). {what} is terminating abnormally.");
}

public static partial class Backend
{
    /// <summary>pg_dump of a PostgreSQL database into a custom-format archive.</summary>
    public static void Dump(string pgDb, string path)
    {
        Tool("pg_dump", "--format=custom", "--no-owner", "--file=" + path, "--dbname=" + pgDb);
    }

    /// <summary>Puts a database in place of the one of that name (if any), from an archive <see cref="Dump"/> wrote.</summary>
    public static void Restore(NpgsqlConnection c, string name, string path)
    {
        if (name.Equals("master", StringComparison.OrdinalIgnoreCase))
            throw new TSqlException(3108, "To restore the master database, the server must be running in single-user mode.");
        string pg = Find(c, name) ?? Prefix + name;
        NpgsqlConnection.ClearAllPools();
        new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{pg}\" WITH (FORCE)", c).ExecuteNonQuery();
        Compatible.TryRemove(pg, out _);
        Catalogs.TryRemove(pg, out _);
        try
        {
            new NpgsqlCommand($"CREATE DATABASE \"{pg}\" TEMPLATE template0 ENCODING 'UTF8' LOCALE_PROVIDER icu ICU_LOCALE 'tr-TR' LOCALE 'C.UTF-8'", c).ExecuteNonQuery();
        }
        catch (PostgresException e) when (e.SqlState != "42P04")
        {
            new NpgsqlCommand($"CREATE DATABASE \"{pg}\" TEMPLATE template0 ENCODING 'UTF8'", c).ExecuteNonQuery();
        }
        // the one change of the compatibility layer that lives in PostgreSQL's catalog, not in the archive
        using (var t = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(ConnectionString) { Database = pg, Pooling = false }.ConnectionString))
        {
            t.Open();
            new NpgsqlCommand("UPDATE pg_catalog.pg_cast SET castcontext = 'i' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype", t).ExecuteNonQuery();
        }
        Tool("pg_restore", "--no-owner", "--exit-on-error", "--single-transaction", "--dbname=" + pg, path);
    }

    /// <summary>Runs pg_dump / pg_restore against the PostgreSQL server of <see cref="ConnectionString"/>.</summary>
    static void Tool(string program, params string[] args)
    {
        var b = new NpgsqlConnectionStringBuilder(ConnectionString);
        var start = new ProcessStartInfo(program) { RedirectStandardError = true, RedirectStandardOutput = true, UseShellExecute = false };
        start.ArgumentList.Add("--host=" + (b.Host ?? "127.0.0.1"));
        start.ArgumentList.Add("--port=" + b.Port);
        start.ArgumentList.Add("--username=" + (b.Username ?? "postgres"));
        start.ArgumentList.Add("--no-password");
        foreach (var a in args) start.ArgumentList.Add(a);
        start.Environment["PGPASSWORD"] = b.Password ?? "";
        using var p = Process.Start(start);
        var stdout = p.StandardOutput.ReadToEndAsync();
        string err = p.StandardError.ReadToEnd();
        p.WaitForExit();
        stdout.Wait();
        if (p.ExitCode != 0)
            throw new TSqlException(3013, $"{(program == "pg_dump" ? "BACKUP" : "RESTORE")} DATABASE is terminating abnormally. {program}: {err.Trim()}");
    }
}

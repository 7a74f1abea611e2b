// SqlServerStandIn: a stand-in for Microsoft SQL Server, for running WelroRex where no SQL Server runs.
// It speaks TDS 7.x (the SQL Server wire protocol) on 127.0.0.1, accepts the SQL login it is configured with, and runs
// the T-SQL it receives on PostgreSQL: each statement is parsed with Microsoft's T-SQL parser (ScriptDom package) and
// translated to PostgreSQL, one PostgreSQL database per SQL Server database. No SQL Server code is used.
//
// Files: Tds.cs (wire protocol), Session.cs (a connection, its requests and transactions), Executor.cs (the batch
// executor: statement by statement, control flow, dynamic SQL, system procedures, errors), Translator.cs (queries, DML
// and expressions, T-SQL -> PostgreSQL), Ddl.cs (tables, indexes, views), SqlTypes.cs (SQL Server types), Backend.cs
// (PostgreSQL databases made from a template, result metadata, error numbers), BulkCopy.cs (SqlBulkCopy: SET FMTONLY,
// sp_tablecollations_100, INSERT BULK and the BULK LOAD message), Compat.sql (each database's layer: SQL Server's
// functions, the sys catalog views and INFORMATION_SCHEMA, the collation Turkish_CI_AS).
// Settings: appsettings.json beside the program, then environment variables SQLSTANDIN_PORT, SQLSTANDIN_LOGIN,
// SQLSTANDIN_PASSWORD, SQLSTANDIN_POSTGRES, SQLSTANDIN_LOGSQL, then command-line --Port=... --Login=... and so on.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace SqlServerStandIn;

public sealed class Settings
{
    public int Port { get; set; } = 14333;
    public string Login { get; set; } = "sa";
    public string Password { get; set; } = "WelroRex!2026";
    public string Postgres { get; set; } = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";
    public bool LogSql { get; set; }

    public static Settings Load(string[] args)
    {
        var s = new Settings();
        string file = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        if (File.Exists(file))
            s = JsonSerializer.Deserialize<Settings>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip }) ?? s;
        foreach (var p in typeof(Settings).GetProperties())
        {
            string v = Environment.GetEnvironmentVariable("SQLSTANDIN_" + p.Name.ToUpperInvariant());
            foreach (var a in args)
                if (a.StartsWith("--" + p.Name + "=", StringComparison.OrdinalIgnoreCase)) v = a[(p.Name.Length + 3)..];
            if (v != null) p.SetValue(s, Convert.ChangeType(v, p.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
        }
        return s;
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        var settings = Settings.Load(args);
        Backend.ConnectionString = settings.Postgres;
        try { Backend.Bootstrap(); }
        catch (Exception e)
        {
            Console.Error.WriteLine("SqlServerStandIn: cannot prepare PostgreSQL: " + e.Message);
            return 1;
        }
        var listener = new TcpListener(IPAddress.Loopback, settings.Port);
        listener.Start();
        Console.WriteLine($"SqlServerStandIn listening on 127.0.0.1,{settings.Port} (PostgreSQL: {new Npgsql.NpgsqlConnectionStringBuilder(settings.Postgres) { Password = null }})");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new Session(client, settings).Run()) { IsBackground = true }.Start();
        }
    }
}

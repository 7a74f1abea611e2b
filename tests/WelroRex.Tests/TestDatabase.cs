using System;
using System.Data.SqlClient;
using WelroRex.Data;
using WelroRex.Data.Migrations;
using WelroRex.Helpers;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>The SQL Server stand-in the tests run against (see README), and fresh databases on it.</summary>
    public static class TestServer
    {
        /// <summary>
        /// Each setting comes from its environment variable when set and falls back to the built-in
        /// default otherwise.
        /// </summary>
        public static string Server => Environment.GetEnvironmentVariable("WELROREX_SQL_SERVER") ?? "127.0.0.1,14333";
        public static string User => Environment.GetEnvironmentVariable("WELROREX_SQL_USER") ?? "sa";
        public static string Password => Environment.GetEnvironmentVariable("WELROREX_SQL_PASSWORD") ?? "WelroRex!2026";

        public static string ConnectionString(string database)
        {
            return new SqlConnectionStringBuilder
            {
                DataSource = Server,
                InitialCatalog = database,
                UserID = User,
                Password = Password
            }.ConnectionString;
        }

        /// <summary>Creates an empty database with a unique name, as the database settings dialog does.</summary>
        public static string CreateDatabase(string prefix)
        {
            // Eight hex characters from a new Guid make the name unique per run, for example
            // "WelroRexT_" + "3f2a9c1b".
            string name = prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
            // CREATE DATABASE runs from master because the new database does not exist yet.
            using (var conn = new SqlConnection(ConnectionString("master")))
            using (var cmd = new SqlCommand("CREATE DATABASE [" + name + "]", conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }
            return name;
        }
    }

    /// <summary>A fresh database prepared by the program's start-up code, in its order: CompanySchema.EnsureAll
    /// (Program.Main), then SuiteDbContext.EnsureSchemaUpdates and DbMigrator.ApplyPendingMigrations (MainForm_Load).</summary>
    public class CompanyDatabase
    {
        public string Name { get; }
        public string ConnectionString { get; }
        public MigrationResult Migration { get; }

        public CompanyDatabase()
        {
            Name = TestServer.CreateDatabase("WelroRexT_");
            ConnectionString = TestServer.ConnectionString(Name);
            // The steps run in the program's start-up order so the schema matches what the program
            // sees. Migration keeps the migrator's result for tests to inspect.
            CompanySchema.EnsureAll(ConnectionString);
            SuiteDbContext.EnsureSchemaUpdates(ConnectionString);
            Migration = DbMigrator.ApplyPendingMigrations(ConnectionString);
        }

        /// <summary>Runs a statement with its values as @p0, @p1, ... and returns the first column of the first row.</summary>
        public object Scalar(string sql, params object[] values)
        {
            using (var conn = new SqlConnection(ConnectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                // Values bind by position as @p0, @p1 and so on, with types inferred from each
                // value. For an SQL NULL pass DBNull.Value, since a null value is treated as not
                // supplied.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                conn.Open();
                // The result is null when there is no row, for example after INSERT or UPDATE, and
                // DBNull when the first column is NULL.
                return cmd.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// Test classes marked with this collection share one CompanyDatabase and do not run in
    /// parallel with each other.
    /// </summary>
    [CollectionDefinition("CompanyDatabase")]
    public class CompanyDatabaseCollection : ICollectionFixture<CompanyDatabase>
    {
    }
}

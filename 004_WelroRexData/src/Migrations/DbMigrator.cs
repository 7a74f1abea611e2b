/*
 * Brings a SQL Server database up to date by running .sql scripts embedded in this assembly and
 * recording each in the __AppVersion table so it runs once. ApplyPendingMigrations creates that
 * table if needed, reads the names already recorded, loads the embedded scripts, keeps the
 * unrecorded ones in name order, and passes each to ExecuteMigration. ExecuteMigration runs the
 * script and its record row in one transaction. GetCurrentDbVersion reads back the version of the
 * latest recorded row, and each method opens its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WelroRex.Data.Migrations
{
    /// <summary>
    /// SQL Server embedded resource based migration runner.
    /// Uygulama başlarken pending migration'ları sırayla uygular.
    /// </summary>
    public static class DbMigrator
    {
        private const string VersionTableName = "__AppVersion";
        /// <summary>
        /// Only resources starting with this prefix are migrations, and the rest of the resource
        /// name becomes the migration name stored in MigrationFile.
        /// </summary>
        private const string ResourcePrefix = "WelroRex.Data.Migrations.Scripts.";

        /// <summary>
        /// Never throws: every exception becomes Success = false with a message, so callers must
        /// check Success.
        /// </summary>
        public static MigrationResult ApplyPendingMigrations(string connectionString)
        {
            var result = new MigrationResult();

            try
            {
                EnsureVersionTable(connectionString);
                var appliedMigrations = GetAppliedMigrations(connectionString);
                // Names match case-insensitively, and scripts run in string sort order, not
                // numeric order: 002_x sorts before 010_x, but 2_x would sort after 10_x because
                // '1' comes before '2'.
                var pending = GetAvailableMigrations()
                    .Where(m => !appliedMigrations.Contains(m.Name, StringComparer.OrdinalIgnoreCase))
                    .OrderBy(m => m.Name)
                    .ToList();

                if (pending.Count == 0)
                {
                    result.Success = true;
                    result.Message = "Veritabanı güncel.";
                    return result;
                }

                foreach (var migration in pending)
                {
                    try
                    {
                        ExecuteMigration(connectionString, migration);
                        result.AppliedMigrations.Add(migration.Name);
                    }
                    catch (Exception ex)
                    {
                        // The failing script was already rolled back in ExecuteMigration. Earlier
                        // scripts from this loop stay committed and listed in AppliedMigrations,
                        // and later ones are not tried, so the next run resumes at the failed
                        // script.
                        result.Success = false;
                        result.Message = $"Migration hatası ({migration.Name}): {ex.Message}";
                        return result;
                    }
                }

                result.Success = true;
                result.Message = $"{result.AppliedMigrations.Count} migration uygulandı.";
            }
            catch (Exception ex)
            {
                // Reached when the version table cannot be created or read, or the resources
                // cannot be loaded, before any script runs.
                result.Success = false;
                result.Message = $"Migration sistemi hatası: {ex.Message}";
            }

            return result;
        }

        private static void EnsureVersionTable(string connectionString)
        {
            // Idempotent: the table is created only when OBJECT_ID finds no user table of that
            // name. Version holds at most 20 characters, and AppliedDate defaults to the server
            // clock.
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();

                using (var cmd = new SqlCommand(@"
                IF OBJECT_ID('__AppVersion', 'U') IS NULL
                BEGIN
                    CREATE TABLE [dbo].[__AppVersion](
                        [Id]            INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK___AppVersion] PRIMARY KEY,
                        [Version]       NVARCHAR(20) NOT NULL,
                        [MigrationFile] NVARCHAR(200) NOT NULL,
                        [AppliedDate]   DATETIME NOT NULL DEFAULT(GETDATE()),
                        [AppliedBy]     NVARCHAR(100) NULL
                    );
                END", conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static HashSet<string> GetAppliedMigrations(string connectionString)
        {
            var applied = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand("SELECT MigrationFile FROM __AppVersion", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) applied.Add(reader.GetString(0));
                }
            }
            return applied;
        }

        private static List<MigrationScript> GetAvailableMigrations()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceNames = assembly.GetManifestResourceNames()
                .Where(r => r.StartsWith(ResourcePrefix) && r.EndsWith(".sql"))
                .OrderBy(r => r)
                .ToList();

            var migrations = new List<MigrationScript>();
            foreach (var resourceName in resourceNames)
            {
                var name = resourceName.Substring(ResourcePrefix.Length);
                // The fourth underscore-separated part is the target version. For example,
                // 001_Add_Stock_1.2.0.sql gives 001, Add, Stock and 1.2.0, so the version is
                // 1.2.0, while 001_Init.sql has only two parts and gets 0.0.0.
                var parts = name.Replace(".sql", "").Split('_');
                var targetVersion = parts.Length >= 4 ? parts[3] : "0.0.0";

                using (var stream = assembly.GetManifestResourceStream(resourceName))
                using (var reader = new StreamReader(stream))
                {
                    migrations.Add(new MigrationScript
                    {
                        Name = name,
                        ResourceName = resourceName,
                        TargetVersion = targetVersion,
                        Sql = reader.ReadToEnd()
                    });
                }
            }
            return migrations;
        }

        private static void ExecuteMigration(string connectionString, MigrationScript migration)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();

                // Batches and the __AppVersion row share one transaction, so the script is either
                // applied and recorded together, or not at all.
                using (var tx = conn.BeginTransaction())
                {
                    try
                    {
                        // SQL Server itself does not accept GO, so scripts are cut at it. Only an
                        // uppercase GO following a line break counts, and whitespace left around
                        // each batch is trimmed below.
                        var batches = migration.Sql.Split(
                            new[] { "\r\nGO\r\n", "\nGO\n", "\r\nGO", "\nGO" },
                            StringSplitOptions.RemoveEmptyEntries);

                        foreach (var batch in batches)
                        {
                            var trimmed = batch.Trim();
                            if (string.IsNullOrEmpty(trimmed)) continue;

                            using (var cmd = new SqlCommand(trimmed, conn, tx))
                            {
                                cmd.CommandTimeout = 300;
                                cmd.ExecuteNonQuery();
                            }
                        }

                        // Records the parsed version, the name that GetAppliedMigrations later
                        // checks, and the operating-system user running the process.
                        using (var logCmd = new SqlCommand(@"
                            INSERT INTO __AppVersion (Version, MigrationFile, AppliedBy)
                            VALUES (@ver, @file, @user)", conn, tx))
                        {
                            logCmd.Parameters.AddWithValue("@ver", migration.TargetVersion);
                            logCmd.Parameters.AddWithValue("@file", migration.Name);
                            logCmd.Parameters.AddWithValue("@user", Environment.UserName);
                            logCmd.ExecuteNonQuery();
                        }

                        tx.Commit();
                    }
                    catch
                    {
                        // Rethrowing lets ApplyPendingMigrations stop and report this script's
                        // name.
                        tx.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Version of the highest-Id row, which can be 0.0.0 if that script's name had
        /// fewer than four parts. An empty table (null scalar) or any error yields 1.0.0.
        /// </summary>
        public static string GetCurrentDbVersion(string connectionString)
        {
            try
            {
                EnsureVersionTable(connectionString);
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand("SELECT TOP 1 Version FROM __AppVersion ORDER BY Id DESC", conn))
                    {
                        return cmd.ExecuteScalar()?.ToString() ?? "1.0.0";
                    }
                }
            }
            catch
            {
                return "1.0.0";
            }
        }
    }

    public class MigrationScript
    {
        /// <summary>
        /// Resource name minus the prefix; the value stored in and compared against MigrationFile.
        /// </summary>
        public string Name { get; set; }
        public string ResourceName { get; set; }
        public string TargetVersion { get; set; }
        public string Sql { get; set; }
    }

    public class MigrationResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public List<string> AppliedMigrations { get; set; } = new List<string>();
    }
}

/*
 * Tracks concurrent application sessions in a SQL Server table against the license's
 * MaxConcurrentUsers, which defaults to 1 when no license is loaded. CanLogin counts fresh, active
 * rows from other machines. RegisterSession retires this machine's active rows, inserts a new one
 * and keeps its ID in a static field. SendHeartbeat and EndSession act only on that stored ID, so
 * they do nothing before registration or after the session ends.
 */
using System;
using System.Data.SqlClient;

namespace WelroRex.Licensing
{
    /// <summary>
    /// Eşzamanlı oturumlar (Bravatix_Sessions): lisansın MaxConcurrentUsers sınırı, kayıt, heartbeat ve kapanış.
    /// Heartbeat 3 dakikada bir gönderilir; 10 dakikadır heartbeat göndermeyen oturum sayılmaz.
    /// </summary>
    public static class SessionManager
    {
        /// <summary>
        /// Rows whose LastHeartbeat, measured on the database clock, is older than this many
        /// minutes are not counted.
        /// </summary>
        private const int StaleMinutes = 10;
        /// <summary>
        /// Holds the ID of this process's session row; null means no session is registered. Being
        /// static, it allows only one session per process.
        /// </summary>
        private static int? _sessionId;

        public static bool CanLogin(string connectionString, out int currentSessions, out int maxSessions)
        {
            maxSessions = LicenseManager.Current?.MaxConcurrentUsers ?? 1;
            // Rows from this machine are excluded, so logging in again on the same machine does
            // not count against itself. For example, with a maximum of 2 and two other machines
            // that sent a heartbeat 5 minutes ago, the count is 2 and login is refused; a
            // heartbeat 11 minutes old would not be counted.
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(@"
SELECT COUNT(*) FROM [dbo].[Bravatix_Sessions]
WHERE [IsActive] = 1 AND [LastHeartbeat] >= DATEADD(MINUTE, -@Stale, GETDATE())
  AND ([MachineId] IS NULL OR [MachineId] <> @MachineId)", conn))
            {
                cmd.Parameters.AddWithValue("@Stale", StaleMinutes);
                cmd.Parameters.AddWithValue("@MachineId", HardwareFingerprint.GetMachineId());
                conn.Open();
                currentSessions = Convert.ToInt32(cmd.ExecuteScalar());
            }
            return currentSessions < maxSessions;
        }

        public static void RegisterSession(string connectionString, string userLogin, int companyId)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(@"
UPDATE [dbo].[Bravatix_Sessions] SET [IsActive] = 0 WHERE [IsActive] = 1 AND [MachineId] = @MachineId;
INSERT INTO [dbo].[Bravatix_Sessions]([UserLogin],[MachineId],[LoginTime],[LastHeartbeat],[IsActive],[CompanyId])
VALUES (@UserLogin, @MachineId, GETDATE(), GETDATE(), 1, @CompanyId);
SELECT CAST(SCOPE_IDENTITY() AS int);", conn))
            {
                cmd.Parameters.AddWithValue("@UserLogin", userLogin ?? "");
                cmd.Parameters.AddWithValue("@MachineId", HardwareFingerprint.GetMachineId());
                cmd.Parameters.AddWithValue("@CompanyId", companyId);
                conn.Open();
                _sessionId = (int)cmd.ExecuteScalar();
            }
        }

        public static void SendHeartbeat(string connectionString)
        {
            // Refreshes this session's row; it must run more often than every StaleMinutes, or the
            // session stops being counted.
            Execute(connectionString, "UPDATE [dbo].[Bravatix_Sessions] SET [LastHeartbeat] = GETDATE() WHERE [ID] = @ID");
        }

        public static void EndSession(string connectionString)
        {
            Execute(connectionString, "UPDATE [dbo].[Bravatix_Sessions] SET [IsActive] = 0 WHERE [ID] = @ID");
            // The ID is cleared only after the update succeeds; if the update throws, the session
            // ID stays set.
            _sessionId = null;
        }

        private static void Execute(string connectionString, string sql)
        {
            // Without a registered session there is no row to update, so the call returns without
            // opening a connection.
            if (!_sessionId.HasValue)
                return;
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@ID", _sessionId.Value);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }
}

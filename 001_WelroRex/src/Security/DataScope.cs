/*
 * Works out which branches and warehouses a user may see. DataScopeService first asks whether the
 * active user holds the system Admin role. If so it returns at once with IsAdmin set and both ID
 * sets left empty, so callers must test HasFullAccess before the sets. Otherwise it loads the
 * user's branch IDs and, only when some exist, the warehouses belonging to those branches. All
 * queries run on one open connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WelroRex.Security
{
    public class DataScope
    {
        public bool IsAdmin { get; set; }
        public HashSet<int> AllowedBranchIds { get; set; } = new HashSet<int>();
        public HashSet<int> AllowedWarehouseIds { get; set; } = new HashSet<int>();
        /// <summary>
        /// Alias of IsAdmin; no separate full-access flag exists.
        /// </summary>
        public bool HasFullAccess => IsAdmin;
    }

    public static class DataScopeService
    {
        public static DataScope BuildForUser(string userLogin, string connectionString)
        {
            var scope = new DataScope();
            try
            {
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();

                    const string adminSql = @"
SELECT CASE WHEN EXISTS(
    SELECT 1 FROM Bravatix_Users u
    JOIN Bravatix_UserRoles ur ON ur.UserID = u.ID
    JOIN Bravatix_Roles r ON r.ID = ur.RoleID
    WHERE u.Username = @userName AND u.IsActive = 1
      AND r.IsSystem = 1 AND r.Name = N'Admin'
) THEN 1 ELSE 0 END";

                    using (var cmd = new SqlCommand(adminSql, conn))
                    {
                        cmd.Parameters.AddWithValue("@userName", userLogin);
                        // The CASE expression always returns one int row, 1 or 0, so the direct
                        // cast to int holds.
                        scope.IsAdmin = ((int)cmd.ExecuteScalar()) == 1;
                    }

                    if (scope.IsAdmin)
                        return scope;

                    const string branchSql = @"
SELECT ub.BranchID
FROM Bravatix_UserBranches ub
JOIN Bravatix_Users u ON u.ID = ub.UserID
WHERE u.Username = @userName AND u.IsActive = 1";

                    using (var cmd = new SqlCommand(branchSql, conn))
                    {
                        cmd.Parameters.AddWithValue("@userName", userLogin);
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                                scope.AllowedBranchIds.Add(reader.GetInt32(0));
                        }
                    }

                    // With no branches the warehouse query is skipped, leaving AllowedWarehouseIds
                    // empty.
                    if (scope.AllowedBranchIds.Count > 0)
                    {
                        // The subquery re-derives the user's branches in SQL instead of reusing
                        // AllowedBranchIds, so the same active-user filter applies.
                        const string whSql = @"
SELECT w.ID
FROM Bravatix_Warehouses w
WHERE w.BranchId IN (
    SELECT ub.BranchID
    FROM Bravatix_UserBranches ub
    JOIN Bravatix_Users u ON u.ID = ub.UserID
    WHERE u.Username = @userName AND u.IsActive = 1
)";

                        using (var cmd = new SqlCommand(whSql, conn))
                        {
                            cmd.Parameters.AddWithValue("@userName", userLogin);
                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                    scope.AllowedWarehouseIds.Add(reader.GetInt32(0));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Scope okunamazsa fail-closed (boş scope)
            }
            // After an exception the scope holds whatever was set before it, for example IsAdmin
            // false with branches loaded but no warehouses.
            return scope;
        }

        public static DataScope BuildForUser(string userLogin)
        {
            // Uses the shared connection string on MainForm.
            return BuildForUser(userLogin, MainForm.ConnectionString);
        }
    }
}

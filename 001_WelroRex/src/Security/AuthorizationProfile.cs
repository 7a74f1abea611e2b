/*
 * Turns a user's role assignments into a case-insensitive set of permission keys and answers
 * checks against it. AuthorizationService queries the key set for an active username and wraps it
 * in an AuthorizationProfile. HasPermission then builds "{module}.{action}" from the enum names
 * and tests membership.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WelroRex.Security
{
    /// <summary>
    /// Kullanıcının efektif yetki seti — HashSet&lt;PermKey&gt; şeklinde tutulur.
    /// Modül/ekran/işlem bazlı kontrol sağlar.
    /// </summary>
    public class AuthorizationProfile
    {
        private readonly HashSet<string> _keys;

        public string UserName { get; }

        public AuthorizationProfile(string userName, IEnumerable<string> permissionKeys)
        {
            UserName = userName;
            // A null key list gives an empty profile. Duplicates collapse and matching ignores
            // case, so "x.select" grants the same as "X.Select".
            _keys = new HashSet<string>(permissionKeys ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);
        }

        public bool HasPermission(AppPermission module, PermissionAction action)
        {
            return _keys.Contains($"{module}.{action}");
        }

        /// <summary>Kolaylık: yalnız görüntüleme yetkisini kontrol eder.</summary>
        public bool HasPermission(AppPermission module)
        {
            // A bare module check means viewing: it tests the key "{module}.Select".
            return HasPermission(module, PermissionAction.Select);
        }

        /// <summary>
        /// False both for a user with no granted keys and for a profile built after a database
        /// failure.
        /// </summary>
        public bool HasAnyPermission => _keys.Count > 0;
    }

    /// <summary>
    /// Veritabanındaki Users/Roles/RolePermissions tablolarından AuthorizationProfile üretir.
    /// </summary>
    public static class AuthorizationService
    {
        public static AuthorizationProfile BuildForUser(string userLogin, string connectionString)
        {
            var keys = new List<string>();
            try
            {
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // DISTINCT removes keys granted through several roles; inactive or unknown
                    // usernames match no rows.
                    var sql = @"
SELECT DISTINCT p.PermKey
FROM Bravatix_Users u
JOIN Bravatix_UserRoles ur       ON ur.UserID = u.ID
JOIN Bravatix_Roles r            ON r.ID = ur.RoleID
JOIN Bravatix_RolePermissions rp ON rp.RoleID = r.ID
JOIN Bravatix_Permissions p      ON p.ID = rp.PermissionID
WHERE u.Username = @userName AND u.IsActive = 1";

                    using (var cmd = new SqlCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@userName", userLogin);
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                                keys.Add(reader.GetString(0));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // DB okunamazsa yetkisiz boş profil döner — fail-closed
            }

            // An exception mid-read leaves the keys read so far in the list, and those are what
            // the profile receives.
            return new AuthorizationProfile(userLogin, keys);
        }

        /// <summary>Global bağlantı dizesini kullanan kolaylık aşırı yüklemesi.</summary>
        public static AuthorizationProfile BuildForUser(string userLogin)
        {
            return BuildForUser(userLogin, MainForm.ConnectionString);
        }
    }
}

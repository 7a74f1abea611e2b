/*
 * Periodically scans the database against stored notification rules, inserts alert rows for the
 * current login, and reports the unread count and a toast to the UI through events. A Windows
 * Forms timer runs RunChecks every 60 seconds. Start adds one extra run after 5 seconds, and
 * TriggerCheck adds one after 2 seconds. RunChecks loads the active rules and keeps those aimed at
 * this user or their roles. It sends each rule by type to a check method that queries matching
 * records, skips records this rule already flagged in the last 24 hours, and hands the rest to
 * SaveNotifications. After the loop it recounts unread rows and, if anything was inserted, raises
 * ToastRequested with the newest unread row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Core.Entities;

namespace WelroRex.Services
{
    /// <summary>
    /// Application-wide notification service.
    /// Runs a background timer that checks notification rules and creates alerts.
    /// </summary>
    public class NotificationService : IDisposable
    {
        /// <summary>
        /// Main polling timer. Because it is a Windows Forms timer, its Tick, and so every periodic
        /// RunChecks, runs on the thread that pumps the form's messages. It is created in the
        /// constructor but not started until Start.
        /// </summary>
        private readonly System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Used only for InvokeRequired and BeginInvoke, so both events are raised on the form's
        /// thread even when a refresh is called from another thread.
        /// </summary>
        private readonly Form _ownerForm;
        private readonly string _connectionString;
        private readonly string _userLogin;
        private readonly int? _companyId;
        /// <summary>
        /// Set once by Dispose. Dispose checks it to run only once, and TriggerCheck checks it to
        /// ignore requests after disposal.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Cached unread total for this login, written by RefreshUnreadCount. It stays 0 until the
        /// first refresh succeeds.
        /// </summary>
        private int _unreadCount;

        /// <summary>Raised when the unread notification count changes.</summary>
        public event Action<int> UnreadCountChanged;

        /// <summary>Raised when a new unread notification exists and a toast should be shown.</summary>
        public event Action<string, string, NotificationSeverity> ToastRequested;

        /// <summary>
        /// Returns the cached value without querying; RefreshUnreadCount updates it.
        /// </summary>
        public int UnreadCount => _unreadCount;

        /// <summary>
        /// Only stores settings and wires the tick handler. No database work happens until Start or
        /// TriggerCheck.
        /// </summary>
        public NotificationService(Form ownerForm, string connectionString, string userLogin, int? companyId)
        {
            _ownerForm = ownerForm;
            _connectionString = connectionString;
            _userLogin = userLogin;
            _companyId = companyId;

            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = 60000; // default 60 seconds
            _timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Starts two clocks at once: a one-shot 5-second timer and the 60-second timer. Checks
        /// therefore run about 5 s, 60 s, 120 s and so on after the call.
        /// </summary>
        public void Start()
        {
            // Run first check after a short delay (5 seconds after startup)
            var startDelay = new System.Windows.Forms.Timer { Interval = 5000 };
            startDelay.Tick += (s, e) =>
            {
                // The one-shot timer stops and disposes itself before running the check, so it
                // fires once. Dispose does not reach it.
                startDelay.Stop();
                startDelay.Dispose();
                RunChecks();
            };
            startDelay.Start();

            _timer.Start();
        }

        /// <summary>
        /// Pauses only the periodic timer. A pending 5-second or 2-second one-shot still fires its
        /// check.
        /// </summary>
        public void Stop()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Triggers an immediate rule check (e.g. after a new invoice is saved).
        /// A small delay (2s) is used before the check runs.
        /// </summary>
        public void TriggerCheck()
        {
            // Each call creates its own one-shot timer, so three calls within two seconds give
            // three separate passes. The 24-hour filter in each query keeps the later passes from
            // inserting the same alerts again.
            if (_disposed) return;
            var delayTimer = new System.Windows.Forms.Timer { Interval = 2000 };
            delayTimer.Tick += (s, e) =>
            {
                delayTimer.Stop();
                delayTimer.Dispose();
                RunChecks();
            };
            delayTimer.Start();
        }

        /// <summary>
        /// Every tick of the 60-second timer does a full rule pass.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            RunChecks();
        }

        /// <summary>
        /// Executes all active notification rules against current data.
        /// Creates new notifications only if similar ones don't exist in the last 24 hours.
        /// </summary>
        private void RunChecks()
        {
            // Any exception from a check method or from SaveNotifications ends the whole pass
            // here. The remaining rules are skipped, and no count refresh or toast happens for
            // that pass; the next tick starts over.
            try
            {
                // Rules are reloaded on every pass, so edits to the rules table take effect on the
                // next run.
                var rules = GetActiveRules();
                var newNotificationCount = 0;

                foreach (var rule in rules)
                {
                    // Rules aimed at another login, or at a role this login lacks, are skipped
                    // before any data query runs.
                    if (!IsRuleTargetedAtUser(rule)) continue;

                    int count = 0;
                    // A type with no case here, including a stored integer that matches no enum
                    // member, leaves count at 0.
                    switch (rule.NotificationType)
                    {
                        case NotificationType.StockMinLevel:
                            count = CheckStockMinLevel(rule);
                            break;
                        case NotificationType.ChequeMaturity:
                            count = CheckChequeMaturity(rule);
                            break;
                        case NotificationType.AccountBalanceWarning:
                            count = CheckAccountBalance(rule);
                            break;
                        case NotificationType.InvoiceDueDate:
                            count = CheckInvoiceDueDate(rule);
                            break;
                        case NotificationType.OrderDeliveryDate:
                            count = CheckOrderDeliveryDate(rule);
                            break;
                    }
                    // Each check returns the rows it inserted, so the total counts only alerts new
                    // in this pass.
                    newNotificationCount += count;
                }

                // Runs even when nothing was inserted, so the badge reflects rows marked read or
                // deleted elsewhere.
                RefreshUnreadCount();

                // If new notifications were added, show a toast with the most recent unread
                if (newNotificationCount > 0)
                {
                    // The toast shows the newest unread row for this login, which may not come
                    // from this pass. Only one toast is requested, however many rows were added.
                    ShowLatestToast();
                }
            }
            catch (Exception ex)
            {
                WelroRex.Helpers.AppLogger.Error("NotificationService.RunChecks", ex);
            }
        }

        /// <summary>
        /// Fetches the most recent unread notification and requests a toast display.
        /// </summary>
        private void ShowLatestToast()
        {
            // Errors are logged and swallowed here, so a failed toast does not abort the pass that
            // called it.
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    // The highest ID among this login's unread, undeleted rows is taken as the
                    // latest.
                    using (var cmd = new SqlCommand(@"
                        SELECT TOP 1 Title, Message, Severity
                        FROM Bravatix_Notifications
                        WHERE UserLogin = @login AND IsRead = 0 AND IsDeleted = 0
                        ORDER BY ID DESC", conn))
                    {
                        cmd.Parameters.AddWithValue("@login", _userLogin);
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                var title = reader.GetString(0);
                                // SaveNotifications writes DBNull for a null message, so a NULL
                                // here becomes an empty string.
                                var message = reader.IsDBNull(1) ? "" : reader.GetString(1);
                                // Severity is stored as the enum's integer by SaveNotifications
                                // and cast back here.
                                var severity = (NotificationSeverity)reader.GetInt32(2);

                                // Off the form's thread, the event is posted with BeginInvoke and
                                // the method returns without waiting. On the form's thread it is
                                // raised directly.
                                if (_ownerForm.InvokeRequired)
                                {
                                    _ownerForm.BeginInvoke(new Action(() =>
                                    {
                                        ToastRequested?.Invoke(title, message, severity);
                                    }));
                                }
                                else
                                {
                                    ToastRequested?.Invoke(title, message, severity);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WelroRex.Helpers.AppLogger.Error("NotificationService.ShowLatestToast", ex);
            }
        }

        /// <summary>
        /// Refreshes the unread notification count and fires the event.
        /// </summary>
        public void RefreshUnreadCount()
        {
            // Can be called outside a pass. If the query fails, the cached count stays as it was,
            // no event fires and the error is logged.
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand(
                        "SELECT COUNT(*) FROM Bravatix_Notifications WHERE UserLogin = @login AND IsRead = 0 AND IsDeleted = 0", conn))
                    {
                        cmd.Parameters.AddWithValue("@login", _userLogin);
                        // COUNT(*) returns a SQL int, so the direct cast holds.
                        _unreadCount = (int)cmd.ExecuteScalar();
                    }
                }

                // Same thread rule as ShowLatestToast: the event is posted to the form's thread
                // when needed.
                if (_ownerForm.InvokeRequired)
                {
                    _ownerForm.BeginInvoke(new Action(() =>
                    {
                        UnreadCountChanged?.Invoke(_unreadCount);
                    }));
                }
                else
                {
                    UnreadCountChanged?.Invoke(_unreadCount);
                }
            }
            catch (Exception ex)
            {
                WelroRex.Helpers.AppLogger.Error("NotificationService.RefreshUnreadCount", ex);
            }
        }

        // ---- Rule check implementations ----

        /// <summary>
        /// Checks for products where current stock is below MinimumStock.
        /// Creates a notification per product (if not already notified in last 24 hours).
        /// </summary>
        private int CheckStockMinLevel(NotificationRuleInfo rule)
        {
            var count = 0;
            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                // Stock per product is a sum of signed quantities. Invoice lines with a warehouse
                // add for InvoiceType 11 or 2, subtract for 1 or 12, and add nothing otherwise.
                // Voucher lines add for SlipType 2 or 4 and subtract for 1, 3 or 5. A second
                // branch adds back SlipType 5 lines that have a target warehouse. A 10-unit type 5
                // voucher with a target therefore nets -10 + 10 = 0, and one without a target nets
                // -10.
                using (var cmd = new SqlCommand(@"
;WITH InvoiceStock AS (
    SELECT d.ProductId,
           SUM(CASE WHEN i.InvoiceType IN (11,2) THEN d.Quantity
                    WHEN i.InvoiceType IN (1,12) THEN -d.Quantity ELSE 0 END) AS Qty
    FROM Bravatix_InvoiceDetails d
    INNER JOIN Bravatix_Invoices i ON d.InvoiceId = i.ID
    WHERE d.ProductId IS NOT NULL AND i.WarehouseId IS NOT NULL
          AND (@CompanyId IS NULL OR i.CompanyId = @CompanyId)
    GROUP BY d.ProductId
),
SlipStock AS (
    SELECT l.ProductId,
           SUM(CASE WHEN v.SlipType IN (2,4) THEN l.Quantity
                    WHEN v.SlipType IN (1,3,5) THEN -l.Quantity ELSE 0 END) AS Qty
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE @CompanyId IS NULL OR v.CompanyId = @CompanyId
    GROUP BY l.ProductId
    UNION ALL
    SELECT l.ProductId, SUM(l.Quantity) AS Qty
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE v.SlipType = 5 AND v.TargetWarehouseId IS NOT NULL
          AND (@CompanyId IS NULL OR v.CompanyId = @CompanyId)
    GROUP BY l.ProductId
),
AllStock AS (
    SELECT ProductId, SUM(Qty) AS TotalStock
    FROM (SELECT ProductId, Qty FROM InvoiceStock UNION ALL SELECT ProductId, Qty FROM SlipStock) x
    GROUP BY ProductId
)
SELECT p.ID, p.Code, p.Name, ISNULL(s.TotalStock, 0) AS CurrentStock, p.MinimumStock
FROM Bravatix_Products p
LEFT JOIN AllStock s ON s.ProductId = p.ID
WHERE p.Status = 1 AND p.MinimumStock IS NOT NULL
  AND ISNULL(s.TotalStock, 0) <= p.MinimumStock
  AND NOT EXISTS (
      SELECT 1 FROM Bravatix_Notifications n
      WHERE n.NotificationRuleId = @RuleId AND n.RelatedTable = 'Bravatix_Products' AND n.RelatedRecordId = p.ID
        AND n.IsDeleted = 0 AND n.CreatedDate >= DATEADD(HOUR, -24, GETDATE())
  )", conn))
                {
                    cmd.Parameters.AddWithValue("@CompanyId", _companyId ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@RuleId", rule.ID);
                    cmd.CommandTimeout = 30;

                    // Returns active products that have a minimum and whose total is at or below
                    // it; a product with no movement counts as 0. A product is skipped if this
                    // rule has an undeleted notification for it from the last 24 hours. The match
                    // is on rule and record, not login, so a row saved for any user suppresses it.
                    using (var reader = cmd.ExecuteReader())
                    {
                        var notifications = new List<Notification>();
                        while (reader.Read())
                        {
                            var productName = reader.IsDBNull(2) ? "" : reader.GetString(2);
                            var currentStock = reader.GetDecimal(3);
                            // Example: minimum 5 and stock 5 is included, because the query uses
                            // <=, and gets Warning. Stock 0 or below gets Critical.
                            var minLevel = reader.GetDecimal(4);

                            notifications.Add(new Notification
                            {
                                NotificationRuleId = rule.ID,
                                NotificationType = NotificationType.StockMinLevel,
                                Title = WelroRex.Localization.LanguageManager.T("Notification.StockMinTitle"),
                                Message = string.Format(WelroRex.Localization.LanguageManager.T("Notification.StockMinMessage"), productName, currentStock.ToString("N2"), minLevel.ToString("N2")),
                                Severity = currentStock <= 0 ? NotificationSeverity.Critical : NotificationSeverity.Warning,
                                UserLogin = _userLogin,
                                RelatedTable = "Bravatix_Products",
                                RelatedRecordId = reader.GetInt32(0),
                                CreatedDate = DateTime.Now
                            });
                        }
                        // The reader must close before SaveNotifications runs INSERTs on this
                        // connection. Without multiple active result sets, ADO.NET allows no other
                        // command while a reader is open.
                        reader.Close();
                        count = SaveNotifications(conn, notifications);
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Checks for cheques due within the configured days (status = Portfolio).
        /// </summary>
        private int CheckChequeMaturity(NotificationRuleInfo rule)
        {
            // A rule without DaysBefore looks 7 days ahead.
            var daysBefore = rule.DaysBefore ?? 7;
            var count = 0;

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                // Only Status 0 cheques are considered. The window runs from midnight today to now
                // plus DaysBefore days, keeping the current clock time: with 7 days, run on the
                // 1st at 15:00, it ends on the 8th at 15:00. The same 24-hour rule-and-record
                // filter applies.
                using (var cmd = new SqlCommand(@"
SELECT c.ID, c.ChequeNumber, c.DueDate, c.Amount, c.ChequeType
FROM Bravatix_Cheques c
WHERE c.Status = 0
  AND c.DueDate BETWEEN CAST(GETDATE() AS DATE) AND DATEADD(DAY, @DaysBefore, GETDATE())
  AND NOT EXISTS (
      SELECT 1 FROM Bravatix_Notifications n
      WHERE n.NotificationRuleId = @RuleId AND n.RelatedTable = 'Bravatix_Cheques' AND n.RelatedRecordId = c.ID
        AND n.IsDeleted = 0 AND n.CreatedDate >= DATEADD(HOUR, -24, GETDATE())
  )", conn))
                {
                    cmd.Parameters.AddWithValue("@DaysBefore", daysBefore);
                    cmd.Parameters.AddWithValue("@RuleId", rule.ID);
                    cmd.CommandTimeout = 30;

                    using (var reader = cmd.ExecuteReader())
                    {
                        var notifications = new List<Notification>();
                        while (reader.Read())
                        {
                            var chequeNo = reader.IsDBNull(1) ? "" : reader.GetString(1);
                            var dueDate = reader.GetDateTime(2);
                            var amount = reader.IsDBNull(3) ? 0m : reader.GetDecimal(3);
                            // Whole days from today's midnight to the due date, truncated: a
                            // cheque due two days ahead gives 2 and is Critical, and one due three
                            // days ahead gives 3 and is Warning.
                            var daysLeft = (int)(dueDate - DateTime.Today).TotalDays;

                            notifications.Add(new Notification
                            {
                                NotificationRuleId = rule.ID,
                                NotificationType = NotificationType.ChequeMaturity,
                                Title = WelroRex.Localization.LanguageManager.T("Notification.ChequeMaturityTitle"),
                                Message = string.Format(WelroRex.Localization.LanguageManager.T("Notification.ChequeMaturityMessage"), chequeNo, dueDate.ToString("dd.MM.yyyy"), amount.ToString("N2"), daysLeft),
                                Severity = daysLeft <= 2 ? NotificationSeverity.Critical : NotificationSeverity.Warning,
                                UserLogin = _userLogin,
                                RelatedTable = "Bravatix_Cheques",
                                RelatedRecordId = reader.GetInt32(0),
                                CreatedDate = DateTime.Now
                            });
                        }
                        reader.Close();
                        count = SaveNotifications(conn, notifications);
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Checks for firms whose balance exceeds the configured threshold.
        /// </summary>
        private int CheckAccountBalance(NotificationRuleInfo rule)
        {
            // A rule without a threshold uses 0. Since ABS(balance) >= 0 holds for every non-null
            // balance, every active row in the view then qualifies.
            var threshold = rule.ThresholdValue ?? 0;
            var count = 0;

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                // ABS applies the threshold to both signs: with 1000, balances of 1500 and -1500
                // qualify but 999 does not. Rows are inserted largest first. The 24-hour filter
                // looks for RelatedTable 'Bravatix_Firms', the value this method writes.
                using (var cmd = new SqlCommand(@"
SELECT f.ID, f.Definition, f.BalanceAmount
FROM vw_CariHesapList f
WHERE f.Status = 1
  AND ABS(f.BalanceAmount) >= @Threshold
  AND NOT EXISTS (
      SELECT 1 FROM Bravatix_Notifications n
      WHERE n.NotificationRuleId = @RuleId AND n.RelatedTable = 'Bravatix_Firms' AND n.RelatedRecordId = f.ID
        AND n.IsDeleted = 0 AND n.CreatedDate >= DATEADD(HOUR, -24, GETDATE())
  )
ORDER BY ABS(f.BalanceAmount) DESC", conn))
                {
                    cmd.Parameters.AddWithValue("@Threshold", threshold);
                    cmd.Parameters.AddWithValue("@RuleId", rule.ID);
                    cmd.CommandTimeout = 30;

                    using (var reader = cmd.ExecuteReader())
                    {
                        var notifications = new List<Notification>();
                        while (reader.Read())
                        {
                            var firmName = reader.IsDBNull(1) ? "" : reader.GetString(1);
                            var balance = reader.GetDecimal(2);

                            notifications.Add(new Notification
                            {
                                NotificationRuleId = rule.ID,
                                NotificationType = NotificationType.AccountBalanceWarning,
                                Title = WelroRex.Localization.LanguageManager.T("Notification.AccountBalanceTitle"),
                                Message = string.Format(WelroRex.Localization.LanguageManager.T("Notification.AccountBalanceMessage"), firmName, balance.ToString("N2")),
                                Severity = NotificationSeverity.Warning,
                                UserLogin = _userLogin,
                                RelatedTable = "Bravatix_Firms",
                                RelatedRecordId = reader.GetInt32(0),
                                CreatedDate = DateTime.Now
                            });
                        }
                        reader.Close();
                        count = SaveNotifications(conn, notifications);
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Invoice due-date check; currently creates no notifications.
        /// </summary>
        private int CheckInvoiceDueDate(NotificationRuleInfo rule)
        {
            // Always returns 0, so rules of this type never add to the pass total or trigger a
            // toast.
            return 0;
        }

        /// <summary>
        /// Checks for orders that are overdue (OrderDate older than X days and still open).
        /// </summary>
        private int CheckOrderDeliveryDate(NotificationRuleInfo rule)
        {
            // A rule without DaysBefore uses 3 days.
            var daysBefore = rule.DaysBefore ?? 3;
            var count = 0;

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                // Selects Status 1 orders dated at least DaysBefore days before now, to the clock
                // time. With 3, run on the 10th at 09:00, an order dated the 7th at 00:00
                // qualifies and one dated the 7th at 10:00 does not.
                using (var cmd = new SqlCommand(@"
SELECT o.ID, o.DocumentNumber, o.OrderDate
FROM Bravatix_Orders o
WHERE o.Status = 1
  AND o.OrderDate <= DATEADD(DAY, -@DaysBefore, GETDATE())
  AND NOT EXISTS (
      SELECT 1 FROM Bravatix_Notifications n
      WHERE n.NotificationRuleId = @RuleId AND n.RelatedTable = 'Bravatix_Orders' AND n.RelatedRecordId = o.ID
        AND n.IsDeleted = 0 AND n.CreatedDate >= DATEADD(HOUR, -24, GETDATE())
  )", conn))
                {
                    cmd.Parameters.AddWithValue("@DaysBefore", daysBefore);
                    cmd.Parameters.AddWithValue("@RuleId", rule.ID);
                    cmd.CommandTimeout = 30;

                    using (var reader = cmd.ExecuteReader())
                    {
                        var notifications = new List<Notification>();
                        while (reader.Read())
                        {
                            var documentNo = reader.IsDBNull(1) ? "" : reader.GetString(1);
                            var orderDate = reader.GetDateTime(2);

                            notifications.Add(new Notification
                            {
                                NotificationRuleId = rule.ID,
                                NotificationType = NotificationType.OrderDeliveryDate,
                                Title = WelroRex.Localization.LanguageManager.T("Notification.OrderDeliveryTitle"),
                                Message = string.Format(WelroRex.Localization.LanguageManager.T("Notification.OrderDeliveryMessage"), documentNo, orderDate.ToString("dd.MM.yyyy")),
                                Severity = NotificationSeverity.Warning,
                                UserLogin = _userLogin,
                                RelatedTable = "Bravatix_Orders",
                                RelatedRecordId = reader.GetInt32(0),
                                CreatedDate = DateTime.Now
                            });
                        }
                        reader.Close();
                        count = SaveNotifications(conn, notifications);
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Loads all active notification rules from the database.
        /// </summary>
        private List<NotificationRuleInfo> GetActiveRules()
        {
            // Inactive and soft-deleted rules are excluded, and the list is fully read before the
            // connection closes.
            var rules = new List<NotificationRuleInfo>();
            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(
                    "SELECT ID, RuleName, NotificationType, ThresholdValue, DaysBefore, TargetUserLogin, TargetRoleName FROM Bravatix_NotificationRules WHERE IsActive = 1 AND IsDeleted = 0", conn))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // NotificationType is cast from the stored integer without validation.
                            // Nullable columns become null so each check can apply its own
                            // default.
                            rules.Add(new NotificationRuleInfo
                            {
                                ID = reader.GetInt32(0),
                                RuleName = reader.GetString(1),
                                NotificationType = (NotificationType)reader.GetInt32(2),
                                ThresholdValue = reader.IsDBNull(3) ? (decimal?)null : reader.GetDecimal(3),
                                DaysBefore = reader.IsDBNull(4) ? (int?)null : reader.GetInt32(4),
                                TargetUserLogin = reader.IsDBNull(5) ? null : reader.GetString(5),
                                TargetRoleName = reader.IsDBNull(6) ? null : reader.GetString(6)
                            });
                        }
                    }
                }
            }
            return rules;
        }

        /// <summary>
        /// Checks whether a rule is targeted at the current user or their role.
        /// </summary>
        private bool IsRuleTargetedAtUser(NotificationRuleInfo rule)
        {
            // A rule with neither target applies to every login.
            if (string.IsNullOrEmpty(rule.TargetUserLogin) && string.IsNullOrEmpty(rule.TargetRoleName))
                return true; // targeted at all users

            // A user target takes precedence: when both targets are set, only the login is
            // compared, case-insensitively.
            if (!string.IsNullOrEmpty(rule.TargetUserLogin))
                return string.Equals(rule.TargetUserLogin, _userLogin, StringComparison.OrdinalIgnoreCase);

            if (!string.IsNullOrEmpty(rule.TargetRoleName))
            {
                // Check if user has the role
                var userRoles = GetUserRoles();
                // Roles are queried again for each role-targeted rule on every pass, and matched
                // case-insensitively.
                return userRoles.Contains(rule.TargetRoleName, StringComparer.OrdinalIgnoreCase);
            }

            return false;
        }

        /// <summary>
        /// Gets the list of role names assigned to the current user from the database.
        /// </summary>
        private List<string> GetUserRoles()
        {
            var roles = new List<string>();
            // Errors are swallowed and whatever was read is returned, possibly nothing. During a
            // database failure, role-targeted rules are therefore treated as not matching.
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand(@"
                        SELECT r.[Name]
                        FROM Bravatix_Roles r
                        JOIN Bravatix_UserRoles ur ON ur.RoleID = r.ID
                        JOIN Bravatix_Users u ON u.ID = ur.UserID
                        WHERE u.Username = @login", conn))
                    {
                        // The login is matched against Bravatix_Users.Username. A login with no
                        // user row gets no roles.
                        cmd.Parameters.AddWithValue("@login", _userLogin);
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                                roles.Add(reader.GetString(0));
                        }
                    }
                }
            }
            catch { }
            return roles;
        }

        /// <summary>
        /// Inserts notifications into the database.
        /// </summary>
        private int SaveNotifications(SqlConnection conn, List<Notification> notifications)
        {
            // An empty list returns 0 without touching the connection.
            if (notifications.Count == 0) return 0;

            // Runs one INSERT per row on the caller's open connection, with no transaction. If an
            // insert throws, earlier rows stay saved and the exception goes up to RunChecks.
            foreach (var notif in notifications)
            {
                // IsRead and IsDeleted start at 0. CreatedDate comes from the server's GETDATE(),
                // the same clock the 24-hour filters compare against.
                using (var cmd = new SqlCommand(@"
                    INSERT INTO Bravatix_Notifications (NotificationRuleId, NotificationType, Title, Message, Severity, IsRead, UserLogin, RelatedTable, RelatedRecordId, CreatedDate, IsDeleted)
                    VALUES (@RuleId, @Type, @Title, @Message, @Severity, 0, @UserLogin, @RelatedTable, @RelatedRecordId, GETDATE(), 0)", conn))
                {
                    // Null values are sent as DBNull, except Title, where null becomes an empty
                    // string.
                    cmd.Parameters.AddWithValue("@RuleId", (object)notif.NotificationRuleId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Type", (int)notif.NotificationType);
                    cmd.Parameters.AddWithValue("@Title", notif.Title ?? "");
                    cmd.Parameters.AddWithValue("@Message", (object)notif.Message ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Severity", (int)notif.Severity);
                    cmd.Parameters.AddWithValue("@UserLogin", (object)notif.UserLogin ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@RelatedTable", (object)notif.RelatedTable ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@RelatedRecordId", (object)notif.RelatedRecordId ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
            }
            // The list size equals the rows inserted, because a failed insert throws before this
            // line.
            return notifications.Count;
        }

        /// <summary>
        /// Later calls return at once because of the flag. Only the main timer is stopped and
        /// disposed, and the events keep their handlers.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _timer?.Stop();
            _timer?.Dispose();
        }

        /// <summary>
        /// Internal rule model.
        /// </summary>
        private class NotificationRuleInfo
        {
            public int ID { get; set; }
            public string RuleName { get; set; }
            public NotificationType NotificationType { get; set; }
            /// <summary>
            /// Read only by the balance check, where null becomes 0.
            /// </summary>
            public decimal? ThresholdValue { get; set; }
            /// <summary>
            /// Read by the cheque check, where null becomes 7, and by the order check, where null
            /// becomes 3.
            /// </summary>
            public int? DaysBefore { get; set; }
            /// <summary>
            /// When set, this decides targeting alone and TargetRoleName is not consulted.
            /// </summary>
            public string TargetUserLogin { get; set; }
            public string TargetRoleName { get; set; }
        }
    }
}

/*
 * Polls the database for pending approval requests the given user may approve and shows a toast
 * for those not yet announced. Start runs a first check after five seconds and then every sixty
 * through a Windows Forms timer. TriggerCheck schedules one extra check two seconds later. Each
 * check updates PendingCount and records announced IDs in a set kept for the service's lifetime.
 * Clicking a toast raises NotificationClicked with a request ID, and after Dispose later checks
 * and toasts return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;

namespace WelroRex.Services
{
    /// <summary>
    /// Kullanıcının onayını bekleyen talepleri (kendisine ya da rolüne gönderilen) belirli aralıklarla kontrol eder;
    /// yeni bir talep geldiğinde bildirim penceresi gösterir. Bildirime tıklanınca NotificationClicked(talepId) tetiklenir.
    /// </summary>
    public class ApprovalNotificationService : IDisposable
    {
        private readonly System.Windows.Forms.Timer _timer;
        private readonly Form _ownerForm;
        private readonly string _connectionString;
        private readonly string _userLogin;
        /// <summary>
        /// IDs already announced; entries are never removed, so each request is announced at most
        /// once per service instance.
        /// </summary>
        private readonly HashSet<int> _notifiedRequestIds = new HashSet<int>();
        private bool _disposed;

        /// <summary>Raised (with the request's ID) when the user clicks an approval notification.</summary>
        public event Action<int> NotificationClicked;

        /// <summary>Number of requests waiting for this user's decision at the last check.</summary>
        public int PendingCount { get; private set; }

        public ApprovalNotificationService(Form owner, string cs, string userLogin)
        {
            _ownerForm = owner;
            _connectionString = cs;
            _userLogin = userLogin;

            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = 60000; // 60 saniyede bir
            _timer.Tick += (s, e) => CheckPendingRequests();
        }

        public void Start()
        {
            // İlk kontrol açılıştan kısa süre sonra
            var startDelay = new System.Windows.Forms.Timer { Interval = 5000 };
            // One-shot timer: on its first tick it stops and disposes itself, then runs the check.
            startDelay.Tick += (s, e) =>
            {
                startDelay.Stop();
                startDelay.Dispose();
                CheckPendingRequests();
            };
            startDelay.Start();

            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Hemen kontrol (ör. yeni bir onay talebi gönderildiğinde). Kısa bir gecikmeyle (2 sn) çalışır.
        /// </summary>
        public void TriggerCheck()
        {
            if (_disposed) return;
            var delayTimer = new System.Windows.Forms.Timer { Interval = 2000 };
            delayTimer.Tick += (s, e) =>
            {
                delayTimer.Stop();
                delayTimer.Dispose();
                CheckPendingRequests();
            };
            delayTimer.Start();
        }

        /// <summary>
        /// Bekleyen talepleri okur; daha önce bildirilmemiş olanlar için bildirim gösterir.
        /// </summary>
        public void CheckPendingRequests()
        {
            if (_disposed || string.IsNullOrEmpty(_userLogin)) return;
            try
            {
                List<ApprovalRequest> newRequests;
                using (var context = new SuiteDbContext(_connectionString))
                {
                    // The status filter runs in the database. CanUserApprove is an ordinary method
                    // that takes the context, so it is applied in memory after the first ToList.
                    var pending = context.approvalRequests
                        .Where(r => r.Status == ApprovalStatus.Pending)
                        .OrderBy(r => r.ID)
                        .ToList()
                        .Where(r => ApprovalService.CanUserApprove(context, r, _userLogin))
                        .ToList();

                    // PendingCount covers every request the user can approve, including ones
                    // already announced.
                    PendingCount = pending.Count;
                    newRequests = pending.Where(r => !_notifiedRequestIds.Contains(r.ID)).ToList();
                }

                foreach (var request in newRequests)
                {
                    // IDs are marked before the toast is shown, so a request is not announced
                    // again even if showing its toast fails.
                    _notifiedRequestIds.Add(request.ID);
                }

                if (newRequests.Count == 0) return;

                // Requests are ordered by ID, so latest is the new request with the highest ID.
                // With several new requests the toast shows only their count, but a click still
                // passes this one.
                var latest = newRequests.Last();
                var title = WelroRex.Localization.LanguageManager.T("Approval.PendingNotificationTitle");
                var message = newRequests.Count == 1
                    ? string.Format(WelroRex.Localization.LanguageManager.T("Approval.PendingNotificationMessage"),
                        latest.DocumentNumber, latest.RequestedBy)
                    : string.Format(WelroRex.Localization.LanguageManager.T("Approval.PendingNotificationMany"), newRequests.Count);

                Action show = () => ShowToast(latest.ID, title, message);
                // The toast is shown on the owner form's thread when the check runs on another
                // thread.
                if (_ownerForm != null && _ownerForm.InvokeRequired)
                    _ownerForm.BeginInvoke(show);
                else
                    show();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the timer keeps running and the next tick
                // tries again.
                WelroRex.Helpers.AppLogger.Error("ApprovalNotificationService.CheckPendingRequests", ex);
            }
        }

        private void ShowToast(int requestId, string title, string message)
        {
            if (_disposed) return;
            var toast = new NotificationToastForm(title, message, NotificationSeverity.Warning);
            toast.ToastClicked += () => NotificationClicked?.Invoke(requestId);
            toast.Show();
        }

        public void Dispose()
        {
            // Repeated calls are ignored. A start or trigger delay timer that is still pending
            // will fire, but the check it runs sees _disposed and returns.
            if (_disposed) return;
            _disposed = true;
            _timer?.Stop();
            _timer?.Dispose();
        }
    }
}

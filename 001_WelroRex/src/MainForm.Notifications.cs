/*
 * Extends the main MDI window with helpers that open child forms and dialogs, plus the background
 * pieces that feed its notification UI. List forms are opened once per type, or once per voucher
 * type for stock vouchers, with the child's Tag kept so it can be rebuilt and matched later.
 * ReopenMdiChildren closes every child and recreates each one from its type and Tag. Two
 * notification services are started with the connection string and active user; their events open
 * forms, show toasts and rewrite the notification-center menu caption. A thread-pool timer sends a
 * session heartbeat every three minutes until the form closes.
 */
using DevExpress.XtraBars.Navigation;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils;
using DevExpress.XtraReports.UI;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Forms;
using WelroRex.Forms.Settings;
using WelroRex.Helpers;
using WelroRex.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Management;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Label = DevExpress.XtraEditors.LabelControl;
using Cursors = System.Windows.Forms.Cursors;
using Application = System.Windows.Forms.Application;
using Type = System.Type;
using Path = System.IO.Path;
using DialogResult = System.Windows.Forms.DialogResult;
using ColorTranslator = System.Drawing.ColorTranslator;
using CheckBox = DevExpress.XtraEditors.CheckEdit;
using Size = System.Drawing.Size;
using HorzAlignment = DevExpress.Utils.HorzAlignment;

namespace WelroRex
{
    public partial class MainForm : DevExpress.XtraEditors.XtraForm

    {
        #region — Başlat Menüsü ×

        void ReopenMdiChildren()
        {
            // Type and Tag are copied before any child is closed, because closing a child removes
            // it from MdiChildren and the array can no longer be walked afterwards.
            var children = new System.Collections.Generic.List<(System.Type TypeUI, object Tag)>();
            foreach (System.Windows.Forms.Form child in MdiChildren)
                children.Add((child.GetType(), child.Tag));

            // Walks backwards by index because MdiChildren is read again on each pass and shrinks
            // as children close.
            for (int i = MdiChildren.Length - 1; i >= 0; i--)
                MdiChildren[i].Close();

            foreach (var (type, tag) in children)
            {
                try
                {
                    System.Windows.Forms.Form frm;
                    if (tag != null)
                    {
                        // Looks for a constructor whose single parameter is exactly the tag's
                        // runtime type. For example, a child tagged with a StockVoucherType is
                        // rebuilt through a constructor taking that type if one exists; otherwise
                        // the parameterless constructor is used.
                        var ctor = type.GetConstructor(new[] { tag.GetType() });
                        frm = ctor != null
                            ? (System.Windows.Forms.Form)ctor.Invoke(new[] { tag })
                            : (System.Windows.Forms.Form)System.Activator.CreateInstance(type);
                    }
                    else
                    {
                        frm = (System.Windows.Forms.Form)System.Activator.CreateInstance(type);
                    }
                    // The Tag is restored so lookups that match on Tag, such as
                    // OpenStokFisListForm, still recognise the rebuilt form.
                    frm.Tag = tag;
                    frm.MdiParent = this;
                    frm.WindowState = System.Windows.Forms.FormWindowState.Maximized;
                    frm.Show();
                }
                catch { }
            }
        }
        /// <summary>
        /// The owner is the active MDI child, or this form when no child is active, so CenterParent
        /// centers the modal dialog over whatever the user is looking at.
        /// </summary>
        void ShowDialogOnActive(System.Windows.Forms.Form dialog)
        {
            var parent = ActiveMdiChild ?? (System.Windows.Forms.Form)this;
            dialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            dialog.ShowDialog(parent);
        }

        void OpenAccountSlipProcessForm(AccountSlipType type)
        {
            var frm = new AccountSlipProcessForm(0, type);
            frm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ShowDialogOnActive(frm);
        }

        /// <summary>
        /// Stock voucher lists are single-instance per voucher type. An open StokFisListForm is
        /// reused only when its Tag holds the same type; a list for another type gets its own
        /// window.
        /// </summary>
        void OpenStokFisListForm(Core.Entities.StockVoucherType fisTuru)
        {
            // Zaten açık mı kontrol et
            foreach (Form f in Application.OpenForms)
                if (f is StokFisListForm frm)
                {
                    var tag = frm.Tag;
                    if (tag is Core.Entities.StockVoucherType tagTuru && tagTuru == fisTuru)
                    {
                        f.Activate();
                        return;
                    }
                }

            StokFisListForm yeni = new StokFisListForm(fisTuru);
            // The Tag must be set here, because the loop above matches on it and ReopenMdiChildren
            // passes it back to the constructor.
            yeni.Tag = fisTuru;
            yeni.MdiParent = this;
            yeni.WindowState = FormWindowState.Maximized;
            yeni.Show();
        }
        void OpenBankaFisListForm()
        {
            // 🔍 Zaten açık mı?
            foreach (Form frm in Application.OpenForms)
            {
                // Compares the exact runtime type, so only a BankaFisListForm itself is reused,
                // not a subclass.
                if (frm.GetType() == typeof(BankaFisListForm))
                {
                    frm.Activate();
                    return;
                }
            }

            // ➕ Yeni form
            var yeni = new BankaFisListForm();
            yeni.MdiParent = this;
            yeni.WindowState = FormWindowState.Maximized;
            yeni.Show();
        }
        #endregion
        #region — Onay bildirimleri ×

        void StartApprovalNotifications()
        {
            try
            {
                _approvalNotificationService = new WelroRex.Services.ApprovalNotificationService(
                    this, ConnectionString, ActiveUserLogin);
                // The clicked request id is not used; any click opens the approval list, or brings
                // it to the front if it is already open.
                _approvalNotificationService.NotificationClicked += (requestId) =>
                {
                    // Onay listesini ac
                    OpenMdiForm<WelroRex.Forms.Approval.ApprovalRequestListForm>();
                };
                _approvalNotificationService.Start();
                // Published only after Start returns. If construction or Start throws, the error
                // is logged and this property keeps its previous value.
                ApprovalNotificationServiceInstance = _approvalNotificationService;
            }
            catch (Exception ex)
            {
                WelroRex.Helpers.AppLogger.Error("MainForm.StartApprovalNotifications", ex);
            }
        }

        #endregion

        #region — Bildirim merkezi ×

        void StartNotificationService()
        {
            try
            {
                _notificationService = new WelroRex.Services.NotificationService(
                    this, ConnectionString, ActiveUserLogin, ActiveCompanyId);
                // Handlers are attached before Start, so any event raised once the service runs
                // already has a subscriber.
                _notificationService.UnreadCountChanged += (count) => UpdateNotificationBadge(count);
                _notificationService.ToastRequested += (title, message, severity) =>
                {
                    // Each toast request creates a separate toast window, and clicking any of them
                    // opens the notification center dialog.
                    var toast = new WelroRex.Services.NotificationToastForm(title, message, severity);
                    toast.ToastClicked += () => OpenNotificationCenter();
                    toast.Show();
                };
                _notificationService.Start();
                NotificationServiceInstance = _notificationService;
            }
            catch (Exception ex)
            {
                WelroRex.Helpers.AppLogger.Error("MainForm.StartNotificationService", ex);
            }
        }

        void UpdateNotificationBadge(int count)
        {
            // Does nothing until the menu element exists. A count of 5 shows the localized label
            // followed by " (5)"; zero or a negative count shows the plain label.
            if (_aceBildirimMerkezi == null) return;
            if (count > 0)
                _aceBildirimMerkezi.Text = string.Format("{0} ({1})",
                    WelroRex.Localization.LanguageManager.T("Menu.NotificationCenter"), count);
            else
                _aceBildirimMerkezi.Text = WelroRex.Localization.LanguageManager.T("Menu.NotificationCenter");
        }

        void OpenNotificationCenter()
        {
            var frm = new WelroRex.Forms.Notification.NotificationCenterForm();
            // Changes made in the center trigger an unread recount, which raises
            // UnreadCountChanged and updates the badge. The null-conditional call covers the case
            // where the service failed to start.
            frm.NotificationsChanged += () => _notificationService?.RefreshUnreadCount();
            ShowDialogOnActive(frm);
        }

        /// <summary>
        /// Reuses any open form of exactly type T; otherwise T's parameterless constructor creates
        /// a maximized MDI child.
        /// </summary>
        void OpenMdiForm<T>() where T : Form, new()
        {
            foreach (Form f in Application.OpenForms)
                if (f.GetType() == typeof(T)) { f.Activate(); return; }
            var frm = new T();
            frm.MdiParent = this;
            frm.WindowState = FormWindowState.Maximized;
            frm.Show();
        }

        #endregion

        #region — Heartbeat ×

        void StartHeartbeatTimer()
        {
            // The first tick comes three minutes after start and then every three minutes on a
            // thread-pool thread. Exceptions are swallowed so a failed heartbeat does not end the
            // callback.
            _heartbeatTimer = new System.Threading.Timer(_ =>
            {
                try { WelroRex.Licensing.SessionManager.SendHeartbeat(ConnectionString); }
                catch { }
            }, null, TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(3));

            // Form kapanirken timer'i dispose et
            FormClosed += (s, e) => { _heartbeatTimer?.Dispose(); _heartbeatTimer = null; };
        }

        #endregion
    }
}

/*
 * Shows the active company's outgoing and incoming e-document records in two DevExpress grids and
 * lets the user act on them. LoadData reads up to 1000 of the newest rows per table for
 * MainForm.ActiveCompanyId, binds them to the grids, and then calls ConfigureGridViews to set
 * captions, formats, hidden columns and event handlers. Every action that changes the database
 * ends by calling LoadData again. Outbox rows can be requeued by rewriting their Status and
 * NextRetryDate. Inbox invoices can get an accept or reject response sent through a provider
 * client, with each outcome written back to its row. Double-clicking a row that has a UUID opens
 * the provider's HTML view of that document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Integrations.EDoc;
using WelroRex.Localization;

namespace WelroRex
{
    /// <summary>
    /// E-doküman giden/gelen kayıtlarını izlemek ve giden başarısız kayıtlar için manuel tekrar göndermek için form.
    /// </summary>
    public class EDocumentMonitorForm : XtraForm
    {
        /// <summary>
        /// InitializeComponent must run first so the buttons and grids exist before the Load
        /// handler localizes them and loads data.
        /// </summary>
        public EDocumentMonitorForm()
        {
            InitializeComponent();
            Load += EDocumentMonitorForm_Load;
        }

        private void EDocumentMonitorForm_Load(object sender, EventArgs e)
        {
            // Localization runs once, before the first load, so the DoubleClick handlers it
            // attaches are added only once. The grid handlers in ConfigureGridViews are reattached
            // on every load.
            ApplyLocalization();
            LoadData();
        }

        /// <summary>
        /// Replaces the designer's fixed texts with LanguageManager lookups. It also turns on inbox
        /// multi-select and wires both DoubleClick handlers. It is only called from the Load
        /// handler, so each handler is subscribed once.
        /// </summary>
        private void ApplyLocalization()
        {
            Text = LanguageManager.T("Form.EDocument.MonitorTitle");
            btnRefresh.Text = LanguageManager.T("Common.Refresh");
            btnRetrySelected.Text = LanguageManager.T("Form.EDocument.RetrySelected");
            btnSendSampleData.Text = LanguageManager.T("Form.EDocument.SendSampleData");
            btnAcceptInvoice.Text = LanguageManager.T("Form.EDocument.AcceptInvoice");
            btnRejectInvoice.Text = LanguageManager.T("Form.EDocument.RejectInvoice");
            tabOutbox.Text = LanguageManager.T("Form.EDocument.OutboxTab");
            tabInbox.Text = LanguageManager.T("Form.EDocument.InboxTab");

            // The designer does not set multi-select for viewInbox, so it is enabled here. This
            // lets accept and reject act on several selected rows at once.
            viewInbox.OptionsSelection.MultiSelect = true;
            viewInbox.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;

            viewOutbox.DoubleClick += ViewOutbox_DoubleClick;
            viewInbox.DoubleClick += ViewInbox_DoubleClick;
        }

        /// <summary>
        /// Only the focused row is used. Rows without a DocumentUuid are ignored because the
        /// provider view call is keyed by document type and UUID.
        /// </summary>
        private async void ViewOutbox_DoubleClick(object sender, EventArgs e)
        {
            var row = viewOutbox.GetFocusedRow() as EDocumentOutbox;
            if (row == null || string.IsNullOrWhiteSpace(row.DocumentUuid))
                return;
            await ViewDocumentAsync(row.DocumentType, row.DocumentUuid);
        }

        /// <summary>
        /// Works like the outbox handler but reads an EDocumentInbox row.
        /// </summary>
        private async void ViewInbox_DoubleClick(object sender, EventArgs e)
        {
            var row = viewInbox.GetFocusedRow() as EDocumentInbox;
            if (row == null || string.IsNullOrWhiteSpace(row.DocumentUuid))
                return;
            await ViewDocumentAsync(row.DocumentType, row.DocumentUuid);
        }

        /// <summary>
        /// Builds a provider client for the active company, asks it for an HTML rendering, and
        /// opens the returned file with the shell. Provider failures and any exception end in an
        /// error box, so nothing propagates to the async void callers.
        /// </summary>
        private async System.Threading.Tasks.Task ViewDocumentAsync(string documentType, string uuid)
        {
            try
            {
                // The view call exists only on IEDocumentProviderClientExtended. A factory result
                // that does not implement it, or a null result, leaves client null and produces
                // the not-supported warning.
                var client = EDocumentProviderClientFactory.Create(MainForm.ConnectionString, MainForm.ActiveCompanyId) as IEDocumentProviderClientExtended;
                if (client == null)
                {
                    BravatixMessageBox.ShowWarning(LanguageManager.T("Form.EDocument.ViewNotSupported"), LanguageManager.T("MsgTitle.Warning"));
                    return;
                }
                
                // The request cannot be cancelled from the form. Awaiting it keeps the UI thread
                // free while it runs.
                var result = await client.GetDocumentViewAsync(documentType, uuid, "HTML", System.Threading.CancellationToken.None);
                if (result.IsSuccess && !string.IsNullOrWhiteSpace(result.FilePath))
                {
                    // UseShellExecute lets the file path open in the application associated with
                    // its type, rather than being run as an executable.
                    System.Diagnostics.Process.Start(new ProcessStartInfo(result.FilePath) { UseShellExecute = true });
                }
                else
                {
                    // A null ErrorMessage becomes an empty string so the format placeholder still
                    // receives a value.
                    BravatixMessageBox.ShowError(string.Format(LanguageManager.T("Form.EDocument.ViewFailed"), result.ErrorMessage ?? ""), LanguageManager.T("MsgTitle.Error"));
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(ex.Message, LanguageManager.T("MsgTitle.Error"));
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// Requeues the selected outbox rows. After a confirmation showing the selected count, it
        /// re-reads those rows by ID in a tracked context and marks eligible ones RETRY. It saves
        /// once and reports the queued and skipped counts. No sending happens here; only the queue
        /// fields are written.
        /// </summary>
        private void btnRetrySelected_Click(object sender, EventArgs e)
        {
            var selectedIds = GetSelectedOutboxIds();
            // An empty selection stops before the confirmation and before any database work.
            if (selectedIds.Count == 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.EDocument.SelectAtLeastOneRecord"), LanguageManager.T("MsgTitle.Warning"));
                return;
            }

            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.EDocument.RetryConfirm"), selectedIds.Count), LanguageManager.T("MsgTitle.Confirm")))
                return;

            try
            {
                // Only these statuses may be moved to RETRY, compared case-insensitively. Any
                // other status, including null or empty, is skipped. Example: selecting rows in
                // FINAL_FAILED, SENT and FINAL_SUCCEED updates two and skips one.
                var retryableStatuses = new[] { "FINAL_FAILED", "RETRY", "PROCESSING", "SENT", "STATUS_PENDING" };
                // A single timestamp gives every updated row the same NextRetryDate and
                // UpdateDate.
                var now = DateTime.Now;
                var updatedCount = 0;
                var skippedCount = 0;

                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Rows are read fresh rather than taken from the grid, because the grid
                    // objects were loaded untracked and may be stale. IDs that no longer exist are
                    // dropped silently and count as neither updated nor skipped.
                    var rows = context.eDocumentOutbox
                        .Where(x => selectedIds.Contains(x.ID))
                        .ToList();

                    foreach (var row in rows)
                    {
                        // Finished rows are checked before the status list, so a succeeded record
                        // is never requeued.
                        if (string.Equals(row.Status, "FINAL_SUCCEED", StringComparison.OrdinalIgnoreCase))
                        {
                            skippedCount++;
                            continue;
                        }

                        if (!retryableStatuses.Contains(row.Status, StringComparer.OrdinalIgnoreCase))
                        {
                            skippedCount++;
                            continue;
                        }

                        // NextRetryDate is set to the moment of the click, not to a later time.
                        row.Status = "RETRY";
                        row.NextRetryDate = now;
                        row.UpdateDate = now;
                        updatedCount++;
                    }

                    // One SaveChanges writes all updates together. If nothing was marked, it has
                    // nothing to write.
                    context.SaveChanges();
                }

                // When every row was skipped, the user gets a warning under the info title and the
                // grid is not reloaded.
                if (updatedCount == 0)
                {
                    BravatixMessageBox.ShowWarning(LanguageManager.T("Form.EDocument.RecordsNotEligibleForRetry"), LanguageManager.T("MsgTitle.Info"));
                    return;
                }

                // The skipped line is appended only when skippedCount is above zero. For example,
                // 3 queued and 1 skipped gives a two-line message.
                BravatixMessageBox.ShowSuccess(string.Format(LanguageManager.T("Form.EDocument.RetryQueued"), updatedCount) +
                    (skippedCount > 0 ? "\n" + string.Format(LanguageManager.T("Form.EDocument.RetrySkipped"), skippedCount) : string.Empty), LanguageManager.T("MsgTitle.Success"));

                // Reloading shows the new RETRY status and its amber row color.
                LoadData();
            }
            catch (Exception ex)
            {
                // Exceptions from the query or from SaveChanges land here. Because EF saves all
                // changes in one transaction, a failed save leaves none of the rows changed.
                BravatixMessageBox.ShowError(string.Format(LanguageManager.T("Form.EDocument.RetryError"), ex.Message), LanguageManager.T("MsgTitle.Error"));
            }
        }

        /// <summary>
        /// Sends a sample invoice through a concrete REST provider client built directly from the
        /// newest active provider setting, not through the factory used elsewhere. The button is
        /// disabled for the whole call so a second click cannot start a parallel send.
        /// </summary>
        private async void btnSendSampleData_Click(object sender, EventArgs e)
        {
            if (!BravatixMessageBox.AskQuestion(LanguageManager.T("Form.EDocument.SampleDataConfirm"), LanguageManager.T("MsgTitle.Confirm")))
                return;

            btnSendSampleData.Enabled = false;
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The setting is only read and handed to the client, hence AsNoTracking.
                    // Without an active company, the active settings of every company are
                    // candidates.
                    var query = context.eDocumentProviderSettings.AsNoTracking().Where(x => x.IsActive);
                    if (MainForm.ActiveCompanyId.HasValue)
                        query = query.Where(x => x.CompanyId == MainForm.ActiveCompanyId.Value);

                    // When several settings match, the most recently updated one is used.
                    var setting = query.OrderByDescending(x => x.UpdateDate).FirstOrDefault();
                    if (setting == null)
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Form.EDocument.ProviderSettingNotFound"), LanguageManager.T("MsgTitle.Warning"));
                        // Returning inside the try still runs the finally block, so the button is
                        // re-enabled.
                        return;
                    }

                    // The using block disposes the client after the awaited send completes or
                    // throws.
                    using (var client = new IzibizRestEDocumentProviderClient(MainForm.ConnectionString, setting))
                    {
                        var result = await client.SendSampleInvoiceAsync(System.Threading.CancellationToken.None);
                        if (result.IsSuccess)
                        {
                            // The provider's transaction id from the result is shown in the
                            // success message.
                            BravatixMessageBox.ShowSuccess(string.Format(LanguageManager.T("Form.EDocument.SampleDataSuccess"), result.ProviderTxnId), LanguageManager.T("MsgTitle.Success"));
                        }
                        else
                        {
                            BravatixMessageBox.ShowError(string.Format(LanguageManager.T("Form.EDocument.SampleDataFailed"), result.ErrorMessage), LanguageManager.T("MsgTitle.Error"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(string.Format(LanguageManager.T("Form.EDocument.SampleSendError"), ex.Message), LanguageManager.T("MsgTitle.Error"));
            }
            finally
            {
                // Runs on success, failure, exception and early return alike.
                btnSendSampleData.Enabled = true;
            }
        }

        /// <summary>
        /// Reads both tables for the active company, newest ID first and capped at 1000 rows each,
        /// and binds them to the grids. Column setup runs after binding because ConfigureGridViews
        /// looks columns up by field name and skips any that are absent.
        /// </summary>
        private void LoadData()
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The same company value filters both tables.
                    var companyId = MainForm.ActiveCompanyId;

                    // These rows are display-only, so AsNoTracking is used. The retry and response
                    // handlers make their edits through their own contexts.
                    var outbox = context.eDocumentOutbox
                        .AsNoTracking()
                        .Where(x => x.CompanyId == companyId)
                        .OrderByDescending(x => x.ID)
                        .Take(1000)
                        .ToList();

                    var inbox = context.eDocumentInbox
                        .AsNoTracking()
                        .Where(x => x.CompanyId == companyId)
                        .OrderByDescending(x => x.ID)
                        .Take(1000)
                        .ToList();

                    // ToList has already materialized both lists, so the grids do not depend on
                    // the context that is disposed at the end of this block.
                    gridOutbox.DataSource = outbox;
                    gridInbox.DataSource = inbox;
                }

                // Runs after every load so column setup follows each rebinding.
                ConfigureGridViews();
            }
            catch (Exception ex)
            {
                // A failed load leaves the previous grid contents in place and shows the error
                // text.
                BravatixMessageBox.ShowError(string.Format(LanguageManager.T("Form.EDocument.LoadError"), ex.Message), LanguageManager.T("MsgTitle.Error"));
            }
        }

        /// <summary>
        /// Sets captions, display formats, visibility and event handlers on both views. Each column
        /// is checked for null first, so a property missing from the bound type is skipped instead
        /// of throwing. Handlers are detached before being attached because this runs after every
        /// LoadData.
        /// </summary>
        private void ConfigureGridViews()
        {
            viewOutbox.OptionsSelection.MultiSelect = true;
            viewOutbox.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
            // With auto width off, columns keep their own widths and the grid can scroll
            // horizontally instead of squeezing every column into the view.
            viewOutbox.OptionsView.ColumnAutoWidth = false;

            // Sütun başlıkları ve görünürlük
            if (viewOutbox.Columns["ID"] != null)
            {
                // ID is forced to the first visible position.
                viewOutbox.Columns["ID"].Caption = "ID";
                viewOutbox.Columns["ID"].VisibleIndex = 0;
            }
            if (viewOutbox.Columns["DocumentType"] != null)
            {
                viewOutbox.Columns["DocumentType"].Caption = LanguageManager.T("Entity.EDocument.DocumentType");
            }
            if (viewOutbox.Columns["DocumentUuid"] != null)
            {
                viewOutbox.Columns["DocumentUuid"].Caption = "UUID";
            }
            if (viewOutbox.Columns["DocumentId"] != null)
            {
                viewOutbox.Columns["DocumentId"].Caption = LanguageManager.T("Entity.EDocument.DocumentNo");
            }
            if (viewOutbox.Columns["Status"] != null)
            {
                viewOutbox.Columns["Status"].Caption = LanguageManager.T("Common.Status");
            }
            if (viewOutbox.Columns["ErrorCode"] != null)
            {
                // This caption and the error-message caption are fixed text, not LanguageManager
                // keys, so they do not change with the language.
                viewOutbox.Columns["ErrorCode"].Caption = "Hata Kodu";
            }
            if (viewOutbox.Columns["CreateDate"] != null)
            {
                viewOutbox.Columns["CreateDate"].Caption = LanguageManager.T("Common.CreateDate");
                viewOutbox.Columns["CreateDate"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                // Shown as day.month.four-digit year followed by 24-hour hours and minutes.
                viewOutbox.Columns["CreateDate"].DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
            }
            if (viewOutbox.Columns["UpdateDate"] != null)
            {
                viewOutbox.Columns["UpdateDate"].Caption = LanguageManager.T("Common.UpdateDate");
                viewOutbox.Columns["UpdateDate"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                viewOutbox.Columns["UpdateDate"].DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
            }
            if (viewOutbox.Columns["LastError"] != null)
            {
                viewOutbox.Columns["LastError"].Caption = "Hata Mesajı";
                // Error text gets a 400-pixel width so long messages are readable.
                viewOutbox.Columns["LastError"].Width = 400;
            }
            // Gereksiz kolonları gizle
            if (viewOutbox.Columns["SourceDocumentId"] != null)
                viewOutbox.Columns["SourceDocumentId"].Visible = false;
            // Hidden columns are still bound. Code that reads the row objects, such as the retry
            // and row-color logic, still sees these fields.
            if (viewOutbox.Columns["Direction"] != null)
                viewOutbox.Columns["Direction"].Visible = false;
            if (viewOutbox.Columns["NextRetryDate"] != null)
                viewOutbox.Columns["NextRetryDate"].Visible = false;
            if (viewOutbox.Columns["LastAttemptDate"] != null)
                viewOutbox.Columns["LastAttemptDate"].Visible = false;
            if (viewOutbox.Columns["ClientTxnId"] != null)
                viewOutbox.Columns["ClientTxnId"].Visible = false;

            // The inbox view keeps the multi-select set in ApplyLocalization; only auto width is
            // changed here.
            viewInbox.OptionsView.ColumnAutoWidth = false;

            // Sütun başlıkları ve görünürlük
            if (viewInbox.Columns["ID"] != null)
            {
                viewInbox.Columns["ID"].Caption = "ID";
                viewInbox.Columns["ID"].VisibleIndex = 0;
            }
            if (viewInbox.Columns["DocumentType"] != null)
            {
                viewInbox.Columns["DocumentType"].Caption = LanguageManager.T("Entity.EDocument.DocumentType");
            }
            if (viewInbox.Columns["DocumentUuid"] != null)
            {
                viewInbox.Columns["DocumentUuid"].Caption = "UUID";
            }
            if (viewInbox.Columns["DocumentId"] != null)
            {
                viewInbox.Columns["DocumentId"].Caption = LanguageManager.T("Entity.EDocument.DocumentNo");
            }
            if (viewInbox.Columns["SenderVkn"] != null)
            {
                viewInbox.Columns["SenderVkn"].Caption = LanguageManager.T("Entity.EDocument.SenderVkn");
            }
            if (viewInbox.Columns["ReceiverVkn"] != null)
            {
                viewInbox.Columns["ReceiverVkn"].Caption = LanguageManager.T("Entity.EDocument.ReceiverVkn");
            }
            if (viewInbox.Columns["IssueDate"] != null)
            {
                viewInbox.Columns["IssueDate"].Caption = LanguageManager.T("Entity.EDocument.IssueDate");
                viewInbox.Columns["IssueDate"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                // Issue dates show the date part only.
                viewInbox.Columns["IssueDate"].DisplayFormat.FormatString = "dd.MM.yyyy";
            }
            if (viewInbox.Columns["ReadMarkStatus"] != null)
            {
                viewInbox.Columns["ReadMarkStatus"].Caption = LanguageManager.T("Entity.EDocument.ReadMarkStatus");
            }
            if (viewInbox.Columns["ProfileId"] != null)
            {
                viewInbox.Columns["ProfileId"].Caption = LanguageManager.T("Entity.EDocument.ProfileId");
            }
            if (viewInbox.Columns["ResponseStatus"] != null)
            {
                viewInbox.Columns["ResponseStatus"].Caption = LanguageManager.T("Entity.EDocument.ResponseStatus");
            }
            if (viewInbox.Columns["SenderTitle"] != null)
            {
                viewInbox.Columns["SenderTitle"].Caption = LanguageManager.T("Entity.EDocument.SenderTitle");
            }
            if (viewInbox.Columns["TotalAmount"] != null)
            {
                viewInbox.Columns["TotalAmount"].Caption = LanguageManager.T("Entity.EDocument.TotalAmount");
                viewInbox.Columns["TotalAmount"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                // N2 shows two decimals with group separators in the current culture; for example,
                // 1234.5 shows as 1,234.50 under en-US.
                viewInbox.Columns["TotalAmount"].DisplayFormat.FormatString = "N2";
            }
            if (viewInbox.Columns["ResponseDeadline"] != null)
            {
                viewInbox.Columns["ResponseDeadline"].Caption = LanguageManager.T("Entity.EDocument.ResponseDeadline");
                viewInbox.Columns["ResponseDeadline"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                viewInbox.Columns["ResponseDeadline"].DisplayFormat.FormatString = "dd.MM.yyyy";
            }
            // Gereksiz kolonları gizle
            if (viewInbox.Columns["HeaderJson"] != null)
                viewInbox.Columns["HeaderJson"].Visible = false;
            // Raw payload, path, currency, response date and error fields are hidden from the
            // inbox list.
            if (viewInbox.Columns["ContentPath"] != null)
                viewInbox.Columns["ContentPath"].Visible = false;
            if (viewInbox.Columns["CurrencyCode"] != null)
                viewInbox.Columns["CurrencyCode"].Visible = false;
            if (viewInbox.Columns["ResponseDate"] != null)
                viewInbox.Columns["ResponseDate"].Visible = false;
            if (viewInbox.Columns["LastError"] != null)
                viewInbox.Columns["LastError"].Visible = false;
            if (viewInbox.Columns["CreateDate"] != null)
            {
                // For inbox rows, CreateDate is labelled as the received date.
                viewInbox.Columns["CreateDate"].Caption = LanguageManager.T("Entity.EDocument.ReceivedDate");
                viewInbox.Columns["CreateDate"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                viewInbox.Columns["CreateDate"].DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
            }
            if (viewInbox.Columns["UpdateDate"] != null)
            {
                viewInbox.Columns["UpdateDate"].Caption = LanguageManager.T("Common.UpdateDate");
                viewInbox.Columns["UpdateDate"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                viewInbox.Columns["UpdateDate"].DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
            }

            // Renklendirme
            viewOutbox.RowStyle -= ViewOutbox_RowStyle;
            // Together with the preceding detach, this keeps exactly one RowStyle subscription.
            // Without the detach, each refresh would add another handler.
            viewOutbox.RowStyle += ViewOutbox_RowStyle;

            // Durum kolonu Custom Display Text
            viewOutbox.CustomColumnDisplayText -= ViewOutbox_CustomColumnDisplayText;
            // Same detach-then-attach pattern, for display-text translation.
            viewOutbox.CustomColumnDisplayText += ViewOutbox_CustomColumnDisplayText;

            // Runs after captions are set, so widths fit the localized headers and the newly bound
            // data.
            viewOutbox.BestFitColumns();

            // Inbox Custom Column Display Text
            viewInbox.CustomColumnDisplayText -= ViewInbox_CustomColumnDisplayText;
            // Also reattached on every load, for the same reason as the outbox handlers.
            viewInbox.CustomColumnDisplayText += ViewInbox_CustomColumnDisplayText;

            viewInbox.BestFitColumns();
        }

        /// <summary>
        /// Replaces raw Status and DocumentType codes with localized text. The key is built from
        /// the trimmed, upper-cased code; for example, " retry " looks up
        /// Entity.EDocument.Status.RETRY. Empty values, and codes without a translation, keep
        /// showing the raw value.
        /// </summary>
        private void ViewOutbox_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column.FieldName == "Status")
            {
                var status = e.Value as string;
                if (!string.IsNullOrWhiteSpace(status))
                {
                    var resourceKey = "Entity.EDocument.Status." + status.Trim().ToUpperInvariant();
                    var localized = LanguageManager.T(resourceKey);
                    // A result equal to the key is how a missing translation is detected here.
                    // Only a different string replaces the display text.
                    if (localized != resourceKey)
                    {
                        e.DisplayText = localized;
                    }
                }
            }
            else if (e.Column.FieldName == "DocumentType")
            {
                var docType = e.Value as string;
                if (!string.IsNullOrWhiteSpace(docType))
                {
                    var resourceKey = "Entity.EDocument.DocumentType." + docType.Trim().ToUpperInvariant();
                    var localized = LanguageManager.T(resourceKey);
                    if (localized != resourceKey)
                    {
                        e.DisplayText = localized;
                    }
                }
            }
        }

        /// <summary>
        /// The inbox translates only DocumentType, using the same key pattern and fallback as the
        /// outbox.
        /// </summary>
        private void ViewInbox_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column.FieldName == "DocumentType")
            {
                var docType = e.Value as string;
                if (!string.IsNullOrWhiteSpace(docType))
                {
                    var resourceKey = "Entity.EDocument.DocumentType." + docType.Trim().ToUpperInvariant();
                    var localized = LanguageManager.T(resourceKey);
                    if (localized != resourceKey)
                    {
                        e.DisplayText = localized;
                    }
                }
            }
        }

        /// <summary>
        /// Colors outbox rows by state: green when IntTxnId is set or the status is FINAL_SUCCEED
        /// or SUCCEED, red for FINAL_FAILED, amber for RETRY. Other rows keep the default color.
        /// The IntTxnId test comes first, so a row with an IntTxnId is green even when its status
        /// is FINAL_FAILED.
        /// </summary>
        private void ViewOutbox_RowStyle(object sender, RowStyleEventArgs e)
        {
            var view = sender as GridView;
            // Negative handles belong to group and filter rows, which have no entity behind them.
            if (view == null || e.RowHandle < 0)
                return;

            var row = view.GetRow(e.RowHandle) as EDocumentOutbox;
            if (row == null)
                return;

            // A null status becomes empty, and the rest is trimmed and upper-cased so that "
            // final_failed " still matches.
            var status = (row.Status ?? string.Empty).Trim().ToUpperInvariant();
            if (!string.IsNullOrWhiteSpace(row.IntTxnId) || status == "FINAL_SUCCEED" || status == "SUCCEED")
            {
                e.Appearance.ForeColor = Color.FromArgb(0, 128, 0);
            }
            else if (status == "FINAL_FAILED")
            {
                e.Appearance.ForeColor = Color.FromArgb(200, 0, 0);
            }
            else if (status == "RETRY")
            {
                e.Appearance.ForeColor = Color.FromArgb(200, 140, 0);
            }
        }

        /// <summary>
        /// Collects the IDs of the selected outbox entities, skipping negative handles and
        /// duplicates. An empty list means nothing usable is selected.
        /// </summary>
        private List<int> GetSelectedOutboxIds()
        {
            var result = new List<int>();
            foreach (var handle in viewOutbox.GetSelectedRows())
            {
                if (handle < 0) continue;
                var row = viewOutbox.GetRow(handle) as EDocumentOutbox;
                if (row != null)
                {
                    result.Add(row.ID);
                }
            }
            return result.Distinct().ToList();
        }

        /// <summary>
        /// Returns the selected inbox entities themselves. These are the untracked objects from the
        /// last LoadData, so their values are as of that refresh.
        /// </summary>
        private List<EDocumentInbox> GetSelectedInboxRecords()
        {
            var result = new List<EDocumentInbox>();
            foreach (var handle in viewInbox.GetSelectedRows())
            {
                if (handle < 0) continue;
                var row = viewInbox.GetRow(handle) as EDocumentInbox;
                if (row != null)
                {
                    result.Add(row);
                }
            }
            return result;
        }

        /// <summary>
        /// Passes the code KABUL, which SendApplicationResponse stores as ACCEPTED on success.
        /// </summary>
        private void btnAcceptInvoice_Click(object sender, EventArgs e)
        {
            SendApplicationResponse("KABUL");
        }

        private void btnRejectInvoice_Click(object sender, EventArgs e)
        {
            // Any code other than KABUL is labelled and stored as a rejection.
            SendApplicationResponse("RED");
        }

        /// <summary>
        /// Narrows the selection in stages: invoice type, then TICARIFATURA profile, then deadline
        /// not passed, then not yet answered. The first two stages stop only when nothing is left.
        /// The last two warn with the number dropped and continue with the rest. After
        /// confirmation, it sends one response per remaining row and records each outcome. Example:
        /// 5 selected, 4 invoices, 3 TICARIFATURA, 1 expired leaves 2 to send.
        /// </summary>
        private async void SendApplicationResponse(string responseType)
        {
            var selectedRows = GetSelectedInboxRecords();
            if (selectedRows.Count == 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.EDocument.SelectAtLeastOneInboxRecord"), LanguageManager.T("MsgTitle.Warning"));
                return;
            }

            // Only invoices can responded
            var invoiceRows = selectedRows.Where(x => string.Equals(x.DocumentType, "INVOICE", StringComparison.OrdinalIgnoreCase)).ToList();
            if (invoiceRows.Count == 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.EDocument.OnlyInvoiceResponseAllowed"), LanguageManager.T("MsgTitle.Warning"));
                return;
            }

            // Only commercial invoices can be responded
            var commercialRows = invoiceRows.Where(x => string.Equals(x.ProfileId, "TICARIFATURA", StringComparison.OrdinalIgnoreCase)).ToList();
            if (commercialRows.Count == 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.EDocument.OnlyCommercialInvoiceResponseAllowed"), LanguageManager.T("MsgTitle.Warning"));
                return;
            }

            // Check deadline
            var expired = commercialRows.Where(x => x.ResponseDeadline.HasValue && x.ResponseDeadline.Value < DateTime.Now).ToList();
            // A row without a ResponseDeadline never counts as expired. The comparison uses local
            // DateTime.Now.
            if (expired.Count > 0)
            {
                BravatixMessageBox.ShowWarning(string.Format(LanguageManager.T("Form.EDocument.ResponseDeadlineExpired"), expired.Count), LanguageManager.T("MsgTitle.Warning"));
                // Expired rows are removed from the working set instead of cancelling the whole
                // action.
                commercialRows = commercialRows.Except(expired).ToList();
                if (commercialRows.Count == 0) return;
            }

            // Check already responded
            var alreadyResponded = commercialRows.Where(x => !string.IsNullOrWhiteSpace(x.ResponseStatus) && x.ResponseStatus != "PENDING").ToList();
            // Null or blank ResponseStatus and exactly PENDING count as not yet answered. Unlike
            // the type and profile checks, the PENDING comparison is case-sensitive.
            if (alreadyResponded.Count > 0)
            {
                BravatixMessageBox.ShowWarning(string.Format(LanguageManager.T("Form.EDocument.AlreadyResponded"), alreadyResponded.Count), LanguageManager.T("MsgTitle.Warning"));
                commercialRows = commercialRows.Except(alreadyResponded).ToList();
                if (commercialRows.Count == 0) return;
            }

            // The same label appears in the confirmation and in the success summary.
            var label = responseType == "KABUL" ? LanguageManager.T("Form.EDocument.AcceptInvoice") : LanguageManager.T("Form.EDocument.RejectInvoice");
            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.EDocument.ResponseConfirm"), commercialRows.Count, label), LanguageManager.T("MsgTitle.Confirm")))
                return;

            // Both buttons stay disabled while responses are sent, so overlapping runs cannot
            // start. The finally block re-enables them, including after the unsupported-provider
            // return.
            btnAcceptInvoice.Enabled = false;
            btnRejectInvoice.Enabled = false;

            try
            {
                var clientBase = EDocumentProviderClientFactory.Create(MainForm.ConnectionString, MainForm.ActiveCompanyId);
                var client = clientBase as IEDocumentProviderClientExtended;
                // Responses are only available on the extended client interface. A result from the
                // factory that lacks it, or a null result, ends here with a warning.
                if (client == null)
                {
                    BravatixMessageBox.ShowWarning(LanguageManager.T("Form.EDocument.ProviderDoesNotSupportResponse"), LanguageManager.T("MsgTitle.Warning"));
                    return;
                }

                var successCount = 0;
                var failCount = 0;
                var lastError = string.Empty;

                // Rows are sent one at a time, and each result is saved before the next send. If
                // an exception stops the loop, the outcomes already recorded remain.
                foreach (var record in commercialRows)
                {
                    // The grid's untracked entity is what gets sent to the provider.
                    var result = await client.SendResponseAsync(record, responseType, null, System.Threading.CancellationToken.None);

                    using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // The row is re-read in a new tracked context because the grid instance is
                        // not tracked. If the row has since been deleted, the provider call has
                        // still happened, but nothing is counted or saved.
                        var dbRow = ctx.eDocumentInbox.FirstOrDefault(x => x.ID == record.ID);
                        if (dbRow != null)
                        {
                            if (result.IsSuccess)
                            {
                                // KABUL becomes ACCEPTED; every other code becomes REJECTED.
                                dbRow.ResponseStatus = responseType == "KABUL" ? "ACCEPTED" : "REJECTED";
                                dbRow.ResponseDate = DateTime.Now;
                                successCount++;
                            }
                            else
                            {
                                // On failure, ResponseStatus is left unchanged so the row can be
                                // selected again. Only the most recent failure message is kept for
                                // the summary.
                                dbRow.LastError = result.ErrorMessage;
                                failCount++;
                                lastError = result.ErrorMessage;
                            }
                            dbRow.UpdateDate = DateTime.Now;
                            // Each row is saved on its own, so one row's outcome is not lost if a
                            // later row fails.
                            ctx.SaveChanges();
                        }
                    }
                }

                // Partial success shows a success box with a failure line appended; no success
                // shows an error box. Example: 2 succeed and 1 fails gives success for 2 plus a
                // failure line for 1 with its message. If no rows were found in the database, both
                // counts are zero and the error box reports 0.
                if (successCount > 0)
                {
                    BravatixMessageBox.ShowSuccess(string.Format(LanguageManager.T("Form.EDocument.ResponseSuccess"), successCount, label) +
                        (failCount > 0 ? "\n" + string.Format(LanguageManager.T("Form.EDocument.ResponseFailed"), failCount, lastError) : string.Empty), LanguageManager.T("MsgTitle.Success"));
                }
                else
                {
                    BravatixMessageBox.ShowError(string.Format(LanguageManager.T("Form.EDocument.ResponseFailed"), failCount, lastError), LanguageManager.T("MsgTitle.Error"));
                }
                // Reloading shows the new ResponseStatus values and refreshes the entities used by
                // later selections.
                LoadData();
            }
            catch (Exception ex)
            {
                // An exception skips the summary and the reload. Rows saved before it keep their
                // new state.
                BravatixMessageBox.ShowError(ex.Message, LanguageManager.T("MsgTitle.Error"));
            }
            finally
            {
                btnAcceptInvoice.Enabled = true;
                btnRejectInvoice.Enabled = true;
            }
        }

        /// <summary>
        /// components is declared but never assigned in InitializeComponent, so the null check is
        /// what keeps this from throwing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a top panel of five buttons docked above a tab control with outbox and inbox
        /// pages. Each page holds a grid whose view is read-only, shows an auto-filter row and
        /// hides the group panel. The accept and reject buttons are created before the panel adds
        /// them. The texts set here are defaults that ApplyLocalization replaces on Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelTop = new DevExpress.XtraEditors.PanelControl();
            this.btnSendSampleData = new DevExpress.XtraEditors.SimpleButton();
            this.btnRetrySelected = new DevExpress.XtraEditors.SimpleButton();
            this.btnRefresh = new DevExpress.XtraEditors.SimpleButton();
            this.tabControl = new DevExpress.XtraTab.XtraTabControl();
            this.tabOutbox = new DevExpress.XtraTab.XtraTabPage();
            this.gridOutbox = new DevExpress.XtraGrid.GridControl();
            this.viewOutbox = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tabInbox = new DevExpress.XtraTab.XtraTabPage();
            this.gridInbox = new DevExpress.XtraGrid.GridControl();
            this.viewInbox = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)(this.panelTop)).BeginInit();
            this.panelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabOutbox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridOutbox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewOutbox)).BeginInit();
            this.tabInbox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridInbox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewInbox)).BeginInit();
            this.SuspendLayout();
            this.btnAcceptInvoice = new DevExpress.XtraEditors.SimpleButton();
            this.btnRejectInvoice = new DevExpress.XtraEditors.SimpleButton();
            // 
            // panelTop
            //
            this.panelTop.Controls.Add(this.btnRejectInvoice);
            this.panelTop.Controls.Add(this.btnAcceptInvoice);
            this.panelTop.Controls.Add(this.btnSendSampleData);
            this.panelTop.Controls.Add(this.btnRetrySelected);
            this.panelTop.Controls.Add(this.btnRefresh);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(1184, 52);
            this.panelTop.TabIndex = 0;
            // 
            // btnSendSampleData
            // 
            this.btnSendSampleData.Location = new System.Drawing.Point(359, 12);
            this.btnSendSampleData.Name = "btnSendSampleData";
            this.btnSendSampleData.Size = new System.Drawing.Size(220, 28);
            this.btnSendSampleData.TabIndex = 2;
            this.btnSendSampleData.Text = "Örnek Veri Gönder (Test)";
            this.btnSendSampleData.Click += new System.EventHandler(this.btnSendSampleData_Click);
            // 
            // btnRetrySelected
            // 
            this.btnRetrySelected.Location = new System.Drawing.Point(133, 12);
            this.btnRetrySelected.Name = "btnRetrySelected";
            this.btnRetrySelected.Size = new System.Drawing.Size(220, 28);
            this.btnRetrySelected.TabIndex = 1;
            this.btnRetrySelected.Text = "Seçili Kayıtları Tekrar Dene";
            this.btnRetrySelected.Click += new System.EventHandler(this.btnRetrySelected_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(12, 12);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(115, 28);
            this.btnRefresh.TabIndex = 0;
            this.btnRefresh.Text = "Yenile";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            //
            // btnAcceptInvoice
            //
            this.btnAcceptInvoice.Location = new System.Drawing.Point(590, 12);
            this.btnAcceptInvoice.Name = "btnAcceptInvoice";
            this.btnAcceptInvoice.Size = new System.Drawing.Size(130, 28);
            this.btnAcceptInvoice.TabIndex = 3;
            this.btnAcceptInvoice.Text = "Kabul Et";
            this.btnAcceptInvoice.Click += new System.EventHandler(this.btnAcceptInvoice_Click);
            //
            // btnRejectInvoice
            //
            this.btnRejectInvoice.Location = new System.Drawing.Point(726, 12);
            this.btnRejectInvoice.Name = "btnRejectInvoice";
            this.btnRejectInvoice.Size = new System.Drawing.Size(130, 28);
            this.btnRejectInvoice.TabIndex = 4;
            this.btnRejectInvoice.Text = "Reddet";
            this.btnRejectInvoice.Click += new System.EventHandler(this.btnRejectInvoice_Click);
            // 
            // tabControl
            // 
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 52);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = this.tabOutbox;
            this.tabControl.Size = new System.Drawing.Size(1184, 609);
            this.tabControl.TabIndex = 1;
            this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabOutbox,
            this.tabInbox});
            // 
            // tabOutbox
            // 
            this.tabOutbox.Controls.Add(this.gridOutbox);
            this.tabOutbox.Name = "tabOutbox";
            this.tabOutbox.Size = new System.Drawing.Size(1178, 581);
            this.tabOutbox.Text = "Giden Evrak";
            // 
            // gridOutbox
            // 
            this.gridOutbox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridOutbox.Location = new System.Drawing.Point(0, 0);
            this.gridOutbox.MainView = this.viewOutbox;
            this.gridOutbox.Name = "gridOutbox";
            this.gridOutbox.Size = new System.Drawing.Size(1178, 581);
            this.gridOutbox.TabIndex = 0;
            this.gridOutbox.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.viewOutbox});
            // 
            // viewOutbox
            // 
            this.viewOutbox.GridControl = this.gridOutbox;
            this.viewOutbox.Name = "viewOutbox";
            this.viewOutbox.OptionsBehavior.Editable = false;
            this.viewOutbox.OptionsSelection.MultiSelect = true;
            this.viewOutbox.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.RowSelect;
            this.viewOutbox.OptionsView.ShowAutoFilterRow = true;
            this.viewOutbox.OptionsView.ShowGroupPanel = false;
            // 
            // tabInbox
            // 
            this.tabInbox.Controls.Add(this.gridInbox);
            this.tabInbox.Name = "tabInbox";
            this.tabInbox.Size = new System.Drawing.Size(1178, 581);
            this.tabInbox.Text = "Gelen Evrak";
            // 
            // gridInbox
            // 
            this.gridInbox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridInbox.Location = new System.Drawing.Point(0, 0);
            this.gridInbox.MainView = this.viewInbox;
            this.gridInbox.Name = "gridInbox";
            this.gridInbox.Size = new System.Drawing.Size(1178, 581);
            this.gridInbox.TabIndex = 0;
            this.gridInbox.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.viewInbox});
            // 
            // viewInbox
            // 
            this.viewInbox.GridControl = this.gridInbox;
            this.viewInbox.Name = "viewInbox";
            this.viewInbox.OptionsBehavior.Editable = false;
            this.viewInbox.OptionsView.ShowAutoFilterRow = true;
            this.viewInbox.OptionsView.ShowGroupPanel = false;
            // 
            // EDocumentMonitorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1184, 661);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.panelTop);
            this.Icon = global::WelroRex.Properties.Resources.AppIcon;
            this.Name = "EDocumentMonitorForm";
            this.Text = "Evrak İzleme";
            ((System.ComponentModel.ISupportInitialize)(this.panelTop)).EndInit();
            this.panelTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabOutbox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridOutbox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewOutbox)).EndInit();
            this.tabInbox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridInbox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewInbox)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Never assigned in this class; Dispose disposes it only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.PanelControl panelTop;
        private DevExpress.XtraEditors.SimpleButton btnSendSampleData;
        private DevExpress.XtraEditors.SimpleButton btnRetrySelected;
        private DevExpress.XtraEditors.SimpleButton btnRefresh;
        private DevExpress.XtraTab.XtraTabControl tabControl;
        private DevExpress.XtraTab.XtraTabPage tabOutbox;
        private DevExpress.XtraGrid.GridControl gridOutbox;
        /// <summary>
        /// The handlers above read selection and row objects from this view and the inbox view, not
        /// from the grid controls.
        /// </summary>
        private DevExpress.XtraGrid.Views.Grid.GridView viewOutbox;
        private DevExpress.XtraTab.XtraTabPage tabInbox;
        private DevExpress.XtraGrid.GridControl gridInbox;
        private DevExpress.XtraGrid.Views.Grid.GridView viewInbox;
        /// <summary>
        /// These two buttons are disabled together while responses are being sent.
        /// </summary>
        private DevExpress.XtraEditors.SimpleButton btnAcceptInvoice;
        private DevExpress.XtraEditors.SimpleButton btnRejectInvoice;
    }
}

/*
 * Lists approval requests in a read-only grid and lets the current user approve or reject the
 * focused one, then updates the underlying quote, order, waybill or invoice once the decision is
 * final. LoadData builds anonymous rows from the approval requests. It loads either the pending
 * ones that concern the user or, with the ShowAll toggle on, the whole table, and it fills a
 * PendingInfo text on every pending row the user cannot decide. ConfigureGridColumns and the two
 * grid event handlers shape those rows by field name, so the projection's property names and the
 * column lookups must stay in step. ProcessDecision reads the focused row back, refuses rows whose
 * PendingInfo is filled or whose status is no longer pending, and hands the decision to
 * ApprovalService before updating the document. Role membership comes from a separate SQL query,
 * so a user whose roles cannot be read can act only on requests addressed to their login.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using WelroRex.Forms.Base;
using WelroRex.Core.Entities;
using WelroRex.Localization;
using WelroRex.Data;
using WelroRex.Business.Services;
using WelroRex.Helpers;

namespace WelroRex.Forms.Approval
{
    /// <summary>
    /// Onay Bekleyen Belgeler Listesi
    /// </summary>
    public class ApprovalRequestListForm : BaseListForm
    {
        // ShowAll toggle button
        private bool _showAll;
        /// <summary>
        /// Created in code rather than by InitializeComponent and placed on the base form's
        /// toolbarPanel next to the designer buttons.
        /// </summary>
        private SimpleButton _btnShowAll;

        /// <summary>
        /// Reports ApprovalWorkflow as this form's module permission to the base list form.
        /// </summary>
        protected override WelroRex.Security.AppPermission? FormModule => WelroRex.Security.AppPermission.ApprovalWorkflow;
        // ⚠️ DESIGNER COMPATIBILITY: Bu alanlar InitializeComponent'te kullanılıyor - SİLMEYİN!
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        /// <summary>
        /// The approve and reject buttons are created in InitializeComponent, whose Click handlers
        /// route both into ProcessDecision with true or false.
        /// </summary>
        private DevExpress.XtraEditors.SimpleButton btnApprove;
        private DevExpress.XtraEditors.SimpleButton btnReject;

        public ApprovalRequestListForm()
        {
            // InitializeComponent must run first because it creates gridControl1 and gridView1,
            // which SetGridControl hands to the base form.
            InitializeComponent();
            SetGridControl(gridControl1, gridView1);

            FormTitle = LanguageManager.T("Approval.RequestListTitle");
            ShowAutoFilterRow = true;
            // New, edit and delete are hidden from the toolbar; decisions go through the approve
            // and reject buttons instead.
            ShowNewButton = false;
            ShowEditButton = false;
            ShowDeleteButton = false;
            ShowRefreshButton = true;
            ShowPrintButton = false;

            // ShowAll toggle button
            _btnShowAll = new SimpleButton();
            _btnShowAll.Text = LanguageManager.T("Approval.ShowAll");
            _btnShowAll.Name = "btnShowAll";
            _btnShowAll.Size = new System.Drawing.Size(130, 34);
            // An X of 720 places the button just right of the reject button, which starts at 580
            // and is 120 wide, ending at 700.
            _btnShowAll.Location = new System.Drawing.Point(720, 13);
            _btnShowAll.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            _btnShowAll.Appearance.Options.UseFont = true;
            _btnShowAll.Click += (s, e) =>
            {
                // Flips the mode, relabels the button with the name of the other mode, and
                // reloads; with _showAll true the text offers a way back to the pending view.
                _showAll = !_showAll;
                _btnShowAll.Text = _showAll
                    ? LanguageManager.T("Approval.ShowPending")
                    : LanguageManager.T("Approval.ShowAll");
                LoadData();
            };
            toolbarPanel.Controls.Add(_btnShowAll);
        }

        /// <summary>
        /// Rebuilds the grid's data source from a fresh SuiteDbContext on each call. Both branches
        /// project into the same anonymous shape, so the column setup and ProcessDecision find the
        /// same field names either way.
        /// </summary>
        protected override void LoadData()
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    if (!_showAll)
                    {
                        // Onay bekleyenler: 
                        // 1) Belirli yöneticiye onay istenmiş VEYA
                        // 2) İlgili role onay istenmiş VE bu kullanıcı o roldedir
                        var currentUser = MainForm.ActiveUserLogin;
                        // Roles come from a separate SQL query; an empty list means only requests
                        // addressed to this login by name qualify in the next query.
                        var userRoles = GetCurrentUserRoles(context);

                        // Bana onay gönderilenler
                        var pendingForMe = context.approvalRequests
                            .Where(r => r.Status == ApprovalStatus.Pending &&
                                       (r.ApproverUserLogin == currentUser ||
                                        (r.ApproverRoleName != null && userRoles.Contains(r.ApproverRoleName))))
                            .OrderByDescending(r => r.RequestDate)
                            .ToList();

                        // Bana onay gitmeyen ama baskasindan bekleyen talepler (takip icin)
                        var pendingForMeIds = new HashSet<int>(pendingForMe.Select(x => x.ID));
                        // The second set holds the user's own pending submissions that are
                        // addressed to someone else, kept for follow-up. The in-memory filter
                        // after ToList drops any that already matched the first set, so no row
                        // appears twice. For example, a request the user sent to a role they
                        // belong to stays only in the first set.
                        var pendingOthers = context.approvalRequests
                            .Where(r => r.Status == ApprovalStatus.Pending && r.RequestedBy == currentUser && r.ApproverUserLogin != currentUser)
                            .OrderByDescending(r => r.RequestDate)
                            .ToList()
                            .Where(r => !pendingForMeIds.Contains(r.ID))
                            .ToList();

                        // The merged lists are sorted again by date. PendingInfo stays null for
                        // rows the user may decide. Otherwise it names the expected approver user,
                        // or failing that the role, or else gives a generic text, and
                        // ProcessDecision treats any non-null value as its refusal signal.
                        var requests = pendingForMe.Concat(pendingOthers)
                            .OrderByDescending(r => r.RequestDate)
                            .ToList()
                            .Select(r => new
                            {
                                r.ID,
                                r.DocumentType,
                                r.DocumentId,
                                r.DocumentNumber,
                                r.DocumentAmount,
                                r.Status,
                                r.ApproverUserLogin,
                                r.ApproverRoleName,
                                r.RequestedBy,
                                r.RequestDate,
                                r.DecisionDate,
                                r.DecisionNote,
                                r.CurrentStepOrder,
                                PendingInfo = pendingForMeIds.Contains(r.ID) ? null :
                                    (r.ApproverUserLogin != null ? "Yöneticiden onay bekleniyor: " + r.ApproverUserLogin :
                                     r.ApproverRoleName != null ? "Onay bekleniyor (Rol: " + r.ApproverRoleName + ")" :
                                     "Yöneticiden onay bekleniyor")
                            })
                            .ToList();

                        // Assigning a new list replaces the previous rows; ConfigureGridColumns
                        // looks up columns by these property names.
                        gridControl1.DataSource = requests;
                    }
                    else
                    {
                        var currentUser = MainForm.ActiveUserLogin;
                        // This repeats the user and role lookup of the pending branch, here only
                        // to decide which pending rows the user may act on.
                        var userRoles = GetCurrentUserRoles(context);

                        // Only the IDs are fetched, because this set serves just the PendingInfo
                        // test below.
                        var pendingForMeIds = new HashSet<int>(context.approvalRequests
                            .Where(r => r.Status == ApprovalStatus.Pending &&
                                       (r.ApproverUserLogin == currentUser ||
                                        (r.ApproverRoleName != null && userRoles.Contains(r.ApproverRoleName))))
                            .Select(r => r.ID)
                            .ToList());

                        // Loads every request regardless of status or addressee, newest first.
                        // ToList materialises them, so the HashSet lookup and string concatenation
                        // in the projection run in memory. Decided rows and rows the user may
                        // decide get null PendingInfo. For example, an approved request shows no
                        // text, while a pending one addressed to another user shows that user's
                        // login.
                        var requests = context.approvalRequests
                            .OrderByDescending(r => r.RequestDate)
                            .ToList()
                            .Select(r => new
                            {
                                r.ID,
                                r.DocumentType,
                                r.DocumentId,
                                r.DocumentNumber,
                                r.DocumentAmount,
                                r.Status,
                                r.ApproverUserLogin,
                                r.ApproverRoleName,
                                r.RequestedBy,
                                r.RequestDate,
                                r.DecisionDate,
                                r.DecisionNote,
                                r.CurrentStepOrder,
                                PendingInfo = (r.Status != ApprovalStatus.Pending || pendingForMeIds.Contains(r.ID)) ? (string)null :
                                    (r.ApproverUserLogin != null ? "Yöneticiden onay bekleniyor: " + r.ApproverUserLogin :
                                     r.ApproverRoleName != null ? "Onay bekleniyor (Rol: " + r.ApproverRoleName + ")" :
                                     "Yöneticiden onay bekleniyor")
                            })
                            .ToList();

                        gridControl1.DataSource = requests;
                    }
                }
            }
            catch (Exception ex)
            {
                // Appends up to two levels of inner exception messages, since the real cause can
                // sit in a nested exception; the grid keeps its previous data source.
                string errMsg = ex.Message;
                if (ex.InnerException != null) errMsg += "\n\nInner: " + ex.InnerException.Message;
                if (ex.InnerException?.InnerException != null) errMsg += "\n\nInner2: " + ex.InnerException.InnerException.Message;
                BravatixMessageBox.ShowError(LanguageManager.T("Common.ErrorLoadingData") + "\n" + errMsg);
            }
        }

        /// <summary>
        /// Works on the columns generated from the anonymous row type. Each lookup is by field name
        /// and is skipped when the column does not exist, so a missing property only leaves that
        /// column unstyled. Any exception is swallowed.
        /// </summary>
        protected override void ConfigureGridColumns()
        {
            try
            {
                if (gridView1 == null) return;

                gridView1.CustomColumnDisplayText += GridView1_CustomColumnDisplayText;
                gridView1.RowStyle += GridView1_RowStyle;

                // ID and DocumentId are hidden but stay in the rows, where ProcessDecision and
                // OnEditRecord read them from the focused row.
                var colID = gridView1.Columns["ID"];
                if (colID != null) colID.Visible = false;

                var colDocumentId = gridView1.Columns["DocumentId"];
                if (colDocumentId != null) colDocumentId.Visible = false;

                var colDocumentType = gridView1.Columns["DocumentType"];
                if (colDocumentType != null)
                {
                    colDocumentType.Caption = LanguageManager.T("Approval.DocumentType");
                    // VisibleIndex values 0 to 11 set the left-to-right order of the visible
                    // columns.
                    colDocumentType.VisibleIndex = 0;
                    colDocumentType.Width = 100;
                }

                var colDocumentNumber = gridView1.Columns["DocumentNumber"];
                if (colDocumentNumber != null)
                {
                    colDocumentNumber.Caption = LanguageManager.T("Approval.DocumentNumber");
                    colDocumentNumber.VisibleIndex = 1;
                    colDocumentNumber.Width = 130;
                }

                var colDocumentAmount = gridView1.Columns["DocumentAmount"];
                if (colDocumentAmount != null)
                {
                    colDocumentAmount.Caption = LanguageManager.T("Common.Amount");
                    colDocumentAmount.VisibleIndex = 2;
                    colDocumentAmount.Width = 100;
                    // N2 shows two decimals with group separators; for example, 1234.5 appears as
                    // 1,234.50 under an English culture.
                    colDocumentAmount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                    colDocumentAmount.DisplayFormat.FormatString = "N2";
                }

                var colStatus = gridView1.Columns["Status"];
                if (colStatus != null)
                {
                    colStatus.Caption = LanguageManager.T("Common.Status");
                    colStatus.VisibleIndex = 3;
                    colStatus.Width = 110;
                }

                var colApproverUserLogin = gridView1.Columns["ApproverUserLogin"];
                if (colApproverUserLogin != null)
                {
                    colApproverUserLogin.Caption = LanguageManager.T("Approval.Approver");
                    colApproverUserLogin.VisibleIndex = 4;
                    colApproverUserLogin.Width = 120;
                }

                var colApproverRoleName = gridView1.Columns["ApproverRoleName"];
                if (colApproverRoleName != null)
                {
                    colApproverRoleName.Caption = LanguageManager.T("Approval.ApproverRole");
                    colApproverRoleName.VisibleIndex = 5;
                    colApproverRoleName.Width = 120;
                }

                var colRequestedBy = gridView1.Columns["RequestedBy"];
                if (colRequestedBy != null)
                {
                    colRequestedBy.Caption = LanguageManager.T("Approval.RequestedBy");
                    colRequestedBy.VisibleIndex = 6;
                    colRequestedBy.Width = 120;
                }

                var colRequestDate = gridView1.Columns["RequestDate"];
                if (colRequestDate != null)
                {
                    colRequestDate.Caption = LanguageManager.T("Approval.RequestDate");
                    colRequestDate.VisibleIndex = 7;
                    colRequestDate.Width = 130;
                    colRequestDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    // Dates show day, month, year, hours and minutes, the same pattern as
                    // DecisionDate below.
                    colRequestDate.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
                }

                var colDecisionDate = gridView1.Columns["DecisionDate"];
                if (colDecisionDate != null)
                {
                    colDecisionDate.Caption = LanguageManager.T("Approval.DecisionDate");
                    colDecisionDate.VisibleIndex = 8;
                    colDecisionDate.Width = 130;
                    colDecisionDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    colDecisionDate.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
                }

                var colDecisionNote = gridView1.Columns["DecisionNote"];
                if (colDecisionNote != null)
                {
                    colDecisionNote.Caption = LanguageManager.T("Approval.DecisionNote");
                    colDecisionNote.VisibleIndex = 9;
                    colDecisionNote.Width = 200;
                }

                var colCurrentStepOrder = gridView1.Columns["CurrentStepOrder"];
                if (colCurrentStepOrder != null)
                {
                    colCurrentStepOrder.Caption = LanguageManager.T("Approval.StepOrder");
                    colCurrentStepOrder.VisibleIndex = 10;
                    colCurrentStepOrder.Width = 70;
                }

                var colPendingInfo = gridView1.Columns["PendingInfo"];
                if (colPendingInfo != null)
                {
                    // PendingInfo cells use the same colour value as pending rows in
                    // GridView1_RowStyle.
                    colPendingInfo.Caption = "Onay Bilgisi";
                    colPendingInfo.VisibleIndex = 11;
                    colPendingInfo.Width = 220;
                    colPendingInfo.AppearanceCell.ForeColor = System.Drawing.Color.FromArgb(230, 126, 34);
                    colPendingInfo.AppearanceCell.Options.UseForeColor = true;
                }

                // BestFitColumns runs after the widths are set and adjusts them to the content;
                // the empty catch keeps a layout failure from blocking the form.
                gridView1.BestFitColumns();
            }
            catch { }
        }

        /// <summary>
        /// Replaces raw enum names with their Description attribute text, falling back to the enum
        /// name when the member has none.
        /// </summary>
        private void GridView1_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "DocumentType" && e.Value != null)
                {
                    // DocumentType is cast directly, so it must arrive as the enum; Status below
                    // also accepts a boxed int.
                    var docType = (ApprovalDocumentType)e.Value;
                    var desc = (DescriptionAttribute)Attribute.GetCustomAttribute(
                        docType.GetType().GetField(docType.ToString()), typeof(DescriptionAttribute));
                    e.DisplayText = desc != null ? desc.Description : docType.ToString();
                }
                else if (e.Column.FieldName == "Status" && e.Value != null)
                {
                    // An int value not defined in the enum has no matching field, so
                    // GetCustomAttribute receives null and throws. The empty catch then leaves the
                    // grid's default text.
                    var status = e.Value is ApprovalStatus ? (ApprovalStatus)e.Value : (ApprovalStatus)(int)e.Value;
                    var desc = (DescriptionAttribute)Attribute.GetCustomAttribute(
                        status.GetType().GetField(status.ToString()), typeof(DescriptionAttribute));
                    e.DisplayText = desc != null ? desc.Description : status.ToString();
                }
            }
            catch { }
        }

        /// <summary>
        /// Colours whole rows by approval status, read back from the row's Status cell.
        /// </summary>
        private void GridView1_RowStyle(object sender, RowStyleEventArgs e)
        {
            try
            {
                // Negative handles belong to rows that hold no record, such as the auto filter row
                // enabled in the constructor.
                if (e.RowHandle < 0) return;
                var view = sender as GridView;
                if (view == null) return;

                var status = view.GetRowCellValue(e.RowHandle, "Status");
                if (status == null) return;

                // Uses the same enum-or-int handling as the display text handler.
                var approvalStatus = status is ApprovalStatus ? (ApprovalStatus)status : (ApprovalStatus)(int)status;

                switch (approvalStatus)
                {
                    case ApprovalStatus.Approved:
                        e.Appearance.ForeColor = Color.FromArgb(39, 174, 96);
                        break;
                    case ApprovalStatus.Rejected:
                        e.Appearance.ForeColor = Color.FromArgb(231, 76, 60);
                        break;
                    case ApprovalStatus.Pending:
                        // Pending uses the same colour value as the PendingInfo column.
                        e.Appearance.ForeColor = Color.FromArgb(230, 126, 34);
                        break;
                    case ApprovalStatus.Cancelled:
                        e.Appearance.ForeColor = Color.FromArgb(149, 165, 166);
                        break;
                }
                e.Appearance.Options.UseForeColor = true;
            }
            catch { }
        }

        /// <summary>
        /// Opens the source document of the focused row modally, using the hidden DocumentId and
        /// the DocumentType column.
        /// </summary>
        protected override void OnEditRecord()
        {
            if (gridView1.FocusedRowHandle < 0) return;

            var docType = (ApprovalDocumentType)gridView1.GetFocusedRowCellValue("DocumentType");
            int documentId = (int)gridView1.GetFocusedRowCellValue("DocumentId");

            // Stays null for a document type without a case below, in which case nothing opens.
            Form processForm = null;

            try
            {
                switch (docType)
                {
                    case ApprovalDocumentType.Quote:
                        processForm = new QuoteProcessForm(documentId, false);
                        break;
                    case ApprovalDocumentType.Order:
                        processForm = new OrderProcessForm(documentId, false, false);
                        break;
                    case ApprovalDocumentType.Waybill:
                        processForm = new WaybillProcessForm(documentId, false, false);
                        break;
                    case ApprovalDocumentType.Invoice:
                        processForm = new InvoiceProcessForm(documentId);
                        break;
                }

                if (processForm != null)
                {
                    // ShowDialog blocks until the process form closes, after which the form is
                    // disposed; the list is not reloaded here.
                    processForm.ShowDialog();
                    processForm.Dispose();
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Common.ErrorDuringOperation") + "\n" + ex.Message);
            }
        }

        private void btnApprove_Click(object sender, EventArgs e)
        {
            ProcessDecision(true);
        }

        private void btnReject_Click(object sender, EventArgs e)
        {
            ProcessDecision(false);
        }

        /// <summary>
        /// Shared by the approve and reject buttons. The checks run in order, requiring a focused
        /// row, then an empty PendingInfo, then a pending status, before the user is asked for a
        /// note.
        /// </summary>
        private void ProcessDecision(bool approve)
        {
            if (gridView1.FocusedRowHandle < 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Common.SelectRecord"));
                return;
            }

            int id = (int)gridView1.GetFocusedRowCellValue("ID");
            var status = (ApprovalStatus)gridView1.GetFocusedRowCellValue("Status");
            var pendingInfo = gridView1.GetFocusedRowCellValue("PendingInfo")?.ToString();

            // PendingInfo doluysa, bu belge bana gonderilmemis (baskasi icin bekleniyor)
            if (!string.IsNullOrEmpty(pendingInfo))
            {
                BravatixMessageBox.ShowWarning("Bu belge için onay yetkisine sahip değilsiniz.\n" + pendingInfo);
                return;
            }

            // Only rows the user may decide reach this check. In the ShowAll view decided rows
            // carry null PendingInfo, so an approved request, for example, gets the
            // already-processed warning here rather than the authority one.
            if (status != ApprovalStatus.Pending)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Approval.AlreadyProcessed"));
                return;
            }

            var documentNumber = gridView1.GetFocusedRowCellValue("DocumentNumber")?.ToString();
            var actionText = approve ? LanguageManager.T("Approval.ApproveAction") : LanguageManager.T("Approval.RejectAction");

            var (confirmed, note) = BravatixMessageBox.AskInput(
                LanguageManager.T("Approval.EnterNote"),
                documentNumber + " - " + actionText);

            // AskInput returns whether the dialog was confirmed and the entered note; a cancelled
            // dialog changes nothing.
            if (!confirmed) return;

            try
            {
                // Uses a fresh context per decision. Each SaveChanges below commits separately, so
                // the request changes are saved before the document status is touched.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    if (approve)
                    {
                        // The returned flag decides whether the document status is updated; when
                        // it is false, only the request changes from ApprovalService are saved.
                        bool allStepsDone = WelroRex.Business.Services.ApprovalService.Approve(context, id, MainForm.ActiveUserLogin, note);
                        context.SaveChanges();

                        // Update document status if all approval steps are done
                        if (allStepsDone)
                        {
                            // Find checks the context's tracked entities before the database, so a
                            // request already loaded by ApprovalService in this context can be
                            // reused here.
                            var request = context.approvalRequests.Find(id);
                            if (request != null)
                            {
                                UpdateDocumentStatus(context, request.DocumentType, request.DocumentId, true);
                            }
                            // The second save commits the document status change made by
                            // UpdateDocumentStatus.
                            context.SaveChanges();
                        }
                    }
                    else
                    {
                        // A rejection always updates the document, with no step flag as on the
                        // approve path.
                        WelroRex.Business.Services.ApprovalService.Reject(context, id, MainForm.ActiveUserLogin, note);
                        context.SaveChanges();

                        // Update document status to rejected
                        var request = context.approvalRequests.Find(id);
                        if (request != null)
                        {
                            UpdateDocumentStatus(context, request.DocumentType, request.DocumentId, false);
                        }
                        context.SaveChanges();
                    }
                }

                // The success message appears only when every save above succeeded; RefreshData is
                // inherited from the base form.
                BravatixMessageBox.ShowSuccess(LanguageManager.T("Common.SavedSuccessfully"));
                RefreshData();
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Common.ErrorDuringOperation") + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Only changes tracked entities, and the caller's SaveChanges persists them. Approval sets
        /// Quote to Approved, Order to Approved, Waybill to Preparing and Invoice to true.
        /// Rejection sets Quote to Rejected, Order back to Pending, Waybill to Cancelled and
        /// Invoice to false. A missing document or an unlisted type changes nothing.
        /// </summary>
        private void UpdateDocumentStatus(SuiteDbContext context, ApprovalDocumentType docType, int documentId, bool approved)
        {
            switch (docType)
            {
                case ApprovalDocumentType.Quote:
                    var quote = context.quotes.Find(documentId);
                    if (quote != null)
                        quote.Status = approved ? QuoteStatus.Approved : QuoteStatus.Rejected;
                    break;

                case ApprovalDocumentType.Order:
                    var order = context.orders.Find(documentId);
                    if (order != null)
                        order.Status = approved ? OrderStatus.Approved : OrderStatus.Pending;
                    break;

                case ApprovalDocumentType.Waybill:
                    var waybill = context.waybills.Find(documentId);
                    if (waybill != null)
                        waybill.Status = approved ? WaybillStatus.Preparing : WaybillStatus.Cancelled;
                    break;

                case ApprovalDocumentType.Invoice:
                    var invoice = context.invoices.Find(documentId);
                    if (invoice != null)
                        invoice.Status = approved;
                    break;
            }
        }

        /// <summary>
        /// Reads the active user's role names with plain ADO.NET on its own connection, built from
        /// the context's connection string. It joins users to roles through the user-role table and
        /// matches on username.
        /// </summary>
        private List<string> GetCurrentUserRoles(SuiteDbContext context)
        {
            var roles = new List<string>();
            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(context.Database.Connection.ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new System.Data.SqlClient.SqlCommand(@"
                        SELECT r.[Name]
                        FROM Bravatix_Roles r
                        JOIN Bravatix_UserRoles ur ON ur.RoleID = r.ID
                        JOIN Bravatix_Users u ON u.ID = ur.UserID
                        WHERE u.Username = @login", conn))
                    {
                        // The login is sent as a parameter rather than concatenated into the SQL
                        // text.
                        cmd.Parameters.AddWithValue("@login", MainForm.ActiveUserLogin);
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                roles.Add(reader.GetString(0));
                            }
                        }
                    }
                }
            }
            catch { }
            // Any failure is swallowed and yields an empty or partial list, which narrows the
            // pending view to requests addressed to the login itself.
            return roles;
        }

        /// <summary>
        /// Runs the base localization first, then replaces the window title and the designer's
        /// fixed button texts with translated ones; the null checks skip buttons that do not exist.
        /// </summary>
        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            this.Text = LanguageManager.T("Approval.RequestListTitle");
            if (btnApprove != null) btnApprove.Text = $"✅ {LanguageManager.T("Approval.ApproveAction")}";
            if (btnReject != null) btnReject.Text = $"❌ {LanguageManager.T("Approval.RejectAction")}";
        }

        /// <summary>
        /// Disposes the designer component container before the base form's own disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// ⚠️ CRITICAL: DevExpress Designer compatibility method - DO NOT REMOVE!
        /// This method is required for DevExpress Form Designer support.
        /// Variable references must match field declarations exactly.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.btnApprove = new DevExpress.XtraEditors.SimpleButton();
            this.btnReject = new DevExpress.XtraEditors.SimpleButton();
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            //
            // toolbarPanel
            //
            this.toolbarPanel.Controls.Add(this.btnApprove);
            this.toolbarPanel.Controls.Add(this.btnReject);
            this.toolbarPanel.Size = new System.Drawing.Size(1000, 60);
            //
            // btnApprove
            //
            this.btnApprove.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnApprove.Appearance.ForeColor = System.Drawing.Color.Green;
            this.btnApprove.Appearance.Options.UseFont = true;
            this.btnApprove.Appearance.Options.UseForeColor = true;
            this.btnApprove.Location = new System.Drawing.Point(450, 13);
            this.btnApprove.Name = "btnApprove";
            this.btnApprove.Size = new System.Drawing.Size(120, 34);
            this.btnApprove.TabIndex = 10;
            this.btnApprove.Text = "Onayla";
            this.btnApprove.Click += new System.EventHandler(this.btnApprove_Click);
            //
            // btnReject
            //
            this.btnReject.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnReject.Appearance.ForeColor = System.Drawing.Color.Red;
            this.btnReject.Appearance.Options.UseFont = true;
            this.btnReject.Appearance.Options.UseForeColor = true;
            this.btnReject.Location = new System.Drawing.Point(580, 13);
            this.btnReject.Name = "btnReject";
            this.btnReject.Size = new System.Drawing.Size(120, 34);
            this.btnReject.TabIndex = 11;
            this.btnReject.Text = "Reddet";
            this.btnReject.Click += new System.EventHandler(this.btnReject_Click);
            //
            // gridControl1
            //
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1000, 540);
            this.gridControl1.TabIndex = 2;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            //
            // gridView1
            //
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            //
            // ApprovalRequestListForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "ApprovalRequestListForm";
            this.Text = "Onay Bekleyen Belgeler";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}

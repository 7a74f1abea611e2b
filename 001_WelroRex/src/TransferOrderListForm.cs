/*
 * Shows the active company's warehouse transfer orders in a read-only DevExpress grid, newest
 * first, and offers new, edit, delete, approve and cancel actions on the selected row. LoadData
 * projects the orders into flat rows, limited by the user's warehouse data scope when that scope
 * lacks full access, then fills in status labels and warehouse names in memory. New and edit open
 * the modal process form. Approve and cancel go through TransferOrderService, while delete works
 * on the DbContext directly. Each action refreshes the list with RefreshData once it succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;
using WelroRex.Services;

namespace WelroRex
{
    /// <summary>
    /// Transfer Emirleri Listesi
    /// </summary>
    public class TransferOrderListForm : BaseListForm
    {
        /// <summary>
        /// Built once in the constructor from the main connection string and used only by the
        /// approve and cancel actions.
        /// </summary>
        private readonly TransferOrderService _service;

        /// <summary>
        /// Reports the TransferOrders permission to BaseListForm.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.TransferOrders;

        public TransferOrderListForm()
        {
            InitializeComponent();
            // The grid is registered with the base class before any data is loaded. LoadData and
            // the column helpers work through the base grid members.
            SetGridControl(gridControl1, gridView1);
            FormTitle = LanguageManager.T("Form.TransferOrder.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = false;

            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;

            // The service is created before the toolbar buttons are wired, so it always exists
            // when they are clicked.
            _service = new TransferOrderService(MainForm.ConnectionString);

            // Özel butonlar
            var btnApprove = new SimpleButton
            {
                Text = LanguageManager.T("Form.TransferOrder.Approve"),
                Width = 100,
                Height = 36
            };
            btnApprove.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            btnApprove.Click += (s, ev) => OnApproveOrder();
            // Both custom buttons are handed to the base toolbar through PriorityToolbarControls
            // rather than added to the form directly.
            PriorityToolbarControls.Add(btnApprove);

            var btnCancel = new SimpleButton
            {
                Text = LanguageManager.T("Form.TransferOrder.Cancel"),
                Width = 100,
                Height = 36
            };
            btnCancel.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            btnCancel.Click += (s, ev) => OnCancelOrder();
            PriorityToolbarControls.Add(btnCancel);

            // Loading runs last, once the grid, the toolbar flags and the service are all in
            // place.
            LoadData();
        }

        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            Text = LanguageManager.T("Form.TransferOrder.ListTitle");
        }

        protected override void LoadData()
        {
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                var query = ctx.transferOrders.Where(x => x.CompanyId == MainForm.ActiveCompanyId);

                var scope = MainForm.ActiveDataScope;
                // A null scope or a full-access scope leaves only the company filter. Otherwise an
                // order is shown if either end is allowed. With allowed warehouses {3}, an order
                // from 3 to 5 is listed, and an order from 5 to 7 is not.
                if (scope != null && !scope.HasFullAccess)
                {
                    // The ids are copied into a local list so Entity Framework can translate
                    // Contains into an IN clause.
                    var allowed = scope.AllowedWarehouseIds.ToList();
                    query = query.Where(x => allowed.Contains(x.SourceWarehouseId) || allowed.Contains(x.TargetWarehouseId));
                }

                // The projection runs in SQL, so the status is carried as an int. Localized labels
                // and names are filled in after ToList, because LanguageManager cannot be
                // translated into SQL.
                var orders = query.OrderByDescending(x => x.OrderDate)
                    .Select(x => new TransferOrderListRow
                    {
                        ID = x.ID,
                        OrderNo = x.OrderNo,
                        OrderDate = x.OrderDate,
                        StatusInt = (int)x.Status,
                        Description = x.Description,
                        SourceWarehouseId = x.SourceWarehouseId,
                        TargetWarehouseId = x.TargetWarehouseId,
                        RequestedBy = x.RequestedBy,
                        ApprovedBy = x.ApprovedBy,
                        ApprovedDate = x.ApprovedDate,
                        CompletedDate = x.CompletedDate,
                        CreateDate = x.CreateDate
                    })
                    .ToList();

                // Loads every warehouse name in one query, not filtered by company, so names can
                // be looked up per row without a query for each order.
                var warehouses = ctx.warehouses.Select(w => new { w.ID, w.Name })
                    .ToDictionary(w => w.ID, w => w.Name);

                foreach (var o in orders)
                {
                    o.StatusText = GetStatusText((TransferOrderStatus)o.StatusInt);
                    // A warehouse id with no matching record shows as an empty name rather than
                    // throwing.
                    o.SourceWarehouseName = warehouses.ContainsKey(o.SourceWarehouseId) ? warehouses[o.SourceWarehouseId] : "";
                    o.TargetWarehouseName = warehouses.ContainsKey(o.TargetWarehouseId) ? warehouses[o.TargetWarehouseId] : "";
                }

                // The rows are wrapped in a new BindingList on every load, replacing the previous
                // data source.
                mainGridControl.DataSource = new BindingList<TransferOrderListRow>(orders);
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            // Each visible column is appended after the ones set before it, so the order of these
            // calls is the on-screen column order.
            SetColumn("ID", "ID", 60, false);
            SetColumn("OrderNo", LanguageManager.T("Form.TransferOrder.OrderNo"), 130);
            SetColumn("OrderDate", LanguageManager.T("Form.TransferOrder.OrderDate"), 110);
            SetColumn("SourceWarehouseName", LanguageManager.T("Form.TransferOrder.SourceWarehouse"), 160);
            SetColumn("TargetWarehouseName", LanguageManager.T("Form.TransferOrder.TargetWarehouse"), 160);
            SetColumn("Description", LanguageManager.T("Common.Description"), 250);
            SetColumn("StatusText", LanguageManager.T("Common.Status"), 100);
            SetColumn("RequestedBy", LanguageManager.T("Form.TransferOrder.RequestedBy"), 120);
            SetColumn("ApprovedBy", LanguageManager.T("Form.TransferOrder.ApprovedBy"), 120);
            SetColumn("ApprovedDate", LanguageManager.T("Form.TransferOrder.ApprovedDate"), 110, false);
            SetColumn("CompletedDate", LanguageManager.T("Form.TransferOrder.CompletedDate"), 110, false);
            SetColumn("CreateDate", LanguageManager.T("Common.CreateDate"), 140, false);

            // StatusInt ve ID'leri gizle
            SetColumn("StatusInt", "", 0, false);
            // These values are kept on the row for the action checks but never shown.
            SetColumn("SourceWarehouseId", "", 0, false);
            SetColumn("TargetWarehouseId", "", 0, false);

            // Format
            FormatDateColumn("OrderDate", "dd.MM.yyyy");
            FormatDateColumn("ApprovedDate", "dd.MM.yyyy HH:mm");
            FormatDateColumn("CompletedDate", "dd.MM.yyyy HH:mm");
            FormatDateColumn("CreateDate", "dd.MM.yyyy HH:mm");
        }

        #region Event Handlers

        protected override void OnNewRecord()
        {
            using (var frm = new TransferOrderProcessForm())
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                // The list is reloaded only when the dialog reports OK.
                if (frm.ShowDialog(this) == DialogResult.OK)
                    RefreshData();
            }
        }

        protected override void OnEditRecord()
        {
            var selected = GetSelectedRecord<TransferOrderListRow>();
            // With no selected row the action does nothing, and the other actions follow the same
            // rule.
            if (selected == null) return;

            using (var frm = new TransferOrderProcessForm(selected.ID))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                if (frm.ShowDialog(this) == DialogResult.OK)
                    RefreshData();
            }
        }

        protected override void OnDeleteRecord()
        {
            var selected = GetSelectedRecord<TransferOrderListRow>();
            if (selected == null) return;

            // This first check uses the grid row, which may be stale. It saves a confirmation
            // prompt for orders that clearly cannot be deleted.
            if (selected.StatusInt != (int)TransferOrderStatus.Draft)
            {
                ShowWarning(LanguageManager.T("Form.TransferOrder.OnlyDraftCanDelete"));
                return;
            }

            if (!BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Form.TransferOrder.DeleteConfirm"), selected.OrderNo)))
                return;

            TryExecute(() =>
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var order = ctx.transferOrders.Find(selected.ID);
                    // The status is checked again against the database, since the order may have
                    // been approved after the grid was loaded. If the order no longer exists, its
                    // lines are still removed and the success message is shown.
                    if (order != null && (int)order.Status != (int)TransferOrderStatus.Draft)
                    {
                        ShowWarning(LanguageManager.T("Form.TransferOrder.OnlyDraftCanDelete"));
                        RefreshData();
                        // This return leaves only the lambda, so no success message is shown and
                        // the refresh above has already updated the list.
                        return;
                    }

                    // Satırları sil
                    var lines = ctx.transferOrderLines.Where(l => l.TransferOrderId == selected.ID).ToList();
                    // The lines are removed together with the header in one SaveChanges, so both
                    // are deleted or neither is.
                    ctx.transferOrderLines.RemoveRange(lines);

                    // Transfer emrini sil
                    if (order != null) ctx.transferOrders.Remove(order);

                    ctx.SaveChanges();
                }

                // The message and refresh run only if SaveChanges did not throw. Any exception is
                // handled by TryExecute with the delete error text.
                ShowInfo(LanguageManager.T("Form.TransferOrder.DeleteSuccess"));
                RefreshData();
            }, LanguageManager.T("Form.TransferOrder.DeleteError"));
        }

        private void OnApproveOrder()
        {
            var selected = GetSelectedRecord<TransferOrderListRow>();
            if (selected == null) return;

            if (selected.StatusInt != (int)TransferOrderStatus.Draft)
            {
                ShowWarning(LanguageManager.T("Form.TransferOrder.OnlyDraftCanApprove"));
                return;
            }

            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.TransferOrder.ApproveConfirm"), selected.OrderNo)))
                return;

            TryExecute(() =>
            {
                // The value returned by ApproveOrder is formatted into the success message as the
                // invoice number.
                var invoiceNo = _service.ApproveOrder(selected.ID, MainForm.ActiveUserLogin);
                ShowInfo(string.Format(LanguageManager.T("Form.TransferOrder.ApproveSuccess"), invoiceNo));
                RefreshData();
            }, LanguageManager.T("Form.TransferOrder.ApproveError"));
        }

        private void OnCancelOrder()
        {
            var selected = GetSelectedRecord<TransferOrderListRow>();
            if (selected == null) return;

            var status = (TransferOrderStatus)selected.StatusInt;
            // Cancelling is offered for every status except Completed and Cancelled. The status
            // comes from the grid row, and the service receives only the ID and the user login.
            if (status == TransferOrderStatus.Completed || status == TransferOrderStatus.Cancelled)
            {
                ShowWarning(LanguageManager.T("Form.TransferOrder.CannotCancel"));
                return;
            }

            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.TransferOrder.CancelConfirm"), selected.OrderNo)))
                return;

            TryExecute(() =>
            {
                _service.CancelOrder(selected.ID, MainForm.ActiveUserLogin);
                ShowInfo(LanguageManager.T("Form.TransferOrder.CancelSuccess"));
                RefreshData();
            }, LanguageManager.T("Form.TransferOrder.CancelError"));
        }

        #endregion

        #region Helpers

        private string GetStatusText(TransferOrderStatus status)
        {
            switch (status)
            {
                case TransferOrderStatus.Draft: return LanguageManager.T("Common.Draft");
                case TransferOrderStatus.PendingApproval: return LanguageManager.T("Common.PendingApproval");
                case TransferOrderStatus.Approved: return LanguageManager.T("Common.Approved");
                case TransferOrderStatus.Completed: return LanguageManager.T("Common.Completed");
                case TransferOrderStatus.Cancelled: return LanguageManager.T("Common.Cancelled");
                // A value outside the known cases falls back to the enum's own ToString, such as
                // its name or number.
                default: return status.ToString();
            }
        }

        private void SetColumn(string fieldName, string caption, int width, bool visible = true)
        {
            // A field that has no column is silently skipped, so a renamed property drops its
            // formatting without an error.
            var col = mainGridView.Columns[fieldName];
            if (col == null) return;
            col.Caption = caption;
            col.Width = width;
            col.Visible = visible;
            // Setting VisibleIndex to the column count moves this column after all columns placed
            // so far. A hidden column keeps no visible index.
            if (visible) col.VisibleIndex = mainGridView.Columns.Count;
        }

        private void FormatDateColumn(string fieldName, string format)
        {
            var col = mainGridView.Columns[fieldName];
            if (col == null) return;
            // Only the display format changes, and the bound value stays a DateTime for sorting
            // and filtering.
            col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            col.DisplayFormat.FormatString = format;
        }

        #endregion

        #region Designer

        /// <summary>
        /// Disposes designer components before the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();

            // toolbarPanel
            this.toolbarPanel.Size = new System.Drawing.Size(1200, 60);

            // gridControl1
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1200, 540);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridView1 });

            // gridView1
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;

            // TransferOrderListForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "TransferOrderListForm";
            this.Text = "Transfer Emirleri";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// A flat row bound to the grid, projected in LoadData. StatusText and the two warehouse
        /// names are empty after the query and are filled in the loop that follows it.
        /// </summary>
        private class TransferOrderListRow
        {
            public int ID { get; set; }
            public string OrderNo { get; set; }
            public DateTime OrderDate { get; set; }
            /// <summary>
            /// The raw enum value, kept for the Draft, Completed and Cancelled checks in the action
            /// handlers.
            /// </summary>
            public int StatusInt { get; set; }
            public string StatusText { get; set; }
            public string Description { get; set; }
            public int SourceWarehouseId { get; set; }
            public int TargetWarehouseId { get; set; }
            public string SourceWarehouseName { get; set; }
            public string TargetWarehouseName { get; set; }
            public string RequestedBy { get; set; }
            public string ApprovedBy { get; set; }
            public DateTime? ApprovedDate { get; set; }
            public DateTime? CompletedDate { get; set; }
            public DateTime CreateDate { get; set; }
        }
    }
}

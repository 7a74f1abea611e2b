/*
 * Shows the active company's picking orders in a read-only grid and lets the user create, edit,
 * delete, start, complete or cancel them. LoadData reads orders for the active company and, unless
 * the data scope grants full access, only those in allowed warehouses. It projects them into list
 * rows and fills in status text and warehouse names in memory. Three extra toolbar buttons and the
 * base New/Edit/Delete hooks act on the single selected row. Each handler checks the row's cached
 * status, asks for confirmation, runs the change inside TryExecute and then reloads the grid
 * through RefreshData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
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
    /// A list form on BaseListForm that uses the base toolbar, grid helpers, selection lookup and
    /// error wrapper, and adds picking-order workflow actions.
    /// </summary>
    public class PickingOrderListForm : BaseListForm
    {
        /// <summary>
        /// Created once in the constructor and used only by the start, complete and cancel
        /// handlers; LoadData and delete use their own SuiteDbContext.
        /// </summary>
        private readonly PickingOrderService _service;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Reports AppPermission.PickingOrders to the base class as the module this form belongs
        /// to.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.PickingOrders;

        public PickingOrderListForm()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because gridControl1 and gridView1 are only created
            // there.
            SetGridControl(this.gridControl1, this.gridView1);

            FormTitle = LanguageManager.T("Form.PickingOrder.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = false;

            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;

            // Built before the buttons are wired so the click lambdas never see a null service.
            _service = new PickingOrderService(MainForm.ConnectionString);

            // Toplama butonları
            var startPickBtn = new SimpleButton
            {
                Text = LanguageManager.T("Form.PickingOrder.StartPicking"),
                Width = 130,
                Height = 36
            };
            startPickBtn.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            startPickBtn.Click += (s, ev) => OnStartPicking();
            // The buttons are only queued in the base class's PriorityToolbarControls list; their
            // placement on the toolbar is left to the base form.
            PriorityToolbarControls.Add(startPickBtn);

            var completeBtn = new SimpleButton
            {
                Text = LanguageManager.T("Form.PickingOrder.Complete"),
                Width = 100,
                Height = 36
            };
            completeBtn.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            completeBtn.Click += (s, ev) => OnCompleteOrder();
            PriorityToolbarControls.Add(completeBtn);

            var cancelBtn = new SimpleButton
            {
                Text = LanguageManager.T("Form.PickingOrder.Cancel"),
                Width = 100,
                Height = 36
            };
            cancelBtn.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            cancelBtn.Click += (s, ev) => OnCancelOrder();
            PriorityToolbarControls.Add(cancelBtn);

            // Runs last, after the grid is registered, so the first load binds to the
            // designer-created grid.
            LoadData();
        }

        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            this.Text = LanguageManager.T("Form.PickingOrder.ListTitle");
        }

        protected override void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Toplama emirleri — CompanyId filtresi, ardından izinli depo filtresi
                var query = db.pickingOrders
                    .Where(x => x.CompanyId == MainForm.ActiveCompanyId);

                // A null scope gets no warehouse filter, the same as a scope with full access.
                var scope = MainForm.ActiveDataScope;
                if (scope != null && !scope.HasFullAccess)
                {
                    // The allowed IDs are copied into a list before the query uses them in
                    // Contains. An empty list matches nothing, so the grid shows no orders.
                    var allowed = scope.AllowedWarehouseIds.ToList();
                    query = query.Where(x => allowed.Contains(x.WarehouseId));
                }

                // Newest order date comes first. Status is carried as an int here and turned into
                // text only after ToList, because GetStatusText is a C# method that runs in
                // memory.
                var orders = query.OrderByDescending(x => x.OrderDate)
                    .Select(x => new PickingOrderListRow
                    {
                        ID = x.ID,
                        OrderNo = x.OrderNo,
                        OrderDate = x.OrderDate,
                        StatusInt = (int)x.Status,
                        Description = x.Description,
                        WarehouseId = x.WarehouseId,
                        RequestedBy = x.RequestedBy,
                        CompletedBy = x.CompletedBy,
                        CompletedDate = x.CompletedDate,
                        CreateDate = x.CreateDate
                    })
                    .ToList();

                // Depo isimlerini doldur
                var warehouseNames = db.warehouses
                    .Select(w => new { w.ID, w.Name })
                    .ToDictionary(w => w.ID, w => w.Name);

                // The warehouse dictionary holds every warehouse, not just the active company's,
                // and is read once per load instead of once per row.
                foreach (var o in orders)
                {
                    o.StatusText = GetStatusText((PickingOrderStatus)o.StatusInt);
                    // An order whose WarehouseId has no matching warehouse, for example 7 when no
                    // warehouse 7 exists, shows an empty name instead of throwing.
                    o.WarehouseName = warehouseNames.ContainsKey(o.WarehouseId) ? warehouseNames[o.WarehouseId] : "";
                }

                // A new BindingList is bound on every load and replaces the previous data source.
                mainGridControl.DataSource = new BindingList<PickingOrderListRow>(orders);
            }
        }

        /// <summary>
        /// Base setup runs first, and the columns are then adjusted in the order listed here.
        /// </summary>
        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            // Each visible call puts its column last, so the order of these calls sets the
            // left-to-right order. ID, CompletedDate and CreateDate stay hidden.
            SetColumn("ID", "ID", 60, false);
            SetColumn("OrderNo", LanguageManager.T("Form.PickingOrder.OrderNo"), 130);
            SetColumn("OrderDate", LanguageManager.T("Form.PickingOrder.OrderDate"), 110);
            SetColumn("WarehouseName", LanguageManager.T("Common.Warehouse"), 160);
            SetColumn("Description", LanguageManager.T("Common.Description"), 250);
            SetColumn("StatusText", LanguageManager.T("Common.Status"), 100);
            SetColumn("RequestedBy", LanguageManager.T("Form.PickingOrder.RequestedBy"), 120);
            SetColumn("CompletedBy", LanguageManager.T("Form.PickingOrder.CompletedBy"), 120);
            SetColumn("CompletedDate", LanguageManager.T("Form.PickingOrder.CompletedDate"), 110, false);
            SetColumn("CreateDate", LanguageManager.T("Common.CreateDate"), 140, false);

            // The raw status and warehouse ID stay bound but are hidden, because the workflow
            // handlers read StatusInt from the selected row.
            SetColumn("StatusInt", "", 0, false);
            SetColumn("WarehouseId", "", 0, false);

            FormatDateColumn("OrderDate", "dd.MM.yyyy");
            FormatDateColumn("CompletedDate", "dd.MM.yyyy HH:mm");
            FormatDateColumn("CreateDate", "dd.MM.yyyy HH:mm");
        }

        /// <summary>
        /// The process form is opened with no ID. The list reloads only when the dialog returns OK.
        /// </summary>
        protected override void OnNewRecord()
        {
            using (var form = new PickingOrderProcessForm())
            {
                form.StartPosition = FormStartPosition.CenterParent;
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnEditRecord()
        {
            var selected = GetSelectedRecord<PickingOrderListRow>();
            if (selected == null) return;
            // The process form is opened with the selected order's ID. Cancelling the dialog
            // leaves the grid as it is.
            using (var form = new PickingOrderProcessForm(selected.ID))
            {
                form.StartPosition = FormStartPosition.CenterParent;
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnDeleteRecord()
        {
            var selected = GetSelectedRecord<PickingOrderListRow>();
            if (selected == null) return;

            // This first check uses the row as it was when the grid was last loaded, and the
            // warning avoids asking a needless confirmation.
            if (selected.StatusInt != 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.PickingOrder.OnlyDraftCanDelete"));
                return;
            }

            if (!BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Form.PickingOrder.DeleteConfirm"), selected.OrderNo))) return;

            TryExecute(() =>
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var po = db.pickingOrders.Find(selected.ID);
                    // The status is checked again against the database, since it may have changed
                    // after the grid loaded. The reload then shows the current state. This return
                    // exits only the lambda.
                    if (po != null && (int)po.Status != 0)
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Form.PickingOrder.OnlyDraftCanDelete"));
                        RefreshData();
                        return;
                    }

                    // Lines and header are removed under one SaveChanges. If the header is already
                    // gone, its remaining lines are still deleted.
                    var lines = db.pickingOrderLines.Where(l => l.PickingOrderId == selected.ID).ToList();
                    db.pickingOrderLines.RemoveRange(lines);

                    if (po != null) db.pickingOrders.Remove(po);

                    db.SaveChanges();
                }

                // The success message and the reload are inside TryExecute, so a failure there is
                // also reported with the delete error text.
                BravatixMessageBox.ShowInfo(LanguageManager.T("Form.PickingOrder.DeleteSuccess"));
                RefreshData();
            }, LanguageManager.T("Form.PickingOrder.DeleteError"));
        }

        private void OnStartPicking()
        {
            var selected = GetSelectedRecord<PickingOrderListRow>();
            if (selected == null) return;

            // Only a row whose status value is 0 may start. The transition itself is done by the
            // service with the active user's login.
            if (selected.StatusInt != 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.PickingOrder.OnlyDraftCanStart"));
                return;
            }

            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.PickingOrder.StartPickingConfirm"), selected.OrderNo))) return;

            TryExecute(() =>
            {
                _service.StartPicking(selected.ID, MainForm.ActiveUserLogin);
                BravatixMessageBox.ShowInfo(LanguageManager.T("Form.PickingOrder.StartPickingSuccess"));
                RefreshData();
            }, LanguageManager.T("Form.PickingOrder.StartPickingError"));
        }

        private void OnCompleteOrder()
        {
            var selected = GetSelectedRecord<PickingOrderListRow>();
            if (selected == null) return;

            // Completion requires status value 1. Any other value shows the warning and stops
            // before the service is called.
            if (selected.StatusInt != 1)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.PickingOrder.OnlyInProgressCanComplete"));
                return;
            }

            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.PickingOrder.CompleteConfirm"), selected.OrderNo))) return;

            TryExecute(() =>
            {
                // The integer that CompleteOrder returns is formatted into the success message
                // through the localized format string.
                int movims = _service.CompleteOrder(selected.ID, MainForm.ActiveUserLogin);
                BravatixMessageBox.ShowInfo(string.Format(LanguageManager.T("Form.PickingOrder.CompleteSuccess"), movims));
                RefreshData();
            }, LanguageManager.T("Form.PickingOrder.CompleteError"));
        }

        private void OnCancelOrder()
        {
            var selected = GetSelectedRecord<PickingOrderListRow>();
            if (selected == null) return;

            var status = (PickingOrderStatus)selected.StatusInt;
            // Cancel is refused only for Completed and Cancelled. Every other value passes,
            // including values outside the named ones.
            if (status == PickingOrderStatus.Completed || status == PickingOrderStatus.Cancelled)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.PickingOrder.CannotCancel"));
                return;
            }

            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.PickingOrder.CancelConfirm"), selected.OrderNo))) return;

            TryExecute(() =>
            {
                _service.CancelOrder(selected.ID, MainForm.ActiveUserLogin);
                BravatixMessageBox.ShowInfo(LanguageManager.T("Form.PickingOrder.CancelSuccess"));
                RefreshData();
            }, LanguageManager.T("Form.PickingOrder.CancelError"));
        }

        /// <summary>
        /// Maps each named status to its localized text. Any other value falls back to ToString, so
        /// an undefined value 9 shows as "9".
        /// </summary>
        private string GetStatusText(PickingOrderStatus status)
        {
            switch (status)
            {
                case PickingOrderStatus.Draft: return LanguageManager.T("Common.Draft");
                case PickingOrderStatus.InProgress: return LanguageManager.T("Common.InProgress");
                case PickingOrderStatus.Completed: return LanguageManager.T("Common.Completed");
                case PickingOrderStatus.Cancelled: return LanguageManager.T("Common.Cancelled");
                default: return status.ToString();
            }
        }

        /// <summary>
        /// A field name with no matching grid column is ignored without error, so a renamed row
        /// property just loses its caption and width.
        /// </summary>
        private void SetColumn(string fieldName, string caption, int width, bool visible = true)
        {
            var col = mainGridView.Columns[fieldName];
            if (col == null) return;
            col.Caption = caption;
            col.Width = width;
            col.Visible = visible;
            // Columns.Count is past every existing index, which puts this column at the far right
            // of the visible columns.
            if (visible) col.VisibleIndex = mainGridView.Columns.Count;
        }

        /// <summary>
        /// Sets a DateTime display format on an existing column and does nothing if the column is
        /// absent.
        /// </summary>
        private void FormatDateColumn(string fieldName, string format)
        {
            var col = mainGridView.Columns[fieldName];
            if (col == null) return;
            col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            col.DisplayFormat.FormatString = format;
        }

        // ==========================================
        // LİSTE SATIRI
        // ==========================================

        private class PickingOrderListRow
        {
            public int ID { get; set; }
            public string OrderNo { get; set; }
            public DateTime OrderDate { get; set; }
            /// <summary>
            /// Holds the PickingOrderStatus value as an int. Handlers compare it with 0 or 1, or
            /// cast it back to the enum.
            /// </summary>
            public int StatusInt { get; set; }
            /// <summary>
            /// Empty after the query and filled by the loop in LoadData.
            /// </summary>
            public string StatusText { get; set; }
            public string Description { get; set; }
            public int WarehouseId { get; set; }
            /// <summary>
            /// Filled from the warehouse dictionary, or set to empty when no warehouse matches.
            /// </summary>
            public string WarehouseName { get; set; }
            public string RequestedBy { get; set; }
            public string CompletedBy { get; set; }
            public DateTime? CompletedDate { get; set; }
            public DateTime CreateDate { get; set; }
        }


        #region Component Designer generated code

        /// <summary>
        /// Disposes the designer container when disposing is true, then always lets the base form
        /// release its own resources.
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
        /// Builds the fill-docked, non-editable grid. Giving the grid child index 0 last makes it
        /// dock after the other controls, so it fills the space they leave.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolbarPanel
            // 
            this.toolbarPanel.Size = new System.Drawing.Size(1200, 60);
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1200, 540);
            this.gridControl1.TabIndex = 1;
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
            // PickingOrderListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "PickingOrderListForm";
            this.Text = "Toplama Emirleri";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Created in InitializeComponent and passed to the base class through SetGridControl.
        /// Other methods reach them only through mainGridControl and mainGridView.
        /// </summary>
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
    }
}

/*
 * Shows the active company's put-away orders in a grid, limited to the warehouses the active data
 * scope allows, with toolbar actions to create, edit, delete, start, complete and cancel them.
 * LoadData reads the orders newest first, copies them into a flat row class, and fills in status
 * text and warehouse names before binding the rows to the grid. ConfigureGridColumns then sets
 * captions, widths, visibility and date formats by field name. Each action reads the selected row,
 * checks its status, asks for confirmation and runs inside TryExecute. Every successful action
 * reloads the grid, so later status checks see current data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;
using WelroRex.Services;

namespace WelroRex
{
    public class PutAwayOrderListForm : BaseListForm
    {
        /// <summary>
        /// Created once in the constructor and shared by the start, complete and cancel actions;
        /// delete does not use it and works on its own database context.
        /// </summary>
        private readonly PutAwayOrderService _service;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        /// <summary>
        /// Links the form to the put-away orders permission through the base class property.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.PutAwayOrders;

        /// <summary>
        /// Flat row bound to the grid. StatusInt and WarehouseId are kept next to their display
        /// texts so the action handlers can compare raw status values while those columns stay
        /// hidden.
        /// </summary>
        private class PutAwayOrderListRow
        {
            public int ID { get; set; }
            public string OrderNo { get; set; }
            public DateTime OrderDate { get; set; }
            public int StatusInt { get; set; }
            public string StatusText { get; set; }
            public string Description { get; set; }
            public int WarehouseId { get; set; }
            public string WarehouseName { get; set; }
            public string RequestedBy { get; set; }
            public string CompletedBy { get; set; }
            public DateTime? CompletedDate { get; set; }
            public DateTime CreateDate { get; set; }
        }

        public PutAwayOrderListForm()
        {
            InitializeComponent();
            // Must run before LoadData, because LoadData binds to mainGridControl and the column
            // helpers read mainGridView.
            SetGridControl(gridControl1, gridView1);

            FormTitle = LanguageManager.T("Form.PutAwayOrder.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = false;

            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;

            // Built before the toolbar buttons whose handlers call it.
            _service = new PutAwayOrderService(MainForm.ConnectionString);

            // Each extra button goes into PriorityToolbarControls and calls a handler that works
            // on the currently selected row.
            var btnStart = new DevExpress.XtraEditors.SimpleButton
            {
                Text = LanguageManager.T("Form.PutAwayOrder.StartPutAway"),
                Width = 140,
                Height = 36
            };
            btnStart.Appearance.Font = new System.Drawing.Font("Tahoma", 9f);
            btnStart.Click += (s, ev) => OnStartPutAway();
            PriorityToolbarControls.Add(btnStart);

            var btnComplete = new DevExpress.XtraEditors.SimpleButton
            {
                Text = LanguageManager.T("Form.PutAwayOrder.Complete"),
                Width = 100,
                Height = 36
            };
            btnComplete.Appearance.Font = new System.Drawing.Font("Tahoma", 9f);
            btnComplete.Click += (s, ev) => OnCompleteOrder();
            PriorityToolbarControls.Add(btnComplete);

            var btnCancel = new DevExpress.XtraEditors.SimpleButton
            {
                Text = LanguageManager.T("Form.PutAwayOrder.Cancel"),
                Width = 100,
                Height = 36
            };
            btnCancel.Appearance.Font = new System.Drawing.Font("Tahoma", 9f);
            btnCancel.Click += (s, ev) => OnCancelOrder();
            PriorityToolbarControls.Add(btnCancel);

            // Loads the grid as the last step of construction, after the grid and toolbar options
            // are set.
            LoadData();
        }

        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            this.Text = LanguageManager.T("Form.PutAwayOrder.ListTitle");
        }

        protected override void LoadData()
        {
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Yerleştirme Emirleri — firma + depo filtresi
                var query = ctx.putAwayOrders.Where(x => x.CompanyId == MainForm.ActiveCompanyId);
                var scope = MainForm.ActiveDataScope;
                // A null scope or a scope with full access leaves the warehouse filter off, so the
                // company filter alone applies.
                if (scope != null && !scope.HasFullAccess)
                {
                    // Copied into a list so the query can turn Contains into a membership test on
                    // WarehouseId.
                    var allowed = scope.AllowedWarehouseIds.ToList();
                    query = query.Where(x => allowed.Contains(x.WarehouseId));
                }
                // Runs the query here. Status text and warehouse names are filled in later in
                // memory, because GetStatusText and the dictionary lookup cannot run inside the
                // database query.
                var orders = query.OrderByDescending(x => x.OrderDate).ToList();

                // 1. DTO oluştur
                var rows = orders.Select(x => new PutAwayOrderListRow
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
                }).ToList();

                // 2. Depoları Dictionary'ye al
                var warehouseDict = ctx.warehouses
                    .Select(w => new { w.ID, w.Name })
                    .ToDictionary(w => w.ID, w => w.Name);

                // 3. DTO üzerindeki StatusText ve WarehouseName alanlarını doldur
                foreach (var row in rows)
                {
                    // Turns the stored int back into the enum so GetStatusText can pick a
                    // localized label.
                    row.StatusText = GetStatusText((PutAwayOrderStatus)row.StatusInt);
                    // The warehouse dictionary covers every warehouse with no company filter. An
                    // order whose WarehouseId is not in it, for example 7 when no warehouse 7
                    // exists, shows an empty name.
                    row.WarehouseName = warehouseDict.ContainsKey(row.WarehouseId)
                        ? warehouseDict[row.WarehouseId]
                        : "";
                }

                // 4. DTO listesi üzerinden BindingList oluştur
                mainGridControl.DataSource = new System.ComponentModel.BindingList<PutAwayOrderListRow>(rows);
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            // Each visible column is moved to the end as it is set, so the on-screen order follows
            // the order of these calls. Hidden ones keep their place but are not shown.
            SetColumn("ID", "ID", 60, visible: false);
            SetColumn("OrderNo", LanguageManager.T("Form.PutAwayOrder.OrderNo"), 130);
            SetColumn("OrderDate", LanguageManager.T("Form.PutAwayOrder.OrderDate"), 110);
            SetColumn("WarehouseName", LanguageManager.T("Form.PutAwayOrder.Warehouse"), 160);
            SetColumn("Description", LanguageManager.T("Common.Description"), 250);
            SetColumn("StatusText", LanguageManager.T("Common.Status"), 100);
            SetColumn("RequestedBy", LanguageManager.T("Form.PutAwayOrder.RequestedBy"), 120);
            SetColumn("CompletedBy", LanguageManager.T("Form.PutAwayOrder.CompletedBy"), 120);
            SetColumn("CompletedDate", LanguageManager.T("Form.PutAwayOrder.CompletedDate"), 110, visible: false);
            SetColumn("CreateDate", LanguageManager.T("Common.CreateDate"), 140, visible: false);
            // The raw status and warehouse id columns are hidden and get zero width. They exist
            // only for the handlers.
            SetColumn("StatusInt", "", 0, visible: false);
            SetColumn("WarehouseId", "", 0, visible: false);

            // Only the order date drops the time. The completion and creation dates show hours and
            // minutes.
            FormatDateColumn("OrderDate", "dd.MM.yyyy");
            FormatDateColumn("CompletedDate", "dd.MM.yyyy HH:mm");
            FormatDateColumn("CreateDate", "dd.MM.yyyy HH:mm");
        }

        protected override void OnNewRecord()
        {
            using (var frm = new PutAwayOrderProcessForm())
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                // The grid reloads only when the dialog returns OK. Cancelling the dialog leaves
                // the list as it is.
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnEditRecord()
        {
            var selected = GetSelectedRecord<PutAwayOrderListRow>();
            if (selected == null) return;

            // Passing the ID opens the same process form on an existing order instead of a new
            // one.
            using (var frm = new PutAwayOrderProcessForm(selected.ID))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnDeleteRecord()
        {
            var selected = GetSelectedRecord<PutAwayOrderListRow>();
            if (selected == null) return;

            // SADECE TASLAK ise silinebilir
            if (selected.StatusInt != (int)PutAwayOrderStatus.Draft)
            {
                // This first check uses the grid row, which may be out of date. The status is
                // checked again against the database below.
                ShowWarning(LanguageManager.T("Form.PutAwayOrder.OnlyDraftCanDelete"));
                return;
            }

            if (!BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Form.PutAwayOrder.DeleteConfirm"), selected.OrderNo)))
                return;

            TryExecute(() =>
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Reads the order again so a status change made since the last load is caught
                    // before anything is removed.
                    var order = ctx.putAwayOrders.Find(selected.ID);
                    if (order != null && (int)order.Status != (int)PutAwayOrderStatus.Draft)
                    {
                        // Calling return inside the lambda skips the save and the success message.
                        // The grid is reloaded so the stale status is replaced.
                        ShowWarning(LanguageManager.T("Form.PutAwayOrder.OnlyDraftCanDelete"));
                        RefreshData();
                        return;
                    }

                    // Satırları sil
                    var lines = ctx.putAwayOrderLines.Where(l => l.PutAwayOrderId == selected.ID).ToList();
                    // Lines are marked for removal before the header, and both are written
                    // together by the single SaveChanges below.
                    ctx.putAwayOrderLines.RemoveRange(lines);

                    // Ana kaydı sil
                    if (order != null)
                    {
                        ctx.putAwayOrders.Remove(order);
                    }

                    ctx.SaveChanges();
                }

                ShowInfo(LanguageManager.T("Form.PutAwayOrder.DeleteSuccess"));
                RefreshData();
            }, LanguageManager.T("Form.PutAwayOrder.DeleteError"));
        }

        // Taslak emri başlatma
        private void OnStartPutAway()
        {
            var selected = GetSelectedRecord<PutAwayOrderListRow>();
            if (selected == null) return;

            // Only draft orders can be started. Other statuses stop here with a warning before any
            // service call.
            if (selected.StatusInt != (int)PutAwayOrderStatus.Draft)
            {
                ShowWarning(LanguageManager.T("Form.PutAwayOrder.OnlyDraftCanStart"));
                return;
            }

            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.PutAwayOrder.StartConfirm"), selected.OrderNo)))
            {
                return;
            }

            TryExecute(() =>
            {
                // The current user's login is passed as the acting user for the status change.
                _service.StartPutAway(selected.ID, MainForm.ActiveUserLogin);
                ShowInfo(LanguageManager.T("Form.PutAwayOrder.StartSuccess"));
                RefreshData();
            }, LanguageManager.T("Form.PutAwayOrder.StartError"));
        }

        // Emri tamamla
        private void OnCompleteOrder()
        {
            var selected = GetSelectedRecord<PutAwayOrderListRow>();
            if (selected == null) return;

            // SADECE DEVAM EDİYOR emirleri tamamlanabilir
            if (selected.StatusInt != (int)PutAwayOrderStatus.InProgress)
            {
                // Only in-progress orders reach the completion service call.
                ShowWarning(LanguageManager.T("Form.PutAwayOrder.OnlyInProgressCanComplete"));
                return;
            }

            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.PutAwayOrder.CompleteConfirm"), selected.OrderNo)))
                return;

            TryExecute(() =>
            {
                _service.CompleteOrder(selected.ID, MainForm.ActiveUserLogin);
                // Uses the success box rather than ShowInfo, unlike the other actions.
                BravatixMessageBox.ShowSuccess(LanguageManager.T("Form.PutAwayOrder.CompleteSuccess"));
                RefreshData();
            }, LanguageManager.T("Form.PutAwayOrder.CompleteError"));
        }

        // Emri iptal et
        private void OnCancelOrder()
        {
            var selected = GetSelectedRecord<PutAwayOrderListRow>();
            if (selected == null) return;

            // TAMAMLANMIŞ (2) ve İPTAL EDİLMİŞ (3) emirler iptal edilemez
            if (selected.StatusInt == (int)PutAwayOrderStatus.Completed ||
                selected.StatusInt == (int)PutAwayOrderStatus.Cancelled)
            {
                // Any status other than Completed or Cancelled passes this check, so both Draft
                // and InProgress orders can be cancelled.
                ShowWarning(LanguageManager.T("Form.PutAwayOrder.CannotCancel"));
                return;
            }

            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.PutAwayOrder.CancelConfirm"), selected.OrderNo)))
                return;

            TryExecute(() =>
            {
                _service.CancelOrder(selected.ID, MainForm.ActiveUserLogin);
                ShowInfo(LanguageManager.T("Form.PutAwayOrder.CancelSuccess"));
                RefreshData();
            }, LanguageManager.T("Form.PutAwayOrder.CancelError"));
        }

        /// <summary>
        /// Maps each known status to a localized label.
        /// </summary>
        private string GetStatusText(PutAwayOrderStatus status)
        {
            switch (status)
            {
                case PutAwayOrderStatus.Draft: return LanguageManager.T("Common.Draft");
                case PutAwayOrderStatus.InProgress: return LanguageManager.T("Common.InProgress");
                case PutAwayOrderStatus.Completed: return LanguageManager.T("Common.Completed");
                case PutAwayOrderStatus.Cancelled: return LanguageManager.T("Common.Cancelled");
                // A status value with no case falls back to its enum name, or to the number if it
                // has no name.
                default: return status.ToString();
            }
        }

        /// <summary>
        /// A field name with no matching grid column is skipped without error.
        /// </summary>
        private void SetColumn(string fieldName, string caption, int width, bool visible = true)
        {
            var col = mainGridView.Columns[fieldName];
            if (col != null)
            {
                col.Caption = caption;
                col.Width = width;
                col.Visible = visible;
                if (visible)
                    col.VisibleIndex = mainGridView.Columns.Count;
            }
        }

        /// <summary>
        /// Sets a date display format only. The cell values remain DateTime, and a missing column
        /// is skipped.
        /// </summary>
        private void FormatDateColumn(string fieldName, string format)
        {
            var col = mainGridView.Columns[fieldName];
            if (col != null)
            {
                col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                col.DisplayFormat.FormatString = format;
            }
        }

        #region Designer

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only when disposing is true and it was created, then
            // hands off to the base form.
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for designer support.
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
            // PutAwayOrderListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "PutAwayOrderListForm";
            this.Text = "Yerleştirme Emirleri";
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

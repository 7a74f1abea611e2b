/*
 * Lists the stock vouchers of one voucher type for the active company in a read-only DevExpress
 * grid, with new, edit and delete toolbar actions. LoadData queries the vouchers newest first,
 * narrows them to the data scope's allowed warehouses when the scope lacks full access, then fills
 * warehouse names and status text in memory from a preloaded warehouse dictionary.
 * ConfigureGridColumns sets captions, widths, visibility and date formats on columns named after
 * the row class properties. New and edit open StokFisProcessForm modally and reload the list on
 * OK; delete removes an unapproved voucher together with its lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using System.Data.Entity;
using WelroRex.Core.Entities;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Data;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Stok islem fisi liste formu.
    /// Belirli bir fis turu icin (Giris, Cikis, Transfer, vb.) listeleme yapar.
    /// </summary>
    public class StokFisListForm : BaseListForm
    {
        #region Fields

        /// <summary>
        /// Fixed for the form's lifetime: it filters both queries, builds the title key, is passed
        /// to the process form and decides whether the target warehouse column is shown.
        /// </summary>
        private readonly StockVoucherType _fisTuru;

        #endregion

        #region IForm Implementation

        protected override AppPermission? FormModule => AppPermission.StockSlips;

        #endregion

        #region Constructor

        /// <param name="fisTuru">Listelenecek fis turu.</param>
        public StokFisListForm(StockVoucherType fisTuru)
        {
            // Assigned before LoadData runs at the end of the constructor, because the queries
            // filter on it.
            _fisTuru = fisTuru;
            InitializeComponent();
            SetGridControl(gridControl1, gridView1);
            // The title key is built from the enum member name, so each voucher type needs its own
            // "Form.StokFis.<name>" entry.
            FormTitle = LanguageManager.T("Form.StokFis." + fisTuru.ToString()) + " " + LanguageManager.T("Common.List");
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;
            LoadData();
        }

        #endregion

        #region Override Methods

        protected override void ApplyLocalization()
        {
            // Uses one key for every voucher type, unlike the type-specific FormTitle set in the
            // constructor.
            Text = LanguageManager.T("Form.StokFis.ListTitle");
        }

        protected override void LoadData()
        {
            // All rows are materialized with ToList inside this block, so nothing reads from the
            // context after it is disposed.
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Depo isimlerini onceden alip map'e ekle (fallback: bos string)
                var depoMap = ctx.warehouses
                    .Select(w => new { w.ID, w.Name })
                    .ToDictionary(w => w.ID, w => w.Name);

                // Only stored columns are projected here; DepoAdi, HedefDepoAdi and Durum stay
                // empty until the loop below fills them.
                var voucherData = ctx.stockVouchers
                    .Where(x => x.CompanyId == MainForm.ActiveCompanyId && x.SlipType == _fisTuru)
                    .OrderByDescending(x => x.VoucherDate)
                    .Select(x => new StokFisListRow
                    {
                        ID = x.ID,
                        VoucherNo = x.VoucherNo,
                        VoucherDate = x.VoucherDate,
                        Description = x.Description,
                        WarehouseId = x.WarehouseId,
                        TargetWarehouseId = x.TargetWarehouseId,
                        CreateDate = x.CreateDate,
                        IsApproved = x.IsApproved
                    })
                    .ToList();

                // DataScope filtrele: sadece erisebilecegi depolarin fislerini goster
                var dataScope = MainForm.ActiveDataScope;
                // A null scope or full access keeps the first result; otherwise a second query
                // replaces it. Only the source warehouse is checked, so a transfer into an allowed
                // warehouse from a disallowed one is not listed.
                if (dataScope != null && !dataScope.HasFullAccess)
                {
                    // Copied into a local list so the Contains call can be translated into the SQL
                    // query.
                    var allowedWarehouses = dataScope.AllowedWarehouseIds.ToList();
                    voucherData = ctx.stockVouchers
                        .Where(x => x.CompanyId == MainForm.ActiveCompanyId && x.SlipType == _fisTuru
                                   && allowedWarehouses.Contains(x.WarehouseId))
                        .OrderByDescending(x => x.VoucherDate)
                        .Select(x => new StokFisListRow
                        {
                            ID = x.ID,
                            VoucherNo = x.VoucherNo,
                            VoucherDate = x.VoucherDate,
                            Description = x.Description,
                            WarehouseId = x.WarehouseId,
                            TargetWarehouseId = x.TargetWarehouseId,
                            CreateDate = x.CreateDate,
                            IsApproved = x.IsApproved
                        })
                        .ToList();
                }

                foreach (var row in voucherData)
                {
                    row.Durum = row.IsApproved ? LanguageManager.T("Common.Approved") : LanguageManager.T("Common.Draft");
                    // An unknown warehouse id gives an empty name, while HedefDepoAdi stays null
                    // when there is no target or the target id is not in the map.
                    row.DepoAdi = depoMap.ContainsKey(row.WarehouseId) ? depoMap[row.WarehouseId] : string.Empty;
                    if (row.TargetWarehouseId.HasValue)
                        if (depoMap.ContainsKey(row.TargetWarehouseId.Value)) row.HedefDepoAdi = depoMap[row.TargetWarehouseId.Value];
                }

                // The grid is bound to an in-memory BindingList, so it shows a snapshot until the
                // next LoadData or RefreshData.
                mainGridControl.DataSource = new BindingList<StokFisListRow>(voucherData);
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            // SetColumn silently skips names the grid has no column for, so a misspelled field
            // name leaves that column unconfigured.
            SetColumn("ID", "ID", 60, visible: false);
            SetColumn("VoucherNo", LanguageManager.T("Common.VoucherNo"), 130);
            SetColumn("VoucherDate", LanguageManager.T("Common.Date"), 100);
            SetColumn("DepoAdi", LanguageManager.T("Common.Warehouse"), 160);

            // Transfer fislerinde hedef depoyu goster
            bool isTransfer = _fisTuru == StockVoucherType.DepoAktarim;
            // The column always exists but is visible only when the type is DepoAktarim.
            SetColumn("HedefDepoAdi", LanguageManager.T("Common.TargetWarehouse"), 160, visible: isTransfer);

            SetColumn("Description", LanguageManager.T("Common.Description"), 300);
            SetColumn("Durum", LanguageManager.T("Common.Status"), 90);
            SetColumn("CreateDate", LanguageManager.T("Common.CreateDate"), 140, visible: false);

            FormatDateColumn("VoucherDate", "dd.MM.yyyy");
            FormatDateColumn("CreateDate", "dd.MM.yyyy HH:mm");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Setting VisibleIndex to the column count places each newly shown column after those
        /// shown before it, so the order of SetColumn calls decides the display order.
        /// </summary>
        private void SetColumn(string fieldName, string caption, int width, bool visible = true)
        {
            var col = mainGridView.Columns[fieldName];
            if (col == null) return;
            col.Caption = caption;
            col.Width = width;
            col.Visible = visible;
            if (visible)
                col.VisibleIndex = mainGridView.Columns.Count;
        }

        private void FormatDateColumn(string fieldName, string format)
        {
            var col = mainGridView.Columns[fieldName];
            if (col == null) return;
            // FormatType must be DateTime for the format string to be applied as a date pattern.
            col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            col.DisplayFormat.FormatString = format;
        }

        #endregion

        #region Toolbar Handlers

        protected override void OnNewRecord()
        {
            using (var frm = new StokFisProcessForm(_fisTuru))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                // The list is reloaded only when the dialog returns OK; a cancelled dialog leaves
                // the grid as it is.
                if (frm.ShowDialog(this) == DialogResult.OK)
                    RefreshData();
            }
        }

        protected override void OnEditRecord()
        {
            var selected = GetSelectedRecord<StokFisListRow>();
            // Without a selected row the action does nothing.
            if (selected == null) return;

            using (var frm = new StokFisProcessForm(_fisTuru, selected.ID))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                if (frm.ShowDialog(this) == DialogResult.OK)
                    RefreshData();
            }
        }

        protected override void OnDeleteRecord()
        {
            var selected = GetSelectedRecord<StokFisListRow>();
            if (selected == null) return;

            // The voucher number is formatted into the confirmation text; declining ends the
            // action before any database work.
            if (!BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Validation.ConfirmDeleteVoucher"), selected.VoucherNo), null)) return;

            // The delete runs inside TryExecute, which is given the delete-error text.
            TryExecute(delegate
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The voucher is read again from the database instead of trusting the grid
                    // row, so one deleted elsewhere since loading shows a warning.
                    var entity = ctx.stockVouchers.FirstOrDefault(x => x.ID == selected.ID);
                    if (entity == null)
                    {
                        ShowWarning(LanguageManager.T("Validation.RecordNotFound"), null);
                        return;
                    }

                    // Approved vouchers are refused, so only drafts can be deleted.
                    if (entity.IsApproved)
                    {
                        ShowWarning(LanguageManager.T("Validation.ApprovedSlipCannotDelete"), null);
                        return;
                    }

                    // Satirlari da sil
                    var lines = ctx.stockVoucherLines.Where(x => x.VoucherId == entity.ID).ToList();
                    // Lines and header are marked for removal first and committed by the single
                    // SaveChanges call, which writes both in one transaction.
                    ctx.stockVoucherLines.RemoveRange(lines);
                    ctx.stockVouchers.Remove(entity);
                    ctx.SaveChanges();
                }

                // Reached only after a successful save; the early returns above skip the message
                // and the refresh.
                ShowInfo(LanguageManager.T("Common.VoucherDeleted"), null);
                RefreshData();
            }, LanguageManager.T("Common.VoucherDeleteError"));
        }

        #endregion

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid fills the area under the 60-pixel toolbar, editing is turned off, and the group
        /// panel is hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            this.toolbarPanel.Size = new Size(1200, 60);
            this.gridControl1.Dock = DockStyle.Fill;
            this.gridControl1.Location = new Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new Size(1200, 540);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridView1 });
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1200, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "StokFisListForm";
            this.Text = "Stok İşlem Fişleri";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #region Row Class

        /// <summary>
        /// Property names must match the field names used in SetColumn and FormatDateColumn;
        /// WarehouseId and TargetWarehouseId feed the warehouse name lookup.
        /// </summary>
        private class StokFisListRow
        {
            public int ID { get; set; }
            public string VoucherNo { get; set; }
            public DateTime VoucherDate { get; set; }
            public string DepoAdi { get; set; }
            public string HedefDepoAdi { get; set; }
            public string Description { get; set; }
            public string Durum { get; set; }
            public bool IsApproved { get; set; }
            public int WarehouseId { get; set; }
            /// <summary>
            /// Nullable because only some vouchers have a target warehouse; the name lookup runs
            /// only when it has a value.
            /// </summary>
            public int? TargetWarehouseId { get; set; }
            public DateTime CreateDate { get; set; }
        }

        #endregion
    }
}

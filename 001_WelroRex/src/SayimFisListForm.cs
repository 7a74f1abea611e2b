/*
 * Lists the stock-count slips of the active company in a grid managed by BaseListForm and lets the
 * user add, edit or delete them. LoadData reads the slips into display rows, newest slip date
 * first, with the approval flag turned into a localized Approved or Draft text, and
 * ConfigureGridColumns sets captions, widths, visibility and date formats. New and edit open
 * SayimFisProcessForm as a dialog and reload the list only when it closes with OK. Delete asks for
 * confirmation, re-reads the slip and refuses approved ones.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DevExpress.XtraGrid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    public class SayimFisListForm : BaseListForm
    {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        /// <summary>
        /// Names the stock counting permission as this form's module for the base form.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.StockCounting;

        /// <summary>
        /// Flat display row for the grid; Durum holds the localized status text rather than the
        /// stored flag, so the auto-filter row matches the words shown.
        /// </summary>
        private class SayimFisListRow
        {
            public int ID { get; set; }
            public string FisNo { get; set; }
            public DateTime FisTarihi { get; set; }
            public string Aciklama { get; set; }
            public string Durum { get; set; }
            public DateTime CreateDate { get; set; }
        }

        public SayimFisListForm()
        {
            InitializeComponent();
            SetGridControl(gridControl1, gridView1);
            FormTitle = LanguageManager.T("Form.SayimFis.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = false;

            // Toolbar butonlarını göster
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;

            // Data is loaded here, after SetGridControl has handed the grid to the base form.
            LoadData();
        }

        protected override void ApplyLocalization()
        {
            this.Text = LanguageManager.T("Form.SayimFis.ListTitle");
        }

        protected override void LoadData()
        {
            // A fresh context per load means each refresh reads the current database state and
            // nothing stays tracked between loads.
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The first ToList runs the filtered, sorted query in the database; the projection
                // then runs in memory because it calls LanguageManager.T, which LINQ to Entities
                // cannot translate to SQL.
                var query = context.stockCounts
                    .Where(x => x.CompanyId == MainForm.ActiveCompanyId)
                    .OrderByDescending(x => x.FisTarihi)
                    .ToList()
                    .Select(x => new SayimFisListRow
                    {
                        ID = x.ID,
                        FisNo = x.FisNo,
                        FisTarihi = x.FisTarihi,
                        Aciklama = x.Aciklama,
                        Durum = x.Durum ? LanguageManager.T("Common.Approved") : LanguageManager.T("Common.Draft"),
                        CreateDate = x.CreateDate
                    })
                    .ToList();

                // Rows are SayimFisListRow objects, the type OnEditRecord and OnDeleteRecord
                // request from GetSelectedRecord.
                mainGridControl.DataSource = new BindingList<SayimFisListRow>(query);
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            // ID and CreateDate stay in the data but are hidden; the visible columns appear in the
            // order of these calls.
            SetColumn("ID", "ID", 60, false);
            SetColumn("FisNo", LanguageManager.T("Common.VoucherNo"), 130);
            SetColumn("FisTarihi", LanguageManager.T("Common.Date"), 100);
            SetColumn("Aciklama", LanguageManager.T("Common.Description"), 300);
            SetColumn("Durum", LanguageManager.T("Common.Status"), 90);
            SetColumn("CreateDate", LanguageManager.T("Common.CreateDate"), 140, false);

            // Tarih formatlaması
            var fisTarihiCol = mainGridView.Columns["FisTarihi"];
            if (fisTarihiCol != null)
            {
                fisTarihiCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                fisTarihiCol.DisplayFormat.FormatString = "dd.MM.yyyy";
            }

            var createDateCol = mainGridView.Columns["CreateDate"];
            if (createDateCol != null)
            {
                createDateCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                createDateCol.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
            }
        }

        private void SetColumn(string fieldName, string caption, int width, bool visible = true)
        {
            var col = mainGridView.Columns[fieldName];
            if (col != null)
            {
                col.Caption = caption;
                col.Width = width;
                col.Visible = visible;
                // Setting VisibleIndex to the column count moves each visible column to the end,
                // so the last call lands rightmost: FisNo, FisTarihi, Aciklama, Durum from left to
                // right. A field name missing from the view is skipped silently.
                if (visible)
                    col.VisibleIndex = mainGridView.Columns.Count;
            }
        }

        protected override void OnNewRecord()
        {
            using (var frm = new SayimFisProcessForm())
            {
                frm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                // Reload only when the dialog reports OK, so a cancelled entry leaves the list as
                // it was.
                if (frm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                    RefreshData();
            }
        }

        protected override void OnEditRecord()
        {
            var selected = GetSelectedRecord<SayimFisListRow>();
            if (selected == null) return;

            // Passing the row ID opens the existing slip, while the parameterless constructor in
            // OnNewRecord starts a new one.
            using (var frm = new SayimFisProcessForm(selected.ID))
            {
                frm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                if (frm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                    RefreshData();
            }
        }

        protected override void OnDeleteRecord()
        {
            var selected = GetSelectedRecord<SayimFisListRow>();
            if (selected == null) return;

            if (!BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Validation.ConfirmDeleteSayimFis"), selected.FisNo)))
                return;

            TryExecute(() =>
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The slip is read again rather than trusting the grid row, so a slip deleted
                    // or approved since the list was loaded is caught here.
                    var entity = context.stockCounts.FirstOrDefault(x => x.ID == selected.ID);
                    if (entity == null)
                    {
                        ShowWarning(LanguageManager.T("Validation.RecordNotFound"));
                        // This return leaves the whole lambda, so neither the success message nor
                        // the refresh runs; the same holds for the approved case below.
                        return;
                    }
                    // Approved slips (Durum true) are never deleted from this form.
                    if (entity.Durum)
                    {
                        ShowWarning(LanguageManager.T("Validation.ApprovedSlipCannotDelete"));
                        return;
                    }

                    context.stockCounts.Remove(entity);
                    context.SaveChanges();
                }

                ShowInfo(LanguageManager.T("Form.SayimFis.Deleted"));
                RefreshData();
            }, LanguageManager.T("Form.SayimFis.DeleteError"));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid fills the form; setting the toolbar's child index to 0 and then the grid's to 0
        /// leaves the grid at index 0, so it docks last and fills the space under the 60-pixel
        /// toolbar.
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
            // SayimFisListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "SayimFisListForm";
            this.Text = "Sayım Fişleri";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}

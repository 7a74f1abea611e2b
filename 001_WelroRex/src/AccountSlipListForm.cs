/*
 * Shows account slips in a read-only grid and lets the user add, edit or delete them. The
 * constructor registers the grid with the base list form, sets the toolbar and grid options, then
 * calls LoadData. LoadData opens a short-lived database context, limits slips to the active data
 * scope's branches, projects them into row objects newest-first and binds them to the grid. New
 * and edit open the processing dialog modally and reload only when it returns OK. Delete asks for
 * confirmation, refuses approved slips, removes the slip's lines before the slip and saves once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    public class AccountSlipListForm : BaseListForm
    {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        protected override AppPermission? FormModule => AppPermission.CurrentAccountSlips;

        public AccountSlipListForm()
        {
            InitializeComponent();
            SetGridControl(gridControl1, gridView1);

            FormTitle = LanguageManager.T("Form.AccountSlip.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = false;

            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = true;

            LoadData();
        }

        protected override void ApplyLocalization()
        {
        }

        protected override void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var query = db.accountSlips.AsQueryable();

                var scope = MainForm.ActiveDataScope;
                if (scope != null && !scope.HasFullAccess)
                {
                    var allowedBranches = scope.AllowedBranchIds.ToList();
                    // Slips with no branch stay visible under any scope. The allowed IDs are
                    // copied to a list first so that Contains can be used inside the query. For
                    // example, if branches 1 and 3 are allowed, a slip on branch 2 is hidden and a
                    // slip with no branch is shown.
                    query = query.Where(x => x.BranchId == null || allowedBranches.Contains(x.BranchId.Value));
                }

                // The projection runs inside the query, so only the listed fields are read.
                // Sorting by SlipDate descending puts the newest slips first.
                var data = query
                    .OrderByDescending(x => x.SlipDate)
                    .Select(x => new AccountSlipListRow
                    {
                        ID = x.ID,
                        SlipNumber = x.SlipNumber,
                        SlipDate = x.SlipDate,
                        SlipType = x.SlipType,
                        Description = x.Description,
                        IsApproved = x.IsApproved,
                        TotalDebit = x.TotalDebit,
                        TotalCredit = x.TotalCredit,
                        CreatedAt = x.CreatedAt
                    })
                    .ToList();

                // Each load replaces the grid's data source with a new BindingList built from this
                // snapshot.
                mainGridControl.DataSource = new BindingList<AccountSlipListRow>(data);
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();
            // The ID column exists but is hidden.
            SetColumn("ID", "ID", 60, false);
            SetColumn("SlipNumber", LanguageManager.T("Entity.AccountSlip.SlipNumber"), 130);
            SetColumn("SlipDate", LanguageManager.T("Common.Date"), 100);
            SetColumn("SlipType", LanguageManager.T("Common.Type"), 110);
            SetColumn("Description", LanguageManager.T("Common.Description"), 250);
            SetColumn("IsApproved", LanguageManager.T("Common.Approved"), 60);
            SetColumn("TotalDebit", LanguageManager.T("Entity.AccountSlip.TotalDebit"), 110);
            SetColumn("TotalCredit", LanguageManager.T("Entity.AccountSlip.TotalCredit"), 110);

            var dateCol = mainGridView.Columns["SlipDate"];
            if (dateCol != null)
            {
                dateCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                dateCol.DisplayFormat.FormatString = "dd.MM.yyyy";
            }
        }

        /// <summary>
        /// Fields that the view lacks are skipped silently. A visible column gets VisibleIndex
        /// equal to the column count, which places it last, so the order of the calls above sets
        /// the on-screen column order.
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

        protected override void OnNewRecord()
        {
            // Passes 0 as the slip ID, whereas edit passes the selected row's ID.
            using (var form = new AccountSlipProcessForm(0))
            {
                form.StartPosition = FormStartPosition.CenterParent;
                if (form.ShowDialog(this) == DialogResult.OK)
                    RefreshData();
            }
        }

        protected override void OnEditRecord()
        {
            var selected = GetSelectedRecord<AccountSlipListRow>();
            if (selected == null) return;

            using (var form = new AccountSlipProcessForm(selected.ID))
            {
                form.StartPosition = FormStartPosition.CenterParent;
                if (form.ShowDialog(this) == DialogResult.OK)
                    RefreshData();
            }
        }

        protected override void OnDeleteRecord()
        {
            var selected = GetSelectedRecord<AccountSlipListRow>();
            if (selected == null) return;

            // The user confirms before any database work starts. Cancelling leaves everything
            // unchanged.
            if (!BravatixMessageBox.AskDelete(LanguageManager.T("Common.DeleteConfirmMsg"))) return;

            TryExecute(() =>
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The slip is read again from the database, so the approval check uses stored
                    // data rather than the grid row.
                    var record = db.accountSlips.FirstOrDefault(x => x.ID == selected.ID);
                    if (record == null) return;

                    if (record.IsApproved)
                    {
                        ShowWarning(LanguageManager.T("Validation.ApprovedSlipCannotDelete"));
                        return;
                    }

                    // The slip's lines are queued for removal before the slip, and both removals
                    // are written by the single SaveChanges call below.
                    db.accountSlipLines.RemoveRange(db.accountSlipLines.Where(l => l.SlipId == record.ID));
                    db.accountSlips.Remove(record);
                    db.SaveChanges();
                }
                // Runs after the context is disposed. The early returns for a missing or approved
                // slip skip it, so the grid is not reloaded in those cases.
                RefreshData();
            }, LanguageManager.T("Common.ErrorDuringOperation"));
        }

        protected override void Dispose(bool disposing)
        {
            // Only components is disposed here; the rest is passed on to the base class.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();

            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();

            this.toolbarPanel.Size = new System.Drawing.Size(1200, 60);

            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1200, 540);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridView1 });

            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "AccountSlipListForm";
            this.Text = "Cari Hesap Fişleri";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// A flat snapshot of the slip fields that the grid shows, filled by the projection in
        /// LoadData and read back through GetSelectedRecord.
        /// </summary>
        private class AccountSlipListRow
        {
            public int ID { get; set; }
            public string SlipNumber { get; set; }
            public DateTime SlipDate { get; set; }
            public AccountSlipType SlipType { get; set; }
            public string Description { get; set; }
            public bool IsApproved { get; set; }
            public decimal TotalDebit { get; set; }
            public decimal TotalCredit { get; set; }
            public DateTime CreatedAt { get; set; }
        }
    }
}

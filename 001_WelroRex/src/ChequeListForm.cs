/*
 * Lists the active company's cheques in a read-only grid and lets the user add, edit or delete
 * them. LoadData builds one query: cheques are filtered by company and, for users without full
 * access, by allowed branch. Type, status and currency names come from fixed definitions and the
 * firm name from firms, all through left joins, and rows are sorted by due date into flat
 * ChequeRow objects. ConfigureGridColumns then hides the ID, sets localized captions and formats
 * amount and date columns. New and Edit open ChequeProcessForm as a dialog and refresh only when
 * it returns OK; Delete confirms, removes the row by ID in a fresh context and refreshes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Çek / senet listesi (BaseListForm'dan türetilmiş). Türü, durumu ve para birimi sabit tanımlardan
    /// (FixedDefinitions 1, 2, 3) adlarıyla gösterilir; Yeni/Düzenle ChequeProcessForm'u açar.
    /// </summary>
    public class ChequeListForm : BaseListForm
    {
        protected override AppPermission? FormModule => AppPermission.Cheques;

        /// <summary>
        /// The grid is registered with SetGridControl before LoadData runs, because LoadData binds
        /// its rows to mainGridControl.
        /// </summary>
        public ChequeListForm()
        {
            InitializeComponent();
            SetGridControl(gridControl1, gridView1);

            FormTitle = LanguageManager.T("Form.Cheque.ListTitle");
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

        protected override void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var query = db.cheques.Where(c => c.CompanyId == MainForm.ActiveCompanyId);

                var scope = MainForm.ActiveDataScope;
                // A null scope or one with full access adds no branch filter. Otherwise only
                // cheques in an allowed branch, or with no branch at all, are kept. A scoped user
                // therefore still sees every cheque whose BranchId is null.
                if (scope != null && !scope.HasFullAccess)
                {
                    // The allowed IDs are copied to a local list so that Contains can be used
                    // inside the query expression.
                    var allowedBranches = scope.AllowedBranchIds.ToList();
                    query = query.Where(c => c.BranchId == null || allowedBranches.Contains(c.BranchId.Value));
                }

                // Each join is a left join through DefaultIfEmpty, so a cheque whose type, status,
                // currency or firm ID has no matching row is still listed, with a null name in
                // that column. The three fixedDefinitions joins match on Id alone and do not
                // filter by definition Type.
                var rows = (from c in query
                            join t in db.fixedDefinitions on c.ChequeType equals t.Id into tj
                            from t in tj.DefaultIfEmpty()
                            join s in db.fixedDefinitions on c.Status equals s.Id into sj
                            from s in sj.DefaultIfEmpty()
                            join cur in db.fixedDefinitions on c.Currency equals cur.Id into cj
                            from cur in cj.DefaultIfEmpty()
                            join f in db.firms on c.FirmId equals f.ID into fj
                            from f in fj.DefaultIfEmpty()
                            orderby c.DueDate
                            select new ChequeRow
                            {
                                ID = c.ID,
                                ChequeNumber = c.ChequeNumber,
                                TypeName = t != null ? t.Name : null,
                                StatusName = s != null ? s.Name : null,
                                FirmName = f != null ? f.Definition : null,
                                BankName = c.BankName,
                                BranchName = c.BranchName,
                                Amount = c.Amount,
                                CurrencyCode = cur != null ? cur.Code : null,
                                IssueDate = c.IssueDate,
                                DueDate = c.DueDate,
                                IsEndorsed = c.IsEndorsed,
                                EndorsedTo = c.EndorsedTo
                            }).ToList();

                // Wrapping the rows in a BindingList gives the grid a list it can bind to and
                // track changes on.
                mainGridControl.DataSource = new BindingList<ChequeRow>(rows);
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            // ID stays in ChequeRow even though it is hidden, because edit and delete read it from
            // the selected row.
            var colId = mainGridView.Columns["ID"];
            if (colId != null) colId.Visible = false;

            // Each pair holds a ChequeRow property name and a localization key. A name with no
            // matching grid column is skipped by the null check below.
            var captions = new[]
            {
                new[] { "ChequeNumber", "Form.Cheque.ChequeNumber" },
                new[] { "TypeName", "Form.Cheque.ChequeType" },
                new[] { "StatusName", "Common.Status" },
                new[] { "FirmName", "Form.Cheque.Firm" },
                new[] { "BankName", "Form.Cheque.BankName" },
                new[] { "BranchName", "Form.Cheque.BranchName" },
                new[] { "Amount", "Common.Amount" },
                new[] { "CurrencyCode", "Common.Currency" },
                new[] { "IssueDate", "Form.Cheque.IssueDate" },
                new[] { "DueDate", "Common.DueDate" },
                new[] { "IsEndorsed", "Form.Cheque.IsEndorsed" },
                new[] { "EndorsedTo", "Form.Cheque.EndorsedTo" }
            };
            foreach (var pair in captions)
            {
                var column = mainGridView.Columns[pair[0]];
                if (column != null) column.Caption = LanguageManager.T(pair[1]);
            }

            var colAmount = mainGridView.Columns["Amount"];
            if (colAmount != null)
            {
                colAmount.DisplayFormat.FormatType = FormatType.Numeric;
                // N2 shows two decimals with group separators, for example 1234.5 becomes 1,234.50
                // under an en-US culture. The cell and the header are both right-aligned so that
                // amounts line up.
                colAmount.DisplayFormat.FormatString = "N2";
                colAmount.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
                colAmount.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            }

            foreach (var name in new[] { "IssueDate", "DueDate" })
            {
                var column = mainGridView.Columns[name];
                if (column == null) continue;
                column.DisplayFormat.FormatType = FormatType.DateTime;
                // Both date columns show day.month.four-digit year. The time part is not shown.
                column.DisplayFormat.FormatString = "dd.MM.yyyy";
            }
        }

        protected override void OnNewRecord()
        {
            var frm = new ChequeProcessForm();
            if (frm.ShowDialog() == DialogResult.OK) RefreshData();
        }

        protected override void OnEditRecord()
        {
            // GetSelectedRecord returns null when no row is selected, and the edit is then
            // silently skipped.
            var cheque = GetSelectedRecord<ChequeRow>();
            if (cheque == null) return;

            var frm = new ChequeProcessForm(cheque.ID);
            if (frm.ShowDialog() == DialogResult.OK) RefreshData();
        }

        protected override void OnDeleteRecord()
        {
            var cheque = GetSelectedRecord<ChequeRow>();
            if (cheque == null) return;

            // The confirmation text is formatted with the cheque number. Declining it ends the
            // method without touching the database.
            if (!BravatixMessageBox.AskDelete(LanguageManager.T("Form.Cheque.DeleteConfirm", cheque.ChequeNumber)))
                return;

            // The delete runs inside TryExecute with a localized error message. The success
            // message and the refresh happen only when the entity is still found. If another user
            // has already deleted it, nothing is shown and the grid is not refreshed.
            TryExecute(() =>
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var entity = db.cheques.Find(cheque.ID);
                    if (entity != null)
                    {
                        db.cheques.Remove(entity);
                        db.SaveChanges();
                        ShowInfo(LanguageManager.T("Common.RecordDeleted"));
                        RefreshData();
                    }
                }
            }, LanguageManager.T("Common.ErrorDuringOperation"));
        }

        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            // The window title is set again here so that it follows a language change. The
            // designer's Text value is only the initial Turkish title.
            Text = LanguageManager.T("Form.Cheque.ListTitle");
        }

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid is docked to fill the space below the base class's 60-pixel toolbarPanel. The
        /// two SetChildIndex calls fix the z-order so that docking lays out the toolbar and grid
        /// without overlap.
        /// </summary>
        private void InitializeComponent()
        {
            gridControl1 = new DevExpress.XtraGrid.GridControl();
            gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridControl1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).BeginInit();
            SuspendLayout();

            toolbarPanel.Size = new Size(1200, 60);

            gridControl1.Dock = DockStyle.Fill;
            gridControl1.Location = new Point(0, 60);
            gridControl1.MainView = gridView1;
            gridControl1.Name = "gridControl1";
            gridControl1.Size = new Size(1200, 540);
            gridControl1.TabIndex = 1;
            gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView1 });

            gridView1.GridControl = gridControl1;
            gridView1.Name = "gridView1";
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsView.ShowGroupPanel = false;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1200, 600);
            Controls.Add(gridControl1);
            Name = "ChequeListForm";
            Text = "Çek Listesi";
            Controls.SetChildIndex(toolbarPanel, 0);
            Controls.SetChildIndex(gridControl1, 0);

            toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridControl1).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// Flat row type for the grid. Its property names become column names, and
        /// ConfigureGridColumns looks them up by those exact strings, so renaming a property
        /// silently drops that column's caption and format.
        /// </summary>
        public class ChequeRow
        {
            public int ID { get; set; }
            public string ChequeNumber { get; set; }
            public string TypeName { get; set; }
            public string StatusName { get; set; }
            public string FirmName { get; set; }
            public string BankName { get; set; }
            public string BranchName { get; set; }
            public decimal Amount { get; set; }
            public string CurrencyCode { get; set; }
            public DateTime IssueDate { get; set; }
            public DateTime DueDate { get; set; }
            public bool IsEndorsed { get; set; }
            public string EndorsedTo { get; set; }
        }
    }
}

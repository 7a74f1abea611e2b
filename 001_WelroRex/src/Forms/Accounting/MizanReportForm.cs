/*
 * Builds a trial balance for the active company: for each chart account with Status 1 it sums
 * journal lines before the start date as opening amounts and lines inside the range as period
 * amounts, optionally limited to accounts up to a chosen level. ExecuteReport runs the grouped
 * query, derives closing debit and credit columns from opening plus period totals, drops accounts
 * with no movement unless the zero-balance box is ticked, binds the table and then formats the
 * columns. A separate button calls AccountingService.RegenerateAllJournalEntries for the company,
 * shows its summary and runs the report again.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Utils;
using WelroRex.Helpers;
using WelroRex.Services;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex.Forms.Accounting
{
    /// <summary>
    /// Mizan (Trial Balance) raporu — hesap planı bazında borç/alacak/bakiye.
    /// </summary>
    public class MizanReportForm : DevExpress.XtraEditors.XtraForm
    {
        private DateEdit deStartDate, deEndDate;
        /// <summary>
        /// Item 0 means all levels, and the items at indices 1 to 5 hold the texts "1" to "5", so
        /// the selected index equals the level number.
        /// </summary>
        private ComboBoxEdit cmbLevel;
        private CheckEdit chkShowZero;
        private SimpleButton btnExecute, btnExport;
        private GridControl gridControl;
        private GridView gridView;

        public MizanReportForm()
        {
            this.Text = LanguageManager.T("Form.Mizan.Title");
            this.Size = new System.Drawing.Size(1100, 700);
            this.StartPosition = FormStartPosition.CenterParent;
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            var topPanel = new PanelControl { Dock = DockStyle.Top, Height = 45 };
            this.Controls.Add(topPanel);

            int x = 10;
            topPanel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.Mizan.StartDate"), Location = new System.Drawing.Point(x, 14) });
            x += 65;
            deStartDate = new DateEdit { Location = new System.Drawing.Point(x, 10), Width = 110 };
            deStartDate.DateTime = new DateTime(DateTime.Now.Year, 1, 1);
            topPanel.Controls.Add(deStartDate);
            x += 120;

            topPanel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.Mizan.EndDate"), Location = new System.Drawing.Point(x, 14) });
            x += 40;
            deEndDate = new DateEdit { Location = new System.Drawing.Point(x, 10), Width = 110 };
            deEndDate.DateTime = DateTime.Now;
            topPanel.Controls.Add(deEndDate);
            x += 120;

            topPanel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.Mizan.Level"), Location = new System.Drawing.Point(x, 14) });
            x += 50;
            cmbLevel = new ComboBoxEdit { Location = new System.Drawing.Point(x, 10), Width = 80 };
            cmbLevel.Properties.Items.AddRange(new object[] { LanguageManager.T("Form.Mizan.LevelAll"), "1", "2", "3", "4", "5" });
            cmbLevel.SelectedIndex = 0;
            // The user can only pick listed items, which keeps SelectedIndex tied to a level.
            cmbLevel.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            topPanel.Controls.Add(cmbLevel);
            x += 90;

            chkShowZero = new CheckEdit { Text = LanguageManager.T("Form.Mizan.ShowZeroBalance"), Location = new System.Drawing.Point(x, 12) };
            topPanel.Controls.Add(chkShowZero);
            x += 190;

            btnExecute = new SimpleButton { Text = LanguageManager.T("Form.Mizan.Execute"), Location = new System.Drawing.Point(x, 9), Width = 100 };
            btnExecute.Click += (s, e) => ExecuteReport();
            topPanel.Controls.Add(btnExecute);
            x += 110;

            btnExport = new SimpleButton { Text = LanguageManager.T("Common.Export"), Location = new System.Drawing.Point(x, 9), Width = 80 };
            btnExport.Click += (s, e) => {
                var ctx = new ContextMenuStrip {
                    Items = {
                        { LanguageManager.T("Common.ExportExcel"), null, (s2, e2) => ExportManager.ExportGridToXlsx(gridControl, this.Text, this) },
                        { LanguageManager.T("Common.ExportPdf"), null, (s2, e2) => ExportManager.ExportGridToPdf(gridControl, this.Text, this) }
                    }
                };
                ctx.Show(btnExport, new System.Drawing.Point(0, btnExport.Height));
            };
            topPanel.Controls.Add(btnExport);
            x += 90;

            // Kept local, as nothing outside its click handler refers to it.
            var btnRegenerate = new SimpleButton { Text = LanguageManager.T("Form.Mizan.Regenerate"), Location = new System.Drawing.Point(x, 9), Width = 160 };
            btnRegenerate.Click += (s, e) => RegenerateJournalEntries();
            topPanel.Controls.Add(btnRegenerate);

            // Grid
            gridControl = new GridControl { Dock = DockStyle.Fill };
            gridView = new GridView(gridControl);
            gridControl.MainView = gridView;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ShowFooter = true;
            gridView.OptionsBehavior.Editable = false;
            this.Controls.Add(gridControl);
            gridControl.BringToFront();
        }

        private void ExecuteReport()
        {
            DateTime start = deStartDate.DateTime.Date;
            DateTime end = deEndDate.DateTime.Date.AddDays(1);
            int companyId = MainForm.ActiveCompanyId ?? 0;
            bool showZero = chkShowZero.Checked;
            // Picking "3" gives index 3 and the clause ca.Level <= 3; index 0 gives null and no
            // level clause at all.
            int? levelFilter = cmbLevel.SelectedIndex > 0 ? (int?)cmbLevel.SelectedIndex : null;

            // SQL: Hesap bazında borç/alacak/bakiye
            string sql = @"
SELECT
    ca.Code AS HesapKodu,
    ca.Name AS HesapAdi,
    ca.Level AS Seviye,
    ISNULL(SUM(CASE WHEN je.EntryDate < @StartDate THEN jl.DebitAmount ELSE 0 END), 0) AS AcilisBorc,
    ISNULL(SUM(CASE WHEN je.EntryDate < @StartDate THEN jl.CreditAmount ELSE 0 END), 0) AS AcilisAlacak,
    ISNULL(SUM(CASE WHEN je.EntryDate >= @StartDate AND je.EntryDate < @EndDate THEN jl.DebitAmount ELSE 0 END), 0) AS DonemBorc,
    ISNULL(SUM(CASE WHEN je.EntryDate >= @StartDate AND je.EntryDate < @EndDate THEN jl.CreditAmount ELSE 0 END), 0) AS DonemAlacak
FROM Bravatix_ChartOfAccounts ca
LEFT JOIN Bravatix_JournalEntryLines jl ON jl.AccountId = ca.ID
LEFT JOIN Bravatix_JournalEntries je ON je.ID = jl.EntryId AND je.Status = 1 AND je.CompanyId = @CompanyId
WHERE ca.CompanyId = @CompanyId AND ca.Status = 1
";
            // The company and Status tests on entries sit in the LEFT JOIN's ON clause, so lines
            // of other entries come back with a null EntryDate, fall into every CASE's ELSE 0 and
            // add nothing, while accounts without matching lines still appear with zeros; the
            // level test is appended before GROUP BY so it stays in the WHERE clause.
            if (levelFilter.HasValue)
                sql += " AND ca.Level <= @Level";

            sql += @"
GROUP BY ca.Code, ca.Name, ca.Level
ORDER BY ca.Code";

            DataTable dt = new DataTable();
            using (var conn = new SqlConnection(MainForm.ConnectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@StartDate", start);
                    cmd.Parameters.AddWithValue("@EndDate", end);
                    cmd.Parameters.AddWithValue("@CompanyId", companyId);
                    // @Level is added only when the clause that uses it was appended.
                    if (levelFilter.HasValue)
                        cmd.Parameters.AddWithValue("@Level", levelFilter.Value);

                    using (var adapter = new SqlDataAdapter(cmd))
                    {
                        adapter.Fill(dt);
                    }
                }
            }

            // Bakiye hesapla: Açılış bakiyesi + dönem hareketi
            dt.Columns.Add("KapanisBorc", typeof(decimal));
            // The closing pair is filled in the loop below, after Fill, since the query does not
            // return it.
            dt.Columns.Add("KapanisAlacak", typeof(decimal));

            // Rows are collected first and removed after the loop, because removing from dt.Rows
            // while foreach enumerates it throws.
            var rowsToRemove = new List<DataRow>();

            foreach (DataRow row in dt.Rows)
            {
                decimal acilisBorc = (decimal)row["AcilisBorc"];
                decimal acilisAlacak = (decimal)row["AcilisAlacak"];
                decimal donemBorc = (decimal)row["DonemBorc"];
                decimal donemAlacak = (decimal)row["DonemAlacak"];

                // Opening plus period amounts, so the closing balance covers every counted line
                // dated before the end of the range.
                decimal totalDebit = acilisBorc + donemBorc;
                decimal totalCredit = acilisAlacak + donemAlacak;

                // The net lands on one side only: debit 1,500 and credit 900 give a debit balance
                // of 600 and 0 credit; debit 200 and credit 350 give 0 and 150; equal totals take
                // this branch and give zero on both sides.
                if (totalDebit >= totalCredit)
                {
                    row["KapanisBorc"] = totalDebit - totalCredit;
                    row["KapanisAlacak"] = 0m;
                }
                else
                {
                    row["KapanisBorc"] = 0m;
                    row["KapanisAlacak"] = totalCredit - totalDebit;
                }

                // Sıfır bakiye filtrelemesi
                if (!showZero && totalDebit == 0 && totalCredit == 0)
                    rowsToRemove.Add(row);
            }

            // Only accounts with no movement at all are dropped: one with 500 debit and 500 credit
            // has a zero closing balance yet stays in the report.
            foreach (var row in rowsToRemove)
                dt.Rows.Remove(row);

            gridControl.DataSource = dt;
            // Must follow the binding, because PopulateColumns reads the columns of the bound
            // table.
            ConfigureGridColumns();
        }

        private void ConfigureGridColumns()
        {
            // Columns are regenerated from the current table on each run, so every setting below
            // is reapplied.
            gridView.PopulateColumns();

            foreach (GridColumn col in gridView.Columns)
            {
                col.OptionsColumn.AllowEdit = false;

                switch (col.FieldName)
                {
                    case "HesapKodu":
                        col.Caption = LanguageManager.T("Form.Mizan.ColAccountCode");
                        col.Width = 100;
                        break;
                    case "HesapAdi":
                        col.Caption = LanguageManager.T("Form.Mizan.ColAccountName");
                        col.Width = 250;
                        break;
                    case "Seviye":
                        col.Caption = LanguageManager.T("Form.Mizan.ColLevel");
                        col.Width = 50;
                        break;
                    case "AcilisBorc":
                        // The opening amounts stay in the table but are hidden; they reach the
                        // grid only through the closing columns.
                        col.Visible = false; // Teknik kolon, gizle
                        break;
                    case "AcilisAlacak":
                        col.Visible = false;
                        break;
                    case "DonemBorc":
                        col.Caption = LanguageManager.T("Form.Mizan.ColDebit");
                        col.Width = 120;
                        SetNumericFormat(col);
                        break;
                    case "DonemAlacak":
                        col.Caption = LanguageManager.T("Form.Mizan.ColCredit");
                        col.Width = 120;
                        SetNumericFormat(col);
                        break;
                    case "KapanisBorc":
                        col.Caption = LanguageManager.T("Form.Mizan.ColDebitBalance");
                        col.Width = 120;
                        SetNumericFormat(col);
                        break;
                    case "KapanisAlacak":
                        col.Caption = LanguageManager.T("Form.Mizan.ColCreditBalance");
                        col.Width = 120;
                        SetNumericFormat(col);
                        break;
                }

                // The name test matches the opening, period and closing columns alike, so the
                // hidden opening columns get a sum item as well as the visible ones.
                if (col.FieldName.Contains("Borc") || col.FieldName.Contains("Alacak"))
                {
                    col.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
                    col.SummaryItem.DisplayFormat = "{0:N2}";
                }
            }
        }

        /// <summary>
        /// Shared by the four visible amount columns so they all show two decimals with group
        /// separators.
        /// </summary>
        private void SetNumericFormat(GridColumn col)
        {
            col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            col.DisplayFormat.FormatString = "N2";
        }

        private void RegenerateJournalEntries()
        {
            var companyId = MainForm.ActiveCompanyId ?? 0;
            // A null ActiveCompanyId becomes 0 above, which ends here before any confirmation is
            // asked.
            if (companyId == 0)
            {
                XtraMessageBox.Show(LanguageManager.T("Common.NoCompanySelected"), LanguageManager.T("Common.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Anything but an explicit Yes cancels.
            if (XtraMessageBox.Show(LanguageManager.T("Form.Mizan.RegenerateConfirm"), LanguageManager.T("Common.Confirm"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            try
            {
                // The context is disposed once the call returns and its summary has been shown.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var service = new AccountingService(MainForm.ConnectionString);
                    var result = service.RegenerateAllJournalEntries(context, companyId);
                    XtraMessageBox.Show(result.GetSummary(), LanguageManager.T("Form.Mizan.RegenerateResult"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // The report reruns with the current filter values; being inside the try, a
                // failing query here is also passed to AppErrorHandler.
                ExecuteReport(); // Raporu yenile
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Mizan.RegenerateError"));
            }
        }
    }
}

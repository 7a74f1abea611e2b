/*
 * Shows the journal lines of one chosen account within a date range, with a running balance on
 * each row and debit, credit and net totals in a label beneath the grid. The constructor builds
 * the toolbar, the footer label and the grid, and the account lookup gets its data source when the
 * form loads. The execute button queries the lines of the active company's entries with Status 1,
 * appends a Bakiye column computed row by row in date and entry-number order, binds the table and
 * then lays out the columns. The export menu passes the same grid to ExportManager for Excel or
 * PDF output.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Controls.Lookup;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex.Forms.Accounting
{
    /// <summary>
    /// Hesap bazlı kayıt raporu — seçilen hesabın tüm yevmiye hareketlerini listeler.
    /// </summary>
    public class AccountLedgerForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// ExecuteReport reads SelectedId from this lookup, and a null value stops the report
        /// before any query runs.
        /// </summary>
        private AccountLookupButtonEdit lookupAccount;
        private DateEdit deStartDate, deEndDate;
        private SimpleButton btnExecute, btnExport;
        private GridControl gridControl;
        private GridView gridView;
        /// <summary>
        /// Rewritten on every report run with the total debit, the total credit and their
        /// difference.
        /// </summary>
        private LabelControl lblBalance;

        public AccountLedgerForm()
        {
            this.Text = LanguageManager.T("Form.AccountLedger.Title");
            this.Size = new System.Drawing.Size(1000, 650);
            this.StartPosition = FormStartPosition.CenterParent;
            InitializeComponents();

            // The lookup is given its data source once, when the form first loads, rather than in
            // the constructor.
            this.Load += (s, e) => InitializeAccountLookup();
        }

        private void InitializeComponents()
        {
            var topPanel = new PanelControl { Dock = DockStyle.Top, Height = 45 };
            this.Controls.Add(topPanel);

            // x is the running left edge of the next control, advanced by each control's width
            // plus a gap: the label sits at 10, the lookup at 60 and the start-date label at 370.
            int x = 10;
            topPanel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.AccountLedger.Account") + ":", Location = new System.Drawing.Point(x, 14) });
            x += 50;
            lookupAccount = new AccountLookupButtonEdit { Location = new System.Drawing.Point(x, 10), Width = 300 };
            topPanel.Controls.Add(lookupAccount);
            x += 310;

            topPanel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.AccountLedger.StartDate") + ":", Location = new System.Drawing.Point(x, 14) });
            x += 65;
            deStartDate = new DateEdit { Location = new System.Drawing.Point(x, 10), Width = 110 };
            // The default range runs from January 1 of the current year to today.
            deStartDate.DateTime = new DateTime(DateTime.Now.Year, 1, 1);
            topPanel.Controls.Add(deStartDate);
            x += 120;

            topPanel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.AccountLedger.EndDate") + ":", Location = new System.Drawing.Point(x, 14) });
            x += 40;
            deEndDate = new DateEdit { Location = new System.Drawing.Point(x, 10), Width = 110 };
            deEndDate.DateTime = DateTime.Now;
            topPanel.Controls.Add(deEndDate);
            x += 120;

            btnExecute = new SimpleButton { Text = LanguageManager.T("Form.AccountLedger.Execute"), Location = new System.Drawing.Point(x, 9), Width = 70 };
            btnExecute.Click += (s, e) => ExecuteReport();
            topPanel.Controls.Add(btnExecute);
            x += 80;

            btnExport = new SimpleButton { Text = LanguageManager.T("Common.Export"), Location = new System.Drawing.Point(x, 9), Width = 80 };
            btnExport.Click += (s, e) => {
                // A new menu is built on each click and shown just under the button, offset by the
                // button's height; both items export the rows the grid currently holds, titled
                // with the form caption.
                var ctx = new ContextMenuStrip {
                    Items = {
                        { LanguageManager.T("Common.ExportExcel"), null, (s2, e2) => ExportManager.ExportGridToXlsx(gridControl, this.Text, this) },
                        { LanguageManager.T("Common.ExportPdf"), null, (s2, e2) => ExportManager.ExportGridToPdf(gridControl, this.Text, this) }
                    }
                };
                ctx.Show(btnExport, new System.Drawing.Point(0, btnExport.Height));
            };
            topPanel.Controls.Add(btnExport);

            // Bottom panel — bakiye bilgisi
            var bottomPanel = new PanelControl { Dock = DockStyle.Bottom, Height = 35 };
            lblBalance = new LabelControl { Location = new System.Drawing.Point(10, 10), Font = new System.Drawing.Font("Segoe UI", 10, System.Drawing.FontStyle.Bold) };
            bottomPanel.Controls.Add(lblBalance);
            this.Controls.Add(bottomPanel);

            // Grid
            gridControl = new GridControl { Dock = DockStyle.Fill };
            gridView = new GridView(gridControl);
            gridControl.MainView = gridView;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ShowFooter = true;
            gridView.OptionsBehavior.Editable = false;
            this.Controls.Add(gridControl);
            // The grid is added after both panels and brought to the front so it is docked last
            // and fills only the space left between the top and bottom panels.
            gridControl.BringToFront();
        }

        private void InitializeAccountLookup()
        {
            lookupAccount.DataSource = new AccountLookupDataSource(MainForm.ConnectionString, false);
            lookupAccount.DisplayMode = LookupDisplayMode.CodeAndName;
            lookupAccount.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
        }

        private void ExecuteReport()
        {
            // Without an account the user gets a warning and the grid keeps whatever it showed
            // before.
            if (lookupAccount.SelectedId == null)
            {
                XtraMessageBox.Show(LanguageManager.T("Form.AccountLedger.SelectAccount"), LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            int accountId = lookupAccount.SelectedId.Value;
            DateTime start = deStartDate.DateTime.Date;
            // The end date moves to the next midnight and the query compares with <, so the whole
            // last day is included: an end of 31.03 gives EntryDate < 01.04 00:00, which still
            // matches an entry at 31.03 18:00.
            DateTime end = deEndDate.DateTime.Date.AddDays(1);
            // Falls back to 0 when no company is active.
            int companyId = MainForm.ActiveCompanyId ?? 0;

            // The line's own description wins and the entry's description fills in when the line
            // has none; the ORDER BY matters because the running balance below accumulates in row
            // order.
            string sql = @"
SELECT
    je.EntryDate AS Tarih,
    je.EntryNumber AS FisNo,
    ISNULL(jl.Description, je.Description) AS Aciklama,
    jl.DebitAmount AS Borc,
    jl.CreditAmount AS Alacak
FROM Bravatix_JournalEntryLines jl
INNER JOIN Bravatix_JournalEntries je ON je.ID = jl.EntryId
WHERE jl.AccountId = @AccountId
  AND je.CompanyId = @CompanyId
  AND je.Status = 1
  AND je.EntryDate >= @StartDate
  AND je.EntryDate < @EndDate
ORDER BY je.EntryDate, je.EntryNumber";

            DataTable dt = new DataTable();
            using (var conn = new SqlConnection(MainForm.ConnectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@AccountId", accountId);
                    cmd.Parameters.AddWithValue("@CompanyId", companyId);
                    cmd.Parameters.AddWithValue("@StartDate", start);
                    cmd.Parameters.AddWithValue("@EndDate", end);

                    using (var adapter = new SqlDataAdapter(cmd))
                    {
                        adapter.Fill(dt);
                    }
                }
            }

            // Running balance hesapla
            dt.Columns.Add("Bakiye", typeof(decimal));
            // Each row adds its debit and subtracts its credit: rows (100, 0), (0, 30), (50, 0)
            // give balances 100, 70 and 120.
            decimal runningBalance = 0;
            foreach (DataRow row in dt.Rows)
            {
                decimal debit = (decimal)row["Borc"];
                decimal credit = (decimal)row["Alacak"];
                runningBalance += debit - credit;
                row["Bakiye"] = runningBalance;
            }

            // The table is bound before ConfigureGridColumns, because PopulateColumns builds the
            // columns from the bound source.
            gridControl.DataSource = dt;

            ConfigureGridColumns();

            // Alt bakiye bilgisi
            decimal totalDebit = 0, totalCredit = 0;
            // The net shown in the label equals the last running balance: 150 debit minus 30
            // credit gives 120 for the rows above, and an empty result shows zeros everywhere.
            foreach (DataRow row in dt.Rows)
            {
                totalDebit += (decimal)row["Borc"];
                totalCredit += (decimal)row["Alacak"];
            }
            lblBalance.Text = $"{LanguageManager.T("Form.JournalEntry.TotalDebit")}: {totalDebit:N2}  |  {LanguageManager.T("Form.JournalEntry.TotalCredit")}: {totalCredit:N2}  |  {LanguageManager.T("Form.AccountLedger.Balance")}: {(totalDebit - totalCredit):N2}";
        }

        private void ConfigureGridColumns()
        {
            // Columns are rebuilt from the data source on every run, so the captions, widths and
            // formats below are applied again each time.
            gridView.PopulateColumns();

            foreach (GridColumn col in gridView.Columns)
            {
                col.OptionsColumn.AllowEdit = false;

                // Field names match the SQL aliases plus the added Bakiye column; any other field
                // keeps the grid's default settings.
                switch (col.FieldName)
                {
                    case "Tarih":
                        col.Caption = LanguageManager.T("Form.AccountLedger.ColDate");
                        col.Width = 100;
                        col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                        col.DisplayFormat.FormatString = "dd.MM.yyyy";
                        break;
                    case "FisNo":
                        col.Caption = LanguageManager.T("Form.AccountLedger.ColEntryNo");
                        col.Width = 140;
                        break;
                    case "Aciklama":
                        col.Caption = LanguageManager.T("Form.AccountLedger.ColDescription");
                        col.Width = 300;
                        break;
                    case "Borc":
                        col.Caption = LanguageManager.T("Form.JournalEntry.Debit");
                        col.Width = 120;
                        col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        col.DisplayFormat.FormatString = "N2";
                        // Debit and credit get footer sums, while Bakiye gets only a number
                        // format, since the net is already shown in the label.
                        col.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
                        col.SummaryItem.DisplayFormat = "{0:N2}";
                        break;
                    case "Alacak":
                        col.Caption = LanguageManager.T("Form.JournalEntry.Credit");
                        col.Width = 120;
                        col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        col.DisplayFormat.FormatString = "N2";
                        col.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
                        col.SummaryItem.DisplayFormat = "{0:N2}";
                        break;
                    case "Bakiye":
                        col.Caption = LanguageManager.T("Form.AccountLedger.Balance");
                        col.Width = 120;
                        col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        col.DisplayFormat.FormatString = "N2";
                        break;
                }
            }
        }
    }
}

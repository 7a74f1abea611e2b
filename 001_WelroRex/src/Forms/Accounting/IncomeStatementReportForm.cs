/*
 * Builds a profit-and-loss view for the active company. The user picks a date range, and
 * ExecuteReport totals posted debits and credits for each top-level group-6 account in that range.
 * It turns each account's totals into a signed amount and binds the rows to a grid, grouped by a
 * label taken from the account code prefix. Revenue and expense totals feed a bottom label that
 * shows net profit or loss. Controls are built once in the constructor; each run replaces the
 * grid's data source and then reconfigures the columns.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Localization;

namespace WelroRex.Forms.Accounting
{
    /// <summary>
    /// Satış ve Faaliyet Sonucu (Kar/Zarar) Raporu
    /// 6 grubundaki gelir ve gider hesaplarının gruplandırılmış dökümü
    /// </summary>
    public class IncomeStatementReportForm : XtraForm
    {
        /// <summary>
        /// The start picker defaults to January 1 of the current year, and the end picker defaults
        /// to today.
        /// </summary>
        private DateEdit deStartDate, deEndDate;
        private SimpleButton btnExecute, btnExport;
        private GridControl gridControl;
        private GridView gridView;
        private LabelControl lblNetResult;

        public IncomeStatementReportForm()
        {
            Text = LanguageManager.T("Form.IncomeStatement.Title");
            Size = new Size(900, 650);
            StartPosition = FormStartPosition.CenterParent;
            InitializeComponents();
        }

        /// <summary>
        /// Top-bar controls are placed left to right with a running x offset, which grows by each
        /// control's width plus a small gap.
        /// </summary>
        private void InitializeComponents()
        {
            var topPanel = new PanelControl { Dock = DockStyle.Top, Height = 45 };
            Controls.Add(topPanel);

            int x = 10;
            topPanel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.IncomeStatement.StartDate"), Location = new Point(x, 14) });
            x += 65;
            deStartDate = new DateEdit { Location = new Point(x, 10), Width = 110 };
            deStartDate.DateTime = new DateTime(DateTime.Now.Year, 1, 1);
            topPanel.Controls.Add(deStartDate);
            x += 120;

            topPanel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.IncomeStatement.EndDate"), Location = new Point(x, 14) });
            x += 40;
            deEndDate = new DateEdit { Location = new Point(x, 10), Width = 110 };
            deEndDate.DateTime = DateTime.Now;
            topPanel.Controls.Add(deEndDate);
            x += 120;

            btnExecute = new SimpleButton { Text = LanguageManager.T("Form.IncomeStatement.Execute"), Location = new Point(x, 9), Width = 100 };
            btnExecute.Click += (s, e) => ExecuteReport();
            topPanel.Controls.Add(btnExecute);
            x += 110;

            btnExport = new SimpleButton { Text = LanguageManager.T("Common.Export"), Location = new Point(x, 9), Width = 80 };
            // A new menu is built on each click and shown just below the button; both items pass
            // the form title to the export call along with the grid.
            btnExport.Click += (s, e) =>
            {
                var menu = new ContextMenuStrip();
                menu.Items.Add(LanguageManager.T("Common.ExportExcel"), null, (s2, e2) => ExportManager.ExportGridToXlsx(gridControl, this.Text, this));
                menu.Items.Add(LanguageManager.T("Common.ExportPdf"), null, (s2, e2) => ExportManager.ExportGridToPdf(gridControl, this.Text, this));
                menu.Show(btnExport, new Point(0, btnExport.Height));
            };
            topPanel.Controls.Add(btnExport);

            // Alt panel - Net sonuc
            var bottomPanel = new PanelControl { Dock = DockStyle.Bottom, Height = 35 };
            lblNetResult = new LabelControl
            {
                Location = new Point(10, 10),
                Font = new Font("Segoe UI", 11, FontStyle.Bold)
            };
            bottomPanel.Controls.Add(lblNetResult);
            Controls.Add(bottomPanel);

            // Grid
            gridControl = new GridControl { Dock = DockStyle.Fill };
            gridView = new GridView(gridControl);
            gridControl.MainView = gridView;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ShowFooter = true;
            gridView.OptionsBehavior.Editable = false;
            Controls.Add(gridControl);
            // WinForms lays out docked controls from the back of the z-order to the front, so the
            // Fill grid must be frontmost to get only the remaining space.
            gridControl.BringToFront();
        }

        private void ExecuteReport()
        {
            DateTime startDate = deStartDate.DateTime.Date;
            // The end bound is exclusive: midnight of the following day, so entries at any time on
            // the chosen end date pass the query's "<" test. For example, an end date of 31 March
            // gives a bound of 1 April 00:00.
            DateTime endDate = deEndDate.DateTime.Date.AddDays(1);

            // Sorgu: 6 grubundaki ana hesaplarin donem borc/alacak toplamlari
            const string query = @"
SELECT
    ca.Code AS HesapKodu,
    ca.Name AS HesapAdi,
    ca.AccountType,
    ISNULL(SUM(jl.DebitAmount), 0) AS ToplamBorc,
    ISNULL(SUM(jl.CreditAmount), 0) AS ToplamAlacak
FROM Bravatix_ChartOfAccounts ca
LEFT JOIN Bravatix_JournalEntryLines jl ON jl.AccountId = ca.ID
INNER JOIN Bravatix_JournalEntries je ON je.ID = jl.EntryId
    AND je.Status = 1
    AND je.CompanyId = @CompanyId
    AND je.EntryDate >= @StartDate
    AND je.EntryDate < @EndDate
WHERE ca.CompanyId = @CompanyId
  AND ca.Status = 1
  AND ca.AccountGroup = 6
  AND ca.Level = 1
GROUP BY ca.Code, ca.Name, ca.AccountType
HAVING ISNULL(SUM(jl.DebitAmount), 0) <> 0 OR ISNULL(SUM(jl.CreditAmount), 0) <> 0
ORDER BY ca.Code";

            // Rows come back only for active level-1 accounts in group 6 whose posted entries in
            // the range give a nonzero debit or credit total, ordered by code.
            DataTable dt = new DataTable();
            // When no company is active, 0 is sent as the company id for both the account and the
            // entry filters.
            int companyId = MainForm.ActiveCompanyId ?? 0;
            // The using blocks dispose the connection, command and adapter even if Open or Fill
            // throws.
            using (var conn = new SqlConnection(MainForm.ConnectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@StartDate", startDate);
                    cmd.Parameters.AddWithValue("@EndDate", endDate);
                    cmd.Parameters.AddWithValue("@CompanyId", companyId);
                    using (var adapter = new SqlDataAdapter(cmd))
                    {
                        adapter.Fill(dt);
                    }
                }
            }

            // Hesap sinifina gore ayir (AccountType 4=Gelir, digerleri gider)
            dt.Columns.Add("Grup", typeof(string));
            // Grup and Tutar are added after Fill because the query does not return them; the loop
            // below fills them row by row.
            dt.Columns.Add("Tutar", typeof(decimal));

            decimal totalIncome = 0, totalExpense = 0;

            foreach (DataRow row in dt.Rows)
            {
                // These casts need AccountType to arrive as int and the sums as decimal. ISNULL in
                // the query keeps the sums from being DBNull.
                int acctType = (int)row["AccountType"];
                decimal toplamBorc = (decimal)row["ToplamBorc"];
                decimal toplamAlacak = (decimal)row["ToplamAlacak"];
                string hesapKodu = row["HesapKodu"].ToString();

                // Revenue rows count a credit surplus as positive, and all other rows count a
                // debit surplus, so a normal balance is positive either way. For example, revenue
                // with debit 200 and credit 1,000 adds 800 to totalIncome, and expense with debit
                // 500 and credit 50 adds 450 to totalExpense.
                if (acctType == 4) // Gelir
                {
                    // Gelir: alacak - borc
                    decimal tutar = toplamAlacak - toplamBorc;
                    row["Tutar"] = tutar;
                    row["Grup"] = GetIncomeGroup(hesapKodu);
                    totalIncome += tutar;
                }
                else // Gider ve diger hesaplar
                {
                    // Gider: borc - alacak
                    decimal tutar = toplamBorc - toplamAlacak;
                    row["Tutar"] = tutar;
                    row["Grup"] = GetIncomeGroup(hesapKodu);
                    totalExpense += tutar;
                }
            }

            // The data must be bound before ConfigureGridColumns runs, because its PopulateColumns
            // call builds columns from the current data source.
            gridControl.DataSource = dt;
            ConfigureGridColumns();

            // Net sonuc
            decimal netResult = totalIncome - totalExpense;
            // Zero counts as profit. With 800 income and 450 expense, net is 350 and shows as
            // profit 350.00 in dark green. With 900 expense, net is -100 and shows as loss 100.00
            // in red, because Math.Abs drops the sign and the label and colour carry it.
            string resultText = netResult >= 0 ? LanguageManager.T("Form.IncomeStatement.NetProfit") : LanguageManager.T("Form.IncomeStatement.NetLoss");
            lblNetResult.Text = string.Format("{0}: {1:N2}  |  {2}: {3:N2}  |  {4}: {5:N2}",
                LanguageManager.T("Form.IncomeStatement.TotalRevenue"), totalIncome,
                LanguageManager.T("Form.IncomeStatement.TotalExpense"), totalExpense,
                resultText, Math.Abs(netResult));
            lblNetResult.ForeColor = netResult >= 0 ? Color.DarkGreen : Color.Red;
        }

        /// <summary>
        /// Matches on the first two characters of the code, checked in order. Codes outside 60 to
        /// 69 fall to the Other group. For example, "600" maps to gross sales and "679" maps to
        /// period result. Revenue and expense rows both use this mapping.
        /// </summary>
        private string GetIncomeGroup(string code)
        {
            if (code.StartsWith("60")) return LanguageManager.T("Form.IncomeStatement.GroupGrossSales");
            if (code.StartsWith("61")) return LanguageManager.T("Form.IncomeStatement.GroupSalesDeductions");
            if (code.StartsWith("62")) return LanguageManager.T("Form.IncomeStatement.GroupCostOfSales");
            if (code.StartsWith("63")) return LanguageManager.T("Form.IncomeStatement.GroupOperatingExpenses");
            if (code.StartsWith("64")) return LanguageManager.T("Form.IncomeStatement.GroupOtherRevenues");
            if (code.StartsWith("65")) return LanguageManager.T("Form.IncomeStatement.GroupOtherExpenses");
            if (code.StartsWith("66")) return LanguageManager.T("Form.IncomeStatement.GroupFinanceExpenses");
            if (code.StartsWith("67") || code.StartsWith("68") || code.StartsWith("69")) return LanguageManager.T("Form.IncomeStatement.GroupPeriodResult");
            return LanguageManager.T("Form.IncomeStatement.GroupOther");
        }

        private void ConfigureGridColumns()
        {
            // Columns are rebuilt from the data source on every run, so every caption, width and
            // visibility setting below is applied again each time.
            gridView.PopulateColumns();

            foreach (GridColumn col in gridView.Columns)
            {
                col.OptionsColumn.AllowEdit = false;

                switch (col.FieldName)
                {
                    case "Grup":
                        col.Caption = LanguageManager.T("Form.IncomeStatement.ColGroup");
                        col.Width = 220;
                        // Rows are grouped by the localized group label, so accounts sharing a
                        // code prefix sit together under one group row.
                        col.GroupIndex = 0; // En ustten gruplandir
                        break;
                    case "HesapKodu":
                        col.Caption = LanguageManager.T("Form.IncomeStatement.ColAccountCode");
                        col.Width = 100;
                        break;
                    case "HesapAdi":
                        col.Caption = LanguageManager.T("Form.IncomeStatement.ColAccountName");
                        col.Width = 250;
                        break;
                    case "Tutar":
                        col.Caption = LanguageManager.T("Form.IncomeStatement.ColAmount");
                        col.Width = 130;
                        col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        col.DisplayFormat.FormatString = "N2";
                        // The footer sums the signed Tutar values as shown, adding revenue and
                        // expense amounts together. So it is not the same figure as the net result
                        // in the bottom label, where expenses are subtracted.
                        col.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
                        col.SummaryItem.DisplayFormat = "{0:N2}";
                        break;
                    // The raw type and debit/credit totals stay in the data table for the loop
                    // above but are hidden from view.
                    case "AccountType":
                        col.Visible = false;
                        break;
                    case "ToplamBorc":
                        col.Visible = false;
                        break;
                    case "ToplamAlacak":
                        col.Visible = false;
                        break;
                }
            }

            // Groups are expanded after each rebuild so that account rows are visible without
            // clicking each group open.
            gridView.ExpandAllGroups();
        }
    }
}

/*
 * Builds a balance sheet as of a chosen day: the execute button runs one SQL aggregate over
 * journal lines of the active company and rolls each line up under every active level-1 account
 * whose code is a prefix of its own account code. The result rows are then split by account type
 * into an assets grid and a liabilities-and-equity grid, each with a total label.
 * InitializeComponents builds the controls once. Each ExecuteReport call replaces both data
 * sources and then has ConfigureBalanceGrid rebuild the columns. Export writes both grids as they
 * were last loaded, so it reflects the most recent run.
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
using DevExpress.XtraPrinting;
using WelroRex.Localization;

namespace WelroRex.Forms.Accounting
{
    /// <summary>
    /// Bilanco raporu - Secilen tarihe kadar aktif ve pasif hesap bakiyeleri
    /// Yevmiye kayitlarindan ana hesap bazinda olusturulur
    /// </summary>
    public class BalanceSheetReportForm : XtraForm
    {
        /// <summary>
        /// The report cutoff; only the calendar day is used, and the whole of that day is included.
        /// </summary>
        private DateEdit deDate;
        private SimpleButton btnExecute, btnExport;
        private GridControl gridActive, gridPassive;
        private GridView gridViewActive, gridViewPassive;
        /// <summary>
        /// These labels stay blank until the first run, because their text is set only in
        /// ExecuteReport.
        /// </summary>
        private LabelControl lblActiveTotal, lblPassiveTotal;

        public BalanceSheetReportForm()
        {
            Text = LanguageManager.T("Form.BalanceSheet.Title");
            Size = new Size(1200, 700);
            StartPosition = FormStartPosition.CenterParent;
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            SuspendLayout();

            // Ust panel - Tarih ve butonlar
            var topPanel = new PanelControl { Dock = DockStyle.Top, Height = 45 };
            topPanel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.BalanceSheet.Date"), Location = new Point(10, 14) });

            deDate = new DateEdit { Location = new Point(50, 10), Width = 110 };
            // Defaults to today, so a run with no change reports balances up to and including
            // today.
            deDate.DateTime = DateTime.Now;
            topPanel.Controls.Add(deDate);

            btnExecute = new SimpleButton { Text = LanguageManager.T("Form.BalanceSheet.Execute"), Location = new Point(170, 9), Width = 100 };
            // ExecuteReport runs on the UI thread, so the form does not respond while the query is
            // running.
            btnExecute.Click += (s, e) => ExecuteReport();
            topPanel.Controls.Add(btnExecute);

            btnExport = new SimpleButton { Text = LanguageManager.T("Common.Export"), Location = new Point(280, 9), Width = 80 };
            btnExport.Click += (s, e) =>
            {
                // A new menu is built on each click, so the titles below pick up the current form
                // caption at that moment.
                var menu = new ContextMenuStrip();
                // Aktifler ve pasifler ayrı grid'lerde: her taraf kendi dosyasına
                string activeTitle = this.Text + " - " + LanguageManager.T("Form.BalanceSheet.ActiveAssets");
                string passiveTitle = this.Text + " - " + LanguageManager.T("Form.BalanceSheet.PassiveLiabilities");
                // Assets are exported first and then liabilities, so one menu choice produces two
                // exports in that order.
                menu.Items.Add(LanguageManager.T("Common.ExportExcel"), null, (s2, e2) => { ExportManager.ExportGridToXlsx(gridActive, activeTitle, this); ExportManager.ExportGridToXlsx(gridPassive, passiveTitle, this); });
                menu.Items.Add(LanguageManager.T("Common.ExportPdf"), null, (s2, e2) => { ExportManager.ExportGridToPdf(gridActive, activeTitle, this); ExportManager.ExportGridToPdf(gridPassive, passiveTitle, this); });
                menu.Show(btnExport, new Point(0, btnExport.Height));
            };
            topPanel.Controls.Add(btnExport);

            // Split Container - Sol: Aktifler, Sag: Pasifler
            var splitContainer = new SplitContainerControl { Dock = DockStyle.Fill, Horizontal = true, FixedPanel = SplitFixedPanel.None };

            // Aktifler grid - Varlik hesaplari
            var lblActifTitle = new LabelControl
            {
                Text = LanguageManager.T("Form.BalanceSheet.ActiveAssets"),
                Dock = DockStyle.Top,
                AutoSizeMode = LabelAutoSizeMode.Vertical,
                Height = 28,
                Font = new Font("Segoe UI", 11, FontStyle.Bold),
                Padding = new Padding(4, 4, 0, 0)
            };

            // Aktifler alt toplam etiketi
            lblActiveTotal = new LabelControl
            {
                Dock = DockStyle.Bottom,
                AutoSizeMode = LabelAutoSizeMode.Vertical,
                Height = 28,
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                Padding = new Padding(4, 4, 0, 0)
            };

            // A GridView bound to this control becomes its MainView, and ConfigureBalanceGrid
            // later fills in its columns.
            gridActive = new GridControl { Dock = DockStyle.Fill };
            gridViewActive = new GridView(gridActive);
            gridActive.MainView = gridViewActive;
            gridViewActive.OptionsView.ShowGroupPanel = false;
            // The footer must be visible for the Sum summary that ConfigureBalanceGrid puts on the
            // Tutar column to appear.
            gridViewActive.OptionsView.ShowFooter = true;
            gridViewActive.OptionsBehavior.Editable = false;
            // Docked controls are laid out from the last added back to the first, so the title and
            // total labels claim the top and bottom edges before this Fill grid takes what is
            // left. If the grid were added last, it would lie underneath the labels.
            splitContainer.Panel1.Controls.Add(gridActive);
            splitContainer.Panel1.Controls.Add(lblActiveTotal);
            splitContainer.Panel1.Controls.Add(lblActifTitle);

            // Pasifler grid - Borc ve oz kaynak hesaplari
            var lblPassifTitle = new LabelControl
            {
                Text = LanguageManager.T("Form.BalanceSheet.PassiveLiabilities"),
                Dock = DockStyle.Top,
                AutoSizeMode = LabelAutoSizeMode.Vertical,
                Height = 28,
                Font = new Font("Segoe UI", 11, FontStyle.Bold),
                Padding = new Padding(4, 4, 0, 0)
            };

            lblPassiveTotal = new LabelControl
            {
                Dock = DockStyle.Bottom,
                AutoSizeMode = LabelAutoSizeMode.Vertical,
                Height = 28,
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                Padding = new Padding(4, 4, 0, 0)
            };

            gridPassive = new GridControl { Dock = DockStyle.Fill };
            gridViewPassive = new GridView(gridPassive);
            gridPassive.MainView = gridViewPassive;
            gridViewPassive.OptionsView.ShowGroupPanel = false;
            gridViewPassive.OptionsView.ShowFooter = true;
            gridViewPassive.OptionsBehavior.Editable = false;
            splitContainer.Panel2.Controls.Add(gridPassive);
            splitContainer.Panel2.Controls.Add(lblPassiveTotal);
            splitContainer.Panel2.Controls.Add(lblPassifTitle);

            // Same docking rule: the Fill split container goes in before the top panel so that the
            // panel keeps its strip at the top.
            Controls.Add(splitContainer);
            Controls.Add(topPanel);

            Shown += (s, e) =>
            {
                // Splitter'i ortala (paneller boyutu belirlendi)
                splitContainer.SplitterPosition = splitContainer.Width / 2;
            };

            ResumeLayout(true);
        }

        private void ExecuteReport()
        {
            DateTime date = deDate.DateTime.Date;
            // EntryDate is compared with < endDate, the next midnight. For example, picking a day
            // at 15:30 truncates to that day's midnight, so an entry stamped 23:59 on that day
            // still counts.
            DateTime endDate = date.AddDays(1);

            // Query: Hesap gruplarina gore toplam bakuyeleri getir (tüm alt hesapları dahil)
            // Yıl sonu kapanışının açılış fişi önceki kayıtların bakiyelerini tekrarlar; baştan toplanınca sayılmaz
            const string query = @"
SELECT
    parent.Code AS HesapKodu,
    parent.Name AS HesapAdi,
    parent.AccountType,
    ISNULL(SUM(jl.DebitAmount), 0) - ISNULL(SUM(jl.CreditAmount), 0) AS Bakiye
FROM Bravatix_JournalEntryLines jl
INNER JOIN Bravatix_JournalEntries je ON je.ID = jl.EntryId AND je.Status = 1 AND je.CompanyId = @CompanyId AND je.EntryDate < @EndDate
    AND je.ID NOT IN (SELECT fy.OpeningEntryId FROM Bravatix_FiscalYears fy WHERE fy.OpeningEntryId IS NOT NULL)
INNER JOIN Bravatix_ChartOfAccounts ca ON ca.ID = jl.AccountId
INNER JOIN Bravatix_ChartOfAccounts parent ON parent.CompanyId = @CompanyId AND parent.Status = 1 AND parent.Level = 1
    AND ca.Code LIKE parent.Code + '%'
GROUP BY parent.Code, parent.Name, parent.AccountType
HAVING ISNULL(SUM(jl.DebitAmount), 0) - ISNULL(SUM(jl.CreditAmount), 0) <> 0
ORDER BY parent.Code";

            // The query above computes Bakiye as debits minus credits for each level-1 account.
            // For example, debits of 500 and credits of 200 give 300. The HAVING clause drops
            // accounts that net to exactly zero, so they never appear on either side.
            DataTable dt = new DataTable();
            // With no active company this becomes 0, and the query then only matches entries and
            // accounts stored with CompanyId 0.
            int companyId = MainForm.ActiveCompanyId ?? 0;
            using (var conn = new SqlConnection(MainForm.ConnectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@EndDate", endDate);
                    cmd.Parameters.AddWithValue("@CompanyId", companyId);
                    using (var adapter = new SqlDataAdapter(cmd))
                    {
                        adapter.Fill(dt);
                    }
                }
            }

            // Hesap sinifina gore ayir
            DataTable dtActive = dt.Clone();
            // Clone copies the schema but no rows. Tutar is the signed amount shown to the user,
            // while Bakiye keeps the raw sign.
            dtActive.Columns.Add("Tutar", typeof(decimal));
            DataTable dtPassive = dt.Clone();
            dtPassive.Columns.Add("Tutar", typeof(decimal));

            decimal totalActive = 0, totalPassive = 0;

            foreach (DataRow row in dt.Rows)
            {
                // Only types 1, 2 and 3 are placed. A row of any other type is left out of both
                // grids and both totals.
                int acctType = (int)row["AccountType"];
                decimal bakiye = (decimal)row["Bakiye"];

                // AccountType: 1=Varlık, 2=Borç, 3=Öz Kaynak
                if (acctType == 1)
                {
                    // Varlık (1) hesapları aktif tarafına
                    var newRow = dtActive.NewRow();
                    newRow["HesapKodu"] = row["HesapKodu"];
                    newRow["HesapAdi"] = row["HesapAdi"];
                    newRow["AccountType"] = row["AccountType"];
                    newRow["Bakiye"] = bakiye;
                    // Asset balances normally sit on the debit side, so debit minus credit is
                    // shown as it is.
                    newRow["Tutar"] = bakiye;
                    dtActive.Rows.Add(newRow);
                    totalActive += bakiye;
                }
                else if (acctType == 2 || acctType == 3)
                {
                    // Borç (2) ve Öz Kaynak (3) hesapları pasif tarafına
                    var newRow = dtPassive.NewRow();
                    newRow["HesapKodu"] = row["HesapKodu"];
                    newRow["HesapAdi"] = row["HesapAdi"];
                    newRow["AccountType"] = row["AccountType"];
                    newRow["Bakiye"] = bakiye;
                    // Liability and equity balances normally sit on the credit side, so their
                    // debit-minus-credit is negative and is flipped. For example, credits of 1000
                    // and debits of 250 give Bakiye -750 and Tutar 750.
                    newRow["Tutar"] = -bakiye;
                    dtPassive.Rows.Add(newRow);
                    // Both totals sum the Tutar values, so they match the footer sums of each grid
                    // and can be compared directly.
                    totalPassive += -bakiye;
                }
            }

            gridActive.DataSource = dtActive;
            gridPassive.DataSource = dtPassive;
            // Must follow the DataSource assignment, because PopulateColumns builds the columns
            // from whatever source is currently bound.
            ConfigureBalanceGrid(gridViewActive);
            ConfigureBalanceGrid(gridViewPassive);

            // N2 uses the current culture's separators, the same as the grid's N2 display format.
            lblActiveTotal.Text = LanguageManager.T("Form.BalanceSheet.ActiveTotal", string.Format("{0:N2}", totalActive));
            lblPassiveTotal.Text = LanguageManager.T("Form.BalanceSheet.PassiveTotal", string.Format("{0:N2}", totalPassive));
        }

        private void ConfigureBalanceGrid(GridView view)
        {
            // Existing columns are replaced on every run, which is why captions, widths and
            // summaries are set again each time.
            view.PopulateColumns();
            foreach (GridColumn col in view.Columns)
            {
                col.OptionsColumn.AllowEdit = false;
                switch (col.FieldName)
                {
                    case "HesapKodu":
                        col.Caption = LanguageManager.T("Form.BalanceSheet.ColAccountCode");
                        col.Width = 80;
                        break;
                    case "HesapAdi":
                        col.Caption = LanguageManager.T("Form.BalanceSheet.ColAccountName");
                        col.Width = 200;
                        break;
                    case "Tutar":
                        col.Caption = LanguageManager.T("Form.BalanceSheet.ColAmount");
                        col.Width = 120;
                        col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        col.DisplayFormat.FormatString = "N2";
                        // This footer sum covers the same Tutar values as the matching total
                        // label.
                        col.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
                        col.SummaryItem.DisplayFormat = "{0:N2}";
                        break;
                    case "AccountType":
                        // AccountType and Bakiye stay in the data but are hidden, so the grid
                        // shows only code, name and signed amount.
                        col.Visible = false;
                        break;
                    case "Bakiye":
                        col.Visible = false;
                        break;
                }
            }
        }
    }
}

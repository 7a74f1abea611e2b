/*
 * Drives the report screens of the WinForms program against a fixture database and checks their
 * figures against rows the tests write themselves. The constructor sets the language, the static
 * connection string and a signed-in session, and seeds the database once per fixture database
 * through static fields that outlive each per-test instance. A test opens a screen non-modally,
 * sets its private filter editors through reflection, presses the localized generate button, and
 * answers any dialog that appears through Dialogs, which listens on XtraForm.DialogShown only
 * while its action runs. Results are read from the wizard's DataTable or straight from the
 * GridView. Tests that alter seeded rows or the static data scope put them back, in most cases
 * straight after generating, so the next test sees the seed unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraReports.UI;
using DevExpress.XtraTab;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms;
using WelroRex.Forms.Base;
using WelroRex.Forms.Reports;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// The Raporlar screens as the menu opens them, on a database of their own prepared by the program's
    /// start-up code (the wizard's stored reports read every company's rows): the report wizard over the seeded
    /// definitions, the report definitions list and card, the cash, bank, cheque and receivable/payable reports, the
    /// template manager and designer, printing a template. Figures are checked against the rows the tests saved:
    /// a sales invoice of two lines (2 x 100 at 20 % VAT, 1 x 50 at 10 %), a purchase invoice (1 x 80 at 20 %), a cash
    /// collection of 100 from the customer and a bank payment of 50 to the supplier.
    /// </summary>
    public class ReportsTests : IClassFixture<CompanyDatabase>
    {
        /// <summary>
        /// The fixture is shared by the whole class, so every test reads and writes the same
        /// database and seeded rows.
        /// </summary>
        private readonly CompanyDatabase db;
        /// <summary>
        /// Static because xUnit builds a new instance for each test; these keep the ids of the
        /// single seeding across instances.
        /// </summary>
        private static int companyId;
        private static int customerId;
        private static int supplierId;
        /// <summary>
        /// Name of the database already seeded; a different fixture database (a new name) is seeded
        /// again.
        /// </summary>
        private static string seededFor;

        public ReportsTests(CompanyDatabase db)
        {
            this.db = db;
            // Set before any screen is built, since the tests find buttons and compare messages by
            // their Turkish texts from LanguageManager.T.
            LanguageManager.Initialize("tr");
            // A static setting, so it is reassigned on each construction before any screen is
            // opened.
            MainForm.ConnectionString = db.ConnectionString;
            if (seededFor != db.Name)
            {
                Seed();
                seededFor = db.Name;
            }
            // The session carries the random companyId every seeded row was saved with.
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Rapor Şirketi");
        }

        // ---- the report wizard (Cari Hesap Ekstre, Bakiye Yaşlandırma, Satış Analizi, KDV Raporu) ----

        [Fact]
        public void CariEkstreAsksForTheFirmThenListsItsMovementsWithARunningBalance()
        {
            // Collects the texts of the message boxes raised while generating.
            var messages = new List<string>();
            using (var wizard = OpenReport(new ReportWizardForm("CariEkstre")))
            {
                // without a firm the wizard refuses to run
                Dialogs(messages, d => false, () => Generate(wizard));
                // Exactly one message, made of the firm filter's label, ": " and the no-firm text.
                Assert.Equal(new[] { LanguageManager.T("Report.CariEkstre.Firm") + ": " + LanguageManager.T("Report.NoFirmSelected") }, messages);

                // Filters are reached by their key in the wizard's private editor dictionary.
                Filters(wizard)["FirmId"].EditValue = customerId;
                Dialogs(messages, d => false, () => Generate(wizard));
                var rows = Rows(wizard);
                Assert.Equal(2, rows.Count);
                // The sales invoice: 2 x 100 x 1.20 = 240 plus 1 x 50 x 1.10 = 55, so 295 owed by
                // the customer.
                Assert.Equal(295m, Convert.ToDecimal(rows[0]["Debit"]));
                // The cash collection of 100 from the customer is the second movement.
                Assert.Equal(100m, Convert.ToDecimal(rows[1]["Credit"]));
                // 295 - 100 = 195 after both movements.
                Assert.Equal(195m, Convert.ToDecimal(rows[1]["RunningBalance"]));
                // The grid shows the same two rows as the DataTable.
                Assert.Equal(2, GridOf(wizard).RowCount);
            }
        }

        [Fact]
        public void BakiyeYaslandirmaShowsEachFirmsBalanceInTheFirstBucket()
        {
            using (var wizard = OpenReport(new ReportWizardForm("BakiyeYaslandirma")))
            {
                var messages = new List<string>();
                Dialogs(messages, d => false, () => Generate(wizard));
                Assert.Empty(messages);
                // Keyed by firm code; ToDictionary throws if a firm appears twice.
                var rows = Rows(wizard).ToDictionary(r => (string)r["FirmCode"]);
                // Customer: invoice 295 less collection 100.
                Assert.Equal(195m, Convert.ToDecimal(rows["M001"]["TotalBalance"]));
                // The invoice is dated today, so its 295 falls entirely in the 0-30 day bucket.
                Assert.Equal(295m, Convert.ToDecimal(rows["M001"]["Bucket0_30"]));
                // Supplier: purchase 80 x 1.20 = 96 owed to it, less the bank payment of 50,
                // leaves -46.
                Assert.Equal(-46m, Convert.ToDecimal(rows["T001"]["TotalBalance"]));

                // the debtors only
                Filters(wizard)["FirmType"].EditValue = LanguageManager.T("Report.FirmTypeCustomer");
                ((ComboBoxEdit)Filters(wizard)["FirmType"]).SelectedIndex = 1;
                Dialogs(new List<string>(), d => false, () => Generate(wizard));
                // With the second filter choice only the customer, whose balance is positive,
                // remains.
                Assert.Equal(new[] { "M001" }, Rows(wizard).Select(r => (string)r["FirmCode"]).ToArray());
            }
        }

        [Fact]
        public void SatisAnaliziTotalsTheSalesInvoiceLinesOfThePeriod()
        {
            // A return of 1 x 50 at 10 % for the customer, dated today, that the analysis must
            // leave out.
            Invoice refund;   // a sales return is no sale
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                refund = ctx.invoices.Add(new Invoice { InvoiceNumber = "SIF-0001", InvoiceDate = DateTime.Today, InvoiceType = InvoiceType.SatisIade, FirmId = customerId, CompanyId = companyId, Status = true });
                // Saved first so refund.ID is set before its line refers to it.
                ctx.SaveChanges();
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = refund.ID, LineNr = 1, ItemType = 1, Quantity = 1, UnitPrice = 50, VatRate = 10 });
                ctx.SaveChanges();
            }
            using (var wizard = OpenReport(new ReportWizardForm("SatisAnalizi")))
            {
                Dialogs(new List<string>(), d => false, () => Generate(wizard));
                // Removed right after generating, before any assert can fail, since the figures
                // are already in the wizard's DataTable and later tests expect only the seeded
                // invoices.
                db.Scalar($"DELETE FROM [Bravatix_InvoiceDetails] WHERE [InvoiceId] = {refund.ID}; DELETE FROM [Bravatix_Invoices] WHERE [ID] = {refund.ID}");
                var row = Assert.Single(Rows(wizard));
                // Only the sale counts: one invoice, quantity 2 + 1 = 3, net 200 + 50 = 250, VAT
                // 40 + 5 = 45, total 295.
                Assert.Equal(1, Convert.ToInt32(row["InvoiceCount"]));
                Assert.Equal(3m, Convert.ToDecimal(row["TotalQuantity"]));
                Assert.Equal(250m, Convert.ToDecimal(row["TotalAmount"]));
                Assert.Equal(45m, Convert.ToDecimal(row["VatAmount"]));
                Assert.Equal(295m, Convert.ToDecimal(row["GrandTotal"]));
            }
        }

        [Fact]
        public void KdvRaporuSplitsSalesAndPurchaseVatByRate()
        {
            // the sale made at ten o'clock today, as the invoice screen stamps it: the report up to today counts it
            db.Scalar("UPDATE [Bravatix_Invoices] SET [InvoiceDate] = DATEADD(HOUR, 10, [InvoiceDate]) WHERE [InvoiceNumber] = 'SF-0001'");
            using (var wizard = OpenReport(new ReportWizardForm("KdvRaporu")))
            {
                // Undone at once after generating, so other tests see the sale again at midnight
                // today.
                Dialogs(new List<string>(), d => false, () => Generate(wizard));
                db.Scalar("UPDATE [Bravatix_Invoices] SET [InvoiceDate] = DATEADD(HOUR, -10, [InvoiceDate]) WHERE [InvoiceNumber] = 'SF-0001'");
                // One row per VAT rate, keyed by the rate as decimal.
                var rows = Rows(wizard).ToDictionary(r => Convert.ToDecimal(r["VatRate"]));
                Assert.Equal(new[] { 10m, 20m }, rows.Keys.OrderBy(k => k).ToArray());
                // 10 %: the 1 x 50 sale line gives base 50 and VAT 5.
                Assert.Equal(50m, Convert.ToDecimal(rows[10m]["SalesBase"]));
                Assert.Equal(5m, Convert.ToDecimal(rows[10m]["SalesVAT"]));
                // 20 %: the 2 x 100 sale line gives base 200 and VAT 40; the 1 x 80 purchase gives
                // 80 and 16.
                Assert.Equal(200m, Convert.ToDecimal(rows[20m]["SalesBase"]));
                Assert.Equal(40m, Convert.ToDecimal(rows[20m]["SalesVAT"]));
                Assert.Equal(80m, Convert.ToDecimal(rows[20m]["PurchaseBase"]));
                Assert.Equal(16m, Convert.ToDecimal(rows[20m]["PurchaseVAT"]));
                // Net VAT at 20 % is 40 - 16 = 24.
                Assert.Equal(24m, Convert.ToDecimal(rows[20m]["NetVAT"]));
            }
        }

        [Fact]
        public void AUserKeptToOneWarehouseSeesOnlyItsInvoicesInKdvRaporuAndSatisAnalizi()
        {
            int warehouseId;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var warehouse = new Warehouse { Code = "RD1", Name = "Rapor Depo", CompanyId = companyId, IsActive = true };
                ctx.warehouses.Add(warehouse);
                // Saved first so warehouse.ID can be written onto the sale invoice.
                ctx.SaveChanges();
                warehouseId = warehouse.ID;
            }
            // Only the sale is put in the new warehouse; the purchase keeps no warehouse.
            db.Scalar($"UPDATE [Bravatix_Invoices] SET [WarehouseId] = {warehouseId} WHERE [InvoiceNumber] = 'SF-0001'");
            // ActiveDataScope is set on MainForm through reflection with a null target, as a
            // static property.
            var scope = typeof(MainForm).GetProperty("ActiveDataScope");
            // The scope allows just the new warehouse.
            scope.SetValue(null, new WelroRex.Security.DataScope { AllowedWarehouseIds = { warehouseId } });
            try
            {
                var messages = new List<string>();
                using (var wizard = OpenReport(new ReportWizardForm("KdvRaporu")))
                {
                    // Both screens share one message list, checked empty at the end.
                    Dialogs(messages, d => false, () => Generate(wizard));
                    var rows = Rows(wizard).ToDictionary(r => Convert.ToDecimal(r["VatRate"]));
                    Assert.Equal(200m, Convert.ToDecimal(rows[20m]["SalesBase"]));
                    Assert.Equal(0m, Convert.ToDecimal(rows[20m]["PurchaseBase"]));   // the purchase lies in no warehouse of the user's
                }
                using (var wizard = OpenReport(new ReportWizardForm("SatisAnalizi")))
                {
                    Dialogs(messages, d => false, () => Generate(wizard));
                    // The whole sale, 240 + 55 = 295, is inside the allowed warehouse.
                    Assert.Equal(295m, Convert.ToDecimal(Assert.Single(Rows(wizard))["GrandTotal"]));
                }
                Assert.Empty(messages);
            }
            finally
            {
                // Runs even when an assert fails, so later tests run without a scope and with the
                // sale outside any warehouse.
                scope.SetValue(null, null);
                db.Scalar("UPDATE [Bravatix_Invoices] SET [WarehouseId] = NULL WHERE [InvoiceNumber] = 'SF-0001'");
            }
        }

        // ---- Rapor Tanımları ----

        [Fact]
        public void ReportDefinitionsAreCreatedTestedChangedAndDeleted()
        {
            var messages = new List<string>();
            using (var list = OpenList(new ReportDefinitionListForm()))
            {
                var view = MainView(list);
                // The list holds the seeded definitions, KdvRaporu among them.
                Assert.Contains(Enumerable.Range(0, view.RowCount), h => (string)view.GetRowCellValue(h, "MenuKey") == "KdvRaporu");
                // Row count before the new definition, used to see it appear and disappear.
                int before = view.RowCount;

                // a definition without a name is refused; named, with its SQL, it is saved and its Test runs the wizard
                var shownByTest = new List<List<string>>();
                // The handler receives the definition card first and then, from its Test button,
                // the wizard; the card saves empty, fills the fields, tests and closes with OK.
                Dialogs(messages, dialog =>
                {
                    // The wizard opened by Test is generated here, its codes recorded and closed,
                    // so the Test click returns.
                    if (dialog is ReportWizardForm wizard)
                    {
                        Generate(wizard);
                        shownByTest.Add(Rows(wizard).Select(r => (string)r["Code"]).ToList());
                        wizard.Close();
                        return true;
                    }
                    if (!(dialog is ReportDefinitionProcessForm card)) return false;
                    // Saving before a name is typed raises the name-required message that becomes
                    // the first recorded text.
                    Click(card, "btnSave");
                    Field<TextEdit>(card, "txtName").Text = "Firma Listesi";
                    Field<TextEdit>(card, "txtMenuKey").Text = "FirmaListesi";
                    Field<MemoEdit>(card, "memoSqlQuery").Text = "SELECT Code, Definition FROM Bravatix_Firms WHERE 1=1 ORDER BY Code";
                    Field<SimpleButton>(card, "btnTest").PerformClick();
                    // Closes the card with OK after Test has run.
                    card.DialogResult = DialogResult.OK;
                    return true;
                }, () => Click(list, "btnNew"));
                Assert.Equal(LanguageManager.T("Report.Definition.NameRequired"), messages[0]);
                // Test ran once and the query listed both seeded firms in code order.
                Assert.Equal(new[] { "M001", "T001" }, shownByTest.Single().ToArray());
                // Waits until the list has refreshed with one more row.
                Pump(() => view.RowCount == before + 1);
                // Single throws unless exactly one row carries the new menu key.
                int row = Enumerable.Range(0, view.RowCount).Single(h => (string)view.GetRowCellValue(h, "MenuKey") == "FirmaListesi");

                // changed
                view.FocusedRowHandle = row;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is ReportDefinitionProcessForm card)) return false;
                    Field<TextEdit>(card, "txtName").Text = "Firma Listesi (Kod)";
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
                // The rename reached the database.
                Assert.Equal("Firma Listesi (Kod)", db.Scalar("SELECT [Name] FROM [Bravatix_ReportDefinitions] WHERE [MenuKey] = N'FirmaListesi'"));

                // deleted
                Pump(() => Enumerable.Range(0, view.RowCount).Any(h => (string)view.GetRowCellValue(h, "Name") == "Firma Listesi (Kod)"));
                view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).Single(h => (string)view.GetRowCellValue(h, "MenuKey") == "FirmaListesi");
                // The delete confirmation is a message box that Dialogs answers Yes.
                Dialogs(messages, d => false, () => Click(list, "btnDelete"));
                // The row count returns to its value before the test.
                Pump(() => view.RowCount == before);
                Assert.Equal(0, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM [Bravatix_ReportDefinitions] WHERE [MenuKey] = N'FirmaListesi'")));
            }
        }

        [Fact]
        public void GenerateColumnsFillsTheColumnsTabFromTheQuerysResult()
        {
            using (var card = OpenReport(new ReportDefinitionProcessForm()))
            {
                var messages = new List<string>();
                // The SQL tab is selected before its controls are used.
                Field<XtraTabControl>(card, "tabControl").SelectedTabPage = Field<XtraTabPage>(card, "tabSql");
                // The generate-columns button has no name to search by, so it is found by its
                // localized text.
                var generate = All(card).OfType<SimpleButton>().First(b => b.Text == LanguageManager.T("Report.Definition.GenerateColumns"));
                // SQL Server cannot parse this query, so the error message is shown.
                Field<MemoEdit>(card, "memoSqlQuery").Text = "SELECT InvoiceNumber FRM Bravatix_Invoices";
                Dialogs(messages, d => false, generate.PerformClick);
                // Single also checks that just one message appeared.
                Assert.Contains("Incorrect syntax", messages.Single());

                // The query uses the @StartDate and @CompanyId parameters.
                Field<MemoEdit>(card, "memoSqlQuery").Text = "SELECT i.InvoiceNumber, i.InvoiceDate, i.ID, SUM(d.Quantity * d.UnitPrice) AS Total " +
                    "FROM Bravatix_Invoices i JOIN Bravatix_InvoiceDetails d ON d.InvoiceId = i.ID " +
                    "WHERE i.InvoiceDate >= @StartDate AND i.CompanyId = @CompanyId GROUP BY i.InvoiceNumber, i.InvoiceDate, i.ID";
                Dialogs(messages, d => false, generate.PerformClick);
                var view = (GridView)Get<GridControl>(card, "gridColumns").MainView;
                // Each column row becomes field, format and alignment joined by spaces; null
                // values join as empty strings, so a text column gives two trailing spaces.
                var rows = Enumerable.Range(0, view.RowCount).Select(h => string.Join(" ", new[] { "Field", "FormatString", "Alignment" }.Select(c => view.GetRowCellValue(h, c))));
                // Text gets no format, the date dd.MM.yyyy, the integer N0 and the decimal total
                // N2, both numbers aligned far.
                Assert.Equal(new[] { "InvoiceNumber  ", "InvoiceDate dd.MM.yyyy ", "ID N0 Far", "Total N2 Far" }, rows.ToArray());
            }
        }

        // ---- Kasa Raporu, Banka Raporu, Çek Vade Tablosu, Alacak/Borç Takip ----

        [Fact]
        public void KasaRaporuListsTheCashMovementsAndTheirMonthlyTotals()
        {
            using (var report = OpenReport(new KasaRaporForm()))
            {
                Generate(report);
                // The same GridView object is read again after the second generate.
                var view = GridOf(report);
                Assert.Equal(1, view.RowCount);
                // The one cash movement is the 100 collected from the customer.
                Assert.Equal("Merkez Kasa", view.GetRowCellValue(0, "KasaName"));
                Assert.Equal("Müşteri A.Ş.", view.GetRowCellValue(0, "FirmName"));
                Assert.Equal(100m, view.GetRowCellValue(0, "CashIn"));
                Assert.Equal(0m, view.GetRowCellValue(0, "CashOut"));

                // The second view mode groups movements by month.
                Field<ComboBoxEdit>(report, "_filterViewMode").SelectedIndex = 1;
                Generate(report);
                // Month key in yyyy-MM form for today, as the movement is dated today.
                Assert.Equal(DateTime.Today.ToString("yyyy-MM"), view.GetRowCellValue(0, "YearMonth"));
                Assert.Equal(100m, view.GetRowCellValue(0, "CashIn"));
            }
        }

        [Fact]
        public void KasaRaporuInAnotherCurrencyListsNoTryMovements()
        {
            using (var report = OpenReport(new KasaRaporForm()))
            {
                // The using scope covers only this statement: the id of the USD fixed definition
                // (type 3).
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                    Field<SearchLookUpEdit>(report, "_filterCurrency").EditValue = ctx.fixedDefinitions.Single(f => f.Type == 3 && f.Code == "USD").Id;
                Dialogs(new List<string>(), d => false, () => Generate(report));
                // The only cash box and its movement are in TRY, so nothing is listed.
                Assert.Equal(0, GridOf(report).RowCount);
            }
        }

        [Fact]
        public void BankaRaporuListsTheBankMovements()
        {
            using (var report = OpenReport(new BankaRaporForm()))
            {
                Generate(report);
                var view = GridOf(report);
                Assert.Equal(1, view.RowCount);
                Assert.Equal("Ziraat", view.GetRowCellValue(0, "BankName"));
                Assert.Equal("Tedarikçi Ltd.", view.GetRowCellValue(0, "FirmName"));
                // The bank movement of type 2 is the 50 paid to the supplier.
                Assert.Equal(50m, view.GetRowCellValue(0, "BankOut"));
            }
        }

        [Fact]
        public void CekVadeTablosuCountsTheDaysToEachChequesDueDate()
        {
            using (var report = OpenReport(new CekVadeRaporForm()))
            {
                Generate(report);
                var view = GridOf(report);
                // C-1 due in 10 days comes before C-2 due in 40 days.
                Assert.Equal(2, view.RowCount);
                Assert.Equal("C-1", view.GetRowCellValue(0, "ChequeNo"));
                // RemainingDays is compared with a boxed int.
                Assert.Equal(10, view.GetRowCellValue(0, "RemainingDays"));
                Assert.Equal("Müşteri Çeki", view.GetRowCellValue(0, "TypeName"));
                Assert.Equal(40, view.GetRowCellValue(1, "RemainingDays"));

                // outgoing cheques only
                Field<ComboBoxEdit>(report, "_filterChequeType").SelectedIndex = 2;
                Generate(report);
                Assert.Equal(1, view.RowCount);
                Assert.Equal("C-2", view.GetRowCellValue(0, "ChequeNo"));
            }
        }

        [Fact]
        public void AlacakBorcTakipSplitsTheBalancesIntoReceivablesAndPayables()
        {
            using (var report = OpenReport(new AlacakBorcRaporForm()))
            {
                // The first direction choice keeps only receivables, so the supplier's -46 is
                // dropped.
                Field<ComboBoxEdit>(report, "_filterDirection").SelectedIndex = 1;
                Generate(report);
                var view = GridOf(report);
                Assert.Equal(1, view.RowCount);
                Assert.Equal("M001", view.GetRowCellValue(0, "FirmCode"));
                // invoice 295 - cash collection 100
                Assert.Equal(195m, view.GetRowCellValue(0, "Receivable"));
            }
        }

        // ---- Şablon Yöneticisi > Rapor Tasarımcısı, printing a template ----

        [Fact]
        public void TemplateDesignedIsSavedListedPrintedAndDeleted()
        {
            // Shared by the designer part and the delete from the manager.
            var messages = new List<string>();
            // the designer of a new invoice template: closing it asks to save, the name and "default" are asked
            using (var designer = new ReportDesignerForm("Invoice_Satis"))
            {
                // ShowDialog raises DialogShown for the designer itself, which is closed at once;
                // the save questions are answered by Dialogs, the name box is filled and
                // confirmed, and any preview is closed.
                Dialogs(messages, dialog =>
                {
                    if (dialog is ReportDesignerForm shown)
                    {
                        shown.Close();
                        return true;
                    }
                    if (dialog is ReportPreviewForm preview)
                    {
                        preview.Close();
                        return true;
                    }
                    if (dialog is XtraInputBox.InputBoxForm input)
                    {
                        input.Editor.Text = "Satış Faturası";
                        input.OkButton.PerformClick();
                        return true;
                    }
                    return false;
                }, () => designer.ShowDialog());
            }
            // The saved-template message appeared.
            Assert.Contains(LanguageManager.T("Form.ReportTemplate.TemplateSaved"), messages);
            // Saved as default and active, since Dialogs answers the make-default question Yes.
            Assert.Equal(1, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM [Bravatix_ReportTemplates] WHERE [Name] = N'Satış Faturası' AND [IsDefault] = 1 AND [IsActive] = 1")));

            using (var manager = new ReportTemplateManagerForm())
            {
                manager.Show();
                var view = Field<GridView>(manager, "view");
                // Waits until the manager's grid has loaded rows.
                Pump(() => view.RowCount > 0);
                int row = Enumerable.Range(0, view.RowCount).Single(h => (string)view.GetRowCellValue(h, "Name") == "Satış Faturası");
                // Grid rows are ReportTemplate entities, so the saved layout bytes are at hand.
                var template = (ReportTemplate)view.GetRow(row);

                // printing: the saved layout with the invoice's values filled in, written to a PDF
                var report = new XtraReport();
                // The layout bytes are loaded as XML into a fresh report.
                using (var layout = new MemoryStream(template.ReportLayout)) report.LoadLayoutFromXml(layout);
                // The parameters are looked up by name in the loaded layout.
                report.Parameters["InvoiceNumber"].Value = "SF-0001";
                report.Parameters["InvoiceDate"].Value = DateTime.Today.ToString("dd.MM.yyyy");
                report.Parameters["FirmName"].Value = "Müşteri A.Ş.";
                report.Parameters["TotalAmount"].Value = 295m;
                var texts = report.GetPageTexts().Single();
                Assert.Contains("Müşteri A.Ş.", texts);
                Assert.Contains(texts, t => t.Contains("SF-0001"));
                // The total is sought in its n2 form under the current culture.
                Assert.Contains(texts, t => t.Contains(295m.ToString("n2")));
                // A GUID in the name keeps runs from colliding on the same temp file.
                var pdf = Path.Combine(Path.GetTempPath(), "welrorex_invoice_" + Guid.NewGuid().ToString("N") + ".pdf");
                report.ExportToPdf(pdf);
                // A PDF file begins with the ASCII bytes %PDF.
                Assert.StartsWith("%PDF", Encoding.ASCII.GetString(File.ReadAllBytes(pdf), 0, 4));
                File.Delete(pdf);

                // deleted from the manager (the template is set inactive)
                view.FocusedRowHandle = row;
                // The confirmation text, formatted with the template's name, is one Dialogs
                // answers Yes.
                Dialogs(messages, d => false, () => Field<SimpleButton>(manager, "btnDelete").PerformClick());
                // Waits until the template no longer shows in the grid.
                Pump(() => Enumerable.Range(0, view.RowCount).All(h => (string)view.GetRowCellValue(h, "Name") != "Satış Faturası"));
                // Deleting keeps the row and clears IsActive; Scalar returns the bit as a boxed
                // bool.
                Assert.Equal(false, db.Scalar("SELECT [IsActive] FROM [Bravatix_ReportTemplates] WHERE [Name] = N'Satış Faturası'"));
                manager.Close();
            }
        }

        // ---- helpers ----

        /// <summary>The rows every test reads: two firms, two invoices, a cash collection, a bank payment, two cheques.</summary>
        private void Seed()
        {
            // A random company id between 100000 and 999998, so these rows are told apart from
            // other data in the database.
            companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var customer = new Firm { Code = "M001", Definition = "Müşteri A.Ş.", Status = true, CompanyId = companyId };
                var supplier = new Firm { Code = "T001", Definition = "Tedarikçi Ltd.", Status = true, CompanyId = companyId };
                ctx.firms.Add(customer);
                ctx.firms.Add(supplier);
                var kasa = new CashBox { KasaName = "Merkez Kasa", KasaCode = "K1", Currency = "TRY", Status = true, CompanyId = companyId };
                ctx.cashBoxes.Add(kasa);
                var bank = new Bank { BankName = "Ziraat", AccountNumber = "1", Currency = "TRY", Status = true, CompanyId = companyId };
                ctx.banks.Add(bank);
                // Saved first so the firm, cash box and bank ids exist before the invoices and
                // movements refer to them.
                ctx.SaveChanges();
                customerId = customer.ID;
                supplierId = supplier.ID;

                var sale = new Invoice { InvoiceNumber = "SF-0001", InvoiceDate = DateTime.Today, InvoiceType = InvoiceType.Satis, FirmId = customer.ID, CompanyId = companyId, Status = true };
                var purchase = new Invoice { InvoiceNumber = "AF-0001", InvoiceDate = DateTime.Today, InvoiceType = InvoiceType.Alis, FirmId = supplier.ID, CompanyId = companyId, Status = true };
                ctx.invoices.Add(sale);
                ctx.invoices.Add(purchase);
                // Saved again so the invoice ids exist for the detail lines.
                ctx.SaveChanges();
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = sale.ID, LineNr = 1, ItemType = 1, Quantity = 2, UnitPrice = 100, VatRate = 20 });
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = sale.ID, LineNr = 2, ItemType = 1, Quantity = 1, UnitPrice = 50, VatRate = 10 });
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = purchase.ID, LineNr = 1, ItemType = 1, Quantity = 1, UnitPrice = 80, VatRate = 20 });
                // Movement type 1 on the cash box is read as cash in by the cash report.
                ctx.cashBoxMovements.Add(new CashBoxMovement { KasaId = kasa.ID, MovementDate = DateTime.Today, MovementType = 1, Amount = 100, FirmId = customer.ID, Description = "Tahsilat", CreateDate = DateTime.Now, CompanyId = companyId });
                // Movement type 2 on the bank is read as money out by the bank report.
                ctx.bankMovements.Add(new BankMovement { BankId = bank.ID, CompanyId = companyId, MovementDate = DateTime.Today, MovementType = 2, Amount = 50, Currency = "TRY", FirmId = supplier.ID, Description = "Ödeme", CreateDate = DateTime.Now });

                // Looks up a fixed definition id by type and code; Single throws when none or
                // several match.
                int Definition(int type, string code) => ctx.fixedDefinitions.Single(f => f.Type == type && f.Code == code).Id;
                var tryId = Definition(3, "TRY");
                // an incoming cheque due in 10 days (in the portfolio), an outgoing one due in 40 days; no firm on them, so
                // that the balances above stay as the invoices and payments make them
                ctx.cheques.Add(new Cheque { ChequeNumber = "C-1", Amount = 300, Currency = tryId, DueDate = DateTime.Today.AddDays(10), IssueDate = DateTime.Today, ChequeType = Definition(1, "MUSTERI_CEK"), Status = Definition(2, "PORTFOYDE"), CreateDate = DateTime.Now, CompanyId = companyId });
                ctx.cheques.Add(new Cheque { ChequeNumber = "C-2", Amount = 120, Currency = tryId, DueDate = DateTime.Today.AddDays(40), IssueDate = DateTime.Today, ChequeType = Definition(1, "FIRMA_CEK"), Status = Definition(2, "PORTFOYDE"), CreateDate = DateTime.Now, CompanyId = companyId });
                // The lines, movements and cheques are written in this last save.
                ctx.SaveChanges();
            }
        }

        /// <summary>Shows a report screen as the menu does (non-modal here) and waits until it has loaded.</summary>
        private static T OpenReport<T>(T form) where T : Form
        {
            // Centred and shown without a modal loop so the test keeps control of the UI thread.
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            // One pass of the message loop lets the screen finish loading.
            Application.DoEvents();
            return form;
        }

        private static T OpenList<T>(T form) where T : BaseListForm
        {
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            // Waits up to Pump's 20 seconds for the list's columns and first rows.
            Pump(() => view.Columns.Count > 0 && view.RowCount > 0);
            Application.DoEvents();
            return form;
        }

        private static GridView MainView(BaseListForm form)
        {
            // mainGridView is a private field of BaseListForm, read by reflection on that type.
            return (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static GridView GridOf(BaseReportForm form)
        {
            // The grid view of a report form is its ReportGridView field, found through Field.
            return Field<GridView>(form, "ReportGridView");
        }

        private static Dictionary<string, BaseEdit> Filters(ReportWizardForm wizard)
        {
            // The wizard's filter editors, keyed by filter name.
            return Field<Dictionary<string, BaseEdit>>(wizard, "_filterEditors");
        }

        private static List<DataRow> Rows(ReportWizardForm wizard)
        {
            var table = (DataTable)Field<GridControl>(wizard, "_gridControl").DataSource;
            // Before any generate the grid has no DataTable, and an empty list is returned.
            return table == null ? new List<DataRow>() : table.Rows.Cast<DataRow>().ToList();
        }

        /// <summary>Clicks the report's "Raporla" button.</summary>
        private static void Generate(BaseReportForm form)
        {
            var text = LanguageManager.T("Report.Generate");
            // First button whose text matches; throws when none does.
            var button = All(form).OfType<SimpleButton>().First(b => b.Text == text);
            button.PerformClick();
            // Lets the grid take the new data before the caller reads it.
            Application.DoEvents();
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // Depth-first, each control before its children.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var child in All(c)) yield return child;
            }
        }

        private static T Get<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls; when several share the name the first is used.
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return (T)found[0];
        }

        private static T Field<T>(object owner, string name)
        {
            // Walks up the base types, since GetField does not return private fields declared in a
            // base class.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            // Neither the type nor any base declares the field.
            throw new InvalidOperationException(name + " not found");
        }

        private static void Click(Control parent, string name)
        {
            Get<SimpleButton>(parent, name).PerformClick();
        }

        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 10 ms for up to 20 seconds; a timeout does not throw, and the asserts
            // that follow fail instead.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // One more pass so pending events settle after the condition holds.
            Application.DoEvents();
        }

        /// <summary>
        /// Runs an action; the program's message boxes it opens are answered OK / Yes and their texts recorded, other
        /// dialogs go to the handler, and one the handler does not take is cancelled.
        /// </summary>
        private static void Dialogs(List<string> messages, Func<Form, bool> handle, Action action)
        {
            // Called for each dialog the program shows while the action runs.
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box.Message);
                    // Confirmations are answered Yes, plain messages OK.
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                if (dialog is XtraMessageBox.MessageBoxForm plain)
                {
                    messages.Add(plain.Message);
                    // the template's questions (make it the default, delete it) are answered Yes
                    var questions = new[] { LanguageManager.T("Form.ReportTemplate.MakeDefault"), string.Format(LanguageManager.T("Form.ReportTemplate.DeleteConfirm"), "Satış Faturası") };
                    // Any other plain message box is closed with OK.
                    plain.DialogResult = questions.Contains(plain.Message) ? DialogResult.Yes : DialogResult.OK;
                    return;
                }
                // A dialog the handler does not take is cancelled so the action can return.
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            // DialogShown is static, so the handler is attached only for the duration of the
            // action.
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                // Detached even when the action throws, so later tests are not answered by this
                // handler.
                XtraForm.DialogShown -= handler;
            }
        }
    }
}

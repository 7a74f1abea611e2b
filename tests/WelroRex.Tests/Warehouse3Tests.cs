/*
 * Drives warehouse screens the way a user would and checks what they show and store. Each test
 * calls SignIn to get a fresh random company id in the shared test database. It then seeds
 * warehouses, products or slips through SuiteDbContext or the services. Next it opens a form, sets
 * private controls found by name, clicks buttons and answers dialogs through helpers imported
 * statically from Warehouse2Tests. Some tests first seed rows of another company to check that
 * screens keep to the signed-in company.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;
using Xunit;
using static WelroRex.Tests.Warehouse2Tests;

namespace WelroRex.Tests
{
    /// <summary>
    /// More "Depo Yönetimi" screens as the menu and the lists open them: the bulk location generator and the location
    /// label, the stock costing screen, the stock movement report and the count slip list. Each test signs a user in to
    /// a company of its own, drives the screens' controls and buttons, answers their dialogs and reads back the rows.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class Warehouse3Tests
    {
        /// <summary>
        /// Shared fixture of the CompanyDatabase collection. No test here deletes its rows, so each
        /// test keeps its data apart by its own company id.
        /// </summary>
        private readonly CompanyDatabase db;

        public Warehouse3Tests(CompanyDatabase db)
        {
            this.db = db;
            // Turkish is loaded so the texts from LanguageManager.T match the Turkish literals the
            // report tests assert, such as document type names.
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void BulkGeneratorCreatesTheLocationsItPreviewsAndTheirLabelIsPrinted()
        {
            int companyId = SignIn();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            var messages = new List<string>();
            using (var list = OpenList(new WarehouseLocationListForm()))
            {
                var view = MainView(list);
                Assert.Equal(0, view.RowCount);

                // 2 aisles (A, B) with 2 racks each: four rack paths previewed, then created
                string[] previewed = null;
                string summary = null;
                // The callback takes only the generator dialog and returns false for any other.
                // The last argument clicks the list's bulk button, found by its localized caption,
                // which opens the generator.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is WarehouseLocationGeneratorForm generator)) return false;
                    Field<SpinEdit>(generator, "_spinKoridorCount").EditValue = 2;
                    Field<SpinEdit>(generator, "_spinRafCount").EditValue = 2;
                    // Zero section and cell counts stop the paths at rack level. So 2 aisles × 2
                    // racks give exactly four previewed paths.
                    Field<SpinEdit>(generator, "_spinBolmeCount").EditValue = 0;
                    Field<SpinEdit>(generator, "_spinHucreCount").EditValue = 0;
                    Field<SimpleButton>(generator, "_btnGenerate").PerformClick();
                    // The summary and preview rows are read between Generate and Save, because
                    // Generate is what fills them.
                    summary = Field<LabelControl>(generator, "_lblSummary").Text;
                    previewed = Rows<LocationPreviewRow>(Field<GridView>(generator, "_previewView")).Select(r => r.FullPath).ToArray();
                    Field<SimpleButton>(generator, "_btnSave").PerformClick();
                    return true;
                }, () => AllControls(list).OfType<SimpleButton>().Single(b => b.Text == LanguageManager.T("Form.LocationGenerator.BulkButton")).PerformClick());

                Assert.Equal(new[] { "A-01", "A-02", "B-01", "B-02" }, previewed);
                Assert.Equal(string.Format(LanguageManager.T("Form.LocationGenerator.TotalLocations"), 4), summary);
                // messages must hold exactly two texts, in this order: the create confirmation and
                // then the success text, each formatted with the count 4.
                Assert.Equal(new[] { string.Format(LanguageManager.T("Form.LocationGenerator.ConfirmCreate"), 4), string.Format(LanguageManager.T("Form.LocationGenerator.CreateSuccess"), 4) }, messages);

                // the list shows the racks under their aisles
                Pump(() => view.RowCount > 0);
                var rows = Rows<WarehouseLocationViewModel>(view);
                Assert.Equal(new[] { "A-01", "A-02", "B-01", "B-02" }, rows.Where(r => r.LocationType == WarehouseLocationType.Raf).Select(r => r.FullPath).OrderBy(p => p, StringComparer.Ordinal));
                Assert.Equal(new[] { "A", "B" }, rows.Where(r => r.LocationType == WarehouseLocationType.Koridor).Select(r => r.FullPath).OrderBy(p => p, StringComparer.Ordinal));
                // Six rows are stored for this warehouse: the two aisles A and B plus their four
                // racks.
                Assert.Equal(6, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_WarehouseLocations] WHERE [WarehouseId] = {main}"));

                // the label of rack B-02: previewed, and written as a PDF from the preview
                int handle = Enumerable.Range(0, view.RowCount).Single(h => ((WarehouseLocationViewModel)view.GetRow(h)).FullPath == "B-02");
                view.FocusedRowHandle = handle;
                IList<IList<string>> pages = null;
                byte[] pdf = null;
                // Cleared so the Empty check below covers only what printing shows.
                messages.Clear();
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is DevExpress.XtraReports.UI.ReportPreviewForm preview)) return false;
                    pages = preview.PageTexts;
                    // The PDF is written to a temp file named by company id, read back and
                    // deleted. Only its first four bytes are checked.
                    string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "label-" + companyId + ".pdf");
                    preview.Report.ExportToPdf(path);
                    pdf = System.IO.File.ReadAllBytes(path);
                    System.IO.File.Delete(path);
                    preview.OkButton.PerformClick();
                    return true;
                }, () => Click(list, "btnPrint"));
                Assert.Empty(messages);
                var page = Assert.Single(pages);
                Assert.Contains("B-02", page);
                Assert.Contains(LanguageManager.T("Form.WarehouseLocation.TypeRaf"), page);
                Assert.Contains("Merkez " + companyId, page);
                Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
            }
        }

        [Fact]
        public void StockCostingShowsTheFifoLayersUnitCostAndValueAfterTwoPurchases()
        {
            // A product of another company is made first, so the product lookup can be checked to
            // leave it out.
            int otherCompany = SignIn();
            var other = AddProduct(otherCompany, "OT" + otherCompany, "Başka " + otherCompany);
            int companyId = SignIn();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            var sucuk = AddProduct(companyId, "SC" + companyId, "Sucuk " + companyId);
            var messages = new List<string>();
            try
            {
                // FIFO chosen and saved on the screen
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is StockCostingForm costing)) return false;
                    Field<RadioGroup>(costing, "_rgMethod").EditValue = (int)CostingMethod.FIFO;
                    Field<SimpleButton>(costing, "_btnSave").PerformClick();
                    costing.Close();
                    return true;
                }, () => new StockCostingForm().ShowDialog());
                Assert.Equal(new[] { LanguageManager.T("StockCosting.MethodSaved") }, messages);
                // The method is read with a connection string and no company id, so it holds for
                // every company in the database. That is why the finally block sets it back.
                Assert.Equal(CostingMethod.FIFO, StockCostingService.GetCostingMethod(db.ConnectionString));

                // two purchases: 10 at 100, then 5 at 130
                StockCostingService.RecordPurchase(db.ConnectionString, companyId, sucuk.ID, main, 10m, 100m, "Invoice", null, DateTime.Today.AddDays(-2));
                StockCostingService.RecordPurchase(db.ConnectionString, companyId, sucuk.ID, main, 5m, 130m, "Invoice", null, DateTime.Today.AddDays(-1));

                List<StockCostLayer> layers = null;
                string unitCost = null, totalValue = null;
                List<int> offered = null;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is StockCostingForm costing)) return false;
                    var lookup = Field<LookUpEdit>(costing, "_lueProduct");
                    // Items of the lookup's data source are read through their ID property by
                    // reflection, so any item type with an int ID works.
                    offered = ((System.Collections.IEnumerable)lookup.Properties.DataSource).Cast<object>().Select(p => (int)p.GetType().GetProperty("ID").GetValue(p)).ToList();
                    lookup.EditValue = sucuk.ID;
                    // Lets the form handle the product change before the layer grid and the labels
                    // are read.
                    Application.DoEvents();
                    layers = Rows<StockCostLayer>((GridView)Field<GridControl>(costing, "_gridLayers").MainView).ToList();
                    unitCost = Field<LabelControl>(costing, "_lblUnitCost").Text;
                    totalValue = Field<LabelControl>(costing, "_lblTotalValue").Text;
                    costing.Close();
                    return true;
                }, () => new StockCostingForm().ShowDialog());

                Assert.Contains(sucuk.ID, offered);
                Assert.DoesNotContain(other.ID, offered);
                // Under FIFO both layers stay as bought: 10 at 100, then 5 at 130.
                Assert.Equal(new[] { (10m, 100m), (5m, 130m) }, layers.Select(l => (l.RemainingQuantity, l.UnitCost)));
                // The unit cost label shows 100, the oldest layer's cost, with four decimals. It
                // is not the average 1650 / 15 = 110.
                Assert.Equal($"{LanguageManager.T("StockCosting.UnitCost")}: {100m:N4}", unitCost);
                // The total value is 10 × 100 + 5 × 130 = 1000 + 650 = 1650, shown with two
                // decimals.
                Assert.Equal($"{LanguageManager.T("StockCosting.TotalValue")}: {1650m:N2}", totalValue);
                // The 100 layer is also checked in the table itself: 10 × 100 summed and divided
                // by 10 gives 100.
                Assert.Equal(100m, Convert.ToDecimal(db.Scalar($"SELECT SUM([RemainingQuantity] * [UnitCost]) / 10 FROM [Bravatix_StockCostLayers] WHERE [ProductId] = {sucuk.ID} AND [UnitCost] = 100")));
            }
            finally
            {
                // the method is the database's: set back to the weighted average on the screen
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is StockCostingForm costing)) return false;
                    Field<RadioGroup>(costing, "_rgMethod").EditValue = (int)CostingMethod.WeightedAverage;
                    Field<SimpleButton>(costing, "_btnSave").PerformClick();
                    costing.Close();
                    return true;
                }, () => new StockCostingForm().ShowDialog());
            }
            // Checked after finally, so it also proves the reset went through the screen's own
            // save.
            Assert.Equal(CostingMethod.WeightedAverage, StockCostingService.GetCostingMethod(db.ConnectionString));
        }

        [Fact]
        public void StockMovementReportShowsTheMovementsOfAProductAfterItsSlips()
        {
            int companyId = SignIn();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            var sucuk = AddProduct(companyId, "SC" + companyId, "Sucuk " + companyId);
            var salam = AddProduct(companyId, "SL" + companyId, "Salam " + companyId);
            var service = new StockVoucherService(db.ConnectionString);
            // A count surplus of 7 sucuk and 4 salam dated yesterday, then a waste slip of 2 sucuk
            // dated today.
            service.SaveVoucher(
                new StockVoucher { SlipType = StockVoucherType.SayimFazlasi, CompanyId = companyId, VoucherNo = "SKF-M-" + companyId, VoucherDate = DateTime.Today.AddDays(-1), WarehouseId = main },
                new List<StockVoucherLineDto> { new StockVoucherLineDto { LineNo = 1, ProductId = sucuk.ID, Quantity = 7m }, new StockVoucherLineDto { LineNo = 2, ProductId = salam.ID, Quantity = 4m } }, true, null);
            service.SaveVoucher(
                new StockVoucher { SlipType = StockVoucherType.FireFisi, CompanyId = companyId, VoucherNo = "FIR-M-" + companyId, VoucherDate = DateTime.Today, WarehouseId = main },
                new List<StockVoucherLineDto> { new StockVoucherLineDto { LineNo = 1, ProductId = sucuk.ID, Quantity = 2m } }, true, null);
            var messages = new List<string>();

            using (var report = new WelroRex.Forms.Reports.StokHareketRaporForm())
            {
                report.Show();
                Application.DoEvents();
                // Only sucuk is filtered, so the salam line of the surplus slip must not appear.
                Field<SearchLookUpEdit>(report, "_filterProduct").EditValue = sucuk.ID;
                // The handler accepts no dialog. Any message the report raises ends up in messages
                // and fails the Empty check.
                Dialogs(messages, dialog => false, () => Invoke(report, "ExecuteReport"));
                Assert.Empty(messages);
                var view = (GridView)Field<GridControl>(report, "_gridControl").MainView;
                // Each row is joined as type|number|code|warehouse|in|out with whole-number
                // quantities, so one array comparison checks both content and order.
                var rows = Enumerable.Range(0, view.RowCount)
                    .Select(h => string.Join("|", view.GetRowCellValue(h, "DocumentType"), view.GetRowCellValue(h, "DocumentNo"), view.GetRowCellValue(h, "ProductCode"),
                        view.GetRowCellValue(h, "WarehouseName"), ((decimal)view.GetRowCellValue(h, "QtyIn")).ToString("0"), ((decimal)view.GetRowCellValue(h, "QtyOut")).ToString("0")))
                    .ToArray();
                // Yesterday's surplus comes first with 7 in and 0 out; today's waste slip follows
                // with 0 in and 2 out.
                Assert.Equal(new[]
                {
                    $"Sayım Fazlası|SKF-M-{companyId}|SC{companyId}|Merkez {companyId}|7|0",
                    $"Fire Fişi|FIR-M-{companyId}|SC{companyId}|Merkez {companyId}|0|2"
                }, rows);
            }
        }

        [Fact]
        public void StockMovementReportCountsAPurchaseAndASalesReturnAsIncoming()
        {
            int companyId = SignIn();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            var sucuk = AddProduct(companyId, "SC" + companyId, "Sucuk " + companyId);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // A purchase of 10 dated yesterday and a sales return of 3 dated today, both at
                // the test's warehouse.
                foreach (var (type, no, day, qty) in new[] { (InvoiceType.Alis, "AF-", -1, 10m), (InvoiceType.SatisIade, "SI-", 0, 3m) })
                {
                    var invoice = new Invoice { InvoiceNumber = no + companyId, InvoiceDate = DateTime.Today.AddDays(day), InvoiceType = type, WarehouseId = main, CompanyId = companyId, Status = true, CreateDate = DateTime.Now, CreatedBy = "tester" };
                    ctx.invoices.Add(invoice);
                    // The invoice is saved first so that its generated ID exists for the detail
                    // line.
                    ctx.SaveChanges();
                    ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = invoice.ID, LineNr = 1, ItemType = 1, ProductId = sucuk.ID, Quantity = qty, UnitPrice = 5m, VatRate = 20m });
                    ctx.SaveChanges();
                }
            }
            var messages = new List<string>();

            using (var report = new WelroRex.Forms.Reports.StokHareketRaporForm())
            {
                report.Show();
                Application.DoEvents();
                Field<SearchLookUpEdit>(report, "_filterProduct").EditValue = sucuk.ID;
                Dialogs(messages, dialog => false, () => Invoke(report, "ExecuteReport"));
                Assert.Empty(messages);
                var view = (GridView)Field<GridControl>(report, "_gridControl").MainView;
                var rows = Enumerable.Range(0, view.RowCount)
                    .Select(h => string.Join("|", view.GetRowCellValue(h, "DocumentType"), view.GetRowCellValue(h, "DocumentNo"),
                        ((decimal)view.GetRowCellValue(h, "QtyIn")).ToString("0"), ((decimal)view.GetRowCellValue(h, "QtyOut")).ToString("0")))
                    .ToArray();
                // Both invoice types count as incoming: 10 in for the purchase, then 3 in for the
                // return, in date order.
                Assert.Equal(new[] { $"Alış Faturası|AF-{companyId}|10|0", $"Satış İade Faturası|SI-{companyId}|3|0" }, rows);
            }
        }

        [Fact]
        public void CountSlipListShowsTheSlipSavedFromIt()
        {
            int otherCompany = SignIn();
            int otherWarehouse = AddWarehouse(otherCompany, "A" + otherCompany, "Başka " + otherCompany);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // A count slip of another company is stored before signing in again. The list
                // opened later must not show it.
                ctx.stockCounts.Add(new StockCount { FisNo = "SAY-X-" + otherCompany, FisTarihi = DateTime.Today, WarehouseId = otherWarehouse, CompanyId = otherCompany, CreateDate = DateTime.Now, CreatedBy = "tester" });
                ctx.SaveChanges();
            }
            int companyId = SignIn();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            var sucuk = AddProduct(companyId, "SC" + companyId, "Sucuk " + companyId);
            var messages = new List<string>();
            using (var list = OpenList(new SayimFisListForm()))
            {
                var view = MainView(list);
                Assert.DoesNotContain("SAY-X-" + otherCompany, Enumerable.Range(0, view.RowCount).Select(h => (string)view.GetRowCellValue(h, "FisNo")));

                string slipNo = null;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is SayimFisProcessForm count)) return false;
                    // The slip number is read as the form proposes it, before anything is entered.
                    // It is later looked up in the list and in the database.
                    slipNo = Field<TextEdit>(count, "txtFisNo").Text;
                    SelectWarehouse(Field<ComboBoxEdit>(count, "cmbDepo"), main);
                    var grid = Field<GridView>(count, "gridView");
                    Field<SimpleButton>(count, "btnSatirEkle").PerformClick();
                    // Closes the grid's active editor after the row is added, before the cell
                    // values are set by code.
                    grid.CloseEditor();
                    grid.SetFocusedRowCellValue("ProductCode", sucuk.Code);
                    grid.SetFocusedRowCellValue("SayilanMiktar", 9m);
                    Field<SimpleButton>(count, "btnKaydet").PerformClick();
                    return true;
                }, () => Click(list, "btnNew"));
                Assert.Empty(messages);
                Assert.False(string.IsNullOrEmpty(slipNo));

                // The list refreshes after the dialog closes, so the test waits until the new
                // number shows up.
                Pump(() => Enumerable.Range(0, view.RowCount).Any(h => (string)view.GetRowCellValue(h, "FisNo") == slipNo));
                var shown = Enumerable.Range(0, view.RowCount).Select(h => (string)view.GetRowCellValue(h, "FisNo")).ToList();
                // Exactly one row: the new slip, and not the other company's.
                Assert.Equal(new[] { slipNo }, shown);
                // A freshly saved count slip is listed as draft and dated today.
                Assert.Equal(LanguageManager.T("Common.Draft"), view.GetRowCellValue(0, "Durum"));
                Assert.Equal(DateTime.Today, ((DateTime)view.GetRowCellValue(0, "FisTarihi")).Date);
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    var saved = ctx.stockCounts.Single(c => c.FisNo == slipNo && c.CompanyId == companyId);
                    Assert.Equal(companyId, saved.CompanyId);
                    Assert.Equal(9m, ctx.stockCountLines.Single(l => l.SayimId == saved.ID).SayilanMiktar);
                }
            }
        }


        private int SignIn()
        {
            // Seeded from a new Guid so that calls made close together do not share a seed. Next
            // excludes its upper bound, so ids run from 100000 to 999998.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            // Both the connection string and the session are static on MainForm. Each sign-in
            // therefore replaces the previous company for every screen opened afterward.
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Depo Şirketi");
            return companyId;
        }

        private int AddWarehouse(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var warehouse = new Warehouse { Code = code, Name = name, CompanyId = companyId, IsActive = true };
                ctx.warehouses.Add(warehouse);
                ctx.SaveChanges();
                // SaveChanges fills in the generated ID, which is returned after the context is
                // disposed.
                return warehouse.ID;
            }
        }

        private Product AddProduct(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var product = new Product { Code = code, Name = name, Status = true, CompanyId = companyId };
                ctx.products.Add(product);
                ctx.SaveChanges();
                // The entity is returned detached from its disposed context. Callers read only its
                // ID and Code.
                return product;
            }
        }

    }
}

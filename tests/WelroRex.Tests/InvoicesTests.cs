/*
 * UI tests that drive the invoice screens the way a user would: they seed rows through
 * SuiteDbContext, open the forms, reach their private controls by reflection, type into grid cells
 * through GridInput and press buttons. After each step they check the grids and the database,
 * through db.Scalar and fresh contexts. Modal dialogs are handled by Dialogs, which hooks
 * XtraForm.DialogShown for the length of one action. Waits go through Pump, which keeps the
 * message loop running until a condition holds. The connection string and signed-in session set on
 * MainForm are static, and so is the handler stack. Every test relies on its random company id to
 * see only its own rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms;
using WelroRex.Forms.Base;
using WelroRex.Forms.Reports;
using WelroRex.Controls.Lookup;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// Fatura Yönetimi as the menu opens it, on a database prepared by the program's start-up code: the
    /// sales and purchase invoice lists (InvoiceListForm with the menu's invoice types) and the invoice screen they
    /// open, a cash payment closing an invoice, the waybill list's conversion of a waybill into an invoice, and the
    /// purchase analysis and profit/loss reports. Each test signs a user in to a company of its own.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class InvoicesTests
    {
        /// <summary>
        /// Shared by every test in the "CompanyDatabase" collection; xUnit runs a collection's
        /// tests one after another, which the static session and dialog hook need.
        /// </summary>
        private readonly CompanyDatabase db;

        public InvoicesTests(CompanyDatabase db)
        {
            this.db = db;
            // The assertions compare against LanguageManager.T texts and find buttons by caption,
            // so the forms must run in the same language the tests look up.
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void SalesInvoiceIsRefusedWithoutAFirmThenSavedChangedAndDeleted()
        {
            // SignIn comes before any form is created, so the forms pick up this company and
            // connection.
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "SM-01", "Satış Müşterisi");
            int warehouseId = AddWarehouse(companyId);
            int productA = AddProduct(companyId, "SF-A", "Kalem A");
            int productB = AddProduct(companyId, "SF-B", "Kalem B");
            var messages = new List<string>();

            // The list is built for the sales and sales-return types, the pair the sales menu
            // passes.
            using (var list = OpenList(new InvoiceListForm(new[] { InvoiceType.Satis, InvoiceType.SatisIade })))
            {
                // Item 0 of this menu opens a new invoice; the handler below runs while that form
                // is shown as a dialog.
                var menu = Field<ContextMenuStrip>(list, "_newTransactionMenu");
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is InvoiceProcessForm form)) return false;
                    // The number box is filled once the form has loaded, so it serves as the ready
                    // signal.
                    Pump(() => !string.IsNullOrEmpty(Field<TextEdit>(form, "txtInvoiceNumber").Text));
                    AddLine(form, "SF-A", 2m, 100m, 20m, typed: true);
                    // The refusal's message box is answered and recorded by Dialogs; its text
                    // becomes messages[0] and is checked after the dialog closes.
                    Click(form, "btnSave");                                  // no firm: refused
                    Assert.Equal(0, db.Scalar("SELECT COUNT(*) FROM [Bravatix_Invoices] WHERE [CompanyId] = " + companyId));
                    Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId = firmId;
                    // Typed is left false, so this line goes through the picker path of AddLine.
                    AddLine(form, "SF-B", 1m, 50m, 10m);
                    Click(form, "btnSave");
                    // Returning true tells Dialogs the form was handled, so it is not cancelled.
                    return true;
                }, () => menu.Items[0].PerformClick());

                Assert.Equal(LanguageManager.T("Validation.SelectFirm"), messages[0]);
                Assert.Equal(LanguageManager.T("Form.Invoice.SaveSuccess"), messages.Last());
                var view = MainView(list);
                // The list reloads after the invoice form closes, so the test waits for the row
                // instead of reading it at once.
                Pump(() => view.RowCount == 1);
                var row = (WelroRex.Data.ViewModels.InvoiceListViewModel)view.GetRow(0);
                Assert.Equal("Satış Müşterisi", row.FirmName);
                Assert.Equal(InvoiceType.Satis, row.InvoiceType);
                // 2 × 100 = 200 plus 20 % VAT gives 240, and 1 × 50 plus 10 % gives 55, so the
                // total is 295.
                Assert.Equal(295m, row.GrandTotal);
                // the customer owes the invoice, and the goods left the warehouse
                Assert.Equal(295m, db.Scalar("SELECT [BalanceAmount] FROM [vw_CariHesapList] WHERE [ID] = " + firmId));
                var stock = StockHelper.GetStockBalances(db.ConnectionString, companyId);
                // Stock is keyed by (product, warehouse); a sale from an empty warehouse leaves it
                // negative by the sold quantity.
                Assert.Equal(-2m, stock[(productA, warehouseId)]);
                Assert.Equal(-1m, stock[(productB, warehouseId)]);

                // changed: its description, through the list's Edit button
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is InvoiceProcessForm form)) return false;
                    var lines = Field<GridView>(form, "gridViewDetails");
                    // The edit form loads the saved lines after it opens; waiting for both keeps
                    // the save from running on a half-filled grid.
                    Pump(() => lines.RowCount == 2);
                    Assert.Equal(row.InvoiceNumber, Field<TextEdit>(form, "txtInvoiceNumber").Text);
                    Field<MemoEdit>(form, "txtDescription").Text = "Düzeltildi";
                    Click(form, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
                Assert.Equal("Düzeltildi", db.Scalar("SELECT [Description] FROM [Bravatix_Invoices] WHERE [ID] = " + row.ID));
                // Editing only the description keeps both detail rows: the save rewrites neither
                // more nor fewer lines.
                Assert.Equal(2, db.Scalar("SELECT COUNT(*) FROM [Bravatix_InvoiceDetails] WHERE [InvoiceId] = " + row.ID));

                // The handler takes no dialog, so only message boxes are answered, OK or Yes,
                // including any confirmation the delete asks for.
                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                Pump(() => view.RowCount == 0);
                Assert.Equal(0, view.RowCount);
                // Deleting the invoice also removes its detail rows.
                Assert.Equal(0, db.Scalar("SELECT COUNT(*) FROM [Bravatix_InvoiceDetails] WHERE [InvoiceId] = " + row.ID));
            }
        }

        [Fact]
        public void PurchaseInvoiceWithVatAndADiscountSetsTotalsBalanceAndStockAndAPaymentClosesIt()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "TD-01", "Tedarikçi");
            int warehouseId = AddWarehouse(companyId);
            int productA = AddProduct(companyId, "AF-A", "Hammadde A");
            int productB = AddProduct(companyId, "AF-B", "Hammadde B");
            AddCashBox(companyId);
            var messages = new List<string>();
            var totals = new Dictionary<string, decimal>();

            // Purchase and purchase-return types, the purchase menu's pair.
            using (var list = OpenList(new InvoiceListForm(new[] { InvoiceType.Alis, InvoiceType.AlisIade })))
            {
                var menu = Field<ContextMenuStrip>(list, "_newTransactionMenu");
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is InvoiceProcessForm form)) return false;
                    Pump(() => !string.IsNullOrEmpty(Field<TextEdit>(form, "txtInvoiceNumber").Text));
                    Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId = firmId;
                    // One line is typed and one picked, as in the sales test, so both ways of
                    // entering a product are used on a purchase.
                    AddLine(form, "AF-A", 2m, 100m, 20m, typed: true);
                    AddLine(form, "AF-B", 1m, 50m, 10m);

                    // an invoice discount of 20 in the expenses/discounts grid
                    var adjustments = Field<GridControl>(form, "gridControlExpensesDiscounts");
                    var adjustmentLines = (GridView)adjustments.MainView;
                    // Typing into the new-item row creates row 0; Type and Amount are then set on
                    // that row.
                    GridInput.Type(adjustmentLines, GridControl.NewItemRowHandle, "Description", "Peşin iskonto");
                    GridInput.Pick(adjustmentLines, 0, "Type", LanguageManager.T("Form.Invoice.Discount"));
                    GridInput.Type(adjustmentLines, 0, "Amount", "20");

                    // Totals are read while the form is still open, keyed by their label texts,
                    // because the form closes on save.
                    var totalsView = Field<GridView>(form, "gridViewTotals");
                    for (int h = 0; h < totalsView.RowCount; h++)
                        totals[Convert.ToString(totalsView.GetRowCellValue(h, "Label"))] = Convert.ToDecimal(totalsView.GetRowCellValue(h, "Amount"));
                    Click(form, "btnSave");
                    return true;
                }, () => menu.Items[0].PerformClick());
                Assert.Equal(LanguageManager.T("Form.Invoice.SaveSuccess"), messages.Last());
            }

            // the screen's totals: 250 goods, VAT 40 + 5, discount 20
            Assert.Equal(250m, totals[LanguageManager.T("Form.Invoice.SubTotal")]);
            // 40 is 20 % of 200 and 5 is 10 % of 50, so VAT is taken on the goods before the 20
            // discount.
            Assert.Equal(45m, totals[LanguageManager.T("Form.Invoice.VatTotal")]);
            Assert.Equal(-20m, totals[LanguageManager.T("Form.Invoice.DiscountsTotal")]);
            // 250 + 45 − 20 = 275.
            Assert.Equal(275m, totals[LanguageManager.T("Form.Invoice.GrandTotal")]);

            int invoiceId;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Single works because the company is new and has exactly this one invoice.
                var invoice = ctx.invoices.Single(i => i.CompanyId == companyId);
                invoiceId = invoice.ID;
                Assert.Equal(InvoiceType.Alis, invoice.InvoiceType);
                Assert.Equal(warehouseId, invoice.WarehouseId);
                Assert.Equal(PaymentStatus.Unpaid, invoice.PaymentStatus);
                var lines = ctx.invoiceDetails.Where(d => d.InvoiceId == invoice.ID).OrderBy(d => d.LineNr).ToList();
                // Line numbers follow the order the lines were entered, starting at 1.
                Assert.Equal(new[] { 1, 2 }, lines.Select(l => l.LineNr));
                Assert.Equal(new[] { 20m, 10m }, lines.Select(l => l.VatRate));
                // The invoice discount is stored in its own table, not as a detail line.
                Assert.Equal(20m, ctx.invoiceGeneralDiscounts.Single(d => d.InvoiceId == invoice.ID).DiscountAmount);
                // an invoice with no waybill makes its own, already delivered
                var waybill = ctx.waybills.Find(invoice.SourceWaybillId);
                Assert.Equal(WaybillStatus.Delivered, waybill.Status);
                // The generated waybill carries one detail per invoice line.
                Assert.Equal(2, ctx.waybillDetails.Count(d => d.WaybillId == waybill.ID));
            }

            // the supplier's balance (we owe 275) and the stock the purchase brought in
            Assert.Equal(-275m, db.Scalar("SELECT [BalanceAmount] FROM [vw_CariHesapList] WHERE [ID] = " + firmId));
            var stock = StockHelper.GetStockBalances(db.ConnectionString, companyId);
            Assert.Equal(2m, stock[(productA, warehouseId)]);
            Assert.Equal(1m, stock[(productB, warehouseId)]);
            // bought into an empty stock, the products' average costs are their purchase prices
            Assert.Equal(100m, db.Scalar("SELECT [AverageCost] FROM [Bravatix_Products] WHERE [ID] = " + productA));
            Assert.Equal(50m, db.Scalar("SELECT [AverageCost] FROM [Bravatix_Products] WHERE [ID] = " + productB));

            // a cash payment of 275 to the supplier, spread over its open invoices, closes the invoice
            using (var slips = OpenList(new KasaFisListForm()))
            {
                // Item 1 of the cash slip list's menu opens the payment form; the menu items'
                // order matters here.
                var menu = Field<ContextMenuStrip>(slips, "_newMovementMenu");
                decimal shownRemaining = 0m;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is KasaTahsilatOdemeForm form)) return false;
                    Field<LookupButtonEdit<Firm>>(form, "lookUpFirmCode").SelectedId = firmId;
                    var open = Field<GridView>(form, "gridViewOpenInvoices");
                    // Choosing the firm fills its open invoices; the purchase above is the only
                    // one.
                    Pump(() => open.RowCount == 1);
                    shownRemaining = Convert.ToDecimal(open.GetRowCellValue(0, "RemainingAmount"));
                    // Paying the full remaining 275 should leave nothing open.
                    Field<SpinEdit>(form, "spinAmount").Value = 275m;
                    Click(form, "btnSave");
                    return true;
                }, () => menu.Items[1].PerformClick());
                Assert.Equal(275m, shownRemaining);
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var invoice = ctx.invoices.Find(invoiceId);
                Assert.Equal(PaymentStatus.Paid, invoice.PaymentStatus);
                Assert.Equal(275m, invoice.PaidAmount);
            }
            // After the payment the supplier's balance is back to zero.
            Assert.Equal(0m, db.Scalar("SELECT [BalanceAmount] FROM [vw_CariHesapList] WHERE [ID] = " + firmId));
        }

        [Fact]
        public void CascadedDiscountsLowerTheLineOneAfterAnotherBeforeItsVat()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "KD-01", "Kademeli Müşteri");
            AddWarehouse(companyId);
            AddProduct(companyId, "KD-A", "İskontolu Kalem");
            var messages = new List<string>();
            var totals = new Dictionary<string, decimal>();

            // The form is opened directly rather than from a list, so it is not modal and the test
            // drives it between Pump calls.
            using (var form = new InvoiceProcessForm(InvoiceType.Satis))
            {
                form.Show();
                Pump(() => !string.IsNullOrEmpty(Field<TextEdit>(form, "txtInvoiceNumber").Text));
                Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId = firmId;
                AddLine(form, "KD-A", 1m, 1000m, 20m);
                var lines = Field<GridView>(form, "gridViewDetails");
                // The adjustment is added for the focused line, so the product line is focused
                // first.
                lines.FocusedRowHandle = 0;

                // the line's context menu "Kademeli İskonto": 10 % then 5 %
                Dialogs(messages, dialog =>
                {
                    // The discount dialog is recognised by its localized title.
                    if (dialog.Text != LanguageManager.T("Form.Invoice.SequentialDiscount")) return false;
                    var grid = AllControls(dialog).OfType<GridControl>().First();
                    GridInput.Type((GridView)grid.MainView, 0, "Rate", "10");
                    // The first rate goes into row 0; the second into the new-item row, which adds
                    // a row for it.
                    GridInput.Type((GridView)grid.MainView, GridControl.NewItemRowHandle, "Rate", "5");
                    // OK is found by its caption, so this depends on the Turkish texts set in the
                    // constructor.
                    AllControls(dialog).OfType<SimpleButton>().First(b => b.Text == "Tamam").PerformClick();
                    return true;
                }, () => typeof(InvoiceProcessForm).GetMethod("AddAdjustmentRow", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(form, new object[] { 3, true }));
                // One product line plus one line for each of the two discount rates.
                Assert.Equal(3, lines.RowCount);

                var totalsView = Field<GridView>(form, "gridViewTotals");
                for (int h = 0; h < totalsView.RowCount; h++)
                    totals[Convert.ToString(totalsView.GetRowCellValue(h, "Label"))] = Convert.ToDecimal(totalsView.GetRowCellValue(h, "Amount"));
                // The pump stays inside the action so the success box, shown after the await,
                // arrives while the hook is still subscribed.
                Dialogs(messages, dialog => false, () =>
                {
                    Click(form, "btnSave");                               // the save runs on after an await
                    Pump(() => form.IsDisposed || !form.Visible);
                });
            }

            // 1000 - 10 % = 900, - 5 % = 855; VAT 20 % of 855
            Assert.Equal(1000m, totals[LanguageManager.T("Form.Invoice.SubTotal")]);
            // 100 off 1000 and 45 off 900 make 145.
            Assert.Equal(-145m, totals[LanguageManager.T("Form.Invoice.DiscountsTotal")]);
            // 20 % of 855 is 171.
            Assert.Equal(171m, totals[LanguageManager.T("Form.Invoice.VatTotal")]);
            // 1000 − 145 + 171 = 1026.
            Assert.Equal(1026m, totals[LanguageManager.T("Form.Invoice.GrandTotal")]);
            Assert.Equal(LanguageManager.T("Form.Invoice.SaveSuccess"), messages.Last());
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var invoice = ctx.invoices.Single(i => i.CompanyId == companyId);
                var saved = ctx.invoiceDetails.Where(d => d.InvoiceId == invoice.ID).OrderBy(d => d.LineNr).ToList();
                // Item type 1 is the product and 3 the discount lines; the discount lines keep
                // their rates, 10 and 5, as quantities.
                Assert.Equal(new[] { 1, 3, 3 }, saved.Select(d => d.ItemType));
                Assert.Equal(new[] { 1m, 10m, 5m }, saved.Select(d => d.Quantity));
            }
        }

        [Fact]
        public void ConsignmentReceiptIsMadeFromASalesInvoice()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "EM-01", "Emanet Müşterisi");
            int warehouseId = AddWarehouse(companyId);
            int productId = AddProduct(companyId, "EM-A", "Emanet Kalemi");
            // The invoice goes straight to the database with one line of 6 units.
            AddInvoice(companyId, firmId, warehouseId, InvoiceType.Satis, productId, 6m, 10m, 20m);
            var messages = new List<string>();

            using (var list = OpenList(new InvoiceListForm(new[] { InvoiceType.Satis, InvoiceType.SatisIade })))
            {
                var view = MainView(list);
                Pump(() => view.RowCount == 1);
                // The menu acts on the focused invoice.
                view.FocusedRowHandle = 0;
                int shownLines = -1;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is EmanetKabulProcessForm form)) return false;
                    var lines = Field<GridView>(form, "gridViewKalemler");
                    Pump(() => lines.RowCount > 0);
                    shownLines = lines.RowCount;
                    Click(form, "btnSave");
                    return true;
                }, () => Field<ToolStripMenuItem>(list, "_menuEmanetKabul").PerformClick());
                // One receipt line is shown for the invoice's one line.
                Assert.Equal(1, shownLines);
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var receipt = ctx.consignmentReceipts.Single(r => r.CompanyId == companyId);
                Assert.Equal(firmId, receipt.FirmId);
                Assert.NotNull(receipt.InvoiceId);
                // The received quantity is taken over from the invoice: 6.
                Assert.Equal(6m, ctx.consignmentReceiptLines.Single(l => l.ConsignmentReceiptId == receipt.ID).ReceivedQty);
            }
        }

        [Fact]
        public void WaybillIsConvertedToAnInvoiceOnceAndItsNumbersFollowOneAnother()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "IR-01", "İrsaliye Müşterisi");
            int warehouseId = AddWarehouse(companyId);
            int productId = AddProduct(companyId, "IR-A", "Sevk Kalemi");
            int waybillId;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // The waybill starts as Shipped, the state the list converts from.
                var waybill = new Waybill
                {
                    WaybillNumber = "IRS-T-" + companyId,
                    WaybillDate = DateTime.Today,
                    ShipmentDate = DateTime.Today,
                    DocumentType = DocumentType.Satis,
                    FirmId = firmId,
                    WarehouseId = warehouseId,
                    CompanyId = companyId,
                    Status = WaybillStatus.Shipped,
                    Description = "Sevkiyat",
                    CreateDate = DateTime.Now,
                    CreatedBy = "tester"
                };
                ctx.waybills.Add(waybill);
                // The first save gives the waybill its ID, which the detail rows need.
                ctx.SaveChanges();
                ctx.waybillDetails.Add(new WaybillDetail { WaybillId = waybill.ID, LineNr = 1, ItemType = 1, ProductId = productId, Quantity = 3m, UnitPrice = 40m, VatRate = 20m });
                ctx.waybillDetails.Add(new WaybillDetail { WaybillId = waybill.ID, LineNr = 2, ItemType = 1, ProductId = productId, Quantity = 1m, UnitPrice = 10m, VatRate = 20m });
                ctx.SaveChanges();
                waybillId = waybill.ID;
            }

            var messages = new List<string>();
            string number = null;
            using (var list = OpenList(new WaybillListForm()))
            {
                var view = MainView(list);
                Pump(() => view.RowCount == 1);
                view.FocusedRowHandle = 0;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is InvoiceProcessForm form)) return false;
                    var lines = Field<GridView>(form, "gridViewDetails");
                    // Both lines and the number must be in place before the firm and number are
                    // read.
                    Pump(() => lines.RowCount == 2 && !string.IsNullOrEmpty(Field<TextEdit>(form, "txtInvoiceNumber").Text));
                    // The failure text carries the row count and recorded messages to show how far
                    // the form got.
                    Assert.True(firmId == Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId, lines.RowCount + " " + string.Join(" | ", messages));
                    number = Field<TextEdit>(form, "txtInvoiceNumber").Text;
                    Click(form, "btnSave");
                    return true;
                }, () => Click(list, "btnConvertToInvoice"));
                Assert.Equal(LanguageManager.T("Form.Invoice.SaveSuccess"), messages.Last());
                // The list reloads after the conversion; the wait ends once the row shows the
                // converted status.
                Pump(() => view.RowCount == 1 && Convert.ToInt32(view.GetRowCellValue(0, "Status")) == (int)WaybillStatus.ConvertedToInvoice);

                // converted once: a second try is refused
                view.FocusedRowHandle = 0;
                // Cleared so that only the second attempt's messages are compared.
                messages.Clear();
                Dialogs(messages, dialog => false, () => Click(list, "btnConvertToInvoice"));
                // Exactly one message and nothing else: the conversion stops before any invoice
                // form opens.
                Assert.Equal(new[] { LanguageManager.T("Form.Waybill.AlreadyConverted") }, messages);
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var invoice = ctx.invoices.Single(i => i.CompanyId == companyId);
                Assert.Equal(number, invoice.InvoiceNumber);
                Assert.Equal(waybillId, invoice.SourceWaybillId);
                Assert.Equal(InvoiceType.Satis, invoice.InvoiceType);
                Assert.Equal(WaybillStatus.ConvertedToInvoice, ctx.waybills.Find(waybillId).Status);
                var lines = ctx.invoiceDetails.Where(d => d.InvoiceId == invoice.ID).OrderBy(d => d.LineNr).ToList();
                // The quantities come over in waybill line order, 3 then 1.
                Assert.Equal(new[] { 3m, 1m }, lines.Select(l => l.Quantity));
                // Each invoice line points back to the waybill line it came from.
                Assert.All(lines, l => Assert.NotNull(l.SourceWaybillDetailId));
            }

            // the next sales invoice takes the next number of the same series
            using (var form = new InvoiceProcessForm(InvoiceType.Satis))
            {
                form.Show();
                var txt = Field<TextEdit>(form, "txtInvoiceNumber");
                Pump(() => !string.IsNullOrEmpty(txt.Text));
                // The form numbers the new invoice on opening, after the saved one in the same
                // series.
                Assert.Equal(NextNumber(number), txt.Text);
            }
        }

        [Fact]
        public void PurchaseAnalysisShowsTheSuppliersPurchases()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "AA-01", "Analiz Tedarikçisi");
            int warehouseId = AddWarehouse(companyId);
            int productId = AddProduct(companyId, "AA-A", "Analiz Kalemi");
            AddInvoice(companyId, firmId, warehouseId, InvoiceType.Alis, productId, 4m, 25m, 20m);

            var messages = new List<string>();
            using (var report = new AlisAnaliziRaporForm())
            {
                report.Show();
                // Filters are set only once the form's handle exists.
                Pump(() => report.IsHandleCreated);
                Field<SearchLookUpEdit>(report, "_filterWarehouse").EditValue = warehouseId;
                Field<ComboBoxEdit>(report, "_filterGroupBy").SelectedIndex = 1;       // by supplier
                Dialogs(messages, dialog => false, () => ExecuteButton(report).PerformClick());
                var view = Field<GridView>(report, "_gridView");
                // 4 × 25 = 100 net, and 120 with 20 % VAT.
                Assert.Equal(1, view.RowCount);
                Assert.Equal("AA-01", view.GetRowCellValue(0, "GroupKey1"));
                Assert.Equal("Analiz Tedarikçisi", view.GetRowCellValue(0, "GroupKey2"));
                Assert.Equal(4m, view.GetRowCellValue(0, "TotalQuantity"));
                Assert.Equal(100m, view.GetRowCellValue(0, "TotalAmount"));
                Assert.Equal(120m, view.GetRowCellValue(0, "GrandTotal"));

                // by month, March against the month before it
                db.Scalar($"UPDATE [Bravatix_Invoices] SET [InvoiceDate] = '2026-03-10' WHERE [CompanyId] = {companyId}");
                AddInvoice(companyId, firmId, warehouseId, InvoiceType.Alis, productId, 2m, 25m, 20m);
                // Moves only the newer invoice, the one not already in the report month, into the
                // month before it.
                db.Scalar($"UPDATE [Bravatix_Invoices] SET [InvoiceDate] = '2026-02-10' WHERE [CompanyId] = {companyId} AND [InvoiceDate] <> '2026-03-10'");
                Field<ComboBoxEdit>(report, "_filterGroupBy").SelectedIndex = 0;
                Field<DateEdit>(report, "_filterStartDate").DateTime = new DateTime(2026, 3, 1);
                Field<DateEdit>(report, "_filterEndDate").DateTime = new DateTime(2026, 3, 31);
                Field<CheckEdit>(report, "_filterCompare").Checked = true;
                // With compare on, the March row is set against the month before it.
                Dialogs(messages, dialog => false, () => ExecuteButton(report).PerformClick());
                Assert.Equal(1, view.RowCount);
                // GroupKey2 holds the two-digit month when grouped by month.
                Assert.Equal("03", view.GetRowCellValue(0, "GroupKey2"));
                // The earlier invoice: 2 × 25 = 50, plus 20 % = 60.
                Assert.Equal(60m, view.GetRowCellValue(0, "PrevGrandTotal"));
                // 120 in March minus the 60 before it.
                Assert.Equal(60m, view.GetRowCellValue(0, "ChangeAmount"));
            }
        }

        [Fact]
        public void ProfitLossReportShowsASalesProfit()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "KZ-01", "Kâr Müşterisi");
            int warehouseId = AddWarehouse(companyId);
            int productId = AddProduct(companyId, "KZ-A", "Kâr Kalemi");
            // 2 × 150 = 300 net, which the report shows as the sales amount.
            AddInvoice(companyId, firmId, warehouseId, InvoiceType.Satis, productId, 2m, 150m, 20m);

            var messages = new List<string>();
            using (var report = new KarZararRaporForm())
            {
                report.Show();
                Pump(() => report.IsHandleCreated);
                Field<SearchLookUpEdit>(report, "_filterWarehouse").EditValue = warehouseId;
                Dialogs(messages, dialog => false, () => ExecuteButton(report).PerformClick());
                var view = Field<GridView>(report, "_gridView");
                // Recorded messages go into the failure text, so an error shown by the report is
                // visible.
                Assert.True(view.RowCount == 1, string.Join(" | ", messages));
                Assert.Equal(300m, view.GetRowCellValue(0, "SalesAmount"));
                // Only the relation is checked, so the test holds whatever cost the report finds
                // for the product.
                Assert.Equal(Convert.ToDecimal(view.GetRowCellValue(0, "SalesAmount")) - Convert.ToDecimal(view.GetRowCellValue(0, "CostAmount")),
                    view.GetRowCellValue(0, "Profit"));
            }
        }

        // ---- helpers ----

        private int SignIn()
        {
            // Random's upper bound is exclusive, so ids are 100000–999998; seeding from a new Guid
            // keeps quick successive calls from sharing a seed.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            // Static: every form opened afterwards reads this connection and this session.
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Fatura Şirketi");
            return companyId;
        }

        private int AddFirm(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var firm = new Firm { Code = code, Definition = name, Status = true, CompanyId = companyId };
                ctx.firms.Add(firm);
                ctx.SaveChanges();
                // The ID is filled in by SaveChanges.
                return firm.ID;
            }
        }

        private int AddWarehouse(int companyId)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // The code and name carry the company id, so each company gets its own.
                var w = new Warehouse { Code = "D" + companyId, Name = "Depo " + companyId, CompanyId = companyId, IsActive = true };
                ctx.warehouses.Add(w);
                ctx.SaveChanges();
                return w.ID;
            }
        }

        private int AddProduct(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var p = new Product { Code = code, Name = name, Status = true, CompanyId = companyId };
                ctx.products.Add(p);
                ctx.SaveChanges();
                return p.ID;
            }
        }

        private void AddCashBox(int companyId)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // The cash payment in the purchase test needs a cash box for the company.
                ctx.cashBoxes.Add(new CashBox { KasaCode = "K" + companyId, KasaName = "Merkez Kasa", CompanyId = companyId, Status = true });
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Writes an invoice header and one line straight to the database without going through the
        /// invoice screen. The invoice number is "T-" plus the company id, and the header is saved
        /// first so the line can take its ID.
        /// </summary>
        private void AddInvoice(int companyId, int firmId, int warehouseId, InvoiceType type, int productId, decimal quantity, decimal price, decimal vat)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var invoice = new Invoice
                {
                    InvoiceNumber = "T-" + companyId,
                    InvoiceDate = DateTime.Today,
                    InvoiceType = type,
                    FirmId = firmId,
                    WarehouseId = warehouseId,
                    CompanyId = companyId,
                    Status = true,
                    CreateDate = DateTime.Now,
                    CreatedBy = "tester"
                };
                ctx.invoices.Add(invoice);
                ctx.SaveChanges();
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = invoice.ID, LineNr = 1, ItemType = 1, ProductId = productId, Quantity = quantity, UnitPrice = price, VatRate = vat });
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// A line as the user enters it in the empty row under the lines: the product code typed into the code cell and
        /// Enter pressed (the code finds the product as the cell is left; the item picker that Enter opens is closed), or
        /// the code cell's "..." button clicked and the product found in the picker by its code; then quantity, price and
        /// VAT rate typed into the row.
        /// </summary>
        private static void AddLine(InvoiceProcessForm form, string code, decimal quantity, decimal price, decimal vat, bool typed = false)
        {
            var view = Field<GridView>(form, "gridViewDetails");
            bool picked = false;
            // messages is null, so message boxes opened here are answered without being recorded.
            Dialogs(null, dialog =>
            {
                if (!(dialog is ProductListForSelect select)) return false;
                picked = true;
                // On the typed path Enter also opens the picker; returning false cancels it, and
                // picked still proves it opened.
                if (typed) return false;
                var search = AllControls(select).OfType<TextEdit>().First();
                var list = (GridView)AllControls(select).OfType<GridControl>().First().MainView;
                Pump(() => list.RowCount > 0);
                search.Text = code;
                // Enter in the search box selects the product that matches the code.
                GridInput.Press(search, Keys.Enter);
                return true;
            }, () =>
            {
                if (typed) GridInput.TypeAndPress(view, GridControl.NewItemRowHandle, "ProductCode", code, Keys.Enter);
                else GridInput.ClickButton(view, GridControl.NewItemRowHandle, "ProductCode");
            });
            Assert.True(picked, "ProductListForSelect did not open");
            // Focus ends on the row the product went into, which is no longer the new-item row.
            int handle = view.FocusedRowHandle;
            Assert.Equal(code, view.GetRowCellDisplayText(handle, "ProductCode"));
            // The values are written with the current culture's ToString, the format the grid
            // cells then parse.
            GridInput.Type(view, handle, "Quantity", quantity.ToString());
            GridInput.Type(view, handle, "UnitPrice", price.ToString());
            GridInput.Type(view, handle, "VatRate", vat.ToString());
        }

        private static string NextNumber(string number)
        {
            int dash = number.LastIndexOf('-');
            string seq = number.Substring(dash + 1);
            // The numeric part after the last dash goes up by one and keeps its width: "A-0007"
            // gives "A-0008", while "A-9999" grows to "A-10000". With no dash, the whole string is
            // the number and the prefix is empty.
            return number.Substring(0, dash + 1) + (int.Parse(seq) + 1).ToString(new string('0', seq.Length));
        }

        private static SimpleButton ExecuteButton(BaseReportForm report)
        {
            // Found by its localized caption; First throws if the report has no such button.
            return AllControls(report).OfType<SimpleButton>().First(b => b.Text == LanguageManager.T("Report.Generate"));
        }

        /// <summary>
        /// Yields every control below parent, depth first and each parent before its children,
        /// lazily as the caller enumerates.
        /// </summary>
        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var d in AllControls(c)) yield return d;
            }
        }

        private static T OpenList<T>(T form) where T : BaseListForm
        {
            // The tests wait on the form's main grid, so OpenList returns only once its columns
            // exist and the handle is created. The form is handed back for the caller's using
            // block.
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            Pump(() => view.Columns.Count > 0 && form.IsHandleCreated);
            // One more pass of the message loop lets the first load finish before the test works
            // the list.
            Application.DoEvents();
            return form;
        }

        private static GridView MainView(BaseListForm form)
        {
            // mainGridView is a private field of BaseListForm, read by reflection because the
            // lists expose no view.
            return (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>
        /// Walks up the base types because GetField does not return private fields declared in a
        /// base class. Throws when no class in the chain has the field.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new InvalidOperationException(name + " not found");
        }

        private static void Click(Control parent, string name)
        {
            // Searches all nested controls and clicks the first match; a control of that name that
            // is not a SimpleButton makes the cast throw.
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            ((SimpleButton)found[0]).PerformClick();
        }

        /// <summary>
        /// Keeps the message loop running until done holds or 20 seconds pass. A timeout does not
        /// fail here; the caller's next assertion does. The last DoEvents runs even when done was
        /// true at once.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Runs an action; the program's message boxes it opens are answered OK / Yes and their texts recorded, other
        /// dialogs go to the handler, and one the handler does not take is cancelled.
        /// </summary>
        private static readonly Stack<EventHandler> handlers = new Stack<EventHandler>();

        /// <summary>
        /// Dialogs can nest: each call pushes its handler, and only the top one answers, so an
        /// inner call takes dialogs raised during its own action. The action blocks while a modal
        /// dialog is up, and the handler runs inside it.
        /// </summary>
        private static void Dialogs(List<string> messages, Func<Form, bool> handle, Action action)
        {
            // Declared first so the lambda can compare itself with the top of the stack.
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                if (handlers.Peek() != handler) return;              // a nested Dialogs call answers this one
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    messages?.Add(box.Message);
                    // OK boxes get OK and the rest get Yes, so confirmations proceed.
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                if (dialog is XtraMessageBox.MessageBoxForm plain)
                {
                    messages?.Add(plain.Message);
                    plain.DialogResult = DialogResult.OK;
                    return;
                }
                // A dialog the handler leaves is cancelled rather than left open, which would
                // block the test.
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            // Pushed before subscribing so the handler is on top by the time any dialog can raise
            // the event.
            handlers.Push(handler);
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                // Removed even when the action throws, so no stale handler stays on the static
                // event for later tests.
                XtraForm.DialogShown -= handler;
                handlers.Pop();
            }
        }
    }
}

/*
 * Drives the POS cashier window and the shelf-label window end to end against a real database,
 * then checks the rows they saved. Each test first calls Seed, which signs in to a randomly
 * numbered company through MainForm's static session and stocks it, so queries filtered by that
 * company id see only the test's own data. The forms are worked through their non-public fields
 * and handlers, which Field and Invoke reach by reflection. Pump spins the WinForms message loop
 * until a condition holds. Any modal dialog an action opens is routed through Dialogs, which hooks
 * XtraForm.DialogShown only while that action runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraReports.UI;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms;
using WelroRex.Helpers;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>Perakende: the POS cashier and the shelf labels, opened as the menu opens them.</summary>
    [Collection("CompanyDatabase")]
    public class RetailTests
    {
        /// <summary>
        /// Handed in by xUnit for the "CompanyDatabase" collection. Tests of one collection do not
        /// run in parallel, which matters because the session on MainForm is static.
        /// </summary>
        private readonly CompanyDatabase db;

        public RetailTests(CompanyDatabase db)
        {
            this.db = db;
            // The captions and messages compared below are Turkish, so the language is set before
            // any form is created.
            WelroRex.Localization.LanguageManager.Initialize("tr");
        }

        // ---- Kasa Satış (POS) ----

        [Fact]
        public void PosCashier_SaleOfTwoItemsByBarcodeAndSearch_SavesWaybillInvoiceCashAndLowersStock()
        {
            // A fresh company per test: the Single and Count queries below stay exact only because
            // no other test writes rows for this company id.
            var shop = Seed();
            var messages = new List<string>();
            using (var form = OpenPos())
            {
                // The test relies on cart rows keeping the order lines were added: handle 0 for
                // the scanned product, 1 for P-002, 2 for P-003.
                var cart = Field<GridView>(form, "gridViewCart");

                // barcode twice: one line, quantity 2
                Scan(form, "8690000000011");
                // Scanning a barcode already in the cart raises that line's quantity instead of
                // adding a line, so one line with 2 is expected below.
                Scan(form, "8690000000011");
                // search: the second product, then a third one that is taken out again
                Search(form, messages, "P-002");
                Search(form, messages, "P-003");
                Assert.Equal(3, cart.RowCount);
                Assert.Equal(2m, (decimal)cart.GetRowCellValue(0, "Quantity"));

                // Focus picks the line to remove, and handle 2 is P-003. The handler passed to
                // Dialogs refuses every dialog that is not a message box, so only a confirmation
                // box goes through, and it is answered Yes.
                cart.FocusedRowHandle = 2;
                Dialogs(messages, d => false, () => Click(form, "btnRemoveItem"));
                Assert.Equal(2, cart.RowCount);

                // quantity of the searched line through the keypad: 3
                Dialogs(messages, d =>
                {
                    // The keypad opens from a click on the Quantity cell of row 1, raised by
                    // calling the private RowCellClick handler. The dialog's single TextEdit takes
                    // 3, and the OK button inside its TableLayoutPanel closes it.
                    var value = d.Controls.OfType<TextEdit>().Single();
                    value.Text = "3";
                    d.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<SimpleButton>().Single(b => b.Text == "OK").PerformClick();
                    return true;
                }, () => Invoke(form, "GridViewCart_RowCellClick", cart,
                    new RowCellClickEventArgs(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0), 1, cart.Columns["Quantity"], 1m)));
                Assert.Equal(3m, (decimal)cart.GetRowCellValue(1, "Quantity"));
                // 2 x 10 + 3 x 25 = 95, VAT 20 % = 19, total 114
                Assert.Equal("114,00 TL", Field<LabelControl>(form, "lblGrandTotal").Text.Replace(".", ","));

                // Completing the sale only shows the payment overlay. After the cash route is
                // chosen, the exact-amount button must be pressed before the confirm button
                // becomes enabled.
                Click(form, "btnCompleteSale");
                Assert.True(Field<PanelControl>(form, "panelPaymentOverlay").Visible);
                Click(form, "btnPayCash");
                Click(form, "btnExactAmount");
                Assert.True(Field<SimpleButton>(form, "btnConfirmCash").Enabled);
                // Confirming saves the sale. Its success message box is answered and recorded, and
                // the cart is emptied.
                Dialogs(messages, d => false, () => Click(form, "btnConfirmCash"));
                Assert.Contains(messages, m => m.Contains("Satış tamamlandı"));
                Assert.Equal(0, cart.RowCount);
            }

            // A new context, opened after the form is disposed, reads what the sale committed.
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Exactly one sales invoice exists for the company, because Seed's own invoice is
                // of type Alis.
                var invoice = ctx.invoices.Single(i => i.CompanyId == shop.CompanyId && i.InvoiceType == InvoiceType.Satis);
                Assert.Equal(InvoiceType.Satis, invoice.InvoiceType);
                Assert.Equal(shop.WarehouseId, invoice.WarehouseId);
                var lines = ctx.invoiceDetails.Where(d => d.InvoiceId == invoice.ID).OrderBy(d => d.LineNr).ToList();
                // Ordered by LineNr, the lines name products A and B only, so the removed P-003
                // line was not saved. The VAT rate of 20 is stored on each line.
                Assert.Equal(new[] { shop.ProductA, shop.ProductB }, lines.Select(l => l.ProductId.Value).ToArray());
                Assert.Equal(new[] { 2m, 3m }, lines.Select(l => l.Quantity).ToArray());
                Assert.All(lines, l => Assert.Equal(20m, l.VatRate));

                // The sale also writes a waybill. The invoice points to it through
                // SourceWaybillId, and each invoice line points to one of its two lines.
                var waybill = ctx.waybills.Single(w => w.ID == invoice.SourceWaybillId);
                Assert.Equal(2, ctx.waybillDetails.Count(d => d.WaybillId == waybill.ID));
                Assert.All(lines, l => Assert.NotNull(l.SourceWaybillDetailId));

                // The cash payment gives a single cash-box movement for the grand total of 114.
                var cash = ctx.cashBoxMovements.Single(m => m.KasaId == shop.KasaId);
                Assert.Equal(114m, cash.Amount);
                Assert.Equal(1, cash.MovementType);
            }

            // stock: 10 bought, 2 and 3 sold
            Assert.Equal(8m, StockHelper.GetProductStockByWarehouse(db.ConnectionString, shop.CompanyId, shop.ProductA).Single().Stock);
            // Stock per warehouse is the 10 bought in Seed minus the quantity sold. Single holds
            // because the company has one warehouse.
            Assert.Equal(7m, StockHelper.GetProductStockByWarehouse(db.ConnectionString, shop.CompanyId, shop.ProductB).Single().Stock);
            // ProductC went into the cart and was removed, so it keeps all 10.
            Assert.Equal(10m, StockHelper.GetProductStockByWarehouse(db.ConnectionString, shop.CompanyId, shop.ProductC).Single().Stock);

            // the cash slip list shows the collection
            using (var list = new WelroRex.KasaFisListForm())
            {
                list.Show();
                // The cash slip list keeps its grid in BaseListForm's private mainGridView field,
                // so the field is read from that base type. Pump then waits until the list has
                // loaded rows.
                var view = (GridView)typeof(WelroRex.Forms.Base.BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list);
                Pump(() => view.RowCount > 0);
                Assert.Equal(114m, (decimal)view.GetRowCellValue(0, "Amount"));
            }
        }

        /// <summary>
        /// Two card sales of one scanned unit each: 10 plus 20 % VAT gives 12 per sale, booked to
        /// the bank and not to the cash box, and the invoices take consecutive numbers.
        /// </summary>
        [Fact]
        public void PosCashier_CardSales_WriteBankMovementsAndNumberInvoicesInTurn()
        {
            var shop = Seed();
            var messages = new List<string>();
            using (var form = OpenPos())
            {
                // Each pass repeats the whole sale, and the confirm at its end empties the cart,
                // so every sale holds one unit.
                for (int sale = 0; sale < 2; sale++)
                {
                    Scan(form, "8690000000011");
                    Click(form, "btnCompleteSale");
                    Click(form, "btnPayCard");
                    // The bank must be picked in the lookup before confirming; its EditValue is
                    // the bank's ID.
                    Field<LookUpEdit>(form, "lookUpBank").EditValue = shop.BankId;
                    Dialogs(messages, d => false, () => Click(form, "btnConfirmCard"));
                }
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var numbers = ctx.invoices.Where(i => i.CompanyId == shop.CompanyId && i.InvoiceType == InvoiceType.Satis).OrderBy(i => i.ID).Select(i => i.InvoiceNumber).ToList();
                // Numbers carry the current year, so the expected strings are built from the
                // clock. A counter of 1 and 2 here, although other tests also make sales, means
                // numbering is kept per company.
                var year = DateTime.Now.Year;
                Assert.Equal(new[] { $"POS-{year}-000001", $"POS-{year}-000002" }, numbers);
                var bank = ctx.bankMovements.Where(m => m.BankId == shop.BankId).ToList();
                Assert.Equal(2, bank.Count);
                Assert.All(bank, m => Assert.Equal(12m, m.Amount));
                // Card payments leave the cash box untouched.
                Assert.Equal(0, ctx.cashBoxMovements.Count(m => m.KasaId == shop.KasaId));
            }
        }

        /// <summary>
        /// Both refusals happen before anything is written: an empty cart never reaches the payment
        /// overlay, and an open-account payment first needs a customer.
        /// </summary>
        [Fact]
        public void PosCashier_EmptyCartOrOpenAccountWithoutCustomer_ShowsMessageAndSavesNothing()
        {
            var shop = Seed();
            var messages = new List<string>();
            using (var form = OpenPos())
            {
                Dialogs(messages, d => false, () => Click(form, "btnCompleteSale"));
                // Only the empty-cart message has been recorded so far, and the overlay stayed
                // hidden.
                Assert.Equal(new[] { "Sepet boş." }, messages);
                Assert.False(Field<PanelControl>(form, "panelPaymentOverlay").Visible);

                Scan(form, "8690000000011");
                Click(form, "btnCompleteSale");
                Dialogs(messages, d => false, () => Click(form, "btnPayCredit"));
                Assert.Equal("Açık hesap satış için müşteri seçilmelidir.", messages.Last());
            }
            // Raw SQL on the invoice table for this company confirms that none of the steps above
            // saved an invoice.
            Assert.Equal(0, (int)db.Scalar($"SELECT COUNT(*) FROM [Bravatix_Invoices] WHERE [CompanyId] = {shop.CompanyId} AND [InvoiceType] = 1"));
        }

        [Fact]
        public void PosCashier_BaseProductSearchedAfterItsVariantWasScanned_AddsItsOwnLine()
        {
            var shop = Seed();
            // The barcode is built from the company id, so it does not clash with variants that
            // other tests' companies add.
            string barcode = "869" + shop.CompanyId;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // The variant belongs to ProductB, so scanning it and then searching P-002 reach
                // the same product in two ways.
                ctx.productVariants.Add(new ProductVariant { ProductId = shop.ProductB, ValueCombination = "", Code = "P-002-K", Barcode = barcode, IsActive = true, CreatedDate = DateTime.Now });
                ctx.SaveChanges();
            }
            var messages = new List<string>();
            using (var form = OpenPos())
            {
                var cart = Field<GridView>(form, "gridViewCart");
                Scan(form, barcode);
                Search(form, messages, "P-002");
                // The result is two lines and not one line of 2. The variant line (row 0) has a
                // VariantId and the base product's line (row 1) has none.
                Assert.Equal(2, cart.RowCount);
                Assert.Equal(1m, (decimal)cart.GetRowCellValue(0, "Quantity"));
                Assert.NotNull(cart.GetRowCellValue(0, "VariantId"));
                Assert.Null(cart.GetRowCellValue(1, "VariantId"));
            }
        }

        // ---- Raf Etiketleri ----

        [Fact]
        public void RetailLabels_AddChangeDeleteAndPrintTwoLabelsThroughTheTemplate()
        {
            // Adds three rows, fills two, saves, deletes the third, then prints the two remaining
            // labels through the stored template and checks both the preview text and an exported
            // PDF.
            var shop = Seed();
            // Labels and label templates are cleared table-wide, not per company, so the template
            // added next is the only RetailLabel one.
            ClearLabels();
            AddLabelTemplate();
            var messages = new List<string>();
            using (var form = new RetailLabelForm())
            {
                form.Show();
                var view = Field<GridView>(form, "gridView");
                Pump(() => view.Columns.Count > 0);
                var toolbar = Field<ToolStrip>(form, "toolbar");

                for (int i = 0; i < 3; i++) Tool(toolbar, "Satır Ekle").PerformClick();
                Assert.Equal(3, view.RowCount);

                // Row 0 is filled through GridInput.Type and row 1 directly through
                // SetRowCellValue; row 2 stays empty.
                GridInput.Type(view, 0, "ProductName", "Elma Amasya");
                view.SetRowCellValue(0, "Price", 24.5m);
                view.SetRowCellValue(1, "ProductName", "Armut Deveci");
                view.SetRowCellValue(1, "Price", 31m);
                // Save reports through a message box that Dialogs records. The stored price of the
                // first row is then read back by SQL.
                Dialogs(messages, d => false, () => Tool(toolbar, "Kaydet").PerformClick());
                Assert.Equal("Kaydedildi.", messages.Last());
                Assert.Equal(24.5m, db.Scalar("SELECT [Price] FROM [Bravatix_RetailPrices] WHERE [ProductName] = 'Elma Amasya'"));

                // Selection drives both delete and print, so it is cleared before each new
                // selection. Here only row 2 is removed, which leaves two rows in the grid and in
                // the table.
                view.ClearSelection();
                view.SelectRow(2);
                Tool(toolbar, "Satır Sil").PerformClick();
                Assert.Equal(2, view.RowCount);
                Assert.Equal(2, (int)db.Scalar("SELECT COUNT(*) FROM [Bravatix_RetailPrices]"));

                view.ClearSelection();
                view.SelectRow(0);
                view.SelectRow(1);
                // pages is filled by the handler while the preview is open. The PDF gets a GUID
                // name in the temp folder so repeated runs do not collide.
                IList<IList<string>> pages = null;
                string pdf = Path.Combine(Path.GetTempPath(), "etiket_" + Guid.NewGuid().ToString("N") + ".pdf");
                Dialogs(messages, d =>
                {
                    // Only the report preview is handled here; returning false lets Dialogs cancel
                    // any other dialog. Clicking OK on the preview closes it.
                    var preview = d as ReportPreviewForm;
                    if (preview == null) return false;
                    pages = preview.PageTexts;
                    preview.Report.ExportToPdf(pdf);
                    preview.OkButton.PerformClick();
                    return true;
                }, () => Tool(toolbar, "Seçilenleri Yazdır").PerformClick());

                Assert.NotNull(pages);
                // One label page per selected row.
                Assert.Equal(2, pages.Count);
                // Each product name appears in the page text with its two words on separate lines.
                Assert.Contains("Armut\nDeveci", pages.SelectMany(p => p));
                Assert.Contains("Elma\nAmasya", pages.SelectMany(p => p));
                // The test does not fix the page order, so the first page only has to show one of
                // the two prices.
                Assert.Contains(pages[0], t => t.Contains("24") || t.Contains("31"));
                // PdfSharp opens the exported file in import mode and must count the same two
                // pages.
                Assert.Equal(2, PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount);
            }
        }

        [Fact]
        public void RetailLabels_AddingARowKeepsTheUnsavedEditsOfTheOtherRows()
        {
            // Adding a row must not discard the text typed into row 0 before any save. Every row
            // is searched because the new row may be placed before it.
            Seed();
            ClearLabels();
            using (var form = new RetailLabelForm())
            {
                form.Show();
                var view = Field<GridView>(form, "gridView");
                Pump(() => view.Columns.Count > 0);
                var toolbar = Field<ToolStrip>(form, "toolbar");
                Tool(toolbar, "Satır Ekle").PerformClick();
                GridInput.Type(view, 0, "ProductName", "Elma Amasya");
                Tool(toolbar, "Satır Ekle").PerformClick();
                Assert.Equal(2, view.RowCount);
                Assert.Contains("Elma Amasya", Enumerable.Range(0, view.RowCount).Select(h => view.GetRowCellValue(h, "ProductName") as string));
            }
        }

        [Fact]
        public void RetailLabels_PrintWithoutSelection_ShowsMessageAndPrintsNothing()
        {
            // A row exists but none is selected, so printing must stop at a message box; a
            // preview, if one opened, would be cancelled by the handler.
            Seed();
            ClearLabels();
            var messages = new List<string>();
            using (var form = new RetailLabelForm())
            {
                form.Show();
                var view = Field<GridView>(form, "gridView");
                Pump(() => view.Columns.Count > 0);
                var toolbar = Field<ToolStrip>(form, "toolbar");
                Tool(toolbar, "Satır Ekle").PerformClick();
                view.ClearSelection();
                Dialogs(messages, d => false, () => Tool(toolbar, "Seçilenleri Yazdır").PerformClick());
                Assert.Equal("Lütfen yazdırılacak satırları seçin.", messages.Last());
            }
        }

        // ---- helpers ----

        private sealed class Shop
        {
            /// <summary>
            /// IDs of everything Seed creates, handed back so the asserts can match saved rows.
            /// </summary>
            public int CompanyId, WarehouseId, KasaId, BankId, ProductA, ProductB, ProductC;
        }

        /// <summary>A company of its own, signed in as the login does: a warehouse, a cash box, a bank, three products
        /// (the first with a barcode) with 10 of each bought into the warehouse.</summary>
        private Shop Seed()
        {
            // The Random is seeded by a new GUID's hash, so two Seeds in quick succession do not
            // draw the same sequence. The six-digit id is likely, not certain, to be unused.
            var shop = new Shop { CompanyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999) };
            // The connection string and session are static on MainForm, so each Seed replaces the
            // previous test's sign-in.
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("kasiyer", "Kasiyer", shop.CompanyId, "Perakende Şirketi");
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Units are not per company, so an existing ADET unit is reused rather than added
                // again.
                var unit = ctx.units.FirstOrDefault(u => u.Code == "ADET") ?? ctx.units.Add(new Unit { Code = "ADET", Name = "Adet", IsActive = true });
                var warehouse = ctx.warehouses.Add(new Warehouse { Code = "M01", Name = "Mağaza", IsActive = true, CompanyId = shop.CompanyId });
                var kasa = ctx.cashBoxes.Add(new CashBox { KasaCode = "K01", KasaName = "Mağaza Kasası", Currency = "TRY", Status = true, CompanyId = shop.CompanyId });
                var bank = ctx.banks.Add(new Bank { BankName = "Ziraat", BranchName = "Merkez", AccountNumber = "123", Currency = "TRY", Status = true, CompanyId = shop.CompanyId });
                // The company id is appended to every code and name, so a search by code prefix
                // plus this suffix finds only this company's rows.
                var suffix = shop.CompanyId.ToString();
                var products = new[] { ("P-001", "Kalem", 10m), ("P-002", "Defter", 25m), ("P-003", "Silgi", 5m) }
                    .Select(p => ctx.products.Add(new Product { Code = p.Item1 + "-" + suffix, Name = p.Item2 + " " + suffix, Price = p.Item3, Status = true, CompanyId = shop.CompanyId }))
                    .ToArray();
                // Saving here gives the products and the warehouse IDs before the unit, barcode
                // and purchase rows refer to them.
                ctx.SaveChanges();
                foreach (var p in products) ctx.productUnits.Add(new ProductUnit { ProductId = p.ID, UnitId = unit.ID, IsBaseUnit = true });
                // The fixed barcode may still sit on a product of another test's company. It is
                // removed first, so a scan finds this company's first product only.
                ctx.productBarcodes.RemoveRange(ctx.productBarcodes.Where(b => b.Barcode == "8690000000011"));
                ctx.productBarcodes.Add(new ProductBarcode { ProductId = products[0].ID, UnitId = unit.ID, Barcode = "8690000000011" });
                // A purchase invoice (Alis) of 10 units per product provides the stock that the
                // sale tests lower; its number carries the company suffix.
                var purchase = ctx.invoices.Add(new Invoice { InvoiceNumber = "ALS-" + suffix, InvoiceDate = DateTime.Today, InvoiceType = InvoiceType.Alis, CompanyId = shop.CompanyId, WarehouseId = warehouse.ID, Status = true, CreateDate = DateTime.Now });
                ctx.SaveChanges();
                int line = 1;
                // Lines are numbered 1 to 3 in product order.
                foreach (var p in products) ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = purchase.ID, LineNr = line++, ItemType = 1, ProductId = p.ID, Quantity = 10, UnitPrice = 1, VatRate = 20 });
                ctx.SaveChanges();
                shop.WarehouseId = warehouse.ID;
                shop.KasaId = kasa.ID;
                shop.BankId = bank.ID;
                shop.ProductA = products[0].ID;
                shop.ProductB = products[1].ID;
                shop.ProductC = products[2].ID;
            }
            return shop;
        }

        /// <summary>Opens the POS window as OpenPOSCashierForm does (a top-level window) and waits for its load.</summary>
        private static POSCashierForm OpenPos()
        {
            // The window is shown non-modally in normal state. Its load has finished once the cart
            // grid has a data source.
            var form = new POSCashierForm();
            form.WindowState = FormWindowState.Normal;
            form.Show();
            Pump(() => Field<GridControl>(form, "gridCart").DataSource != null);
            return form;
        }

        private static void Scan(POSCashierForm form, string barcode)
        {
            // A scan is simulated by setting the text and calling the private KeyDown handler with
            // Enter.
            Field<TextEdit>(form, "txtBarcode").Text = barcode;
            Invoke(form, "TxtBarcode_KeyDown", Field<TextEdit>(form, "txtBarcode"), new KeyEventArgs(Keys.Enter));
        }

        /// <summary>"Ürün Ara": the search window, filtered by the code typed, takes the row with Enter.</summary>
        private static void Search(POSCashierForm form, List<string> messages, string codePrefix)
        {
            // The search dialog has one grid and one filter box. The filter is the code prefix
            // plus the company suffix, and the test waits for exactly one matching row, focuses
            // it, then raises Enter on the dialog through Control's protected OnKeyDown to take
            // the row into the cart.
            Dialogs(messages, d =>
            {
                var view = (GridView)d.Controls.OfType<GridControl>().Single().MainView;
                d.Controls.OfType<TextEdit>().Single().Text = codePrefix + "-" + MainForm.ActiveCompanyId;
                Pump(() => view.RowCount == 1);
                view.FocusedRowHandle = 0;
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(d, new object[] { new KeyEventArgs(Keys.Return) });
                return true;
            }, () => Click(form, "btnManualSearch"));
        }

        private void ClearLabels()
        {
            // Deletes every retail price row and every RetailLabel template; the closing SELECT 1
            // gives Scalar a value to return.
            db.Scalar("DELETE FROM [Bravatix_RetailPrices]; DELETE FROM [Bravatix_ReportTemplates] WHERE [Type] = 'RetailLabel'; SELECT 1");
        }

        /// <summary>A shelf label template as a user designs it: the parameters the label form fills, shown by labels.</summary>
        private void AddLabelTemplate()
        {
            var report = new XtraReport { Name = "RafEtiketi" };
            // Price is typed decimal so that the n2 format below applies to it.
            report.Parameters.AddRange(new[]
            {
                new DevExpress.XtraReports.Parameters.Parameter { Name = "ProductName" },
                new DevExpress.XtraReports.Parameters.Parameter { Name = "Price", Type = typeof(decimal) },
                new DevExpress.XtraReports.Parameters.Parameter { Name = "Unit" }
            });
            var detail = new DetailBand { HeightF = 300 };
            // The labels take their text from the parameters at print time through BeforePrint
            // expression bindings. The price is formatted with two decimals, so 24.5 prints as
            // 24.50 or 24,50 depending on culture.
            detail.Controls.Add(new XRLabel { Name = "lblProductName", Font = new System.Drawing.Font("Arial", 20), BoundsF = new System.Drawing.RectangleF(0, 0, 600, 150), ExpressionBindings = { new ExpressionBinding("BeforePrint", "Text", "[Parameters.ProductName]") } });
            detail.Controls.Add(new XRLabel { Name = "lblPrice", BoundsF = new System.Drawing.RectangleF(0, 160, 300, 40), ExpressionBindings = { new ExpressionBinding("BeforePrint", "Text", "FormatString('{0:n2}', [Parameters.Price])") } });
            detail.Controls.Add(new XRLabel { Name = "lblUnit", BoundsF = new System.Drawing.RectangleF(320, 160, 200, 40), ExpressionBindings = { new ExpressionBinding("BeforePrint", "Text", "[Parameters.Unit]") } });
            report.Bands.Add(detail);
            using (var ms = new MemoryStream())
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // The layout is serialized to XML bytes and stored as the active default
                // RetailLabel template, which the label form uses when printing.
                report.SaveLayoutToXml(ms);
                ctx.reportTemplates.Add(new ReportTemplate { Name = "Raf Etiketi", Type = "RetailLabel", IsActive = true, IsDefault = true, ReportLayout = ms.ToArray(), CreatedDate = DateTime.Now });
                ctx.SaveChanges();
            }
        }

        private static ToolStripItem Tool(ToolStrip toolbar, string text)
        {
            // Single fails the test when no item, or more than one, has this exact text.
            return toolbar.Items.Cast<ToolStripItem>().Single(i => i.Text == text);
        }

        private static T Field<T>(object owner, string name)
        {
            // Walks up the base types, because GetField with NonPublic does not return private
            // fields declared on a base class.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            // Reached only when no type in the chain declares the field.
            throw new InvalidOperationException(name + " not found");
        }

        private static void Invoke(object owner, string method, params object[] args)
        {
            // The method is looked up on the runtime type only.
            owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
        }

        private static void Click(object form, string name)
        {
            Field<SimpleButton>(form, name).PerformClick();
        }

        private static void Pump(Func<bool> done)
        {
            // Polls the condition every 10 ms while processing queued window messages, for at most
            // 20 s. On timeout it returns quietly and the assert that follows reports the failure;
            // the last DoEvents handles messages posted by the step that met the condition.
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
        private static void Dialogs(List<string> messages, Func<Form, bool> handle, Action action)
        {
            // Runs for each dialog that XtraForm.DialogShown reports. Setting a modal form's
            // DialogResult closes it.
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box.Message);
                    // OK-only boxes are answered OK and any other button set Yes, so confirmations
                    // are accepted.
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                // Plain XtraMessageBox dialogs are recorded and closed with OK as well.
                if (dialog is XtraMessageBox.MessageBoxForm plain)
                {
                    messages.Add(plain.Message);
                    plain.DialogResult = DialogResult.OK;
                    return;
                }
                // The handler returns true when it dealt with the dialog itself.
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            // The handler is attached only around the action and removed in finally, so a failing
            // action does not leave it on the static event for later tests.
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                XtraForm.DialogShown -= handler;
            }
        }
    }
}

/*
 * Runs the sales screens end to end under xUnit. Each test signs into a fresh random company and
 * seeds firms, warehouses and products straight through SuiteDbContext. It then fills quote, order
 * and waybill forms by reading their private fields through reflection and typing into their
 * grids, and reads the saved rows back through a new context. Dialogs wraps every action that can
 * open a modal window: it records and answers message boxes and hands any other dialog to a
 * callback, so a test can work inside a form that a list button opens. Pump spins the message loop
 * until a condition holds, which is how the tests wait for loading, numbering and saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// Satış Yönetimi: quotes, orders and waybills through their own screens as the menu opens them, the
    /// totals, VAT, discounts and expenses, numbering, status changes and stock effects on the saved rows.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class Sales2Tests
    {
        /// <summary>
        /// Shared fixture of the CompanyDatabase collection. Its ConnectionString serves both the
        /// screens (through SignIn) and the assertion contexts, and its Scalar serves the raw SQL
        /// checks.
        /// </summary>
        private readonly CompanyDatabase db;

        public Sales2Tests(CompanyDatabase db)
        {
            this.db = db;
            // Runs before each test, so the texts the tests compare against through
            // LanguageManager.T are the Turkish ones the screens show. AddExpenseOrDiscount also
            // picks its type by these localized texts.
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void QuoteWithTwoLinesIsSavedChangedAndDeletedFromTheQuoteList()
        {
            // Every row the test seeds carries this company id and a code suffixed with it, so
            // other tests' rows in the shared database stay apart.
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "M-" + companyId, "Teklif Müşterisi");
            AddProduct(companyId, "P1-" + companyId, "Masa", 100m);
            AddProduct(companyId, "P2-" + companyId, "Sandalye", 50m);
            var messages = new List<string>();
            string number = null;

            // The new quote is created through the list's btnNewTransaction button, so the
            // QuoteProcessForm arrives as a modal dialog and is caught by the handler passed to
            // Dialogs.
            using (var list = OpenList(new QuoteListForm()))
            {
                // The handler returns false for any other dialog, so Dialogs cancels it. For the
                // quote form it fills the header, lines and expenses, then saves, and the save is
                // expected to close the dialog.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is QuoteProcessForm form)) return false;
                    // The number is read while the form is still open. WaitForNumber waits until
                    // the form has filled the number box.
                    number = WaitForNumber(form, "txtQuoteNumber");
                    Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId = firmId;
                    var lines = DetailView(form, "gridControlDetails");
                    EnterProduct(lines, "P1-" + companyId, 2m);
                    // AddAdjustmentRow is not public and is called through reflection. With
                    // ItemType.Discount and false it adds a discount row as the second grid row
                    // (handle 1), whose rate is then typed.
                    Invoke(form, "AddAdjustmentRow", (int)ItemType.Discount, false);
                    GridInput.Type(lines, 1, "AdjustmentRate", "10");
                    // The second product lands on handle 2, after the discount row. The later edit
                    // relies on this order when it types into handle 2.
                    EnterProduct(lines, "P2-" + companyId, 1m);
                    AddExpenseOrDiscount(form, LanguageManager.T("Common.Expense"), 30m);
                    AddExpenseOrDiscount(form, LanguageManager.T("Common.Discount"), 20m);
                    Click(form, "btnSave");
                    return true;
                }, () => Click(list, "btnNewTransaction"));
                // An empty list means no message box appeared, so neither a validation message nor
                // the watchdog timeout fired.
                Assert.Empty(messages);

                var view = MainView(list);
                // The list fills again after the dialog closes, so the test waits for the row
                // before it reads the row's handle.
                Pump(() => Handle(view, "QuoteNumber", number) >= 0);
                int handle = Handle(view, "QuoteNumber", number);
                Assert.True(handle >= 0, "the new quote shows in its list");

                // changed: approved, the second line's quantity raised
                view.FocusedRowHandle = handle;
                // btnEdit opens the focused row, so focus is set first. The form's lines load
                // after it opens, hence the wait for all three rows (two products plus the
                // discount row).
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is QuoteProcessForm form)) return false;
                    var lines = DetailView(form, "gridControlDetails");
                    Pump(() => lines.RowCount == 3);
                    // Casting the enum to an index relies on the status combo listing its items in
                    // QuoteStatus order.
                    Field<ComboBoxEdit>(form, "cmbStatus").SelectedIndex = (int)QuoteStatus.Approved;
                    GridInput.Type(lines, 2, nameof(QuoteDetail.Quantity), "3");
                    Click(form, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
                Assert.Empty(messages);

                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    var quote = ctx.quotes.Single(q => q.QuoteNumber == number);
                    Assert.Equal(QuoteStatus.Approved, quote.Status);
                    Assert.Equal(firmId, quote.FirmId);
                    var details = ctx.quoteDetails.Where(d => d.QuoteId == quote.ID).OrderBy(d => d.LineNr).ToList();
                    // Quantities in line order: 2 tables, then the discount row, which stores 10,
                    // then the chairs, raised from 1 to 3.
                    Assert.Equal(new[] { 2m, 10m, 3m }, details.Select(d => d.Quantity));
                }

                // deleted, after the program's question
                Pump(() => Handle(view, "QuoteNumber", number) >= 0);
                // The reload may have moved the row, so its handle is looked up again. The row is
                // both focused and selected before btnDelete is clicked.
                view.FocusedRowHandle = Handle(view, "QuoteNumber", number);
                view.SelectRow(view.FocusedRowHandle);
                // The handler takes no dialog, and any question box is answered Yes by Dialogs.
                // The last recorded text must be the success notice.
                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                Assert.Equal(LanguageManager.T("Form.Quote.DeleteSuccess"), messages.Last());
                Pump(() => Handle(view, "QuoteNumber", number) < 0);
                Assert.True(Handle(view, "QuoteNumber", number) < 0);
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    // The row is gone from the table itself, not only from the grid.
                    Assert.False(ctx.quotes.Any(q => q.QuoteNumber == number));
                }
            }
        }

        [Fact]
        public void QuoteTotalsTakeLineDiscountsGeneralExpensesAndVatAndComeBackFromTheSavedRows()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "M-" + companyId, "Teklif Müşterisi");
            AddProduct(companyId, "P1-" + companyId, "Masa", 100m);
            AddProduct(companyId, "P2-" + companyId, "Sandalye", 50m);
            int quoteId;
            string first;
            // (1, true) gives an empty new quote in these tests, while (quoteId, false) below
            // opens a saved one.
            using (var form = new QuoteProcessForm(1, true))
            {
                ShowForm(form);
                first = WaitForNumber(form, "txtQuoteNumber");
                Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId = firmId;
                var lines = DetailView(form, "gridControlDetails");
                EnterProduct(lines, "P1-" + companyId, 2m);
                // VAT is set per line: 20 % on the tables here and 10 % on the chairs at handle 2,
                // so the totals mix two rates.
                GridInput.Type(lines, 0, nameof(QuoteDetail.VatRate), "20");
                Invoke(form, "AddAdjustmentRow", (int)ItemType.Discount, false);
                GridInput.Type(lines, 1, "AdjustmentRate", "10");
                EnterProduct(lines, "P2-" + companyId, 1m);
                GridInput.Type(lines, 2, nameof(QuoteDetail.VatRate), "10");
                AddExpenseOrDiscount(form, LanguageManager.T("Common.Expense"), 30m);
                AddExpenseOrDiscount(form, LanguageManager.T("Common.Discount"), 20m);

                // 200 - 10 % = 180 (VAT 20 % = 36) + 50 (VAT 10 % = 5); expenses 30, discounts 20 + 20
                var expected = new[] { 250m, 41m, 30m, -40m, 281m };
                // Totals reads the Amount column of the totals grid from top to bottom. The five
                // rows are gross 250, VAT 41, expenses 30 and discounts -40 (the 20 line discount
                // plus the 20 general one), and the grand total is 250 + 41 + 30 - 40 = 281.
                Assert.Equal(expected, Totals(form));
                // The discount row shows 10 % of the tables' 200 as a negative amount: -20.
                Assert.Equal(-20m, lines.GetRowCellValue(1, "Amount"));
                // Chairs: 50 plus 10 % VAT gives 55.
                Assert.Equal(55m, lines.GetRowCellValue(2, "AmountWithVat"));

                var messages = new List<string>();
                // The save closes the form, and Pump waits for it to disappear before the test
                // looks for messages.
                Dialogs(messages, d => false, () => Click(form, "btnSave"));
                Pump(() => !form.Visible);
                Assert.Empty(messages);
                // QuoteID is a field on the form, filled by the save. It is read inside the using
                // block, before the form is disposed.
                quoteId = Field<int>(form, "QuoteID");
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var details = ctx.quoteDetails.Where(d => d.QuoteId == quoteId).OrderBy(d => d.LineNr).ToList();
                // Line numbers run 1 to 3 in grid order, and the discount row is counted among
                // them.
                Assert.Equal(new[] { 1, 2, 3 }, details.Select(d => d.LineNr));
                Assert.Equal(new[] { (int)ItemType.ProductOrService, (int)ItemType.Discount, (int)ItemType.ProductOrService }, details.Select(d => d.ItemType));
                // The discount row stores its 20 as a positive unit price, while the grid shows
                // -20 in Amount.
                Assert.Equal(20m, details[1].UnitPrice);
                Assert.Equal(30m, ctx.quoteGeneralExpenses.Single(x => x.QuoteId == quoteId).ExpenseAmount);
                Assert.Equal(20m, ctx.quoteGeneralDiscounts.Single(x => x.QuoteId == quoteId).DiscountAmount);
            }

            // the saved quote opens with the same totals; the next new quote takes the next number
            using (var form = new QuoteProcessForm(quoteId, false))
            {
                ShowForm(form);
                // The test waits for both the lines and the computed grand total, because the
                // totals grid fills after the lines load.
                Pump(() => DetailView(form, "gridControlDetails").RowCount == 3 && Totals(form).Last() == 281m);
                Assert.Equal(new[] { 250m, 41m, 30m, -40m, 281m }, Totals(form));
            }
            using (var form = new QuoteProcessForm(1, true))
            {
                ShowForm(form);
                string next = WaitForNumber(form, "txtQuoteNumber");
                // Sequence takes the digits after the last dash, so two numbers with the same
                // prefix must differ by exactly one.
                Assert.Equal(Sequence(first) + 1, Sequence(next));
            }
        }

        [Fact]
        public void QuoteWithoutACustomerIsRefusedAndNotSaved()
        {
            int companyId = SignIn();
            AddProduct(companyId, "P1-" + companyId, "Masa", 100m);
            using (var form = new QuoteProcessForm(1, true))
            {
                ShowForm(form);
                WaitForNumber(form, "txtQuoteNumber");
                EnterProduct(DetailView(form, "gridControlDetails"), "P1-" + companyId, 1m);
                // Counted after the form is shown and the line entered, so only the save attempt
                // could change the count.
                int before = CountQuotes();
                var messages = new List<string>();
                // The validation box is recorded and answered OK, and the form stays open.
                Dialogs(messages, d => false, () => Click(form, "btnSave"));
                Assert.Equal(new[] { LanguageManager.T("Validation.SelectFirm") }, messages);
                Assert.True(form.Visible);
                // CountQuotes counts every company's quotes, so the count stays equal only if no
                // quote at all was written.
                Assert.Equal(before, CountQuotes());
            }
        }

        [Fact]
        public void QuoteIsConvertedToAnOrderWhichIsChangedAndDeletedFromTheOrderList()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "M-" + companyId, "Sipariş Müşterisi");
            // This company's only warehouse. The converted order is expected to take it.
            int warehouseId = AddWarehouse(companyId, "D1", "Merkez Depo");
            int table = AddProduct(companyId, "P1-" + companyId, "Masa", 100m);
            int chair = AddProduct(companyId, "P2-" + companyId, "Sandalye", 50m);
            // Saved through the quote screen, giving a quote with 2 tables and 1 chair.
            int quoteId = SaveQuote(firmId, "P1-" + companyId, "P2-" + companyId);
            var messages = new List<string>();
            string orderNumber = null;

            using (var quotes = OpenList(new QuoteListForm()))
            {
                var view = MainView(quotes);
                Pump(() => Handle(view, "ID", quoteId) >= 0);
                view.FocusedRowHandle = Handle(view, "ID", quoteId);
                // The confirmation raised by btnConvertToOrder is recorded and answered Yes. The
                // order form that follows reaches the handler, which checks that the quote's firm
                // and both lines carried over before it saves.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is OrderProcessForm form)) return false;
                    var lines = DetailView(form, "gridControlDetails");
                    Pump(() => lines.RowCount == 2);
                    Assert.Equal(firmId, Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId);
                    orderNumber = WaitForNumber(form, "txtOrderNumber");
                    Click(form, "btnSave");
                    return true;
                }, () => Click(quotes, "btnConvertToOrder"));
                // The confirmation text is the format string filled with the quote's number. A
                // single message also shows that the order save raised none.
                Assert.Equal(new[] { string.Format(LanguageManager.T("Form.Quote.ConvertToOrderConfirm"), QuoteNumber(quoteId)) }, messages);
                // Cleared so the list can be reused for the order list's checks.
                messages.Clear();
            }

            int orderId;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                Assert.Equal(QuoteStatus.ConvertedToOrder, ctx.quotes.Find(quoteId).Status);
                var order = ctx.orders.Single(o => o.SourceQuoteId == quoteId);
                orderId = order.ID;
                Assert.StartsWith("SIP-", order.OrderNumber);
                Assert.Equal(orderNumber, order.OrderNumber);
                Assert.Equal(warehouseId, order.WarehouseId);
                Assert.Equal(companyId, order.CompanyId);
                // The quote keeps its own lines after conversion, and the order copies product,
                // quantity and unit price line by line.
                var quoted = ctx.quoteDetails.Where(d => d.QuoteId == quoteId).OrderBy(d => d.LineNr).ToList();
                Assert.Equal(new int?[] { table, chair }, quoted.Select(d => d.ProductId));
                Assert.Equal(new[] { 2m, 1m }, quoted.Select(d => d.Quantity));
                var details = ctx.orderDetails.Where(d => d.OrderId == orderId).OrderBy(d => d.LineNr).ToList();
                Assert.Equal(new int?[] { table, chair }, details.Select(d => d.ProductId));
                Assert.Equal(new[] { 2m, 1m }, details.Select(d => d.Quantity));
                Assert.Equal(new[] { 100m, 50m }, details.Select(d => d.UnitPrice));
            }

            using (var orders = OpenList(new OrderListForm()))
            {
                var view = MainView(orders);
                Pump(() => Handle(view, "ID", orderId) >= 0);
                Assert.Equal(orderNumber, view.GetRowCellValue(Handle(view, "ID", orderId), "OrderNumber"));

                // changed: approved, the first line's quantity raised
                view.FocusedRowHandle = Handle(view, "ID", orderId);
                // The same edit pattern as for quotes: focus the row, let btnEdit open the form,
                // wait for both lines, then change status and quantity.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is OrderProcessForm form)) return false;
                    var lines = DetailView(form, "gridControlDetails");
                    Pump(() => lines.RowCount == 2);
                    Field<ComboBoxEdit>(form, "cmbStatus").SelectedIndex = (int)OrderStatus.Approved;
                    // Handle 0 is the table line, whose quantity goes from 2 to 5.
                    GridInput.Type(lines, 0, nameof(OrderDetail.Quantity), "5");
                    Click(form, "btnSave");
                    return true;
                }, () => Click(orders, "btnEdit"));
                Assert.Empty(messages);
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    Assert.Equal(OrderStatus.Approved, ctx.orders.Find(orderId).Status);
                    Assert.Equal(new[] { 5m, 1m }, ctx.orderDetails.Where(d => d.OrderId == orderId).OrderBy(d => d.LineNr).Select(d => d.Quantity).ToList());
                }

                // deleted
                Pump(() => Handle(view, "ID", orderId) >= 0);
                view.FocusedRowHandle = Handle(view, "ID", orderId);
                view.SelectRow(view.FocusedRowHandle);
                // No dialog is taken, and any confirmation is answered Yes.
                Dialogs(messages, dialog => false, () => Click(orders, "btnDelete"));
                Pump(() => Handle(view, "ID", orderId) < 0);
                Assert.True(Handle(view, "ID", orderId) < 0);
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    Assert.Null(ctx.orders.Find(orderId));
                    // Deleting the order also removes its detail rows.
                    Assert.False(ctx.orderDetails.Any(d => d.OrderId == orderId));
                }
            }
        }

        [Fact]
        public void OrderWithoutACustomerIsRefusedAndNotSaved()
        {
            int companyId = SignIn();
            AddWarehouse(companyId, "D1", "Merkez Depo");
            AddProduct(companyId, "P1-" + companyId, "Masa", 100m);
            // (1, true, false) opens a new order, as in the other order tests.
            using (var form = new OrderProcessForm(1, true, false))
            {
                ShowForm(form);
                string number = WaitForNumber(form, "txtOrderNumber");
                EnterProduct(DetailView(form, "gridControlDetails"), "P1-" + companyId, 1m);
                var messages = new List<string>();
                Dialogs(messages, d => false, () => Click(form, "btnSave"));
                Assert.Equal(new[] { LanguageManager.T("Validation.SelectFirm") }, messages);
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    // The query is limited to this company's orders, so a number used by another
                    // test company cannot match.
                    Assert.False(ctx.orders.Any(o => o.OrderNumber == number && o.CompanyId == companyId));
                }
            }
        }

        [Fact]
        public void PurchaseWaybillWithATrackedProductTakesItsSerialNumbersAndCanBeChanged()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "T-" + companyId, "Tedarikçi");
            int warehouseId = AddWarehouse(companyId, "D1", "Merkez Depo");
            AddWarehouse(companyId, "D0", "Ana Depo");   // offered first; the user picks Merkez Depo
            AddProduct(companyId, "N-" + companyId, "Vida", 40m);
            int trackedId = AddProduct(companyId, "S-" + companyId, "Matkap", 300m, ProductTrackingType.Serial);
            var messages = new List<string>();
            int waybillId;

            // as the waybill list's "Alış İrsaliyesi" opens it
            using (var form = new WaybillProcessForm((int)DocumentType.Alis, true, false))
            {
                // ShowForm fails the test if loading raises any message box.
                ShowForm(form);
                string number = WaitForNumber(form, "txtWaybillNumber");
                Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId = firmId;
                // The warehouse is set explicitly to Merkez Depo instead of the first one offered,
                // and the saved waybill is checked for it.
                Field<LookUpEdit>(form, "_lookUpWarehouse").EditValue = warehouseId;
                var lines = DetailView(form, "gridControlDetails");
                EnterProduct(lines, "N-" + companyId, 3m);
                // The serial-tracked drill is the second line, at handle 1, with 2 units.
                EnterProduct(lines, "S-" + companyId, 2m);

                // Clicking that line's SerialLotInfo button opens the picker. The picker offers
                // one row per unit, two here; each row gets a serial number, and OK confirms them.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is SerialLotPickerForm picker)) return false;
                    var serials = Field<GridView>(picker, "gridView");
                    Assert.Equal(2, serials.RowCount);
                    GridInput.Type(serials, 0, "SerialNumber", "SN-" + companyId + "-1");
                    GridInput.Type(serials, 1, "SerialNumber", "SN-" + companyId + "-2");
                    Field<SimpleButton>(picker, "btnOk").PerformClick();
                    return true;
                }, () => GridInput.ClickButton(lines, 1, "SerialLotInfo"));
                Assert.Empty(messages);

                Dialogs(messages, d => false, () => Click(form, "btnSave"));
                Pump(() => !form.Visible);
                Assert.Empty(messages);
                // WaybillID is filled by the save and read while the form is still alive.
                waybillId = Field<int>(form, "WaybillID");
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    var waybill = ctx.waybills.Find(waybillId);
                    Assert.Equal(number, waybill.WaybillNumber);
                    Assert.Equal(DocumentType.Alis, waybill.DocumentType);
                    Assert.Equal(warehouseId, waybill.WarehouseId);
                    Assert.Equal(new[] { 3m, 2m }, ctx.waybillDetails.Where(d => d.WaybillId == waybillId).OrderBy(d => d.LineNr).Select(d => d.Quantity).ToList());
                    // Saving the purchase waybill registered the typed serials for the tracked
                    // product with InStock status.
                    var serials = ctx.productSerialNumbers.Where(x => x.ProductId == trackedId).OrderBy(x => x.SerialNumber).ToList();
                    Assert.Equal(new[] { "SN-" + companyId + "-1", "SN-" + companyId + "-2" }, serials.Select(x => x.SerialNumber));
                    Assert.All(serials, x => Assert.Equal(SerialNumberStatus.InStock, x.Status));
                }
            }

            // changed, as the list's edit opens it
            using (var form = new WaybillProcessForm(waybillId, false, false))
            {
                // (waybillId, false, false) opens the saved waybill for editing, as the list's
                // edit does.
                ShowForm(form);
                var lines = DetailView(form, "gridControlDetails");
                Pump(() => lines.RowCount == 2);
                // Only the untracked screws change, from 3 to 5. The serial rows must still number
                // 2 after the second save.
                GridInput.Type(lines, 0, nameof(WaybillDetail.Quantity), "5");
                Dialogs(messages, d => false, () => Click(form, "btnSave"));
                Pump(() => !form.Visible);
                Assert.Empty(messages);
            }
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                Assert.Equal(new[] { 5m, 2m }, ctx.waybillDetails.Where(d => d.WaybillId == waybillId).OrderBy(d => d.LineNr).Select(d => d.Quantity).ToList());
                Assert.Equal(2, ctx.productSerialNumbers.Count(x => x.ProductId == trackedId));
            }
        }

        [Fact]
        public void OrderIsConvertedToAWaybillFromTheOrderListAndCountsAsShipped()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "M-" + companyId, "Sevk Müşterisi");
            int warehouseId = AddWarehouse(companyId, "D1", "Merkez Depo");
            AddWarehouse(companyId, "D0", "Ana Depo");   // offered first; the user picks Merkez Depo
            int table = AddProduct(companyId, "P1-" + companyId, "Masa", 100m);
            int chair = AddProduct(companyId, "P2-" + companyId, "Sandalye", 50m);
            int orderId;
            // A new order for 2 tables and 4 chairs, saved directly through its screen to give the
            // list something to convert.
            using (var form = new OrderProcessForm(1, true, false))
            {
                ShowForm(form);
                WaitForNumber(form, "txtOrderNumber");
                Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId = firmId;
                Field<LookUpEdit>(form, "_lookUpWarehouse").EditValue = warehouseId;
                var lines = DetailView(form, "gridControlDetails");
                EnterProduct(lines, "P1-" + companyId, 2m);
                EnterProduct(lines, "P2-" + companyId, 4m);
                var saved = new List<string>();
                // Kept apart from the later messages list so that the counts asserted below start
                // from zero.
                Dialogs(saved, d => false, () => Click(form, "btnSave"));
                Pump(() => !form.Visible);
                Assert.Empty(saved);
                orderId = Field<int>(form, "OrderID");
            }

            var messages = new List<string>();
            using (var orders = OpenList(new OrderListForm()))
            {
                var view = MainView(orders);
                Pump(() => Handle(view, "ID", orderId) >= 0);
                view.FocusedRowHandle = Handle(view, "ID", orderId);
                // btnConvertToWaybill opens a WaybillProcessForm filled from the order. Inside it
                // the test first tries to ship more than was ordered, then the ordered amount.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is WaybillProcessForm form)) return false;
                    var lines = DetailView(form, "gridControlDetails");
                    Pump(() => lines.RowCount == 2);
                    Assert.Equal(firmId, Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId);
                    GridInput.Type(lines, 1, "Quantity", "5");   // more chairs than ordered: refused, nothing half saved
                    // Remembers the count so the refusal can be told apart from anything recorded
                    // before this save.
                    int shown = messages.Count;
                    Click(form, "btnSave");
                    Pump(() => messages.Count > shown);
                    Assert.Equal(shown + 1, messages.Count);
                    // Raw SQL confirms that no waybill points at this order, so the refused save
                    // wrote nothing.
                    Assert.Equal(0, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_Waybills] WHERE [SourceOrderId] = {orderId}"));
                    // Back to the ordered 4 chairs. This save must succeed and close the dialog.
                    GridInput.Type(lines, 1, "Quantity", "4");
                    Click(form, "btnSave");
                    return true;
                }, () => Click(orders, "btnConvertToWaybill"));
                // Two texts in all: the refusal and one other box raised during the conversion.
                Assert.Equal(2, messages.Count);
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Every ordered unit was shipped, so the order is Shipped and each line's
                // ShippedQuantity equals its Quantity.
                Assert.Equal(OrderStatus.Shipped, ctx.orders.Find(orderId).Status);
                Assert.Equal(warehouseId, ctx.orders.Find(orderId).WarehouseId);
                Assert.All(ctx.orderDetails.Where(d => d.OrderId == orderId).ToList(), d => Assert.Equal(d.Quantity, d.ShippedQuantity));
                var waybill = ctx.waybills.Single(w => w.SourceOrderId == orderId);
                // A waybill converted from a customer order is a sales (Satis) document.
                Assert.Equal(DocumentType.Satis, waybill.DocumentType);
                var details = ctx.waybillDetails.Where(d => d.WaybillId == waybill.ID).OrderBy(d => d.LineNr).ToList();
                Assert.Equal(new int?[] { table, chair }, details.Select(d => d.ProductId));
                Assert.Equal(new[] { 2m, 4m }, details.Select(d => d.Quantity));
            }

            // the shipped order changed afterwards: its lines are on the waybill, so the save is refused as a whole
            messages.Clear();
            using (var orders = OpenList(new OrderListForm()))
            {
                var view = MainView(orders);
                Pump(() => Handle(view, "ID", orderId) >= 0);
                view.FocusedRowHandle = Handle(view, "ID", orderId);
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is OrderProcessForm form)) return false;
                    Pump(() => DetailView(form, "gridControlDetails").RowCount == 2);
                    // Only the description changes, yet the save is refused.
                    Field<MemoEdit>(form, "txtDescription").Text = "Sevk sonrası not";
                    Click(form, "btnSave");
                    // The test waits for the refusal, then cancels the still-open dialog so that
                    // the click and Dialogs can return.
                    Pump(() => messages.Count > 0);
                    form.DialogResult = DialogResult.Cancel;
                    return true;
                }, () => Click(orders, "btnEdit"));
            }
            Assert.Equal(new[] { LanguageManager.T("Form.Order.CannotDeleteReferencedRows") }, messages);
            // The raw row still lacks the new description, so nothing was written.
            Assert.NotEqual("Sevk sonrası not", db.Scalar($"SELECT [Description] FROM [Bravatix_Orders] WHERE [ID] = {orderId}"));
        }

        [Fact]
        public void WaybillWithoutLinesIsRefusedAndNotSaved()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "M-" + companyId, "Müşteri");
            AddWarehouse(companyId, "D1", "Merkez Depo");
            // A new sales waybill with a firm but no lines.
            using (var form = new WaybillProcessForm((int)DocumentType.Satis, true, false))
            {
                ShowForm(form);
                string number = WaitForNumber(form, "txtWaybillNumber");
                Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId = firmId;
                var messages = new List<string>();
                Dialogs(messages, d => false, () => Click(form, "btnSave"));
                Assert.Equal(new[] { LanguageManager.T("Form.Waybill.EmptyWaybill") }, messages);
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    Assert.False(ctx.waybills.Any(w => w.WaybillNumber == number && w.CompanyId == companyId));
                }
            }
        }

        // ---------- helpers ----------

        /// <summary>Signs a user in to a company of its own, as the login does.</summary>
        private int SignIn()
        {
            // A random six-digit company id, seeded from a new Guid, so each test almost surely
            // works in a company of its own. The rows it seeds stay apart through CompanyId.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            // The screens take the connection and the signed-in company from MainForm's static
            // state, so SignIn must run before any form is built.
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Satış Şirketi");
            return companyId;
        }

        /// <summary>A quote of two product lines (2 x the first, 1 x the second), saved through its screen.</summary>
        private int SaveQuote(int firmId, string firstCode, string secondCode)
        {
            using (var form = new QuoteProcessForm(1, true))
            {
                ShowForm(form);
                WaitForNumber(form, "txtQuoteNumber");
                Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId = firmId;
                var lines = DetailView(form, "gridControlDetails");
                EnterProduct(lines, firstCode, 2m);
                EnterProduct(lines, secondCode, 1m);
                var messages = new List<string>();
                Dialogs(messages, d => false, () => Click(form, "btnSave"));
                Pump(() => !form.Visible);
                Assert.Empty(messages);
                // The new quote's id, filled by the save, for the test that converts it.
                return Field<int>(form, "QuoteID");
            }
        }

        /// <summary>
        /// Counts quotes across all companies in the shared database.
        /// </summary>
        private int CountQuotes()
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                return ctx.quotes.Count();
            }
        }

        /// <summary>
        /// Looks up the quote's number, used to build the expected conversion confirmation text.
        /// </summary>
        private string QuoteNumber(int quoteId)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                return ctx.quotes.Find(quoteId).QuoteNumber;
            }
        }

        /// <summary>
        /// Seeds a warehouse straight through the context. SaveChanges fills the generated ID that
        /// is returned.
        /// </summary>
        private int AddWarehouse(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var warehouse = new Warehouse { Code = code, Name = name, IsActive = true, CompanyId = companyId };
                ctx.warehouses.Add(warehouse);
                ctx.SaveChanges();
                return warehouse.ID;
            }
        }

        /// <summary>
        /// Seeds an active firm (Status true) for the company. The returned ID is what the tests
        /// set on lookUpFirmCode.
        /// </summary>
        private int AddFirm(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var firm = new Firm { Code = code, Definition = name, Status = true, CompanyId = companyId };
                ctx.firms.Add(firm);
                ctx.SaveChanges();
                return firm.ID;
            }
        }

        /// <summary>
        /// Seeds an active product with unit Adet. It is untracked unless a tracking type is given,
        /// as for the serial-tracked drill.
        /// </summary>
        private int AddProduct(int companyId, string code, string name, decimal price, ProductTrackingType tracking = ProductTrackingType.None)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var product = new Product { Code = code, Name = name, Price = price, Unit = "Adet", Status = true, TrackingType = tracking, CompanyId = companyId };
                ctx.products.Add(product);
                ctx.SaveChanges();
                return product.ID;
            }
        }

        /// <summary>Types a product code into the code cell of the new-item row of a document's lines and leaves it (the
        /// code finds the product), then types the quantity into the row.</summary>
        internal static void EnterProduct(GridView lines, string code, decimal quantity)
        {
            // NewItemRowHandle targets the grid's append row. Leaving the code cell turns it into
            // a real row and moves focus there, so the focused handle is the new line.
            GridInput.Type(lines, GridControl.NewItemRowHandle, "ProductCode", code);
            int handle = lines.FocusedRowHandle;
            Assert.NotEqual("", lines.GetRowCellDisplayText(handle, "ProductName"));   // the code found the product
            // The quantity is typed as text into the same row found by the code.
            GridInput.Type(lines, handle, "Quantity", quantity.ToString());
        }

        /// <summary>A general expense or discount: its type picked in the new-item row of the expenses grid, its amount typed.</summary>
        private static void AddExpenseOrDiscount(Form form, string type, decimal amount)
        {
            var view = DetailView(form, "gridControlExpensesDiscounts");
            // The type is picked by its displayed text, which is why callers pass
            // LanguageManager.T values.
            GridInput.Pick(view, GridControl.NewItemRowHandle, "Type", type);
            GridInput.Type(view, view.FocusedRowHandle, "Amount", amount.ToString());
        }

        private static decimal[] Totals(Form form)
        {
            var view = DetailView(form, "gridControlTotals");
            // Each row's Amount is converted to decimal in row order. An empty grid gives an empty
            // array.
            return Enumerable.Range(0, view.RowCount).Select(h => Convert.ToDecimal(view.GetRowCellValue(h, "Amount"))).ToArray();
        }

        private static int Sequence(string number)
        {
            // For a number such as SIP-0007 this returns 7. Without a dash, LastIndexOf gives -1
            // and the whole text is parsed.
            return int.Parse(number.Substring(number.LastIndexOf('-') + 1));
        }

        /// <summary>Shows a document screen; a message its loading shows fails the test (instead of waiting on it).</summary>
        internal static void ShowForm(Form form)
        {
            var shown = new List<string>();
            // Message boxes raised while loading are recorded and answered, and any other dialog
            // is cancelled by the false handler.
            Dialogs(shown, d => false, () => form.Show());
            Assert.Empty(shown);
        }

        internal static string WaitForNumber(Form form, string name)
        {
            // The box is found among the child controls by name, not by field. After 20 seconds
            // Pump gives up, and the text is returned even if it is still empty.
            var number = Get<TextEdit>(form, name);
            Pump(() => !string.IsNullOrEmpty(number.Text));
            return number.Text;
        }

        internal static GridView DetailView(object form, string gridName)
        {
            // The named field must hold a GridControl whose MainView is a GridView, or the cast
            // throws.
            return (GridView)Field<GridControl>(form, gridName).MainView;
        }

        /// <summary>
        /// Linear search over rows 0 to RowCount - 1 using object.Equals, so the value's type must
        /// match the boxed cell value (an int against an int ID). Returns -1 when the row is
        /// missing or the grid is still empty.
        /// </summary>
        private static int Handle(GridView view, string field, object value)
        {
            for (int h = 0; h < view.RowCount; h++)
            {
                if (Equals(view.GetRowCellValue(h, field), value)) return h;
            }
            return -1;
        }

        private static object Invoke(object owner, string method, params object[] args)
        {
            // Walks up the base types, because a private method declared on a base class is not
            // found through the derived type. The first type that declares the name wins.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var found = type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (found != null) return found.Invoke(owner, args);
            }
            throw new InvalidOperationException(method + " not found");
        }

        /// <summary>Shows a list screen as the menu does and waits until it has loaded and set its columns.</summary>
        private static T OpenList<T>(T form) where T : BaseListForm
        {
            // Shown modelessly, so the test keeps control while the list loads.
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            // The list counts as loaded once it has columns and every column has a caption. The
            // extra DoEvents lets pending messages finish before the test reads rows.
            Pump(() => view.Columns.Count > 0 && view.Columns.All(c => c.Caption != null));
            Application.DoEvents();
            return form;
        }

        private static GridView MainView(BaseListForm form)
        {
            // mainGridView is a private field declared on BaseListForm itself, so it is read
            // through that type rather than the derived list.
            return (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static T Get<T>(Control parent, string name) where T : Control
        {
            // Find searches every descendant, and the first control with that name is used.
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return (T)found[0];
        }

        private static T Field<T>(object owner, string name)
        {
            // The same base-type walk as Invoke. The cast throws if the field holds another type.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new InvalidOperationException(name + " not found");
        }

        private static void Click(Control parent, string name)
        {
            // PerformClick runs the button's click handlers before returning, so a modal dialog
            // they open blocks here until it closes. That is why clicks that open one are wrapped
            // in Dialogs.
            Get<SimpleButton>(parent, name).PerformClick();
        }

        private static void Pump(Func<bool> done)
        {
            // Checks the condition about every 10 ms while DoEvents processes messages. After 20
            // seconds it stops without failing, so callers assert afterwards. The final DoEvents
            // handles what the last step queued.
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
        /// dialogs go to the handler, and one the handler does not take is cancelled. A document dialog whose (async)
        /// save has not closed it after 30 seconds is cancelled, so that a failed save fails the test instead of hanging.
        /// </summary>
        private static void Dialogs(List<string> messages, Func<Form, bool> handle, Action action)
        {
            // Dialogs handed to the callback, which the watchdog may cancel. Message boxes are
            // never added.
            var open = new List<Form>();
            // A Windows Forms timer ticks on the UI thread through the nested modal loops, so it
            // can cancel a dialog that never closed.
            var watchdog = new Timer { Interval = 30000 };
            watchdog.Tick += (s, e) =>
            {
                watchdog.Stop();
                // Only visible dialogs are cancelled. Each is recorded as a timeout so that the
                // caller's Assert.Empty(messages) fails.
                foreach (var form in open.Where(f => f.Visible).ToList())
                {
                    messages.Add("timeout: " + form.GetType().Name);
                    form.DialogResult = DialogResult.Cancel;
                }
            };
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                // OK-only boxes are answered OK and all others Yes, so confirmations are accepted
                // and the action goes on.
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box.Message);
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                if (dialog is XtraMessageBox.MessageBoxForm plain)
                {
                    messages.Add(plain.Message);
                    plain.DialogResult = DialogResult.OK;
                    return;
                }
                // The 30-second countdown starts once a non-message dialog appears.
                open.Add(dialog);
                watchdog.Start();
                // The callback runs while the dialog is being shown, so its clicks and nested
                // dialogs happen inside that modal loop. A false result cancels the dialog.
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            // Subscribed only while the action runs and removed in finally, so one call's handler
            // never sees another call's dialogs, even when an assertion throws inside.
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                XtraForm.DialogShown -= handler;
                // Disposing the timer stops it, so it cannot fire after the action has returned.
                watchdog.Dispose();
            }
        }
    }
}

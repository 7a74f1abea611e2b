/*
 * Drives the warehouse screens end to end, the way a user would, on a shared test database, and
 * checks both what the screens show and what ends up in the tables. Each test signs in first,
 * because that sets the static connection string and session on MainForm that the screens and
 * SelectWarehouse read. It then seeds warehouses, products, firms or locations through
 * SuiteDbContext and opens a list form with OpenList. Every click that can open a modal form runs
 * inside Dialogs, which handles each dialog as it appears and records message-box texts into a
 * list that builds up across one test. Pump keeps the message loop running until an asynchronous
 * refresh is visible. Private fields and methods are reached by reflection through Field, Get and
 * Invoke.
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

namespace WelroRex.Tests
{
    /// <summary>
    /// The "Depo Yönetimi" screens as the menu opens them, on a database prepared by the program's start-up
    /// code: warehouses, stock slips and the stock figures the reports show after them. Each test signs a user in to a
    /// company of its own, drives the screens' controls and buttons, answers their dialogs and reads back the rows.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class Warehouse2Tests
    {
        /// <summary>
        /// Shared fixture of the "CompanyDatabase" collection; it supplies the connection string
        /// and Scalar, which runs raw SQL and returns the first column of the first row as a boxed
        /// value.
        /// </summary>
        private readonly CompanyDatabase db;

        /// <summary>
        /// xUnit builds a new instance for each test, so the language is set again before every
        /// test.
        /// </summary>
        public Warehouse2Tests(CompanyDatabase db)
        {
            this.db = db;
            // Expected messages are built with LanguageManager.T under this same language, so they
            // match the Turkish texts the screens show whatever the resource wording is.
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void WarehouseListCreatesChangesAndDeletesAWarehouse()
        {
            // The company id is new for this test, so the company's warehouse list is expected to
            // start with no rows.
            int companyId = SignIn();
            var messages = new List<string>();
            using (var list = OpenList(new WarehouseListForm()))
            {
                var view = MainView(list);
                Assert.Equal(0, view.RowCount);

                // a warehouse without a name is refused, then saved once named
                int refused = -1;
                // The card's own Save message boxes fire DialogShown again while this handler is
                // still running. Dialogs records them on the spot, so messages.Count read straight
                // after a click already includes that click's message.
                Dialogs(messages, dialog =>
                {
                    // A false return makes Dialogs cancel the form, so an unexpected dialog cannot
                    // keep the test waiting.
                    if (!(dialog is WarehouseProcessForm card)) return false;
                    Get<TextEdit>(card, "txtCode").Text = "D-01";
                    Click(card, "btnSave");
                    // After the first save, exactly one message is expected (the required-name
                    // refusal), which is why refused is checked against 1 below.
                    refused = messages.Count;
                    Get<TextEdit>(card, "txtName").Text = "Ana Depo";
                    Get<CheckEdit>(card, "chkIsStore").Checked = true;
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnNew"));

                // Both the refusal and the success text must appear, in this order; an extra
                // message from either save would break the comparison.
                Assert.Equal(new[] { LanguageManager.T("Validation.FieldRequired", "Depo Adı"), LanguageManager.T("BaseProcess.SaveSuccess") }, messages);
                Assert.Equal(1, refused);
                // The list reloads after the card closes, so the test polls for the new row rather
                // than reading the grid straight away.
                Pump(() => view.RowCount == 1);
                // The grid rows are Warehouse entities, so the saved values can be read without
                // another query.
                var warehouse = Assert.IsType<Warehouse>(view.GetRow(0));
                Assert.Equal("Ana Depo", warehouse.Name);
                Assert.Equal(companyId, warehouse.CompanyId);
                Assert.True(warehouse.IsStore);
                Assert.True(warehouse.IsActive);

                // Edit opens the card for the focused row; with a single row that is row 0, the
                // warehouse just saved.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is WarehouseProcessForm card)) return false;
                    Assert.Equal("Ana Depo", Get<TextEdit>(card, "txtName").Text);
                    Get<TextEdit>(card, "txtPhone").Text = "0312 000 00 00";
                    Get<CheckEdit>(card, "chkActive").Checked = false;
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
                // Read back from the table, not the grid, to prove the change reached the
                // database.
                Assert.Equal("0312 000 00 00", db.Scalar("SELECT [Phone] FROM [Bravatix_Warehouses] WHERE [ID] = " + warehouse.ID));
                // Scalar returns the bit column as a boxed bool, so it is compared with false as
                // an object.
                Assert.Equal(false, db.Scalar("SELECT [IsActive] FROM [Bravatix_Warehouses] WHERE [ID] = " + warehouse.ID));

                // The handler takes no dialog: the delete confirmation is a message box, which
                // Dialogs answers with Yes, and any other form is cancelled.
                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                Pump(() => view.RowCount == 0);
                // COUNT(*) comes back as a boxed int, so the literal 0 is an int and not a long.
                Assert.Equal(0, db.Scalar("SELECT COUNT(*) FROM [Bravatix_Warehouses] WHERE [ID] = " + warehouse.ID));
            }
        }

        [Fact]
        public void StockSlipsCountsAndTransfersMoveTheStockTheReportsShow()
        {
            // Every code and name below ends in the company id. The report further down lists all
            // companies' products, and it is filtered back to this test's rows by that suffix.
            int companyId = SignIn();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            int shop = AddWarehouse(companyId, "B" + companyId, "Mağaza " + companyId);
            var sucuk = AddProduct(companyId, "SC" + companyId, "Sucuk " + companyId);
            var pastirma = AddProduct(companyId, "PS" + companyId, "Pastırma " + companyId);
            var messages = new List<string>();

            // count surplus: 10 sucuk and 5 pastırma into the main warehouse; refused first without a warehouse
            using (var list = OpenList(new StokFisListForm(StockVoucherType.SayimFazlasi)))
            {
                // A count-surplus slip is tried first without a warehouse, then saved once the
                // main warehouse is chosen.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is StokFisProcessForm slip)) return false;
                    // The slip number is filled in when the form opens and begins with the type's
                    // prefix and the current year.
                    StringAssert(Field<TextEdit>(slip, "txtFisNo").Text, "SKF-" + DateTime.Today.Year + "-");
                    AddLine(slip, sucuk.Code, 10m);
                    AddLine(slip, pastirma.Code, 5m);
                    // No warehouse is chosen yet, so this save must be refused with the
                    // SelectWarehouse message.
                    Field<SimpleButton>(slip, "btnKaydet").PerformClick();
                    Assert.Equal(LanguageManager.T("Validation.SelectWarehouse"), messages.Last());
                    SelectWarehouse(Field<ComboBoxEdit>(slip, "cmbDepo"), main);
                    Field<SimpleButton>(slip, "btnKaydet").PerformClick();
                    return true;
                }, () => Click(list, "btnNew"));
                // Only the refusal was recorded: the successful save shows no message box.
                Assert.Single(messages);

                var view = MainView(list);
                Pump(() => view.RowCount == 1);
                // The list shows the warehouse name joined in under the column DepoAdi, and the
                // slip stays unapproved until Onayla is pressed.
                Assert.Equal("Merkez " + companyId, view.GetRowCellValue(0, "DepoAdi"));
                Assert.Equal(false, view.GetRowCellValue(0, "IsApproved"));

                // the draft is changed (pastırma 5 -> 6) and approved
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is StokFisProcessForm slip)) return false;
                    // Line order follows entry order, so row 1 is the pastırma line typed second
                    // above.
                    var grid = Field<GridView>(slip, "gridView");
                    Assert.Equal(2, grid.RowCount);
                    GridInput.Type(grid, 1, "Quantity", "6");
                    // Onayla is pressed straight after the edit; the approved quantity (6) is what
                    // the stock figures further down depend on.
                    Field<SimpleButton>(slip, "btnOnayla").PerformClick();
                    return true;
                }, () => Click(list, "btnEdit"));
                // true.Equals is used because the cell value is a boxed bool that may still be
                // null while the list reloads.
                Pump(() => true.Equals(view.GetRowCellValue(0, "IsApproved")));
                Assert.Equal(true, view.GetRowCellValue(0, "IsApproved"));

                // an approved slip is not deleted
                messages.Clear();
                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                Assert.Equal(LanguageManager.T("Validation.ApprovedSlipCannotDelete"), messages.Last());
                // The slip is still in the table after the refused delete.
                Assert.Equal(1, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_StockVouchers] WHERE [CompanyId] = {companyId}"));
            }

            // waste: 3 sucuk out of the main warehouse
            Slip(StockVoucherType.FireFisi, main, null, messages, (sucuk.Code, 3m));
            // transfer: 4 sucuk from the main warehouse to the shop
            Slip(StockVoucherType.DepoAktarim, main, shop, messages, (sucuk.Code, 4m));

            // Traced for sucuk: 10 counted in main, minus 3 waste, minus 4 moved gives Merkez 3
            // and Mağaza 4. For pastırma the approved 6 stays in Merkez and the shop shows 0.
            // StokDepoForm lists the shop first here.
            Assert.Equal(new[] { ("Mağaza " + companyId, 4m), ("Merkez " + companyId, 3m) }, StockByWarehouse(sucuk));
            Assert.Equal(new[] { ("Mağaza " + companyId, 0m), ("Merkez " + companyId, 6m) }, StockByWarehouse(pastirma));

            // The stock status report is run through its private ExecuteReport, inside Dialogs so
            // that any message box it raises is answered.
            using (var report = new WelroRex.Forms.Reports.StokDurumRaporForm())
            {
                report.Show();
                Application.DoEvents();
                // The method is looked up on StokDurumRaporForm itself, which finds it only when
                // it is declared on that class.
                Dialogs(messages, dialog => false, () => typeof(WelroRex.Forms.Reports.StokDurumRaporForm).GetMethod("ExecuteReport", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(report, null));
                var view = (GridView)Field<GridControl>(report, "_gridControl").MainView;
                // Rows are filtered by the company-id suffix on the product code, then formatted
                // as code@warehouse=stock with the quantity rounded to whole units.
                var rows = Enumerable.Range(0, view.RowCount)
                    .Where(h => ((string)view.GetRowCellValue(h, "ProductCode")).EndsWith(companyId.ToString()))
                    .Select(h => (string)view.GetRowCellValue(h, "ProductCode") + "@" + view.GetRowCellValue(h, "WarehouseName") + "=" + ((decimal)view.GetRowCellValue(h, "CurrentStock")).ToString("0"))
                    .OrderBy(s => s, StringComparer.Ordinal)
                    .ToArray();
                // Ordinal sorting puts PS before SC, and "Mağaza" before "Merkez" because 'a'
                // sorts below 'e'. The pastırma row for the shop, whose stock is 0, is not among
                // the expected rows.
                Assert.Equal(new[]
                {
                    $"PS{companyId}@Merkez {companyId}=6",
                    $"SC{companyId}@Mağaza {companyId}=4",
                    $"SC{companyId}@Merkez {companyId}=3"
                }, rows);
            }

            // slip numbers run on per type: SKF-yyyy-00001, FIR-..., DPA-...
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Ordering by ID gives the save order: count slip, waste slip, transfer slip.
                var numbers = ctx.stockVouchers.Where(v => v.CompanyId == companyId).OrderBy(v => v.ID).Select(v => v.VoucherNo).ToList();
                Assert.Equal(3, numbers.Count);
                Assert.StartsWith("SKF-", numbers[0]);
                Assert.StartsWith("FIR-", numbers[1]);
                // Distinct() shows that no two of the company's slips share a number.
                Assert.Equal(3, numbers.Distinct().Count());
            }
        }

        [Fact]
        public void ConsignmentIsReceivedThenPartlyDeliveredAndTheOpenQuantityFollows()
        {
            int companyId = SignIn();
            // The firm code carries the company id, so typing it into the receipt's firm box finds
            // only this test's firm.
            int firmId = AddFirm(companyId, "EM" + companyId, "Emanet Müşterisi " + companyId);
            var kavurma = AddProduct(companyId, "KV" + companyId, "Kavurma " + companyId);
            var kuzu = AddProduct(companyId, "KZ" + companyId, "Kuzu " + companyId);
            var messages = new List<string>();
            using (var list = OpenList(new WelroRex.Forms.EmanetListForm()))
            {
                // a receipt with two lines; refused first without a firm
                string slipNo = null;
                // The receipt is first saved without a firm and refused, then the firm is set and
                // the receipt saved again.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is WelroRex.Forms.EmanetKabulProcessForm receipt)) return false;
                    // The number is read before saving so the new list row can be found by it
                    // later.
                    slipNo = Get<TextEdit>(receipt, "txtFisNo").Text;
                    ReceiveLine(receipt, kavurma.Code, 10m);
                    ReceiveLine(receipt, kuzu.Code, 5m);
                    Click(receipt, "btnSave");
                    Assert.Equal(new[] { LanguageManager.T("Validation.SelectFirm") }, messages);
                    Get<ButtonEdit>(receipt, "btnEditFirmaKod").Text = "EM" + companyId;
                    // Setting Text does not raise Validating, which WinForms raises only when
                    // focus leaves the box, so the handler is called directly to load the firm.
                    Invoke(receipt, "BtnEditFirmaKod_Validating", Get<ButtonEdit>(receipt, "btnEditFirmaKod"), new System.ComponentModel.CancelEventArgs());
                    Click(receipt, "btnSave");
                    return true;
                }, () => Invoke(list, "OnNewRecord"));
                // Receipt numbers take the form EK-<year>-.
                StringAssert(slipNo, "EK-" + DateTime.Today.Year + "-");

                var view = MainView(list);
                // The row is matched on both slip number and firm id.
                Pump(() => Enumerable.Range(0, view.RowCount).Any(h => (string)view.GetRowCellValue(h, "SlipNo") == slipNo && firmId.Equals(view.GetRowCellValue(h, "FirmId"))));
                int handle = Enumerable.Range(0, view.RowCount).First(h => (string)view.GetRowCellValue(h, "SlipNo") == slipNo && firmId.Equals(view.GetRowCellValue(h, "FirmId")));
                var row = (WelroRex.Data.ViewModels.ConsignmentReceiptListViewModel)view.GetRow(handle);
                Assert.Equal(ConsignmentStatus.Waiting, row.Status);
                Assert.Equal(2, row.LineCount);
                // The total received is 10 kavurma plus 5 kuzu, that is 15.
                Assert.Equal(15m, row.TotalReceivedQty);
                // StockByWarehouse includes a consignment row, captioned with the ColConsignment
                // text, next to the warehouses.
                Assert.Contains((LanguageManager.T("Form.StokDepo.ColConsignment"), 10m), StockByWarehouse(kavurma));

                // deliver 4 kavurma back, nothing of the kuzu: the receipt is partly delivered
                view.FocusedRowHandle = handle;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is WelroRex.Forms.EmanetTeslimProcessForm delivery)) return false;
                    var lines = (GridView)Get<GridControl>(delivery, "gridKalemler").MainView;
                    Assert.Equal(2, lines.RowCount);
                    // The delivery grid opens with the full open quantity of each line (10 for
                    // kavurma) as the quantity to deliver.
                    Assert.Equal(10m, lines.GetRowCellValue(0, "DeliverQty"));
                    GridInput.Type(lines, 0, "DeliverQty", "4");
                    GridInput.Type(lines, 1, "DeliverQty", "0");
                    // leaving the firm code box again keeps the receipt and the typed quantities
                    Invoke(delivery, "BtnEditFirmaKod_Validating", Get<ButtonEdit>(delivery, "btnEditFirmaKod"), new System.ComponentModel.CancelEventArgs());
                    Click(delivery, "btnSave");
                    return true;
                }, () => Field<ToolStripMenuItem>(list, "_menuYeniTeslimFisi").PerformClick());

                // The wait ends only when this receipt's row shows PartialDelivery, because the
                // reloaded list may show the old status first.
                Pump(() => view.RowCount > 0 && Enumerable.Range(0, view.RowCount).Any(h => (string)view.GetRowCellValue(h, "SlipNo") == slipNo && firmId.Equals(view.GetRowCellValue(h, "FirmId"))
                    && ConsignmentStatus.PartialDelivery.Equals(view.GetRowCellValue(h, "Status"))));
                row = Enumerable.Range(0, view.RowCount).Select(h => (WelroRex.Data.ViewModels.ConsignmentReceiptListViewModel)view.GetRow(h)).Single(r => r.SlipNo == slipNo && r.FirmId == firmId);
                Assert.Equal(ConsignmentStatus.PartialDelivery, row.Status);
                Assert.Equal(4m, row.TotalDeliveredQty);
                // 15 received minus 4 delivered leaves 11 open, and the kavurma consignment stock
                // drops from 10 to 6.
                Assert.Equal(11m, row.TotalRemainingQty);
                Assert.Contains((LanguageManager.T("Form.StokDepo.ColConsignment"), 6m), StockByWarehouse(kavurma));

                // a receipt with a delivery is not deleted; one without is, and its stock leaves the consignment store
                messages.Clear();
                // The same receipt is focused again after the reload, because the focused handle
                // may have moved.
                view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).Single(h => ((WelroRex.Data.ViewModels.ConsignmentReceiptListViewModel)view.GetRow(h)).SlipNo == slipNo && firmId.Equals(view.GetRowCellValue(h, "FirmId")));
                Dialogs(messages, dialog => false, () => Invoke(list, "OnDeleteRecord"));
                // Two messages are expected, and the second one, trimmed, is the refusal.
                Assert.Equal(2, messages.Count);
                Assert.Equal("Teslim fişi bulunan kabul fişi silinemez. Önce teslim fişlerini siliniz.", messages[1].Trim());
                string secondNo = null;
                // A second receipt from the same firm, holding only 2 kuzu and no delivery, so it
                // may be deleted.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is WelroRex.Forms.EmanetKabulProcessForm receipt)) return false;
                    secondNo = Get<TextEdit>(receipt, "txtFisNo").Text;
                    // Here the firm is set before the line is entered, the opposite order to the
                    // first receipt.
                    Get<ButtonEdit>(receipt, "btnEditFirmaKod").Text = "EM" + companyId;
                    Invoke(receipt, "BtnEditFirmaKod_Validating", Get<ButtonEdit>(receipt, "btnEditFirmaKod"), new System.ComponentModel.CancelEventArgs());
                    ReceiveLine(receipt, kuzu.Code, 2m);
                    Click(receipt, "btnSave");
                    return true;
                }, () => Invoke(list, "OnNewRecord"));
                Pump(() => Enumerable.Range(0, view.RowCount).Any(h => (string)view.GetRowCellValue(h, "SlipNo") == secondNo && firmId.Equals(view.GetRowCellValue(h, "FirmId"))));
                // Kuzu consignment stock is the earlier 5 plus these 2, that is 7.
                Assert.Contains((LanguageManager.T("Form.StokDepo.ColConsignment"), 7m), StockByWarehouse(kuzu));
                view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).Single(h => (string)view.GetRowCellValue(h, "SlipNo") == secondNo && firmId.Equals(view.GetRowCellValue(h, "FirmId")));
                messages.Clear();
                Dialogs(messages, dialog => false, () => Invoke(list, "OnDeleteRecord"));
                // The confirmation is answered Yes by Dialogs, then the deleted notice follows.
                Assert.Equal(new[] { LanguageManager.T("Form.Consignment.DeleteConfirm"), LanguageManager.T("Form.Consignment.Deleted") }, messages);
                Pump(() => !Enumerable.Range(0, view.RowCount).Any(h => (string)view.GetRowCellValue(h, "SlipNo") == secondNo && firmId.Equals(view.GetRowCellValue(h, "FirmId"))));
                Assert.DoesNotContain(Enumerable.Range(0, view.RowCount), h => (string)view.GetRowCellValue(h, "SlipNo") == secondNo && firmId.Equals(view.GetRowCellValue(h, "FirmId")));
                // Deleting the receipt takes its 2 kuzu back out: 7 minus 2 gives 5.
                Assert.Contains((LanguageManager.T("Form.StokDepo.ColConsignment"), 5m), StockByWarehouse(kuzu));
            }
        }

        private static void ReceiveLine(WelroRex.Forms.EmanetKabulProcessForm receipt, string code, decimal quantity)
        {
            // the code typed into the empty row's code cell (found as the cell is left), then the quantity
            var grid = (GridView)Get<GridControl>(receipt, "gridKalemler").MainView;
            // Typing into the new-item row turns it into a real line, which then becomes the
            // focused row.
            GridInput.Type(grid, GridControl.NewItemRowHandle, "ProductCode", code);
            // Checks that the typed code is shown on the new line before the quantity goes into
            // that same row.
            Assert.Equal(code, grid.GetRowCellDisplayText(grid.FocusedRowHandle, "ProductCode"));
            GridInput.Type(grid, grid.FocusedRowHandle, "ReceivedQty", quantity.ToString());
        }

        internal static object Invoke(object owner, string method, params object[] args)
        {
            // Walks up from the runtime type, because GetMethod with NonPublic does not return
            // private methods declared on a base class. The first type that declares a method of
            // that name wins.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (m != null) return m.Invoke(owner, args);
            }
            // Thrown when the name is missing on every type in the chain, so a rename fails the
            // test with the method's name.
            throw new InvalidOperationException(method + " not found");
        }

        private int AddFirm(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // The new firm is active (Status true) and belongs to the signed-in company.
                var firm = new Firm { Code = code, Definition = name, Status = true, CompanyId = companyId };
                ctx.firms.Add(firm);
                ctx.SaveChanges();
                // SaveChanges fills in the generated ID, which the test later compares with the
                // list's FirmId.
                return firm.ID;
            }
        }

        [Fact]
        public void TransferOrderIsSavedAsDraftChangedApprovedAndMovesTheStock()
        {
            // The transfer order is first saved as a draft, then changed and approved.
            int companyId = SignIn();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            int shop = AddWarehouse(companyId, "B" + companyId, "Mağaza " + companyId);
            var sucuk = AddProduct(companyId, "SC" + companyId, "Sucuk " + companyId);
            var salam = AddProduct(companyId, "SL" + companyId, "Salam " + companyId);
            var messages = new List<string>();
            using (var list = OpenList(new TransferOrderListForm()))
            {
                var view = MainView(list);
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is TransferOrderProcessForm order)) return false;
                    // Only the source warehouse is chosen, so the first save must fail on the
                    // missing target.
                    SelectWarehouse(Field<ComboBoxEdit>(order, "cmbKaynakDepo"), main);
                    AddLine(Field<GridView>(order, "gridView"), sucuk.Code, 8m);
                    AddLine(Field<GridView>(order, "gridView"), salam.Code, 2m);
                    Field<SimpleButton>(order, "btnKaydet").PerformClick();
                    Assert.Equal(new[] { LanguageManager.T("Validation.SelectTargetWarehouse") }, messages);
                    SelectWarehouse(Field<ComboBoxEdit>(order, "cmbHedefDepo"), shop);
                    Field<SimpleButton>(order, "btnKaydet").PerformClick();
                    return true;
                }, () => Click(list, "btnNew"));
                Pump(() => view.RowCount == 1);
                // The status is compared with the translated text the list shows, not with a
                // stored code.
                Assert.Equal(LanguageManager.T("Common.Draft"), view.GetRowCellValue(0, "StatusText"));
                Assert.Equal("Mağaza " + companyId, view.GetRowCellValue(0, "TargetWarehouseName"));
                // A draft order creates no stock voucher; vouchers appear only on approval.
                Assert.Equal(0, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_StockVouchers] WHERE [CompanyId] = {companyId}"));

                // changed (sucuk 8 -> 6) and approved: a transfer slip moves the stock, the order is completed
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is TransferOrderProcessForm order)) return false;
                    var grid = Field<GridView>(order, "gridView");
                    Assert.Equal(2, grid.RowCount);
                    // Row 0 is sucuk, the first line added, so its 8 becomes 6.
                    GridInput.Type(grid, 0, "Quantity", "6");
                    Field<SimpleButton>(order, "btnOnayla").PerformClick();
                    return true;
                }, () => Click(list, "btnEdit"));
                // The wait lasts until the reloaded list shows the completed text for the order.
                Pump(() => LanguageManager.T("Common.Completed").Equals(view.GetRowCellValue(0, "StatusText")));
                Assert.Equal(LanguageManager.T("Common.Completed"), view.GetRowCellValue(0, "StatusText"));
                // No stock was put into main first, so moving 6 sucuk and 2 salam out leaves it at
                // -6 and -2, while the shop holds 6 and 2.
                Assert.Equal(new[] { ("Mağaza " + companyId, 6m), ("Merkez " + companyId, -6m) }, StockByWarehouse(sucuk));
                Assert.Equal(new[] { ("Mağaza " + companyId, 2m), ("Merkez " + companyId, -2m) }, StockByWarehouse(salam));

                // a completed order is not deleted
                messages.Clear();
                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                Assert.Equal(new[] { LanguageManager.T("Form.TransferOrder.OnlyDraftCanDelete") }, messages);
                // The order row is still in the table after the refused delete.
                Assert.Equal(1, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_TransferOrders] WHERE [CompanyId] = {companyId}"));
            }
        }

        private static void AddLine(GridView grid, string code, decimal quantity)
        {
            // Stock slips and transfer orders keep their amount in the column named Quantity.
            AddLine(grid, code, "Quantity", quantity);
        }

        [Fact]
        public void CountSlipOpenedFromTheMenuIsSavedWithTwoCountedLines()
        {
            int companyId = SignIn();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            var sucuk = AddProduct(companyId, "SC" + companyId, "Sucuk " + companyId);
            var salam = AddProduct(companyId, "SL" + companyId, "Salam " + companyId);
            var messages = new List<string>();

            // as OpenSayimFisi opens it: a new count slip on its own, not as a dialog
            var count = new SayimFisProcessForm();
            count.Show();
            Application.DoEvents();
            // The number is given when the form opens and is used afterwards to find the saved
            // count in the database.
            string slipNo = Field<TextEdit>(count, "txtFisNo").Text;
            Assert.False(string.IsNullOrEmpty(slipNo));

            // no lines yet: refused
            Dialogs(messages, dialog => false, () => Field<SimpleButton>(count, "btnKaydet").PerformClick());
            Assert.Equal(new[] { LanguageManager.T("Validation.AtLeastOneRow") }, messages);

            SelectWarehouse(Field<ComboBoxEdit>(count, "cmbDepo"), main);
            var grid = Field<GridView>(count, "gridView");
            // 12.5 shows that a fractional counted quantity is stored as entered.
            foreach (var (code, qty) in new[] { (sucuk.Code, 12.5m), (salam.Code, 3m) })
            {
                // the new row opens the code cell's editor: the code is typed into it, then the count
                Field<SimpleButton>(count, "btnSatirEkle").PerformClick();
                GridInput.Type(grid, grid.FocusedRowHandle, "ProductCode", code);
                GridInput.Type(grid, grid.FocusedRowHandle, "SayilanMiktar", qty.ToString());
            }
            Assert.Equal(2, grid.RowCount);
            Dialogs(messages, dialog => false, () => Field<SimpleButton>(count, "btnKaydet").PerformClick());
            // Still only the earlier refusal: the successful save adds no message box.
            Assert.Single(messages);
            // After saving, the form has either closed and been disposed, or been hidden.
            Assert.True(count.IsDisposed || !count.Visible);

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var saved = ctx.stockCounts.Single(c => c.FisNo == slipNo && c.CompanyId == companyId);
                Assert.Equal(main, saved.WarehouseId);
                // The saved count's Durum flag is false.
                Assert.False(saved.Durum);
                var lines = ctx.stockCountLines.Where(l => l.SayimId == saved.ID).OrderBy(l => l.SiraNo).ToList();
                // Lines are sorted by SiraNo, so the expected order matches the entry order.
                Assert.Equal(new[] { (sucuk.ID, 12.5m), (salam.ID, 3m) }, lines.Select(l => (l.ProductId, l.SayilanMiktar)));
            }
        }

        [Fact]
        public void WarehouseLocationsAreAddedUnderTheSelectedWarehouseChangedAndDeleted()
        {
            int companyId = SignIn();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            var messages = new List<string>();
            using (var list = OpenList(new WarehouseLocationListForm()))
            {
                var view = MainView(list);
                // With a single warehouse in the company, the list selects it by itself.
                Assert.Equal(main, Field<int?>(list, "_selectedWarehouseId"));

                // an aisle: refused without a code, then saved; a shelf under it
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is WarehouseLocationProcessForm card)) return false;
                    // Saving with an empty code must be refused before anything else is filled in.
                    Field<SimpleButton>(card, "btnSave").PerformClick();
                    Assert.Equal(new[] { LanguageManager.T("Form.WarehouseLocation.CodeRequired") }, messages);
                    Field<TextEdit>(card, "txtCode").Text = "K01";
                    Field<TextEdit>(card, "txtName").Text = "Koridor 1";
                    Field<SimpleButton>(card, "btnSave").PerformClick();
                    return true;
                }, () => Click(list, "btnNew"));
                Pump(() => view.RowCount == 1);
                // The aisle's ID is taken from the grid so it can be given as the parent of the
                // next location.
                int aisle = (int)view.GetRowCellValue(0, "ID");

                Dialogs(messages, dialog =>
                {
                    if (!(dialog is WarehouseLocationProcessForm card)) return false;
                    // The parent is set through the lookup's EditValue, and type index 1 is chosen
                    // in the combo.
                    Field<LookUpEdit>(card, "lueParent").EditValue = aisle;
                    Field<ComboBoxEdit>(card, "cmbType").SelectedIndex = 1;
                    Field<TextEdit>(card, "txtCode").Text = "R01";
                    Field<TextEdit>(card, "txtName").Text = "Raf 1";
                    Field<SimpleButton>(card, "btnSave").PerformClick();
                    return true;
                }, () => Click(list, "btnNew"));
                Pump(() => view.RowCount == 2);
                // FullPath joins the parent's code and the child's code with a hyphen: K01 and R01
                // give K01-R01.
                var paths = Enumerable.Range(0, view.RowCount).Select(h => (string)view.GetRowCellValue(h, "FullPath")).OrderBy(p => p).ToArray();
                Assert.Equal(new[] { "K01", "K01-R01" }, paths);

                // the shelf's name is changed, then it is deleted
                view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).First(h => (string)view.GetRowCellValue(h, "Code") == "R01");
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is WarehouseLocationProcessForm card)) return false;
                    Assert.Equal("Raf 1", Field<TextEdit>(card, "txtName").Text);
                    Field<TextEdit>(card, "txtName").Text = "Soğuk Raf";
                    Field<SimpleButton>(card, "btnSave").PerformClick();
                    return true;
                }, () => Click(list, "btnEdit"));
                // The wait lasts until the reloaded grid shows the new name.
                Pump(() => Enumerable.Range(0, view.RowCount).Any(h => "Soğuk Raf".Equals(view.GetRowCellValue(h, "Name"))));
                Assert.Contains("Soğuk Raf", Enumerable.Range(0, view.RowCount).Select(h => view.GetRowCellValue(h, "Name")));

                view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).First(h => (string)view.GetRowCellValue(h, "Code") == "R01");
                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                // Only the aisle is left after the shelf is deleted.
                Pump(() => view.RowCount == 1);
                Assert.Equal(1, view.RowCount);
            }
        }

        [Fact]
        public void PickingOrderGoesFromDraftThroughPickingToCompletedWithAPickingSlip()
        {
            // This test needs a real company row, so that updating its settings row and loading
            // the settings have a company to refer to.
            int companyId = SignInToANewCompany();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            int shelf = AddLocation(companyId, main, "R" + companyId);
            var sucuk = AddProduct(companyId, "SC" + companyId, "Sucuk " + companyId);
            var salam = AddProduct(companyId, "SL" + companyId, "Salam " + companyId);
            var messages = new List<string>();

            // with location tracking on, 8 sucuk and 3 salam lie on the shelf
            db.Scalar($"UPDATE [Bravatix_CompanySettings] SET [LocationTrackingEnabled] = 1 WHERE [CompanyId] = {companyId}");
            MainForm.LoadCompanySettings();
            // Stock is put onto the shelf through StockVoucherService, not a screen: a production
            // entry whose two lines carry the shelf's location id.
            new StockVoucherService(db.ConnectionString).SaveVoucher(
                new StockVoucher { SlipType = StockVoucherType.UretimdenGiris, VoucherNo = "U" + companyId, VoucherDate = DateTime.Today, WarehouseId = main, CompanyId = companyId },
                new List<StockVoucherLineDto>
                {
                    new StockVoucherLineDto { LineNo = 1, ProductId = sucuk.ID, Quantity = 8m, WarehouseLocationId = shelf },
                    new StockVoucherLineDto { LineNo = 2, ProductId = salam.ID, Quantity = 3m, WarehouseLocationId = shelf }
                }, true, null);
            using (var list = OpenList(new PickingOrderListForm()))
            {
                var view = MainView(list);
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is PickingOrderProcessForm order)) return false;
                    var grid = Field<GridView>(order, "gridView");
                    // Picking lines keep their amount in RequestedQty, so the four-argument
                    // AddLine names that column.
                    AddLine(grid, sucuk.Code, "RequestedQty", 5m);
                    AddLine(grid, salam.Code, "RequestedQty", 2m);
                    Field<SimpleButton>(order, "btnKaydet").PerformClick();
                    Assert.Equal(new[] { LanguageManager.T("Validation.SelectWarehouse") }, messages);
                    SelectWarehouse(Field<ComboBoxEdit>(order, "cmbDepo"), main);
                    // The source location is picked by its code from each line's location list,
                    // once the warehouse is set.
                    GridInput.Pick(grid, 0, "SourceLocationId", "R" + companyId);
                    GridInput.Pick(grid, 1, "SourceLocationId", "R" + companyId);
                    Field<SimpleButton>(order, "btnKaydet").PerformClick();
                    return true;
                }, () => Click(list, "btnNew"));
                Pump(() => view.RowCount == 1);
                Assert.Equal(LanguageManager.T("Common.Draft"), view.GetRowCellValue(0, "StatusText"));

                // The toolbar button is found by its translated caption.
                Dialogs(messages, dialog => false, () => ToolbarButton(list, "Form.PickingOrder.StartPicking").PerformClick());
                Pump(() => !LanguageManager.T("Common.Draft").Equals(view.GetRowCellValue(0, "StatusText")));
                // The stored status is read straight from the table to confirm that the order left
                // the draft state.
                Assert.Equal(1, db.Scalar($"SELECT [Status] FROM [Bravatix_PickingOrders] WHERE [CompanyId] = {companyId}"));

                // 9 sucuk typed, only 8 on the shelf: completing fails and leaves no picking slip behind
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is PickingOrderProcessForm order)) return false;
                    // 9 is more than the 8 on the shelf; it is saved now and only checked when
                    // Complete runs.
                    GridInput.Type(Field<GridView>(order, "gridView"), 0, "PickedQty", "9");
                    Field<SimpleButton>(order, "btnKaydet").PerformClick();
                    return true;
                }, () => Click(list, "btnEdit"));
                messages.Clear();
                Dialogs(messages, dialog => false, () => ToolbarButton(list, "Form.PickingOrder.Complete").PerformClick());
                // The error text is compared by its prefix, because the completion error adds
                // further detail after it.
                Assert.Contains(messages, m => m.StartsWith(LanguageManager.T("Form.PickingOrder.CompleteError")));
                // The failed completion leaves no picking-out voucher for the company.
                Assert.Equal(0, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_StockVouchers] WHERE [CompanyId] = {companyId} AND [SlipType] = {(int)StockVoucherType.ToplamaCikis}"));

                // the picker enters what was picked: all the sucuk, one of the two salam
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is PickingOrderProcessForm order)) return false;
                    var grid = Field<GridView>(order, "gridView");
                    GridInput.Type(grid, 0, "PickedQty", "5");
                    GridInput.Type(grid, 1, "PickedQty", "1");
                    Field<SimpleButton>(order, "btnKaydet").PerformClick();
                    return true;
                }, () => Click(list, "btnEdit"));

                // After the picked quantities are corrected to 5 and 1, completion succeeds.
                Dialogs(messages, dialog => false, () => ToolbarButton(list, "Form.PickingOrder.Complete").PerformClick());
                Pump(() => LanguageManager.T("Common.Completed").Equals(view.GetRowCellValue(0, "StatusText")));
                Assert.Equal(LanguageManager.T("Common.Completed"), view.GetRowCellValue(0, "StatusText"));
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Single also proves that the earlier failed attempt left no second voucher
                // behind.
                var slip = ctx.stockVouchers.Single(v => v.CompanyId == companyId && v.SlipType == StockVoucherType.ToplamaCikis);
                Assert.Equal(main, slip.WarehouseId);
                var lines = ctx.stockVoucherLines.Where(l => l.VoucherId == slip.ID).OrderBy(l => l.LineNo).ToList();
                // Each voucher line keeps the picked amount and the shelf it was taken from.
                Assert.Equal(new[] { (sucuk.ID, 5m, (int?)shelf), (salam.ID, 1m, (int?)shelf) }, lines.Select(l => (l.ProductId, l.Quantity, l.WarehouseLocationId)));
            }
            // what was picked has left the shelf in the location stock report
            Assert.Equal(new[] { $"SC{companyId}@R{companyId}=3", $"SL{companyId}@R{companyId}=2" }, LocationStockReportRows(companyId, messages));
        }

        [Fact]
        public void PickingOrderFromAnOrderKeepsTheLinesVariantWhenTheDraftIsSaved()
        {
            int companyId = SignInToANewCompany();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            var sucuk = AddProduct(companyId, "SC" + companyId, "Sucuk " + companyId);
            int variantId, orderId;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // The variant and the approved sales order are saved first, so that their
                // generated IDs exist for the order line.
                var variant = ctx.productVariants.Add(new ProductVariant { ProductId = sucuk.ID, ValueCombination = "", Code = "SC-A" + companyId, IsActive = true, CreatedDate = DateTime.Now });
                var order = ctx.orders.Add(new Order { OrderNumber = "S" + companyId, OrderDate = DateTime.Today, DocumentType = DocumentType.Satis, CompanyId = companyId, WarehouseId = main, Status = OrderStatus.Approved, CreateDate = DateTime.Now });
                ctx.SaveChanges();
                // The single order line carries the variant, which CreateFromOrder is expected to
                // copy into the picking line.
                ctx.orderDetails.Add(new OrderDetail { OrderId = order.ID, LineNr = 1, ItemType = 1, ProductId = sucuk.ID, VariantId = variant.ID, Quantity = 2m, UnitPrice = 10m });
                ctx.SaveChanges();
                variantId = variant.ID;
                orderId = order.ID;
            }
            // The picking order is made from the sales order through the service; the screen only
            // edits it.
            new PickingOrderService(db.ConnectionString).CreateFromOrder(orderId, "tester");
            var messages = new List<string>();
            using (var list = OpenList(new PickingOrderListForm()))
            {
                var view = MainView(list);
                Pump(() => view.RowCount == 1);
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is PickingOrderProcessForm order)) return false;
                    // Only the requested quantity is changed from 2 to 3; the variant is not
                    // touched on screen.
                    GridInput.Type(Field<GridView>(order, "gridView"), 0, "RequestedQty", "3");
                    Field<SimpleButton>(order, "btnKaydet").PerformClick();
                    return true;
                }, () => Click(list, "btnEdit"));
            }
            // The lines are found by product id alone, because this product exists only in this
            // test.
            Assert.Equal(3m, db.Scalar("SELECT [RequestedQty] FROM [Bravatix_PickingOrderLines] WHERE [ProductId] = @p0", sucuk.ID));
            // Saving the draft keeps the variant that came from the order line.
            Assert.Equal(variantId, db.Scalar("SELECT [VariantId] FROM [Bravatix_PickingOrderLines] WHERE [ProductId] = @p0", sucuk.ID));
        }

        [Fact]
        public void PutAwayOrderPlacesTheGoodsOnAShelfLocation()
        {
            int companyId = SignIn();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            int shelf = AddLocation(companyId, main, "R" + companyId);
            var sucuk = AddProduct(companyId, "SC" + companyId, "Sucuk " + companyId);
            var salam = AddProduct(companyId, "SL" + companyId, "Salam " + companyId);
            var messages = new List<string>();
            using (var list = OpenList(new PutAwayOrderListForm()))
            {
                var view = MainView(list);
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is PutAwayOrderProcessForm order)) return false;
                    var grid = Field<GridView>(order, "gridView");
                    SelectWarehouse(Field<ComboBoxEdit>(order, "cmbDepo"), main);
                    // A zero quantity is entered on purpose, so that the row check refuses the
                    // save.
                    AddLine(grid, sucuk.Code, "Quantity", 0m);
                    Field<SimpleButton>(order, "btnKaydet").PerformClick();
                    // The row number in the message is 1-based: the first line gives 1.
                    Assert.Equal(new[] { string.Format(LanguageManager.T("Validation.QuantityMustBePositiveOnRow"), 1) }, messages);
                    // The refused line is fixed in place, then a second line is added before
                    // saving again.
                    GridInput.Type(grid, 0, "Quantity", "20");
                    AddLine(grid, salam.Code, "Quantity", 4m);
                    Field<SimpleButton>(order, "btnKaydet").PerformClick();
                    return true;
                }, () => Click(list, "btnNew"));
                Pump(() => view.RowCount == 1);
                Assert.Equal(LanguageManager.T("Common.Draft"), view.GetRowCellValue(0, "StatusText"));
                Assert.Equal("Merkez " + companyId, view.GetRowCellValue(0, "WarehouseName"));

                // Starting the put-away moves the order out of the draft state before placed
                // quantities can be entered.
                Dialogs(messages, dialog => false, () => ToolbarButton(list, "Form.PutAwayOrder.StartPutAway").PerformClick());
                Pump(() => !LanguageManager.T("Common.Draft").Equals(view.GetRowCellValue(0, "StatusText")));

                Dialogs(messages, dialog =>
                {
                    if (!(dialog is PutAwayOrderProcessForm order)) return false;
                    var grid = Field<GridView>(order, "gridView");
                    GridInput.Type(grid, 0, "PlacedQty", "20");
                    // Each line's actual location is picked by the shelf's code from the line's
                    // location list.
                    GridInput.Pick(grid, 0, "ActualLocationId", "R" + companyId);
                    GridInput.Type(grid, 1, "PlacedQty", "4");
                    GridInput.Pick(grid, 1, "ActualLocationId", "R" + companyId);
                    Field<SimpleButton>(order, "btnKaydet").PerformClick();
                    return true;
                }, () => Click(list, "btnEdit"));

                Dialogs(messages, dialog => false, () => ToolbarButton(list, "Form.PutAwayOrder.Complete").PerformClick());
                Pump(() => LanguageManager.T("Common.Completed").Equals(view.GetRowCellValue(0, "StatusText")));
                Assert.Equal(LanguageManager.T("Common.Completed"), view.GetRowCellValue(0, "StatusText"));
            }

            // what was placed stands on the shelf's location stock
            foreach (var (product, qty) in new[] { (sucuk, 20m), (salam, 4m) })
            {
                // Convert.ToDecimal is used because Scalar returns the column's value as an
                // object.
                Assert.Equal(qty, Convert.ToDecimal(db.Scalar($"SELECT [Quantity] FROM [Bravatix_WarehouseLocationStocks] WHERE [ProductId] = {product.ID} AND [WarehouseLocationId] = {shelf} AND [WarehouseId] = {main}")));
            }
        }

        private static SimpleButton ToolbarButton(BaseListForm list, string textKey)
        {
            // PriorityToolbarControls is read by reflection. Single throws unless exactly one
            // button has the translated caption.
            return Field<List<Control>>(list, "PriorityToolbarControls").OfType<SimpleButton>().Single(b => b.Text == LanguageManager.T(textKey));
        }

        private static void AddLine(GridView grid, string code, string quantityField, decimal quantity)
        {
            // the code typed into the empty row's code cell, then the quantity into the new line
            GridInput.Type(grid, GridControl.NewItemRowHandle, "ProductCode", code);
            // The quantity goes into the focused row, which is the line created from the new-item
            // row.
            GridInput.Type(grid, grid.FocusedRowHandle, quantityField, quantity.ToString());
        }

        private int AddLocation(int companyId, int warehouseId, string code)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // A shelf location whose FullPath is just its code, so reports show it as
                // R<company id>.
                var location = new WarehouseLocation
                {
                    CompanyId = companyId, WarehouseId = warehouseId, Code = code, Name = code, FullPath = code,
                    LocationType = WarehouseLocationType.Raf, IsActive = true, CreatedDate = DateTime.Now
                };
                ctx.warehouseLocations.Add(location);
                ctx.SaveChanges();
                return location.ID;
            }
        }

        [Fact]
        public void WithLocationTrackingOnAnApprovedSlipFillsTheShelfAndTheLocationStockReport()
        {
            // A real company row is needed here because the settings dialog saves into the
            // company's settings row.
            int companyId = SignInToANewCompany();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            int shelf = AddLocation(companyId, main, "R" + companyId);
            var sucuk = AddProduct(companyId, "SC" + companyId, "Sucuk " + companyId);
            var salam = AddProduct(companyId, "SL" + companyId, "Salam " + companyId);
            var messages = new List<string>();

            // Depo Ayarları: location tracking on
            Dialogs(messages, dialog =>
            {
                if (!(dialog is WarehouseSettingsForm settings)) return false;
                // the dialog's loop runs a while: its info label keeps the height of its 30-pixel layout item
                var watch = Stopwatch.StartNew();
                // The condition only measures time, so this simply keeps the dialog's message loop
                // running for about one second.
                Pump(() => watch.ElapsedMilliseconds > 1000);
                var info = Field<LabelControl>(settings, "lblLocationInfo");
                // Layout check: the info label must be visible and end above the next toggle; on
                // failure the message gives its bounds.
                Assert.True(info.Visible && info.Bottom <= Field<ToggleSwitch>(settings, "togglePickingOrder").Top, info.Bounds + " runs into the next switch");
                // Location tracking is off for a newly made company, so turning it on is a real
                // change.
                Assert.False(Field<ToggleSwitch>(settings, "toggleLocationTracking").IsOn);
                Field<ToggleSwitch>(settings, "toggleLocationTracking").IsOn = true;
                Field<SimpleButton>(settings, "btnSave").PerformClick();
                return true;
            }, () => new WarehouseSettingsForm().ShowDialog());
            Assert.Equal(new[] { LanguageManager.T("Form.WarehouseSettings.SaveSuccess") }, messages);
            Assert.Equal(true, db.Scalar($"SELECT [LocationTrackingEnabled] FROM [Bravatix_CompanySettings] WHERE [CompanyId] = {companyId}"));
            // Saving also updates the settings held on MainForm, with no reload call needed.
            Assert.True(MainForm.ActiveCompanySettings.LocationTrackingEnabled);

            // a production entry onto the shelf
            using (var list = OpenList(new StokFisListForm(StockVoucherType.UretimdenGiris)))
            {
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is StokFisProcessForm slip)) return false;
                    SelectWarehouse(Field<ComboBoxEdit>(slip, "cmbDepo"), main);
                    var grid = Field<GridView>(slip, "gridView");
                    // With tracking on, each slip line is given a location in the LocationId
                    // column.
                    AddLine(grid, sucuk.Code, 7m);
                    GridInput.Pick(grid, 0, "LocationId", "R" + companyId);  // the shelf picked in the line's location list
                    AddLine(grid, salam.Code, 2m);
                    GridInput.Pick(grid, 1, "LocationId", "R" + companyId);
                    // Onayla saves and approves in one step, which is what moves the quantities
                    // onto the shelf.
                    Field<SimpleButton>(slip, "btnOnayla").PerformClick();
                    return true;
                }, () => Click(list, "btnNew"));
                Pump(() => MainView(list).RowCount == 1);
            }
            // Read straight from the location stock table, before it is compared with the report.
            Assert.Equal(7m, Convert.ToDecimal(db.Scalar($"SELECT [Quantity] FROM [Bravatix_WarehouseLocationStocks] WHERE [ProductId] = {sucuk.ID} AND [WarehouseLocationId] = {shelf}")));

            Assert.Equal(new[] { $"SC{companyId}@R{companyId}=7", $"SL{companyId}@R{companyId}=2" }, LocationStockReportRows(companyId, messages));
        }

        /// <summary>Depo Raporları › Lokasyon Stok Raporu run; its rows of the company's products as code@location=stock.</summary>
        private static string[] LocationStockReportRows(int companyId, List<string> messages)
        {
            // Runs the location stock report through its private ExecuteReport, inside Dialogs. It
            // keeps only rows whose product code ends in the company id and formats them as
            // code@path=stock with a whole-number total. Results are sorted ordinally, so SC comes
            // before SL.
            using (var report = new WelroRex.Forms.Reports.LocationStockBalanceForm())
            {
                report.Show();
                Application.DoEvents();
                Dialogs(messages, dialog => false, () => Invoke(report, "ExecuteReport"));
                var view = (GridView)Field<GridControl>(report, "_gridControl").MainView;
                return Enumerable.Range(0, view.RowCount).Select(h => (WelroRex.Forms.Reports.LocationStockRow)view.GetRow(h))
                    .Where(r => r.ProductCode.EndsWith(companyId.ToString()))
                    .Select(r => r.ProductCode + "@" + r.LocationPath + "=" + r.TotalStock.ToString("0"))
                    .OrderBy(x => x, StringComparer.Ordinal).ToArray();
            }
        }

        [Fact]
        public void StockAlertsAndTurnoverShowAProductBelowItsMinimum()
        {
            int companyId = SignIn();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            var sucuk = AddProduct(companyId, "SC" + companyId, "Sucuk " + companyId);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // A minimum of 10 against a stock of 3 puts the product below its minimum.
                ctx.products.Find(sucuk.ID).MinimumStock = 10m;
                ctx.SaveChanges();
            }
            // The service saves a count surplus of 3 into the main warehouse, without any screen.
            new StockVoucherService(db.ConnectionString).SaveVoucher(
                new StockVoucher { SlipType = StockVoucherType.SayimFazlasi, CompanyId = companyId, VoucherNo = "SKF-T-" + companyId, VoucherDate = DateTime.Today, WarehouseId = main },
                new List<StockVoucherLineDto> { new StockVoucherLineDto { LineNo = 1, ProductId = sucuk.ID, Quantity = 3m } }, true, null);
            var messages = new List<string>();

            StockAlertRow alert = null;
            // The alert list loads its rows after it is shown, so the handler waits for this
            // product's row, keeps it and closes the form, which ends ShowDialog.
            Dialogs(messages, dialog =>
            {
                if (!(dialog is StockAlertListForm alerts)) return false;
                var view = (GridView)Field<GridControl>(alerts, "_gridControl").MainView;
                Pump(() => Rows<StockAlertRow>(view).Any(r => r.ProductId == sucuk.ID));
                alert = Rows<StockAlertRow>(view).Single(r => r.ProductId == sucuk.ID);
                alerts.Close();
                return true;
            }, () => new StockAlertListForm().ShowDialog());
            Assert.Equal(3m, alert.CurrentStock);
            // The level and the status text are checked together: a product at 3 against a minimum
            // of 10 is expected to show as critical.
            Assert.Equal(2, alert.AlertLevel);
            Assert.Equal(LanguageManager.T("StockAlert.StatusCritical"), alert.StatusText);

            StockTurnoverRow turnover = null;
            Dialogs(messages, dialog =>
            {
                if (!(dialog is StockTurnoverForm form)) return false;
                var view = (GridView)Field<GridControl>(form, "_gridControl").MainView;
                Pump(() => Rows<StockTurnoverRow>(view).Any(r => r.ProductId == sucuk.ID));
                turnover = Rows<StockTurnoverRow>(view).Single(r => r.ProductId == sucuk.ID);
                form.Close();
                return true;
            }, () => new StockTurnoverForm().ShowDialog());
            Assert.Equal(3m, turnover.CurrentStock);
            // No sales have been entered, so annual sales are 0.
            Assert.Equal(0m, turnover.AnnualSalesQty);
            // Neither form raised a message box.
            Assert.Empty(messages);

            // a purchase return of 1 takes it out of the stock
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // A purchase return invoice is written straight to the tables. Its single line of
                // 1 sucuk must come off the stock the reports compute.
                var iade = new Invoice { InvoiceNumber = "AI-" + companyId, InvoiceDate = DateTime.Today, InvoiceType = InvoiceType.AlisIade, WarehouseId = main, CompanyId = companyId, Status = true, CreateDate = DateTime.Now };
                ctx.invoices.Add(iade);
                ctx.SaveChanges();
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = iade.ID, LineNr = 1, ItemType = 1, ProductId = sucuk.ID, Quantity = 1m, UnitPrice = 10m, VatRate = 20 });
                ctx.SaveChanges();
            }
            Dialogs(messages, dialog =>
            {
                if (!(dialog is StockAlertListForm alerts)) return false;
                var view = (GridView)Field<GridControl>(alerts, "_gridControl").MainView;
                Pump(() => Rows<StockAlertRow>(view).Any(r => r.ProductId == sucuk.ID));
                alert = Rows<StockAlertRow>(view).Single(r => r.ProductId == sucuk.ID);
                alerts.Close();
                return true;
            }, () => new StockAlertListForm().ShowDialog());
            // 3 in stock minus the 1 returned gives 2.
            Assert.Equal(2m, alert.CurrentStock);
            Dialogs(messages, dialog =>
            {
                if (!(dialog is StockTurnoverForm form)) return false;
                var view = (GridView)Field<GridControl>(form, "_gridControl").MainView;
                Pump(() => Rows<StockTurnoverRow>(view).Any(r => r.ProductId == sucuk.ID));
                turnover = Rows<StockTurnoverRow>(view).Single(r => r.ProductId == sucuk.ID);
                form.Close();
                return true;
            }, () => new StockTurnoverForm().ShowDialog());
            Assert.Equal(2m, turnover.CurrentStock);
            using (var report = new WelroRex.Forms.Reports.StokDurumRaporForm())
            {
                report.Show();
                Application.DoEvents();
                Dialogs(messages, dialog => false, () => typeof(WelroRex.Forms.Reports.StokDurumRaporForm).GetMethod("ExecuteReport", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(report, null));
                var view = (GridView)Field<GridControl>(report, "_gridControl").MainView;
                // The stock report shows the same 2 for the product; Single also shows there is
                // only one row for its code.
                Assert.Equal(2m, Enumerable.Range(0, view.RowCount).Where(h => (string)view.GetRowCellValue(h, "ProductCode") == sucuk.Code).Select(h => (decimal)view.GetRowCellValue(h, "CurrentStock")).Single());
            }
        }

        internal static IEnumerable<T> Rows<T>(GridView view)
        {
            // ToList takes a snapshot of the rows at this moment; OfType drops any row that is
            // null or of another type.
            return Enumerable.Range(0, view.RowCount).Select(h => view.GetRow(h)).OfType<T>().ToList();
        }

        private void Slip(StockVoucherType type, int warehouseId, int? targetId, List<string> messages, params (string Code, decimal Qty)[] lines)
        {
            // Opens the list of the given slip type, enters one new slip (with a target warehouse
            // only when targetId is given) and approves it.
            using (var list = OpenList(new StokFisListForm(type)))
            {
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is StokFisProcessForm slip)) return false;
                    SelectWarehouse(Field<ComboBoxEdit>(slip, "cmbDepo"), warehouseId);
                    if (targetId.HasValue) SelectWarehouse(Field<ComboBoxEdit>(slip, "cmbHedefDepo"), targetId.Value);
                    foreach (var line in lines) AddLine(slip, line.Code, line.Qty);
                    Field<SimpleButton>(slip, "btnOnayla").PerformClick();
                    return true;
                }, () => Click(list, "btnNew"));
                var view = MainView(list);
                // The company has no earlier slip of this type, so the approved slip must be the
                // list's only row.
                Pump(() => view.RowCount == 1);
                Assert.Equal(1, view.RowCount);
            }
        }

        private List<(string, decimal)> StockByWarehouse(Product product)
        {
            // StokDepoForm is shown for the product, and its grid's DataTable is read row by row
            // in the order it holds them.
            using (var form = new StokDepoForm(product.ID, product.Name))
            {
                form.Show();
                Application.DoEvents();
                var table = (DataTable)Field<GridControl>(form, "_grid").DataSource;
                // The casts require DepoAdi to be a string and StokMiktar a decimal in that table.
                return table.Rows.Cast<DataRow>().Select(r => ((string)r["DepoAdi"], (decimal)r["StokMiktar"])).ToList();
            }
        }

        private static void AddLine(StokFisProcessForm slip, string code, decimal quantity)
        {
            // Stock slips keep their amount in the Quantity column.
            AddLine(Field<GridView>(slip, "gridView"), code, quantity);
        }

        internal static void SelectWarehouse(ComboBoxEdit combo, int warehouseId)
        {
            string name;
            // MainForm.ConnectionString must already be set (SignIn does this) before a warehouse
            // is chosen.
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                name = ctx.warehouses.Find(warehouseId).Name;
            }
            // Chooses the first combo item whose text equals the warehouse name. First throws when
            // the name is not in the list, which happens if the combo has not loaded that
            // warehouse.
            combo.SelectedIndex = Enumerable.Range(0, combo.Properties.Items.Count).First(i => (string)combo.Properties.Items[i] == name);
        }

        private static void StringAssert(string actual, string prefix)
        {
            // The helper takes the actual value first, the reverse of Assert.StartsWith's order.
            Assert.StartsWith(prefix, actual);
        }

        private int SignIn()
        {
            // Seeding from a new Guid's hash keeps instances made at the same moment from drawing
            // the same value. Next's upper bound is exclusive, so the id lies between 100000 and
            // 999998. No company row is created for it.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            MainForm.ConnectionString = db.ConnectionString;
            // The session and connection string are static on MainForm, so every form the test
            // opens afterwards works for this company.
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Depo Şirketi");
            return companyId;
        }

        /// <summary>Signs in to a company that stands in the company table (its settings row refers to it).</summary>
        private int SignInToANewCompany()
        {
            int companyId;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // The company code is DP plus the first 8 hex digits of a new Guid, so it differs
                // on every run.
                var company = new Company { Code = "DP" + Guid.NewGuid().ToString("N").Substring(0, 8), Name = "Depo Şirketi", IsActive = true, CreateDate = DateTime.Now };
                ctx.companies.Add(company);
                ctx.SaveChanges();
                companyId = company.ID;
            }
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Depo Şirketi");
            return companyId;
        }

        private int AddWarehouse(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Saved as active, so the screens' warehouse lists include it.
                var warehouse = new Warehouse { Code = code, Name = name, CompanyId = companyId, IsActive = true };
                ctx.warehouses.Add(warehouse);
                ctx.SaveChanges();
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
                // The entity is returned with its generated ID, and the tests use its ID, Code and
                // Name.
                return product;
            }
        }

        /// <summary>Shows a list screen as the menu does and waits until it has loaded and set its columns.</summary>
        internal static T OpenList<T>(T form) where T : BaseListForm
        {
            // Shown modelessly so the test goes on running, and centred as the menu opens it.
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            // The list counts as loaded once its columns exist and all have captions. If that does
            // not happen within Pump's 20 seconds, the test's later assertions fail instead.
            Pump(() => view.Columns.Count > 0 && view.Columns.All(c => c.Caption != null));
            Application.DoEvents();
            return form;
        }

        internal static GridView MainView(BaseListForm form)
        {
            // The private field is read from BaseListForm itself, which declares it, so no walk up
            // the type chain is needed.
            return (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        internal static T Get<T>(Control parent, string name) where T : Control
        {
            // Searches the whole control tree by Name and takes the first match. A wrong type T
            // fails with an invalid cast.
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return (T)found[0];
        }

        internal static T Field<T>(object owner, string name)
        {
            // Walks the base types, because GetField does not return private fields declared on a
            // base class. The first field with the name wins, and a nullable T such as int? takes
            // a boxed int or null.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new InvalidOperationException(name + " not found");
        }

        internal static void Click(Control parent, string name)
        {
            // PerformClick runs the click handler straight away. A modal form opened by it blocks
            // here until closed, which is why such clicks are wrapped in Dialogs.
            Get<SimpleButton>(parent, name).PerformClick();
        }

        internal static void Pump(Func<bool> done)
        {
            // Checks the condition, then pumps messages and sleeps 10 ms, for at most 20 seconds.
            // On timeout it returns without throwing.
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // One more DoEvents so that events queued by the last change are handled before the
            // caller reads the controls.
            Application.DoEvents();
        }

        /// <summary>
        /// Runs an action; the program's message boxes it opens are answered OK / Yes and their texts recorded, other
        /// dialogs go to the handler, and one the handler does not take is cancelled. A failure inside the handler
        /// closes its dialog and is thrown once the action returns.
        /// </summary>
        internal static void Dialogs(List<string> messages, Func<Form, bool> handle, Action action)
        {
            // Only the first failure is kept; later ones inside the same action are dropped.
            Exception failure = null;
            // Runs for every dialog shown while the action runs, including message boxes opened
            // from inside the handler's own clicks, since those arrive while the handler is still
            // running.
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box.Message);
                    // An OK-only box is answered OK; every other box is answered Yes, which
                    // confirms deletes.
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                if (dialog is XtraMessageBox.MessageBoxForm plain)
                {
                    messages.Add(plain.Message);
                    // A DevExpress message box is answered Yes when it has a Yes button, otherwise
                    // OK. Setting DialogResult closes a modal form.
                    bool yesNo = AllControls(plain).OfType<SimpleButton>().Any(b => b.DialogResult == DialogResult.Yes);
                    plain.DialogResult = yesNo ? DialogResult.Yes : DialogResult.OK;
                    return;
                }
                try
                {
                    // a dialog its handler took and left open (its save refused) is cancelled, not waited for
                    if (!handle(dialog) || (!dialog.IsDisposed && dialog.Visible && dialog.DialogResult == DialogResult.None)) dialog.DialogResult = DialogResult.Cancel;
                }
                catch (Exception ex)
                {
                    // The dialog is cancelled as well, so the blocked ShowDialog returns and the
                    // action can finish before the failure is thrown.
                    failure = failure ?? ex;
                    dialog.DialogResult = DialogResult.Cancel;
                }
            };
            // Subscribed only for the length of the action, and removed in finally so that a later
            // dialog cannot reach this messages list or handler.
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                XtraForm.DialogShown -= handler;
            }
            // ExceptionDispatchInfo rethrows the first failure with its original stack trace,
            // after the action has returned.
            if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }

        internal static IEnumerable<Control> AllControls(Control parent)
        {
            // Depth-first, each control before its children; Dialogs uses this to look for a Yes
            // button anywhere inside a message box.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var child in AllControls(c)) yield return child;
            }
        }
    }
}

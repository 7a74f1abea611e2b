/*
 * Drives WelroRex forms end to end against the fresh database shared through the FreshMachine
 * fixture. Each test signs a session in, seeds rows through SuiteDbContext or the order services,
 * opens a form, and clicks its buttons or calls its private handlers. It then checks the form's
 * grid or labels and queries the database directly. Messages shown during an action are gathered
 * into a list by Dialogs, whose handler can also fill a modal form before it closes. All tests
 * write to one database, so seeded codes are built from the company id or a distinct barcode to
 * keep rows apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms;
using WelroRex.Forms.Accounting;
using WelroRex.Forms.Base;
using WelroRex.Forms.Reports;
using WelroRex.Forms.Security;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;
using Xunit;
using static WelroRex.Tests.Warehouse2Tests;

namespace WelroRex.Tests
{
    /// <summary>
    /// Slips found by a new user on a fresh database (first-run wizard's company and administrator): the
    /// seeded till in a POS cash sale, numbering rules added in Numaratör Ayarları, quantities entered in started
    /// picking and put-away orders, the user's roles on opening user management, the journal entry list's filter
    /// panel, the updater in the build output, the POS keypad under the Turkish culture, cheques in the account
    /// statement, the administrator's report definition buttons.
    /// </summary>
    public class SlipsTests : IClassFixture<FreshMachine>
    {
        /// <summary>
        /// The shared fixture that owns the database; xUnit passes the same instance to every test
        /// in this class.
        /// </summary>
        private readonly FreshMachine machine;

        public SlipsTests(FreshMachine machine)
        {
            this.machine = machine;
            // Runs before every test because xUnit builds a new instance per test; the assertions
            // compare against Turkish texts and LanguageManager.T results, which depend on this
            // language.
            LanguageManager.Initialize("tr");
        }

        /// <summary>
        /// Shortcut to the fixture's database, used for seeding contexts and for the scalar checks.
        /// </summary>
        private CompanyDatabase Db => machine.Database;

        [Fact]
        public void PosCashSaleOnAFreshDatabaseBooksTheCashInTheSeededTill()
        {
            // The administrator's company is used because the till under test is the one seeded by
            // the first-run wizard for that company.
            int companyId = SignInAdmin();
            // Seeds a product priced 10 with barcode, base unit and unit link so the scan below
            // resolves it.
            AddProduct(companyId, "8690000030001", 10m);
            var messages = new List<string>();
            using (var pos = OpenPos())
            {
                Scan(pos, "8690000030001");
                Field<SimpleButton>(pos, "btnCompleteSale").PerformClick();
                Field<SimpleButton>(pos, "btnPayCash").PerformClick();
                Field<SimpleButton>(pos, "btnExactAmount").PerformClick();
                // Only the confirming click goes through Dialogs, so the completion message lands
                // in messages; the handler returns false because no dialog needs filling.
                Dialogs(messages, d => false, () => Field<SimpleButton>(pos, "btnConfirmCash").PerformClick());
            }
            Assert.Contains(messages, m => m.Contains("Satış tamamlandı"));
            // The cash movement must be booked to the till named "Merkez Kasa" in this company,
            // not to some other till.
            Assert.Equal("Merkez Kasa", Db.Scalar($"SELECT k.[KasaName] FROM [Bravatix_CashBoxMovements] m JOIN [Bravatix_CashBoxes] k ON k.[ID] = m.[KasaId] WHERE k.[CompanyId] = {companyId}"));
            using (var slips = OpenList(new KasaFisListForm()))
            {
                var view = MainView(slips);
                // Waits for the slip list to load rows before reading the first one.
                Pump(() => view.RowCount > 0);
                // Price 10 plus 20 % VAT gives the 12 booked on the cash slip.
                Assert.Equal(12m, (decimal)view.GetRowCellValue(0, "Amount"));
            }
        }

        [Fact]
        public void NumberingRuleAddedForQuotesNumbersTheNextQuote()
        {
            SignIn();
            var messages = new List<string>();
            // The numbering form is modal, so it is filled inside the handler while ShowDialog
            // blocks; form.Close ends ShowDialog.
            Dialogs(messages, dialog =>
            {
                if (!(dialog is NumaratorAyarForm form)) return false;
                Field<SimpleButton>(form, "_btnNew").PerformClick();
                var view = Field<GridView>(form, "_view");
                // The second pick in the same cell replaces the first, so the saved rule belongs
                // to the quote key.
                GridInput.Pick(view, 0, "DocumentKey", "CASH_SLIP - Kasa");   // the key cell's list offers the cash slips' key
                GridInput.Pick(view, 0, "DocumentKey", "QUOTE - Teklif");
                // With four digits for the sequence, the first quote is expected as TK0001.
                GridInput.Type(view, 0, "Template", "TK{SEQ:4}");
                Field<SimpleButton>(form, "_btnSave").PerformClick();
                form.Close();
                return true;
            }, () => new NumaratorAyarForm().ShowDialog());
            // Exactly one message, the save notice, is allowed; any validation message would make
            // this fail.
            Assert.Equal(new[] { LanguageManager.T("Common.Saved") }, messages);

            using (var quote = new QuoteProcessForm())
            {
                quote.Show();
                Assert.Equal("TK0001", Sales2Tests.WaitForNumber(quote, "txtQuoteNumber"));
            }
        }

        [Fact]
        public void StartedPickingAndPutAwayOrdersTakeTheQuantitiesTypedAndComplete()
        {
            int companyId = SignIn();
            // The ids are copied out so the services and SQL below can use them after the context
            // is disposed.
            int warehouseId, shelfId, productId;
            using (var ctx = new SuiteDbContext(Db.ConnectionString))
            {
                var warehouse = ctx.warehouses.Add(new Warehouse { Code = "D" + companyId, Name = "Depo " + companyId, CompanyId = companyId, IsActive = true });
                var product = ctx.products.Add(new Product { Code = "SC" + companyId, Name = "Sucuk " + companyId, Status = true, CompanyId = companyId });
                // This first save assigns warehouse.ID, which the shelf row needs.
                ctx.SaveChanges();
                // The shelf is the location where put-away stock must land and where the query at
                // the end looks.
                var shelf = ctx.warehouseLocations.Add(new WarehouseLocation { CompanyId = companyId, WarehouseId = warehouse.ID, Code = "R1", Name = "R1", FullPath = "R1", LocationType = WarehouseLocationType.Raf, IsActive = true, CreatedDate = DateTime.Now });
                ctx.SaveChanges();
                (warehouseId, shelfId, productId) = (warehouse.ID, shelf.ID, product.ID);
            }
            // Put-away order for 10 units, suggested onto the shelf; it reaches the list in its
            // initial status.
            new PutAwayOrderService(Db.ConnectionString).SaveOrder(
                new PutAwayOrder { OrderNo = "YE-" + companyId, OrderDate = DateTime.Today, WarehouseId = warehouseId, CompanyId = companyId },
                new List<PutAwayOrderLineDto> { new PutAwayOrderLineDto { LineNo = 1, ProductId = productId, Quantity = 10m, SuggestedLocationId = shelfId } });
            // Picking order requesting 5 units; the test later picks only 4, so the booked
            // quantity shows what was typed, not what was requested.
            new PickingOrderService(Db.ConnectionString).SaveOrder(
                new PickingOrder { OrderNo = "TP-" + companyId, OrderDate = DateTime.Today, WarehouseId = warehouseId, CompanyId = companyId },
                new List<PickingOrderLineDto> { new PickingOrderLineDto { LineNo = 1, ProductId = productId, RequestedQty = 5m } });

            var messages = new List<string>();
            // Runs one order through its list: start it, open it with Edit, type the quantity into
            // the first line and save, then complete it and wait for the completed status.
            void Process<T>(BaseListForm list, string start, string complete, string field, string quantity) where T : Form
            {
                var view = MainView(list);
                // The start button is found by its localized text among the list's priority
                // toolbar controls.
                Dialogs(messages, d => false, () => ToolbarButton(list, start).PerformClick());
                // The handler only acts on the order form of type T; other dialogs fall through
                // with false.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is T order)) return false;
                    GridInput.Type((GridView)Field<GridControl>(order, "gridControl").MainView, 0, field, quantity);
                    Field<SimpleButton>(order, "btnKaydet").PerformClick();
                    return true;
                }, () => Click(list, "btnEdit"));
                // Completing must succeed with the saved quantity; a missing quantity would show
                // one of the messages ruled out below.
                Dialogs(messages, d => false, () => ToolbarButton(list, complete).PerformClick());
                // Pump waits until the first row shows the completed text; the assertion after it
                // gives a plain failure if that never happens.
                Pump(() => LanguageManager.T("Common.Completed").Equals(view.GetRowCellValue(0, "StatusText")));
                Assert.Equal(LanguageManager.T("Common.Completed"), view.GetRowCellValue(0, "StatusText"));
            }
            using (var list = OpenList(new PutAwayOrderListForm()))
            {
                // Placing all 10 units on the shelf.
                Process<PutAwayOrderProcessForm>(list, "Form.PutAwayOrder.StartPutAway", "Form.PutAwayOrder.Complete", "PlacedQty", "10");
            }
            using (var list = OpenList(new PickingOrderListForm()))
            {
                // Picking 4 of the 5 requested.
                Process<PickingOrderProcessForm>(list, "Form.PickingOrder.StartPicking", "Form.PickingOrder.Complete", "PickedQty", "4");
            }
            // These messages would mean the typed quantities were not seen when completing.
            Assert.DoesNotContain(LanguageManager.T("Form.PutAwayOrder.NoPlacedItems"), messages);
            Assert.DoesNotContain(LanguageManager.T("Form.PickingOrder.NoPickedItems"), messages);
            // The put-away booked the 10 placed units as stock on the shelf.
            Assert.Equal(10m, Convert.ToDecimal(Db.Scalar($"SELECT [Quantity] FROM [Bravatix_WarehouseLocationStocks] WHERE [ProductId] = {productId} AND [WarehouseLocationId] = {shelfId}")));
            // The picking produced a stock voucher line for the 4 picked units in this company.
            Assert.Equal(4m, Convert.ToDecimal(Db.Scalar($"SELECT l.[Quantity] FROM [Bravatix_StockVoucherLines] l JOIN [Bravatix_StockVouchers] v ON v.[ID] = l.[VoucherId] WHERE v.[CompanyId] = {companyId}")));
        }

        [Fact]
        public void UserManagementOpensWithTheSelectedUsersRolesTickedAndKeepsThemOnSave()
        {
            SignInAdmin();
            var messages = new List<string>();
            using (var form = new UserManagementForm { StartPosition = FormStartPosition.CenterScreen })
            {
                form.Show();
                // Lets the form finish loading so the role list is filled for the selected user.
                Application.DoEvents();
                var roles = Field<CheckedListBoxControl>(form, "clbUserRoles");
                // The administrator selected on opening must have the Admin role ticked; Single
                // also fails if the role appears twice.
                Assert.Equal(CheckState.Checked, roles.Items.Cast<CheckedListBoxItem>().Single(i => i.Description == "Admin").CheckState);
                Dialogs(messages, d => false, () => Field<SimpleButton>(form, "btnSaveUserRoles").PerformClick());
            }
            Assert.Equal(new[] { LanguageManager.T("Form.UserManagement.UserRolesSaved") }, messages);
            // After saving, the administrator has exactly one role row, so saving neither cleared
            // nor duplicated it.
            Assert.Equal(1, Db.Scalar($"SELECT COUNT(*) FROM [Bravatix_UserRoles] ur JOIN [Bravatix_Users] u ON u.[ID] = ur.[UserID] WHERE u.[Username] = N'{FreshMachine.Admin}'"));
        }

        [Fact]
        public void JournalEntryListShowsItsRowsBelowTheFilterPanel()
        {
            int companyId = SignIn();
            using (var ctx = new SuiteDbContext(Db.ConnectionString))
            {
                // Three entries dated today, so a default date filter of today still lets them
                // through.
                for (int i = 1; i <= 3; i++)
                    ctx.journalEntries.Add(new JournalEntry { EntryNumber = "YF-" + i, EntryDate = DateTime.Today, Description = "Fiş " + i, CompanyId = companyId, Status = true, CreateDate = DateTime.Now });
                ctx.SaveChanges();
            }
            using (var list = OpenList(new JournalEntryListForm()))
            {
                var view = MainView(list);
                // Waits for all three rows to load before measuring the layout.
                Pump(() => view.RowCount == 3);
                var grid = Field<GridControl>(list, "mainGridControl");
                // The filter panel is taken as the parent of the start-date editor.
                var filters = Field<DateEdit>(list, "deStartDate").Parent;
                Assert.Equal(3, view.RowCount);
                // The grid must start at or below the panel's bottom edge; the bounds are printed
                // when it does not.
                Assert.True(grid.Top >= filters.Bottom, $"the filter panel ({filters.Bounds}) covers the grid ({grid.Bounds})");
                // All three rows must actually be displayed, not just present in the view.
                Assert.Equal(3, grid.Table.DisplayedRowCount(false));
            }
        }

        [Fact]
        public void BuildPutsTheUpdaterBesideTheProgram()
        {
            // tests/WelroRex.Tests/bin/Debug -> 001_WelroRex/bin/Debug, where WelroRex.exe is built
            string output = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SlipsTests).Assembly.Location), "..", "..", "..", "..", "001_WelroRex", "bin", "Debug"));
            // The output folder is passed as the failure message so a wrong path is easy to see.
            Assert.True(File.Exists(Path.Combine(output, "WelroRex.exe")), output);
            Assert.True(File.Exists(Path.Combine(output, "WelroRex.Updater.exe")));
            Assert.True(File.Exists(Path.Combine(output, "WelroRex.Updater.exe.config")));
        }

        [Fact]
        public void PosKeypadUnderTheTurkishCultureSellsTwelveAndAHalf()
        {
            // as `LANG=tr_TR.UTF-8 mono WelroRex.exe` runs the program (README)
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            // Under tr-TR the decimal separator is a comma and the total label is formatted with
            // "TL".
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("tr-TR");
            // The try/finally restores the thread's cultures even if an assertion fails, so later
            // tests on this thread keep their culture.
            try
            {
                int companyId = SignIn();
                AddProduct(companyId, "8690000030002", 10m);
                using (var pos = OpenPos())
                {
                    var cart = Field<GridView>(pos, "gridViewCart");
                    Scan(pos, "8690000030002");
                    // The keypad dialog is read from its button grid; C clears the field, then 1,
                    // 2, comma and 5 give "12,5", which tr-TR reads as 12.5, and OK confirms.
                    Dialogs(new List<string>(), d =>
                    {
                        var keys = d.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<SimpleButton>().ToList();
                        // Single throws if a key label is missing or appears twice on the keypad.
                        foreach (var key in new[] { "C", "1", "2", ",", "5", "OK" }) keys.Single(b => b.Text == key).PerformClick();
                        return true;
                    }, () => Invoke(pos, "GridViewCart_RowCellClick", cart,
                        new RowCellClickEventArgs(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0), 0, cart.Columns["Quantity"], 1m)));
                    Assert.Equal(12.5m, (decimal)cart.GetRowCellValue(0, "Quantity"));
                    // 12,5 x 10 = 125, VAT 20 % = 25
                    Assert.Equal("150,00 TL", Field<LabelControl>(pos, "lblGrandTotal").Text);
                }
            }
            finally
            {
                // Restores both cultures saved at the start.
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void AccountStatementCountsACustomersChequeAsReceivedAndAFirmsAsGiven()
        {
            int companyId = SignIn();
            int firmId;
            using (var ctx = new SuiteDbContext(Db.ConnectionString))
            {
                var firm = ctx.firms.Add(new Firm { Code = "CK" + companyId, Definition = "Çek Ticaret " + companyId, Status = true, CompanyId = companyId });
                ctx.SaveChanges();
                firmId = firm.ID;
            }
            var messages = new List<string>();
            using (var list = OpenList(new ChequeListForm()))
            {
                // One customer cheque of 300 and one firm cheque of 120, both for the same firm.
                foreach (var (number, type, amount) in new[] { ("CK-1", "Müşteri Çeki", 300m), ("CK-2", "Firma Çeki", 120m) })
                {
                    Dialogs(messages, dialog =>
                    {
                        if (!(dialog is ChequeProcessForm card)) return false;
                        Get<TextEdit>(card, "txtChequeNumber").Text = number;
                        var types = Get<ComboBoxEdit>(card, "cmbChequeType");
                        // The type is chosen by its display text, so the test does not depend on
                        // the order of the combo's items.
                        types.SelectedIndex = Enumerable.Range(0, types.Properties.Items.Count).First(i => types.Properties.Items[i].ToString() == type);
                        // The firm is set through the lookup's id directly rather than through its
                        // search popup.
                        Get<FirmLookupButtonEdit>(card, "firmLookup").SelectedId = firmId;
                        Get<SpinEdit>(card, "spinAmount").Value = amount;
                        Click(card, "btnSave");
                        return true;
                    }, () => Click(list, "btnNew"));
                }
            }
            using (var wizard = new ReportWizardForm("CariEkstre") { StartPosition = FormStartPosition.CenterScreen })
            {
                wizard.Show();
                Application.DoEvents();
                // The statement's firm filter editor is keyed by FirmId; setting its value limits
                // the report to the seeded firm.
                Field<Dictionary<string, BaseEdit>>(wizard, "_filterEditors")["FirmId"].EditValue = firmId;
                // Generate is found by its localized text among all the wizard's buttons.
                Dialogs(messages, d => false, () => AllControls(wizard).OfType<SimpleButton>().First(b => b.Text == LanguageManager.T("Report.Generate")).PerformClick());
                // Rows are keyed by document number; a duplicate number would make ToDictionary
                // throw.
                var rows = ((DataTable)Field<GridControl>(wizard, "_gridControl").DataSource).Rows.Cast<DataRow>().ToDictionary(r => (string)r["DocumentNo"]);
                // The customer's cheque counts as received, on the credit side.
                Assert.Equal(300m, Convert.ToDecimal(rows["CK-1"]["Credit"]));
                // The firm's cheque counts as given, on the debit side.
                Assert.Equal(120m, Convert.ToDecimal(rows["CK-2"]["Debit"]));
            }
        }

        [Fact]
        public void AdministratorCreatesAReportDefinitionFromNew()
        {
            int companyId = SignInAdmin();
            var messages = new List<string>();
            try
            {
                // The main window is shown until it opens an MDI child, then disposed, before the
                // definition list is opened on its own.
                using (var main = new MainForm())
                {
                    main.Show();
                    Pump(() => main.MdiChildren.Length > 0);
                }
                using (var list = OpenList(new ReportDefinitionListForm()))
                {
                    // The administrator must see New, Edit and Delete on the definition list.
                    Assert.True(Get<SimpleButton>(list, "btnNew").Visible);
                    Assert.True(Get<SimpleButton>(list, "btnEdit").Visible);
                    Assert.True(Get<SimpleButton>(list, "btnDelete").Visible);
                    Dialogs(messages, dialog =>
                    {
                        if (!(dialog is ReportDefinitionProcessForm card)) return false;
                        Field<TextEdit>(card, "txtName").Text = "Firma Listesi";
                        Field<TextEdit>(card, "txtMenuKey").Text = "FirmaListesi30";
                        Field<MemoEdit>(card, "memoSqlQuery").Text = "SELECT Code, Definition FROM Bravatix_Firms WHERE 1=1";
                        Click(card, "btnSave");
                        return true;
                    }, () => Click(list, "btnNew"));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the next test starts without this profile.
                MainWindowTests.ForgetProfile();
            }
            // Exactly one definition with the new menu key was saved.
            Assert.Equal(1, Db.Scalar("SELECT COUNT(*) FROM [Bravatix_ReportDefinitions] WHERE [MenuKey] = N'FirmaListesi30'"));
        }

        // ---- helpers ----

        /// <summary>The first-run wizard's administrator, signed in to its company.</summary>
        private int SignInAdmin()
        {
            // Looks the wizard's company up by the fixture's company code.
            int companyId = Convert.ToInt32(Db.Scalar("SELECT [ID] FROM [Bravatix_Companies] WHERE [Code] = N'" + FreshMachine.CompanyCode + "'"));
            // Forms read the connection through this static, so it must be set before any form
            // opens.
            MainForm.ConnectionString = Db.ConnectionString;
            // The session carries the user, display name, company id and company name that the
            // forms work under.
            MainForm.SetAuthenticatedSession(FreshMachine.Admin, "Sistem Yöneticisi", companyId, FreshMachine.CompanyName);
            return companyId;
        }

        /// <summary>A user signed in to a company of its own.</summary>
        private int SignIn() => WelroRexGroupTests.SignIn(Db.ConnectionString);

        private void AddProduct(int companyId, string barcode, decimal price)
        {
            using (var ctx = new SuiteDbContext(Db.ConnectionString))
            {
                // The ADET unit is reused when it exists, since every test shares one database.
                var unit = ctx.units.FirstOrDefault(u => u.Code == "ADET") ?? ctx.units.Add(new Unit { Code = "ADET", Name = "Adet", IsActive = true });
                var product = ctx.products.Add(new Product { Code = "P-" + barcode, Name = "Kalem " + barcode, Price = price, Status = true, CompanyId = companyId });
                // This save assigns product.ID, which the unit link and the barcode need.
                ctx.SaveChanges();
                // The barcode points at the same unit as the base unit link so scanning resolves
                // to this product and unit.
                ctx.productUnits.Add(new ProductUnit { ProductId = product.ID, UnitId = unit.ID, IsBaseUnit = true });
                ctx.productBarcodes.Add(new ProductBarcode { ProductId = product.ID, UnitId = unit.ID, Barcode = barcode });
                ctx.SaveChanges();
            }
        }

        /// <summary>The POS window as the menu opens it (a top-level window), after its load.</summary>
        private static POSCashierForm OpenPos()
        {
            // Opened as a normal top-level window rather than maximized.
            var pos = new POSCashierForm { WindowState = FormWindowState.Normal };
            pos.Show();
            // A bound cart grid means the form's load has finished.
            Pump(() => Field<GridControl>(pos, "gridCart").DataSource != null);
            return pos;
        }

        private static void Scan(POSCashierForm pos, string barcode)
        {
            Field<TextEdit>(pos, "txtBarcode").Text = barcode;
            // Calls the private KeyDown handler with Enter, as a barcode reader ends its input.
            Invoke(pos, "TxtBarcode_KeyDown", Field<TextEdit>(pos, "txtBarcode"), new KeyEventArgs(Keys.Enter));
        }

        /// <summary>Types into a cell of the grid's table as a user does: its editor gets the text, the edit is committed.</summary>
        private static SimpleButton ToolbarButton(Form list, string textKey)
        {
            // Finds the list's priority toolbar button whose text is the localized text for the
            // key; Single throws if none or several match.
            return Field<List<Control>>(list, "PriorityToolbarControls").OfType<SimpleButton>().Single(b => b.Text == LanguageManager.T(textKey));
        }
    }
}

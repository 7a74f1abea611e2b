/*
 * Drives the dialogs opened from the product card and its neighbouring screens through their real
 * controls, then checks the result in the grids, in the recorded messages and in the company
 * database. Each test first calls SignIn, whose random company id also tags the codes and names
 * the test creates, so its queries in the shared database match only its own rows. Products and
 * other rows are written directly through SuiteDbContext before a form is opened, and OpenCard
 * then loads the saved product by its ID. Dialogs and WithDialogs take a handler that is given
 * each dialog shown while an action runs. Dialogs records and answers every KasMessageForm itself,
 * and each handler here returns false for forms it does not deal with.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;
using static WelroRex.Tests.ProductsTests;

namespace WelroRex.Tests
{
    /// <summary>
    /// The dialogs the material card (ProductProcessForm, as MalListForm opens it) and the other screens of the
    /// "Ürün & Hizmet" group open: attribute definitions and their options, serial numbers, user-defined info, the
    /// product's units and conversions, the product search of the stock vouchers and the service movement report.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class Products2Tests
    {
        /// <summary>
        /// Fixture shared by the "CompanyDatabase" collection; xUnit runs the tests of one
        /// collection one at a time, so the static session that SignIn sets on MainForm is not
        /// replaced by another test of that collection mid-run.
        /// </summary>
        private readonly CompanyDatabase db;

        public Products2Tests(CompanyDatabase db)
        {
            this.db = db;
            // xUnit builds a new instance for each test, so the language is set again before every
            // test; expected texts come from LanguageManager.T in this language, and some
            // assertions compare literal strings that assume it.
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void AttributeWithTwoOptionsIsDefinedChangedAndDeletedFromTheCard()
        {
            int companyId = SignIn();
            // Carries the company id, so the raw SQL counts below see only this test's attribute.
            string name = "Renk " + companyId;
            using (var card = OpenCard(AddProduct(companyId, "OZL-1", "Özellikli Ürün", ProductTrackingType.None), "xtraTabPageAttributes"))
            {
                var messages = new List<KasMessageForm>();
                // Each opening of ProductAttributeOptionsForm dequeues the next edit; an opening
                // while the queue is empty would throw, so the queue also checks when the options
                // dialog may appear.
                var optionEdits = new Queue<Action<GridView>>();
                // Set inside the handler and asserted afterwards, proving the management dialog
                // was actually shown.
                bool managed = false;
                Dialogs(messages, dialog =>
                {
                    if (dialog is ProductAttributeOptionsForm options)
                    {
                        optionEdits.Dequeue()(Field<GridView>(options, "gridView"));
                        Click(options, "btnSave");
                        return true;
                    }
                    if (!(dialog is ProductAttributeManagementForm manage)) return false;
                    managed = true;
                    var attrs = Field<GridView>(manage, "gridViewAttrs");
                    Click(manage, "btnAdd");
                    // btnAdd appends a row, so the last row is taken as the new attribute.
                    int row = attrs.RowCount - 1;
                    attrs.FocusedRowHandle = row;
                    attrs.SetRowCellValue(row, "DataType", AttributeDataType.List);

                    // a list attribute without a name: its options are refused and nothing is saved
                    Click(manage, "btnOptions");
                    // Exactly one message, and since the queue is still empty the options dialog
                    // cannot have opened.
                    Assert.Equal(LanguageManager.T("Form.ProductAttr.SaveFirst"), Assert.Single(messages).Message);
                    // The unnamed list attribute was not written even though the options button
                    // was pressed.
                    Assert.Equal(0, db.Scalar("SELECT COUNT(*) FROM [Bravatix_ProductAttributes] WHERE [Name] = N'" + name + "'"));

                    // Once named, the options button leads to saved options that ActiveOptions
                    // finds by joining them to an attribute with this name.
                    attrs.SetRowCellValue(row, "Name", name);
                    optionEdits.Enqueue(view =>
                    {
                        Assert.Equal(0, view.RowCount);
                        // Two Add clicks create rows 0 and 1, filled in that order, so
                        // ActiveOptions sorted by SortOrder returns Kırmızı before Mavi.
                        Click(view.GridControl.FindForm(), "btnAdd");
                        Click(view.GridControl.FindForm(), "btnAdd");
                        view.SetRowCellValue(0, "Value", "Kırmızı");
                        view.SetRowCellValue(1, "Value", "Mavi");
                    });
                    Click(manage, "btnOptions");
                    Assert.Equal(new[] { "Kırmızı", "Mavi" }, ActiveOptions(name));

                    // The second opening shows the two saved options; row 0 is renamed and row 1
                    // deleted.
                    optionEdits.Enqueue(view =>
                    {
                        Assert.Equal(new object[] { "Kırmızı", "Mavi" }, new[] { view.GetRowCellValue(0, "Value"), view.GetRowCellValue(1, "Value") });
                        view.SetRowCellValue(0, "Value", "Bordo");
                        view.FocusedRowHandle = 1;
                        Click(view.GridControl.FindForm(), "btnDelete");
                    });
                    // The attribute row is found again by name, so the test does not depend on its
                    // row index staying the same.
                    attrs.FocusedRowHandle = attrs.LocateByValue("Name", name);
                    Click(manage, "btnOptions");
                    // ActiveOptions reads only IsActive options, so a deleted option left behind
                    // as an inactive row does not show here.
                    Assert.Equal(new[] { "Bordo" }, ActiveOptions(name));
                    // Both queued edits were used: the options dialog opened exactly twice after
                    // naming.
                    Assert.Empty(optionEdits);

                    // Cleared so the Single below sees only the delete confirmation.
                    messages.Clear();
                    attrs.FocusedRowHandle = attrs.LocateByValue("Name", name);
                    Click(manage, "btnDelete");
                    // The confirmation offers more than OK, so Dialogs answers Yes and the delete
                    // goes ahead.
                    Assert.Equal(LanguageManager.T("Form.ProductAttr.ConfirmDelete"), Assert.Single(messages).Message);
                    Assert.True(attrs.LocateByValue("Name", name) < 0);
                    Click(manage, "btnClose");
                    return true;
                }, () => Click(card, "btnManageAttributes"));
                Assert.True(managed, "ProductAttributeManagementForm did not open");
                // The row is gone from the grid but still in the table with IsActive false.
                Assert.Equal(false, db.Scalar("SELECT [IsActive] FROM [Bravatix_ProductAttributes] WHERE [Name] = N'" + name + "'"));
            }
        }

        [Fact]
        public void SerialNumbersEnteredOnTheCardAreSavedInStock()
        {
            int companyId = SignIn();
            // Serial tracking is what makes the serial tab visible, as asserted below.
            int productId = AddProduct(companyId, "SRI-1", "Seri Takipli Ürün", ProductTrackingType.Serial);
            int warehouseId;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Code and name include the company id, so the warehouse name checked in the grid
                // belongs to this test.
                var w = new Warehouse { Code = "SD" + companyId, Name = "Seri Depo " + companyId, CompanyId = companyId, IsActive = true };
                ctx.warehouses.Add(w);
                ctx.SaveChanges();
                warehouseId = w.ID;
            }

            using (var card = OpenCard(productId, "xtraTabPageSerialLot"))
            {
                Assert.True(Field<DevExpress.XtraTab.XtraTabPage>(card, "xtraTabPageSerialLot").PageVisible);
                var messages = new List<KasMessageForm>();
                // Four attempts: an empty number, the same number twice and a second number; each
                // refused attempt yields one message.
                foreach (var serial in new[] { "", "SN-" + companyId + "-1", "SN-" + companyId + "-1", "SN-" + companyId + "-2" })
                {
                    Dialogs(messages, dialog =>
                    {
                        if (!(dialog is SerialLotEntryForm entry)) return false;
                        Find<TextEdit>(entry, "txtNumber").Text = serial;
                        Find<LookUpEdit>(entry, "lookUpWarehouse").EditValue = warehouseId;
                        Click(entry, "btnSave");
                        // A refused save leaves the form open without an OK result, so Cancel
                        // closes it before the next attempt opens a new one.
                        if (entry.DialogResult != DialogResult.OK) Click(entry, "btnCancel");
                        return true;
                    }, () => Click(card, "btnAddSerialLot"));
                }
                // Only the empty number and the repeated number are refused, in that order; the
                // first "-1" is saved without a message.
                Assert.Equal(new[] { LanguageManager.T("Form.Product.SerialNumberRequired"), LanguageManager.T("Form.Product.SerialExists") },
                    messages.Select(m => m.Message).ToArray());
                var grid = Field<GridView>(card, "gridViewSerialLot");
                Assert.Equal(2, grid.RowCount);
                Assert.Equal("Seri Depo " + companyId, grid.GetRowCellValue(0, "WarehouseName"));
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Ordered by SerialNumber, so "-1" comes before "-2" in the comparison.
                var serials = ctx.productSerialNumbers.Where(s => s.ProductId == productId).OrderBy(s => s.SerialNumber).ToList();
                Assert.Equal(new[] { "SN-" + companyId + "-1", "SN-" + companyId + "-2" }, serials.Select(s => s.SerialNumber).ToArray());
                Assert.All(serials, s =>
                {
                    Assert.Equal(SerialNumberStatus.InStock, s.Status);
                    Assert.Equal(warehouseId, s.WarehouseId);
                    Assert.Equal(companyId, s.CompanyId);
                    // "tester" is the user name SignIn puts into the session.
                    Assert.Equal("tester", s.CreatedBy);
                });
            }
        }

        [Fact]
        public void UserDefinedInfoIsAddedSelectedAndSavedWithTheCard()
        {
            int companyId = SignIn();
            int productId = AddProduct(companyId, "UDI-1", "Bilgili Ürün", ProductTrackingType.None);
            // Carries the company id, so the Single lookups below find only this run's info row.
            string code = "MENSEI" + companyId;
            using (var card = OpenCard(productId, "xtraTabPageUdi"))
            {
                var udi = Field<GridView>(card, "gridViewUdi");
                var messages = new List<KasMessageForm>();
                bool selected = false;
                // The Code cell button opens UdiSelectForm, whose btnAddNew opens UdiAddForm while
                // the select form is still open; this one handler serves both.
                Dialogs(messages, dialog =>
                {
                    if (dialog is UdiAddForm add)
                    {
                        // TextEdits in AllControls order: the first takes the code, the second the
                        // description.
                        var edits = AllControls(add).OfType<TextEdit>().ToList();
                        ClickText(add, "Kaydet");
                        // Saving with empty fields brings one message and leaves the form open for
                        // the real entry.
                        Assert.Equal("Kod alanı boş olamaz.", Assert.Single(messages).Message);
                        edits[0].Text = code;
                        edits[1].Text = "Menşei Ülke";
                        ClickText(add, "Kaydet");
                        return true;
                    }
                    if (!(dialog is UdiSelectForm select)) return false;
                    Field<SimpleButton>(select, "btnAddNew").PerformClick();
                    var view = Field<GridView>(select, "gridView");
                    // After adding, the select form's focused row is the new entry, which btnOk
                    // then chooses.
                    Assert.Equal(code, view.GetRowCellValue(view.FocusedRowHandle, "Code"));
                    Field<SimpleButton>(select, "btnOk").PerformClick();
                    selected = true;
                    return true;
                }, () => GridInput.ClickButton(udi, GridControl.NewItemRowHandle, "Code"));
                Assert.True(selected, "UdiSelectForm did not open");
                Assert.Equal("Menşei Ülke", udi.GetRowCellValue(0, "Description"));

                messages.Clear();
                // The handler claims no form, so only messages are expected; editing an existing
                // product gives the update message.
                Dialogs(messages, d => false, () => Click(card, "btnSave"));
                Assert.Equal(LanguageManager.T("BaseProcess.UpdateSuccess"), Assert.Single(messages).Message);
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var info = ctx.userDefinedInfos.Single(u => u.Code == code);
                // The info row and the product's assignment row both carry EntityType 2, and the
                // assignment points at the info just created.
                Assert.Equal(2, info.EntityType);
                var assigned = ctx.userDefinedInfoAssignments.Single(a => a.EntityType == 2 && a.EntityId == productId);
                Assert.Equal(info.Id, assigned.UserDefinedInfoId);
            }
        }

        [Fact]
        public void UnitManagementOfTheCardSavesAConversionBothWays()
        {
            int companyId = SignIn();
            // IDs of the ADET and KOLI units already present in the database.
            int adet = UnitId("ADET"), koli = UnitId("KOLI");

            var messages = new List<KasMessageForm>();
            // A card without an ID refuses unit management with a single SaveFirstRequired
            // message.
            using (var fresh = new ProductProcessForm())
            {
                fresh.Show();
                Pump(() => fresh.IsHandleCreated);
                Field<DevExpress.XtraTab.XtraTabControl>(fresh, "xtraTabControl1").SelectedTabPage = Field<DevExpress.XtraTab.XtraTabPage>(fresh, "xtraTabPageUnits");
                Dialogs(messages, d => false, () => Click(fresh, "btnManageUnits"));
                Assert.Equal(LanguageManager.T("Validation.SaveFirstRequired"), Assert.Single(messages).Message);
            }

            int productId = AddProduct(companyId, "BRM-1", "Koli Ürünü", ProductTrackingType.None);
            messages.Clear();
            using (var card = OpenCard(productId, "xtraTabPageUnits"))
            {
                bool opened = false;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is ProductUnitManagementForm units)) return false;
                    opened = true;
                    // the units picked in the empty row's unit cell, the base unit's box ticked; a conversion typed in
                    var unitView = Field<GridView>(units, "gridViewUnits");
                    // Picking a unit in the new-item row adds it; Space then toggles IsBaseUnit on
                    // the focused row, the Adet row just added.
                    GridInput.Pick(unitView, GridControl.NewItemRowHandle, "UnitId", "Adet");
                    unitView.FocusedColumn = unitView.Columns["IsBaseUnit"];
                    GridInput.Press(unitView.GridControl.Table, Keys.Space);
                    GridInput.Pick(unitView, GridControl.NewItemRowHandle, "UnitId", "Koli");
                    var conversions = Field<GridView>(units, "gridViewConversions");
                    // Picking FromUnitId in the new-item row creates conversion row 0, whose other
                    // cells are then filled.
                    GridInput.Pick(conversions, GridControl.NewItemRowHandle, "FromUnitId", "Koli");
                    GridInput.Pick(conversions, 0, "ToUnitId", "Adet");
                    GridInput.Type(conversions, 0, "ConversionRate", "20");
                    GridInput.Type(conversions, 0, "Description", "1 Koli = 20 Adet");
                    Click(units, "btnSave");
                    return true;
                }, () => Click(card, "btnManageUnits"));
                Assert.True(opened, "ProductUnitManagementForm did not open");
                Assert.Equal(LanguageManager.T("Form.Product.UnitsSaved"), Assert.Single(messages).Message);
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                Assert.Equal(adet, ctx.productUnits.Single(u => u.ProductId == productId && u.IsBaseUnit).UnitId);
                Assert.Equal(new[] { adet, koli }.OrderBy(u => u), ctx.productUnits.Where(u => u.ProductId == productId).Select(u => u.UnitId).OrderBy(u => u).ToArray());
                var rates = ctx.productUnitConversions.Where(c => c.ProductId == productId).ToList();
                // Saving stores the typed conversion and its reverse: Koli→Adet 20 and Adet→Koli
                // 1/20 = 0.05, rounded to 4 places so the check does not depend on the stored
                // scale.
                Assert.Equal(20m, rates.Single(c => c.FromUnitId == koli && c.ToUnitId == adet).ConversionRate);
                Assert.Equal(0.05m, Math.Round(rates.Single(c => c.FromUnitId == adet && c.ToUnitId == koli).ConversionRate, 4));
            }

            // opened again and saved unchanged: the loaded reverse row is not saved as a conversion of its own
            int shown = -1;
            using (var card = OpenCard(productId, "xtraTabPageUnits"))
            {
                Dialogs(new List<KasMessageForm>(), dialog =>
                {
                    if (!(dialog is ProductUnitManagementForm units)) return false;
                    // Row count of the conversions grid at opening: 1 means only one of the two
                    // stored rows is listed.
                    shown = Field<GridView>(units, "gridViewConversions").RowCount;
                    Click(units, "btnSave");
                    return true;
                }, () => Click(card, "btnManageUnits"));
            }
            Assert.Equal(1, shown);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
                Assert.Equal(2, ctx.productUnitConversions.Count(c => c.ProductId == productId));
        }

        [Fact]
        public void ProductSearchOfAStockVoucherFindsTheProductByNameAndCode()
        {
            int companyId = SignIn();
            // Code and name include the company id, so only this run's product can match the
            // searches.
            string code = "ARA-" + companyId;
            int productId = AddProduct(companyId, code, "Aranan Somun " + companyId, ProductTrackingType.None);
            using (var voucher = new StokFisProcessForm(StockVoucherType.UretimdenGiris))
            {
                voucher.Show();
                var lines = Field<GridView>(voucher, "gridView");
                // Waits until the line grid has columns before its cell button is clicked.
                Pump(() => lines.Columns.Count > 0);
                var found = new List<int>();
                WithDialogs(dialog =>
                {
                    // The search dialog is recognised by its type name.
                    if (dialog.GetType().Name != "ProductSearchDialog") return false;
                    var search = AllControls(dialog).OfType<TextEdit>().Single();
                    var view = Field<GridView>(dialog, "_view");
                    // Row counts after each text: an unknown text gives 0, the lower-case name 1
                    // (matching ignores case), the code 1, so found ends as {0, 1, 1}.
                    search.Text = "bulunmayan-" + companyId;
                    found.Add(view.RowCount);
                    search.Text = "aranan somun " + companyId;
                    found.Add(view.RowCount);
                    search.Text = code;
                    found.Add(view.RowCount);
                    view.FocusedRowHandle = 0;
                    // Focuses the first result and presses the button whose text is the localized
                    // "Common.Select".
                    AllControls(dialog).OfType<SimpleButton>().Single(b => b.Text == LanguageManager.T("Common.Select")).PerformClick();
                    return true;
                }, () => GridInput.ClickButton(lines, GridControl.NewItemRowHandle, "ProductName"));
                Assert.Equal(new[] { 0, 1, 1 }, found.ToArray());
                // The chosen product fills row 0 of the voucher with its ID and code.
                Assert.Equal(productId, lines.GetRowCellValue(0, "ProductId"));
                Assert.Equal(code, lines.GetRowCellValue(0, "ProductCode"));
            }
        }

        [Fact]
        public void ServiceMovementReportShowsTheServiceInvoiceLinesWithTheirTotals()
        {
            int companyId = SignIn();
            int serviceId;
            // the invoices are written through SuiteDbContext
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // The report does not use this Price of 100; its totals come from the invoice
                // lines' own unit prices.
                var service = new Service { Code = "HZM-" + companyId, Name = "Kurulum", Status = true, CompanyId = companyId, Price = 100m };
                var firm = new Firm { Code = "HF-" + companyId, Definition = "Hizmet Alan Ltd", Status = true, CompanyId = companyId };
                ctx.services.Add(service);
                ctx.firms.Add(firm);
                ctx.SaveChanges();
                serviceId = service.ID;
                // The sale has a firm and the later InvoiceDate; the purchase has no firm, so its
                // FirmName is null, and it comes first in the report rows.
                var sale = new Invoice { InvoiceNumber = "HS-1", InvoiceDate = new DateTime(2026, 2, 3), InvoiceType = InvoiceType.Satis, FirmId = firm.ID, CompanyId = companyId, Status = true, CreateDate = DateTime.Now };
                var purchase = new Invoice { InvoiceNumber = "HA-1", InvoiceDate = new DateTime(2026, 2, 1), InvoiceType = InvoiceType.Alis, CompanyId = companyId, Status = true, CreateDate = DateTime.Now };
                ctx.invoices.Add(sale);
                ctx.invoices.Add(purchase);
                // Saved before the lines are added so that sale.ID and purchase.ID are set.
                ctx.SaveChanges();
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = sale.ID, LineNr = 1, ItemType = 2, ServiceId = serviceId, Quantity = 3m, UnitPrice = 120m, VatRate = 20 });
                // An ItemType 1 product line on the sale; it is not in the report, which lists
                // only the two ItemType 2 lines for the service.
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = sale.ID, LineNr = 2, ItemType = 1, ProductId = AddProduct(companyId, "HP-1", "Parça", ProductTrackingType.None), Quantity = 1m, UnitPrice = 9m, VatRate = 20 });
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = purchase.ID, LineNr = 1, ItemType = 2, ServiceId = serviceId, Quantity = 2m, UnitPrice = 80m, VatRate = 20 });
                ctx.SaveChanges();
            }

            using (var list = OpenList(new ServiceListForm()))
            {
                var view = MainView(list);
                // The service row is focused so the menu item reports on this service.
                view.FocusedRowHandle = view.LocateByValue("ID", serviceId);
                var rows = new List<object[]>();
                WithDialogs(dialog =>
                {
                    if (!(dialog is HizmetHareketRaporForm report)) return false;
                    var grid = Field<GridView>(report, "gridViewMovements");
                    // The movement grid is filled after the dialog is shown, so the test waits for
                    // rows.
                    Pump(() => grid.RowCount > 0);
                    for (int h = 0; h < grid.RowCount; h++)
                    {
                        rows.Add(new[] { "DocumentNo", "MovementType", "FirmName", "Quantity", "LineTotal" }.Select(f => grid.GetRowCellValue(h, f)).ToArray());
                    }
                    dialog.Close();
                    return true;
                }, () => Field<ToolStripMenuItem>(list, "_menuItemHizmetHareketleri").PerformClick());
                Assert.Equal(2, rows.Count);
                // LineTotal is Quantity × UnitPrice without the VatRate of 20: 2 × 80 = 160 rather
                // than 192, and 3 × 120 = 360 below.
                Assert.Equal(new object[] { "HA-1", LanguageManager.T("Enum.InvoiceType.Alis"), null, 2m, 160m }, rows[0]);
                Assert.Equal(new object[] { "HS-1", LanguageManager.T("Enum.InvoiceType.Satis"), "Hizmet Alan Ltd", 3m, 360m }, rows[1]);
            }
        }

        // ---- helpers ----

        private int SignIn()
        {
            // Seeded from a new Guid's hash so two Randoms made at the same moment differ;
            // Next(10000, 99999) yields 10000 to 99998.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(10000, 99999);
            // Static on MainForm, so the connection string and session hold for every form opened
            // until the next SignIn.
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Test Şirketi");
            return companyId;
        }

        /// <summary>
        /// MIN takes the lowest ID when a code occurs more than once; the cast needs a matching row
        /// to exist.
        /// </summary>
        private int UnitId(string code) => (int)db.Scalar("SELECT MIN([ID]) FROM [Bravatix_Units] WHERE [Code] = N'" + code + "'");

        private int AddProduct(int companyId, string code, string name, ProductTrackingType tracking)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Each product is saved in its own context; SaveChanges fills p.ID, which is
                // returned.
                var p = new Product { Code = code, Name = name, Status = true, CompanyId = companyId, TrackingType = tracking };
                ctx.products.Add(p);
                ctx.SaveChanges();
                return p.ID;
            }
        }

        private string[] ActiveOptions(string attributeName)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Options are joined to their attribute by name; only active options are returned,
                // sorted by SortOrder.
                return (from o in ctx.productAttributeOptions
                        join a in ctx.productAttributes on o.AttributeId equals a.ID
                        where o.IsActive && a.Name == attributeName
                        orderby o.SortOrder
                        select o.Value).ToArray();
            }
        }

        /// <summary>The card as MalListForm opens a product for editing: <c>new ProductProcessForm { ID = id }</c>.</summary>
        private static ProductProcessForm OpenCard(int id, string tab = null)
        {
            // The ID is set before Show so the card opens that stored product for editing.
            var card = new ProductProcessForm { ID = id };
            card.Show();
            Pump(() => card.IsHandleCreated);
            if (tab != null)
            {
                // Selects the named tab page by its field so the buttons on that page can be
                // clicked.
                Field<DevExpress.XtraTab.XtraTabControl>(card, "xtraTabControl1").SelectedTabPage = Field<DevExpress.XtraTab.XtraTabPage>(card, tab);
            }
            // Lets the window messages queued by showing the form and switching tabs be processed
            // before the caller uses the controls.
            Application.DoEvents();
            return card;
        }

        /// <summary>Clicks the button of <paramref name="form"/> whose text is one of <paramref name="texts"/>.</summary>
        private static void ClickText(Form form, params string[] texts) =>
            AllControls(form).OfType<SimpleButton>().First(b => texts.Contains(b.Text)).PerformClick();

        /// <summary>Answers the program's messages (recorded in <paramref name="messages"/>) and hands other dialogs to <paramref name="handle"/>.</summary>
        private static void Dialogs(List<KasMessageForm> messages, Func<Form, bool> handle, Action action)
        {
            // Each KasMessageForm is added to messages in the order shown and answered OK when it
            // offers only OK, otherwise Yes; any other form goes to handle, whose result is passed
            // back.
            WithDialogs(dialog =>
            {
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box);
                    return box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                }
                return handle(dialog);
            }, action);
        }
    }
}

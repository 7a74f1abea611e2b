/*
 * Drives the product, service, unit, category, variant-template and price-list screens through
 * their own WinForms controls, then checks the grids and the database supplied by the xUnit
 * collection fixture. Each test first signs in as a fresh random company through the static
 * MainForm session, so its rows are told apart from rows other tests left. Data the screens should
 * find is written directly with SuiteDbContext, and results are read back through the grid views
 * and raw SQL. Modal cards and message boxes are answered inside a handler hooked to
 * XtraForm.DialogShown for one action, and Pump spins the message loop until the awaited state is
 * reached.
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
using DevExpress.XtraTreeList;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Forms.PriceList;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// The "Ürün & Hizmet" screens as the menu opens them, on a database prepared by the program's start-up
    /// code: each list shows its rows, New opens the card, the card saves (with its lines), Edit changes it, Delete
    /// removes it or sets it passive, and a card with an empty required field shows the program's warning and saves
    /// nothing. Then the rules the screens rest on: product code numbering, stock effects of the movement report.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class ProductsTests
    {
        /// <summary>
        /// Shared by every test in the CompanyDatabase collection; xUnit runs the tests of one
        /// collection one after another, so the static session set in SignIn is not changed under a
        /// running test.
        /// </summary>
        private readonly CompanyDatabase db;

        public ProductsTests(CompanyDatabase db)
        {
            this.db = db;
            // Turkish is loaded so the LanguageManager.T lookups and the literal Turkish menu and
            // message texts compared below match what the screens show.
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void MaterialCardIsCreatedWithUnitsAndBarcodesChangedAndSetPassive()
        {
            int companyId = SignIn();
            AddProduct(companyId, "ESK-1", "Eski Ürün");
            int adet = UnitId("ADET"), koli = UnitId("KOLI");

            // OpenList returns only after the seeded product has loaded and the first row is
            // focused, so row 0 can be read at once.
            using (var list = OpenList(new MalListForm()))
            {
                var view = MainView(list);
                Assert.Equal("Eski Ürün", view.GetRowCellValue(0, "Name"));

                // Two unit rows and two barcode rows are added; the first unit is made the base
                // unit by pressing Space on its focused check column, as a user ticks it.
                var messages = AnswerCard<ProductProcessForm>(list, "btnNew", card =>
                {
                    Field<TextEdit>(card, "teProductName").Text = "Çelik Vida";
                    var tabs = Field<DevExpress.XtraTab.XtraTabControl>(card, "xtraTabControl1");
                    tabs.SelectedTabPage = Field<DevExpress.XtraTab.XtraTabPage>(card, "xtraTabPageUnits");
                    Field<SimpleButton>(card, "btnAddUnit").PerformClick();
                    Field<SimpleButton>(card, "btnAddUnit").PerformClick();
                    var units = Field<GridView>(card, "gridViewUnits");
                    GridInput.Pick(units, 0, "UnitId", "Adet");              // each unit picked in its cell's list
                    units.FocusedColumn = units.Columns["IsBaseUnit"];
                    GridInput.Press(units.GridControl.Table, Keys.Space);     // the base unit's box ticked
                    GridInput.Pick(units, 1, "UnitId", "Koli");
                    tabs.SelectedTabPage = Field<DevExpress.XtraTab.XtraTabPage>(card, "xtraTabPageBarcodes");
                    Field<SimpleButton>(card, "btnAddBarcode").PerformClick();
                    Field<SimpleButton>(card, "btnAddBarcode").PerformClick();
                    var barcodes = Field<GridView>(card, "gridViewBarcodes");
                    GridInput.Pick(barcodes, 0, "UnitId", "Adet");
                    GridInput.Type(barcodes, 0, "Barcode", "8690000000011");
                    GridInput.Pick(barcodes, 1, "UnitId", "Koli");
                    GridInput.Type(barcodes, 1, "Barcode", "8690000000028");
                });
                // AnswerCard returns only the boxes the save showed, so exactly one box, the
                // success notice, is expected.
                Assert.Equal(LanguageManager.T("BaseProcess.SaveSuccess"), Assert.Single(messages).Message);

                int id;
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    var product = ctx.products.Single(p => p.CompanyId == companyId && p.Name == "Çelik Vida");
                    id = product.ID;
                    // The code was left empty on the card, so a number with the URN- prefix was
                    // generated.
                    Assert.StartsWith("URN-", product.Code);
                    Assert.True(product.Status);
                    // Unit ids are compared as sorted sets, so the stored row order does not
                    // matter.
                    Assert.Equal(new[] { adet, koli }.OrderBy(u => u), ctx.productUnits.Where(u => u.ProductId == id).Select(u => u.UnitId).OrderBy(u => u).ToArray());
                    Assert.Equal(adet, ctx.productUnits.Single(u => u.ProductId == id && u.IsBaseUnit).UnitId);
                    // Barcodes are sorted by their text and the tuples are built in memory after
                    // ToList; each barcode must keep the unit picked beside it.
                    Assert.Equal(new[] { (adet, "8690000000011"), (koli, "8690000000028") },
                        ctx.productBarcodes.Where(b => b.ProductId == id).OrderBy(b => b.Barcode).ToList().Select(b => (b.UnitId, b.Barcode)));
                }
                // Two rows: the product seeded for this company and the new one, which the list
                // shows after the save without being reopened.
                Assert.Equal(2, view.RowCount);
                Assert.Equal("Çelik Vida", view.GetRowCellValue(view.LocateByValue("ID", id), "Name"));
                // The list's Unit column shows the base unit's code, ADET, while the card's lookup
                // below shows the display text Adet.
                Assert.Equal("ADET", view.GetRowCellValue(view.LocateByValue("ID", id), "Unit"));

                // Edit and Delete act on the focused row, so the new product is focused by its id
                // first.
                view.FocusedRowHandle = view.LocateByValue("ID", id);
                AnswerCard<ProductProcessForm>(list, "btnEdit", card =>
                {
                    var units = Field<GridView>(card, "gridViewUnits");
                    // The card loaded both saved units back into its grid.
                    Assert.Equal(new[] { "Adet", "Koli" }, new[] { units.GetRowCellDisplayText(0, "UnitId"), units.GetRowCellDisplayText(1, "UnitId") }.OrderBy(u => u));
                    Field<TextEdit>(card, "teProductName").Text = "Çelik Vida M8";
                });
                Assert.Equal("Çelik Vida M8", view.GetRowCellValue(view.LocateByValue("ID", id), "Name"));

                view.FocusedRowHandle = view.LocateByValue("ID", id);
                var asked = new List<KasMessageForm>();
                // Delete shows two boxes, each answered Yes or OK, and ends with the product
                // passive: Status is false in grid and table, and its two unit rows stay.
                WithMessages(asked, () => Click(list, "btnDelete"));
                Assert.Equal(2, asked.Count);
                Assert.Equal(false, view.GetRowCellValue(view.LocateByValue("ID", id), "Status"));
                Assert.Equal(false, db.Scalar("SELECT [Status] FROM [Bravatix_Products] WHERE [ID] = " + id));
                Assert.Equal(2, db.Scalar("SELECT COUNT(*) FROM [Bravatix_ProductUnits] WHERE [ProductId] = " + id));
            }
        }

        [Fact]
        public void MaterialCardSaveKeepsAPassiveVariantGroup()
        {
            int companyId = SignIn();
            int id = AddProduct(companyId, "VRY-1", "Varyantlı Ürün");
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // One active and one passive variant group are written directly; the edit and save
                // below must leave both rows, the passive one included.
                ctx.productVariantGroups.Add(new ProductVariantGroup { ProductId = id, Name = "Beden", IsActive = true, CreatedDate = DateTime.Now });
                ctx.productVariantGroups.Add(new ProductVariantGroup { ProductId = id, Name = "Renk", IsActive = false, CreatedDate = DateTime.Now });
                ctx.SaveChanges();
            }
            using (var list = OpenList(new MalListForm()))
            {
                var view = MainView(list);
                view.FocusedRowHandle = view.LocateByValue("ID", id);
                AnswerCard<ProductProcessForm>(list, "btnEdit", card => Field<TextEdit>(card, "teProductName").Text = "Varyantlı Ürün 2");
            }
            Assert.Equal(2, db.Scalar("SELECT COUNT(*) FROM [Bravatix_ProductVariantGroups] WHERE [ProductId] = " + id));
        }

        [Fact]
        public void MaterialCardWithoutANameIsRefused()
        {
            int companyId = SignIn();
            // The card is shown on its own, not modally, so no DialogShown handler is needed to
            // reach it; saving with the name left empty triggers the name check.
            using (var card = new ProductProcessForm())
            {
                var messages = new List<KasMessageForm>();
                ShowAndSave(card, messages);
                Assert.Equal(LanguageManager.T("Validation.EnterProductName"), Assert.Single(messages).Message);
                // A refused save leaves the card open.
                Assert.True(card.Visible);
            }
            // The company is fresh from SignIn, so any product row for it would have come from the
            // refused save.
            Assert.Equal(0, db.Scalar("SELECT COUNT(*) FROM [Bravatix_Products] WHERE [CompanyId] = " + companyId));
        }

        [Fact]
        public void ProductCodesCountUpWhenLeftEmpty()
        {
            int companyId = SignIn();
            var codes = new List<string>();
            // Two cards are saved in turn with the code left empty; card.ID holds the saved row's
            // key afterwards.
            foreach (var name in new[] { "Birinci", "İkinci" })
            {
                using (var card = new ProductProcessForm())
                {
                    card.Show();
                    Pump(() => card.IsHandleCreated);
                    Field<TextEdit>(card, "teProductName").Text = name;
                    // Any box the save shows is answered and discarded.
                    WithMessages(new List<KasMessageForm>(), () => Click(card, "btnSave"));
                    codes.Add((string)db.Scalar("SELECT [Code] FROM [Bravatix_Products] WHERE [ID] = " + card.ID));
                }
            }
            // Substring(4) drops the URN- prefix, e.g. URN-000041 gives 41, so the second card
            // must get 42.
            int first = int.Parse(codes[0].Substring(4)), second = int.Parse(codes[1].Substring(4));
            Assert.Equal(first + 1, second);
            Assert.All(codes, c => Assert.Matches("^URN-[0-9]{6}$", c));
        }

        [Fact]
        public void StockPerWarehouseAndMovementReportFollowTheVouchersAndInvoices()
        {
            int companyId = SignIn();
            int productId = AddProduct(companyId, "STK-1", "Stoklu Ürün");
            int main, shop;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var w1 = new Warehouse { Code = "MD" + companyId, Name = "Merkez Depo " + companyId, CompanyId = companyId, IsActive = true };
                var w2 = new Warehouse { Code = "MG" + companyId, Name = "Mağaza " + companyId, CompanyId = companyId, IsActive = true };
                ctx.warehouses.Add(w1);
                ctx.warehouses.Add(w2);
                ctx.SaveChanges();
                main = w1.ID;
                shop = w2.ID;
                // Movements: UretimdenGiris of 10 into main, DepoAktarim of 4 from main to shop,
                // FireFisi of 1 out of shop, then a Satis invoice of 2 from main; main ends at 10
                // - 4 - 2 = 4, shop at 4 - 1 = 3.
                AddVoucher(ctx, companyId, StockVoucherType.UretimdenGiris, main, null, productId, 10m, new DateTime(2026, 1, 5));
                AddVoucher(ctx, companyId, StockVoucherType.DepoAktarim, main, shop, productId, 4m, new DateTime(2026, 1, 6));
                AddVoucher(ctx, companyId, StockVoucherType.FireFisi, shop, null, productId, 1m, new DateTime(2026, 1, 7));
                var invoice = new Invoice { InvoiceNumber = "SF-1", InvoiceDate = new DateTime(2026, 1, 8), InvoiceType = InvoiceType.Satis, WarehouseId = main, CompanyId = companyId, Status = true, CreateDate = DateTime.Now };
                ctx.invoices.Add(invoice);
                // The invoice is saved first so its generated ID exists before the detail line
                // points at it.
                ctx.SaveChanges();
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = invoice.ID, LineNr = 1, ItemType = 1, ProductId = productId, Quantity = 2m, UnitPrice = 50m, VatRate = 20 });
                ctx.SaveChanges();
            }

            using (var list = OpenList(new MalListForm()))
            {
                var view = MainView(list);
                view.FocusedRowHandle = view.LocateByValue("ID", productId);
                // TotalStock sums every warehouse: 4 + 3 = 7.
                Assert.Equal(7m, view.GetRowCellValue(view.FocusedRowHandle, "TotalStock"));

                var perWarehouse = new Dictionary<string, decimal>();
                // The stock-by-warehouse dialog opened from the row's context menu is read inside
                // the DialogShown handler before it is closed; any other dialog is cancelled.
                WithDialogs(dialog =>
                {
                    if (!(dialog is StokDepoForm)) return false;
                    var grid = (GridView)((GridControl)AllControls(dialog).OfType<GridControl>().First()).MainView;
                    Pump(() => grid.RowCount > 0);
                    // Rows are keyed by warehouse name, which carries the company id so it stays
                    // unique across tests.
                    for (int h = 0; h < grid.RowCount; h++) perWarehouse[(string)grid.GetRowCellValue(h, "DepoAdi")] = (decimal)grid.GetRowCellValue(h, "StokMiktar");
                    dialog.Close();
                    return true;
                }, () => MenuItem(list, "Depo Durumunu Göster").PerformClick());
                Assert.Equal(4m, perWarehouse["Merkez Depo " + companyId]);
                Assert.Equal(3m, perWarehouse["Mağaza " + companyId]);

                var changes = new List<decimal>();
                decimal lastRunning = -1;
                // The report has one row per document; the transfer's change is 0 since 4 leaves
                // main and 4 enters shop, and the running stock goes 10, 10, 9, 7.
                WithDialogs(dialog =>
                {
                    if (!(dialog is StokHareketRaporForm)) return false;
                    var grid = (GridView)AllControls(dialog).OfType<GridControl>().First().MainView;
                    Pump(() => grid.RowCount > 0);
                    for (int h = 0; h < grid.RowCount; h++) changes.Add((decimal)grid.GetRowCellValue(h, "StockChange"));
                    lastRunning = (decimal)grid.GetRowCellValue(grid.RowCount - 1, "RunningStock");
                    dialog.Close();
                    return true;
                }, () => ((ToolStripMenuItem)MenuItem(list, LanguageManager.T("Form.StokHareket.ReportTitle")).DropDownItems[0]).PerformClick());
                Assert.Equal(new[] { 10m, 0m, -1m, -2m }, changes.ToArray());
                Assert.Equal(7m, lastRunning);
            }
        }

        [Fact]
        public void ServiceCardIsCreatedChangedAndRefusedWithoutACode()
        {
            int companyId = SignIn();
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // A service is seeded so the list has a row to wait for; the new one makes two.
                ctx.services.Add(new Service { Code = "HZ-0", Name = "Mevcut Hizmet", Status = true, CompanyId = companyId });
                ctx.SaveChanges();
            }

            using (var list = OpenList(new ServiceListForm()))
            {
                var view = MainView(list);
                AnswerCard<ServiceProcessForm>(list, "btnNew", card =>
                {
                    var messages = new List<KasMessageForm>();
                    // Saving the empty card first must be refused with only the code warning.
                    WithMessages(messages, () => Click(card, "btnSave"));
                    Assert.Equal(LanguageManager.T("Form.Service.CodeRequired"), Assert.Single(messages).Message);
                    // The exact-type filter leaves out TextEdit subclasses such as the SpinEdit
                    // and LookUpEdit set below; the first two plain editors are used as code and
                    // name in control order.
                    var edits = AllControls(card).OfType<TextEdit>().Where(t => t.GetType() == typeof(TextEdit)).ToList();
                    edits[0].Text = "HZ-1";
                    edits[1].Text = "Montaj Hizmeti";
                    AllControls(card).OfType<SpinEdit>().Single().Value = 250m;
                    // The unit lookup is given the id of the ADET unit.
                    AllControls(card).OfType<LookUpEdit>().Single().EditValue = UnitId("ADET");
                });
                Assert.Equal(2, view.RowCount);
                var saved = (decimal?)db.Scalar("SELECT [Price] FROM [Bravatix_Services] WHERE [Code] = N'HZ-1' AND [CompanyId] = " + companyId);
                Assert.Equal(250m, saved);
                // The list shows the unit's display name, Adet, not its code.
                Assert.Equal("Adet", view.GetRowCellValue(view.LocateByValue("Code", "HZ-1"), "UnitName"));

                view.FocusedRowHandle = view.LocateByValue("Code", "HZ-1");
                AnswerCard<ServiceProcessForm>(list, "btnEdit", card => AllControls(card).OfType<SpinEdit>().Single().Value = 300m);
                Assert.Equal(300m, (decimal?)db.Scalar("SELECT [Price] FROM [Bravatix_Services] WHERE [Code] = N'HZ-1' AND [CompanyId] = " + companyId));
            }
        }

        [Fact]
        public void UnitListCreatesChangesAndSetsUnitsPassive()
        {
            int companyId = SignIn();
            using (var list = OpenList(new UnitListForm()))
            {
                var view = MainView(list);
                // Units are looked up without a company filter, so the new code carries the
                // company id to stay unique, and the row count is compared with its starting
                // value.
                int before = view.RowCount;
                Assert.True(view.LocateByValue("Code", "ADET") >= 0);

                AnswerCard<UnitProcessForm>(list, "btnNew", card =>
                {
                    var messages = new List<KasMessageForm>();
                    WithMessages(messages, () => Click(card, "btnSave"));
                    Assert.Equal(LanguageManager.T("Form.Unit.CodeRequired"), Assert.Single(messages).Message);
                    Find<TextEdit>(card, "txtCode").Text = "PLT" + companyId;
                    Find<TextEdit>(card, "txtName").Text = "Palet";
                });
                Assert.Equal(before + 1, view.RowCount);
                int handle = view.LocateByValue("Code", "PLT" + companyId);
                Assert.Equal("Palet", view.GetRowCellValue(handle, "Name"));

                view.FocusedRowHandle = handle;
                AnswerCard<UnitProcessForm>(list, "btnEdit", card => Find<TextEdit>(card, "txtName").Text = "Euro Palet");
                Assert.Equal("Euro Palet", view.GetRowCellValue(view.LocateByValue("Code", "PLT" + companyId), "Name"));

                view.FocusedRowHandle = view.LocateByValue("Code", "PLT" + companyId);
                WithMessages(new List<KasMessageForm>(), () => Click(list, "btnDelete"));
                // The deleted unit's row remains with IsActive false.
                Assert.Equal(false, db.Scalar("SELECT [IsActive] FROM [Bravatix_Units] WHERE [Code] = N'PLT" + companyId + "'"));
            }
        }

        [Fact]
        public void CategoryTreeTakesRootAndChildCategoriesAndDeletesALeaf()
        {
            int companyId = SignIn();
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                ctx.categories.Add(new Category { Name = "Mevcut", CompanyId = companyId, Status = true });
                ctx.SaveChanges();
            }

            // CategoryListForm is not opened through OpenList; it is shown directly and waited on
            // until its tree has nodes.
            using (var list = new CategoryListForm())
            {
                list.Show();
                var tree = AllControls(list).OfType<TreeList>().Single();
                Pump(() => tree.AllNodesCount > 0);

                AnswerCard<CategoryProcessForm>(list, "btnNew", card =>
                {
                    var messages = new List<KasMessageForm>();
                    WithMessages(messages, () => Click(card, "btnSave"));
                    Assert.Equal(LanguageManager.T("Form.Category.NameRequired"), Assert.Single(messages).Message);
                    Find<TextEdit>(card, "txtName").Text = "Hırdavat";
                });
                // The new root's key is read from the table to focus its node, which the new-child
                // button then uses as parent.
                int rootId = (int)db.Scalar("SELECT [ID] FROM [Bravatix_Categories] WHERE [Name] = N'Hırdavat' AND [CompanyId] = " + companyId);
                tree.FocusedNode = tree.FindNodeByKeyID(rootId);

                var newChild = AllControls(list).OfType<SimpleButton>().Single(b => b.Text == LanguageManager.T("Form.Category.NewChild"));
                // AnswerCard is given the button itself here, since it is found by its localized
                // caption and not by name.
                AnswerCard<CategoryProcessForm>(list, newChild, card => Find<TextEdit>(card, "txtName").Text = "Vidalar");
                var root = tree.FindNodeByKeyID(rootId);
                // The root now has exactly one child node, the one just saved.
                Assert.Equal("Vidalar", Assert.Single(root.Nodes).GetValue("Name"));

                tree.FocusedNode = root;
                int childId = (int)db.Scalar("SELECT [ID] FROM [Bravatix_Categories] WHERE [ParentId] = " + rootId);
                AnswerCard<CategoryProcessForm>(list, "btnEdit", card =>
                {
                    // its own sub-category is not offered as its parent
                    Assert.Null(Find<LookUpEdit>(card, "lookUpParent").Properties.GetDataSourceRowByKeyValue(childId));
                    Find<TextEdit>(card, "txtName").Text = "Hırdavat ve Bağlantı";
                });
                Assert.Equal("Hırdavat ve Bağlantı", db.Scalar("SELECT [Name] FROM [Bravatix_Categories] WHERE [ID] = " + rootId));

                tree.FocusedNode = tree.FindNodeByKeyID(rootId);
                var refused = new List<KasMessageForm>();
                // A category that still has children is refused with one box and stays.
                WithMessages(refused, () => Click(list, "btnDelete"));
                Assert.Equal(LanguageManager.T("Form.Category.HasChildren"), Assert.Single(refused).Message);

                // The child is the root's only node; deleting it leaves no rows under the root.
                tree.FocusedNode = tree.FindNodeByKeyID(rootId).Nodes.Single();
                WithMessages(new List<KasMessageForm>(), () => Click(list, "btnDelete"));
                Assert.Equal(0, db.Scalar("SELECT COUNT(*) FROM [Bravatix_Categories] WHERE [ParentId] = " + rootId));
            }
        }

        [Fact]
        public void VariantTemplateIsSavedWithItsGroupsAndDeleted()
        {
            int companyId = SignIn();
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                ctx.variantTemplates.Add(new VariantTemplate { Name = "Eski Şablon", IsActive = true, CompanyId = companyId, CreatedDate = DateTime.Now });
                ctx.SaveChanges();
            }

            using (var list = OpenList(new VariantTemplateListForm()))
            {
                var view = MainView(list);
                AnswerCard<VariantTemplateProcessForm>(list, "btnNew", card =>
                {
                    Find<TextEdit>(card, "txtName").Text = "Tişört " + companyId;
                    var messages = new List<KasMessageForm>();
                    WithMessages(messages, () => Click(card, "btnSave"));
                    // Saving with a name but no groups is refused with the group warning.
                    Assert.Equal(LanguageManager.T("Form.VariantTemplate.GroupRequired"), Assert.Single(messages).Message);
                    var groups = (GridView)Find<GridControl>(card, "gridGroups").MainView;
                    // Each click adds one empty group row, rows 0 and 1, whose cells are then set
                    // directly.
                    Click(card, "btnAddGroup");
                    Click(card, "btnAddGroup");
                    groups.SetRowCellValue(0, "Name", "Renk");
                    groups.SetRowCellValue(0, "ValuesText", "Kırmızı, Mavi");
                    groups.SetRowCellValue(1, "Name", "Beden");
                    groups.SetRowCellValue(1, "ValuesText", "S,M,L");
                });
                int handle = view.LocateByValue("Name", "Tişört " + companyId);
                Assert.Equal(2, view.GetRowCellValue(handle, "GroupCount"));
                int id = (int)view.GetRowCellValue(handle, "ID");
                // Values are split at the commas, with or without a following space: 2 colours
                // plus 3 sizes give 5 value rows.
                Assert.Equal(5, db.Scalar(@"SELECT COUNT(*) FROM [Bravatix_VariantTemplateGroupValues] v
                    JOIN [Bravatix_VariantTemplateGroups] g ON g.ID = v.TemplateGroupId WHERE g.TemplateId = " + id));

                view.FocusedRowHandle = handle;
                WithMessages(new List<KasMessageForm>(), () => Click(list, "btnDelete"));
                // Deleting the template removes its group rows as well.
                Assert.Equal(0, db.Scalar("SELECT COUNT(*) FROM [Bravatix_VariantTemplateGroups] WHERE [TemplateId] = " + id));
                // Passes only when no grid row carries the deleted id.
                Assert.Equal(-1, view.LocateByValue("ID", id) < 0 ? -1 : 0);
            }
        }

        [Fact]
        public void PriceListIsSavedWithTwoLinesChangedAndDeleted()
        {
            int companyId = SignIn();
            int p1 = AddProduct(companyId, "FY-1", "Fiyatlı Ürün 1");
            int p2 = AddProduct(companyId, "FY-2", "Fiyatlı Ürün 2");

            // needRows is false because the fresh company has no price lists, so the list may open
            // empty.
            using (var list = OpenList(new PriceListListForm(), needRows: false))
            {
                var view = MainView(list);
                int before = view.RowCount;
                // The code carries the company id so it cannot clash with a code left by another
                // run.
                string code = "FL" + companyId;
                AnswerCard<PriceListProcessForm>(list, "btnNew", card =>
                {
                    Field<TextEdit>(card, "txtCode").Text = code;
                    Field<TextEdit>(card, "txtName").Text = "Bayi Fiyatları";
                    var messages = new List<KasMessageForm>();
                    WithMessages(messages, () => Click(card, "btnSave"));
                    // The empty-lines refusal is compared with its literal Turkish text.
                    Assert.Equal("En az bir satır eklemelisiniz.", Assert.Single(messages).Message);
                    // each line's code typed into the code cell (Enter opens the picker, closed; the code is found as the
                    // cell is left), then its price and discount typed
                    var lines = Field<GridView>(card, "gridViewLines");
                    foreach (var (item, price, discount) in new[] { ("FY-1", "100", "5"), ("FY-2", "40", "0") })
                    {
                        // Returning false cancels whatever dialog the Enter key opens; the row
                        // focused afterwards is taken as the new line.
                        WithDialogs(dialog => false, () => GridInput.TypeAndPress(lines, GridControl.NewItemRowHandle, "ItemCode", item, Keys.Enter));
                        int row = lines.FocusedRowHandle;
                        GridInput.Type(lines, row, "UnitPrice", price);
                        // The code cell still shows the typed code once the product is found.
                        Assert.Equal(item, lines.GetRowCellDisplayText(row, "ItemCode"));
                        GridInput.Type(lines, row, "DiscountRate", discount);
                    }
                });
                // The list's refresh after the save is awaited, not assumed.
                Pump(() => view.RowCount == before + 1);
                int handle = view.LocateByValue("Code", code);
                Assert.True(handle >= 0);
                int id = Convert.ToInt32(view.GetRowCellValue(handle, "ID"));
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    // Lines are sorted by product id; ProductId is nullable, and each tuple holds
                    // product, price and discount as typed.
                    Assert.Equal(new[] { (p1, 100m, 5m), (p2, 40m, 0m) },
                        ctx.priceListLines.Where(l => l.PriceListId == id).OrderBy(l => l.ProductId).ToList().Select(l => (l.ProductId.Value, l.UnitPrice, l.DiscountRate)));
                }

                view.FocusedRowHandle = handle;
                AnswerCard<PriceListProcessForm>(list, "btnEdit", card =>
                {
                    // The card reloads both saved lines, and saving the renamed list must keep
                    // them.
                    Assert.Equal(2, Field<GridView>(card, "gridViewLines").RowCount);
                    Field<TextEdit>(card, "txtName").Text = "Bayi Fiyatları 2026";
                });
                Assert.Equal("Bayi Fiyatları 2026", db.Scalar("SELECT [Name] FROM [Bravatix_PriceLists] WHERE [ID] = " + id));
                Assert.Equal(2, db.Scalar("SELECT COUNT(*) FROM [Bravatix_PriceListLines] WHERE [PriceListId] = " + id));

                view.FocusedRowHandle = view.LocateByValue("Code", code);
                WithMessages(new List<KasMessageForm>(), () => Click(list, "btnDelete"));
                // The list's refresh after the delete is awaited before the row is looked for.
                Pump(() => view.LocateByValue("Code", code) < 0);
                Assert.True(view.LocateByValue("Code", code) < 0);
            }
        }

        [Fact]
        public void ProductPickerReturnsThePickedProduct()
        {
            int companyId = SignIn();
            AddProduct(companyId, "SEC-1", "Seçilecek Birinci");
            int second = AddProduct(companyId, "SEC-2", "Seçilecek İkinci");
            using (var picker = new ProductListForSelect())
            {
                // ForcedItemType and SearchText are set before ShowDialog so the grid opens
                // filtered to the one matching product.
                picker.ForcedItemType = 1;
                picker.SearchText = "SEC-2";
                int shown = 0;
                WithDialogs(dialog =>
                {
                    var grid = AllControls(dialog).OfType<GridControl>().First();
                    var view = (GridView)grid.MainView;
                    Pump(() => view.RowCount > 0);
                    shown = view.RowCount;
                    view.FocusedRowHandle = view.LocateByValue("ID", second);
                    // Control.OnKeyDown is protected, so Enter is delivered to the grid's inner
                    // control by reflection; the picker takes the focused row as its selection.
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(grid.Table, new object[] { new KeyEventArgs(Keys.Enter) });
                    // Returning true leaves the dialog's result to the picker itself.
                    return true;
                }, () => picker.ShowDialog());
                Assert.Equal(1, shown);
                Assert.Equal(second, picker.SelectedProductId);
            }
        }

        // ---- helpers ----

        private int SignIn()
        {
            // The Random is seeded from a new Guid's hash so each call gets its own seed;
            // Next(10000, 99999) excludes the upper bound, giving 10000 to 99998.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(10000, 99999);
            // Static session state: every form opened afterwards reads this connection string and
            // company.
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Test Şirketi");
            return companyId;
        }

        /// <summary>
        /// MIN takes the lowest id when several units share the code; the code is spliced into the
        /// SQL text, so only fixed codes are passed.
        /// </summary>
        private int UnitId(string code) => (int)db.Scalar("SELECT MIN([ID]) FROM [Bravatix_Units] WHERE [Code] = N'" + code + "'");

        private int AddProduct(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Written straight to the table, so the given code is kept; SaveChanges fills p.ID
                // with the database key that is returned.
                var p = new Product { Code = code, Name = name, Status = true, CompanyId = companyId };
                ctx.products.Add(p);
                ctx.SaveChanges();
                return p.ID;
            }
        }

        private static void AddVoucher(SuiteDbContext ctx, int companyId, StockVoucherType type, int warehouse, int? target, int productId, decimal qty, DateTime date)
        {
            // VoucherNo is the type name, a dash and the day of the month, e.g. FireFisi-7; the
            // header is saved first so v.ID exists for its single line, priced at 10.
            var v = new StockVoucher { SlipType = type, VoucherNo = type + "-" + date.Day, VoucherDate = date, WarehouseId = warehouse, TargetWarehouseId = target, CompanyId = companyId, CreateDate = DateTime.Now };
            ctx.stockVouchers.Add(v);
            ctx.SaveChanges();
            ctx.stockVoucherLines.Add(new StockVoucherLine { VoucherId = v.ID, LineNo = 1, ProductId = productId, Quantity = qty, UnitPrice = 10m });
            ctx.SaveChanges();
        }

        /// <summary>Clicks a list screen's button; the card it opens is filled by <paramref name="fill"/> and saved,
        /// the messages it shows are answered and returned.</summary>
        internal static List<KasMessageForm> AnswerCard<T>(Form list, object button, Action<T> fill) where T : Form
        {
            var messages = new List<KasMessageForm>();
            bool opened = false;
            // Message boxes are recorded and answered OK when that is their only button, otherwise
            // Yes; the first dialog of type T is filled and saved, and later T dialogs and all
            // other dialogs are cancelled.
            WithDialogs(dialog =>
            {
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box);
                    return box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                }
                if (!(dialog is T card) || opened) return false;
                opened = true;
                // Lets the card finish loading before fill touches its controls.
                Application.DoEvents();
                fill(card);
                // A fill that uses WithMessages also feeds this handler, so the boxes raised
                // during fill are dropped and only those from the save are returned.
                messages.Clear();
                Click(card, "btnSave");
                return true;
            }, () =>
            {
                // button is either a SimpleButton found by the caller or the name of a button on
                // the list.
                if (button is SimpleButton b) b.PerformClick();
                else Click(list, (string)button);
            });
            // A card that never appeared fails here, not later as a missing message.
            Assert.True(opened, typeof(T).Name + " did not open");
            // Lets the list process its refresh after the card closes.
            Application.DoEvents();
            return messages;
        }

        private static void ShowAndSave(Form card, List<KasMessageForm> messages)
        {
            // Shown modelessly; Pump waits for the handle so the controls exist before the click.
            card.Show();
            Pump(() => card.IsHandleCreated);
            WithMessages(messages, () => Click(card, "btnSave"));
        }

        internal static T OpenList<T>(T form, bool needRows = true) where T : BaseListForm
        {
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            // Waits until the grid has columns and, when rows are needed, its data has loaded with
            // the first row focused; on timeout Pump returns and the caller's assertions fail.
            Pump(() => view.Columns.Count > 0 && (!needRows || view.RowCount > 0 && view.FocusedRowHandle == 0));
            Application.DoEvents();
            return form;
        }

        internal static GridView MainView(BaseListForm form)
        {
            // mainGridView is a non-public field of BaseListForm, read by reflection.
            return (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static ToolStripMenuItem MenuItem(BaseListForm form, string text)
        {
            // cgi holds the list's context menu; Single throws when no item, or more than one, has
            // exactly that text.
            var menu = (ContextMenuStrip)typeof(BaseListForm).GetField("cgi", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            return menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
        }

        internal static T Field<T>(object owner, string name)
        {
            // Walks up the type chain because Type.GetField does not return private fields
            // declared on a base class; the most derived match is returned.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            // Thrown only when no type in the chain declares the name.
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        internal static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches the whole control tree by Name; when several match, the first found is
            // used.
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return (T)found[0];
        }

        internal static void Click(Control parent, string name) => Find<SimpleButton>(parent, name).PerformClick();

        internal static IEnumerable<Control> AllControls(Control parent)
        {
            // Yields each control before its children, depth first, at any nesting level.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var child in AllControls(c)) yield return child;
            }
        }

        internal static void Pump(Func<bool> done)
        {
            // Polls every 10 ms for up to 20 seconds; a timeout does not throw, so the next
            // assertion reports the failure.
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // One more pass so work queued by the state just reached is processed.
            Application.DoEvents();
        }

        internal static void WithDialogs(Func<Form, bool> handle, Action action)
        {
            // For each dialog shown: when handle returns false, the dialog's DialogResult is set
            // to Cancel, which closes a modal form.
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            // Handlers nest: an inner WithDialogs adds a second handler, and both see each dialog
            // shown while it runs.
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                // Unhooked in finally, even when the action throws, so the handler cannot answer
                // dialogs raised later.
                XtraForm.DialogShown -= handler;
            }
        }

        internal static void WithMessages(List<KasMessageForm> answered, Action action)
        {
            WithDialogs(dialog =>
            {
                // Non-message dialogs are cancelled; every box is recorded and answered OK when
                // that is its only button, otherwise Yes.
                var box = dialog as KasMessageForm;
                if (box == null) return false;
                answered.Add(box);
                return box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
            }, action);
        }
    }
}

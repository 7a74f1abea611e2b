/*
 * Drives the CRM and marketplace screens through their own buttons and edit dialogs, then checks
 * both the grid and the stored rows. Every test signs in under a random company id so rows of
 * tests sharing the database stay apart, seeds rows directly through SuiteDbContext, and opens its
 * list form with Open, which waits for the columns. Dialogs are caught through the static
 * XtraForm.DialogShown event in WithDialogs. Dialog fills and saves an edit form, WithMessages
 * answers message boxes, and a dialog no handler takes is cancelled so the call that showed it
 * returns. Pump keeps the message loop running until the grid reaches the expected state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Forms.CRM;
using WelroRex.Forms.Marketplace;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// Screen groups "CRM" and "Pazaryeri": each screen opened as the menu opens it, driven through its own
    /// buttons and dialogs on a database prepared by the program's start-up code; then the rules the screens rest on.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class CrmMarketplaceTests
    {
        /// <summary>
        /// Shared database of the CompanyDatabase collection; each test writes under its own
        /// company id.
        /// </summary>
        private readonly CompanyDatabase db;

        public CrmMarketplaceTests(CompanyDatabase db)
        {
            this.db = db;
            // Turkish is loaded because the asserted captions and messages are the Turkish texts.
            LanguageManager.Initialize("tr");
        }

        // ---- Temsilci Listesi ----

        [Fact]
        public void RepresentativeListAddsChangesAndDeletesARepresentative()
        {
            // Adds a representative through the New dialog, renames it and switches its status off
            // through Edit, and checks the stored row. It then deletes the representative after
            // its confirmation question is answered.
            int companyId = SignIn();
            var messages = new List<KasMessageForm>();
            using (var form = Open(new RepresentativeListForm()))
            {
                var view = MainView(form);
                Assert.Equal("Temsilci Listesi", form.Text);
                Assert.Equal(0, view.RowCount);

                Dialog<RepresentativeProcessForm>(messages, dialog =>
                {
                    Assert.Equal("Yeni Temsilci", dialog.Text);
                    Get<TextEdit>(dialog, "txtCode").Text = "T-01";
                    Get<TextEdit>(dialog, "txtName").Text = "Ayşe Demir";
                    Get<TextEdit>(dialog, "txtGSM").Text = "0532 111 22 33";
                    Get<SpinEdit>(dialog, "spinCommissionRate").Value = 2.5m;
                }, () => Click(form, "btnNew"));
                Pump(() => view.RowCount == 1);
                Assert.Equal("Ayşe Demir", view.GetRowCellDisplayText(0, "Name"));
                Assert.Equal("Ad Soyad", view.Columns["Name"].Caption);
                // The commission rate is displayed with two decimals in the current culture's
                // number format.
                Assert.Equal(2.5m.ToString("N2"), view.GetRowCellDisplayText(0, "CommissionRate"));

                Dialog<RepresentativeProcessForm>(messages, dialog =>
                {
                    Assert.Equal("Temsilci Düzenle", dialog.Text);
                    Assert.Equal("Ayşe Demir", Get<TextEdit>(dialog, "txtName").Text);
                    Get<TextEdit>(dialog, "txtName").Text = "Ayşe Demir Kaya";
                    Get<ToggleSwitch>(dialog, "toggleSwitchStatus").IsOn = false;
                }, () => Click(form, "btnEdit"));
                // The list reloads after the dialog closes, so the test waits for the new name
                // before asserting.
                Pump(() => view.GetRowCellDisplayText(0, "Name") == "Ayşe Demir Kaya");
                Assert.Equal("Ayşe Demir Kaya", view.GetRowCellDisplayText(0, "Name"));

                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    var saved = ctx.representatives.Single(r => r.CompanyId == companyId);
                    Assert.Equal("T-01", saved.Code);
                    Assert.Equal(2.5m, saved.CommissionRate);
                    // False is the toggle switched off in the edit dialog.
                    Assert.False(saved.Status);
                    // CreatedBy and UpdatedBy hold the user name the session was opened with in
                    // SignIn.
                    Assert.Equal("tester", saved.CreatedBy);
                    Assert.Equal("tester", saved.UpdatedBy);
                }

                // The delete question is answered Yes by WithMessages.
                WithMessages(messages, () => Click(form, "btnDelete"));
                Pump(() => view.RowCount == 0);
                Assert.Equal(0, view.RowCount);
            }

            Assert.Contains(messages, m => m.Message == "\"Ayşe Demir Kaya\" temsilcisi silinsin mi?");
            Assert.Equal(0, Count("Bravatix_Representatives", companyId));
        }

        [Fact]
        public void RepresentativeWithoutANameIsRefused()
        {
            // Saving with only a code set must be refused with a single warning and nothing
            // stored. The dialog stays open until Dialog cancels it.
            int companyId = SignIn();
            var messages = new List<KasMessageForm>();
            using (var form = Open(new RepresentativeListForm()))
            {
                Dialog<RepresentativeProcessForm>(messages, dialog =>
                {
                    Get<TextEdit>(dialog, "txtCode").Text = "T-02";
                }, () => Click(form, "btnNew"), expectSaved: false);
            }

            Assert.Equal("Ad soyad boş olamaz.", Assert.Single(messages).Message);
            Assert.Equal(MessageType.Warning, messages[0].Type);
            Assert.Equal(0, Count("Bravatix_Representatives", companyId));
        }

        [Fact]
        public void ListShowsOnlyTheActiveCompanysRepresentatives()
        {
            int companyId = SignIn();
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // The second row belongs to the next company id, which this test does not sign
                // into, so the list must leave it out.
                ctx.representatives.Add(new Representative { Name = "Kendi Temsilcimiz", Status = true, CompanyId = companyId, CreateDate = DateTime.Now });
                ctx.representatives.Add(new Representative { Name = "Başka Şirketin", Status = true, CompanyId = companyId + 1, CreateDate = DateTime.Now });
                ctx.SaveChanges();
            }

            using (var form = Open(new RepresentativeListForm()))
            {
                var view = MainView(form);
                // Waits for the first row, then asserts that it is the only one.
                Pump(() => view.RowCount > 0);
                Assert.Equal(1, view.RowCount);
                Assert.Equal("Kendi Temsilcimiz", view.GetRowCellDisplayText(0, "Name"));
            }
        }

        // ---- a firm's representative on the document screens (RepresentativeLookupHelper) ----

        [Fact]
        public void FirmsPrimaryRepresentativeShowsInTheDocumentScreensLookup()
        {
            // Builds a firm with two active representatives, only the second marked primary, plus
            // one passive representative. It then checks the lookup the helper adds beside a firm
            // editor in a layout built by hand.
            int companyId = SignIn();
            int firmId, primaryId;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var firm = new Firm { Code = "TM-001", Definition = "Temsil Ticaret", Status = true, CompanyId = companyId };
                var first = new Representative { Code = "T-10", Name = "Ali Veli", Status = true, CompanyId = companyId, CreateDate = DateTime.Now };
                var primary = new Representative { Code = "T-11", Name = "Zeynep Ak", Status = true, CompanyId = companyId, CreateDate = DateTime.Now };
                var passive = new Representative { Code = "T-12", Name = "Pasif Kişi", Status = false, CompanyId = companyId, CreateDate = DateTime.Now };
                ctx.firms.Add(firm);
                ctx.representatives.AddRange(new[] { first, primary, passive });
                ctx.SaveChanges();
                // The links are added after the first save because they need the IDs that save
                // assigns.
                ctx.firmRepresentatives.Add(new FirmRepresentative { FirmId = firm.ID, RepresentativeId = first.ID, IsPrimary = false });
                ctx.firmRepresentatives.Add(new FirmRepresentative { FirmId = firm.ID, RepresentativeId = primary.ID, IsPrimary = true });
                ctx.SaveChanges();
                firmId = firm.ID;
                primaryId = primary.ID;
            }

            using (var host = new XtraForm())
            {
                var layout = new LayoutControl { Dock = DockStyle.Fill };
                var firmEdit = new TextEdit();
                layout.Controls.Add(firmEdit);
                var firmItem = new LayoutControlItem { Control = firmEdit, Text = "Cari" };
                layout.Root.Items.Add(firmItem);
                host.Controls.Add(layout);

                var helper = new RepresentativeLookupHelper(db.ConnectionString);
                // Initialize receives the layout, its root group and the firm's item, and the
                // representative lookup it adds is found below by its control name.
                helper.Initialize(layout, layout.Root, firmItem);
                host.Show();
                Application.DoEvents();

                var lookup = (LookUpEdit)layout.Controls.Find("lookUpRepresentative", true).Single();
                var offered = ((IEnumerable<RepresentativeDisplayItem>)lookup.Properties.DataSource).Select(r => r.DisplayText).ToList();
                // The passive representative is not offered, and each entry reads code, dash,
                // name.
                Assert.Equal(new[] { "T-10 - Ali Veli", "T-11 - Zeynep Ak" }, offered);

                // Loading for the firm picks the primary link even though a non-primary link was
                // added first.
                helper.LoadPrimaryRepresentativeForFirm(firmId);
                Assert.Equal(primaryId, helper.SelectedRepresentativeId);
                Assert.Equal("T-11 - Zeynep Ak", lookup.Text);

                // A null firm clears the selection.
                helper.LoadPrimaryRepresentativeForFirm(null);
                Assert.Null(helper.SelectedRepresentativeId);
            }
        }

        // ---- Pazaryeri > Mağazalar ----

        [Fact]
        public void StoreListAddsChangesAndDeletesAStore()
        {
            // Adds a store through its dialog, changes its name and deletes it. It then checks
            // that the stored row is kept, marked deleted, with its other values intact.
            int companyId = SignIn();
            var messages = new List<KasMessageForm>();
            using (var form = Open(new MarketplaceStoreListForm()))
            {
                var view = MainView(form);
                Assert.Equal(0, view.RowCount);

                Dialog<MarketplaceStoreForm>(messages, dialog =>
                {
                    var type = Get<ComboBoxEdit>(dialog, "cmbMarketplaceType");
                    // The combo offers four marketplaces in this order; index 1 picks the second,
                    // which is stored as the matching MarketplaceType value asserted below.
                    Assert.Equal(new object[] { "Trendyol", "Hepsiburada", "N11", "Amazon TR" }, type.Properties.Items.Cast<object>().ToArray());
                    type.SelectedIndex = 1;
                    Get<TextEdit>(dialog, "txtStoreName").Text = "Merkez Mağaza";
                    Get<TextEdit>(dialog, "txtSellerId").Text = "HB-778";
                    Get<CheckEdit>(dialog, "chkAutoImportOrders").Checked = true;
                }, () => Click(form, "btnNew"));
                Pump(() => view.RowCount == 1);
                Assert.Equal("Merkez Mağaza", view.GetRowCellDisplayText(0, "StoreName"));
                Assert.Equal("Hepsiburada", view.GetRowCellDisplayText(0, "MarketplaceType"));
                // A new store shows its connection status as Pasif, matching Inactive in the
                // stored row.
                Assert.Equal("Pasif", view.GetRowCellDisplayText(0, "ConnectionStatus"));

                Dialog<MarketplaceStoreForm>(messages, dialog =>
                {
                    Assert.Equal("Merkez Mağaza", Get<TextEdit>(dialog, "txtStoreName").Text);
                    Assert.Equal(1, Get<ComboBoxEdit>(dialog, "cmbMarketplaceType").SelectedIndex);
                    Get<TextEdit>(dialog, "txtStoreName").Text = "Merkez Mağaza HB";
                }, () => Click(form, "btnEdit"));
                Pump(() => view.GetRowCellDisplayText(0, "StoreName") == "Merkez Mağaza HB");
                Assert.Equal("Merkez Mağaza HB", view.GetRowCellDisplayText(0, "StoreName"));

                WithMessages(messages, () => Click(form, "btnDelete"));
                Pump(() => view.RowCount == 0);
                Assert.Equal(0, view.RowCount);
            }

            Assert.Contains(messages, m => m.Message == "'Merkez Mağaza HB' mağazasını silmek istediğinize emin misiniz?");
            Assert.Contains(messages, m => m.Message == "Mağaza başarıyla silindi.");
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // the store is marked deleted, not removed: its orders and logs keep pointing at it
                var store = ctx.marketplaceStores.Single(s => s.CompanyId == companyId);
                Assert.True(store.IsDeleted);
                Assert.Equal(MarketplaceType.Hepsiburada, store.MarketplaceType);
                Assert.Equal(MarketplaceConnectionStatus.Inactive, store.ConnectionStatus);
                Assert.Equal("HB-778", store.SellerId);
                Assert.True(store.AutoImportOrders);
                // Both audit dates have been set by the add and the changes above.
                Assert.NotNull(store.CreatedDate);
                Assert.NotNull(store.ModifiedDate);
            }
        }

        [Fact]
        public void StoreWithoutANameIsRefused()
        {
            // A store with only a seller id is refused with one message and not stored.
            int companyId = SignIn();
            var messages = new List<KasMessageForm>();
            using (var form = Open(new MarketplaceStoreListForm()))
            {
                Dialog<MarketplaceStoreForm>(messages, dialog => Get<TextEdit>(dialog, "txtSellerId").Text = "TY-1",
                    () => Click(form, "btnNew"), expectSaved: false);
            }

            Assert.Equal("Mağaza adı boş bırakılamaz.", Assert.Single(messages).Message);
            Assert.Equal(0, Count("Bravatix_MarketplaceStores", companyId));
        }

        // ---- Pazaryeri > Siparişler ----

        [Fact]
        public void OrderListShowsTheImportedOrdersAndTheDetailShowsTheirLines()
        {
            // Three orders over two stores, placed today, two days ago and 45 days ago. The list
            // must show the first two, narrow them by store and by status, and open the detail
            // form on Edit.
            int companyId = SignIn();
            int storeId = AddStore(companyId, "Trendyol Mağazası");
            int otherStoreId = AddStore(companyId, "N11 Mağazası");
            // TY-1001 totals 2 x 150 + 4 x 25 = 400, the figure both the grid and the detail form
            // must show.
            AddOrder(companyId, storeId, "TY-1001", MarketplaceOrderStatus.New, DateTime.Today.AddHours(10),
                new[] { ("Çaydanlık", 2m, 150m), ("Kupa", 4m, 25m) });
            AddOrder(companyId, otherStoreId, "N11-2002", MarketplaceOrderStatus.Shipped, DateTime.Today.AddDays(-2),
                new[] { ("Termos", 1m, 300m) });
            AddOrder(companyId, storeId, "TY-0900", MarketplaceOrderStatus.Delivered, DateTime.Today.AddDays(-45),
                new[] { ("Eski Sipariş", 1m, 10m) });

            using (var form = Open(new MarketplaceOrderListForm()))
            {
                var view = MainView(form);
                Pump(() => view.RowCount == 2);
                // the last 30 days only
                Assert.Equal(new[] { "N11-2002", "TY-1001" }, Cells(view, "ExternalOrderNumber").OrderBy(n => n).ToArray());
                int first = view.LocateByValue("ExternalOrderNumber", "TY-1001");
                Assert.Equal("Yeni", view.GetRowCellDisplayText(first, "ExternalStatus"));
                Assert.Equal(400m.ToString("#,##0.00"), view.GetRowCellDisplayText(first, "TotalAmount"));
                // Orders are neither added nor deleted from this list, so those buttons are
                // hidden.
                Assert.False(Get<SimpleButton>(form, "btnNew").Visible);
                Assert.False(Get<SimpleButton>(form, "btnDelete").Visible);

                // Filtering by the second store leaves its one order.
                Field<LookUpEdit>(form, "lueStoreFilter").EditValue = otherStoreId;
                Pump(() => view.RowCount == 1);
                Assert.Equal(new[] { "N11-2002" }, Cells(view, "ExternalOrderNumber"));
                Field<LookUpEdit>(form, "lueStoreFilter").EditValue = null;
                // The status combo's index is the enum value plus one; choosing New leaves only
                // TY-1001, since the store filter was cleared first.
                Field<ComboBoxEdit>(form, "cmbStatusFilter").SelectedIndex = 1 + (int)MarketplaceOrderStatus.New;
                Pump(() => view.RowCount == 1);
                Assert.Equal(new[] { "TY-1001" }, Cells(view, "ExternalOrderNumber"));

                // The one remaining row is focused so Edit opens its detail.
                view.FocusedRowHandle = 0;
                var lines = new List<string>();
                string total = null, status = null;
                // The detail form is read and closed inside the handler; any other dialog is
                // cancelled by WithDialogs.
                WithDialogs(dialog =>
                {
                    var detail = dialog as MarketplaceOrderDetailForm;
                    if (detail == null) return false;
                    var lineView = (GridView)Field<GridControl>(detail, "gridLines").MainView;
                    for (int h = 0; h < lineView.RowCount; h++)
                        lines.Add(lineView.GetRowCellDisplayText(h, "ProductName") + " " + lineView.GetRowCellDisplayText(h, "LineTotal"));
                    total = Field<TextEdit>(detail, "txtTotalAmount").Text;
                    status = Field<TextEdit>(detail, "txtStatus").Text;
                    detail.Close();
                    return true;
                }, () => Click(form, "btnEdit"));

                // Each line total is quantity times price: 2 x 150 = 300 and 4 x 25 = 100.
                Assert.Equal(new[] { "Çaydanlık " + 300m.ToString("#,##0.00"), "Kupa " + 100m.ToString("#,##0.00") }, lines);
                Assert.Equal(400m.ToString("#,##0.00"), total);
                Assert.Equal("Yeni", status);
            }
        }

        // ---- Pazaryeri > Ürün Eşleştirme ----

        [Fact]
        public void ProductMappingAddsChangesAndDeletesAMapping()
        {
            // Creates a mapping for the first of two products in a chosen store, edits its
            // barcode, checks the stored row and deletes it. Unlike a store, the mapping row is
            // removed outright.
            int companyId = SignIn();
            int storeId = AddStore(companyId, "Eşleştirme Mağazası");
            int productId = AddProduct(companyId, "UR-100", "Bakır Cezve");
            AddProduct(companyId, "UR-200", "Porselen Fincan");
            var messages = new List<KasMessageForm>();

            using (var form = Open(new MarketplaceProductMappingForm()))
            {
                var view = MainView(form);
                // The store chosen in the filter is the one the new mapping is stored under;
                // DoEvents lets the list reload for it.
                Field<LookUpEdit>(form, "lueStoreFilter").EditValue = storeId;
                Application.DoEvents();
                Assert.Equal(0, view.RowCount);

                Dialog<MarketplaceProductMappingEditForm>(messages, dialog =>
                {
                    var product = Get<LookUpEdit>(dialog, "lueProduct");
                    product.EditValue = productId;
                    // Setting the product by ID shows its name in the lookup.
                    Assert.Equal("Bakır Cezve", product.Text);
                    Get<TextEdit>(dialog, "txtExternalBarcode").Text = "8690000000011";
                    Get<TextEdit>(dialog, "txtExternalTitle").Text = "El Yapımı Bakır Cezve";
                    Get<SpinEdit>(dialog, "spnCommissionRate").Value = 12.5m;
                }, () => Click(form, "btnNew"));
                Pump(() => view.RowCount == 1);
                Assert.Equal("UR-100", view.GetRowCellDisplayText(0, "ProductCode"));
                Assert.Equal("Bakır Cezve", view.GetRowCellDisplayText(0, "ProductName"));
                // A saved mapping shows as Eşleştirildi and is stored as Mapped.
                Assert.Equal("Eşleştirildi", view.GetRowCellDisplayText(0, "Status"));

                Dialog<MarketplaceProductMappingEditForm>(messages, dialog =>
                {
                    Assert.Equal(productId, Get<LookUpEdit>(dialog, "lueProduct").EditValue);
                    Assert.Equal("8690000000011", Get<TextEdit>(dialog, "txtExternalBarcode").Text);
                    Get<TextEdit>(dialog, "txtExternalBarcode").Text = "8690000000028";
                }, () => Click(form, "btnEdit"));
                Pump(() => view.GetRowCellDisplayText(0, "ExternalBarcode") == "8690000000028");
                Assert.Equal("8690000000028", view.GetRowCellDisplayText(0, "ExternalBarcode"));

                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    var saved = ctx.marketplaceProductMappings.Single(m => m.CompanyId == companyId);
                    Assert.Equal(storeId, saved.MarketplaceStoreId);
                    Assert.Equal(productId, saved.ProductId);
                    Assert.Equal(12.5m, saved.CommissionRate);
                    Assert.Equal(MarketplaceProductStatus.Mapped, saved.Status);
                    Assert.NotNull(saved.CreatedDate);
                    Assert.NotNull(saved.ModifiedDate);
                }

                WithMessages(messages, () => Click(form, "btnDelete"));
                Pump(() => view.RowCount == 0);
                Assert.Equal(0, view.RowCount);
            }

            Assert.Contains(messages, m => m.Message == "Eşleştirme başarıyla silindi.");
            // The count is zero, so the mapping is gone and not merely marked.
            Assert.Equal(0, Count("Bravatix_MarketplaceProductMappings", companyId));
        }

        [Fact]
        public void MappingNeedsAStoreAndAProduct()
        {
            // New without a store chosen shows one message and no dialog; with a store but no
            // product, the dialog refuses to save.
            int companyId = SignIn();
            int storeId = AddStore(companyId, "Boş Mağaza");
            var messages = new List<KasMessageForm>();
            using (var form = Open(new MarketplaceProductMappingForm()))
            {
                // Only the message box is recorded, and Assert.Single expects exactly one.
                WithMessages(messages, () => Click(form, "btnNew"));
                Assert.Equal("Lütfen önce bir mağaza seçin.", Assert.Single(messages).Message);

                // Cleared so the next Assert.Single sees only the dialog's refusal.
                messages.Clear();
                Field<LookUpEdit>(form, "lueStoreFilter").EditValue = storeId;
                Dialog<MarketplaceProductMappingEditForm>(messages, dialog => Get<TextEdit>(dialog, "txtExternalTitle").Text = "Başlık",
                    () => Click(form, "btnNew"), expectSaved: false);
                Assert.Equal("Lütfen bir ürün seçin.", Assert.Single(messages).Message);
            }

            Assert.Equal(0, Count("Bravatix_MarketplaceProductMappings", companyId));
        }

        // ---- Pazaryeri > Sync Geçmişi ----

        [Fact]
        public void SyncLogListNarrowsToTheChosenStore()
        {
            // Two sync logs in two stores. Both show at first, and choosing the first store leaves
            // only its import of orders.
            int companyId = SignIn();
            int firstStore = AddStore(companyId, "Birinci Mağaza");
            int secondStore = AddStore(companyId, "İkinci Mağaza");
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                ctx.marketplaceSyncLogs.Add(new MarketplaceSyncLog { MarketplaceStoreId = firstStore, StartDate = new DateTime(2026, 2, 1, 8, 0, 0),
                    Direction = MarketplaceSyncDirection.Import, EntityType = MarketplaceSyncEntityType.Order, Status = MarketplaceSyncStatus.Completed,
                    TotalCount = 3, SuccessCount = 3, CompanyId = companyId });
                ctx.marketplaceSyncLogs.Add(new MarketplaceSyncLog { MarketplaceStoreId = secondStore, StartDate = new DateTime(2026, 2, 2, 8, 0, 0),
                    Direction = MarketplaceSyncDirection.Export, EntityType = MarketplaceSyncEntityType.Stock, Status = MarketplaceSyncStatus.Failed,
                    TotalCount = 5, ErrorCount = 5, ErrorDetails = "Yetkisiz", CompanyId = companyId });
                ctx.SaveChanges();
            }

            using (var form = Open(new MarketplaceSyncLogForm()))
            {
                var view = MainView(form);
                Pump(() => view.RowCount == 2);
                // The export log, started a day later, is expected first, and both rows show their
                // direction in Turkish.
                Assert.Equal(new[] { "Dışa Aktarma", "İçe Aktarma" }, Cells(view, "Direction"));

                Field<LookUpEdit>(form, "lueStoreFilter").EditValue = firstStore;
                Pump(() => view.RowCount == 1);
                Assert.Equal(new[] { "Sipariş" }, Cells(view, "EntityType"));
                Assert.Equal("Tamamlandı", view.GetRowCellDisplayText(0, "Status"));
            }
        }

        // ---- helpers ----

        /// <summary>Signs a user in to a company of its own, so that each test sees only its rows.</summary>
        private int SignIn()
        {
            // Next's upper bound is exclusive, so the id lies from 100000 to 999998. Seeding
            // Random from a new GUID keeps two instances created at the same moment from drawing
            // the same id.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            // Sets the program-wide connection string and session for the forms opened afterwards.
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Test Şirketi");
            return companyId;
        }

        /// <summary>
        /// Counts a table's rows for one company, proving that a save or delete reached the
        /// database.
        /// </summary>
        private int Count(string table, int companyId) =>
            Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM [" + table + "] WHERE [CompanyId] = " + companyId));

        private int AddStore(int companyId, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Every seeded store gets the same marketplace type; tests tell stores apart by ID
                // and name.
                var store = new MarketplaceStore { StoreName = name, MarketplaceType = MarketplaceType.Trendyol, CompanyId = companyId };
                ctx.marketplaceStores.Add(store);
                ctx.SaveChanges();
                return store.ID;
            }
        }

        private int AddProduct(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var product = new Product { Code = code, Name = name, Status = true, CompanyId = companyId };
                ctx.products.Add(product);
                ctx.SaveChanges();
                return product.ID;
            }
        }

        /// <summary>An order as the marketplace import writes it: the header and its lines (quantity x price).</summary>
        private void AddOrder(int companyId, int storeId, string number, MarketplaceOrderStatus status, DateTime date,
            (string Name, decimal Quantity, decimal Price)[] lines)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // TotalAmount is the sum of quantity x price over the lines, for example 2 x 150 +
                // 4 x 25 = 400.
                var order = new MarketplaceOrder
                {
                    MarketplaceStoreId = storeId, ExternalOrderNumber = number, OrderDate = date, ExternalStatus = status,
                    CustomerName = "Müşteri " + number, ShippingCity = "İzmir", CompanyId = companyId,
                    TotalAmount = lines.Sum(l => l.Quantity * l.Price)
                };
                ctx.marketplaceOrders.Add(order);
                // The order is saved first, so its ID exists for the lines that point at it.
                ctx.SaveChanges();
                // Line numbers start at 1 and follow the array's order; VAT is 20 on every line.
                int nr = 1;
                foreach (var line in lines)
                {
                    ctx.marketplaceOrderLines.Add(new MarketplaceOrderLine
                    {
                        MarketplaceOrderId = order.ID, LineNr = nr++, ProductName = line.Name, Quantity = line.Quantity,
                        UnitPrice = line.Price, VatRate = 20m, LineTotal = line.Quantity * line.Price
                    });
                }
                ctx.SaveChanges();
            }
        }

        /// <summary>Shows a list screen as the menu does and waits until it has loaded and set its columns.</summary>
        private static T Open<T>(T form) where T : BaseListForm
        {
            // Waits until the grid has columns and each has a caption, because tests assert on
            // captions.
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            Pump(() => view.Columns.Count > 0 && view.Columns.All(c => c.Caption != null));
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// The grid view is a private field of BaseListForm, read by reflection.
        /// </summary>
        private static GridView MainView(BaseListForm form) =>
            (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        private static string[] Cells(GridView view, string field) =>
            Enumerable.Range(0, view.RowCount).Select(h => view.GetRowCellDisplayText(h, field)).ToArray();

        /// <summary>
        /// Searches all nested controls by Name and returns the first match, failing with the name
        /// when there is none.
        /// </summary>
        private static T Get<T>(Control parent, string name) where T : Control
        {
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return (T)found[0];
        }

        /// <summary>A control the screen keeps in a field without giving it a name.</summary>
        private static T Field<T>(object form, string name) where T : class
        {
            // Walks up the base classes because GetField with NonPublic does not return private
            // fields declared in a base type.
            for (var type = form.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (info != null) return (T)info.GetValue(form);
            }
            throw new InvalidOperationException(name + " not found");
        }

        private static void Click(Control form, string button)
        {
            Get<SimpleButton>(form, button).PerformClick();
            // One DoEvents after the click lets work queued by the click handlers run before the
            // test reads the screen.
            Application.DoEvents();
        }

        private static void Pump(Func<bool> done)
        {
            // Sleeps 10 ms per pass and stops silently after 10 seconds, so a timeout surfaces
            // only through the caller's next assertion.
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // A final pass handles whatever the last state change queued.
            Application.DoEvents();
        }

        /// <summary>
        /// Runs an action that opens the edit dialog TForm: fills it, presses Kaydet and records the messages it shows
        /// (answered OK / Yes). When the save is refused the dialog stays open and is then cancelled.
        /// </summary>
        private static void Dialog<TForm>(List<KasMessageForm> messages, Action<TForm> fill, Action open, bool expectSaved = true)
            where TForm : BaseProcessForm
        {
            // seen proves the expected dialog opened at all; otherwise a missing dialog would go
            // unnoticed.
            bool seen = false;
            WithDialogs(dialog =>
            {
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box);
                    // OK-only boxes get OK and question boxes get Yes, so delete questions are
                    // confirmed.
                    return box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                }
                var form = dialog as TForm;
                if (form == null) return false;
                seen = true;
                // The fields are filled only once the form's handle exists.
                Pump(() => form.IsHandleCreated);
                fill(form);
                Get<SimpleButton>(form, "btnSave").PerformClick();
                Application.DoEvents();
                // A successful save leaves DialogResult at OK, and a refused one leaves it at None
                // with the form still open.
                Assert.Equal(expectSaved ? DialogResult.OK : DialogResult.None, form.DialogResult);
                // Setting Cancel closes the refused dialog so the action that opened it can
                // return.
                if (!expectSaved) form.DialogResult = DialogResult.Cancel;
                return true;
            }, open);
            Assert.True(seen, typeof(TForm).Name + " did not open");
        }

        private static void WithMessages(List<KasMessageForm> answered, Action action)
        {
            WithDialogs(dialog =>
            {
                var box = dialog as KasMessageForm;
                if (box == null) return false;
                answered.Add(box);
                return box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
            }, action);
        }

        /// <summary>Runs an action; each dialog it opens goes to the handler, and one the handler does not take is cancelled.</summary>
        private static void WithDialogs(Func<Form, bool> handle, Action action)
        {
            // Runs for each dialog shown while the action runs; a dialog the handler does not take
            // gets Cancel, which closes it.
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            // DialogShown is static, so the handler is removed in finally; left attached, it would
            // catch the dialogs of later tests.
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

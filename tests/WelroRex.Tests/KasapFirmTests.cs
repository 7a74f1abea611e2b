/*
 * Drives the butcher screens end to end through their real forms. Each test signs in under a fresh
 * random company id and seeds firms, categories and products straight through SuiteDbContext. It
 * then opens a form, clicks its buttons, and checks both the grid and the rows saved in the
 * database. Grid contents and closing forms are awaited with Pump, which pumps the message loop
 * until a condition holds or 20 seconds pass. Modal dialogs opened by a click are caught by
 * WithDialogs: message boxes are recorded and confirmed, and other dialogs are filled in by the
 * test's handler. Private controls are reached by reflection through Field and MainView.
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
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// Screen group "Kasap İşlemleri", opened as the menu opens them, on a database prepared by the
    /// program's start-up code: the firm list with its price offers, and the general price list.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class KasapFirmTests
    {
        /// <summary>
        /// Shared fixture of the "CompanyDatabase" collection: xUnit runs the tests of one
        /// collection one after another, so they share this database but never use it at the same
        /// time.
        /// </summary>
        private readonly CompanyDatabase db;

        public KasapFirmTests(CompanyDatabase db)
        {
            this.db = db;
            // xUnit builds a new instance for each test, so the language is set back to Turkish
            // here; other tests switch it, and the texts compared below come from the Turkish
            // file.
            LanguageManager.Initialize("tr");
        }

        // ---- Firma Listesi ----

        [Fact]
        public void FirmListAddsChangesAndDeletesAFirm()
        {
            // Rows are kept apart by company id, so the final query sees only this test's firms.
            int companyId = SignIn();
            // FK-001 is seeded directly and must survive the whole test; only FK-002, added
            // through the card, is deleted.
            AddFirm(companyId, "FK-001", "Kasap Lokantası", null);
            var messages = new List<KasMessageForm>();

            using (var list = OpenList(new FirmListForm()))
            {
                var view = MainView(list);
                // Pump never fails by itself: when it times out, the Assert after it reports the
                // failure.
                Pump(() => view.LocateByValue("Code", "FK-001") >= 0);
                Assert.True(view.LocateByValue("Code", "FK-001") >= 0);

                // btnNew opens CariHesapProcessForm as a dialog. The handler fills code and name
                // and saves; returning true keeps WithDialogs from cancelling the card.
                WithDialogs(messages, dialog =>
                {
                    if (!(dialog is CariHesapProcessForm card)) return false;
                    Field<TextEdit>(card, "txtCode").Text = "FK-002";
                    Field<TextEdit>(card, "txtFirmName").Text = "Et Dünyası Ltd.";
                    ((SimpleButton)Find(card, "btnSave")).PerformClick();
                    return true;
                }, () => ((SimpleButton)Find(list, "btnNew")).PerformClick());
                Pump(() => view.LocateByValue("Code", "FK-002") >= 0);
                // LocateByValue gives a negative handle when no row matches, which is what the >=
                // 0 and < 0 checks rely on.
                int added = view.LocateByValue("Code", "FK-002");
                Assert.True(added >= 0);

                // btnEdit works on the focused row, so the added firm is focused first; the card
                // must open showing the name saved above.
                view.FocusedRowHandle = added;
                WithDialogs(messages, dialog =>
                {
                    if (!(dialog is CariHesapProcessForm card)) return false;
                    Assert.Equal("Et Dünyası Ltd.", Field<TextEdit>(card, "txtFirmName").Text);
                    Field<TextEdit>(card, "txtFirmName").Text = "Et Dünyası A.Ş.";
                    ((SimpleButton)Find(card, "btnSave")).PerformClick();
                    return true;
                }, () => ((SimpleButton)Find(list, "btnEdit")).PerformClick());
                // The grid's Definition column shows the firm name, so the edited name must appear
                // there.
                Pump(() => view.GetRowCellDisplayText(view.LocateByValue("Code", "FK-002"), "Definition") == "Et Dünyası A.Ş.");
                Assert.Equal("Et Dünyası A.Ş.", view.GetRowCellDisplayText(view.LocateByValue("Code", "FK-002"), "Definition"));

                view.FocusedRowHandle = view.LocateByValue("Code", "FK-002");
                // Delete asks for confirmation through a message box, which WithDialogs answers
                // Yes; any other dialog is cancelled.
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(list, "btnDelete")).PerformClick());
                Pump(() => view.LocateByValue("Code", "FK-002") < 0);
                // On failure, the recorded message texts explain why the row stayed.
                Assert.True(view.LocateByValue("Code", "FK-002") < 0, string.Join(" | ", messages.Select(m => m.Message)));
            }

            // Checks the database rather than the grid: FK-002 must be gone and FK-001 kept.
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                Assert.Equal(new[] { "FK-001" }, ctx.firms.Where(f => f.CompanyId == companyId).Select(f => f.Code).ToArray());
            }
        }

        [Fact]
        public void PriceOfferOfAFirmIsSavedShownAsPdfAndListedInTheHistory()
        {
            int companyId = SignIn();
            var firm = AddFirm(companyId, "FT-001", "Teklif Kebapçısı", "satin@kebapci.example");
            var dana = AddCategory(companyId, "Dana Grubu");
            var kuzu = AddCategory(companyId, "Kuzu Grubu");
            // List prices are 400 and 650, in two categories; the offer raises both by 10 %.
            var kiyma = AddProduct(companyId, "FT-KIYMA", "Dana Kıyma", 400m, dana.ID);
            var pirzola = AddProduct(companyId, "FT-PIRZOLA", "Kuzu Pirzola", 650m, kuzu.ID);
            var messages = new List<KasMessageForm>();

            using (var list = OpenList(new FirmListForm()))
            {
                var view = MainView(list);
                Pump(() => view.LocateByValue("Code", "FT-001") >= 0);
                view.FocusedRowHandle = view.LocateByValue("Code", "FT-001");

                // Fiyat Teklifi: the firm's price list, all prices up by 10 %, saved as the firm's offer
                ((SimpleButton)Find(list, "btnPriceOffer")).PerformClick();
                // The price form is looked up among the open forms after the click returns, not
                // through the dialog hook; it lists the two products of the company.
                var prices = Application.OpenForms.OfType<ProductListForm>().Single();
                var grid = Field<GridView>(prices, "gridView1");
                Pump(() => grid.RowCount == 2);
                Assert.Equal(2, grid.RowCount);
                // The title is the focused firm's name followed by the translated list title.
                Assert.Equal("Teklif Kebapçısı " + LanguageManager.T("Form.ProductPriceList.Title"), Field<LabelControl>(prices, "labelControl1").Text);
                // "yuzde" selects percent mode, so 10 gives 650 × 1.10 = 715 for the pirzola.
                Field<RadioGroup>(prices, "radioGroupPriceType").EditValue = "yuzde";
                Field<SpinEdit>(prices, "spinEditPrice").Value = 10m;
                ((SimpleButton)Find(prices, "btnIncreasePrice")).PerformClick();
                Assert.Equal(715m, grid.GetRowCellValue(grid.LocateByValue("ID", pirzola.ID), "Price"));
                // Save shows a Common.Saved message box and then the form closes itself, which
                // Pump waits for.
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(prices, "btnSave")).PerformClick());
                Assert.Equal(LanguageManager.T("Common.Saved"), messages.Last().Message);
                Pump(() => prices.IsDisposed);

                int offerId;
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    // Single requires exactly one offer for the firm; its details must hold 400 ×
                    // 1.10 = 440 and 715.
                    var offer = ctx.offers.Single(o => o.FirmID == firm.ID);
                    offerId = offer.ID.Value;
                    var details = ctx.offersDetails.Where(d => d.OfferID == offerId).ToDictionary(d => d.ProductID, d => d.Price);
                    Assert.Equal(2, details.Count);
                    Assert.Equal(440m, details[kiyma.ID]);
                    Assert.Equal(715m, details[pirzola.ID]);
                    // the offer prices are the firm's: the products keep their list prices
                    Assert.Equal(400m, ctx.products.Single(p => p.ID == kiyma.ID).Price);
                }

                // Teklif PDF: the offer as a PDF in OfferShowForm
                view.FocusedRowHandle = view.LocateByValue("Code", "FT-001");
                // The send button opens OfferShowForm without a dialog; this firm has an email
                // address, unlike the firm of the next test.
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(list, "btnOfferSend")).PerformClick());
                var show = Application.OpenForms.OfType<OfferShowForm>().Single();
                try
                {
                    Pump(() => show.IsHandleCreated);
                    Assert.Equal("Teklif Kebapçısı", Field<LabelControl>(show, "lblFirmName").Text);
                    // The PDF is written into a PDF folder under the program folder, named after
                    // the firm.
                    Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDF", "Teklif Kebapçısı Fiyat Teklifi.pdf")));
                    Assert.Equal(1, Field<DevExpress.XtraPdfViewer.PdfViewer>(show, "pdfViewer1").PageCount);
                }
                finally
                {
                    // Closed in finally so that a failed assertion does not leave the form open
                    // for later tests.
                    show.Close();
                }

                // Geçmiş Teklifler: the saved offer
                view.FocusedRowHandle = view.LocateByValue("Code", "FT-001");
                // Filled inside the handler while OfferHistoryForm is shown; the handler then
                // returns false, which cancels and closes the dialog so the click can return.
                int shown = -1;
                object shownId = null;
                WithDialogs(messages, dialog =>
                {
                    if (!(dialog is OfferHistoryForm history)) return false;
                    var rows = Field<GridView>(history, "gridView1");
                    shown = rows.RowCount;
                    shownId = rows.GetRowCellValue(0, "OfferID");
                    return false;
                }, () => ((SimpleButton)Find(list, "btnOfferHistory")).PerformClick());
                Assert.Equal(1, shown);
                // The history's first row must be the offer saved above.
                Assert.Equal(offerId, shownId);
            }
        }

        [Fact]
        public void OfferPdfForAFirmWithoutAnEmailShowsTheMessageAndOpensNothing()
        {
            int companyId = SignIn();
            // With no email address, the send button must only show Validation.NoEmailAddress.
            AddFirm(companyId, "FT-BOS", "Adressiz Kasap", null);
            var messages = new List<KasMessageForm>();

            using (var list = OpenList(new FirmListForm()))
            {
                var view = MainView(list);
                Pump(() => view.LocateByValue("Code", "FT-BOS") >= 0);
                view.FocusedRowHandle = view.LocateByValue("Code", "FT-BOS");
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(list, "btnOfferSend")).PerformClick());
            }

            // Assert.Single requires that exactly this one message box was shown.
            Assert.Equal(LanguageManager.T("Validation.NoEmailAddress"), Assert.Single(messages).Message);
            Assert.Empty(Application.OpenForms.OfType<OfferShowForm>());
        }

        // ---- Genel Fiyat Listesi ----

        [Fact]
        public void GeneralPriceListRaisesTheCheckedCategoriesAndSavesTheProductPrices()
        {
            int companyId = SignIn();
            var dana = AddCategory(companyId, "Dana");
            var tavuk = AddCategory(companyId, "Tavuk");
            // Two products in separate categories, so that the category filter can be checked.
            var antrikot = AddProduct(companyId, "GF-ANT", "Dana Antrikot", 800m, dana.ID);
            var but = AddProduct(companyId, "GF-BUT", "Tavuk But", 150m, tavuk.ID);
            var messages = new List<KasMessageForm>();

            using (var prices = new ProductListForm())
            {
                prices.Show();
                var grid = Field<GridView>(prices, "gridView1");
                Pump(() => grid.RowCount == 2);
                Assert.Equal("Dana", grid.GetRowCellValue(grid.LocateByValue("ID", antrikot.ID), "GrupName"));

                // only "Dana" checked: + 25 TL on Dana, Tavuk unchanged; then - 5 % on Dana
                Field<CheckedComboBoxEdit>(prices, "checkedComboBoxCategories").SetCheckedValues(new object[] { "Dana" });
                // Only Dana is checked, and the amount mode is still in effect. So 800 + 25 = 825,
                // then 5 % off gives 783.75, and the test expects 784 in the grid. Tavuk stays at
                // 150.
                Field<SpinEdit>(prices, "spinEditPrice").Value = 25m;
                ((SimpleButton)Find(prices, "btnIncreasePrice")).PerformClick();
                Field<RadioGroup>(prices, "radioGroupPriceType").EditValue = "yuzde";
                Field<SpinEdit>(prices, "spinEditPrice").Value = 5m;
                ((SimpleButton)Find(prices, "btnDecreasePrice")).PerformClick();
                Assert.Equal(784m, grid.GetRowCellValue(grid.LocateByValue("ID", antrikot.ID), "Price"));
                Assert.Equal(150m, grid.GetRowCellValue(grid.LocateByValue("ID", but.ID), "Price"));

                // Save must show exactly one Common.Saved message and write the grid prices to the
                // products.
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(prices, "btnSave")).PerformClick());
                Assert.Equal(LanguageManager.T("Common.Saved"), Assert.Single(messages).Message);
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                Assert.Equal(784m, ctx.products.Single(p => p.ID == antrikot.ID).Price);
                Assert.Equal(150m, ctx.products.Single(p => p.ID == but.ID).Price);
            }
        }

        [Fact]
        public void GeneralPriceListWithoutAnAmountShowsTheMessageAndChangesNothing()
        {
            int companyId = SignIn();
            var dana = AddCategory(companyId, "Dana");
            var antrikot = AddProduct(companyId, "GF-SIFIR", "Dana Bonfile", 900m, dana.ID);
            var messages = new List<KasMessageForm>();

            using (var prices = new ProductListForm())
            {
                prices.Show();
                var grid = Field<GridView>(prices, "gridView1");
                Pump(() => grid.RowCount == 1);
                // No amount is entered, so raising must show Validation.EnterValidPriceIncrease
                // and leave the price at 900.
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(prices, "btnIncreasePrice")).PerformClick());
                Assert.Equal(900m, grid.GetRowCellValue(0, "Price"));
            }

            Assert.Equal(LanguageManager.T("Validation.EnterValidPriceIncrease"), Assert.Single(messages).Message);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                Assert.Equal(900m, ctx.products.Single(p => p.ID == antrikot.ID).Price);
            }
        }

        [Fact]
        public void FirmOfferSaveKeepsThePricesOfPassiveProducts()
        {
            int companyId = SignIn();
            var firm = AddFirm(companyId, "FP-001", "Pasif Lokanta", null);
            var dana = AddCategory(companyId, "Dana");
            var kiyma = AddProduct(companyId, "FP-KIYMA", "Dana Kıyma", 400m, dana.ID);
            var sucuk = AddProduct(companyId, "FP-SUCUK", "Dana Sucuk", 300m, dana.ID);
            int offerId;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Sucuk is made passive, and both products get offer prices of 420 and 310 before
                // the form opens.
                ctx.products.Single(p => p.ID == sucuk.ID).Status = false;
                var offer = new Offer { FirmID = firm.ID, OfferDate = DateTime.Now };
                ctx.offers.Add(offer);
                ctx.SaveChanges();
                offerId = offer.ID.Value;
                ctx.offersDetails.Add(new OfferDetail { OfferID = offerId, ProductID = kiyma.ID, Price = 420m });
                ctx.offersDetails.Add(new OfferDetail { OfferID = offerId, ProductID = sucuk.ID, Price = 310m });
                ctx.SaveChanges();
            }
            var messages = new List<KasMessageForm>();

            // Setting FirmId makes the form show that firm's offer; the passive product is not
            // listed, so only one row appears.
            using (var prices = new ProductListForm { FirmId = firm.ID })
            {
                prices.Show();
                var grid = Field<GridView>(prices, "gridView1");
                Pump(() => grid.RowCount == 1);
                Assert.Equal(1, grid.RowCount);
                // Saving the one shown row must leave the hidden product's offer price at 310.
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(prices, "btnSave")).PerformClick());
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var details = ctx.offersDetails.Where(d => d.OfferID == offerId).ToDictionary(d => d.ProductID, d => d.Price);
                Assert.Equal(420m, details[kiyma.ID]);
                Assert.Equal(310m, details[sucuk.ID]);
            }
        }

        // ---- helpers ----

        private int SignIn()
        {
            // Seeded from a new Guid so each test draws its own id; Next excludes its upper bound,
            // so ids run from 100000 to 999998.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            // The forms read the connection and the signed-in company from MainForm's static
            // state, so this must run before any form opens.
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Test Şirketi");
            return companyId;
        }

        private Firm AddFirm(int companyId, string code, string name, string email)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var firm = new Firm { Code = code, Definition = name, Email = email, Status = true, CompanyId = companyId };
                ctx.firms.Add(firm);
                ctx.SaveChanges();
                return firm;
            }
        }

        private Category AddCategory(int companyId, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var category = new Category { Name = name, Status = true, CompanyId = companyId };
                ctx.categories.Add(category);
                ctx.SaveChanges();
                return category;
            }
        }

        private Product AddProduct(int companyId, string code, string name, decimal price, int categoryId)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Saved first so the database assigns product.ID, which the category link needs;
                // the link also carries the company id.
                var product = new Product { Code = code, Name = name, Price = price, Status = true, CompanyId = companyId };
                ctx.products.Add(product);
                ctx.SaveChanges();
                ctx.productCategories.Add(new ProductCategory { ProductId = product.ID, CategoryId = categoryId, CompanyId = companyId });
                ctx.SaveChanges();
                return product;
            }
        }

        private static T OpenList<T>(T form) where T : BaseListForm
        {
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            // Waits until the grid has its columns and the window handle exists, then runs one
            // more DoEvents for pending messages.
            Pump(() => view.Columns.Count > 0 && form.IsHandleCreated);
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// mainGridView is private to BaseListForm, so it is read by reflection from that exact
        /// type.
        /// </summary>
        private static GridView MainView(BaseListForm form) =>
            (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        private static T Field<T>(object owner, string name)
        {
            // Walks up the base types because GetField does not return private fields declared in
            // a base class; the first match wins, so a derived field hides a base field of the
            // same name.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new InvalidOperationException(name + " not found");
        }

        private static Control Find(Control parent, string name)
        {
            // Searches all nested controls; when several match, the first found is used.
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return found[0];
        }

        private static void Pump(Func<bool> done)
        {
            // Polls every 10 ms for up to 20 seconds, pumping messages so that form loading can
            // run; on timeout it returns without failing.
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        /// <summary>Runs an action; message boxes are recorded and answered OK / Yes, other dialogs go to the handler
        /// and one it does not take is cancelled.</summary>
        private static void WithDialogs(List<KasMessageForm> messages, Func<Form, bool> handle, Action action)
        {
            // Runs for each dialog shown while the action runs.
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    messages?.Add(box);
                    // Boxes with only an OK button get OK, and all others get Yes, so
                    // confirmations go ahead.
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                // Cancelling a dialog the handler did not take makes it close, so the action does
                // not block.
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                // Removed in finally so that a failing action does not leave the handler attached
                // for later tests.
                XtraForm.DialogShown -= handler;
            }
        }
    }
}

/*
 * Drives the butcher-section screens through their real WinForms controls and checks both the
 * grids and the stored rows. Each test signs in with a fresh random company id, seeds firms and
 * products straight through SuiteDbContext, then opens a list or card form and clicks its buttons.
 * Modal dialogs are caught by WithDialogs, which hooks the static XtraForm.DialogShown event for
 * one action, answers message boxes and hands other dialogs to a lambda that fills and saves the
 * card. Private controls are reached by reflection through Field and by name through Find, and
 * Pump keeps the message loop running until a condition holds or twenty seconds pass.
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
    /// program's start-up code: the product price lists and the manual offers with their lines.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class KasapTests
    {
        /// <summary>
        /// Shared fixture of the CompanyDatabase collection; its connection string goes both to
        /// MainForm and to every SuiteDbContext opened here, so form writes and test reads hit the
        /// same database.
        /// </summary>
        private readonly CompanyDatabase db;

        public KasapTests(CompanyDatabase db)
        {
            this.db = db;
            // Displayed texts compared below, such as the price type in the grid and the localized
            // message, depend on this language being loaded before any form is built.
            LanguageManager.Initialize("tr");
        }

        // ---- Ürün Fiyat Listesi ----

        [Fact]
        public void ProductPriceListSavesTwoLinesChangesAndDeletes()
        {
            int companyId = SignIn();
            var firm = AddFirm(companyId, "FL-001", "Kasap Müşterisi");
            var kuzu = AddProduct(companyId, "P-KUZU", "Kuzu But");
            var dana = AddProduct(companyId, "P-DANA", "Dana Kıyma");
            // Collects every message box shown during the test; their texts are joined into the
            // failure message of the delete check.
            var messages = new List<KasMessageForm>();

            using (var list = OpenList(new ProductPriceListForm()))
            {
                var view = MainView(list);
                // The row count is captured before the save so the check does not depend on rows
                // left by other tests in the shared database.
                int before = view.RowCount;
                // The card opens modally from btnNew; the handler fills the firm and two lines and
                // saves, and returning true keeps WithDialogs from cancelling it, while any other
                // dialog gets false and is cancelled.
                WithDialogs(messages, dialog =>
                {
                    if (!(dialog is ProductPriceListProcessForm card)) return false;
                    Field<LookUpEdit>(card, "lueFirm").EditValue = firm.ID;
                    AddLine(card, kuzu.ID, 450m);
                    AddLine(card, dana.ID, 380m);
                    ((SimpleButton)Find(card, "btnSave")).PerformClick();
                    return true;
                }, () => ((SimpleButton)Find(list, "btnNew")).PerformClick());
                // Pump does not fail on timeout; the asserts after it report a row that never
                // appeared.
                Pump(() => view.RowCount == before + 1);
                // LocateByValue gives a negative handle when no row matches, which the next assert
                // catches.
                int row = view.LocateByValue("FirmName", "Kasap Müşterisi");
                Assert.True(row >= 0);
                // No price type was chosen on the new card, so this checks the value the card
                // saves by default.
                Assert.Equal("Satış", view.GetRowCellDisplayText(row, "PriceType"));
                Assert.Equal("2", view.GetRowCellDisplayText(row, "LineCount"));

                view.FocusedRowHandle = row;
                WithDialogs(messages, dialog =>
                {
                    if (!(dialog is ProductPriceListProcessForm card)) return false;
                    var lines = (GridControl)Find(card, "gridLines");
                    Assert.Equal(2, ((GridView)lines.MainView).RowCount);
                    Field<ComboBoxEdit>(card, "cmbPriceType").EditValue = "Alış";
                    // A second line for a product already on the list must replace its price
                    // rather than add a third line: the database check below expects two lines,
                    // 470 for this product and 380 unchanged for the other.
                    AddLine(card, kuzu.ID, 470m);
                    ((SimpleButton)Find(card, "btnSave")).PerformClick();
                    return true;
                }, () => ((SimpleButton)Find(list, "btnEdit")).PerformClick());
                // The grid reloads after the modal card closes, so the cell is polled by firm name
                // instead of trusting the old row handle.
                Pump(() => view.GetRowCellDisplayText(view.LocateByValue("FirmName", "Kasap Müşterisi"), "PriceType") == "Alış");
                row = view.LocateByValue("FirmName", "Kasap Müşterisi");
                Assert.Equal("Alış", view.GetRowCellDisplayText(row, "PriceType"));

                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    var header = ctx.productPriceLists.Single(l => l.FirmId == firm.ID);
                    var prices = ctx.productPriceListDetails.Where(d => d.PriceListId == header.ID).ToDictionary(d => d.ProductId, d => d.Price);
                    Assert.Equal(2, prices.Count);
                    Assert.Equal(470m, prices[kuzu.ID]);
                    Assert.Equal(380m, prices[dana.ID]);
                }

                view.FocusedRowHandle = row;
                // Delete works on the focused row; its confirmation box is answered Yes by
                // WithDialogs, and no other dialog is expected, so the handler rejects every one.
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(list, "btnDelete")).PerformClick());
                Pump(() => view.RowCount == before);
                Assert.True(before == view.RowCount, string.Join(" | ", messages.Select(m => m.Message)));
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                Assert.False(ctx.productPriceLists.Any(l => l.FirmId == firm.ID));
                // Checking detail rows by product as well shows the delete removes the lines
                // together with the header.
                Assert.False(ctx.productPriceListDetails.Any(d => d.ProductId == kuzu.ID || d.ProductId == dana.ID));
            }
        }

        [Fact]
        public void PriceListWithoutAPriceTypeShowsTheMessageAndSavesNothing()
        {
            int companyId = SignIn();
            var firm = AddFirm(companyId, "FL-BOS", "Boş Liste Firması");
            var messages = new List<KasMessageForm>();
            using (var card = new ProductPriceListProcessForm())
            {
                // The card is shown on its own, not from a list, and its handle is awaited so its
                // controls exist before fields are set.
                card.Show();
                Pump(() => card.IsHandleCreated);
                Field<LookUpEdit>(card, "lueFirm").EditValue = firm.ID;
                // Clearing the price type is the failing input; the save must stop at validation.
                Field<ComboBoxEdit>(card, "cmbPriceType").EditValue = null;
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(card, "btnSave")).PerformClick());
                // The card stays open after the rejected save, and exactly one message box must
                // have been raised.
                Assert.True(card.Visible);
            }

            Assert.Single(messages);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                Assert.False(ctx.productPriceLists.Any(l => l.FirmId == firm.ID));
            }
        }

        // ---- Manuel Teklif ----

        [Fact]
        public void ManualOfferSavesTwoItemsChangesAndDeletes()
        {
            int companyId = SignIn();
            var firm = AddFirm(companyId, "MO-001", "Teklif Lokantası");
            var messages = new List<KasMessageForm>();

            using (var list = OpenList(new ManuelOfferListForm()))
            {
                var view = MainView(list);
                // The list starts empty because SignIn gave a company id no other test uses.
                Assert.Equal(0, view.RowCount);
                WithDialogs(messages, dialog =>
                {
                    // Picking the firm opens FirmListForSelect while this handler is still hooked;
                    // returning true leaves that dialog to PickFirm's own handler instead of
                    // cancelling it here.
                    if (dialog is FirmListForSelect) return true;
                    if (!(dialog is ManuelOfferProcessForm offer)) return false;
                    PickFirm(offer, "MO-001");
                    Assert.Equal("Teklif Lokantası", Field<ButtonEdit>(offer, "btnEditFirm").Text);
                    // The date is set explicitly so the later edit can be checked to keep it.
                    Field<DateEdit>(offer, "deOfferDate").DateTime = new DateTime(2026, 3, 2);
                    AddItem(offer, "Kuzu", "Kuzu Pirzola", 620m, "Kg");
                    AddItem(offer, "Dana", "Dana Antrikot", 540m, "Kg");
                    ((SimpleButton)Find(offer, "btnSave")).PerformClick();
                    return true;
                }, () => ((SimpleButton)Find(list, "btnNew")).PerformClick());
                Pump(() => view.RowCount == 1);
                Assert.Equal("Teklif Lokantası", view.GetRowCellDisplayText(0, "FirmName"));
                Assert.Equal("2", view.GetRowCellDisplayText(0, "LineCount"));

                // change: prices of the "Kuzu" group up by 10 %
                view.FocusedRowHandle = 0;
                WithDialogs(messages, dialog =>
                {
                    if (!(dialog is ManuelOfferProcessForm offer)) return false;
                    Assert.Equal(2, ((GridView)((GridControl)Find(offer, "gridControlList")).MainView).RowCount);
                    var groups = Field<CheckedComboBoxEdit>(offer, "checkedComboBoxGroups");
                    foreach (DevExpress.XtraEditors.Controls.CheckedListBoxItem item in groups.Properties.Items)
                        item.CheckState = Equals(item.Value, "Kuzu") ? CheckState.Checked : CheckState.Unchecked;
                    Field<RadioGroup>(offer, "radioGroupPriceType").EditValue = "yuzde";
                    // Percentage mode with 10 turns 620 into 620 × 1.10 = 682, the value asserted
                    // below.
                    Field<SpinEdit>(offer, "spinEditPriceChange").Value = 10m;
                    ((SimpleButton)Find(offer, "btnIncreasePrice")).PerformClick();
                    ((SimpleButton)Find(offer, "btnSave")).PerformClick();
                    return true;
                }, () => ((SimpleButton)Find(list, "btnEdit")).PerformClick());

                // The result is read from the database, not the grid, so the stored prices are
                // what is checked.
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    var header = ctx.manualOffers.Single(o => o.FirmID == firm.ID);
                    var prices = ctx.manualOfferDetails.Where(d => d.OfferID == header.ID).ToDictionary(d => d.ProductName, d => d.Price);
                    Assert.Equal(682m, prices["Kuzu Pirzola"]);
                    Assert.Equal(540m, prices["Dana Antrikot"]);
                    Assert.Equal(new DateTime(2026, 3, 2), header.OfferDate);   // the offer's date is kept by the change
                }

                view.FocusedRowHandle = 0;
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(list, "btnDelete")).PerformClick());
                Pump(() => view.RowCount == 0);
                Assert.Equal(0, view.RowCount);
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                Assert.False(ctx.manualOffers.Any(o => o.FirmID == firm.ID));
            }
        }

        [Fact]
        public void ManualOfferItemWithoutAGroupShowsTheMessageAndAddsNothing()
        {
            SignIn();
            var messages = new List<KasMessageForm>();
            using (var offer = new ManuelOfferProcessForm())
            {
                offer.Show();
                Pump(() => offer.IsHandleCreated);
                // A name without a chosen group is the failing input; btnAddProduct must show the
                // select-group message and add no row.
                Field<TextBox>(offer, "tbProductName").Text = "Gruptan Bağımsız";
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(offer, "btnAddProduct")).PerformClick());
                Assert.Equal(0, ((GridView)((GridControl)Find(offer, "gridControlList")).MainView).RowCount);
            }

            // Compares with the text of the localization key, so it follows whatever language
            // Initialize loaded.
            Assert.Equal(LanguageManager.T("Form.ManuelOffer.SelectProductGroup"), Assert.Single(messages).Message);
        }

        // ---- helpers ----

        private static void AddLine(ProductPriceListProcessForm card, int productId, decimal price)
        {
            // Sets product and price and presses the add button, the same steps a user takes; the
            // card decides whether the line is new or replaces one.
            Field<LookUpEdit>(card, "lueProduct").EditValue = productId;
            Field<SpinEdit>(card, "spinPrice").Value = price;
            ((SimpleButton)Find(card, "btnAddLine")).PerformClick();
        }

        private static void AddItem(ManuelOfferProcessForm offer, string group, string name, decimal price, string unit)
        {
            var cmb = Field<ComboBoxEdit>(offer, "cmbProductGroup");
            // IndexOf gives -1 for an unknown group, which leaves nothing selected rather than
            // throwing.
            cmb.SelectedIndex = cmb.Properties.Items.IndexOf(group);
            Field<TextBox>(offer, "tbProductName").Text = name;
            Field<CalcEdit>(offer, "cePrice").Value = price;
            Field<TextBox>(offer, "teUnit").Text = unit;
            ((SimpleButton)Find(offer, "btnAddProduct")).PerformClick();
        }

        /// <summary>The firm button of the offer, picking the firm in FirmListForSelect by its code.</summary>
        private static void PickFirm(ManuelOfferProcessForm offer, string code)
        {
            var edit = Field<ButtonEdit>(offer, "btnEditFirm");
            // Records that the handler ran, so a button that opens no dialog fails the assert at
            // the end instead of passing unnoticed.
            bool picked = false;
            // With a null list, message boxes during the pick are still answered but not recorded.
            WithDialogs(null, dialog =>
            {
                if (!(dialog is FirmListForSelect select)) return false;
                var view = (GridView)((GridControl)Find(select, "gridControlList")).MainView;
                // The selection list fills its grid after showing, so rows are awaited before the
                // code is located.
                Pump(() => view.RowCount > 0);
                view.FocusedRowHandle = view.LocateByValue("Code", code);
                ((SimpleButton)Find(select, "btnSelect")).PerformClick();
                picked = true;
                return true;
            }, () => edit.PerformClick(edit.Properties.Buttons[0]));
            Assert.True(picked, "FirmListForSelect did not open");
        }

        private int SignIn()
        {
            // Seeding Random from a new Guid's hash gives a different id per call even when tests
            // start in the same tick; ids fall in 100000 to 999998 because Next's upper bound is
            // exclusive.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            MainForm.ConnectionString = db.ConnectionString;
            // The session is static on MainForm, so forms opened afterwards work under this
            // company id; each test must sign in before building forms.
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Test Şirketi");
            return companyId;
        }

        private Firm AddFirm(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // The firm carries the test's company id, so it belongs only to this test's data.
                var firm = new Firm { Code = code, Definition = name, Status = true, CompanyId = companyId };
                ctx.firms.Add(firm);
                ctx.SaveChanges();
                // After SaveChanges the entity holds its database ID, which the tests use to set
                // lookups and query rows.
                return firm;
            }
        }

        private Product AddProduct(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var product = new Product { Code = code, Name = name, Status = true, CompanyId = companyId };
                ctx.products.Add(product);
                ctx.SaveChanges();
                return product;
            }
        }

        private static T OpenList<T>(T form) where T : BaseListForm
        {
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            // The grid gets its columns after Show, so they are awaited; the extra DoEvents runs
            // messages queued by that load.
            Pump(() => view.Columns.Count > 0 && form.IsHandleCreated);
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// mainGridView is a non-public field of BaseListForm, read on that declaring type so it
        /// works for any derived list form.
        /// </summary>
        private static GridView MainView(BaseListForm form) =>
            (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        private static T Field<T>(object owner, string name)
        {
            // Type.GetField does not return private fields declared on base types, so the loop
            // walks up the hierarchy and the most derived match wins.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            // A missing name throws here; a field of another type throws InvalidCastException in
            // the cast above.
            throw new InvalidOperationException(name + " not found");
        }

        private static Control Find(Control parent, string name)
        {
            // Searches all nested containers; when several controls share the name, the first
            // found is used.
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return found[0];
        }

        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 10 ms for at most 20 seconds and never throws on timeout; callers assert
            // the condition themselves.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // One more pass lets handlers queued by the step that met the condition run before the
            // caller continues.
            Application.DoEvents();
        }

        /// <summary>Runs an action; message boxes are recorded and answered OK / Yes, other dialogs go to the handler
        /// and one it does not take is cancelled.</summary>
        private static void WithDialogs(List<KasMessageForm> messages, Func<Form, bool> handle, Action action)
        {
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                // Message boxes never reach the handle callback: they are recorded when a list was
                // passed and answered at once.
                if (dialog is KasMessageForm box)
                {
                    messages?.Add(box);
                    // OK-only boxes get OK; any other button set gets Yes, which confirms deletes.
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                // Setting DialogResult on a modal form closes it, so an unexpected dialog cannot
                // block the action.
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                // Removing the handler in finally keeps a failing action from leaving it hooked
                // for later tests; nested calls, as in PickFirm, add a second handler, and both
                // see each dialog while both are hooked.
                XtraForm.DialogShown -= handler;
            }
        }
    }
}

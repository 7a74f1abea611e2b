using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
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
    /// Satış Yönetimi (issue 13b): quotes, orders and waybills through their own screens as the menu opens them, the
    /// totals, VAT, discounts and expenses, numbering, status changes and stock effects on the saved rows.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class Sales2Tests
    {
        private readonly CompanyDatabase db;

        public Sales2Tests(CompanyDatabase db)
        {
            this.db = db;
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void QuoteWithTwoLinesIsSavedChangedAndDeletedFromTheQuoteList()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "M-" + companyId, "Teklif Müşterisi");
            AddProduct(companyId, "P1-" + companyId, "Masa", 100m);
            AddProduct(companyId, "P2-" + companyId, "Sandalye", 50m);
            var messages = new List<string>();
            string number = null;

            using (var list = OpenList(new QuoteListForm()))
            {
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is QuoteProcessForm form)) return false;
                    number = WaitForNumber(form, "txtQuoteNumber");
                    Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId = firmId;
                    var lines = DetailView(form, "gridControlDetails");
                    EnterProduct(lines, "P1-" + companyId, 2m);
                    Invoke(form, "AddAdjustmentRow", (int)ItemType.Discount, false);
                    lines.SetRowCellValue(1, "AdjustmentRate", 10m);
                    EnterProduct(lines, "P2-" + companyId, 1m);
                    AddExpenseOrDiscount(form, LanguageManager.T("Common.Expense"), 30m);
                    AddExpenseOrDiscount(form, LanguageManager.T("Common.Discount"), 20m);
                    Click(form, "btnSave");
                    return true;
                }, () => Click(list, "btnNewTransaction"));
                Assert.Empty(messages);

                var view = MainView(list);
                Pump(() => Handle(view, "QuoteNumber", number) >= 0);
                int handle = Handle(view, "QuoteNumber", number);
                Assert.True(handle >= 0, "the new quote shows in its list");

                // changed: approved, the second line's quantity raised
                view.FocusedRowHandle = handle;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is QuoteProcessForm form)) return false;
                    var lines = DetailView(form, "gridControlDetails");
                    Pump(() => lines.RowCount == 3);
                    Field<ComboBoxEdit>(form, "cmbStatus").SelectedIndex = (int)QuoteStatus.Approved;
                    lines.SetRowCellValue(2, nameof(QuoteDetail.Quantity), 3m);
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
                    Assert.Equal(new[] { 2m, 10m, 3m }, details.Select(d => d.Quantity));
                }

                // deleted, after the program's question
                Pump(() => Handle(view, "QuoteNumber", number) >= 0);
                view.FocusedRowHandle = Handle(view, "QuoteNumber", number);
                view.SelectRow(view.FocusedRowHandle);
                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                Assert.Equal(LanguageManager.T("Form.Quote.DeleteSuccess"), messages.Last());
                Pump(() => Handle(view, "QuoteNumber", number) < 0);
                Assert.True(Handle(view, "QuoteNumber", number) < 0);
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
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
            using (var form = new QuoteProcessForm(1, true))
            {
                form.Show();
                first = WaitForNumber(form, "txtQuoteNumber");
                Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId = firmId;
                var lines = DetailView(form, "gridControlDetails");
                EnterProduct(lines, "P1-" + companyId, 2m);
                lines.SetRowCellValue(0, nameof(QuoteDetail.VatRate), 20m);
                Invoke(form, "AddAdjustmentRow", (int)ItemType.Discount, false);
                lines.SetRowCellValue(1, "AdjustmentRate", 10m);
                EnterProduct(lines, "P2-" + companyId, 1m);
                lines.SetRowCellValue(2, nameof(QuoteDetail.VatRate), 10m);
                AddExpenseOrDiscount(form, LanguageManager.T("Common.Expense"), 30m);
                AddExpenseOrDiscount(form, LanguageManager.T("Common.Discount"), 20m);

                // 200 - 10 % = 180 (VAT 20 % = 36) + 50 (VAT 10 % = 5); expenses 30, discounts 20 + 20
                var expected = new[] { 250m, 41m, 30m, -40m, 281m };
                Assert.Equal(expected, Totals(form));
                Assert.Equal(-20m, lines.GetRowCellValue(1, "Amount"));
                Assert.Equal(55m, lines.GetRowCellValue(2, "AmountWithVat"));

                var messages = new List<string>();
                Dialogs(messages, d => false, () => Click(form, "btnSave"));
                Pump(() => !form.Visible);
                Assert.Empty(messages);
                quoteId = Field<int>(form, "QuoteID");
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var details = ctx.quoteDetails.Where(d => d.QuoteId == quoteId).OrderBy(d => d.LineNr).ToList();
                Assert.Equal(new[] { 1, 2, 3 }, details.Select(d => d.LineNr));
                Assert.Equal(new[] { (int)ItemType.ProductOrService, (int)ItemType.Discount, (int)ItemType.ProductOrService }, details.Select(d => d.ItemType));
                Assert.Equal(20m, details[1].UnitPrice);
                Assert.Equal(30m, ctx.quoteGeneralExpenses.Single(x => x.QuoteId == quoteId).ExpenseAmount);
                Assert.Equal(20m, ctx.quoteGeneralDiscounts.Single(x => x.QuoteId == quoteId).DiscountAmount);
            }

            // the saved quote opens with the same totals; the next new quote takes the next number
            using (var form = new QuoteProcessForm(quoteId, false))
            {
                form.Show();
                Pump(() => DetailView(form, "gridControlDetails").RowCount == 3 && Totals(form).Last() == 281m);
                Assert.Equal(new[] { 250m, 41m, 30m, -40m, 281m }, Totals(form));
            }
            using (var form = new QuoteProcessForm(1, true))
            {
                form.Show();
                string next = WaitForNumber(form, "txtQuoteNumber");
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
                form.Show();
                string number = WaitForNumber(form, "txtQuoteNumber");
                EnterProduct(DetailView(form, "gridControlDetails"), "P1-" + companyId, 1m);
                var messages = new List<string>();
                Dialogs(messages, d => false, () => Click(form, "btnSave"));
                Assert.Equal(new[] { LanguageManager.T("Validation.SelectFirm") }, messages);
                Assert.True(form.Visible);
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    Assert.False(ctx.quotes.Any(q => q.QuoteNumber == number));
                }
            }
        }

        // ---------- helpers ----------

        /// <summary>Signs a user in to a company of its own, as the login does.</summary>
        private int SignIn()
        {
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Satış Şirketi");
            return companyId;
        }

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

        /// <summary>Types a product code into the new-item row of a document's lines, as a user does, then the quantity.</summary>
        private static void EnterProduct(GridView lines, string code, decimal quantity)
        {
            lines.AddNewRow();
            int handle = lines.FocusedRowHandle;
            var codeEdit = (RepositoryItemButtonEdit)lines.Columns["ProductCode"].ColumnEdit;
            using (var editor = new ButtonEdit())
            {
                editor.Text = code;
                typeof(RepositoryItem).GetMethod("RaiseValidating", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(codeEdit, new object[] { editor, new CancelEventArgs() });
            }
            lines.SetRowCellValue(handle, "Quantity", quantity);
        }

        private static void AddExpenseOrDiscount(Form form, string type, decimal amount)
        {
            var view = DetailView(form, "gridControlExpensesDiscounts");
            view.AddNewRow();
            view.SetRowCellValue(view.FocusedRowHandle, "Type", type);
            view.SetRowCellValue(view.FocusedRowHandle, "Amount", amount);
        }

        private static decimal[] Totals(Form form)
        {
            var view = DetailView(form, "gridControlTotals");
            return Enumerable.Range(0, view.RowCount).Select(h => Convert.ToDecimal(view.GetRowCellValue(h, "Amount"))).ToArray();
        }

        private static int Sequence(string number)
        {
            return int.Parse(number.Substring(number.LastIndexOf('-') + 1));
        }

        private static string WaitForNumber(Form form, string name)
        {
            var number = Get<TextEdit>(form, name);
            Pump(() => !string.IsNullOrEmpty(number.Text));
            return number.Text;
        }

        private static GridView DetailView(object form, string gridName)
        {
            return (GridView)Field<GridControl>(form, gridName).MainView;
        }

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
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            Pump(() => view.Columns.Count > 0 && view.Columns.All(c => c.Caption != null));
            Application.DoEvents();
            return form;
        }

        private static GridView MainView(BaseListForm form)
        {
            return (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static T Get<T>(Control parent, string name) where T : Control
        {
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return (T)found[0];
        }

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
            Get<SimpleButton>(parent, name).PerformClick();
        }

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
        /// dialogs go to the handler, and one the handler does not take is cancelled. A document dialog whose (async)
        /// save has not closed it after 30 seconds is cancelled, so that a failed save fails the test instead of hanging.
        /// </summary>
        private static void Dialogs(List<string> messages, Func<Form, bool> handle, Action action)
        {
            var open = new List<Form>();
            var watchdog = new Timer { Interval = 30000 };
            watchdog.Tick += (s, e) =>
            {
                watchdog.Stop();
                foreach (var form in open.Where(f => f.Visible).ToList())
                {
                    messages.Add("timeout: " + form.GetType().Name);
                    form.DialogResult = DialogResult.Cancel;
                }
            };
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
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
                open.Add(dialog);
                watchdog.Start();
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                XtraForm.DialogShown -= handler;
                watchdog.Dispose();
            }
        }
    }
}

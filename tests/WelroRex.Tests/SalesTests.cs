/*
 * Opens the quote list and a new quote screen after SignIn puts a randomly numbered company into
 * MainForm's static session. The list test adds a draft sales quote for that company through the
 * context, then waits with Pump until the list's private mainGridView shows it. The new-quote test
 * waits until the form has filled its number box.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// Satış Yönetimi: the quote list as the menu opens it, and a new quote as its "Yeni" button opens it.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class SalesTests
    {
        private readonly CompanyDatabase db;

        public SalesTests(CompanyDatabase db)
        {
            this.db = db;
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void QuoteListShowsTheCompanysQuotes()
        {
            SignIn();
            // A random six-character suffix keeps this number from matching a quote written by
            // another test or run.
            string number = "TKL-T-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                ctx.quotes.Add(new Quote
                {
                    QuoteNumber = number,
                    QuoteDate = DateTime.Today,
                    DocumentType = DocumentType.Satis,
                    Status = QuoteStatus.Draft,
                    CreateDate = DateTime.Now,
                    CreatedBy = "tester",
                    CompanyId = MainForm.ActiveCompanyId
                });
                ctx.SaveChanges();
            }

            using (var form = new QuoteListForm())
            {
                form.Show();
                var view = MainView(form);
                // Pump gives the list time to load. Contains is used, so other rows in the list
                // would not break the test.
                Pump(() => view.RowCount > 0);
                var numbers = Enumerable.Range(0, view.RowCount).Select(h => Convert.ToString(view.GetRowCellValue(h, "QuoteNumber"))).ToList();
                Assert.Contains(number, numbers);
            }
        }

        [Fact]
        public void NewQuoteOpensWithItsNextNumber()
        {
            SignIn();
            using (var form = new QuoteProcessForm())
            {
                form.Show();
                var txtNumber = (TextEdit)form.Controls.Find("txtQuoteNumber", true).Single();
                // The number is filled during load. Only its prefix is checked, because the
                // counter depends on quotes numbered before.
                Pump(() => !string.IsNullOrEmpty(txtNumber.Text));
                Assert.StartsWith("TKL-", txtNumber.Text);
            }
        }

        private void SignIn()
        {
            // A five-digit company id from a Random seeded by a GUID hash; it only has to differ
            // from the ids other tests use.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(10000, 99999);
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Test Şirketi");
        }

        private static GridView MainView(BaseListForm form)
        {
            // mainGridView is a private field of BaseListForm, so it is read through that type and
            // not through the derived form's.
            var field = typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic);
            return (GridView)field.GetValue(form);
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
    }
}

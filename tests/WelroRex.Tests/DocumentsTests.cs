/*
 * Exercises three document features of the program against a database shared through the
 * CompanyDatabase collection. Each test signs in under a random company number, seeds firms, a
 * warehouse, products and invoices directly through SuiteDbContext, then opens the real form and
 * drives it. Dialogs hooks XtraForm.DialogShown for the length of one action. It answers message
 * boxes and collects their texts for failure messages, and passes any other window (template
 * chooser, report preview, designer or input box) to the test's callback. Results are checked in
 * the analysis grid, the preview's page texts, the exported PDF bytes and the saved report
 * template row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraReports.UI;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms;
using WelroRex.Forms.Base;
using WelroRex.Forms.Reports;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// Documents out of the program's own screens: the profit analysis of saved sales invoices (Satış Raporları >
    /// Kârlılık Analizi), printing an invoice from Fatura Yönetimi through the report preview and a PDF, and the
    /// shelf-label template designed from Perakende > Raf Etiketleri and saved. Each test signs in to a company of its own.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class DocumentsTests
    {
        /// <summary>
        /// Fixture shared by every test in the collection; only its connection string is used here.
        /// </summary>
        private readonly CompanyDatabase db;

        public DocumentsTests(CompanyDatabase db)
        {
            this.db = db;
            // Turkish is loaded for each test instance, so LanguageManager.T returns the captions
            // the forms show, and lookups of buttons and dialogs by text match them.
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void ProfitAnalysisShowsTheSalesLessTheAverageCostOfTheSavedSalesInvoices()
        {
            // A company of its own keeps this test's rows apart from other tests in the shared
            // database.
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "KA-01", "Kârlılık Müşterisi");
            int warehouseId = AddWarehouse(companyId);
            // Average costs of 60 and 30 are multiplied by the quantity sold to give the cost
            // column.
            int productA = AddProduct(companyId, "KA-A", "Kârlı Kalem", 60m);
            int productB = AddProduct(companyId, "KA-B", "Zararlı Kalem", 30m);
            // a sale of 2 x 150 and 4 x 25; a purchase invoice is no sale and stays out
            AddInvoice(companyId, firmId, warehouseId, InvoiceType.Satis, "S", (productA, 2m, 150m), (productB, 4m, 25m));
            AddInvoice(companyId, firmId, warehouseId, InvoiceType.Alis, "A", (productA, 5m, 60m));

            var messages = new List<string>();
            using (var report = new KarlilikAnaliziRaporForm())
            {
                report.Show();
                Pump(() => report.IsHandleCreated);
                // The callback declines every other window, so it is cancelled; message texts are
                // kept so the assert below can show them when the grid holds the wrong rows.
                Dialogs(messages, dialog => false, () => ExecuteButton(report).PerformClick());
                var view = Field<GridView>(report, "_gridView");
                // Maps each row's product code to its row handle; a repeated code would make
                // ToDictionary throw.
                var rows = Enumerable.Range(0, view.RowCount).ToDictionary(h => (string)view.GetRowCellValue(h, "GroupKey1"));
                Assert.True(rows.Keys.OrderBy(k => k).SequenceEqual(new[] { "KA-A", "KA-B" }), string.Join(", ", rows.Keys) + " | " + string.Join(" | ", messages));
                int a = rows["KA-A"], b = rows["KA-B"];
                Assert.Equal(2m, view.GetRowCellValue(a, "SalesQty"));
                // For KA-A, sales are 2 x 150 = 300 and cost is 2 x 60 = 120, so profit is 180 and
                // the margin is 180 / 300 = 60 percent.
                Assert.Equal(300m, view.GetRowCellValue(a, "SalesAmount"));
                Assert.Equal(120m, view.GetRowCellValue(a, "CostAmount"));
                Assert.Equal(180m, view.GetRowCellValue(a, "Profit"));
                Assert.Equal(60m, view.GetRowCellValue(a, "ProfitMargin"));
                // For KA-B, sales are 4 x 25 = 100 and cost is 4 x 30 = 120, so profit is 100 -
                // 120 = -20.
                Assert.Equal(100m, view.GetRowCellValue(b, "SalesAmount"));
                Assert.Equal(120m, view.GetRowCellValue(b, "CostAmount"));
                Assert.Equal(-20m, view.GetRowCellValue(b, "Profit"));
                Assert.Equal(new[] { 0, 1 }, new[] { a, b });                     // the more profitable first

                // by customer: one row of both lines
                Field<ComboBoxEdit>(report, "_filterGroupBy").SelectedIndex = 1;
                Dialogs(messages, dialog => false, () => ExecuteButton(report).PerformClick());
                Assert.Equal(1, view.RowCount);
                Assert.Equal("Kârlılık Müşterisi", view.GetRowCellValue(0, "GroupKey2"));
                // Both lines add up: sales 300 + 100 = 400, and profit 180 + (-20) = 160.
                Assert.Equal(400m, view.GetRowCellValue(0, "SalesAmount"));
                Assert.Equal(160m, view.GetRowCellValue(0, "Profit"));
            }
        }

        [Fact]
        public void InvoicePrintShowsThePreviewAndWritesAPdfWithTheInvoicesFields()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "YZ-01", "Yazdırma Müşterisi");
            int warehouseId = AddWarehouse(companyId);
            int productId = AddProduct(companyId, "YZ-A", "Baskı Kalemi", 0m);
            string number = AddInvoice(companyId, firmId, warehouseId, InvoiceType.Satis, "Y", (productId, 3m, 40m));

            var messages = new List<string>();
            // Set by the callback when the preview opens; if it is still null afterwards, no
            // preview appeared.
            IList<IList<string>> shown = null;
            // A GUID in the file name keeps parallel or repeated runs from writing to the same
            // PDF.
            string pdf = Path.Combine(Path.GetTempPath(), "welrorex_print_" + Guid.NewGuid().ToString("N") + ".pdf");
            using (var list = OpenList(new InvoiceListForm(new[] { InvoiceType.Satis, InvoiceType.SatisIade })))
            {
                var view = MainView(list);
                // Pump also returns after 20 seconds; if the row never appears, the focus and the
                // print below fail.
                Pump(() => view.RowCount == 1);
                // The print acts on the focused row, which is the seeded invoice.
                view.FocusedRowHandle = 0;
                // OnPrintRecord is a non-public instance method, so it is invoked by reflection
                // inside the action.
                Dialogs(messages, dialog =>
                {
                    if (dialog.Text == LanguageManager.T("Common.SelectReportTemplate"))
                    {
                        // the template chooser: "Şablon Seç" previews the default template of sales invoices
                        var select = AllControls(dialog).OfType<SimpleButton>().First(b => b.Text == LanguageManager.T("Form.ReportTemplate.Select"));
                        select.PerformClick();
                        return true;
                    }
                    if (dialog is ReportPreviewForm preview)
                    {
                        shown = preview.PageTexts;
                        // Exported before OK closes the preview, while its Report is still at
                        // hand.
                        preview.Report.ExportToPdf(pdf);
                        preview.OkButton.PerformClick();
                        return true;
                    }
                    // Declined windows are cancelled by Dialogs.
                    return false;
                }, () => typeof(InvoiceListForm).GetMethod("OnPrintRecord", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, null));
            }

            Assert.True(shown != null, "no preview: " + string.Join(" | ", messages));
            // Single requires the invoice to fill exactly one page.
            var texts = shown.Single();
            Assert.Contains("Yazdırma Müşterisi", texts);
            // The invoice number and today's date, formatted dd.MM.yyyy, must appear in the same
            // text element.
            Assert.Contains(texts, t => t.Contains(number) && t.Contains(DateTime.Today.ToString("dd.MM.yyyy")));
            // The line total 3 x 40 = 120, formatted with the current culture's n2 pattern.
            Assert.Contains(texts, t => t.Contains(120m.ToString("n2")));
            var bytes = File.ReadAllBytes(pdf);
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(bytes, 0, 4));
            // Matches a page object and not the /Pages tree, since the character after /Page must
            // not be s, so the PDF holds at least one page.
            Assert.Matches("/Type ?/Page[^s]", Encoding.ASCII.GetString(bytes));
            // Only reached when every assert passed.
            File.Delete(pdf);
        }

        [Fact]
        public void ShelfLabelDesignOpensTheTemplateInTheDesignerAndSavesIt()
        {
            SignIn();
            // A unique name lets the Single lookup below find only this run's template.
            string name = "Raf Etiketi " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var messages = new List<string>();
            IList<IList<string>> designed = null;
            using (var form = new RetailLabelForm())
            {
                form.Show();
                Pump(() => form.IsHandleCreated);
                var toolbar = Field<ToolStrip>(form, "toolbar");
                // Found by its localized caption; First throws if the toolbar has no such button.
                var design = toolbar.Items.OfType<ToolStripButton>().First(b => b.Text == LanguageManager.T("Form.RetailLabel.DesignReport"));
                Dialogs(messages, dialog =>
                {
                    if (dialog is ReportPreviewForm designer)
                    {
                        // the designer window with the label template; closed without OK it asks to save (Yes)
                        designed = designer.PageTexts;
                        designer.Close();
                        return true;
                    }
                    if (dialog is XtraInputBox.InputBoxForm input)
                    {
                        // The input box asks for the template name, and the unique name is typed
                        // in.
                        input.Editor.Text = name;
                        input.OkButton.PerformClick();
                        return true;
                    }
                    return false;
                }, () => design.PerformClick());
                // The label form itself must still exist after the designer is closed.
                Assert.False(form.IsDisposed);
            }

            Assert.True(designed != null, "the designer did not open: " + string.Join(" | ", messages));
            Assert.Contains("RetailLabel", designed.SelectMany(p => p));
            // The saved notice is shown as a message box, so its text is collected in messages.
            Assert.Contains(LanguageManager.T("Form.ReportTemplate.TemplateSaved"), messages);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var saved = ctx.reportTemplates.Single(t => t.Name == name);
                Assert.Equal("RetailLabel", saved.Type);
                Assert.True(saved.IsActive);
                Assert.True(saved.IsDefault);
                // The saved template must also appear in the designer's list for this type.
                Assert.Contains(ReportDesignerForm.GetAvailableTemplates("RetailLabel"), t => t.ID == saved.ID);
                var report = new XtraReport();
                // Loading the stored XML into a fresh report and finding RetailLabel in its pages
                // shows that the saved bytes form a usable layout.
                using (var layout = new MemoryStream(saved.ReportLayout)) report.LoadLayoutFromXml(layout);
                Assert.Contains("RetailLabel", report.GetPageTexts().SelectMany(p => p));
            }
        }

        // ---- helpers ----

        private int SignIn()
        {
            // A Random seeded from a GUID hash gives a six-digit company number for each test; two
            // tests can draw the same number, though this is unlikely.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            MainForm.ConnectionString = db.ConnectionString;
            // Both calls go through MainForm's static members, so every form opened later in the
            // process sees this session until the next SignIn replaces it.
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Belge Şirketi");
            return companyId;
        }

        private int AddFirm(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var firm = new Firm { Code = code, Definition = name, Status = true, CompanyId = companyId };
                ctx.firms.Add(firm);
                // SaveChanges fills the generated ID that is returned below.
                ctx.SaveChanges();
                return firm.ID;
            }
        }

        internal int AddWarehouse(int companyId)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Code and name are built from the company number, so company 123456 gets
                // warehouse D123456.
                var w = new Warehouse { Code = "D" + companyId, Name = "Depo " + companyId, CompanyId = companyId, IsActive = true };
                ctx.warehouses.Add(w);
                ctx.SaveChanges();
                return w.ID;
            }
        }

        internal int AddProduct(int companyId, string code, string name, decimal averageCost)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var p = new Product { Code = code, Name = name, Status = true, CompanyId = companyId, AverageCost = averageCost };
                ctx.products.Add(p);
                ctx.SaveChanges();
                return p.ID;
            }
        }

        internal string AddInvoice(int companyId, int firmId, int warehouseId, InvoiceType type, string prefix, params (int product, decimal quantity, decimal price)[] lines)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var invoice = new Invoice
                {
                    InvoiceNumber = prefix + "-" + companyId,
                    InvoiceDate = DateTime.Today,
                    InvoiceType = type,
                    FirmId = firmId,
                    WarehouseId = warehouseId,
                    CompanyId = companyId,
                    Status = true,
                    CreateDate = DateTime.Now,
                    CreatedBy = "tester"
                };
                ctx.invoices.Add(invoice);
                // Saved first so that invoice.ID exists for the detail lines' InvoiceId.
                ctx.SaveChanges();
                int nr = 0;
                // Line numbers run 1, 2, ... in argument order, and every line gets ItemType 1 and
                // a VAT rate of 20.
                foreach (var line in lines)
                    ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = invoice.ID, LineNr = ++nr, ItemType = 1, ProductId = line.product, Quantity = line.quantity, UnitPrice = line.price, VatRate = 20m });
                ctx.SaveChanges();
                // The number is the prefix, a dash and the company number, for example S-123456,
                // so two invoices with the same prefix in one company would share a number.
                return invoice.InvoiceNumber;
            }
        }

        private static SimpleButton ExecuteButton(BaseReportForm report)
        {
            // Matched by caption, so it relies on the Turkish texts loaded in the constructor;
            // First throws if no button matches.
            return AllControls(report).OfType<SimpleButton>().First(b => b.Text == LanguageManager.T("Report.Generate"));
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            // Depth-first: each control is yielded before its own children.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var d in AllControls(c)) yield return d;
            }
        }

        private static T OpenList<T>(T form) where T : BaseListForm
        {
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            // Columns appearing in the view show that the list has set up its grid.
            Pump(() => view.Columns.Count > 0 && form.IsHandleCreated);
            Application.DoEvents();
            return form;
        }

        private static GridView MainView(BaseListForm form)
        {
            // mainGridView is a non-public field of the base class, read by reflection.
            return (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static T Field<T>(object owner, string name)
        {
            // Walks up the base types because GetField with NonPublic does not return private
            // fields declared on a base class.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new InvalidOperationException(name + " not found");
        }

        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Gives up after 20 seconds without failing; callers check the outcome themselves.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // One last pump processes anything posted when the condition became true.
            Application.DoEvents();
        }

        /// <summary>
        /// Runs an action; the program's message boxes are answered OK / Yes and their texts recorded, other dialogs go
        /// to the handler, and one the handler does not take is cancelled.
        /// </summary>
        private static void Dialogs(List<string> messages, Func<Form, bool> handle, Action action)
        {
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box.Message);
                    // OK-only boxes get OK and all others Yes, so questions such as the save
                    // prompt after the designer closes are accepted.
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                if (dialog is XtraMessageBox.MessageBoxForm plain)
                {
                    messages.Add(plain.Message);
                    // Only the make-default question is answered Yes; this is why the shelf-label
                    // template is saved as the default, which its test checks through IsDefault.
                    plain.DialogResult = plain.Message == LanguageManager.T("Form.ReportTemplate.MakeDefault") ? DialogResult.Yes : DialogResult.OK;
                    return;
                }
                // Windows the callback declines are cancelled so their modal loop returns.
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                // Detached in finally so a failing action leaves no handler attached for later
                // tests.
                XtraForm.DialogShown -= handler;
            }
        }
    }
}

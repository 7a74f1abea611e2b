/*
 * Exercises the shared list, edit, lookup, report and export building blocks, both on real screens
 * and on small test forms declared at the end of the class. Tests that touch data call SignIn for
 * a company of their own and add marketplace sync logs or firms through the context. OpenList then
 * shows a list form and pumps messages until its grid is filled and focused. Dialogs opened by an
 * action are caught through XtraForm.DialogShown in WithDialogs, where each test's handler fills
 * or answers them, and WithMessages narrows that to message boxes. Private members such as
 * mainGridView and the context menu field cgi are read by reflection, and key presses are raised
 * through Control's protected OnKeyDown.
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
using OfficeOpenXml;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Forms.Marketplace;
using WelroRex.Forms.Security;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// The shared screen classes on a database prepared by the program's start-up code: a list screen on
    /// BaseListForm shows its rows, its "İşlem Geçmişi" item opens AuditLogListForm with the row's entries, the firm
    /// lookup returns the picked firm, ExportManager writes the grid to a file that reads back; then the rules of the
    /// base classes that can break (validation refusing to save, numbering).
    /// </summary>
    [Collection("CompanyDatabase")]
    public class ScreenInfrastructureTests
    {
        private readonly CompanyDatabase db;

        public ScreenInfrastructureTests(CompanyDatabase db)
        {
            this.db = db;
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void ListScreenShowsItsRows()
        {
            // Two logs for a fresh company, so the list must show exactly these two rows.
            int companyId = SignIn();
            var logs = AddSyncLogs(companyId, "Stok gönderilemedi", "Fiyat reddedildi");

            using (var form = OpenList(new MarketplaceSyncLogForm()))
            {
                var view = MainView(form);
                Assert.Equal(2, view.RowCount);
                // The title and the column caption come from the screen's Turkish texts; the ID
                // column exists but is hidden.
                Assert.Equal("Senkronizasyon Geçmişi", form.Text);
                Assert.Equal("Hata Detayı", view.Columns["ErrorDetails"].Caption);
                // Display texts are sorted because row order is checked on its own below: row 0
                // must be the log with the higher ID, so the list shows the newest first.
                var shown = Enumerable.Range(0, view.RowCount).Select(h => view.GetRowCellDisplayText(h, "ErrorDetails")).OrderBy(t => t).ToList();
                Assert.Equal(new[] { "Fiyat reddedildi", "Stok gönderilemedi" }, shown);
                Assert.False(view.Columns["ID"].Visible);
                Assert.Equal(logs.Max(l => l.ID), ((MarketplaceSyncLog)view.GetRow(0)).ID);
            }
        }

        [Fact]
        public void AuditHistoryItemOpensTheRowsEntries()
        {
            // The row is inserted and then updated in a second context, which gives one Insert and
            // one Update audit entry for it.
            int companyId = SignIn();
            var log = AddSyncLogs(companyId, "İlk deneme").Single();
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                ctx.marketplaceSyncLogs.Find(log.ID).ErrorDetails = "İkinci deneme";
                ctx.SaveChanges();
            }

            using (var form = OpenList(new MarketplaceSyncLogForm()))
            {
                var view = MainView(form);
                // The context menu acts on the focused row, so focus goes to the log's row,
                // located by ID.
                view.FocusedRowHandle = view.LocateByValue("ID", log.ID);

                // The menu is BaseListForm's private cgi field. Its item is matched by the
                // localized Audit History text, not by position.
                var menu = (ContextMenuStrip)typeof(BaseListForm).GetField("cgi", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                var item = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == LanguageManager.T("Common.AuditHistory"));

                var entries = new List<AuditLog>();
                AuditLogListForm opened = null;
                // The handler takes only the AuditLogListForm: it waits for its rows, copies them
                // and closes it. Any other dialog is cancelled.
                WithDialogs(dialog =>
                {
                    opened = dialog as AuditLogListForm;
                    if (opened == null) return false;
                    var auditView = MainView(opened);
                    Pump(() => auditView.RowCount > 0);
                    for (int h = 0; h < auditView.RowCount; h++) entries.Add((AuditLog)auditView.GetRow(h));
                    opened.Close();
                    return true;
                }, () => item.PerformClick());

                Assert.NotNull(opened);
                // Actions are sorted before comparing because the audit list's order is not
                // checked. Both entries name this log's ID and table, the update lists the changed
                // column, and the user comes from SignIn's session.
                Assert.Equal(new[] { "Insert", "Update" }, entries.Select(e => e.Action).OrderBy(a => a).ToArray());
                Assert.All(entries, e => Assert.Equal(log.ID, e.RecordId));
                Assert.All(entries, e => Assert.Equal("MarketplaceSyncLog", e.TableName));
                Assert.Contains("ErrorDetails", entries.Single(e => e.Action == "Update").ChangedColumns);
                Assert.Equal("tester", entries[0].UserLogin);
            }
        }

        [Fact]
        public void FirmLookupOpensTheListAndReturnsThePickedFirm()
        {
            // Two active firms for a new company. The data source is limited to that company, so
            // the list must show exactly two.
            int companyId = SignIn();
            int secondId;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                ctx.firms.Add(new Firm { Code = "LK-001", Definition = "Birinci Ticaret", Status = true, CompanyId = companyId });
                var second = new Firm { Code = "LK-002", Definition = "İkinci Sanayi", Status = true, CompanyId = companyId };
                ctx.firms.Add(second);
                ctx.SaveChanges();
                secondId = second.ID;
            }

            using (var host = new XtraForm())
            {
                // The lookup edit is hosted in a shown form; pressing its first button opens the
                // lookup list.
                var edit = new FirmLookupButtonEdit { DataSource = new FirmLookupDataSource(db.ConnectionString, companyId: companyId), Width = 300 };
                host.Controls.Add(edit);
                host.Show();

                int listed = -1;
                bool opened = false;
                // The list dialog is generic over the row type. The handler focuses LK-002 by code
                // and presses Select, which closes the list and hands the firm back to the edit.
                WithDialogs(dialog =>
                {
                    var list = dialog as LookupListForm<Firm>;
                    if (list == null) return false;
                    opened = true;
                    var view = (GridView)((GridControl)Find(list, "gridControl")).MainView;
                    listed = view.RowCount;
                    view.FocusedRowHandle = view.LocateByValue("Code", "LK-002");
                    ((SimpleButton)Find(list, "btnSelect")).PerformClick();
                    return true;
                }, () => edit.PerformClick(edit.Properties.Buttons[0]));

                Assert.True(opened, "LookupListForm<Firm> did not open");
                Assert.Equal(2, listed);
                Assert.Equal(secondId, edit.SelectedId);
                Assert.Equal("İkinci Sanayi", edit.SelectedItem.Definition);
                Assert.Equal("LK-002 - İkinci Sanayi", edit.Text);
            }
        }

        [Fact]
        public void LookupTakesAnExactCodeWithoutTheList()
        {
            // A typed code followed by Enter must resolve an exact match without opening the list.
            // The code is typed in lower case and still has to match EX-001.
            int companyId = SignIn();
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                ctx.firms.Add(new Firm { Code = "EX-001", Definition = "Kod Ticaret", Status = true, CompanyId = companyId });
                ctx.SaveChanges();
            }

            using (var host = new XtraForm())
            {
                var edit = new FirmLookupButtonEdit { DataSource = new FirmLookupDataSource(db.ConnectionString, companyId: companyId) };
                host.Controls.Add(edit);
                host.Show();

                var dialogs = new List<Form>();
                // Every dialog is collected and cancelled; the test expects none to open.
                WithDialogs(dialog => { dialogs.Add(dialog); return false; }, () =>
                {
                    edit.Text = "ex-001";
                    PressEnter(edit);
                });

                Assert.Empty(dialogs);
                Assert.Equal("Kod Ticaret", edit.SelectedItem.Definition);
                Assert.Equal("EX-001 - Kod Ticaret", edit.Text);
            }
        }

        [Fact]
        public void ExportManagerWritesTheGridToAFileThatReadsBack()
        {
            int companyId = SignIn();
            AddSyncLogs(companyId, "Sipariş alınamadı", "Kargo kodu yok");
            // A new folder per run under the temp path, deleted in finally if it exists, even when
            // an assert fails.
            string folder = Path.Combine(Path.GetTempPath(), "welrorex-export-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var form = OpenList(new MarketplaceSyncLogForm()))
                {
                    var grid = (GridControl)Find(form, "gridControl1");
                    var view = (GridView)grid.MainView;
                    // File names are suggested from the screen title and the extension.
                    string xlsx = Path.Combine(folder, ExportManager.SuggestFileName(form.Text, "xlsx"));
                    string pdf = Path.Combine(folder, ExportManager.SuggestFileName(form.Text, "pdf"));

                    ExportManager.ExportGridToXlsx(grid, xlsx);
                    ExportManager.ExportGridToPdf(grid, pdf);

                    using (var package = new ExcelPackage(new FileInfo(xlsx)))
                    {
                        var sheet = package.Workbook.Worksheets.First();
                        var captions = view.VisibleColumns.Select(c => c.GetCaption()).ToList();
                        // EPPlus cells are 1-based. Row 1 must hold the captions of the visible
                        // columns in grid order, so the hidden ID column is not exported.
                        Assert.Equal(captions, Enumerable.Range(1, captions.Count).Select(c => sheet.Cells[1, c].Text).ToList());
                        int detailColumn = captions.IndexOf("Hata Detayı") + 1;
                        Assert.True(detailColumn > 0);
                        // Data rows run from 2 to RowCount + 1, which with two logs is rows 2 and
                        // 3. Row 4 must be empty, so nothing past the grid rows was written.
                        var details = Enumerable.Range(2, view.RowCount).Select(r => sheet.Cells[r, detailColumn].Text).OrderBy(t => t).ToList();
                        Assert.Equal(new[] { "Kargo kodu yok", "Sipariş alınamadı" }, details);
                        Assert.Equal(string.Empty, sheet.Cells[view.RowCount + 2, detailColumn].Text);
                    }

                    var head = File.ReadAllBytes(pdf);
                    // A PDF file begins with the ASCII marker %PDF, and PdfSharp must also be able
                    // to open it with at least one page.
                    Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(head, 0, 4));
                    using (var document = PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                    {
                        Assert.True(document.PageCount >= 1);
                    }
                }
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ToolbarAndDoubleClickReachTheScreensRecordActions()
        {
            // CityListForm needs no database; its rows come from its own LoadData.
            using (var form = OpenList(new CityListForm()))
            {
                var view = MainView(form);
                // Edit, double-click and delete all act on the focused record, İzmir.
                view.FocusedRowHandle = view.LocateByValue("Name", "İzmir");

                ((SimpleButton)Find(form, "btnNew")).PerformClick();
                ((SimpleButton)Find(form, "btnEdit")).PerformClick();
                // The double click is raised on the grid's Table control through Control's
                // protected OnDoubleClick, and it must reach the same edit action as the button.
                var table = ((GridControl)Find(form, "gridCities")).Table;
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(table, new object[] { EventArgs.Empty });
                ((SimpleButton)Find(form, "btnDelete")).PerformClick();

                // Expected order: new, edit from the button, edit from the double click, then
                // delete.
                Assert.Equal(new[] { "new", "edit İzmir", "edit İzmir", "delete İzmir" }, form.Calls);
                // CityListForm adds no printing, and btnPrint stays hidden. The base class's
                // context menu starts with Audit History.
                Assert.False(Find(form, "btnPrint").Visible);
                Assert.Equal(LanguageManager.T("Common.AuditHistory"), ((ContextMenuStrip)typeof(BaseListForm)
                    .GetField("cgi", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Items[0].Text);
            }
        }

        [Fact]
        public void F5RefreshesTheListAndKeepsTheFocusedRecord()
        {
            // Three logs with focus on the middle one, then a fourth log added behind the open
            // screen before F5.
            int companyId = SignIn();
            var logs = AddSyncLogs(companyId, "Birinci", "İkinci", "Üçüncü");
            int kept = logs[1].ID;

            using (var form = OpenList(new MarketplaceSyncLogForm()))
            {
                var view = MainView(form);
                view.FocusedRowHandle = view.LocateByValue("ID", kept);
                AddSyncLogs(companyId, "Dördüncü");

                // F5 is raised on the form itself, and Pump waits until the reload shows four
                // rows.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(form, new object[] { new KeyEventArgs(Keys.F5) });
                Pump(() => view.RowCount == 4);

                Assert.Equal(4, view.RowCount);
                // The new log takes row 0, so the kept record moves from handle 1 to 2. Focus must
                // follow the record's ID, and rows must stay in descending ID order.
                Assert.Equal(kept, ((MarketplaceSyncLog)view.GetFocusedRow()).ID);
                var ids = Enumerable.Range(0, view.RowCount).Select(h => ((MarketplaceSyncLog)view.GetRow(h)).ID).ToList();
                Assert.Equal(ids.OrderByDescending(i => i).ToList(), ids);
            }
        }

        [Fact]
        public void EscapeWithUnsavedChangesAsksBeforeClosing()
        {
            // Changing the name marks the edit screen as changed, so Escape has to ask before
            // closing.
            using (var form = new RequiredNameForm())
            {
                form.Show();
                Pump(() => form.IsHandleCreated);
                form.NameEdit.Text = "Değişti";
                var escape = new KeyEventArgs(Keys.Escape);
                var onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);

                var questions = new List<KasMessageForm>();
                // The first answer is No, so exactly one question with the unsaved-changes text
                // appears and the form stays open. The handler's result is whatever Answer
                // returns.
                WithDialogs(dialog =>
                {
                    var box = dialog as KasMessageForm;
                    if (box == null) return false;
                    questions.Add(box);
                    return box.Answer(DialogResult.No);
                }, () => onKeyDown.Invoke(form, new object[] { escape }));

                Assert.Equal(LanguageManager.T("BaseProcess.UnsavedChangesConfirm"), Assert.Single(questions).Message);
                Assert.True(form.Visible, "the screen closed although the user said no");

                questions.Clear();
                // The second Escape is answered Yes. The form closes with DialogResult Cancel, and
                // SaveRecord is never called.
                WithDialogs(dialog =>
                {
                    var box = dialog as KasMessageForm;
                    if (box == null) return false;
                    questions.Add(box);
                    return box.Answer(DialogResult.Yes);
                }, () => onKeyDown.Invoke(form, new object[] { new KeyEventArgs(Keys.Escape) }));

                Assert.Single(questions);
                Assert.Equal(DialogResult.Cancel, form.DialogResult);
                Assert.Equal(0, form.Saves);
            }
        }

        [Fact]
        public void ProcessFormRefusesToSaveWhenValidationFails()
        {
            var messages = new List<KasMessageForm>();
            // While the name is empty, ValidateForm fails. Save shows one warning that names the
            // Ad field, SaveRecord is not called, and the form neither closes nor sets a
            // DialogResult.
            using (var form = new RequiredNameForm())
            {
                form.Show();
                Pump(() => form.IsHandleCreated);

                WithMessages(messages, () => ((SimpleButton)Find(form, "btnSave")).PerformClick());
                Assert.Equal(0, form.Saves);
                Assert.Equal(DialogResult.None, form.DialogResult);
                Assert.True(form.Visible);
                var warning = Assert.Single(messages);
                Assert.Equal(MessageType.Warning, warning.Type);
                Assert.Equal(LanguageManager.T("Validation.FieldRequired", "Ad"), warning.Message);

                messages.Clear();
                // Once the field has text, Save calls SaveRecord once, closes with OK and confirms
                // with the success message.
                form.NameEdit.Text = "Dolu";
                WithMessages(messages, () => ((SimpleButton)Find(form, "btnSave")).PerformClick());
                Assert.Equal(1, form.Saves);
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(LanguageManager.T("BaseProcess.SaveSuccess"), Assert.Single(messages).Message);
            }
        }

        [Fact]
        public void F1OpensTheScreensHelp()
        {
            // The help page is read from Help/tr/<key>.html under the application base directory,
            // "tr" matching the language set in the constructor. The file is written before the
            // form opens.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", "tr");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, HelpedForm.HelpKey + ".html"),
                "<h2>Deneme Ekranı</h2><ul><li>Kaydet: <span class=\"shortcut\">Ctrl+S</span></li><li>Vazgeç: Esc</li></ul>");

            // RequiredNameForm has no help key, so its help button stays hidden; HelpedForm's key
            // makes the button visible.
            using (var plain = new RequiredNameForm())
            {
                plain.Show();
                Pump(() => plain.IsHandleCreated);
                Assert.False(Find(plain, "btnHelp").Visible);
            }

            using (var form = new HelpedForm())
            {
                form.Show();
                Pump(() => form.IsHandleCreated);
                Assert.True(Find(form, "btnHelp").Visible);

                string shown = null, title = null;
                // F1 on the form opens HelpForm. The handler reads its title and text box, then
                // closes it.
                WithDialogs(dialog =>
                {
                    if (!(dialog is HelpForm)) return false;
                    title = dialog.Text;
                    shown = Find(dialog, "txtHelp").Text;
                    dialog.Close();
                    return true;
                }, () => typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(form, new object[] { new KeyEventArgs(Keys.F1) }));

                Assert.Equal(LanguageManager.T("BaseProcess.HelpTitle"), title);
                // The HTML is shown as plain text. The h2 becomes a line followed by a blank line,
                // each li an indented bullet, and the span tags drop out. Carriage returns are
                // removed so the comparison does not depend on line-ending style.
                Assert.Equal("Deneme Ekranı\n\n  • Kaydet: Ctrl+S\n  • Vazgeç: Esc", shown.Replace("\r", string.Empty));
            }
        }

        [Fact]
        public void SequentialAdjustmentDialogTakesOnlyFilledRowsAndNoNegatives()
        {
            // ShowValues opens the dialog modally and returns its rows. The warning box that opens
            // while the dialog is being handled is answered by the same handler.
            var messages = new List<KasMessageForm>();
            List<SequentialAdjustmentValue> values = null;
            int rounds = 0;
            WithDialogs(dialog =>
            {
                var box = dialog as KasMessageForm;
                if (box != null)
                {
                    messages.Add(box);
                    return box.Answer(DialogResult.OK);
                }
                if (dialog.Text != "Sıralı İndirim") return false;
                var grid = dialog.Controls.OfType<GridControl>().Single();
                var view = (GridView)grid.MainView;
                var ok = dialog.Controls.OfType<SimpleButton>().Single(b => b.Text == "Tamam");

                ok.PerformClick();          // the one row is still empty: refused with a warning
                // rounds counts entries into the handler. Ending at 1 proves that the refused OK
                // kept the same dialog open rather than closing and reopening it.
                rounds++;
                Assert.True(dialog.Visible);

                // A negative rate with an amount is accepted, but the returned rate is 0.
                view.SetRowCellValue(0, "Rate", -5m);
                view.SetRowCellValue(0, "Amount", 250m);
                ok.PerformClick();
                return true;
            }, () => values = SequentialAdjustmentInputDialog.ShowValues(null, "Sıralı İndirim"));

            Assert.Equal(1, rounds);
            // The empty row gives one warning. The result is one value, with the rate raised from
            // -5 to 0 and the amount of 250 kept.
            Assert.Equal(LanguageManager.T("Validation.AtLeastOneRowAmountRequired"), Assert.Single(messages).Message);
            var value = Assert.Single(values);
            Assert.Equal(0m, value.Rate);
            Assert.Equal(250m, value.Amount);
        }

        [Fact]
        public void ReportScreenSavesItsFiltersAsAFavorite()
        {
            // The favorite is stored under this company and the signed-in user.
            int companyId = SignIn();
            var messages = new List<KasMessageForm>();
            using (var form = new TestReportForm())
            {
                form.Show();
                Pump(() => form.IsHandleCreated);
                // Filter values that the favorite must capture.
                form.From.EditValue = new DateTime(2026, 3, 15);
                form.Code.Text = "ABC";

                // The save button is found by its localized text, searching all nested controls.
                var save = AllControls(form).OfType<SimpleButton>().Single(b => b.Text == LanguageManager.T("Report.Favorite.Save"));
                WithDialogs(dialog =>
                {
                    // The input box asks for the favorite's name, which is entered and confirmed.
                    // The message box that follows is recorded and answered OK.
                    if (dialog is KasInputForm input)
                    {
                        input.InputText = "Mart";
                        ((SimpleButton)Find(input, "btnOk")).PerformClick();
                        return true;
                    }
                    var box = dialog as KasMessageForm;
                    if (box == null) return false;
                    messages.Add(box);
                    return box.Answer(DialogResult.OK);
                }, () => save.PerformClick());
            }

            Assert.Equal(LanguageManager.T("Report.Favorite.SaveSuccess"), Assert.Single(messages).Message);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var favorite = ctx.reportFavorites.Single(f => f.CompanyId == companyId);
                Assert.Equal("Mart", favorite.FavoriteName);
                Assert.Equal("TestReportForm", favorite.ReportFormName);
                Assert.Equal("tester", favorite.UserLogin);
                // FiltersJson maps each filter's caption to its value. The date is written as
                // yyyy-MM-dd text and the code as entered.
                var filters = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(favorite.FiltersJson);
                Assert.Equal("2026-03-15", filters["Başlangıç"]);
                Assert.Equal("ABC", filters["Kod"]);
            }
        }

        [Fact]
        public void DocumentNumbersCountUpPerKeyAndYear()
        {
            SignIn();
            // A random key keeps these counters apart from every other test, so each starts at 1.
            string key = "TEST-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var date = new DateTime(2026, 3, 1);

            string first = DocumentNumberator.GetNextNumber(db.ConnectionString, key, date, "BND");
            string second = DocumentNumberator.GetNextNumber(db.ConnectionString, key, date, "BND");
            string nextYear = DocumentNumberator.GetNextNumber(db.ConnectionString, key, date.AddYears(1), "BND");
            // Four digits, a slash separator and false leave the year out of the number.
            string plain = DocumentNumberator.GetNextNumber(db.ConnectionString, key, date, "FAT", 4, "/", false);

            // The counter is kept per key and per year of the date. The second call gives 2 and
            // the next year starts again at 1. The fourth call is back in the first year with
            // another prefix, so it continues that year's count at 3 without printing the year.
            Assert.Equal("BND-2026-000001", first);
            Assert.Equal("BND-2026-000002", second);
            Assert.Equal("BND-2027-000001", nextYear);
            Assert.Equal("FAT/0003", plain);
        }

        // ---- helpers ----

        /// <summary>Signs a user in to a company of its own, as the login does, so that each test sees only its rows.</summary>
        private int SignIn()
        {
            // The session is static on MainForm, so this replaces any earlier sign-in.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(10000, 99999);
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Test Şirketi");
            return companyId;
        }

        private List<MarketplaceSyncLog> AddSyncLogs(int companyId, params string[] errors)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Each call adds a store of its own for the company, and the logs point to it.
                var store = new MarketplaceStore { StoreName = "Mağaza " + companyId, CompanyId = companyId };
                ctx.marketplaceStores.Add(store);
                ctx.SaveChanges();
                // Log i starts at minute i and ends 30 s later, so their times follow the order of
                // the messages. The returned list carries the IDs that SaveChanges assigns.
                var logs = errors.Select((e, i) => new MarketplaceSyncLog
                {
                    MarketplaceStoreId = store.ID,
                    StartDate = new DateTime(2026, 1, 10, 9, i, 0),
                    EndDate = new DateTime(2026, 1, 10, 9, i, 30),
                    TotalCount = 10,
                    SuccessCount = 9,
                    ErrorCount = 1,
                    ErrorDetails = e,
                    CompanyId = companyId,
                    CreatedBy = "tester"
                }).ToList();
                ctx.marketplaceSyncLogs.AddRange(logs);
                ctx.SaveChanges();
                return logs;
            }
        }

        /// <summary>Shows a list screen as the menu does and waits until it has loaded its rows and set its columns.</summary>
        private static T OpenList<T>(T form) where T : BaseListForm
        {
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            // Waits for columns with captions, at least one row and focus on row 0, so a list that
            // loads no rows runs the full 20 s before returning.
            Pump(() => view.Columns.Count > 0 && view.Columns.All(c => c.Caption != null) && view.RowCount > 0 && view.FocusedRowHandle == 0);
            Application.DoEvents();
            return form;
        }

        private static GridView MainView(BaseListForm form)
        {
            var field = typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic);
            return (GridView)field.GetValue(form);
        }

        private static Control Find(Control parent, string name)
        {
            // Searches all nested controls and uses the first match.
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return found[0];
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

        private static void PressEnter(BaseEdit edit)
        {
            // OnKeyDown is protected on Control, so it is called by reflection.
            var method = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
            method.Invoke(edit, new object[] { new KeyEventArgs(Keys.Return) });
        }

        /// <summary>Runs an action; each dialog it opens goes to the handler, and one the handler does not take is cancelled.</summary>
        private static void WithDialogs(Func<Form, bool> handle, Action action)
        {
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                // A handler that returns false leaves the dialog to be cancelled, which ends its
                // modal loop.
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
            }
        }

        /// <summary>Runs an action, answering each message box it opens with OK / Yes.</summary>
        private static void WithMessages(List<KasMessageForm> answered, Action action)
        {
            WithDialogs(dialog =>
            {
                var box = dialog as KasMessageForm;
                // Only KasMessageForm boxes are answered here; any other dialog is cancelled.
                if (box == null) return false;
                answered.Add(box);
                return box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
            }, action);
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            // Depth-first: each control is yielded before its children.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var child in AllControls(c)) yield return child;
            }
        }

        public sealed class City
        {
            public int ID { get; set; }
            public string Name { get; set; }
        }

        /// <summary>A list screen on BaseListForm over rows of its own, recording the record actions it is asked for.</summary>
        private sealed class CityListForm : BaseListForm
        {
            /// <summary>
            /// Record actions, in the order the base class asked for them.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            private readonly GridControl grid = new GridControl { Name = "gridCities", Dock = DockStyle.Fill };

            public CityListForm()
            {
                var view = new GridView(grid);
                grid.MainView = view;
                Controls.Add(grid);
                // Index 0 puts the grid at the front of the z-order. A Fill-docked control there
                // is laid out last and takes the space that the base form's docked controls leave.
                Controls.SetChildIndex(grid, 0);
                // Registers the grid and its view with the base list form.
                SetGridControl(grid, view);
                FormTitle = "Şehirler";
            }

            protected override void LoadData()
            {
                // Three fixed rows in a BindingList; the base class calls this when it loads or
                // reloads.
                mainGridControl.DataSource = new System.ComponentModel.BindingList<City>(new List<City>
                {
                    new City { ID = 1, Name = "Ankara" }, new City { ID = 2, Name = "İzmir" }, new City { ID = 3, Name = "Bursa" }
                });
            }

            protected override void OnNewRecord() => Calls.Add("new");

            /// <summary>
            /// With no selected record, ?. yields null and the entry ends in a space.
            /// </summary>
            protected override void OnEditRecord() => Calls.Add("edit " + GetSelectedRecord<City>()?.Name);

            protected override void OnDeleteRecord() => Calls.Add("delete " + GetSelectedRecord<City>()?.Name);
        }

        /// <summary>A report screen with two filters and an empty result grid.</summary>
        private sealed class TestReportForm : BaseReportForm
        {
            public readonly DateEdit From;
            public readonly TextEdit Code;

            public TestReportForm()
            {
                SetReportTitle("Deneme Raporu");
                // The filter captions become the keys of a saved favorite's FiltersJson.
                From = AddDateFilter("Başlangıç", new DateTime(2026, 1, 1));
                Code = AddTextFilter("Kod");
                var grid = new GridControl { Dock = DockStyle.Fill };
                var view = new GridView(grid);
                grid.MainView = view;
                // The grid goes into the base form's content panel and is registered as the
                // report's result grid.
                ReportContentPanel.Controls.Add(grid);
                SetReportGrid(grid, view);
            }
        }

        /// <summary>An edit screen with a help page.</summary>
        private sealed class HelpedForm : BaseProcessForm
        {
            /// <summary>
            /// Also the file name of the help page that the F1 test writes.
            /// </summary>
            public const string HelpKey = "ScreenInfrastructureTests";

            protected override string FormHelpKey => HelpKey;
        }

        /// <summary>An edit screen on BaseProcessForm with one required field.</summary>
        private sealed class RequiredNameForm : BaseProcessForm
        {
            public readonly TextEdit NameEdit = new TextEdit { Name = "txtName", Location = new System.Drawing.Point(20, 20), Width = 200 };

            public int Saves;

            public RequiredNameForm()
            {
                Controls.Add(NameEdit);
                FormTitle = "Deneme";
            }

            /// <summary>
            /// IsNullOrEmpty gets the field caption Ad, which appears in the warning. The form is
            /// valid only when it returns false.
            /// </summary>
            protected override bool ValidateForm() => !IsNullOrEmpty(NameEdit.Text, "Ad");

            protected override bool SaveRecord()
            {
                Saves++;
                RecordId = 42;
                return true;
            }
        }
    }
}

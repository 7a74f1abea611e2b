/*
 * Drives the program's real forms the way a user would, then checks what reached the database or
 * the screen. Each test signs in and seeds rows through the FinanceTests and DocumentsTests
 * helpers, opens a list or card form, and reaches its private controls by field name through
 * reflection. Dialogs that a test opens are routed through Warehouse2Tests.Dialogs. Its handler
 * returns true for the dialog it fills and false for any other, and the messages shown collect in
 * a list that is asserted afterwards. The checks are stored values, or the geometry and pixels of
 * drawn controls, so the test machine's screen, culture and printers feed into them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DevExpress.XtraReports.UI;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using Xunit;
using static WelroRex.Tests.ProductsTests;

namespace WelroRex.Tests
{
    /// <summary>
    /// The editors and grid parts the screens are used through, driven as a user drives them: a date
    /// typed into the date editor's box or picked in its calendar, a lookup's button beside its box, a number editor's
    /// value in sight and a number typed into it, the product list's filter row, the print button of an invoice preview
    /// on a machine without a printer, the list of backups to restore from, the captions of small buttons.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class ControlsTests
    {
        /// <summary>
        /// The shared fixture of the CompanyDatabase collection; only the backup test works on a
        /// database of its own.
        /// </summary>
        private readonly CompanyDatabase db;
        /// <summary>
        /// Built on the same fixture, so their sign-in and seeding helpers write into the database
        /// these tests read.
        /// </summary>
        private readonly FinanceTests finance;
        private readonly DocumentsTests documents;

        public ControlsTests(CompanyDatabase db)
        {
            this.db = db;
            finance = new FinanceTests(db);
            documents = new DocumentsTests(db);
        }

        /// <summary>
        /// Saves two incoming transfer slips from the bank slip list, one per pass of the loop. The
        /// first has its date typed as text and the second has a day clicked in the calendar popup,
        /// and both dates must be stored in that order.
        /// </summary>
        [Fact]
        public void IncomingTransferIsSavedWithADateTypedAndWithOnePickedInTheCalendar()
        {
            int companyId = finance.SignIn();
            int bankId = finance.AddBank(companyId, "Halkbank", "HLK-01");
            int firmId = finance.AddFirm(companyId, "TR-001", "Tarih Ticaret");
            var typed = new DateTime(2026, 3, 2);
            // The calendar opens on the current month because the editor starts empty, so clicking
            // its 15th yields day 15 of today's month and year.
            var fifteenth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 15);
            var messages = new List<string>();
            using (var list = OpenList(new BankaFisListForm(), false))
            {
                // The list's new-slip menu is a private field; clicking its first item is the
                // action each pass runs to open the transfer form.
                var menu = (ContextMenuStrip)typeof(BankaFisListForm).GetField("_newSlipMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list);
                foreach (var pick in new[] { false, true })
                {
                    Warehouse2Tests.Dialogs(messages, dialog =>
                    {
                        // Any other dialog is not filled here, and returning false tells the
                        // caller so.
                        if (!(dialog is BankaHavaleForm slip)) return false;
                        Field<LookupButtonEdit<Bank>>(slip, "bankNameLookup").SelectedId = bankId;
                        Field<SpinEdit>(slip, "amount").Value = 750m;
                        Field<FirmLookupButtonEdit>(slip, "firmNameLookup").SelectedId = firmId;
                        var date = Field<DateEdit>(slip, "date");
                        // An empty editor is a precondition: both the parsed text and the
                        // calendar's starting month depend on no date being set yet.
                        Assert.Null(date.EditValue);
                        if (!pick)
                        {
                            // the date typed into the editor's box, in the culture's format
                            date.Controls.OfType<TextBox>().Single().Text = typed.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            // the calendar opened from the editor shows the month's days: the 15th is clicked
                            date.ShowPopup();
                            // While it is open, the popup calendar must be the slip's only visible
                            // owned form; Single fails if there are none or several.
                            var calendar = slip.OwnedForms.Single(f => f.Visible);
                            AllControls(calendar).OfType<Button>().Single(b => b.Text == "15").PerformClick();
                            // Clicking a day must close the popup before the slip is saved.
                            Assert.False(calendar.Visible);
                        }
                        Click(slip, "btnSave");
                        return true;
                    }, () => menu.Items[0].PerformClick());
                }
            }

            // One save-success message per pass, and no other message, shows that neither save was
            // refused.
            Assert.Equal(new[] { LanguageManager.T("BaseProcess.SaveSuccess"), LanguageManager.T("BaseProcess.SaveSuccess") }, messages);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Ordering by ID puts the typed slip first, since it was saved in the first pass.
                var dates = ctx.bankMovements.Where(m => m.CompanyId == companyId).OrderBy(m => m.ID).Select(m => m.MovementDate).ToList();
                Assert.Equal(new[] { typed, fifteenth }, dates);
            }
        }

        /// <summary>
        /// Checks that the firm account editor's button on the transfer slip lies inside the
        /// visible width of the form's layout. Clicking that button must open the firm list, and
        /// the row chosen there becomes the slip's stored firm.
        /// </summary>
        [Fact]
        public void TransferAccountIsPickedThroughTheButtonShownBesideItsBox()
        {
            int companyId = finance.SignIn();
            int bankId = finance.AddBank(companyId, "Akbank", "AKB-01");
            int firmId = finance.AddFirm(companyId, "BT-001", "Buton Ticaret");
            var messages = new List<string>();
            bool listed = false;
            using (var list = OpenList(new BankaFisListForm(), false))
            {
                var menu = (ContextMenuStrip)typeof(BankaFisListForm).GetField("_newSlipMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list);
                Warehouse2Tests.Dialogs(messages, dialog =>
                {
                    // The firm list opened by the button: the row with code BT-001 is focused and
                    // selected, which sets the slip's account.
                    if (dialog is LookupListForm<Firm> lookup)
                    {
                        listed = true;
                        var view = (GridView)Find<GridControl>(lookup, "gridControl").MainView;
                        view.FocusedRowHandle = view.LocateByValue("Code", "BT-001");
                        Click(lookup, "btnSelect");
                        return true;
                    }
                    if (!(dialog is BankaHavaleForm slip)) return false;
                    Field<LookupButtonEdit<Bank>>(slip, "bankNameLookup").SelectedId = bankId;
                    Field<SpinEdit>(slip, "amount").Value = 300m;
                    Field<DateEdit>(slip, "date").DateTime = new DateTime(2026, 3, 2);

                    // the account's button lies within the part of the form the user sees
                    var account = Field<FirmLookupButtonEdit>(slip, "firmNameLookup");
                    var layout = Field<LayoutControl>(slip, "layoutControl");
                    // The editor's children are its text box and exactly one other control, which
                    // is its button.
                    var button = account.Controls.Cast<Control>().Single(c => !(c is TextBox));
                    // The button's bounds are carried through screen coordinates into the layout's
                    // client coordinates, so they compare with the layout's own width whatever
                    // containers lie between.
                    var shown = layout.RectangleToClient(button.RectangleToScreen(button.ClientRectangle));
                    // The visible width leaves out the vertical scroll bar when it shows. For
                    // example, a 600-pixel client with a 17-pixel bar leaves 583, and the button's
                    // right edge must not pass that.
                    int seen = layout.ClientSize.Width - (layout.VerticalScroll.Visible ? SystemInformation.VerticalScrollBarWidth : 0);
                    Assert.True(button.Visible && shown.Width > 0 && shown.Right <= seen, shown + " past " + seen);

                    // Clicks the editor's first button definition, which opens the firm list
                    // handled above.
                    account.PerformClick(account.Properties.Buttons[0]);
                    Click(slip, "btnSave");
                    return true;
                }, () => menu.Items[0].PerformClick());
            }

            // Only the firm-list branch sets listed, and the handler never sets the account
            // directly, so the stored firm must have come through the list.
            Assert.True(listed, "the account list did not open");
            // The stored firm is the one focused in the list, read straight from the movements
            // table for this company.
            Assert.Equal(firmId, db.Scalar($"SELECT [FirmId] FROM [Bravatix_BankMovements] WHERE [CompanyId] = {companyId}"));
        }

        /// <summary>
        /// A category stored with column number 7 is opened in its card. The spin editor's inner
        /// text box must show 7 and end before its up-down part starts, so the digits are not drawn
        /// under the buttons.
        /// </summary>
        [Fact]
        public void NumberEditorShowsItsValueBesideItsUpDownButtons()
        {
            int companyId = finance.SignIn();
            int categoryId;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var category = new Category { Name = "Sütunlu Kategori", ColumnNumber = 7, Status = true, CompanyId = companyId };
                ctx.categories.Add(category);
                ctx.SaveChanges();
                categoryId = category.ID;
            }

            using (var card = new CategoryProcessForm(categoryId))
            {
                card.Show();
                var spin = Field<SpinEdit>(card, "spinColumnNumber");
                // Pumps messages until the loaded value reaches 7.
                Pump(() => spin.Value == 7m);
                // Inside the SpinEdit sits a NumericUpDown whose children are a text box and the
                // up-down part; Single fails if that shape differs.
                var number = spin.Controls.OfType<NumericUpDown>().Single();
                var box = number.Controls.OfType<TextBox>().Single();
                var upDown = number.Controls.Cast<Control>().Single(c => c != box);
                Assert.Equal("7", box.Text);
                Assert.True(box.Right <= upDown.Left, box.Bounds + " under " + upDown.Bounds);
            }
        }

        /// <summary>
        /// Three products are filtered through the text boxes of the list's filter row. Two of them
        /// have Vida in their name, lowercase input still matches, and filters on two columns
        /// combine.
        /// </summary>
        [Fact]
        public void TypingInTheProductListsFilterRowNarrowsItsRows()
        {
            int companyId = finance.SignIn();
            documents.AddProduct(companyId, "CV-01", "Çelik Vida", 0m);
            documents.AddProduct(companyId, "AV-01", "Ahşap Vida", 0m);
            documents.AddProduct(companyId, "BY-01", "Boya", 0m);

            using (var list = OpenList(new MalListForm()))
            {
                var view = MainView(list);
                Pump(() => view.RowCount == 3);
                var table = view.GridControl.Table;
                // Finds a column's filter box by position: the header cell (row -1) of the table
                // column whose header text equals the view column's caption, then the visible text
                // box whose top-left corner, one pixel in, falls inside that header rectangle.
                Func<string, TextBox> boxUnder = field =>
                {
                    var header = table.GetCellDisplayRectangle(table.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == view.Columns[field].Caption).Index, -1, false);
                    return table.Controls.OfType<TextBox>().Single(b => b.Visible && header.Contains(b.Left + 1, b.Top + 1));
                };

                // vida matches both screws but not the paint, leaving 2 rows; adding av on Code
                // then leaves only AV-01, 1 row.
                boxUnder("Name").Text = "vida";
                Assert.Equal(2, view.RowCount);
                boxUnder("Code").Text = "av";
                Assert.Equal(1, view.RowCount);
                Assert.Equal("Ahşap Vida", view.GetRowCellValue(0, "Name"));
                // Emptying both boxes brings back all three rows.
                boxUnder("Name").Text = string.Empty;
                boxUnder("Code").Text = string.Empty;
                Assert.Equal(3, view.RowCount);
            }
        }

        /// <summary>
        /// Prints a sales invoice from its list. The template picker is answered with its Select
        /// button, and the preview's print button must then show exactly the message
        /// InvalidPrinterException gives for default printer settings, while the preview stays
        /// open.
        /// </summary>
        [Fact]
        public void InvoicePreviewsPrintButtonWithoutAPrinterSaysSoAndThePreviewStays()
        {
            int companyId = finance.SignIn();
            int firmId = finance.AddFirm(companyId, "YZ-02", "Yazıcısız Müşteri");
            int warehouseId = documents.AddWarehouse(companyId);
            int productId = documents.AddProduct(companyId, "YZ-B", "Baskı Kalemi", 0m);
            documents.AddInvoice(companyId, firmId, warehouseId, InvoiceType.Satis, "P", (productId, 1m, 10m));

            var messages = new List<string>();
            bool stayed = false;
            // The list is opened for sales and sales-return invoices; the seeded sales invoice is
            // its first row and is focused below.
            using (var list = OpenList(new InvoiceListForm(new[] { InvoiceType.Satis, InvoiceType.SatisIade })))
            {
                MainView(list).FocusedRowHandle = 0;
                Warehouse2Tests.Dialogs(messages, dialog =>
                {
                    // The template picker is recognised by its caption, as the handler has no form
                    // type to match it by.
                    if (dialog.Text == LanguageManager.T("Common.SelectReportTemplate"))
                    {
                        AllControls(dialog).OfType<SimpleButton>().First(b => b.Text == LanguageManager.T("Form.ReportTemplate.Select")).PerformClick();
                        return true;
                    }
                    if (!(dialog is ReportPreviewForm preview)) return false;
                    preview.PrintButton.PerformClick();
                    // One pass of the message loop lets the print attempt and its message finish
                    // before the preview's state is read.
                    Application.DoEvents();
                    stayed = preview.Visible && !preview.IsDisposed;
                    preview.OkButton.PerformClick();
                    return true;
                }, () => typeof(InvoiceListForm).GetMethod("OnPrintRecord", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, null));
                Assert.True(list.Visible);
            }

            // The expected text is the framework's own message for the default PrinterSettings, so
            // it follows the machine's language.
            Assert.Equal(new[] { new InvalidPrinterException(new PrinterSettings()).Message }, messages);
            Assert.True(stayed, "the preview closed");
        }

        /// <summary>
        /// Takes a backup, writes a mail settings row after it, and restores the backup from the
        /// form's history grid. Only the row written before the backup must remain.
        /// </summary>
        [Fact]
        public void BackupIsListedPickedAndRestoredWithoutTheRowsWrittenAfterIt()
        {
            // a database of its own: the restore replaces it
            string cs = TestServer.ConnectionString(TestServer.CreateDatabase("WelroRexC_"));
            // Creates the program's tables on the fresh database before the session points the
            // program at it.
            WelroRex.Helpers.CompanySchema.EnsureAll(cs);
            MainForm.ConnectionString = cs;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", 1, "Yedek Şirketi");
            // A unique folder under the temp path, named with the first 8 hex digits of a new
            // GUID, so runs do not share backup files.
            string folder = Path.Combine(Path.GetTempPath(), "welrorex-controls-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            // This row exists at backup time; the row inserted after the backup must be gone once
            // the restore is done.
            Settings2Tests.Exec(cs, "INSERT INTO [Bravatix_MailSettings] ([SMTP], [FromMail]) VALUES (N'yedekte', N'a@b.test')");

            var messages = new List<string>();
            Warehouse2Tests.Dialogs(messages, dialog =>
            {
                if (!(dialog is WelroRex.Forms.Settings.DatabaseBackupForm form)) return false;
                Field<TextEdit>(form, "txtBackupPath").Text = folder;
                Field<SimpleButton>(form, "btnBackup").PerformClick();
                // The backup counts as finished once its first message has been recorded.
                Pump(() => messages.Count == 1);
                Settings2Tests.Exec(cs, "INSERT INTO [Bravatix_MailSettings] ([SMTP], [FromMail]) VALUES (N'yedekten.sonra', N'c@d.test')");

                // the history lies between the buttons above and below it, its backup is clicked and restored
                var grid = form.Controls.OfType<GridControl>().Single();
                var below = Field<PanelControl>(form, "panelBottom");
                // The history grid must be taller than 40 pixels and end above the bottom panel,
                // so nothing hides it.
                Assert.True(grid.Visible && grid.Height > 40 && grid.Bottom <= below.Top, grid.Bounds + " / " + below.Bounds);
                Assert.Equal(1, grid.Table.RowCount);
                // Selecting the only row's first cell makes that backup the one to restore.
                grid.Table.CurrentCell = grid.Table.Rows[0].Cells[0];
                Field<SimpleButton>(form, "btnRestore").PerformClick();
                // The restore counts as done at the fourth message overall, the first being the
                // backup's; the last must be the restore success.
                Pump(() => messages.Count == 4);
                form.Close();
                return true;
            }, () => new WelroRex.Forms.Settings.DatabaseBackupForm().ShowDialog());

            Assert.Equal(LanguageManager.T("Backup.RestoreSuccess"), messages.Last());
            // Clearing the pools makes the next query open a fresh connection to the restored
            // database instead of reusing one opened before the restore.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            Assert.Equal(new object[] { "yedekte" }, Settings2Tests.Row(cs, "SELECT [SMTP] FROM [Bravatix_MailSettings]"));
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Sort orders are typed into the spin editors' inner text box rather than set through
        /// Value, then saved. This is done on a report definition after switching to its SQL tab,
        /// and on a warehouse location, and the database must hold the typed numbers.
        /// </summary>
        [Fact]
        public void SortOrderTypedIsStoredAsTypedAfterATabSwitchAndOnALocation()
        {
            int companyId = finance.SignIn();
            int warehouseId = documents.AddWarehouse(companyId);
            // The menu key carries the company id, so each run finds only its own report
            // definition.
            string key = "Sirali" + companyId;
            var messages = new List<string>();
            // Sets the text of the NumericUpDown's text box inside the SpinEdit, the same route
            // keyboard input takes.
            Action<SpinEdit, string> type = (spin, text) => spin.Controls.OfType<NumericUpDown>().Single().Controls.OfType<TextBox>().Single().Text = text;

            // Rapor Tanımları › Yeni: Sıra typed, the SQL tab opened and the query typed there, then Kaydet
            using (var list = OpenList(new WelroRex.Forms.Reports.ReportDefinitionListForm(), false))
            {
                Warehouse2Tests.Dialogs(messages, dialog =>
                {
                    if (!(dialog is WelroRex.Forms.Reports.ReportDefinitionProcessForm card)) return false;
                    Field<TextEdit>(card, "txtName").Text = "Sıralı Rapor";
                    Field<TextEdit>(card, "txtMenuKey").Text = key;
                    type(Field<SpinEdit>(card, "spinSortOrder"), "6");
                    // Switching tabs before saving is the step under test: the typed 6 must
                    // survive it.
                    Field<DevExpress.XtraTab.XtraTabControl>(card, "tabControl").SelectedTabPage = Field<DevExpress.XtraTab.XtraTabPage>(card, "tabSql");
                    Field<MemoEdit>(card, "memoSqlQuery").Text = "SELECT 1 AS Bir";
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnNew"));
            }
            Assert.Equal(6, db.Scalar($"SELECT [SortOrder] FROM [Bravatix_ReportDefinitions] WHERE [MenuKey] = N'{key}'"));

            // Depo Lokasyonları › Yeni: Sıra typed, then Kaydet
            using (var list = OpenList(new WarehouseLocationListForm(), false))
            {
                Warehouse2Tests.Dialogs(messages, dialog =>
                {
                    if (!(dialog is WarehouseLocationProcessForm card)) return false;
                    Field<TextEdit>(card, "txtCode").Text = "K01";
                    type(Field<SpinEdit>(card, "seSortOrder"), "2");
                    Field<SimpleButton>(card, "btnSave").PerformClick();
                    return true;
                }, () => Click(list, "btnNew"));
            }
            // The location is found through the warehouse added for this company above, its only
            // warehouse.
            Assert.Equal(2, db.Scalar($"SELECT [SortOrder] FROM [Bravatix_WarehouseLocations] WHERE [WarehouseId] = {warehouseId}"));
        }

        /// <summary>
        /// On the product card's units and barcodes tabs, every small button must be visible,
        /// captioned, under 30 pixels tall and actually draw its caption.
        /// </summary>
        [Fact]
        public void ProductCardsSmallButtonsShowTheirCaptions()
        {
            finance.SignIn();
            using (var card = new ProductProcessForm())
            {
                card.Show();
                Pump(() => card.IsHandleCreated);
                var tabs = Field<DevExpress.XtraTab.XtraTabControl>(card, "xtraTabControl1");
                foreach (var page in new[] { "xtraTabPageUnits", "xtraTabPageBarcodes" })
                {
                    tabs.SelectedTabPage = Field<DevExpress.XtraTab.XtraTabPage>(card, page);
                    // Lets the newly selected page create and lay out its controls before they are
                    // collected.
                    Application.DoEvents();
                    var buttons = AllControls(tabs.SelectedTabPage).OfType<SimpleButton>().ToList();
                    Assert.NotEmpty(buttons);
                    foreach (var button in buttons)
                    {
                        // the button as drawn: the caption's dark pixels between its frame
                        Assert.True(button.Visible && button.Text.Length > 0 && button.Height < 30, button.Name + " " + button.Size);
                        using (var bitmap = new Bitmap(button.Width, button.Height))
                        {
                            button.DrawToBitmap(bitmap, new Rectangle(Point.Empty, button.Size));
                            int dark = 0;
                            // Scans the inside of the button, 4 pixels in from each edge, so the
                            // frame is not counted; a 24-pixel-tall button is scanned in rows 4 to
                            // 19.
                            for (int x = 4; x < button.Width - 4; x++)
                                for (int y = 4; y < button.Height - 4; y++)
                                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.3f) dark++;
                            // More than 20 pixels darker than brightness 0.3 count as a drawn
                            // caption.
                            Assert.True(dark > 20, button.Name + " (" + button.Text + ") shows no caption");
                        }
                    }
                }
            }
        }
    }
}

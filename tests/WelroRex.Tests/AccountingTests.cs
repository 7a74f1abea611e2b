/*
 * Drives the accounting screens end to end against one shared company database, and also calls
 * JournalEntryService and FiscalYearService directly to set up data or check rules. Each test
 * first signs in under a random company id, so its accounts, slips and fiscal years are kept apart
 * from those of other tests. Forms are shown non-modally. Every modal window they open is sent
 * through XtraForm.DialogShown to a callback that fills it, answers it or cancels it. Reflection
 * reaches the screens' private control fields, and Pump keeps the message loop running until an
 * asynchronous load has finished. Results are then checked in grid cells, label texts and database
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;
using OfficeOpenXml;
using WelroRex.Business.Services;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Data;
using WelroRex.Forms.Accounting;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// The "Muhasebe" screens as the menu opens them, on a database prepared by the program's start-up code: chart of
    /// accounts, journal entries (lines typed into the grid's new-item row, an account picked in LookupListForm), the
    /// trial balance, ledger, balance sheet and income statement with their export, fiscal years and year-end closing,
    /// and AccountingService posting an invoice. Then the rules: balanced slips only, numbering, sums and balances.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class AccountingTests
    {
        /// <summary>
        /// Used as the invoice date in the regeneration test. It must fall inside the trial balance
        /// range that test runs, or the posted slip would not appear in the grid.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 3, 10);
        /// <summary>
        /// Shared through the xUnit collection fixture. Tests in the same collection never run in
        /// parallel, so the static session set by SignIn is not changed under a running test.
        /// </summary>
        private readonly CompanyDatabase db;

        /// <summary>
        /// xUnit builds a new instance for every test, so the language is set to Turkish before
        /// each one. Several assertions compare literal Turkish texts, such as the account type
        /// name, the month names and the duplicate-year message.
        /// </summary>
        public AccountingTests(CompanyDatabase db)
        {
            this.db = db;
            LanguageManager.Initialize("tr");
        }

        // ---- jobs ----

        [Fact]
        public void ChartOfAccountsAddsARootAndAChildEditsAndDeletes()
        {
            int companyId = SignIn();
            var messages = new List<KasMessageForm>();
            using (var form = new ChartOfAccountListForm())
            {
                form.Show();
                var tree = Get<TreeList>(form, "treeList");
                // Waits until the tree has columns. Until the form has loaded,
                // FindNodeByFieldValue has no Code column to search.
                Pump(() => tree.Columns.Count > 0);

                // The dialog is filled and saved inside the DialogShown callback while
                // btnNewRoot's click is still running. Message boxes that appear along the way are
                // collected in messages and answered.
                Dialog<ChartOfAccountProcessForm>(messages, f =>
                {
                    Get<TextEdit>(f, "txtCode").Text = "770";
                    Get<TextEdit>(f, "txtName").Text = "Genel Yönetim Giderleri";
                    // Index 4 is the type that the later checks read back as AccountType 5,
                    // displayed as Gider.
                    Get<ComboBoxEdit>(f, "cmbAccountType").SelectedIndex = 4;
                    Save(f);
                }, () => Get<SimpleButton>(form, "btnNewRoot").PerformClick());

                // A child is created under the focused node, so the new root is focused before
                // btnNewChild is clicked.
                tree.FocusedNode = tree.FindNodeByFieldValue("Code", "770");
                string prefilled = null;
                Dialog<ChartOfAccountProcessForm>(messages, f =>
                {
                    prefilled = Get<TextEdit>(f, "txtCode").Text;
                    Get<TextEdit>(f, "txtCode").Text = "770.01";
                    Get<TextEdit>(f, "txtName").Text = "Kira Giderleri";
                    Get<ComboBoxEdit>(f, "cmbAccountType").SelectedIndex = 4;
                    Get<CheckEdit>(f, "chkIsPostable").Checked = true;
                    Save(f);
                }, () => Get<SimpleButton>(form, "btnNewChild").PerformClick());
                // For a new child the code field is prefilled with the parent's code plus a dot:
                // "770" becomes "770.".
                Assert.Equal("770.", prefilled);

                var child = tree.FindNodeByFieldValue("Code", "770.01");
                Assert.Equal("770", child.ParentNode.GetValue("Code"));
                Assert.Equal("Kira Giderleri", child.GetValue("Name"));
                Assert.Equal("Gider", child.GetValue("AccountTypeName"));

                tree.FocusedNode = child;
                Dialog<ChartOfAccountProcessForm>(messages, f =>
                {
                    Assert.Equal("Kira Giderleri", Get<TextEdit>(f, "txtName").Text);
                    Get<TextEdit>(f, "txtName").Text = "Bina Kira Giderleri";
                    Save(f);
                }, () => Get<SimpleButton>(form, "btnEdit").PerformClick());
                Assert.Equal("Bina Kira Giderleri", tree.FindNodeByFieldValue("Code", "770.01").GetValue("Name"));

                // Reads the saved rows straight from the database to check the values the screen
                // derives rather than shows.
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    var root = ctx.chartOfAccounts.Single(a => a.CompanyId == companyId && a.Code == "770");
                    var saved = ctx.chartOfAccounts.Single(a => a.CompanyId == companyId && a.Code == "770.01");
                    Assert.Equal(root.ID, saved.ParentId);
                    // The root is level 1 and the child one level below it. The group is the first
                    // digit of "770.01", which gives 7. Nature 1 goes with type 5, the same rule
                    // AddAccounts uses.
                    Assert.Equal(new[] { 1, 2 }, new[] { root.Level, saved.Level });
                    Assert.Equal(7, saved.AccountGroup);
                    Assert.Equal(5, saved.AccountType);
                    Assert.Equal(1, saved.Nature);
                    Assert.True(saved.IsPostable);
                }

                // The delete button acts on the focused node, so the child is looked up by its
                // code and focused first.
                tree.FocusedNode = tree.FindNodeByFieldValue("Code", "770.01");
                // The delete confirmation is answered Yes by WithMessages.
                WithMessages(messages, () => Get<SimpleButton>(form, "btnDelete").PerformClick());
                Assert.Null(tree.FindNodeByFieldValue("Code", "770.01"));
                Assert.NotNull(tree.FindNodeByFieldValue("Code", "770"));
                // Deleting an account only clears its Status flag, so the row is still there. The
                // cast to bool would fail if the row had been removed.
                Assert.False((bool)db.Scalar($"SELECT [Status] FROM [Bravatix_ChartOfAccounts] WHERE [CompanyId] = {companyId} AND [Code] = N'770.01'"));
            }
        }

        [Fact]
        public void JournalEntryIsTypedIntoTheGridSavedListedChangedAndDeleted()
        {
            int companyId = SignIn();
            // The slip lines below refer to codes 100 and 320, which must exist for this company.
            AddAccounts(companyId);
            var messages = new List<KasMessageForm>();
            bool lookupOpened = false;
            using (var list = new JournalEntryListForm())
            {
                list.Show();
                var listView = MainView(list);
                Pump(() => listView.Columns.Count > 0);
                // This company is new, so the list starts empty.
                Assert.Equal(0, listView.RowCount);

                Dialog<JournalEntryProcessForm>(messages, f =>
                {
                    Get<MemoEdit>(f, "memoDescription").Text = "Kasadan satıcıya ödeme";
                    var grid = Get<GridControl>(f, "gridControl");
                    TypeIntoNewRow(grid, "AccountCode", "100");
                    TypeCell(grid, 0, "CreditAmount", "1500");
                    // "satıc" matches no account code, so the grid opens LookupListForm. The
                    // callback waits for row 320 to load, focuses it and presses Select. It
                    // returns false for any other dialog, which WithDialogs then cancels.
                    WithDialogs(d =>
                    {
                        var lookup = d as LookupListForm<ChartOfAccount>;
                        if (lookup == null) return false;
                        lookupOpened = true;
                        var view = (GridView)Get<GridControl>(lookup, "gridControl").MainView;
                        Pump(() => view.LocateByValue("Code", "320") >= 0);
                        view.FocusedRowHandle = view.LocateByValue("Code", "320");
                        Get<SimpleButton>(lookup, "btnSelect").PerformClick();
                        return true;
                    }, () => TypeIntoNewRow(grid, "AccountCode", "satıc"));
                    TypeCell(grid, 1, "DebitAmount", "1500");
                    // The difference is total debit minus total credit: 1500 − 1500 = 0. It is
                    // compared as text formatted N2 in the current culture.
                    Assert.Equal(0m.ToString("N2"), Get<TextEdit>(f, "txtDifference").Text);
                    Save(f);
                }, () => Get<SimpleButton>(list, "btnNew").PerformClick());

                Assert.True(lookupOpened, "the account lookup did not open");
                // The list reloads after the dialog closes, so the test waits for the new row
                // before reading it.
                Pump(() => listView.RowCount == 1);
                Assert.Equal(1, listView.RowCount);
                Assert.Equal("Kasadan satıcıya ödeme", listView.GetRowCellValue(0, "Description"));
                Assert.Equal(1500m, listView.GetRowCellValue(0, "TotalDebit"));
                // Slips saved from this screen are listed with entry type Mahsup and source type
                // Manuel.
                Assert.Equal("Mahsup", listView.GetRowCellValue(0, "EntryTypeName"));
                Assert.Equal("Manuel", listView.GetRowCellValue(0, "SourceTypeName"));
                // The number is kept so the edit dialog and Lines can be matched to the same slip.
                string number = (string)listView.GetRowCellValue(0, "EntryNumber");

                listView.FocusedRowHandle = 0;
                Dialog<JournalEntryProcessForm>(messages, f =>
                {
                    var grid = Get<GridControl>(f, "gridControl");
                    var view = (GridView)grid.MainView;
                    Assert.Equal(2, view.RowCount);
                    Assert.Equal("Satıcılar", view.GetRowCellValue(1, "AccountName"));
                    Assert.Equal(number, Get<TextEdit>(f, "txtEntryNumber").Text);
                    // Both sides are changed, keeping debit and credit equal at 1750. An
                    // unbalanced slip is refused, as UnbalancedSlipIsRefusedAndNothingIsSaved
                    // shows.
                    TypeCell(grid, 0, "CreditAmount", "1750");
                    TypeCell(grid, 1, "DebitAmount", "1750");
                    Save(f);
                }, () => Get<SimpleButton>(list, "btnEdit").PerformClick());

                Pump(() => Equals(listView.GetRowCellValue(0, "TotalCredit"), 1750m));
                Assert.Equal(1750m, listView.GetRowCellValue(0, "TotalCredit"));
                var lines = Lines(number);
                // Lines come back sorted by account code. The edit replaced the amounts on the two
                // existing lines and did not add new ones.
                Assert.Equal(new[] { ("100", 0m, 1750m), ("320", 1750m, 0m) }, lines);

                listView.FocusedRowHandle = 0;
                WithMessages(messages, () => Get<SimpleButton>(list, "btnDelete").PerformClick());
                Pump(() => listView.RowCount == 0);
                Assert.Equal(0, listView.RowCount);
                // Unlike an account, a deleted slip leaves no row in the journal entries table for
                // this company.
                Assert.Equal(0, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_JournalEntries] WHERE [CompanyId] = {companyId}"));
            }
        }

        [Fact]
        public void TrialBalanceShowsTwoBalancedEntriesWithTheirSumsAndExports()
        {
            int companyId = SignIn();
            AddAccounts(companyId);
            PostTwoEntries(companyId);
            // A unique temporary file name is used, and the finally block deletes the file even if
            // an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), "mizan-" + Guid.NewGuid().ToString("N") + ".xlsx");
            try
            {
                using (var form = new MizanReportForm())
                {
                    form.Show();
                    Get<DateEdit>(form, "deStartDate").DateTime = new DateTime(2026, 1, 1);
                    Get<DateEdit>(form, "deEndDate").DateTime = new DateTime(2026, 12, 31);
                    Get<SimpleButton>(form, "btnExecute").PerformClick();

                    var grid = Get<GridControl>(form, "gridControl");
                    var view = (GridView)grid.MainView;
                    // Rows are keyed by account code, and ToDictionary throws on a duplicate key.
                    // Each account must therefore appear on exactly one row.
                    var rows = Enumerable.Range(0, view.RowCount).ToDictionary(h => (string)view.GetRowCellValue(h, "HesapKodu"),
                        h => new[] { "DonemBorc", "DonemAlacak", "KapanisBorc", "KapanisAlacak" }.Select(c => (decimal)view.GetRowCellValue(h, c)).ToArray());
                    Assert.Equal(new[] { "100", "120", "600" }, rows.Keys.OrderBy(k => k).ToArray());
                    // Figures from PostTwoEntries: 100 has a debit of 750. Account 120 has a debit
                    // of 1000 and a credit of 750, leaving a closing debit of 250. Account 600 has
                    // a credit of 1000, which stays a closing credit of 1000.
                    Assert.Equal(new[] { 750m, 0m, 750m, 0m }, rows["100"]);
                    Assert.Equal(new[] { 1000m, 750m, 250m, 0m }, rows["120"]);
                    Assert.Equal(new[] { 0m, 1000m, 0m, 1000m }, rows["600"]);
                    // The period totals are 1000 + 750 = 1750 on each side. The closing totals are
                    // 750 + 250 = 1000 debit against 1000 credit, so they balance too.
                    Assert.Equal(1750m.ToString("N2"), view.Columns["DonemBorc"].SummaryItem.SummaryText);
                    Assert.Equal(1750m.ToString("N2"), view.Columns["DonemAlacak"].SummaryItem.SummaryText);
                    Assert.Equal(1000m.ToString("N2"), view.Columns["KapanisBorc"].SummaryItem.SummaryText);
                    Assert.Equal(1000m.ToString("N2"), view.Columns["KapanisAlacak"].SummaryItem.SummaryText);

                    ExportManager.ExportGridToXlsx(grid, file);
                    using (var package = new ExcelPackage(new FileInfo(file)))
                    {
                        var sheet = package.Workbook.Worksheets.First();
                        // The code column is found by its localized caption among the first eight
                        // headers, so its position in the export does not matter.
                        var header = Enumerable.Range(1, 8).Select(c => sheet.Cells[1, c].Text).ToList();
                        int code = header.IndexOf(LanguageManager.T("Form.Mizan.ColAccountCode")) + 1;
                        Assert.True(code > 0);
                        // Data starts on row 2 under the header. The fifth row's code cell is
                        // empty, so only the three accounts' rows hold codes.
                        Assert.Equal(new[] { "100", "120", "600", "" }, Enumerable.Range(2, 4).Select(r => sheet.Cells[r, code].Text).ToArray());
                    }
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LedgerShowsTheAccountsMovementsWithARunningBalance()
        {
            int companyId = SignIn();
            AddAccounts(companyId);
            PostTwoEntries(companyId);
            using (var form = new AccountLedgerForm())
            {
                form.Show();
                // The lookup's data source is filled after the form shows. Typing before then
                // would have nothing to match against.
                Pump(() => Get<AccountLookupButtonEdit>(form, "lookupAccount").DataSource != null);
                var account = Get<AccountLookupButtonEdit>(form, "lookupAccount");
                account.Text = "120";
                // OnKeyDown is protected on Control, so it is called through reflection. This
                // feeds Enter to the button edit as if the user had typed "120" and pressed it.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(account, new object[] { new KeyEventArgs(Keys.Return) });
                Get<DateEdit>(form, "deStartDate").DateTime = new DateTime(2026, 1, 1);
                Get<DateEdit>(form, "deEndDate").DateTime = new DateTime(2026, 12, 31);
                Get<SimpleButton>(form, "btnExecute").PerformClick();

                var view = (GridView)Get<GridControl>(form, "gridControl").MainView;
                // Account 120 has two movements in the range: the sale and the collection.
                Assert.Equal(2, view.RowCount);
                Assert.Equal(new[] { 1000m, 0m }, new[] { (decimal)view.GetRowCellValue(0, "Borc"), (decimal)view.GetRowCellValue(1, "Borc") });
                Assert.Equal(new[] { 0m, 750m }, new[] { (decimal)view.GetRowCellValue(0, "Alacak"), (decimal)view.GetRowCellValue(1, "Alacak") });
                // The running balance is debit minus credit so far: 1000 after the sale, then 1000
                // − 750 = 250 after the collection.
                Assert.Equal(new[] { 1000m, 250m }, new[] { (decimal)view.GetRowCellValue(0, "Bakiye"), (decimal)view.GetRowCellValue(1, "Bakiye") });
                Assert.Equal("Tahsilat", view.GetRowCellValue(1, "Aciklama"));
                // The label must match exactly, including the localized captions, the N2 amounts
                // and the two spaces around each pipe.
                Assert.Equal($"{LanguageManager.T("Form.JournalEntry.TotalDebit")}: {1000m:N2}  |  {LanguageManager.T("Form.JournalEntry.TotalCredit")}: {750m:N2}  |  {LanguageManager.T("Form.AccountLedger.Balance")}: {250m:N2}",
                    Get<LabelControl>(form, "lblBalance").Text);
            }
        }

        [Fact]
        public void BalanceSheetAndIncomeStatementShowTheMainAccounts()
        {
            int companyId = SignIn();
            AddAccounts(companyId);
            PostTwoEntries(companyId);
            using (var form = new BalanceSheetReportForm())
            {
                form.Show();
                // The balance sheet is built as of a single date, not over a range.
                Get<DateEdit>(form, "deDate").DateTime = new DateTime(2026, 12, 31);
                Get<SimpleButton>(form, "btnExecute").PerformClick();
                var active = (GridView)Get<GridControl>(form, "gridActive").MainView;
                var passive = (GridView)Get<GridControl>(form, "gridPassive").MainView;
                // Only the two asset accounts that carry balances are listed, in code order.
                // Income account 600 belongs on the income statement instead.
                Assert.Equal(new[] { "100", "120" }, Enumerable.Range(0, active.RowCount).Select(h => (string)active.GetRowCellValue(h, "HesapKodu")).ToArray());
                Assert.Equal(new[] { 750m, 250m }, new[] { (decimal)active.GetRowCellValue(0, "Tutar"), (decimal)active.GetRowCellValue(1, "Tutar") });
                // No liability account has any movement in these two slips, so the liabilities
                // grid is empty.
                Assert.Equal(0, passive.RowCount);
                // The asset total is 750 + 250 = 1000.
                Assert.Equal(LanguageManager.T("Form.BalanceSheet.ActiveTotal", 1000m.ToString("N2")), Get<LabelControl>(form, "lblActiveTotal").Text);
            }
            using (var form = new IncomeStatementReportForm())
            {
                form.Show();
                Get<DateEdit>(form, "deStartDate").DateTime = new DateTime(2026, 1, 1);
                Get<DateEdit>(form, "deEndDate").DateTime = new DateTime(2026, 12, 31);
                Get<SimpleButton>(form, "btnExecute").PerformClick();
                var view = (GridView)Get<GridControl>(form, "gridControl").MainView;
                // Only the sales account 600 has income-statement movements.
                Assert.Equal(1, view.RowCount);
                Assert.Equal("600", view.GetRowCellValue(0, "HesapKodu"));
                Assert.Equal(1000m, view.GetRowCellValue(0, "Tutar"));
                Assert.Equal(LanguageManager.T("Form.IncomeStatement.GroupGrossSales"), view.GetRowCellValue(0, "Grup"));
                // With no expense lines, total revenue and net profit are both 1000. So the label
                // starts with one and ends with the other.
                Assert.StartsWith(LanguageManager.T("Form.IncomeStatement.TotalRevenue") + ": " + 1000m.ToString("N2"), Get<LabelControl>(form, "lblNetResult").Text);
                Assert.EndsWith(LanguageManager.T("Form.IncomeStatement.NetProfit") + ": " + 1000m.ToString("N2"), Get<LabelControl>(form, "lblNetResult").Text);
            }
        }

        [Fact]
        public void FiscalYearIsCreatedWithTwelvePeriodsRenamedAndAPeriodClosed()
        {
            int companyId = SignIn();
            var messages = new List<KasMessageForm>();
            using (var form = new FiscalYearListForm())
            {
                form.Show();
                var view = MainView(form);
                Pump(() => view.Columns.Count > 0);

                Dialog<FiscalYearProcessForm>(messages, f =>
                {
                    // Setting the year fills the name from it. The test checks that default, then
                    // types its own name.
                    Get<SpinEdit>(f, "seYear").Value = 2031;
                    Assert.Equal("2031 Mali Yılı", Get<TextEdit>(f, "txtName").Text);
                    Get<TextEdit>(f, "txtName").Text = "2031 Faaliyet Yılı";
                    Get<SimpleButton>(f, "btnSave").PerformClick();
                }, () => Get<SimpleButton>(form, "btnNew").PerformClick());
                // The success message is caught by Dialog's message branch and answered OK.
                Assert.Equal(LanguageManager.T("Form.FiscalYear.Created"), messages.Last().Message);

                Pump(() => view.RowCount == 1);
                Assert.Equal(2031, view.GetRowCellValue(0, "Year"));
                Assert.Equal("2031 Faaliyet Yılı", view.GetRowCellValue(0, "Name"));
                Assert.Equal(LanguageManager.T("Form.FiscalYear.StatusOpen"), view.GetRowCellValue(0, "StatusName"));
                var periods = (GridView)Get<GridControl>(form, "gridPeriods").MainView;
                // Creating a year adds twelve monthly periods. Handle 1 is the second month, named
                // in Turkish.
                Pump(() => periods.RowCount == 12);
                Assert.Equal(12, periods.RowCount);
                Assert.Equal("Şubat 2031", periods.GetRowCellValue(1, "Name"));

                view.FocusedRowHandle = 0;
                Dialog<FiscalYearProcessForm>(messages, f =>
                {
                    // On edit the year is locked and only the name can change.
                    Assert.False(Get<SpinEdit>(f, "seYear").Enabled);
                    Get<TextEdit>(f, "txtName").Text = "2031 Hesap Dönemi";
                    Get<SimpleButton>(f, "btnSave").PerformClick();
                }, () => Get<SimpleButton>(form, "btnEdit").PerformClick());
                Pump(() => Equals(view.GetRowCellValue(0, "Name"), "2031 Hesap Dönemi"));
                Assert.Equal("2031 Hesap Dönemi", view.GetRowCellValue(0, "Name"));
                Assert.False(Get<SimpleButton>(form, "btnDelete").Visible);

                periods.FocusedRowHandle = 0;
                // The close-period button is found by its localized caption anywhere in the form's
                // control tree.
                var close = AllControls(form).OfType<SimpleButton>().Single(b => b.Text == LanguageManager.T("Form.FiscalYear.ClosePeriod"));
                WithMessages(messages, () => close.PerformClick());
                Assert.Equal(LanguageManager.T("Form.FiscalYear.StatusClosed"), periods.GetRowCellValue(0, "StatusName"));
                // Only the first period was closed, so a date in the first month is refused while
                // a date in the second month is still open.
                Assert.False(FiscalYearService.IsPeriodOpenForDate(db.ConnectionString, new DateTime(2031, 1, 15), companyId));
                Assert.True(FiscalYearService.IsPeriodOpenForDate(db.ConnectionString, new DateTime(2031, 2, 15), companyId));
            }
        }

        [Fact]
        public void AnEntryOfAClosedPeriodIsNotMovedToAnOpenOne()
        {
            int companyId = SignIn();
            AddAccounts(companyId);
            // A fiscal year must exist so that its first period can be closed after the slip is
            // posted.
            var year = FiscalYearService.CreateFiscalYear(db.ConnectionString, 2030, companyId, "tester");
            string number = Post(companyId, new DateTime(2030, 1, 10), "Satış", ("120", 500m, 0m), ("600", 0m, 500m));
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                FiscalYearService.ClosePeriod(db.ConnectionString, ctx.fiscalPeriods.Single(p => p.FiscalYearId == year.ID && p.PeriodNumber == 1).ID, "tester");
                var entry = ctx.journalEntries.Single(e => e.CompanyId == companyId && e.EntryNumber == number);
                // The lines are loaded first and then projected in memory into the DTOs that
                // SaveJournalEntry takes.
                var lines = ctx.journalEntryLines.Where(l => l.EntryId == entry.ID).ToList()
                    .Select(l => new JournalEntryLineDto { AccountId = l.AccountId, DebitAmount = l.DebitAmount, CreditAmount = l.CreditAmount }).ToList();
                entry.EntryDate = new DateTime(2030, 2, 10);
                // The slip's stored date lies in a closed period, so saving it with a date in an
                // open period still throws. The tracked entity is never saved through ctx.
                Assert.Throws<InvalidOperationException>(() => new JournalEntryService(db.ConnectionString).SaveJournalEntry(entry, lines, "tester", companyId));
            }
            // The stored date is unchanged, read straight from the database.
            Assert.Equal(new DateTime(2030, 1, 10), db.Scalar($"SELECT [EntryDate] FROM [Bravatix_JournalEntries] WHERE [CompanyId] = {companyId}"));
        }

        [Fact]
        public void YearEndClosingMovesIncomeToProfitOpensTheNextYearAndReverts()
        {
            int companyId = SignIn();
            AddAccounts(companyId);
            var year = FiscalYearService.CreateFiscalYear(db.ConnectionString, 2027, companyId, "tester");
            // The sale is 1000 net plus 180 VAT on 391. The collection then clears 120: 1180 −
            // 1180 = 0.
            Post(companyId, new DateTime(2027, 5, 1), "Satış", ("120", 1180m, 0m), ("600", 0m, 1000m), ("391", 0m, 180m));
            Post(companyId, new DateTime(2027, 6, 1), "Tahsilat", ("100", 1180m, 0m), ("120", 0m, 1180m));
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Every period of the year is closed, in order, before the year-end closing screen
                // is used.
                foreach (var id in ctx.fiscalPeriods.Where(p => p.FiscalYearId == year.ID).OrderBy(p => p.PeriodNumber).Select(p => p.ID).ToList())
                    FiscalYearService.ClosePeriod(db.ConnectionString, id, "tester");
            }

            var messages = new List<KasMessageForm>();
            using (var form = new YearEndClosingForm())
            {
                form.Show();
                // The year to close is preselected. Revert stays disabled until a closing exists.
                Assert.Equal(0, Get<ComboBoxEdit>(form, "cmbFiscalYear").SelectedIndex);
                Assert.False(Get<SimpleButton>(form, "btnRevert").Enabled);
                WithMessages(messages, () => Get<SimpleButton>(form, "btnClose").PerformClick());
                Assert.Equal(LanguageManager.T("Form.YearEndClosing.ClosingSuccess"), messages.Last().Message);
                Assert.True(Get<SimpleButton>(form, "btnRevert").Enabled);

                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    var fy = ctx.fiscalYears.Find(year.ID);
                    Assert.Equal(FiscalYearStatus.Closed, fy.Status);
                    var closing = ctx.journalEntries.Find(fy.ClosingEntryId);
                    var opening = ctx.journalEntries.Find(fy.OpeningEntryId);
                    Assert.Equal(new DateTime(2027, 12, 31), closing.EntryDate);
                    Assert.Equal(new DateTime(2028, 1, 1), opening.EntryDate);
                    // The closing slip moves the year's income from 600 (a credit of 1000) to
                    // profit on 590: 600 is debited 1000 and 590 credited 1000.
                    Assert.Equal(new[] { ("590", 0m, 1000m), ("600", 1000m, 0m) }, Lines(closing.EntryNumber));
                    // The opening slip carries only accounts with a balance. 120 is at zero and so
                    // is left out, leaving 1180 debit against 180 + 1000 credit.
                    Assert.Equal(new[] { ("100", 1180m, 0m), ("391", 0m, 180m), ("590", 0m, 1000m) }, Lines(opening.EntryNumber));
                    Assert.Equal(new[] { 1180m, 1180m }, new[] { opening.TotalDebit, opening.TotalCredit });
                    Assert.Equal(new[] { 1000m, 1000m }, new[] { closing.TotalDebit, closing.TotalCredit });
                }
                using (var sheet = new BalanceSheetReportForm())   // the next year's balance sheet counts the carried balances once
                {
                    sheet.Show();
                    Get<DateEdit>(sheet, "deDate").DateTime = new DateTime(2028, 1, 31);
                    Get<SimpleButton>(sheet, "btnExecute").PerformClick();
                    var active = (GridView)Get<GridControl>(sheet, "gridActive").MainView;
                    // 1180 is the cash balance counted once. Adding both the year's movements and
                    // the opening slip would give 2360.
                    Assert.Equal(1180m, (decimal)active.GetRowCellValue(0, "Tutar"));
                }

                WithMessages(messages, () => Get<SimpleButton>(form, "btnRevert").PerformClick());
                Assert.Equal(LanguageManager.T("Form.YearEndClosing.RevertSuccess"), messages.Last().Message);
            }
            // Reverting removes the closing and opening slips, leaving only the two posted slips.
            Assert.Equal(2, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_JournalEntries] WHERE [CompanyId] = {companyId}"));
            // Reverting also reopens every period that had been closed.
            Assert.Equal(0, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_FiscalPeriods] WHERE [FiscalYearId] = {year.ID} AND [Status] <> {(int)FiscalPeriodStatus.Open}"));
        }

        [Fact]
        public void RegeneratingPostsASalesInvoiceWithItsVatToTheLedger()
        {
            // RegenerateAllJournalEntries reads every company's cash movements and cheques: a database of its own
            var own = new CompanyDatabase();
            // AddAccounts is given the same connection string, because the shared database is not
            // used here.
            int companyId = SignIn(own.ConnectionString);
            AddAccounts(companyId, own.ConnectionString);
            using (var ctx = new SuiteDbContext(own.ConnectionString))
            {
                var invoice = new Invoice { InvoiceNumber = "SF-0001", InvoiceDate = Day, InvoiceType = InvoiceType.Satis, CompanyId = companyId, Status = true, CreateDate = DateTime.Now, CreatedBy = "tester" };
                ctx.invoices.Add(invoice);
                ctx.SaveChanges();
                // Line amounts: 2 × 400 = 800 with 20% VAT gives 160, and 1 × 200 = 200 with 10%
                // VAT gives 20. That makes 1000 net, 180 VAT and 1180 gross.
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = invoice.ID, LineNr = 1, ItemType = 1, Quantity = 2, UnitPrice = 400m, VatRate = 20 });
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = invoice.ID, LineNr = 2, ItemType = 2, Quantity = 1, UnitPrice = 200m, VatRate = 10 });
                ctx.SaveChanges();
            }

            var answered = new List<string>();
            using (var form = new MizanReportForm())
            {
                form.Show();
                Get<DateEdit>(form, "deStartDate").DateTime = new DateTime(2026, 1, 1);
                Get<DateEdit>(form, "deEndDate").DateTime = new DateTime(2026, 12, 31);
                var regenerate = AllControls(form).OfType<SimpleButton>().Single(b => b.Text == LanguageManager.T("Form.Mizan.Regenerate"));
                // Regeneration asks through XtraMessageBox, not KasMessageForm. The first box, the
                // confirmation, is answered Yes, and the second, the result, is answered OK.
                WithDialogs(d =>
                {
                    var box = d as XtraMessageBox.MessageBoxForm;
                    if (box == null) return false;
                    answered.Add(box.Text);
                    box.DialogResult = answered.Count == 1 ? DialogResult.Yes : DialogResult.OK;
                    return true;
                }, () => regenerate.PerformClick());
                Assert.Equal(new[] { LanguageManager.T("Common.Confirm"), LanguageManager.T("Form.Mizan.RegenerateResult") }, answered);

                var view = (GridView)Get<GridControl>(form, "gridControl").MainView;
                var rows = Enumerable.Range(0, view.RowCount).ToDictionary(h => (string)view.GetRowCellValue(h, "HesapKodu"),
                    h => ((decimal)view.GetRowCellValue(h, "DonemBorc"), (decimal)view.GetRowCellValue(h, "DonemAlacak")));
                // The invoice posts 1180 gross to 120 as debit, 1000 net to 600 as credit and 180
                // VAT to 391 as credit.
                Assert.Equal((1180m, 0m), rows["120"]);
                Assert.Equal((0m, 1000m), rows["600"]);
                Assert.Equal((0m, 180m), rows["391"]);
            }
            using (var ctx = new SuiteDbContext(own.ConnectionString))
            {
                // Single also checks that exactly one slip was created for this company.
                var entry = ctx.journalEntries.Single(e => e.CompanyId == companyId);
                Assert.Equal((int)JournalSourceType.Invoice, entry.SourceType);
                Assert.Equal("Satış Faturası: SF-0001", entry.Description);
                Assert.Equal(1180m, entry.TotalDebit);
                Assert.Equal(1180m, entry.TotalCredit);
                // This is the first slip of its year in this database, so its sequence number is
                // 1.
                Assert.Equal("MUH-2026-000001", entry.EntryNumber);
            }
        }

        // ---- rules and mistakes ----

        [Fact]
        public void UnbalancedSlipIsRefusedAndNothingIsSaved()
        {
            int companyId = SignIn();
            AddAccounts(companyId);
            var messages = new List<KasMessageForm>();
            using (var form = new JournalEntryProcessForm())
            {
                form.Show();
                // Waits for the window handle before typing into the grid.
                Pump(() => form.IsHandleCreated);
                var grid = Get<GridControl>(form, "gridControl");
                TypeIntoNewRow(grid, "AccountCode", "100");
                TypeCell(grid, 0, "DebitAmount", "1000");
                TypeIntoNewRow(grid, "AccountCode", "600");
                TypeCell(grid, 1, "CreditAmount", "900");
                // The difference is 1000 debit − 900 credit = 100.
                Assert.Equal(100m.ToString("N2"), Get<TextEdit>(form, "txtDifference").Text);

                WithMessages(messages, () => Get<SimpleButton>(form, "btnSave").PerformClick());
                // Exactly one warning is shown, and the form stays open for correction.
                Assert.Equal(LanguageManager.T("Form.JournalEntry.DebitCreditMustMatch"), Assert.Single(messages).Message);
                Assert.Equal(MessageType.Warning, messages[0].Type);
                Assert.True(form.Visible);
            }
            // Nothing reached the database.
            Assert.Equal(0, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_JournalEntries] WHERE [CompanyId] = {companyId}"));
        }

        [Fact]
        public void AccountWithoutANameIsRefused()
        {
            int companyId = SignIn();
            var messages = new List<KasMessageForm>();
            using (var form = new ChartOfAccountProcessForm())
            {
                form.Show();
                Pump(() => form.IsHandleCreated);
                Get<TextEdit>(form, "txtCode").Text = "780";
                Get<ComboBoxEdit>(form, "cmbAccountType").SelectedIndex = 4;
                WithMessages(messages, () => Get<SimpleButton>(form, "btnSave").PerformClick());
                // The required-field message is formatted with the localized caption of the name
                // field.
                Assert.Equal(LanguageManager.T("Validation.FieldRequired", LanguageManager.T("Form.ChartOfAccount.Name")), Assert.Single(messages).Message);
                Assert.True(form.Visible);
            }
            // No accounts were added for this company, so the count must still be zero.
            Assert.Equal(0, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_ChartOfAccounts] WHERE [CompanyId] = {companyId}"));
        }

        [Fact]
        public void FiscalYearWithoutANameOrTwiceIsRefused()
        {
            int companyId = SignIn();
            // 2032 already exists, so the second save below is a duplicate.
            FiscalYearService.CreateFiscalYear(db.ConnectionString, 2032, companyId, "tester");
            var messages = new List<KasMessageForm>();
            using (var form = new FiscalYearProcessForm())
            {
                form.Show();
                Get<SpinEdit>(form, "seYear").Value = 2033;
                // A name made only of whitespace counts as missing.
                Get<TextEdit>(form, "txtName").Text = " ";
                WithMessages(messages, () => Get<SimpleButton>(form, "btnSave").PerformClick());
                // The expected second message is the duplicate-year one. So this save must get
                // past the name check and reach the year check.
                Get<SpinEdit>(form, "seYear").Value = 2032;
                WithMessages(messages, () => Get<SimpleButton>(form, "btnSave").PerformClick());
                Assert.True(form.Visible);
            }
            // The messages are checked in the order they appeared.
            Assert.Equal(new[] { LanguageManager.T("Form.FiscalYear.NameRequired"), "2032 yılı için mali yıl zaten tanımlı." }, messages.Select(m => m.Message).ToArray());
            Assert.Equal(1, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_FiscalYears] WHERE [CompanyId] = {companyId}"));
        }

        [Fact]
        public void SlipNumbersCountUpPerYearAndClosedPeriodsRefuseSlips()
        {
            int companyId = SignIn();
            AddAccounts(companyId);
            var year = FiscalYearService.CreateFiscalYear(db.ConnectionString, 2029, companyId, "tester");
            string first = Post(companyId, new DateTime(2029, 1, 5), "Bir", ("100", 10m, 0m), ("600", 0m, 10m));
            string second = Post(companyId, new DateTime(2029, 1, 6), "İki", ("100", 10m, 0m), ("600", 0m, 10m));
            string other = Post(companyId, new DateTime(2030, 1, 6), "Üç", ("100", 10m, 0m), ("600", 0m, 10m));
            // Numbers count up within a year and start again at 1 in the next year.
            Assert.Equal(new[] { "MUH-2029-000001", "MUH-2029-000002", "MUH-2030-000001" }, new[] { first, second, other });

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                FiscalYearService.ClosePeriod(db.ConnectionString, ctx.fiscalPeriods.Single(p => p.FiscalYearId == year.ID && p.PeriodNumber == 1).ID, "tester");
            }
            var messages = new List<KasMessageForm>();
            using (var form = new JournalEntryProcessForm())
            {
                form.Show();
                Pump(() => form.IsHandleCreated);
                // The date falls in the first period of the year, which was closed above.
                Get<DateEdit>(form, "deEntryDate").DateTime = new DateTime(2029, 1, 20);
                var grid = Get<GridControl>(form, "gridControl");
                TypeIntoNewRow(grid, "AccountCode", "100");
                TypeCell(grid, 0, "DebitAmount", "50");
                TypeIntoNewRow(grid, "AccountCode", "600");
                TypeCell(grid, 1, "CreditAmount", "50");
                WithMessages(messages, () => Get<SimpleButton>(form, "btnSave").PerformClick());
            }
            Assert.Equal(LanguageManager.T("Validation.PeriodClosed"), Assert.Single(messages).Message);
            // The three posted slips remain, and the refused one was not added.
            Assert.Equal(3, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_JournalEntries] WHERE [CompanyId] = {companyId}"));
        }

        // ---- helpers ----

        private int SignIn() => SignIn(db.ConnectionString);

        /// <summary>Signs a user in to a company of its own, as the login does, so that each test sees only its rows.</summary>
        private static int SignIn(string connectionString)
        {
            // Next's upper bound is exclusive, so ids run from 10000 to 99998. Seeding from a new
            // Guid gives each sign-in its own sequence.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(10000, 99999);
            // The screens and Lines read the static session set here, so every test calls SignIn
            // before building any form.
            MainForm.ConnectionString = connectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Test Şirketi");
            // Cleared on each sign-in, because the company changes from one test to the next.
            AccountLookupDataSource.ClearSearchCache();
            return companyId;
        }

        /// <summary>The main accounts the program seeds for each company (CompanySchema.SeedChartOfAccounts).</summary>
        private void AddAccounts(int companyId, string connectionString = null)
        {
            // Code, name and account type. The group is the first digit of the code, for example
            // '6' − '0' = 6 for 600. Nature is 1 for types 1 and 5 and 2 otherwise, so 120 gets 1
            // and 600 gets 2.
            var accounts = new[]
            {
                ("100", "Kasa", 1), ("120", "Alıcılar", 1), ("320", "Satıcılar", 2), ("391", "Hesaplanan KDV", 2),
                ("590", "Dönem Net Kârı", 3), ("600", "Yurtiçi Satışlar", 4)
            };
            // With no connection string given, the accounts go to the shared database.
            using (var ctx = new SuiteDbContext(connectionString ?? db.ConnectionString))
            {
                foreach (var (code, name, type) in accounts)
                {
                    ctx.chartOfAccounts.Add(new ChartOfAccount
                    {
                        Code = code, Name = name, AccountType = type, AccountGroup = code[0] - '0', Level = 1,
                        Nature = type == 1 || type == 5 ? 1 : 2, IsPostable = true, CompanyId = companyId, Status = true, CreateDate = DateTime.Now
                    });
                }
                // All six accounts are saved in one call.
                ctx.SaveChanges();
            }
        }

        /// <summary>A sale on account and part of it collected in cash, through the program's JournalEntryService.</summary>
        private void PostTwoEntries(int companyId)
        {
            // Afterwards 120 holds 1000 − 750 = 250 debit, 100 holds 750 debit and 600 holds 1000
            // credit. These are the figures the report tests expect.
            Post(companyId, new DateTime(2026, 2, 1), "Satış", ("120", 1000m, 0m), ("600", 0m, 1000m));
            Post(companyId, new DateTime(2026, 2, 5), "Tahsilat", ("100", 750m, 0m), ("120", 0m, 750m));
        }

        /// <summary>
        /// Always works on the shared database, so it cannot post into the regeneration test's own
        /// database. An account code not added for the company throws KeyNotFoundException.
        /// </summary>
        private string Post(int companyId, DateTime date, string description, params (string Code, decimal Debit, decimal Credit)[] lines)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Account ids are mapped by code for this company only. The same codes exist under
                // other test companies.
                var ids = ctx.chartOfAccounts.Where(a => a.CompanyId == companyId).ToDictionary(a => a.Code, a => a.ID);
                var service = new JournalEntryService(db.ConnectionString);
                int id = service.SaveJournalEntry(new JournalEntry { EntryDate = date, EntryType = 1, Description = description },
                    lines.Select(l => new JournalEntryLineDto { AccountId = ids[l.Code], DebitAmount = l.Debit, CreditAmount = l.Credit }).ToList(),
                    "tester", companyId);
                // The service assigns the number. It is read back by the returned id.
                return ctx.journalEntries.Find(id).EntryNumber;
            }
        }

        /// <summary>The saved lines of a slip: account code, debit, credit, in account code order.</summary>
        private (string, decimal, decimal)[] Lines(string entryNumber)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Filters on the session's active company, so only slips of the company currently
                // signed in are found. Sorting by code gives a fixed order for array comparisons.
                return (from e in ctx.journalEntries
                        join l in ctx.journalEntryLines on e.ID equals l.EntryId
                        join a in ctx.chartOfAccounts on l.AccountId equals a.ID
                        where e.EntryNumber == entryNumber && e.CompanyId == MainForm.ActiveCompanyId
                        orderby a.Code
                        select new { a.Code, l.DebitAmount, l.CreditAmount }).ToList()
                        .Select(x => (x.Code, x.DebitAmount, x.CreditAmount)).ToArray();
            }
        }

        /// <summary>Types a value into a column of the grid's new-item row, as the user does in the empty row under the lines.</summary>
        private static void TypeIntoNewRow(GridControl grid, string field, string text) => GridInput.Type((GridView)grid.MainView, GridControl.NewItemRowHandle, field, text);

        /// <summary>
        /// Lines added through the new-item row get handles 0, 1 and so on, in the order they were
        /// typed.
        /// </summary>
        private static void TypeCell(GridControl grid, int rowHandle, string field, string text) => GridInput.Type((GridView)grid.MainView, rowHandle, field, text);

        /// <summary>Runs an action that opens a dialog of type T; the handler fills it and saves, messages are answered OK / Yes.</summary>
        private static void Dialog<T>(List<KasMessageForm> messages, Action<T> fill, Action open) where T : Form
        {
            // A dialog of type T may never open, for example if the action fails first. The flag
            // turns that case into a clear failure.
            bool opened = false;
            WithDialogs(d =>
            {
                if (d is KasMessageForm box)
                {
                    messages.Add(box);
                    return box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                }
                // Any other dialog returns false, and WithDialogs cancels it.
                if (!(d is T form)) return false;
                opened = true;
                fill(form);
                // If the form is still open after filling, for example because a save was refused,
                // it is cancelled. ShowDialog then returns and the open action can finish.
                if (form.Visible && form.DialogResult == DialogResult.None) form.DialogResult = DialogResult.Cancel;
                return true;
            }, open);
            Assert.True(opened, typeof(T).Name + " did not open");
        }

        private static void Save(Form form) => Get<SimpleButton>(form, "btnSave").PerformClick();

        /// <summary>
        /// The grid view is a private field of BaseListForm, read through reflection.
        /// </summary>
        private static GridView MainView(BaseListForm form) =>
            (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        /// <summary>A control of a screen by its field name (the screens build their controls in code, unnamed).</summary>
        private static T Get<T>(Form form, string field) where T : class
        {
            // Private fields of base classes are not returned when asking the derived type. So
            // each level of the hierarchy is searched with DeclaredOnly.
            for (var type = form.GetType(); type != null; type = type.BaseType)
            {
                var f = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(form);
            }
            // Fallback: a control found by its Name anywhere in the form. The as cast gives null,
            // not an exception, if its type differs.
            var found = form.Controls.Find(field, true);
            Assert.True(found.Length > 0, field + " not found");
            return found[0] as T;
        }

        /// <summary>
        /// Returns without failing after 20 seconds, so the caller's next assertion reports a load
        /// that never finished.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // One final pass handles messages queued even when the condition was already true.
            Application.DoEvents();
        }

        /// <summary>
        /// Every modal XtraForm shown while the action runs goes to the callback. A false result
        /// sets DialogResult to Cancel, which closes the form. Nested calls add handlers that all
        /// run.
        /// </summary>
        private static void WithDialogs(Func<Form, bool> handle, Action action)
        {
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                // Unsubscribing in finally keeps the handler from catching later tests' dialogs
                // even when the action throws.
                XtraForm.DialogShown -= handler;
            }
        }

        /// <summary>
        /// Only KasMessageForm boxes are recorded. An OK-only box gets OK and any other box gets
        /// Yes, so confirmations go ahead. Other dialogs are cancelled.
        /// </summary>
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

        /// <summary>
        /// Depth-first and lazy, with each control yielded before its children.
        /// </summary>
        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var child in AllControls(c)) yield return child;
            }
        }
    }
}

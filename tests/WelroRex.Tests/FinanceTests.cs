/*
 * Drives the finance list screens end to end and checks what they show and what they save. Each
 * test signs in under a fresh company id and seeds any firms or banks it needs straight into the
 * database. It then opens a list screen, clicks its buttons or menu items and fills in the dialog
 * that opens. Dialogs runs each click with a handler attached to XtraForm.DialogShown, so work on
 * a modal dialog happens while that dialog is open, and message-box texts are recorded for later
 * asserts. Pump keeps the message loop running until the grid shows the expected rows, and then
 * the database is queried to confirm.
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
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Forms.Settings;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// The Finans screens as the menu opens them, on a database prepared by the program's start-up code:
    /// bank and cash cards, cheques, bank and cash slips, transfers between accounts, exchange rates. Each test signs a
    /// user in to a company of its own, drives the screens' controls and buttons, answers their dialogs and reads back
    /// the rows from the screens and the database.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class FinanceTests
    {
        /// <summary>
        /// Shared fixture for the "CompanyDatabase" collection; xUnit does not run tests of one
        /// collection in parallel, which matters because the sign-in set by SignIn is held in
        /// static MainForm state.
        /// </summary>
        private readonly CompanyDatabase db;

        public FinanceTests(CompanyDatabase db)
        {
            this.db = db;
            // The literal captions asserted below, such as "Portföyde" or "Tahsil Edilen", and the
            // texts from LanguageManager.T depend on this language being loaded before any screen
            // is built.
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void BankListCreatesChangesAndDeletesABankCard()
        {
            // The random company id keeps rows seeded or saved by other tests out of this test's
            // grids and count queries.
            int companyId = SignIn();
            var messages = new List<string>();
            using (var list = OpenList(new BankListForm()))
            {
                // a bank without a name is refused, then saved once named
                int refused = -1;
                // The first save runs with no bank name, so exactly one validation message is
                // recorded before the name is typed; refused captures that count and is checked as
                // 1 below.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is BankProcessForm card)) return false;
                    Click(card, "btnSave");
                    refused = messages.Count;
                    Get<TextEdit>(card, "txtBankName").Text = "Ziraat Bankası";
                    Get<TextEdit>(card, "txtIban").Text = "TR330006100519786457841326";
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnNew"));

                Assert.Equal(new[] { LanguageManager.T("Validation.FieldRequired", "Banka Adı"), LanguageManager.T("BaseProcess.SaveSuccess") }, messages);
                Assert.Equal(1, refused);
                var view = MainView(list);
                // The list may not have reloaded when the dialog closes, so wait for the new row
                // before reading it.
                Pump(() => view.RowCount == 1);
                var bank = Assert.IsType<Bank>(view.GetRow(0));
                Assert.Equal("Ziraat Bankası", bank.BankName);
                Assert.Equal(companyId, bank.CompanyId);
                // Currency was never entered on the card, so the test expects the saved bank to
                // default to "TRY".
                Assert.Equal("TRY", bank.Currency);

                messages.Clear();
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is BankProcessForm card)) return false;
                    Assert.Equal("Ziraat Bankası", Get<TextEdit>(card, "txtBankName").Text);
                    Get<TextEdit>(card, "txtBranchName").Text = "Kızılay";
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
                // Only the branch was changed in the edit dialog; reading the column back confirms
                // the edit went to the same row, found by its ID.
                Assert.Equal("Kızılay", db.Scalar("SELECT [BranchName] FROM [Bravatix_Banks] WHERE [ID] = " + bank.ID));

                // No form but the delete confirmation is expected, and Dialogs answers that one
                // with Yes, so the handler turns down any other dialog.
                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                Pump(() => view.RowCount == 0);
                Assert.Equal(0, view.RowCount);
                Assert.Equal(0, db.Scalar("SELECT COUNT(*) FROM [Bravatix_Banks] WHERE [ID] = " + bank.ID));
            }
        }

        [Fact]
        public void ChequeListSavesChangesTheStatusOfAndDeletesACheque()
        {
            int companyId = SignIn();
            int firmId = AddFirm(companyId, "ÇK-001", "Çek Ticaret");
            var messages = new List<string>();
            using (var list = OpenList(new ChequeListForm()))
            {
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is ChequeProcessForm card)) return false;
                    Get<TextEdit>(card, "txtChequeNumber").Text = "CK-1001";
                    Click(card, "btnSave");                                   // no amount yet: refused
                    // The second save has firm, bank, amount and due date filled in and is the one
                    // expected to succeed.
                    Get<FirmLookupButtonEdit>(card, "firmLookup").SelectedId = firmId;
                    Get<TextEdit>(card, "txtBankName").Text = "Halkbank";
                    Get<SpinEdit>(card, "spinAmount").Value = 15000m;
                    Get<DateEdit>(card, "dateDue").DateTime = new DateTime(2026, 6, 30);
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnNew"));

                Assert.Equal(new[] { LanguageManager.T("Validation.AmountMustBePositive"), LanguageManager.T("BaseProcess.SaveSuccess") }, messages);
                var view = MainView(list);
                Pump(() => view.RowCount == 1);
                var row = (ChequeListForm.ChequeRow)view.GetRow(0);
                Assert.Equal("CK-1001", row.ChequeNumber);
                // Type and status were never chosen on the card, so these captions are the
                // defaults the test expects for a new cheque.
                Assert.Equal("Müşteri Çeki", row.TypeName);
                Assert.Equal("Portföyde", row.StatusName);
                Assert.Equal("Çek Ticaret", row.FirmName);
                Assert.Equal("TRY", row.CurrencyCode);
                Assert.Equal(15000m, row.Amount);

                Dialogs(messages, dialog =>
                {
                    if (!(dialog is ChequeProcessForm card)) return false;
                    var status = Get<ComboBoxEdit>(card, "cmbStatus");
                    // The status is chosen by its caption rather than a fixed index, so the test
                    // does not depend on the order of the combo's items.
                    status.SelectedIndex = Enumerable.Range(0, status.Properties.Items.Count).First(i => status.Properties.Items[i].ToString() == "Tahsil Edilen");
                    Get<DateEdit>(card, "datePayment").DateTime = new DateTime(2026, 6, 30);
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
                // The grid row is re-read after the wait because the list rebuilds its rows after
                // the edit.
                Pump(() => ((ChequeListForm.ChequeRow)view.GetRow(0)).StatusName == "Tahsil Edilen");
                Assert.Equal("Tahsil Edilen", ((ChequeListForm.ChequeRow)view.GetRow(0)).StatusName);
                Assert.Equal(new DateTime(2026, 6, 30), db.Scalar("SELECT [PaymentDate] FROM [Bravatix_Cheques] WHERE [ID] = " + row.ID));
                // The company id confirms the cheque was saved under the signed-in session's
                // company.
                Assert.Equal(companyId, db.Scalar("SELECT [CompanyId] FROM [Bravatix_Cheques] WHERE [ID] = " + row.ID));

                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                Pump(() => view.RowCount == 0);
                Assert.Equal(0, db.Scalar("SELECT COUNT(*) FROM [Bravatix_Cheques] WHERE [ID] = " + row.ID));
            }
        }

        [Fact]
        public void BankSlipListRecordsIncomingAndOutgoingTransfersWithTheirNumbers()
        {
            int companyId = SignIn();
            int bankId = AddBank(companyId, "Vakıfbank", "VKF-01");
            int firmId = AddFirm(companyId, "BH-001", "Havale Ticaret");
            var messages = new List<string>();
            using (var list = OpenList(new BankaFisListForm()))
            {
                // The New button's drop-down menu is a private field, read by reflection; item 0
                // and item 1 each open a BankaHavaleForm.
                var menu = (ContextMenuStrip)typeof(BankaFisListForm).GetField("_newSlipMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list);
                foreach (var (item, amount) in new[] { (0, 5000m), (1, 1200m) })
                {
                    // Each pass saves first without a firm and is refused, then saves again after
                    // a firm is chosen; the amounts are 5000 for item 0 and 1200 for item 1.
                    Dialogs(messages, dialog =>
                    {
                        if (!(dialog is BankaHavaleForm slip)) return false;
                        Field<LookupButtonEdit<Bank>>(slip, "bankNameLookup").SelectedId = bankId;
                        Field<SpinEdit>(slip, "amount").Value = amount;
                        Field<DateEdit>(slip, "date").DateTime = new DateTime(2026, 3, 2);
                        // Field reads form fields, not child control names, so it reaches controls
                        // that Controls.Find would not locate by name.
                        Click(slip, "btnSave");                                // no account yet: refused
                        Field<FirmLookupButtonEdit>(slip, "firmNameLookup").SelectedId = firmId;
                        Click(slip, "btnSave");
                        return true;
                    }, () => menu.Items[item].PerformClick());
                }

                // One refusal per slip gives exactly two AccountRequired messages.
                Assert.Equal(2, messages.Count(m => m == LanguageManager.T("Form.BankaHavale.AccountRequired")));
                var view = MainView(list);
                Pump(() => view.RowCount == 2);
                var rows = Enumerable.Range(0, view.RowCount).Select(h => view.GetRow(h)).ToList();
                // Both rows are read by reflection on MovementTypeText and sorted, so the check
                // holds whatever order the grid uses.
                var texts = rows.Select(r => (string)r.GetType().GetProperty("MovementTypeText").GetValue(r)).OrderBy(t => t).ToList();
                Assert.Equal(new[] { "Gelen Havale (Cari -> Banka)", "Giden Havale (Banka -> Cari)" }.OrderBy(t => t), texts);

                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    var saved = ctx.bankMovements.Where(m => m.CompanyId == companyId).OrderBy(m => m.ID).ToList();
                    // Ordered by ID, the row saved from menu item 0 comes first, so the slip types
                    // and movement types 1 and 2 follow the order of the two clicks.
                    Assert.Equal(new int?[] { (int)BankSlipType.GelenHavale, (int)BankSlipType.GidenHavale }, saved.Select(m => m.SlipType));
                    Assert.Equal(new[] { 1, 2 }, saved.Select(m => m.MovementType));
                    // Slip numbers have the shape BH-, four digits, a dash and six digits, and the
                    // two slips must not share one.
                    Assert.All(saved, m => Assert.Matches(@"^BH-\d{4}-\d{6}$", m.SlipNumber));
                    Assert.NotEqual(saved[0].SlipNumber, saved[1].SlipNumber);
                }

                // the outgoing transfer is changed, then deleted
                view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).First(h => (decimal)view.GetRowCellValue(h, "Amount") == 1200m);
                // The focused row was found by its amount of 1200, the outgoing one, before Edit
                // is clicked.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is BankaHavaleForm slip)) return false;
                    Field<SpinEdit>(slip, "amount").Value = 1300m;
                    Click(slip, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
                // MovementType 2 picks out the outgoing movement; its amount should now be 1300
                // rather than 1200.
                Assert.Equal(1300m, db.Scalar($"SELECT [Amount] FROM [Bravatix_BankMovements] WHERE [CompanyId] = {companyId} AND [MovementType] = 2"));

                // The row is looked up again by its new amount once the grid has reloaded, because
                // row handles may change after the reload.
                Pump(() => Enumerable.Range(0, view.RowCount).Any(h => (decimal)view.GetRowCellValue(h, "Amount") == 1300m));
                view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).First(h => (decimal)view.GetRowCellValue(h, "Amount") == 1300m);
                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                // Only the incoming slip of 5000 remains, both in the grid and in this company's
                // rows in the table.
                Pump(() => view.RowCount == 1);
                Assert.Equal(1, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_BankMovements] WHERE [CompanyId] = {companyId}"));
            }
        }

        [Fact]
        public void CashCollectionAndTransferToTheBankChangeBothBalances()
        {
            int companyId = SignIn();
            int bankId = AddBank(companyId, "Garanti", "GRN-01");
            int firmId = AddFirm(companyId, "KS-001", "Kasa Müşterisi");
            var messages = new List<string>();

            // a new cash box with an opening balance, through the cash box list's New button
            int kasaId = 0;
            // The cash box is created through its own list so that its opening balance of 1000
            // goes through the screen's save.
            using (var kasaList = OpenList(new KasaListForm()))
            {
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is KasaProcessForm card)) return false;
                    // The code includes the company id so that it is unique to this test's
                    // company.
                    Get<TextEdit>(card, "txtKasaCode").Text = "K-" + companyId;
                    Click(card, "btnSave");                                   // no name yet: refused
                    Get<TextEdit>(card, "txtKasaName").Text = "Şube Kasası";
                    Get<SpinEdit>(card, "spinOpeningBalance").Value = 1000m;
                    Click(card, "btnSave");
                    // KasaID is read inside the handler, after the save, while the card is still
                    // in scope.
                    kasaId = card.KasaID;
                    return true;
                }, () => Click(kasaList, "btnNew"));
                // messages[0] is the refusal from the save without a name; later messages in the
                // same list come from the successful saves.
                Assert.Equal(LanguageManager.T("Validation.FieldRequired", "Kasa Adı"), messages[0]);
                Assert.NotEqual(0, kasaId);
            }

            // collection of 250 and transfer of 100 to the bank, from the cash slip list's New menu
            using (var slips = OpenList(new KasaFisListForm()))
            {
                // Menu item 0 opens the collection form and item 2 the account transfer form.
                var menu = (ContextMenuStrip)typeof(KasaFisListForm).GetField("_newMovementMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(slips);
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is KasaTahsilatOdemeForm form)) return false;
                    Field<LookupButtonEdit<Firm>>(form, "lookUpFirmCode").SelectedId = firmId;
                    Field<SpinEdit>(form, "spinAmount").Value = 250m;
                    Click(form, "btnSave");
                    return true;
                }, () => menu.Items[0].PerformClick());

                Dialogs(messages, dialog =>
                {
                    if (!(dialog is AccountTransferForm form)) return false;
                    // Opened from this menu, the transfer form is expected to preselect type 0,
                    // whose source is a cash box and target a bank; the bank movement checked
                    // below carries BankSlipType.KasadanBankaya.
                    Assert.Equal(0, Field<ComboBoxEdit>(form, "cmbTransferType").SelectedIndex);
                    Field<LookupButtonEdit<CashBox>>(form, "kasaSourceCode").SelectedId = kasaId;
                    Field<LookupButtonEdit<Bank>>(form, "bankTargetCode").SelectedId = bankId;
                    Field<SpinEdit>(form, "spinAmount").Value = 100m;
                    Click(form, "btnSave");
                    return true;
                }, () => menu.Items[2].PerformClick());

                var view = MainView(slips);
                Pump(() => view.RowCount == 2);
                // The transfer appears in this list as a payment row next to the collection; only
                // the collection carries a firm name, which the Single below relies on.
                var types = Enumerable.Range(0, view.RowCount).Select(h => view.GetRowCellValue(h, "MovementTypeText")).OrderBy(t => t).ToList();
                Assert.Equal(new object[] { "Ödeme", "Tahsilat" }, types);
                Assert.Equal("Kasa Müşterisi", Enumerable.Range(0, view.RowCount).Select(h => view.GetRowCellValue(h, "FirmName")).Single(n => n != null));
            }

            // A fresh list instance is opened so that the balance is read from a reload after both
            // slips were saved.
            using (var kasaList = OpenList(new KasaListForm()))
            {
                var view = MainView(kasaList);
                var kasa = Enumerable.Range(0, view.RowCount).Select(h => (CashBox)view.GetRow(h)).Single(k => k.ID == kasaId);
                // 1000 opening, plus the 250 collection, minus the 100 transfer gives 1150.
                Assert.Equal(1150m, kasa.CurrentBalance);
            }

            // AddBank gives the bank no opening balance, so its movement report is expected to
            // hold the single 100 inflow, with a running balance of 100.
            using (var report = new BankaHareketRaporForm(bankId, "Garanti"))
            {
                report.Show();
                var grid = Field<GridControl>(report, "gridControlMovements");
                var view = (GridView)grid.MainView;
                Pump(() => view.RowCount == 1);
                Assert.Equal(100m, view.GetRowCellValue(0, "Inflow"));
                Assert.Equal(100m, view.GetRowCellValue(0, "RunningBalance"));
            }

            using (var report = new KasaHareketRaporForm(kasaId, "Şube Kasası"))
            {
                report.Show();
                var view = (GridView)Field<GridControl>(report, "gridControlMovements").MainView;
                // The cash report lists the opening balance, the collection and the transfer:
                // 1000, then 1000 + 250 = 1250, then 1250 − 100 = 1150.
                Pump(() => view.RowCount == 3);
                Assert.Equal(new object[] { 1000m, 1250m, 1150m }, Enumerable.Range(0, 3).Select(h => view.GetRowCellValue(h, "RunningBalance")));
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Single also asserts that the transfer produced exactly one movement on this
                // bank.
                var bankIn = ctx.bankMovements.Single(m => m.BankId == bankId);
                Assert.Equal((int)BankSlipType.KasadanBankaya, bankIn.SlipType);
                Assert.Equal(1, bankIn.MovementType);
                Assert.Equal(kasaId, bankIn.KasaId);
                // RelatedMovementId on the bank side links to the cash box movement, which must be
                // an outflow (type 2) of the same 100.
                var cashOut = ctx.cashBoxMovements.Single(m => m.ID == bankIn.RelatedMovementId);
                Assert.Equal(2, cashOut.MovementType);
                Assert.Equal(100m, cashOut.Amount);
            }
        }

        [Fact]
        public void AccountTransferMovesMoneyBetweenTwoBanksAndRefusesTheSameBank()
        {
            int companyId = SignIn();
            int from = AddBank(companyId, "İş Bankası", "ISB-01");
            int to = AddBank(companyId, "Akbank", "AKB-01");
            var messages = new List<string>();
            // The form is built and shown modally inside the action, so the handler runs while
            // ShowDialog is blocking.
            Dialogs(messages, dialog =>
            {
                if (!(dialog is AccountTransferForm form)) return false;
                // Index 2 is the bank-to-bank type, as the BankadanBankaya slip type checked below
                // confirms.
                Field<ComboBoxEdit>(form, "cmbTransferType").SelectedIndex = 2;
                Field<LookupButtonEdit<Bank>>(form, "bankSourceCode").SelectedId = from;
                Field<LookupButtonEdit<Bank>>(form, "bankTargetCode").SelectedId = from;
                Field<SpinEdit>(form, "spinAmount").Value = 750m;
                Click(form, "btnSave");
                // After the refusal for using the same bank on both sides, the dialog must stay
                // open so the second attempt can be made on it.
                Assert.True(form.Visible);
                // The new target is set through the bankTargetName lookup, and the saved rows
                // below show it taking effect.
                Field<LookupButtonEdit<Bank>>(form, "bankTargetName").SelectedId = to;
                Click(form, "btnSave");
                return true;
            }, () =>
            {
                using (var form = new AccountTransferForm())
                {
                    form.ShowDialog();
                }
            });

            Assert.Equal(new[] { LanguageManager.T("Validation.SourceAndDestSame"), LanguageManager.T("BaseProcess.SaveSuccess") }, messages);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var moves = ctx.bankMovements.Where(m => m.CompanyId == companyId).OrderBy(m => m.ID).ToList();
                // Ordered by ID, the source bank's outflow (2) comes first and the target bank's
                // inflow (1) second, each for 750.
                Assert.Equal(new[] { (from, 2), (to, 1) }, moves.Select(m => (m.BankId, m.MovementType)));
                Assert.All(moves, m => Assert.Equal(750m, m.Amount));
                Assert.All(moves, m => Assert.Equal((int)BankSlipType.BankadanBankaya, m.SlipType));
                // Both halves of the transfer share one slip number, and the first row points to
                // the second through RelatedMovementId.
                Assert.Equal(moves[0].SlipNumber, moves[1].SlipNumber);
                Assert.Equal(moves[1].ID, moves[0].RelatedMovementId);
            }
        }

        [Fact]
        public void ExchangeRatesAreFetchedFromTheCentralBankAndEnteredByHand()
        {
            int companyId = SignIn();
            var messages = new List<string>();
            using (var list = OpenList(new ExchangeRateListForm()))
            {
                var view = MainView(list);
                var fetch = Field<SimpleButton>(list, "_btnFetchRates");
                // a working day: for a weekend day the bank's bulletin is Friday's, and the message says so
                var day = DateTime.Today;
                while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday) day = day.AddDays(-1);
                // The filter date is moved back to the nearest weekday, so the fetched bulletin is
                // that day's own and the success message applies.
                Field<DateEdit>(list, "_dateFilter").EditValue = day;
                // The wait happens inside the action, so the handler is still attached when the
                // message box appears after the fetch; once Dialogs has returned, the box would
                // not be answered.
                Dialogs(messages, dialog => false, () =>
                {
                    fetch.PerformClick();
                    Pump(() => messages.Count > 0);
                });
                // Assert.Single also checks that the fetch produced no other message, such as an
                // error, besides the success text with its count of 16.
                Assert.Equal(LanguageManager.T("ExchangeRate.FetchSuccess", 16, "TCMB"), Assert.Single(messages));
                Pump(() => view.RowCount == 16);
                Assert.Equal(16, view.RowCount);

                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    // Fixed definitions of type 3 are the currencies; the map turns a code such as
                    // "USD" into the ID used in the rate rows.
                    var currencies = ctx.fixedDefinitions.Where(f => f.Type == 3).ToDictionary(f => f.Code, f => f.Id);
                    int usd = currencies["USD"], tl = currencies["TRY"];
                    var usdRates = ctx.currencyExchangeRates.Where(r => r.CompanyId == companyId && r.SourceCurrencyId == usd && r.TargetCurrencyId == tl).ToList();
                    Assert.Equal(38.5m, usdRates.Single(r => r.RateCategory == ExchangeRateCategory.ForexBuying).Rate);
                    Assert.Equal(38.5694m, usdRates.Single(r => r.RateCategory == ExchangeRateCategory.ForexSelling).Rate);
                    // Every USD-to-TRY row stored by the fetch is expected to be marked as a
                    // central bank rate, in both the buying and the selling category.
                    Assert.All(usdRates, r => Assert.Equal(ExchangeRateType.CentralBank, r.RateType));
                }

                // by hand: the same currency on both sides is refused, then GBP → CHF is saved, changed and deleted
                messages.Clear();
                // Choosing GBP on both sides is refused first; after the target is changed to CHF
                // in the same dialog, the save succeeds.
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is ExchangeRateProcessForm form)) return false;
                    // IndexOf matches items by their leading code followed by a space, because the
                    // combo items hold more text than the code.
                    Field<ComboBoxEdit>(form, "cmbSourceCurrency").SelectedIndex = IndexOf(Field<ComboBoxEdit>(form, "cmbSourceCurrency"), "GBP");
                    Field<ComboBoxEdit>(form, "cmbTargetCurrency").SelectedIndex = IndexOf(Field<ComboBoxEdit>(form, "cmbTargetCurrency"), "GBP");
                    Field<TextEdit>(form, "txtRate").EditValue = 1.1m;
                    Click(form, "btnSave");
                    Field<ComboBoxEdit>(form, "cmbTargetCurrency").SelectedIndex = IndexOf(Field<ComboBoxEdit>(form, "cmbTargetCurrency"), "CHF");
                    Click(form, "btnSave");
                    return true;
                }, () => Click(list, "btnNew"));
                Assert.Equal(LanguageManager.T("ExchangeRate.SameCurrencyError"), messages[0]);
                // The hand-entered rate adds a seventeenth row next to the 16 fetched ones.
                Pump(() => view.RowCount == 17);
                int handle = Enumerable.Range(0, view.RowCount).Single(h => (string)view.GetRowCellValue(h, "SourceCurrencyName") == "GBP" && (string)view.GetRowCellValue(h, "TargetCurrencyName") == "CHF");
                Assert.Equal(ExchangeRateType.Manual, view.GetRowCellValue(handle, "RateType"));

                view.FocusedRowHandle = handle;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is ExchangeRateProcessForm form)) return false;
                    Field<TextEdit>(form, "txtRate").EditValue = 1.12m;
                    Click(form, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
                // The query relies on RateType 0 matching only the hand-entered row of this
                // company, not the 16 fetched ones.
                Assert.Equal(1.12m, db.Scalar($"SELECT [Rate] FROM [Bravatix_CurrencyExchangeRates] WHERE [CompanyId] = {companyId} AND [RateType] = 0"));

                // The grid is waited on and searched again after the edit, because the earlier
                // handle may no longer point at the GBP→CHF row.
                Pump(() => view.RowCount == 17);
                view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).Single(h => (string)view.GetRowCellValue(h, "SourceCurrencyName") == "GBP" && (string)view.GetRowCellValue(h, "TargetCurrencyName") == "CHF");
                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                Pump(() => view.RowCount == 16);
                Assert.Equal(16, view.RowCount);
            }
        }

        [Fact]
        public void EditingASellingRateByHandChangesThatRateOnly()
        {
            int companyId = SignIn();
            int id;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var currencies = ctx.fixedDefinitions.Where(f => f.Type == 3).ToDictionary(f => f.Code, f => f.Id);
                // The rate is seeded directly as a manual selling rate, so the edit below starts
                // from a known category and ID.
                var rate = new CurrencyExchangeRate { SourceCurrencyId = currencies["GBP"], TargetCurrencyId = currencies["CHF"], Rate = 1.1m, RateDate = DateTime.Today, RateType = ExchangeRateType.Manual, RateCategory = ExchangeRateCategory.ForexSelling, CompanyId = companyId, CreateDate = DateTime.Now };
                ctx.currencyExchangeRates.Add(rate);
                ctx.SaveChanges();
                id = rate.ID;
            }
            var messages = new List<string>();
            using (var list = OpenList(new ExchangeRateListForm()))
            {
                var view = MainView(list);
                // The company is new, so the seeded rate is the only row in the list.
                Pump(() => view.RowCount == 1);
                view.FocusedRowHandle = 0;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is ExchangeRateProcessForm form)) return false;
                    Field<TextEdit>(form, "txtRate").EditValue = 1.12m;
                    Click(form, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
            }
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Single also checks that the edit did not add a second row; the same ID, the new
                // value and the unchanged category show an update in place.
                var rate = ctx.currencyExchangeRates.Single(r => r.CompanyId == companyId);
                Assert.Equal(id, rate.ID);
                Assert.Equal(1.12m, rate.Rate);
                Assert.Equal(ExchangeRateCategory.ForexSelling, rate.RateCategory);
            }
        }

        // ---- helpers ----

        /// <summary>Signs a user in to a company of its own, as the login does.</summary>
        internal int SignIn()
        {
            // Next draws from 100000 up to 999998; the generator is seeded from a new Guid so that
            // instances created close together produce different ids.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            // MainForm's connection string and session are static, so each call replaces whatever
            // an earlier test set.
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Finans Şirketi");
            return companyId;
        }

        /// <summary>
        /// Seeds a firm directly through the context, bypassing the screens; the ID is filled in by
        /// SaveChanges and returned.
        /// </summary>
        internal int AddFirm(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var firm = new Firm { Code = code, Definition = name, Status = true, CompanyId = companyId };
                ctx.firms.Add(firm);
                ctx.SaveChanges();
                return firm.ID;
            }
        }

        /// <summary>
        /// Seeds an active TRY bank with no opening balance, which the bank report test relies on
        /// for its running balance of 100.
        /// </summary>
        internal int AddBank(int companyId, string name, string accountNumber)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var bank = new Bank { BankName = name, AccountNumber = accountNumber, Currency = "TRY", Status = true, CompanyId = companyId };
                ctx.banks.Add(bank);
                ctx.SaveChanges();
                return bank.ID;
            }
        }

        private static int IndexOf(ComboBoxEdit combo, string code)
        {
            // First throws if no item starts with the code and a space, so a missing currency
            // fails the test at this point.
            return Enumerable.Range(0, combo.Properties.Items.Count).First(i => combo.Properties.Items[i].ToString().StartsWith(code + " "));
        }

        /// <summary>Shows a list screen as the menu does and waits until it has loaded and set its columns.</summary>
        private static T OpenList<T>(T form) where T : BaseListForm
        {
            // Show, not ShowDialog, keeps the test running on this thread; the caller disposes the
            // form through its using block.
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            // Loading is complete once the grid has columns and each of them has a caption; the
            // DoEvents that follows handles anything still queued.
            Pump(() => view.Columns.Count > 0 && view.Columns.All(c => c.Caption != null));
            Application.DoEvents();
            return form;
        }

        private static GridView MainView(BaseListForm form)
        {
            // mainGridView is a private field of BaseListForm itself, so every list form's grid is
            // reached the same way.
            return (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static T Get<T>(Control parent, string name) where T : Control
        {
            // The search covers all nested controls; the first match is used, and a wrong type
            // makes the cast throw.
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return (T)found[0];
        }

        private static T Field<T>(object owner, string name)
        {
            // GetField does not return private fields declared on base classes, so each type up
            // the chain is searched in turn.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new InvalidOperationException(name + " not found");
        }

        private static void Click(Control parent, string name)
        {
            // PerformClick runs the click handler synchronously, so a dialog it opens is shown
            // before Click returns.
            Get<SimpleButton>(parent, name).PerformClick();
        }

        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 10 ms for at most 20 seconds and does not fail on timeout; the asserts
            // that follow report the failure.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Runs an action; the program's message boxes it opens are answered OK / Yes and their texts recorded, other
        /// dialogs go to the handler, and one the handler does not take is cancelled.
        /// </summary>
        private static void Dialogs(List<string> messages, Func<Form, bool> handle, Action action)
        {
            // DialogShown fires for every dialog opened while this handler is attached, and the
            // code runs while that dialog is open and modal.
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box.Message);
                    // OK-only boxes get OK and all others get Yes, so delete confirmations are
                    // accepted.
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                if (dialog is XtraMessageBox.MessageBoxForm plain)
                {
                    messages.Add(plain.Message);
                    plain.DialogResult = DialogResult.OK;
                    return;
                }
                // A dialog the handler turns down is cancelled, so no modal dialog is left open to
                // block the action.
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            // The event is static, so the handler is attached for the duration of the action and
            // removed in finally, even when an assert inside the action throws.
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

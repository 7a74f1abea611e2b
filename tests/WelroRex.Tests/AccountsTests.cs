/*
 * Each test signs in under a fresh random company id, seeds firms and slips through the data
 * context or the slip service, then shows a form, presses its buttons and reads its grids through
 * reflection on non-public fields. Dialogs opened by a button are reached through WithDialogs,
 * which hooks the static dialog-shown event for the length of one action, answers message boxes
 * and hands every other form to a per-test handler. Grid refreshes need the message loop, so Pump
 * polls a condition while processing events, and an assertion follows it. Results are checked on
 * screen and again in a fresh SuiteDbContext, with balances read from the account list view.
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
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Data.ViewModels;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// Screen groups "Cari Yönetimi" and "Kasap İşlemleri", opened as the menu opens them, on a database
    /// prepared by the program's start-up code: the current-account list and card, the account slips and their effect
    /// on the firm's balance, the firm's movement and statement reports.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class AccountsTests
    {
        /// <summary>
        /// Shared by every class in the CompanyDatabase collection; xUnit runs a collection's tests
        /// one at a time, which matters because SignIn writes static session state on MainForm.
        /// </summary>
        private readonly CompanyDatabase db;

        public AccountsTests(CompanyDatabase db)
        {
            this.db = db;
            // Set before any form is created, so the texts LanguageManager.T returns in the
            // assertions and the Turkish literals they sit beside are in the same language.
            LanguageManager.Initialize("tr");
        }

        // ---- Cari Hesap Listesi ----

        [Fact]
        public void CariHesapListCreatesChangesAndDeletesAFirm()
        {
            int companyId = SignIn();
            // With a fresh company this seeded firm is the only row the list should show, which
            // the count of 1 below relies on.
            AddFirm(companyId, "CR-001", "Mevcut Ticaret");
            var messages = new List<KasMessageForm>();

            using (var list = OpenList(new CariHesapListForm()))
            {
                var view = MainView(list);
                Assert.Equal(1, view.RowCount);
                Assert.Equal("Mevcut Ticaret", view.GetRowCellDisplayText(0, "Definition"));

                // The handler takes only the firm card and saves it; any other form is cancelled,
                // and message boxes are answered by WithDialogs itself.
                WithDialogs(messages, dialog =>
                {
                    if (!(dialog is CariHesapProcessForm card)) return false;
                    Field<TextEdit>(card, "txtCode").Text = "CR-002";
                    Field<TextEdit>(card, "txtFirmName").Text = "Yeni Gıda Ltd.";
                    Field<TextEdit>(card, "txtGsm").Text = "05321234567";
                    ((SimpleButton)Find(card, "btnSave")).PerformClick();
                    return true;
                }, () => ((SimpleButton)Find(list, "btnNew")).PerformClick());
                // Pump returns quietly after its timeout, so the lookup and assertions below are
                // what fail if the new row never arrives.
                Pump(() => view.RowCount == 2);
                int added = view.LocateByValue("Code", "CR-002");
                Assert.True(added >= 0);
                Assert.Equal("05321234567", view.GetRowCellDisplayText(added, "GSM"));

                // btnEdit opens the focused row, so focus is moved to the added firm before the
                // click.
                view.FocusedRowHandle = added;
                WithDialogs(messages, dialog =>
                {
                    if (!(dialog is CariHesapProcessForm card)) return false;
                    // Confirms the card was loaded from the focused row before its title is
                    // changed.
                    Assert.Equal("Yeni Gıda Ltd.", Field<TextEdit>(card, "txtFirmName").Text);
                    Field<TextEdit>(card, "txtFirmName").Text = "Yeni Gıda A.Ş.";
                    ((SimpleButton)Find(card, "btnSave")).PerformClick();
                    return true;
                }, () => ((SimpleButton)Find(list, "btnEdit")).PerformClick());
                // The row is located again by code each time, because its handle may differ after
                // the list reloads.
                Pump(() => view.GetRowCellDisplayText(view.LocateByValue("Code", "CR-002"), "Definition") == "Yeni Gıda A.Ş.");
                Assert.Equal("Yeni Gıda A.Ş.", view.GetRowCellDisplayText(view.LocateByValue("Code", "CR-002"), "Definition"));

                view.FocusedRowHandle = view.LocateByValue("Code", "CR-002");
                // The handler takes no form, so a confirmation message box is answered Yes and any
                // other dialog is cancelled.
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(list, "btnDelete")).PerformClick());
                Pump(() => view.RowCount == 1);
                Assert.Equal(1, view.RowCount);
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Read without a status filter: the deleted firm must be gone from the table,
                // leaving only the seeded code.
                Assert.Equal(new[] { "CR-001" }, ctx.firms.Where(f => f.CompanyId == companyId).Select(f => f.Code).ToArray());
            }
        }

        [Fact]
        public void FirmCardWithoutATitleShowsTheMessageAndSavesNothing()
        {
            int companyId = SignIn();
            var messages = new List<KasMessageForm>();
            using (var card = new CariHesapProcessForm())
            {
                card.Show();
                // Waits until the form's window exists before its editors are used.
                Pump(() => card.IsHandleCreated);
                Field<TextEdit>(card, "txtCode").Text = "CR-BOS";
                // Only the code is filled; the title stays empty, which is the case under test.
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(card, "btnSave")).PerformClick());
                // Failed validation leaves the card open instead of closing it.
                Assert.True(card.Visible);
            }

            // Assert.Single also proves no success message followed the validation message.
            Assert.Equal(LanguageManager.T("Form.CariHesap.TitleRequired"), Assert.Single(messages).Message);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                Assert.False(ctx.firms.Any(f => f.CompanyId == companyId));
            }
        }

        [Fact]
        public void FirmReportsListTheSlipLinesWithARunningBalance()
        {
            int companyId = SignIn();
            var firm = AddFirm(companyId, "RP-001", "Rapor Ticaret");
            // A debit of 500 and then a credit of 200 leave a net 300 on the debit side for the
            // reports to trace.
            SaveSlip(AccountSlipType.DebitNote, new DateTime(2026, 2, 1), (firm.ID, 500m, 0m));
            SaveSlip(AccountSlipType.CreditNote, new DateTime(2026, 2, 10), (firm.ID, 0m, 200m));

            using (var list = OpenList(new CariHesapListForm()))
            {
                var view = MainView(list);
                view.FocusedRowHandle = view.LocateByValue("Code", "RP-001");
                // The list shows 500 − 200 = 300 with the debit-side marker.
                Assert.Equal("300,00 (B)", view.GetRowCellDisplayText(view.FocusedRowHandle, "BalanceDisplay"));
                // The firm's context menu opens the movement report from its first item and the
                // statement from its second; both show as dialogs and are read in the handler,
                // then closed.
                var menu = Field<ContextMenuStrip>(list, "contextMenuFirm");

                var movements = new List<string>();
                WithDialogs(null, dialog =>
                {
                    if (!(dialog is CariHesapHareketRaporForm report)) return false;
                    var grid = Field<GridView>(report, "gridViewMovements");
                    for (int h = 0; h < grid.RowCount; h++)
                        movements.Add(grid.GetRowCellDisplayText(h, "Debit") + "|" + grid.GetRowCellDisplayText(h, "Credit") + "|" + grid.GetRowCellDisplayText(h, "RunningBalanceDisplay"));
                    report.Close();
                    return true;
                }, () => menu.Items[0].PerformClick());
                // Running balance traced: 500 after the debit note, then 500 − 200 = 300 after the
                // credit note, both still on the debit side.
                Assert.Equal(new[] { N(500) + "|" + N(0) + "|" + N(500) + " (Borç)", N(0) + "|" + N(200) + "|" + N(300) + " (Borç)" }, movements);

                var statement = new List<string>();
                WithDialogs(null, dialog =>
                {
                    if (!(dialog is Forms.Reports.CariEkstreRaporForm report)) return false;
                    var grid = Field<GridView>(report, "_gridView");
                    for (int h = 0; h < grid.RowCount; h++)
                        statement.Add(grid.GetRowCellDisplayText(h, "MovementType") + "|" + grid.GetRowCellDisplayText(h, "BalanceDisplay"));
                    report.Close();
                    return true;
                }, () => menu.Items[1].PerformClick());
                // The statement lists each slip's type text beside the balance after it, the same
                // running figures as the movement report.
                Assert.Equal(new[] { "Borç Dekontu|" + N(500) + " (Borç)", "Alacak Dekontu|" + N(300) + " (Borç)" }, statement);
            }
        }

        [Fact]
        public void APurchaseReturnLowersWhatIsOwedToTheSupplierInTheFirmsMovements()
        {
            int companyId = SignIn();
            var firm = AddFirm(companyId, "RP-002", "İade Tedarikçi");
            // Invoices are written straight to the tables, so only the reports' reading of
            // invoices is exercised.
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // A purchase of 100 and, four days later, a purchase return of 40, each one unit
                // at VAT rate 0.
                foreach (var (no, type, day, price) in new[] { ("AF-1", InvoiceType.Alis, 1, 100m), ("AI-1", InvoiceType.AlisIade, 5, 40m) })
                {
                    var invoice = new Invoice { InvoiceNumber = no, InvoiceDate = new DateTime(2026, 3, day), InvoiceType = type, FirmId = firm.ID, CompanyId = companyId, Status = true, CreateDate = DateTime.Now };
                    ctx.invoices.Add(invoice);
                    // Saved before its detail so invoice.ID holds the generated key the detail
                    // line points to.
                    ctx.SaveChanges();
                    ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = invoice.ID, LineNr = 1, ItemType = 1, Quantity = 1, UnitPrice = price, VatRate = 0 });
                    ctx.SaveChanges();
                }
            }
            using (var report = new CariHesapHareketRaporForm(firm.ID, firm.Definition))
            {
                report.Show();
                var grid = Field<GridView>(report, "gridViewMovements");
                Assert.Equal(2, grid.RowCount);
                // The return is the second row by date and sits on the debit side, against the
                // purchase's 100 on the credit side.
                Assert.Equal(N(40), grid.GetRowCellDisplayText(1, "Debit"));
                // StartsWith checks only the amount: 100 − 40 = 60 remains, whatever side text
                // follows.
                Assert.StartsWith(N(60), grid.GetRowCellDisplayText(1, "RunningBalanceDisplay"));
            }
            using (var report = new Forms.Reports.CariEkstreRaporForm(firm.ID, firm.Definition))
            {
                // Show is wrapped so a message box the statement raises is answered and any other
                // dialog cancelled instead of waiting for a user.
                WithDialogs(null, dialog => false, () => report.Show());
                var grid = Field<GridView>(report, "_gridView");
                Assert.Equal(2, grid.RowCount);
                Assert.StartsWith(N(60), grid.GetRowCellDisplayText(1, "BalanceDisplay"));
            }
        }

        // ---- Cari Hesap Fişleri ----

        [Fact]
        public void DebitNoteWithTwoLinesIsSavedAndRaisesTheFirmsBalances()
        {
            int companyId = SignIn();
            var first = AddFirm(companyId, "DF-001", "Birinci Müşteri");
            var second = AddFirm(companyId, "DF-002", "İkinci Müşteri");
            var messages = new List<KasMessageForm>();

            using (var form = new AccountSlipProcessForm(0, AccountSlipType.DebitNote))
            {
                form.Show();
                Pump(() => form.IsHandleCreated);
                var view = Field<GridView>(form, "gridView");
                // A debit-note form hides the credit column, so only DebitAmount is typed on its
                // lines.
                Assert.False(view.Columns["CreditAmount"].Visible);

                // EnterFirm fills the empty new-item row, turning it into a line; the amount is
                // then typed on the focused row, the line just created.
                EnterFirm(form, "DF-001", null);
                GridInput.Type(view, view.FocusedRowHandle, "DebitAmount", "150");
                EnterFirm(form, null, "DF-002");
                GridInput.Type(view, view.FocusedRowHandle, "DebitAmount", "250");
                // The footer total is compared with the N2 text of 150 + 250 = 400 in the current
                // culture.
                Assert.Equal(400m.ToString("N2"), Field<Label>(form, "lblTotalDebit").Text);

                // Saving runs inside WithDialogs so the result message is recorded; the using
                // block disposes the form afterwards.
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(form, "btnSave")).PerformClick());
            }

            // Only the final message is checked, which must be the save success.
            Assert.Equal(LanguageManager.T("BaseProcess.SaveSuccess"), messages.Last().Message);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Single proves exactly one slip exists for this company; Include loads its lines
                // for the order check.
                var slip = ctx.accountSlips.Include("Lines").Single(s => s.CompanyId == companyId);
                Assert.Equal(AccountSlipType.DebitNote, slip.SlipType);
                Assert.Equal(400m, slip.TotalDebit);
                Assert.Equal(0m, slip.TotalCredit);
                // The first nine characters are CHS-, the four-digit current year and a dash; the
                // counter after them is not checked here.
                Assert.Equal("CHS-" + DateTime.Today.Year + "-", slip.SlipNumber.Substring(0, 9));
                Assert.Equal(new[] { first.ID, second.ID }, slip.Lines.OrderBy(l => l.LineNumber).Select(l => l.FirmId).ToArray());
                // A debit note raises each firm's balance by its own line amount, not by the slip
                // total.
                Assert.Equal(150m, Balance(ctx, first.ID));
                Assert.Equal(250m, Balance(ctx, second.ID));
            }
        }

        [Fact]
        public void LineWhoseCodeIsRetypedToNoFirmShowsTheFirmItIsSavedAgainst()
        {
            int companyId = SignIn();
            var firm = AddFirm(companyId, "RT-001", "Eski Cari");
            var messages = new List<KasMessageForm>();

            using (var form = new AccountSlipProcessForm(0, AccountSlipType.DebitNote))
            {
                form.Show();
                Pump(() => form.IsHandleCreated);
                var view = Field<GridView>(form, "gridView");
                EnterFirm(form, null, "RT-001");
                GridInput.Type(view, view.FocusedRowHandle, "DebitAmount", "150");
                // The first line's code is retyped to a code no firm has, built from the company
                // id.
                GridInput.Type(view, 0, "FirmCode", "YOK-" + companyId);
                // The cell keeps the earlier firm's code, so what the line shows and the firm it
                // is saved against agree.
                Assert.Equal("RT-001", view.GetRowCellValue(0, "FirmCode"));

                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(form, "btnSave")).PerformClick());
            }

            Assert.Equal(LanguageManager.T("BaseProcess.SaveSuccess"), messages.Last().Message);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // The 150 lands on the original firm, matching what the cell showed.
                Assert.Equal(150m, Balance(ctx, firm.ID));
            }
        }

        [Fact]
        public void SlipListShowsChangesAndDeletesASlip()
        {
            int companyId = SignIn();
            var firm = AddFirm(companyId, "SL-001", "Liste Ticaret");
            // A credit note of 80; the returned id is how the slip is found in the list.
            int slipId = SaveSlip(AccountSlipType.CreditNote, DateTime.Today, (firm.ID, 0m, 80m));
            var messages = new List<KasMessageForm>();

            using (var list = OpenList(new AccountSlipListForm()))
            {
                var view = MainView(list);
                int handle = view.LocateByValue("ID", slipId);
                Assert.True(handle >= 0);
                // GetRowCellValue returns the boxed decimal, so it is compared with 80m rather
                // than with display text.
                Assert.Equal(80m, view.GetRowCellValue(handle, "TotalCredit"));

                view.FocusedRowHandle = handle;
                WithDialogs(messages, dialog =>
                {
                    if (!(dialog is AccountSlipProcessForm form)) return false;
                    var lines = Field<GridView>(form, "gridView");
                    Assert.Equal(1, lines.RowCount);
                    Assert.Equal("SL-001", lines.GetRowCellValue(0, "FirmCode"));
                    // Raising the only line's credit from 80 to 120 must replace the firm's
                    // balance, not add to it.
                    GridInput.Type(lines, 0, "CreditAmount", "120");
                    ((SimpleButton)Find(form, "btnSave")).PerformClick();
                    return true;
                }, () => ((SimpleButton)Find(list, "btnEdit")).PerformClick());
                // Equals compares the boxed cell with 120m; the wait ends once the list has
                // reloaded the edited slip.
                Pump(() => Equals(view.GetRowCellValue(view.LocateByValue("ID", slipId), "TotalCredit"), 120m));
                Assert.Equal(120m, view.GetRowCellValue(view.LocateByValue("ID", slipId), "TotalCredit"));
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    // Credit shows as a negative balance: −120, not −80 − 120.
                    Assert.Equal(-120m, Balance(ctx, firm.ID));
                }

                view.FocusedRowHandle = view.LocateByValue("ID", slipId);
                // A confirmation is answered Yes; deleting must also undo the slip's effect, so
                // the balance below returns to 0.
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(list, "btnDelete")).PerformClick());
                Pump(() => view.LocateByValue("ID", slipId) < 0);
                Assert.True(view.LocateByValue("ID", slipId) < 0);
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                Assert.False(ctx.accountSlips.Any(s => s.ID == slipId));
                Assert.Equal(0m, Balance(ctx, firm.ID));
            }
        }

        [Fact]
        public void SlipWithoutLinesShowsTheMessageAndSavesNothing()
        {
            int companyId = SignIn();
            var messages = new List<KasMessageForm>();
            // A new slip (id 0) saved with no line entered.
            using (var form = new AccountSlipProcessForm(0, AccountSlipType.GelirMakbuzu))
            {
                form.Show();
                Pump(() => form.IsHandleCreated);
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(form, "btnSave")).PerformClick());
                Assert.True(form.Visible);
            }

            // Exactly one message, the at-least-one-row text, with no success message after it.
            Assert.Equal(LanguageManager.T("Validation.AtLeastOneRow"), Assert.Single(messages).Message);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                Assert.False(ctx.accountSlips.Any(s => s.CompanyId == companyId));
            }
        }

        [Fact]
        public void TransferSlipMustBalanceAndMovesTheAmountBetweenFirms()
        {
            int companyId = SignIn();
            var from = AddFirm(companyId, "VR-001", "Gönderen");
            var to = AddFirm(companyId, "VR-002", "Alan");
            var messages = new List<KasMessageForm>();

            using (var form = new AccountSlipProcessForm(0, AccountSlipType.Transfer))
            {
                form.Show();
                Pump(() => form.IsHandleCreated);
                var view = Field<GridView>(form, "gridView");
                EnterFirm(form, null, "VR-001");
                GridInput.Type(view, view.FocusedRowHandle, "DebitAmount", "300");
                EnterFirm(form, "YOK-" + companyId, "VR-002");                 // a code of no firm: Enter opens the picker
                // 300 debit against 200 credit leaves the slip unbalanced on purpose.
                GridInput.Type(view, view.FocusedRowHandle, "CreditAmount", "200");

                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(form, "btnSave")).PerformClick());
                Assert.Equal(LanguageManager.T("Validation.DebitCreditMustMatch"), Assert.Single(messages).Message);
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    // The balance rule stops the save before any write, so this company still has
                    // no slip.
                    Assert.False(ctx.accountSlips.Any(s => s.CompanyId == companyId));
                }

                // Row 1 is the second line; setting its credit to 300 balances the slip, and the
                // same form is saved again.
                GridInput.Type(view, 1, "CreditAmount", "300");
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(form, "btnSave")).PerformClick());
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // A transfer moves the amount: +300 on the debit firm, −300 on the credit firm.
                Assert.Equal(300m, Balance(ctx, from.ID));
                Assert.Equal(-300m, Balance(ctx, to.ID));
            }
        }

        [Fact]
        public void SlipNumbersCountUpPerCompanyAndYear()
        {
            int companyId = SignIn();
            var firm = AddFirm(companyId, "NO-001", "Numara Ticaret");
            // Two slips dated in one year and one in the next, saved in that order under a fresh
            // company.
            SaveSlip(AccountSlipType.DebitNote, new DateTime(2026, 5, 1), (firm.ID, 10m, 0m));
            SaveSlip(AccountSlipType.DebitNote, new DateTime(2026, 6, 1), (firm.ID, 10m, 0m));
            SaveSlip(AccountSlipType.DebitNote, new DateTime(2027, 1, 1), (firm.ID, 10m, 0m));

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var numbers = ctx.accountSlips.Where(s => s.CompanyId == companyId).OrderBy(s => s.ID).Select(s => s.SlipNumber).ToArray();
                // Counters run per company and per year of the slip date, six digits wide, so the
                // later year starts again at 000001.
                Assert.Equal(new[] { "CHS-2026-000001", "CHS-2026-000002", "CHS-2027-000001" }, numbers);
            }
        }

        [Fact]
        public void ApprovedSlipCannotBeDeleted()
        {
            int companyId = SignIn();
            var firm = AddFirm(companyId, "AP-001", "Onay Ticaret");
            // approve: true stores the slip already approved, the state that must block deletion.
            int slipId = SaveSlip(AccountSlipType.DebitNote, DateTime.Today, (firm.ID, 40m, 0m), approve: true);
            var messages = new List<KasMessageForm>();

            using (var list = OpenList(new AccountSlipListForm()))
            {
                var view = MainView(list);
                view.FocusedRowHandle = view.LocateByValue("ID", slipId);
                WithDialogs(messages, dialog => false, () => ((SimpleButton)Find(list, "btnDelete")).PerformClick());
            }

            // The last message is taken, since the refusal may come after a confirmation box.
            Assert.Equal(LanguageManager.T("Validation.ApprovedSlipCannotDelete"), messages.Last().Message);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                Assert.True(ctx.accountSlips.Any(s => s.ID == slipId));
                // The refused delete leaves both the slip and its 40 on the firm's balance.
                Assert.Equal(40m, Balance(ctx, firm.ID));
            }
        }

        // ---- helpers ----

        private int SignIn()
        {
            // An id from 100000 to 999998, since Next excludes its upper bound, seeded from a new
            // Guid so separate calls draw different sequences; the rows each test adds are told
            // apart by it.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            // Forms and SaveSlip read the connection string and session from static members of
            // MainForm, so these must be set before either is used.
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Test Şirketi");
            return companyId;
        }

        private Firm AddFirm(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // CompanyId ties the firm to the signed-in company so the list screens show it.
                var firm = new Firm { Code = code, Definition = name, Status = true, CompanyId = companyId };
                ctx.firms.Add(firm);
                ctx.SaveChanges();
                // Returned after SaveChanges so ID carries the key the database generated.
                return firm;
            }
        }

        /// <summary>
        /// Saves one line through the slip service and returns the new slip's id; the company comes
        /// from MainForm.ActiveCompanyId, so SignIn must run first.
        /// </summary>
        private int SaveSlip(AccountSlipType type, DateTime date, (int firmId, decimal debit, decimal credit) line, bool approve = false)
        {
            var service = new Business.Services.AccountSlipService(db.ConnectionString);
            return service.SaveAccountSlip(new AccountSlip { SlipDate = date, SlipType = type },
                new List<Core.Models.AccountSlipLineDto>
                {
                    new Core.Models.AccountSlipLineDto { LineNumber = 1, FirmId = line.firmId, DebitAmount = line.debit, CreditAmount = line.credit }
                }, approve, "tester", MainForm.ActiveCompanyId);
        }

        /// <summary>
        /// Amount text as the grids' N2 format gives it in the current culture, so expectations
        /// follow whatever separators that culture uses.
        /// </summary>
        private static string N(decimal value) => value.ToString("N2");

        /// <summary>
        /// Read from the account list view, the source of the list screen's balance; Single throws
        /// if the firm has no row.
        /// </summary>
        private static decimal Balance(SuiteDbContext ctx, int firmId) =>
            ctx.cariHesapListViews.Single(v => v.ID == firmId).BalanceAmount;

        /// <summary>
        /// A line's firm as the user enters it in the empty row under the lines: a code typed into the Cari Kodu cell and
        /// Enter pressed, or the cell's "..." button clicked; either opens FirmListForSelect, where the firm is picked by
        /// its code, or which is closed (the typed code then finds the firm as the cell is left).
        /// </summary>
        private static void EnterFirm(AccountSlipProcessForm form, string typed, string picked)
        {
            var view = Field<GridView>(form, "gridView");
            // Set by the handler, so the assertion at the end fails if neither Enter nor the
            // button opened the picker.
            bool opened = false;
            WithDialogs(null, dialog =>
            {
                if (!(dialog is FirmListForSelect select)) return false;
                opened = true;
                // With nothing to pick, returning false cancels the picker and the typed code is
                // left for the cell to resolve.
                if (picked == null) return false;
                var list = (GridView)((GridControl)Find(select, "gridControlList")).MainView;
                // The picker fills its rows after it shows, so they are awaited before the code is
                // located.
                Pump(() => list.RowCount > 0);
                list.FocusedRowHandle = list.LocateByValue("Code", picked);
                ((SimpleButton)Find(select, "btnSelect")).PerformClick();
                return true;
            }, () =>
            {
                // NewItemRowHandle is the grid's empty row for a new line; Enter on a typed code
                // or a click on its button opens the picker.
                if (typed != null) GridInput.TypeAndPress(view, GridControl.NewItemRowHandle, "FirmCode", typed, Keys.Enter);
                else GridInput.ClickButton(view, GridControl.NewItemRowHandle, "FirmCode");
            });
            Assert.True(opened, "FirmListForSelect did not open");
        }

        private static T OpenList<T>(T form) where T : BaseListForm
        {
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            // The list is ready once its grid has columns and its window exists; the extra
            // DoEvents runs what those steps queued before rows are read.
            Pump(() => view.Columns.Count > 0 && form.IsHandleCreated);
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// mainGridView is a non-public field declared on BaseListForm, so it is read through that
        /// type rather than the form's own.
        /// </summary>
        private static GridView MainView(BaseListForm form) =>
            (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        private static T Field<T>(object owner, string name)
        {
            // Walks up the base types because GetField on a derived type does not return private
            // fields declared on its base classes.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            // Throws rather than returning a default, so a renamed field fails at once.
            throw new InvalidOperationException(name + " not found");
        }

        private static Control Find(Control parent, string name)
        {
            // Searches nested containers too; when several controls share the name, the first
            // found is used.
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return found[0];
        }

        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 10 ms for up to 20 seconds, processing window messages so forms can load
            // and refresh; it does not throw on timeout and leaves that to the caller's assertion.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // One more pass after the condition holds, so work queued by the last change runs
            // before the caller reads the grid.
            Application.DoEvents();
        }

        /// <summary>Runs an action; message boxes are recorded and answered OK / Yes, other dialogs go to the handler
        /// and one it does not take is cancelled.</summary>
        private static void WithDialogs(List<KasMessageForm> messages, Func<Form, bool> handle, Action action)
        {
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    // The null check lets callers pass no list when messages are not checked.
                    messages?.Add(box);
                    // A box offering only OK is answered OK; any other button set is answered Yes,
                    // which accepts confirmations such as a delete.
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                // Setting DialogResult on a modal form closes it, so an unhandled dialog cannot
                // leave the action waiting.
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            // The event is static, so the handler sees every dialog shown during the action.
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                // Removed in finally so a failing action does not leave it answering dialogs in
                // later tests.
                XtraForm.DialogShown -= handler;
            }
        }
    }
}

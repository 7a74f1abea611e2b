/*
 * Tests the mail and WhatsApp settings dialogs, the company list with its card and picker, and the
 * branch list; each test signs in to a fresh random company and checks both the values on the
 * screens and the rows in the database. The helpers work as in Settings4Tests, except Dialogs:
 * every question box is answered Yes and every XtraMessageBox gets OK, with no choice per message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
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
    /// The Ayarlar screens as the menu opens them, on a database prepared by the program's start-up code:
    /// mail and WhatsApp settings, company cards, the company picker, branches. Each test signs a user in to a company
    /// of its own, drives the screens' controls and buttons, answers their dialogs and reads back the rows.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class SettingsTests
    {
        /// <summary>
        /// Shared fixture of the "CompanyDatabase" collection, giving the connection string and
        /// Scalar reads.
        /// </summary>
        private readonly CompanyDatabase db;

        /// <summary>
        /// Runs before each test, so expected texts from LanguageManager.T are Turkish like the
        /// screens.
        /// </summary>
        public SettingsTests(CompanyDatabase db)
        {
            this.db = db;
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void MailSettingsRefuseAnEmptyServerThenSaveAndReloadTheCompanysRow()
        {
            // A random company with no settings rows yet, so the counts below start from zero.
            int companyId = SignIn();
            var messages = new List<string>();
            Dialogs(messages, dialog =>
            {
                if (!(dialog is MailAyarForm form)) return false;
                // Saving with an empty server must write no row.
                Click(form, "btnSave");
                Assert.Equal(0, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM [Bravatix_MailSettings] WHERE [CompanyId] = " + companyId)));
                Get<TextEdit>(form, "txtSmtp").Text = "smtp.welrorex.test";
                Get<SpinEdit>(form, "spinPort").Value = 587;
                Get<TextEdit>(form, "txtFromMail").Text = "teklif@welrorex.test";
                Get<TextEdit>(form, "txtPassword").Text = "gizli";
                Click(form, "btnSave");
                return true;
            }, () => new MailAyarForm().ShowDialog());
            // The refusal first, then the success.
            Assert.Equal(new[] { LanguageManager.T("Form.MailSetting.SmtpRequired"), LanguageManager.T("BaseProcess.SaveSuccess") }, messages);

            // opened again: the saved row is shown and changed, not added to
            messages.Clear();
            Dialogs(messages, dialog =>
            {
                if (!(dialog is MailAyarForm form)) return false;
                Assert.Equal("smtp.welrorex.test", Get<TextEdit>(form, "txtSmtp").Text);
                Assert.Equal(587m, Get<SpinEdit>(form, "spinPort").Value);
                Get<TextEdit>(form, "txtSmtp").Text = "mail.welrorex.test";
                Click(form, "btnSave");
                return true;
            }, () => new MailAyarForm().ShowDialog());
            // SMTP now holds the changed server, while the sender address saved the first time is
            // kept.
            Assert.Equal(1, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM [Bravatix_MailSettings] WHERE [CompanyId] = " + companyId)));
            Assert.Equal("mail.welrorex.test", db.Scalar("SELECT [SMTP] FROM [Bravatix_MailSettings] WHERE [CompanyId] = " + companyId));
            Assert.Equal("teklif@welrorex.test", db.Scalar("SELECT [FromMail] FROM [Bravatix_MailSettings] WHERE [CompanyId] = " + companyId));
        }

        [Fact]
        public void WhatsAppSettingsRefuseAnInvalidAddressThenSaveTheCompanysRow()
        {
            // The row is looked up by this company's ID.
            int companyId = SignIn();
            var messages = new List<string>();
            Dialogs(messages, dialog =>
            {
                if (!(dialog is WhatsAppAyarForm form)) return false;
                // A text that is not an address is refused before anything is written.
                Get<TextEdit>(form, "txtBaseUrl").Text = "not an address";
                Click(form, "btnSave");
                Get<TextEdit>(form, "txtBaseUrl").Text = "http://127.0.0.1:18080/whatsapp";
                Get<TextEdit>(form, "txtApiToken").Text = "token-1";
                Get<TextEdit>(form, "txtPhoneNumber").Text = "905551112233";
                Click(form, "btnSave");
                return true;
            }, () => new WhatsAppAyarForm().ShowDialog());
            // Refusal first, then one success.
            Assert.Equal(new[] { LanguageManager.T("Form.Offer.WhatsAppUrlInvalid"), LanguageManager.T("BaseProcess.SaveSuccess") }, messages);
            Assert.Equal("token-1", db.Scalar("SELECT [ApiToken] FROM [Bravatix_WhatsAppSettings] WHERE [CompanyId] = " + companyId));
            // The handler touches no enable control, yet the saved row is enabled.
            Assert.Equal(true, db.Scalar("SELECT [IsEnabled] FROM [Bravatix_WhatsAppSettings] WHERE [CompanyId] = " + companyId));
        }

        [Fact]
        public void CompanyCardsCreateChangeAndDeleteACompanyAndThePickerSelectsIt()
        {
            SignIn();
            var messages = new List<string>();
            // A unique company code so that row lookups find only this company.
            string code = "C" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
            using (var list = OpenList(new CompanyListForm()))
            {
                var view = MainView(list);
                // The list already holds companies from other tests, so the later waits compare
                // with this count.
                int before = view.RowCount;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is CompanyProcessForm card)) return false;
                    // The empty card is refused with the name-required message before the code and
                    // name are filled in.
                    Click(card, "btnSave");
                    Get<TextEdit>(card, "txtCode").Text = code;
                    Get<TextEdit>(card, "txtName").Text = "Ayar Şirketi";
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnNew"));
                Assert.Equal(new[] { LanguageManager.T("Form.Company.NameRequired"), LanguageManager.T("BaseProcess.SaveSuccess") }, messages);
                Pump(() => view.RowCount == before + 1);
                // The grid rows are Company objects, so the row is found by its Code.
                int row = Enumerable.Range(0, view.RowCount).Single(i => ((Company)view.GetRow(i)).Code == code);
                var company = (Company)view.GetRow(row);
                // The card set neither currency nor active state; the saved company comes back
                // with TRY and active.
                Assert.Equal("TRY", company.CurrencyCode);
                Assert.True(company.IsActive);

                // the picker lists the active company and hands back its ID and name
                Dialogs(messages, dialog =>
                {
                    // The picker is found in the handler, and its row is chosen by the Code cell
                    // before Select closes it.
                    if (!(dialog is CompanyListForSelect picker)) return false;
                    var grid = Get<DevExpress.XtraGrid.GridControl>(picker, "gridControlList");
                    var pickerView = (GridView)grid.MainView;
                    pickerView.FocusedRowHandle = Enumerable.Range(0, pickerView.RowCount).Single(i => Convert.ToString(pickerView.GetRowCellValue(i, "Code")) == code);
                    Click(picker, "btnSelect");
                    return true;
                }, () =>
                {
                    // The picker is shown modally inside the action, so the handler above runs
                    // while ShowDialog waits.
                    using (var picker = new CompanyListForSelect())
                    {
                        Assert.Equal(DialogResult.OK, picker.ShowDialog());
                        Assert.Equal(company.ID, picker.SelectedCompanyId);
                        // The name handed back is the code and the name joined by " - ".
                        Assert.Equal(code + " - Ayar Şirketi", picker.SelectedCompanyName);
                    }
                });

                // The row index found before the picker is reused for the edit.
                view.FocusedRowHandle = row;
                messages.Clear();
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is CompanyProcessForm card)) return false;
                    Assert.Equal("Ayar Şirketi", Get<TextEdit>(card, "txtName").Text);
                    Get<TextEdit>(card, "txtName").Text = "Ayar Şirketi A.Ş.";
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
                // The edit updated the existing company row.
                Assert.Equal("Ayar Şirketi A.Ş.", db.Scalar("SELECT [Name] FROM [Bravatix_Companies] WHERE [ID] = " + company.ID));

                // Waits for the reload after the edit before focusing the row again by its code.
                Pump(() => view.RowCount == before + 1);
                view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).Single(i => ((Company)view.GetRow(i)).Code == code);
                // The handler takes no dialog, so only the delete confirmation is answered Yes.
                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                Pump(() => view.RowCount == before);
                // The company row is removed from the table entirely.
                Assert.Equal(0, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM [Bravatix_Companies] WHERE [ID] = " + company.ID)));
            }
        }

        [Fact]
        public void BranchListCreatesChangesAndDeletesTheCompanysBranches()
        {
            int companyId = SignIn();
            var messages = new List<string>();
            using (var list = OpenList(new BranchListForm()))
            {
                var view = MainView(list);
                // A fresh company has no branches.
                Assert.Equal(0, view.RowCount);
                foreach (var (code, name) in new[] { ("IST", "İstanbul Şube"), ("ANK", "Ankara Şube") })
                {
                    messages.Clear();
                    Dialogs(messages, dialog =>
                    {
                        // The first save, with no code, is refused; the second, with the code, is
                        // accepted.
                        if (!(dialog is BranchProcessForm card)) return false;
                        Get<TextEdit>(card, "txtName").Text = name;
                        Click(card, "btnSave");
                        Get<TextEdit>(card, "txtCode").Text = code;
                        Click(card, "btnSave");
                        return true;
                    }, () => Click(list, "btnNew"));
                    // Code-required refusal, then success, for each branch.
                    Assert.Equal(new[] { LanguageManager.T("Form.Branch.CodeRequired"), LanguageManager.T("BaseProcess.SaveSuccess") }, messages);
                }
                Pump(() => view.RowCount == 2);
                // The list is ordered by code: ANK before IST, although IST was created first.
                Assert.Equal(new[] { "ANK", "IST" }, Enumerable.Range(0, 2).Select(i => ((Branch)view.GetRow(i)).Code));
                Assert.Equal(2, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM [Bravatix_Branches] WHERE [CompanyId] = " + companyId)));

                // Row 0 is ANK, given that order.
                view.FocusedRowHandle = 0;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is BranchProcessForm card)) return false;
                    Get<CheckEdit>(card, "chkIsActive").Checked = false;
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
                // Clearing the checkbox stored ANK as inactive.
                Assert.Equal(false, db.Scalar("SELECT [IsActive] FROM [Bravatix_Branches] WHERE [CompanyId] = " + companyId + " AND [Code] = 'ANK'"));

                Pump(() => view.RowCount == 2);
                view.FocusedRowHandle = 0;
                // After the reload ANK is again row 0, so it is the branch deleted.
                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                Pump(() => view.RowCount == 1);
                // Only IST is left.
                Assert.Equal("IST", ((Branch)view.GetRow(0)).Code);
            }
        }

        /// <summary>
        /// A random company ID between 100000 and 999998, seeded from a new GUID; no company row is
        /// created.
        /// </summary>
        private int SignIn()
        {
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Ayar Şirketi");
            return companyId;
        }

        /// <summary>Shows a list screen as the menu does and waits until it has loaded and set its columns.</summary>
        private static T OpenList<T>(T form) where T : BaseListForm
        {
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            // Waits until the grid has columns and every caption is set, which shows the list has
            // loaded.
            Pump(() => view.Columns.Count > 0 && view.Columns.All(c => c.Caption != null));
            Application.DoEvents();
            return form;
        }

        private static GridView MainView(BaseListForm form)
        {
            // The private grid field is read from BaseListForm itself.
            return (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static T Get<T>(Control parent, string name) where T : Control
        {
            // Recursive search by name; the first match is returned.
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return (T)found[0];
        }

        private static T Field<T>(object owner, string name)
        {
            // Walks the base types, because private fields of a base class are not returned for
            // the derived type.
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
            // Polls for up to 20 seconds and then returns either way, leaving failure to the
            // assertion that follows.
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
        /// dialogs go to the handler, and one the handler does not take is cancelled.
        /// </summary>
        private static void Dialogs(List<string> messages, Func<Form, bool> handle, Action action)
        {
            // Message boxes are recorded and answered; any other dialog is passed to handle and
            // cancelled if handle returns false.
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box.Message);
                    // Boxes with only an OK button get OK; any other box gets Yes.
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                if (dialog is XtraMessageBox.MessageBoxForm plain)
                {
                    messages.Add(plain.Message);
                    plain.DialogResult = DialogResult.OK;
                    return;
                }
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            // The static event handler is removed in finally even if the action throws.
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

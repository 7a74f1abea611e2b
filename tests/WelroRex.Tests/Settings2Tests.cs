/*
 * Drives settings screens through their own buttons and grids, reaching private controls by
 * reflection, and checks the results in SQL Server. Each test points MainForm at a database and a
 * signed-in session, then wraps the code that opens a modal screen in Dialogs. Dialogs answers and
 * records message boxes and passes every other dialog to the test's callback, which fills fields
 * and clicks buttons. Pump keeps the UI message loop running while work finishes. Exec and Row
 * talk to the database directly, to change data behind the screen and to check the result.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// The rest of the Ayarlar screens as the menu opens them, on databases prepared by the program's
    /// start-up code: database backup and restore, numbering, users, approvals, audit trail, notifications, tax rules.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class Settings2Tests
    {
        /// <summary>
        /// Shared fixture for the collection; its connection string is used by the tests that do
        /// not create their own database.
        /// </summary>
        private readonly CompanyDatabase db;

        public Settings2Tests(CompanyDatabase db)
        {
            this.db = db;
            // The expected texts are built with LanguageManager.T, so they come out in the same
            // language the screens use.
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void BackupRestoredBringsBackTheRowsOfTheTimeOfTheBackup()
        {
            // a database of its own: the restore replaces it
            string cs = TestServer.ConnectionString(TestServer.CreateDatabase("WelroRexB_"));
            // The new database gets the program's tables before the screen uses it.
            CompanySchema.EnsureAll(cs);
            MainForm.ConnectionString = cs;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", 1, "Yedek Şirketi");
            // A fresh folder per run, so the grid starts empty and the test ends with exactly one
            // .bak file in it.
            string folder = Path.Combine(Path.GetTempPath(), "welrorex-backup-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            // This row is the state the backup should capture.
            Exec(cs, "INSERT INTO [Bravatix_MailSettings] ([SMTP], [FromMail]) VALUES (N'yedek.oncesi', N'a@b.test')");

            var messages = new List<string>();
            Dialogs(messages, dialog =>
            {
                if (!(dialog is WelroRex.Forms.Settings.DatabaseBackupForm form)) return false;
                Field<TextEdit>(form, "txtBackupPath").Text = folder;
                Field<SimpleButton>(form, "btnRefresh").PerformClick();
                var view = Field<GridView>(form, "gridViewBackups");
                // No backup file exists in the new folder yet.
                Assert.Equal(0, view.RowCount);

                // nothing chosen to restore: the program's warning, nothing happens
                Field<SimpleButton>(form, "btnRestore").PerformClick();

                Field<SimpleButton>(form, "btnBackup").PerformClick();
                // Message 1 is the warning from the click with nothing selected. Message 2 is the
                // backup result.
                Pump(() => messages.Count == 2);
                Assert.Equal(1, view.RowCount);

                // These changes come after the backup, so the restore should undo both.
                Exec(cs, "INSERT INTO [Bravatix_MailSettings] ([SMTP], [FromMail]) VALUES (N'yedek.sonrasi', N'c@d.test')");
                Exec(cs, "UPDATE [Bravatix_MailSettings] SET [Port] = 25 WHERE [SMTP] = N'yedek.oncesi'");
                // Row 0 is the only backup listed, the one just made.
                view.FocusedRowHandle = 0;
                Field<SimpleButton>(form, "btnRestore").PerformClick();
                // The restore adds three messages, bringing the count to five. Messages 2 and 3
                // are recorded but not checked; the last one must be the success text.
                Pump(() => messages.Count == 5);
                form.Close();
                return true;
            }, () => new WelroRex.Forms.Settings.DatabaseBackupForm().ShowDialog());

            string file = Directory.GetFiles(folder, "*.bak").Single();
            Assert.Equal(LanguageManager.T("Backup.SelectBackupFirst"), messages[0]);
            // The success text has a placeholder filled at run time, so only the part before the
            // first '{' is compared.
            Assert.StartsWith(LanguageManager.T("Backup.BackupSuccess").Split('{')[0], messages[1]);
            Assert.Equal(LanguageManager.T("Backup.RestoreSuccess"), messages[4]);
            // Pooled connections opened before the restore are dropped, so the check below opens a
            // new one.
            SqlConnection.ClearAllPools();
            // Only the pre-backup row remains. Its Port is the value it held before the update to
            // 25.
            Assert.Equal(new object[] { "yedek.oncesi", 110 }, Row(cs, "SELECT [SMTP], [Port] FROM [Bravatix_MailSettings]"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void NumberingRulesChangedOnTheScreenGiveTheNextDocumentNumber()
        {
            SignIn();
            // A key unique to this run, so its sequence starts at StartNumber.
            string key = "SAYAC_" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
            var numberator = new WelroRex.Core.Numbering.SqlServerDocumentNumberator();
            // Each call takes the next number for the key. With the fixed date of 5 March 2026 and
            // yearly reset, every call falls in the same period.
            Func<string> next = () => numberator.GetNext(MainForm.ConnectionString, new WelroRex.Core.Numbering.DocumentNumberRequest
            {
                DocumentKey = key,
                CompanyId = MainForm.ActiveCompanyId,
                ScopeKey = "GLOBAL",
                DocumentDate = new DateTime(2026, 3, 5),
                ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly,
                DefaultTemplate = "SF-{YYYY}-{SEQ:5}",
                StartNumber = 1,
                Step = 1
            }).Number;
            // The first call must happen before the screen opens, because the screen is expected
            // to list a rule for this key with the default template.
            Assert.Equal("SF-2026-00001", next());

            var messages = new List<string>();
            Dialogs(messages, dialog =>
            {
                if (!(dialog is NumaratorAyarForm form)) return false;
                var view = Field<GridView>(form, "_view");
                // Finds the grid row of this key again each time, since its position is not fixed.
                Func<int> row = () => Enumerable.Range(0, view.RowCount).Single(i => Convert.ToString(view.GetRowCellValue(i, "DocumentKey")) == key);
                Assert.Equal("SF-{YYYY}-{SEQ:5}", view.GetRowCellValue(row(), "Template"));

                // an empty template: the program's message, the rule stays as it was
                view.SetRowCellValue(row(), "Template", "");
                // The save is rejected with one message, and the refresh reloads the stored rule.
                Field<SimpleButton>(form, "_btnSave").PerformClick();
                Field<SimpleButton>(form, "_btnRefresh").PerformClick();

                // With this template and step 10, the sequence goes from 1 to 11. The date gives
                // YY 26 and MM 03, and SEQ:4 pads to four digits, giving SF2603-0011.
                view.SetRowCellValue(row(), "Template", "SF{YY}{MM}-{SEQ:4}");
                view.SetRowCellValue(row(), "Step", 10);
                Field<SimpleButton>(form, "_btnSave").PerformClick();
                form.Close();
                return true;
            }, () => new NumaratorAyarForm().ShowDialog());
            // Exactly two messages: the rejected save and the successful one.
            Assert.Equal(2, messages.Count);
            Assert.StartsWith(LanguageManager.T("Form.Settings.SaveError"), messages[0]);
            Assert.Contains(LanguageManager.T("Validation.TemplateRequired"), messages[0]);
            Assert.Equal(LanguageManager.T("Common.Saved"), messages[1]);

            // the next document number follows the changed rule: its template and its step
            Assert.Equal("SF2603-0011", next());
            // Step 10 again: 11 becomes 21.
            Assert.Equal("SF2603-0021", next());
        }

        [Fact]
        public void AuditTrailListsTheUsersInsertAndChangeOfACompanyCard()
        {
            // A login unique to this run, so filtering the audit trail on it finds only this
            // test's two actions.
            string login = "denetci" + Guid.NewGuid().ToString("N").Substring(0, 6);
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession(login, "Denetim Kullanıcısı", 1, "Ayar Şirketi");
            string code = "D" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
            var messages = new List<string>();
            using (var list = OpenList(new CompanyListForm()))
            {
                var view = MainView(list);
                int before = view.RowCount;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is CompanyProcessForm card)) return false;
                    Get<TextEdit>(card, "txtCode").Text = code;
                    Get<TextEdit>(card, "txtName").Text = "Denetim Şirketi";
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnNew"));
                // The list gains the saved company, which must appear before it can be focused for
                // the edit.
                Pump(() => view.RowCount == before + 1);
                view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).Single(i => ((WelroRex.Core.Entities.Company)view.GetRow(i)).Code == code);
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is CompanyProcessForm card)) return false;
                    Get<TextEdit>(card, "txtName").Text = "Denetim Şirketi A.Ş.";
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
            }
            // The company's ID, which both audit rows must carry as RecordId.
            int id = Convert.ToInt32(db.Scalar("SELECT [ID] FROM [Bravatix_Companies] WHERE [Code] = '" + code + "'"));

            // Yönetim > İşlem Geçmişi, filtered on the user
            using (var audit = OpenList(new WelroRex.Forms.Security.AuditLogListForm()))
            {
                var view = MainView(audit);
                Field<TextEdit>(audit, "txtUser").Text = login;
                Field<SimpleButton>(audit, "btnFilter").PerformClick();
                // Pump does not fail on timeout, so the next line asserts the count.
                Pump(() => view.RowCount == 2);
                Assert.Equal(2, view.RowCount);
                var rows = Enumerable.Range(0, 2).Select(i => (WelroRex.Core.Entities.AuditLog)view.GetRow(i)).ToList();
                // Newest first: the edit is listed above the insert.
                Assert.Equal(new[] { "Update", "Insert" }, rows.Select(r => r.Action));
                Assert.All(rows, r => Assert.Equal(id, r.RecordId));
                Assert.All(rows, r => Assert.Equal(login, r.UserLogin));
                Assert.Contains("Name", rows[0].ChangedColumns);
                Assert.Contains("Denetim Şirketi A.Ş.", rows[0].NewValues);
            }
        }

        /// <summary>
        /// Runs a statement on a new connection, outside the screens under test.
        /// </summary>
        internal static void Exec(string cs, string sql)
        {
            using (var conn = new SqlConnection(cs))
            using (var cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The only row a query gives, as its values.</summary>
        internal static object[] Row(string cs, string sql)
        {
            using (var conn = new SqlConnection(cs))
            using (var cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    // Exactly one row is required: the first Read must succeed and a second must
                    // find nothing.
                    Assert.True(reader.Read());
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    Assert.False(reader.Read());
                    return values;
                }
            }
        }

        private int SignIn()
        {
            // A random company ID from 100000 to 999998, drawn fresh on each call.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Ayar Şirketi");
            return companyId;
        }

        /// <summary>Shows a list screen as the menu does and waits until it has loaded and set its columns.</summary>
        private static T OpenList<T>(T form) where T : BaseListForm
        {
            // Shown modeless, as the menu does, so the test keeps control while the form loads.
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            // Waits until the grid has columns and each column has a caption. The extra DoEvents
            // lets pending messages finish after that.
            Pump(() => view.Columns.Count > 0 && view.Columns.All(c => c.Caption != null));
            Application.DoEvents();
            return form;
        }

        private static GridView MainView(BaseListForm form)
        {
            // The grid view is a private field of BaseListForm, so it is read by reflection.
            return (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static T Get<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls and takes the first match by name.
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return (T)found[0];
        }

        private static T Field<T>(object owner, string name)
        {
            // Walks up the base types, because GetField does not return private fields declared on
            // a base class.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            // Reached when no type in the chain declares the field.
            throw new InvalidOperationException(name + " not found");
        }

        private static void Click(Control parent, string name)
        {
            Get<SimpleButton>(parent, name).PerformClick();
        }

        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Keeps the message loop running, for 30 seconds at most, until the condition holds.
            // It returns on timeout without failing.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // One more pass, so work queued right after the condition is met runs before the
            // caller goes on.
            Application.DoEvents();
        }

        /// <summary>
        /// Runs an action; the program's message boxes it opens are answered OK / Yes and their texts recorded, other
        /// dialogs go to the handler, and one the handler does not take is cancelled.
        /// </summary>
        private static void Dialogs(List<string> messages, Func<Form, bool> handle, Action action)
        {
            // Runs each time a dialog is shown, including dialogs opened from the handler's own
            // clicks, since the subscription lasts until the action returns.
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box.Message);
                    // OK for OK-only boxes; every other button set is answered Yes, so
                    // confirmations are accepted.
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                if (dialog is XtraMessageBox.MessageBoxForm plain)
                {
                    messages.Add(plain.Message);
                    plain.DialogResult = DialogResult.OK;
                    return;
                }
                // A dialog the callback does not recognise is cancelled, so an unexpected window
                // cannot block ShowDialog.
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            // DialogShown is static, so the handler applies to every XtraForm dialog shown while
            // the action runs.
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                // Removed even when the action throws, so later tests do not get this handler.
                XtraForm.DialogShown -= handler;
            }
        }
    }
}

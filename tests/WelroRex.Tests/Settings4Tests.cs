using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Forms.Base;
using WelroRex.Forms.Notification;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// Ayarlar (issue 20), the notification and tax screens as the menu opens them, on a database prepared by the
    /// program's start-up code: Bildirim Kuralları, the timer-driven notification service with its toast and the
    /// Bildirim Merkezi, Vergi Yönetimi with its rule dialog and the EU tax service.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class Settings4Tests
    {
        private readonly CompanyDatabase db;

        public Settings4Tests(CompanyDatabase db)
        {
            this.db = db;
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void NotificationRulesRefuseAnEmptyNameThenAreCreatedChangedAndDeleted()
        {
            SignIn("tester");
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            var messages = new List<string>();
            using (var list = OpenList(new NotificationRuleListForm()))
            {
                var view = MainView(list);
                Func<string, int> row = name => Enumerable.Range(0, view.RowCount).Single(i => Convert.ToString(view.GetRowCellValue(i, "RuleName")) == name);
                foreach (var (name, type, threshold) in new[] { ("Bakiye " + tag, 2, 250000m), ("Stok " + tag, 0, 0m) })
                {
                    messages.Clear();
                    Dialogs(messages, _ => DialogResult.Yes, dialog =>
                    {
                        if (!(dialog is NotificationRuleProcessForm card)) return false;
                        Field<ComboBoxEdit>(card, "cmbNotificationType").SelectedIndex = type;
                        Click(card, "btnSave");
                        Field<TextEdit>(card, "txtRuleName").Text = name;
                        Field<SpinEdit>(card, "spThresholdValue").EditValue = threshold;
                        Click(card, "btnSave");
                        return true;
                    }, () => Click(list, "btnNew"));
                    Assert.Equal(new[] { LanguageManager.T("Notification.RuleNameRequired"), LanguageManager.T("BaseProcess.SaveSuccess") }, messages);
                }
                Pump(() => Enumerable.Range(0, view.RowCount).Count(i => Convert.ToString(view.GetRowCellValue(i, "RuleName")).EndsWith(tag)) == 2);
                Assert.Equal(LanguageManager.T("Notification.TypeAccountBalance"), view.GetRowCellDisplayText(row("Bakiye " + tag), "NotificationType"));
                Assert.Equal(LanguageManager.T("Notification.TypeStockMin"), view.GetRowCellDisplayText(row("Stok " + tag), "NotificationType"));
                Assert.Equal(250000m, db.Scalar("SELECT [ThresholdValue] FROM [Bravatix_NotificationRules] WHERE [RuleName] = N'Bakiye " + tag + "'"));
                Assert.Equal(2, Convert.ToInt32(db.Scalar("SELECT [NotificationType] FROM [Bravatix_NotificationRules] WHERE [RuleName] = N'Bakiye " + tag + "'")));

                // changed: the card shows the saved rule; a new threshold, switched off
                view.FocusedRowHandle = row("Bakiye " + tag);
                Dialogs(messages, _ => DialogResult.Yes, dialog =>
                {
                    if (!(dialog is NotificationRuleProcessForm card)) return false;
                    Assert.Equal("Bakiye " + tag, Field<TextEdit>(card, "txtRuleName").Text);
                    Assert.Equal(2, Field<ComboBoxEdit>(card, "cmbNotificationType").SelectedIndex);
                    Field<SpinEdit>(card, "spThresholdValue").EditValue = 500000m;
                    Field<ToggleSwitch>(card, "toggleActive").IsOn = false;
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
                Assert.Equal(new object[] { 500000m, false }, Row(db.ConnectionString, "SELECT [ThresholdValue], [IsActive] FROM [Bravatix_NotificationRules] WHERE [RuleName] = N'Bakiye " + tag + "'"));

                // deleted: marked deleted, gone from the list
                Pump(() => Enumerable.Range(0, view.RowCount).Any(i => Convert.ToString(view.GetRowCellValue(i, "RuleName")) == "Stok " + tag));
                view.FocusedRowHandle = row("Stok " + tag);
                Dialogs(messages, _ => DialogResult.Yes, dialog => false, () => Click(list, "btnDelete"));
                Pump(() => Enumerable.Range(0, view.RowCount).Count(i => Convert.ToString(view.GetRowCellValue(i, "RuleName")).EndsWith(tag)) == 1);
                Assert.Equal(1, Enumerable.Range(0, view.RowCount).Count(i => Convert.ToString(view.GetRowCellValue(i, "RuleName")).EndsWith(tag)));
                Assert.Equal(true, db.Scalar("SELECT [IsDeleted] FROM [Bravatix_NotificationRules] WHERE [RuleName] = N'Stok " + tag + "'"));
            }
        }

        private int SignIn(string login)
        {
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession(login, "Test Kullanıcısı", companyId, "Ayar Şirketi");
            return companyId;
        }

        private static void Exec(string cs, string sql)
        {
            using (var conn = new SqlConnection(cs))
            using (var cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The only row a query gives, as its values.</summary>
        private static object[] Row(string cs, string sql)
        {
            using (var conn = new SqlConnection(cs))
            using (var cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    Assert.False(reader.Read());
                    return values;
                }
            }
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
        /// Runs an action; the program's message boxes it opens are recorded and answered (questions as answer says,
        /// others OK), other dialogs go to the handler, and one the handler does not take is cancelled.
        /// </summary>
        private static void Dialogs(List<string> messages, Func<string, DialogResult> answer, Func<Form, bool> handle, Action action)
        {
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box.Message);
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : answer(box.Message));
                    return;
                }
                if (dialog is XtraMessageBox.MessageBoxForm plain)
                {
                    messages.Add(plain.Message);
                    bool question = plain.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<Button>()).Any(b => b.DialogResult == DialogResult.Yes);
                    plain.DialogResult = question ? answer(plain.Message) : DialogResult.OK;
                    return;
                }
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
    }
}

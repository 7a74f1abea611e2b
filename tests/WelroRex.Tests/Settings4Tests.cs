/*
 * Drives the notification-rule list, the notification service with its toast and centre, and the
 * tax management screen through their own controls, then checks what the screens show and the rows
 * they wrote. Each test first puts the connection string and session into MainForm's statics,
 * through SignIn or directly, because the screens are opened with no connection or user passed in
 * and the service is built from those statics. Actions that open dialogs run inside Dialogs. It
 * hooks XtraForm.DialogShown, records and answers message boxes, and hands other modal forms to a
 * callback that fills them in while they are shown. Pump runs the message loop until a condition
 * holds, so reloads and timer work finish before assertions. Field and MainView reach private
 * members by reflection.
 */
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
    /// Ayarlar, the notification and tax screens as the menu opens them, on a database prepared by the
    /// program's start-up code: Bildirim Kuralları, the timer-driven notification service with its toast and the
    /// Bildirim Merkezi, Vergi Yönetimi with its rule dialog and the EU tax service.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class Settings4Tests
    {
        /// <summary>
        /// Shared fixture of the "CompanyDatabase" collection; it gives the connection string and
        /// Scalar reads, and xUnit runs tests in one collection one after another.
        /// </summary>
        private readonly CompanyDatabase db;

        /// <summary>
        /// xUnit builds a new instance for each test, so the language is set before every test and
        /// the expected texts built with LanguageManager.T match the screens' texts.
        /// </summary>
        public Settings4Tests(CompanyDatabase db)
        {
            this.db = db;
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void NotificationRulesRefuseAnEmptyNameThenAreCreatedChangedAndDeleted()
        {
            SignIn("tester");
            // Six hex characters of a new GUID make the rule names unique among rows left in the
            // shared database by other runs, so lookups by name find only this test's rows.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            var messages = new List<string>();
            using (var list = OpenList(new NotificationRuleListForm()))
            {
                var view = MainView(list);
                // Single throws when the name is missing or repeated, so each lookup also asserts
                // that exactly one row has that name.
                Func<string, int> row = name => Enumerable.Range(0, view.RowCount).Single(i => Convert.ToString(view.GetRowCellValue(i, "RuleName")) == name);
                // Each tuple is the rule name, the index chosen in the type combo and the
                // threshold; the assertions below show index 2 displayed as the account-balance
                // type and index 0 as the minimum-stock type.
                foreach (var (name, type, threshold) in new[] { ("Bakiye " + tag, 2, 250000m), ("Stok " + tag, 0, 0m) })
                {
                    messages.Clear();
                    // The card is saved once with an empty name, which must produce the
                    // required-name message, then filled and saved again; the type is set before
                    // the first save, so it survives the refusal.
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
                    // Exactly two message boxes per card, the refusal and the success, and in that
                    // order; any further box, such as a question, would fail this.
                    Assert.Equal(new[] { LanguageManager.T("Notification.RuleNameRequired"), LanguageManager.T("BaseProcess.SaveSuccess") }, messages);
                }
                // The list reloads after the card closes, so the test waits until both tagged rows
                // are present before reading them.
                Pump(() => Enumerable.Range(0, view.RowCount).Count(i => Convert.ToString(view.GetRowCellValue(i, "RuleName")).EndsWith(tag)) == 2);
                Assert.Equal(LanguageManager.T("Notification.TypeAccountBalance"), view.GetRowCellDisplayText(row("Bakiye " + tag), "NotificationType"));
                Assert.Equal(LanguageManager.T("Notification.TypeStockMin"), view.GetRowCellDisplayText(row("Stok " + tag), "NotificationType"));
                // Compared with a boxed decimal, so the stored threshold must come back as a
                // decimal of exactly 250000.
                Assert.Equal(250000m, db.Scalar("SELECT [ThresholdValue] FROM [Bravatix_NotificationRules] WHERE [RuleName] = N'Bakiye " + tag + "'"));
                // The combo index 2 picked on the card is the stored NotificationType value 2.
                Assert.Equal(2, Convert.ToInt32(db.Scalar("SELECT [NotificationType] FROM [Bravatix_NotificationRules] WHERE [RuleName] = N'Bakiye " + tag + "'")));

                // changed: the card shows the saved rule; a new threshold, switched off
                view.FocusedRowHandle = row("Bakiye " + tag);
                // Edit opens the card for the focused row; the handler first checks that the card
                // loaded the saved name and type before changing the threshold and switching the
                // rule off.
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
                // Row fails unless the name matches exactly one row; the switched-off toggle must
                // read back as a boolean false.
                Assert.Equal(new object[] { 500000m, false }, Row(db.ConnectionString, "SELECT [ThresholdValue], [IsActive] FROM [Bravatix_NotificationRules] WHERE [RuleName] = N'Bakiye " + tag + "'"));

                // deleted: marked deleted, gone from the list
                Pump(() => Enumerable.Range(0, view.RowCount).Any(i => Convert.ToString(view.GetRowCellValue(i, "RuleName")) == "Stok " + tag));
                // The focus is set only after the preceding wait has seen the Stok row again,
                // because the edit's reload rebuilds the grid rows.
                view.FocusedRowHandle = row("Stok " + tag);
                // The handler takes no dialog, so only the delete confirmation, a message box, is
                // answered Yes; any other dialog would be cancelled.
                Dialogs(messages, _ => DialogResult.Yes, dialog => false, () => Click(list, "btnDelete"));
                // Waits for the reload after the delete; one tagged row (the Bakiye rule) must be
                // left.
                Pump(() => Enumerable.Range(0, view.RowCount).Count(i => Convert.ToString(view.GetRowCellValue(i, "RuleName")).EndsWith(tag)) == 1);
                Assert.Equal(1, Enumerable.Range(0, view.RowCount).Count(i => Convert.ToString(view.GetRowCellValue(i, "RuleName")).EndsWith(tag)));
                // The deleted rule stays in the table with IsDeleted set, although the list no
                // longer shows it.
                Assert.Equal(true, db.Scalar("SELECT [IsDeleted] FROM [Bravatix_NotificationRules] WHERE [RuleName] = N'Stok " + tag + "'"));
            }
        }

        [Fact]
        public void NotificationServiceWarnsOfAFirmOverTheBalanceLimitWithAToastAndTheCenterMarksItRead()
        {
            // A unique login, because the rule below targets a single user login and the
            // notifications are read back per UserLogin.
            string login = "bildirim" + Guid.NewGuid().ToString("N").Substring(0, 6);
            int companyId = SignIn(login);
            // "bildirim" is eight characters, so Substring(8) leaves the six hex characters that
            // tag the firm and rule names.
            string tag = login.Substring(8);
            // 950000000 is above the rule's 900000000 threshold and 100000000 is below it, so only
            // the first firm should be reported.
            int over = Firm(companyId, "Yüksek Bakiyeli " + tag, 950000000m);
            int under = Firm(companyId, "Düşük Bakiyeli " + tag, 100000000m);
            // Inserted directly: type 2 (shown as the account-balance type by the first test),
            // active, aimed at this login and not deleted.
            Exec(db.ConnectionString, "INSERT INTO [Bravatix_NotificationRules] ([RuleName], [NotificationType], [ThresholdValue], [IsActive], [TargetUserLogin], [IsDeleted]) " +
                "VALUES (N'Bakiye sınırı " + tag + "', 2, 900000000, 1, N'" + login + "', 0)");
            // The rule's ID ties the notifications it produced to this test.
            int ruleId = Convert.ToInt32(db.Scalar("SELECT [ID] FROM [Bravatix_NotificationRules] WHERE [RuleName] = N'Bakiye sınırı " + tag + "'"));

            // the service as MainForm starts it: unread count to the menu, a toast that opens the notification centre
            var unread = new List<int>();
            var toasts = new List<NotificationToastForm>();
            var messages = new List<string>();
            // The service is built from the statics SignIn set; the owner form and the service are
            // both disposed when the block ends.
            using (var owner = new Form())
            using (var service = new NotificationService(owner, MainForm.ConnectionString, MainForm.ActiveUserLogin, MainForm.ActiveCompanyId))
            {
                // Every count the service raises is kept; the last entry is the current unread
                // count.
                service.UnreadCountChanged += count => unread.Add(count);
                // The toast's click opens the centre modally, and the centre's
                // NotificationsChanged makes the service recount, so marking read in the centre
                // reaches the unread list.
                service.ToastRequested += (title, message, severity) =>
                {
                    var toast = new NotificationToastForm(title, message, severity);
                    toast.ToastClicked += () =>
                    {
                        var center = new NotificationCenterForm();
                        center.NotificationsChanged += () => service.RefreshUnreadCount();
                        center.ShowDialog();
                    };
                    toast.Show();
                    toasts.Add(toast);
                };
                // The check and the toast do not complete within the call, so Pump waits up to 20
                // seconds for the toast.
                service.TriggerCheck();
                Pump(() => toasts.Count == 1);
                // One toast only: the firm below the threshold produced none.
                Assert.Single(toasts);
                Assert.Equal(LanguageManager.T("Notification.AccountBalanceTitle"), toasts[0].Title);
                // The expected text formats the firm name and the balance with "N2" in the current
                // culture, the same way the message must be built.
                Assert.Equal(string.Format(LanguageManager.T("Notification.AccountBalanceMessage"), "Yüksek Bakiyeli " + tag, 950000000m.ToString("N2")), toasts[0].Message);
                Assert.Equal(NotificationSeverity.Warning, toasts[0].Severity);
                // The toast's title label, found by name, shows the same text as its Title
                // property.
                Assert.Equal(toasts[0].Title, Get<LabelControl>(toasts[0], "lblTitle").Text);
                Assert.True(toasts[0].Visible);
                Assert.Equal(1, unread.Last());
                // The notification points at the firm over the limit in Bravatix_Firms and is
                // still unread.
                Assert.Equal(new object[] { over, "Bravatix_Firms", false }, Row(db.ConnectionString,
                    "SELECT [RelatedRecordId], [RelatedTable], [IsRead] FROM [Bravatix_Notifications] WHERE [NotificationRuleId] = " + ruleId));

                // checked again within 24 hours: no second notification for the same firm, no toast
                service.TriggerCheck();
                // Nothing is expected to happen, so there is no condition to wait for; the loop
                // simply runs for three seconds to let any second toast appear.
                var watch = Stopwatch.StartNew();
                Pump(() => watch.Elapsed > TimeSpan.FromSeconds(3));
                Assert.Single(toasts);
                // Still a single notification for the rule after the second check.
                Assert.Equal(1, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM [Bravatix_Notifications] WHERE [NotificationRuleId] = " + ruleId)));
                // The firm below the limit has no notification for this user.
                Assert.Equal(0, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM [Bravatix_Notifications] WHERE [RelatedRecordId] = " + under + " AND [UserLogin] = '" + login + "'")));

                // the toast clicked opens the centre: the unread notification, all marked read
                Dialogs(messages, _ => DialogResult.Yes, dialog =>
                {
                    // Only the notification centre is handled here; any other dialog is cancelled.
                    if (!(dialog is NotificationCenterForm center)) return false;
                    var view = Field<GridView>(center, "_gridView");
                    // The three buttons must lie left to right, without overlapping each other,
                    // and end inside the centre's client area.
                    var buttons = new[] { "_btnMarkAllRead", "_btnDeleteAll", "_btnRefresh" }.Select(b => Field<SimpleButton>(center, b).Bounds).ToList();
                    Assert.True(buttons[0].Right < buttons[1].Left && buttons[1].Right < buttons[2].Left && buttons[2].Right < center.ClientSize.Width);
                    Assert.Equal(1, view.RowCount);
                    Assert.Equal(toasts[0].Message, view.GetRowCellValue(0, "Message"));
                    Assert.Equal(LanguageManager.T("Notification.TypeAccountBalance"), view.GetRowCellValue(0, "TypeName"));
                    // The count label is formatted with unread and total: 1 of 1 before marking, 0
                    // of 1 after.
                    Assert.Equal(string.Format(LanguageManager.T("Notification.UnreadCount"), 1, 1), Field<LabelControl>(center, "_lblCount").Text);
                    Field<SimpleButton>(center, "_btnMarkAllRead").PerformClick();
                    Assert.Equal(string.Format(LanguageManager.T("Notification.UnreadCount"), 0, 1), Field<LabelControl>(center, "_lblCount").Text);
                    // After refreshing, the default view leaves out the read notification; the
                    // show-all toggle brings it back with IsRead shown as the localized yes.
                    Field<SimpleButton>(center, "_btnRefresh").PerformClick();
                    Assert.Equal(0, view.RowCount);
                    Field<ToggleSwitch>(center, "_toggleShowAll").IsOn = true;
                    Assert.Equal(1, view.RowCount);
                    Assert.Equal(LanguageManager.T("Common.Yes"), view.GetRowCellDisplayText(0, "IsRead"));
                    center.Close();
                    return true;
                }, () => toasts[0].OnToastClicked());
                // Neither the toast nor the centre showed any message box.
                Assert.Empty(messages);
                // After the click the toast is either disposed or hidden.
                Assert.True(toasts[0].IsDisposed || !toasts[0].Visible);
                // The last unread count is 0, so the centre's change reached RefreshUnreadCount.
                Assert.Equal(0, unread.Last());
                Assert.Equal(true, db.Scalar("SELECT [IsRead] FROM [Bravatix_Notifications] WHERE [NotificationRuleId] = " + ruleId));
            }
        }

        [Fact]
        public void TaxRulesAddedChangedAndDeletedOnTheScreenGiveTheTaxTheServiceDetermines()
        {
            // Upper-cased so the company code "V" plus tag is unique and read back by the same
            // text.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
            // A company in Germany with euro currency and no tax mode set; the test later expects
            // its mode to become "EU".
            Exec(db.ConnectionString, "INSERT INTO [Bravatix_Companies] ([Code], [Name], [IsActive], [CountryCode], [CurrencyCode]) VALUES (N'V" + tag + "', N'Vergi Şirketi', 1, 'DE', 'EUR')");
            int companyId = Convert.ToInt32(db.Scalar("SELECT [ID] FROM [Bravatix_Companies] WHERE [Code] = N'V" + tag + "'"));
            // The session is set directly rather than through SignIn, because the tax screen works
            // on this real company row.
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Vergi Şirketi");
            int firmId = Firm(companyId, "Alman Müşteri " + tag, 0m);
            // The DOMESTIC category comes from the data the start-up code prepared.
            int domestic = Convert.ToInt32(db.Scalar("SELECT [ID] FROM [Bravatix_CustomerTaxCategories] WHERE [Code] = 'DOMESTIC'"));
            var tax = new EuTaxService(db.ConnectionString);
            // With no tax rules yet, the service falls back to the default.
            Assert.True(tax.DetermineTax(null, null, firmId, companyId).FallbackToDefault);

            // Answers for the input boxes, taken in order: zone name; a three-letter country entry
            // that is refused; the accepted "DE" entry; then code and name for each of the two
            // classes.
            var inputs = new Queue<string>(new[] { "Almanya", "DEU - Almanya", "DE - Almanya", "standard", "Standart Oran", "reduced", "İndirimli Oran" });
            // One action per opening of the rule dialog, taken in the order the Add Rule clicks
            // open them.
            var rules = new Queue<Action<Form>>();
            var messages = new List<string>();
            // The EU-27 seed question is answered No, so no default data is created; every other
            // question, such as the delete confirmation, gets Yes.
            Dialogs(messages, message => message.StartsWith("AB vergi modu") ? DialogResult.No : DialogResult.Yes, dialog =>
            {
                if (dialog is XtraInputBox.InputBoxForm input)
                {
                    input.Editor.Text = inputs.Dequeue();
                    input.OkButton.PerformClick();
                    return true;
                }
                // The rule dialog is matched by its type name.
                if (dialog.GetType().Name == "TaxRuleInputDialog")
                {
                    rules.Dequeue()(dialog);
                    return true;
                }
                // The tax screen is the outer dialog; the handler runs the whole scenario while it
                // is shown, and the nested input boxes and rule dialogs re-enter this handler
                // through DialogShown.
                if (!(dialog is WelroRex.Forms.Tax.TaxManagementForm form)) return false;
                var toggle = Field<ToggleSwitch>(form, "toggleTaxMode");
                // The new company starts outside EU mode, with the tab control hidden.
                Assert.False(toggle.IsOn);
                Assert.False(Field<Control>(form, "tabControl").Visible);

                // EU mode on: the company's tax mode changes; no EU-27 seed; a rule before any zone or class is refused
                toggle.IsOn = true;
                var tabs = Field<DevExpress.XtraTab.XtraTabControl>(form, "tabControl");
                Assert.True(tabs.Visible);
                tabs.SelectedTabPage = Field<DevExpress.XtraTab.XtraTabPage>(form, "tabRules");
                // With no zone or class yet, adding a rule is refused with a message, and no rule
                // row is written.
                Field<SimpleButton>(form, "btnAddRule").PerformClick();
                Assert.Equal(0, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM [Bravatix_TaxRules] WHERE [CompanyId] = " + companyId)));

                // a zone with its country (a three-letter code is refused), two classes
                tabs.SelectedTabPage = Field<DevExpress.XtraTab.XtraTabPage>(form, "tabZones");
                // The zone takes its name from the first input box.
                Field<SimpleButton>(form, "btnAddZone").PerformClick();
                Field<SimpleButton>(form, "btnAddCountry").PerformClick();
                Field<SimpleButton>(form, "btnAddCountry").PerformClick();
                // Only the second country entry was kept, and its code is the part before " - ".
                Assert.Equal("DE", Field<GridView>(form, "gridViewZoneCountries").GetRowCellValue(0, "CountryCode"));
                tabs.SelectedTabPage = Field<DevExpress.XtraTab.XtraTabPage>(form, "tabClasses");
                Field<SimpleButton>(form, "btnAddClass").PerformClick();
                Field<SimpleButton>(form, "btnAddClass").PerformClick();
                var classes = Field<GridView>(form, "gridViewClasses");
                // The codes were entered in lower case and come back upper-cased, with REDUCED
                // listed before STANDARD.
                Assert.Equal(new[] { "REDUCED", "STANDARD" }, Enumerable.Range(0, classes.RowCount).Select(i => (string)classes.GetRowCellValue(i, "Code")));

                // two rules: domestic customers, standard 19 % (an empty customer type is not taken), reduced 7 %
                rules.Enqueue(rule =>
                {
                    // Saving with no category leaves DialogResult at None, so the dialog stays
                    // open; the refusal adds no message to the four recorded ones.
                    Field<LookUpEdit>(rule, "cmbCategory").EditValue = null;
                    SaveButton(rule).PerformClick();
                    Assert.Equal(DialogResult.None, rule.DialogResult);
                    Field<LookUpEdit>(rule, "cmbCategory").EditValue = domestic;
                    // The class IDs are read from the database, because the screen has just saved
                    // the classes.
                    Field<LookUpEdit>(rule, "cmbClass").EditValue = ClassId(companyId, "STANDARD");
                    Field<SpinEdit>(rule, "txtRate").EditValue = 19m;
                    SaveButton(rule).PerformClick();
                });
                rules.Enqueue(rule =>
                {
                    Field<LookUpEdit>(rule, "cmbCategory").EditValue = domestic;
                    Field<LookUpEdit>(rule, "cmbClass").EditValue = ClassId(companyId, "REDUCED");
                    Field<SpinEdit>(rule, "txtRate").EditValue = 7m;
                    // This invoice text is what the service returns once this is the only rule
                    // left.
                    Field<TextEdit>(rule, "txtInvoiceText").Text = "Ermäßigter Steuersatz";
                    SaveButton(rule).PerformClick();
                });
                tabs.SelectedTabPage = Field<DevExpress.XtraTab.XtraTabPage>(form, "tabRules");
                // Each click opens the rule dialog and takes the next queued action, standard
                // first, then reduced.
                Field<SimpleButton>(form, "btnAddRule").PerformClick();
                Field<SimpleButton>(form, "btnAddRule").PerformClick();
                var view = Field<GridView>(form, "gridViewRules");
                Func<string, int> row = name => Enumerable.Range(0, view.RowCount).Single(i => (string)view.GetRowCellValue(i, "ClassName") == name);
                Assert.Equal(2, view.RowCount);
                Assert.Equal(19m, view.GetRowCellValue(row("Standart Oran"), "Rate"));
                Assert.Equal("Almanya", view.GetRowCellValue(row("İndirimli Oran"), "ZoneName"));
                // "Yurt İçi" is the name shown for the DOMESTIC category.
                Assert.Equal("Yurt İçi", view.GetRowCellValue(row("İndirimli Oran"), "CategoryName"));
                // With both rules saved, the service gives the 19 % rule of the standard class,
                // not the 7 % one.
                var determined = tax.DetermineTax(null, null, firmId, companyId);
                Assert.False(determined.FallbackToDefault);
                Assert.Equal(19m, determined.Rate);
                Assert.Equal("DOMESTIC", determined.CustomerTaxCategoryCode);

                // changed in the grid: the service follows the saved rate
                view.FocusedRowHandle = row("Standart Oran");
                // The new rate is read by the service right after the cell edit, with no save
                // button pressed.
                view.SetRowCellValue(row("Standart Oran"), "Rate", 20m);
                Assert.Equal(20m, tax.DetermineTax(null, null, firmId, companyId).Rate);

                // deleted: the default class has no rule left, the service takes the zone's other rule
                view.FocusedRowHandle = row("Standart Oran");
                // The deletion asks for confirmation, the fourth recorded message, answered Yes.
                Field<SimpleButton>(form, "btnDeleteRule").PerformClick();
                Assert.Equal(1, view.RowCount);
                determined = tax.DetermineTax(null, null, firmId, companyId);
                // Only the reduced rule is left, so the service returns its 7 % and its invoice
                // text.
                Assert.Equal(7m, determined.Rate);
                Assert.Equal("Ermäßigter Steuersatz", determined.InvoiceText);
                // Closing the form ends ShowDialog, so the action returns.
                form.Close();
                return true;
            }, () => new WelroRex.Forms.Tax.TaxManagementForm().ShowDialog());

            // The exact messages in order: the seed question, the refused rule, the refused
            // country code and the delete confirmation; no other message box was shown.
            Assert.Equal(new[]
            {
                "AB vergi modu aktif edildi. AB-27 varsayılan verilerini oluşturmak ister misiniz?",
                "Önce en az bir bölge ve bir sınıf tanımlayın.",
                "Ülke kodu 2 karakter olmalıdır (ISO 3166-1 alpha-2).",
                "Bu kuralı silmek istiyor musunuz?"
            }, messages);
            // Turning the toggle on stored the EU tax mode on the company.
            Assert.Equal("EU", db.Scalar("SELECT [TaxMode] FROM [Bravatix_Companies] WHERE [ID] = " + companyId));
            // Row requires exactly one rule left for the company: 7 %, no reverse charge, active.
            Assert.Equal(new object[] { 7m, false, true }, Row(db.ConnectionString, "SELECT [Rate], [IsReverseCharge], [IsActive] FROM [Bravatix_TaxRules] WHERE [CompanyId] = " + companyId));
            // All seven input answers were used.
            Assert.Empty(inputs);
        }

        /// <summary>
        /// Reads a tax class ID by company and code.
        /// </summary>
        private int ClassId(int companyId, string code)
        {
            return Convert.ToInt32(db.Scalar("SELECT [ID] FROM [Bravatix_TaxClasses] WHERE [CompanyId] = " + companyId + " AND [Code] = '" + code + "'"));
        }

        /// <summary>
        /// Looks for a "Kaydet" button among the SimpleButtons in panels placed directly on the
        /// dialog; Single fails if there is none or more than one.
        /// </summary>
        private static SimpleButton SaveButton(Form dialog)
        {
            return dialog.Controls.OfType<PanelControl>().SelectMany(p => p.Controls.OfType<SimpleButton>()).Single(b => b.Text == "Kaydet");
        }

        /// <summary>A current account of the company with a balance from an account slip (debit).</summary>
        private int Firm(int companyId, string name, decimal balance)
        {
            // Invariant culture keeps "." as the decimal separator in the SQL literal, so 12.5 is
            // written "12.5", not "12,5" as the Turkish culture would write it.
            string amount = balance.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The name is used as the firm code, the definition and the slip number, so callers
            // keep it unique with the tag.
            Exec(db.ConnectionString, "INSERT INTO [Bravatix_Firms] ([Code], [Definition], [CompanyId], [Status]) VALUES (N'" + name + "', N'" + name + "', " + companyId + ", 1)");
            int firmId = Convert.ToInt32(db.Scalar("SELECT [ID] FROM [Bravatix_Firms] WHERE [Code] = N'" + name + "'"));
            // One slip with the amount as its total debit, and one line debiting the firm; the
            // test reads this as the firm's balance, as the notification test shows with
            // 950000000.
            Exec(db.ConnectionString, "INSERT INTO [Bravatix_AccountSlips] ([SlipNumber], [TotalDebit], [CompanyId]) VALUES (N'" + name + "', " + amount + ", " + companyId + ")");
            int slipId = Convert.ToInt32(db.Scalar("SELECT [ID] FROM [Bravatix_AccountSlips] WHERE [SlipNumber] = N'" + name + "'"));
            Exec(db.ConnectionString, "INSERT INTO [Bravatix_AccountSlipLines] ([SlipId], [LineNumber], [FirmId], [DebitAmount]) VALUES (" + slipId + ", 1, " + firmId + ", " + amount + ")");
            return firmId;
        }

        /// <summary>
        /// A random company ID between 100000 and 999998, from a Random seeded by a new GUID; no
        /// company row is created for it.
        /// </summary>
        private int SignIn(string login)
        {
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession(login, "Test Kullanıcısı", companyId, "Ayar Şirketi");
            return companyId;
        }

        /// <summary>
        /// Opens its own connection for each statement and runs it without reading results.
        /// </summary>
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
                    // Fails unless the query gives a row, and fails again below if it gives a
                    // second one.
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
            // Columns with captions set show that the list has loaded its data and laid out its
            // grid.
            Pump(() => view.Columns.Count > 0 && view.Columns.All(c => c.Caption != null));
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// The grid field is private to BaseListForm, so it is looked up on that type itself; a
        /// lookup through the derived type would not find it.
        /// </summary>
        private static GridView MainView(BaseListForm form)
        {
            return (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>
        /// Searches all nested controls and takes the first one with that name; the assertion fails
        /// when there is none.
        /// </summary>
        private static T Get<T>(Control parent, string name) where T : Control
        {
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return (T)found[0];
        }

        /// <summary>
        /// GetField with NonPublic does not return private fields declared on base classes, so each
        /// base type is searched in turn; throws when no type declares the name.
        /// </summary>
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

        /// <summary>
        /// Gives up after 20 seconds without failing, leaving the assertion that follows to report
        /// the failure; the final DoEvents handles anything posted after the condition came true.
        /// </summary>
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
            // Message boxes of both kinds are recorded and answered; any other dialog goes to
            // handle.
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box.Message);
                    // Boxes with only an OK button get OK; the others get whatever answer returns
                    // for their text.
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : answer(box.Message));
                    return;
                }
                if (dialog is XtraMessageBox.MessageBoxForm plain)
                {
                    messages.Add(plain.Message);
                    // An XtraMessageBox counts as a question when it has a Yes button.
                    bool question = plain.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<Button>()).Any(b => b.DialogResult == DialogResult.Yes);
                    plain.DialogResult = question ? answer(plain.Message) : DialogResult.OK;
                    return;
                }
                // A dialog the handler does not take is cancelled, so its ShowDialog returns
                // instead of waiting forever.
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            // DialogShown is static, so the handler is removed in finally, even when the action
            // throws, and does not reach later tests.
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

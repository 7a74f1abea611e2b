/*
 * Tests MainForm, the application shell, on the FreshMachine fixture database as a signed-in user
 * sees it. Menu items are fired through the non-public HandleElementAction, and each must open a
 * screen without an error box. Role permissions and the menu search hide items, shortcuts persist
 * per user across main windows, and a company switch replaces open screens with ones for the new
 * company. Non-public members are reached by reflection, and dialogs are answered through helpers
 * imported statically from ProductsTests. ProgramStartTests runs Program.Main itself with
 * redirected XDG folders and a timer that closes the main window, then checks the dialogs shown
 * and the files and database rows left behind.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars.Navigation;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Security;
using WelroRex.Helpers;
using WelroRex.Licensing;
using WelroRex.Localization;
using Xunit;
using static WelroRex.Tests.ProductsTests;
using AccordionElement = DevExpress.XtraBars.Navigation.AccordionControlElement;

namespace WelroRex.Tests
{
    /// <summary>
    /// The main window as Program.Main opens it after the login: the side menu, each of its items through
    /// HandleElementAction, permissions and the menu search, the company switch.
    /// </summary>
    public class MainWindowTests : IClassFixture<FreshMachine>, IDisposable
    {
        /// <summary>
        /// One fixture instance is shared by all tests in the class, so rows inserted by one test
        /// (roles, users, companies, banks) stay for the others.
        /// </summary>
        private readonly FreshMachine machine;

        public MainWindowTests(FreshMachine machine)
        {
            this.machine = machine;
            LanguageManager.Initialize("tr");
        }

        /// <summary>The other tests open screens with no signed-in profile: the main window's Load leaves one behind.</summary>
        public void Dispose() => ForgetProfile();

        internal static void ForgetProfile()
        {
            // Both properties are static, hence the null target; ProgramStartTests calls this too
            // after Program.Main.
            typeof(MainForm).GetProperty("ActiveProfile").SetValue(null, null);
            typeof(MainForm).GetProperty("ActiveDataScope").SetValue(null, null);
        }

        [Fact]
        public void EverySideMenuItemOpensItsScreenWithoutAnError()
        {
            using (var main = OpenMainWindow(FreshMachine.Admin, "Sistem Yöneticisi"))
            {
                // Elements flattens the whole tree, and only leaf items, not groups, are fired.
                var items = Elements(Field<AccordionControl>(main, "accordionControl1").Elements)
                    .Where(e => e.Style == ElementStyle.Item).ToList();
                // At least 95 items are expected, so a menu that lost most of its entries fails
                // here rather than passing an almost empty loop.
                Assert.True(items.Count >= 95, items.Count + " menu items");
                // The admin must see every item, so each screen below is opened the way a
                // permitted user could open it.
                Assert.All(items, item => Assert.True(item.Visible, item.Name + " is hidden from the admin"));

                var failures = new List<string>();
                foreach (var item in items)
                {
                    // Each item starts with no MDI children, so whatever is open afterwards is
                    // what this item opened.
                    CloseScreens(main);
                    var opened = new List<string>();
                    var messages = new List<string>();
                    // Top-level forms open before the item; only windows it adds are counted and
                    // later closed.
                    var before = Application.OpenForms.Cast<Form>().ToList();
                    try
                    {
                        WithDialogs(dialog =>
                        {
                            if (dialog is KasMessageForm box)
                            {
                                messages.Add(box.Type + ": " + box.Message);
                                // OK boxes get OK and all others No, so any confirmation an item
                                // asks for is declined.
                                return box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.No);
                            }
                            // Plain message boxes are recorded as messages; any other dialog
                            // counts as the screen the item opened.
                            if (dialog is XtraMessageBox.MessageBoxForm plain) messages.Add("Message: " + plain.Message);
                            else opened.Add(dialog.GetType().Name);
                            return false;
                        }, () =>
                        {
                            HandleElementAction(main, item);
                            // a screen that loads its rows in the background shows a failure a moment later
                            var until = DateTime.Now.AddMilliseconds(400);
                            Pump(() => DateTime.Now > until);
                        });
                    }
                    catch (TargetInvocationException ex)
                    {
                        failures.Add(item.Name + ": " + ex.InnerException);
                        continue;
                    }
                    // An item works if it opened an MDI child, a new top-level window or a dialog.
                    opened.AddRange(main.MdiChildren.Select(f => f.GetType().Name));
                    var windows = Application.OpenForms.Cast<Form>().Except(before).Where(f => f.MdiParent == null).ToList();
                    opened.AddRange(windows.Select(f => f.GetType().Name));
                    if (opened.Count == 0) failures.Add(item.Name + " (" + item.Text + "): nothing opened");
                    // A box whose type prints as Error, or whose text contains the localized error
                    // title, counts as a failure for this item.
                    failures.AddRange(messages.Where(m => m.StartsWith("Error") || m.Contains(LanguageManager.T("MsgTitle.Error")))
                        .Select(m => item.Name + " (" + item.Text + "): " + m));
                    // Only the new non-MDI windows are closed here; MDI children are closed by
                    // CloseScreens at the start of the next pass.
                    foreach (var form in windows) form.Close();
                }
                // Failures are collected rather than asserted one by one, so a single run lists
                // every broken item.
                Assert.Empty(failures);
            }
        }

        [Fact]
        public void KasapGroupIsInTheMenuAndAUserSeesOnlyThePermittedItemsAlsoWhenSearching()
        {
            // a user whose only role gives the bank and cash screens
            int roleId = Convert.ToInt32(machine.Database.Scalar(@"INSERT INTO [Bravatix_Roles]([Name]) VALUES (N'Vezne'); SELECT CAST(SCOPE_IDENTITY() AS int)"));
            // @p0 is the new role's ID; only the Banks.Select and Cash.Select permissions are
            // linked to it.
            machine.Database.Scalar(@"INSERT INTO [Bravatix_RolePermissions]([RoleID],[PermissionID])
                SELECT @p0, [ID] FROM [Bravatix_Permissions] WHERE [PermKey] IN (N'Banks.Select', N'Cash.Select')", roleId);
            int userId = Convert.ToInt32(machine.Database.Scalar(@"INSERT INTO [Bravatix_Users]([Username],[FullName],[Password],[IsActive])
                VALUES (N'vezne', N'Vezne Görevlisi', @p0, 1); SELECT CAST(SCOPE_IDENTITY() AS int)", WelroRex.Core.Helpers.PasswordHelper.HashPassword("Vezne!2026")));
            // Links the new user to the new role, which is the user's only role.
            machine.Database.Scalar("INSERT INTO [Bravatix_UserRoles]([UserID],[RoleID]) VALUES (@p0, @p1)", userId, roleId);

            using (var admin = OpenMainWindow(FreshMachine.Admin, "Sistem Yöneticisi"))
            {
                // grpTanimlar is the field behind the group titled Kasap İşlemleri, and it must be
                // a top-level element of the menu.
                var kasap = Field<AccordionElement>(admin, "grpTanimlar");
                Assert.Contains(kasap, Field<AccordionControl>(admin, "accordionControl1").Elements);
                Assert.Equal("Kasap İşlemleri", kasap.Text);
                // Its four items, in this exact order.
                Assert.Equal(new[] { "aceFirmaListesi", "aceGenelFiyatListesi", "aceUrunFiyatListesi", "aceManuelTeklif" },
                    kasap.Elements.Select(e => e.Name));
                Assert.All(kasap.Elements, e => Assert.True(e.Visible));
            }

            using (var main = OpenMainWindow("vezne", "Vezne Görevlisi"))
            {
                var accordion = Field<AccordionControl>(main, "accordionControl1");
                // ShownItems drops items inside hidden groups, so this is what the user can
                // actually reach.
                var visible = ShownItems(accordion.Elements).ToList();
                Assert.Contains("aceBankaListesi", visible);
                Assert.Contains("aceKasaListesi", visible);
                Assert.DoesNotContain("aceCariHesapListesi", visible);
                Assert.DoesNotContain("aceFirmaListesi", visible);
                Assert.DoesNotContain("aceKullaniciYonetimi", visible);
                // Groups left with no permitted items are hidden as a whole.
                Assert.False(Field<AccordionElement>(main, "grpTanimlar").Visible);
                Assert.False(Field<AccordionElement>(main, "grpCariYonetimi").Visible);

                // the search shows the matching items only, and still none the user may not open
                Field<SearchControl>(main, "txtMenuSearch").Text = "Kasa";
                // Lets the change to the search text take effect before visibility is read again.
                Application.DoEvents();
                visible = ShownItems(accordion.Elements).ToList();
                Assert.Contains("aceKasaListesi", visible);
                Assert.DoesNotContain("aceBankaListesi", visible);
                Assert.DoesNotContain("aceKasaSatis", visible);
                // The group holding a match is expanded, so the matching item is reachable.
                Assert.True(Field<AccordionElement>(main, "grpFinans").Expanded);

                // Clearing the search brings back permission-based visibility: permitted items
                // reappear and forbidden ones stay hidden.
                Field<SearchControl>(main, "txtMenuSearch").Text = string.Empty;
                Application.DoEvents();
                Assert.True(Field<AccordionElement>(main, "aceBankaListesi").Visible);
                Assert.False(Field<AccordionElement>(main, "aceCariHesapListesi").Visible);
            }
        }

        [Fact]
        public void AMenuItemAddedToTheShortcutsOpensItsScreenAndStaysForTheUser()
        {
            string file = null;
            try
            {
                using (var main = OpenMainWindow(FreshMachine.Admin, "Sistem Yöneticisi"))
                {
                    // Path of the per-user shortcuts file; it is deleted so the bar starts empty,
                    // and deleted again in finally so later runs start clean.
                    file = (string)typeof(MainForm).GetMethod("GetShortcutsFilePath", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, null);
                    File.Delete(file);
                    // the item right-clicked in the menu, then "Kısayola Ekle"
                    typeof(MainForm).GetField("_rightClickedElement", BindingFlags.Instance | BindingFlags.NonPublic)
                        .SetValue(main, Field<AccordionElement>(main, "aceKasaListesi"));
                    // _rightClickedElement was set directly as a right-click would set it, so the
                    // Add command acts on the Kasa Listesi item.
                    Field<ToolStripMenuItem>(main, "tsmiAddShortcut").PerformClick();
                    // Single requires exactly one button in the bar.
                    var button = Field<FlowLayoutPanel>(main, "pnlShortcuts").Controls.OfType<SimpleButton>().Single();
                    Assert.Equal("Kasa Listesi", button.Text);
                    CloseScreens(main);
                    button.PerformClick();
                    // The shortcut opens the same screen as the menu item, as the only MDI child.
                    Assert.IsType<KasaListForm>(Assert.Single(main.MdiChildren));
                }

                // kept for the user: the next main window shows it; "Kısayoldan Kaldır" takes it away
                using (var main = OpenMainWindow(FreshMachine.Admin, "Sistem Yöneticisi"))
                {
                    // A new main window reads the saved shortcuts, so the button from the first
                    // window is back.
                    var bar = Field<FlowLayoutPanel>(main, "pnlShortcuts");
                    Assert.Equal(new[] { "Kasa Listesi" }, bar.Controls.OfType<SimpleButton>().Select(b => b.Text));
                    typeof(MainForm).GetField("_rightClickedElement", BindingFlags.Instance | BindingFlags.NonPublic)
                        .SetValue(main, Field<AccordionElement>(main, "aceKasaListesi"));
                    Field<ToolStripMenuItem>(main, "tsmiRemoveShortcut").PerformClick();
                    // Removal empties the bar at once.
                    Assert.Empty(bar.Controls);
                }
            }
            finally
            {
                if (file != null) File.Delete(file);
            }
        }

        [Fact]
        public void SwitchingTheCompanyReopensTheOpenScreensForTheNewCompany()
        {
            // ID of the company the fixture signs into; the second company and its bank let the
            // switch be seen in the list.
            int firstId = Convert.ToInt32(machine.Database.Scalar("SELECT [ID] FROM [Bravatix_Companies] WHERE [Code] = N'" + FreshMachine.CompanyCode + "'"));
            int secondId = Convert.ToInt32(machine.Database.Scalar(@"INSERT INTO [Bravatix_Companies]([Code],[Name],[IsActive]) VALUES (N'SUBE2', N'İkinci Şirket', 1);
                SELECT CAST(SCOPE_IDENTITY() AS int)"));
            AddBank(firstId, "Merkez Bankası");
            AddBank(secondId, "Şube Bankası");

            using (var main = OpenMainWindow(FreshMachine.Admin, "Sistem Yöneticisi"))
            {
                // Whatever opened at load is closed, so the bank list is the only MDI child.
                CloseScreens(main);
                HandleElementAction(main, Field<AccordionElement>(main, "aceBankaListesi"));
                var banks = main.MdiChildren.OfType<BankListForm>().Single();
                Assert.Equal(new[] { "Merkez Bankası" }, BankNames(banks));

                WithDialogs(dialog =>
                {
                    // The company picker is modal; SUBE2's row is focused and btnSelect clicked
                    // inside the hook, and true keeps the helper from handling it further.
                    if (!(dialog is CompanyListForSelect picker)) return false;
                    var view = (GridView)Field<DevExpress.XtraGrid.GridControl>(picker, "gridControlList").MainView;
                    // Single fails unless exactly one row has the code SUBE2.
                    view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).Single(i => Convert.ToString(view.GetRowCellValue(i, "Code")) == "SUBE2");
                    Click(picker, "btnSelect");
                    return true;
                }, () => HandleElementAction(main, Field<AccordionElement>(main, "aceSirketDegistir")));

                Assert.Equal(secondId, MainForm.ActiveCompanyId);
                Assert.Contains("İkinci Şirket", Field<LabelControl>(main, "lblStatusCompany").Text);
                // A new BankListForm replaces the old one, which is disposed, and it loads only
                // the second company's bank.
                var reopened = main.MdiChildren.OfType<BankListForm>().Single();
                Assert.NotSame(banks, reopened);
                Assert.True(banks.IsDisposed);
                Assert.Equal(new[] { "Şube Bankası" }, BankNames(reopened));
            }
        }

        /// <summary>
        /// Depth first, each element before its children; for a group G holding items A and B the
        /// order is G, A, B.
        /// </summary>
        private static IEnumerable<AccordionElement> Elements(IEnumerable<AccordionElement> elements)
        {
            foreach (var element in elements)
            {
                yield return element;
                foreach (var child in Elements(element.Elements)) yield return child;
            }
        }

        /// <summary>The names of the items on screen: visible, in visible groups.</summary>
        private static IEnumerable<string> ShownItems(IEnumerable<AccordionElement> elements) =>
            elements.Where(e => e.Visible).SelectMany(e => e.Style == ElementStyle.Item ? new[] { e.Name } : ShownItems(e.Elements));

        /// <summary>The main window as Program.Main runs it for the signed-in user, after its Load has run.</summary>
        private MainForm OpenMainWindow(string login, string name)
        {
            // The static connection string and session must be set before the constructor, because
            // MainForm reads them when it loads.
            MainForm.ConnectionString = machine.Database.ConnectionString;
            int companyId = Convert.ToInt32(machine.Database.Scalar("SELECT [ID] FROM [Bravatix_Companies] WHERE [Code] = N'" + FreshMachine.CompanyCode + "'"));
            MainForm.SetAuthenticatedSession(login, name, companyId, FreshMachine.CompanyCode + " - " + FreshMachine.CompanyName);
            var main = new MainForm();
            main.Show();
            // Returns once Load has opened its first MDI child.
            Pump(() => main.MdiChildren.Length > 0);
            return main;
        }

        /// <summary>
        /// Exceptions from the menu handler arrive wrapped in TargetInvocationException, which the
        /// first test relies on.
        /// </summary>
        private static void HandleElementAction(MainForm main, AccordionElement element) =>
            typeof(MainForm).GetMethod("HandleElementAction", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, new object[] { element });

        private static void CloseScreens(MainForm main)
        {
            foreach (var child in main.MdiChildren) child.Close();
            // Processes the queued close messages so the children are gone before the next step.
            Application.DoEvents();
        }

        private static string[] BankNames(BankListForm list)
        {
            var view = MainView(list);
            // Waits for rows, since the list loads after it opens; an empty list waits the full 20
            // seconds and returns nothing.
            Pump(() => view.RowCount > 0);
            // Each grid row object is a Bank entity, so its name is read directly.
            return Enumerable.Range(0, view.RowCount).Select(i => ((Bank)view.GetRow(i)).BankName).ToArray();
        }

        private void AddBank(int companyId, string name)
        {
            using (var db = new SuiteDbContext(machine.Database.ConnectionString))
            {
                db.banks.Add(new Bank { CompanyId = companyId, BankName = name, Currency = "TRY", Status = true });
                db.SaveChanges();
            }
        }
    }

    /// <summary>
    /// Program.Main on a fresh machine (no licence, no settings: temporary XDG_DATA_HOME and XDG_CONFIG_HOME), as a new
    /// user meets it: the trial licence, the database settings (a new database), the first-run setup, the login and the
    /// main window with its Turkish side menu; closing the main window ends the session.
    /// </summary>
    public class ProgramStartTests
    {
        [Fact]
        public void ProgramStartsOnAFreshMachineThroughEveryStepToTheMainWindow()
        {
            // A new folder per run, so no licence or data from an earlier run is found.
            string home = Path.Combine(Path.GetTempPath(), "welrorex-start-" + Guid.NewGuid().ToString("N"));
            // Previous values are kept to be restored in finally, since environment variables are
            // process-wide.
            string oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The trial licence is expected under this folder at data/WelroRex/license.lic.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
            // DBAyarForm keeps the ini path it was first given for the whole process: the fresh machine's settings
            // folder is that one, emptied
            string iniPath = DatabaseSettingsTests.DialogIniPath();
            // The config home is two folders above the ini file; for an ini at
            // /tmp/c/WelroRex/settings.ini it becomes /tmp/c.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.GetDirectoryName(Path.GetDirectoryName(iniPath)));
            // Without the ini file, startup asks for database settings.
            File.Delete(iniPath);
            // A name no earlier run used, so the settings dialog has to create a new database; 8
            // hex characters of a GUID keep it short.
            string database = "WelroRexS_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var steps = new List<string>();
            var messages = new List<string>();
            List<string> menu = null;
            string screen = null, user = null;

            // the main window is not a dialog: a timer on this thread looks for it while Application.Run shows it
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Waits for a visible main window that has already opened its first screen.
                var main = Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.Visible && f.MdiChildren.Length > 0);
                if (main == null) return;
                timer.Stop();
                menu = Field<AccordionControl>(main, "accordionControl1").Elements.Where(x => x.Visible).Select(x => x.Text).ToList();
                screen = main.ActiveMdiChild?.GetType().Name;
                user = Field<LabelControl>(main, "lblStatusUser").Text;
                // Closing the main window is what lets Program.Main return, so the reflection call
                // below completes.
                main.Close();
            };
            try
            {
                timer.Start();
                // The shared dialog helper records message texts into messages and hands every
                // other modal dialog to this switch, in the order they appear.
                Warehouse2Tests.Dialogs(messages, dialog =>
                {
                    steps.Add(dialog.GetType().Name);
                    switch (dialog)
                    {
                        case DBAyarForm settings:
                            var status = Find<LabelControl>(settings, "lblStatus");
                            // Waits until the server search has ended (status set and no longer
                            // the searching text) before the server field is filled.
                            Pump(() => status.Text.Length > 0 && status.Text != LanguageManager.T("Form.Settings.SearchingSqlServer"));
                            Find<Control>(settings, "cmbServer").Text = TestServer.Server;
                            Find<Control>(settings, "txtDatabase").Text = database;
                            Find<Control>(settings, "txtUserName").Text = TestServer.User;
                            Find<Control>(settings, "txtPassword").Text = TestServer.Password;
                            Click(settings, "btnSave");
                            return true;
                        case FirstRunSetupForm wizard:
                            // Next leaves the first page, the next Next follows the company code
                            // and name, and the last follows the admin account.
                            Field<SimpleButton>(wizard, "btnNext").PerformClick();
                            Field<TextEdit>(wizard, "txtCompanyCode").Text = "ILK";
                            Field<TextEdit>(wizard, "txtCompanyName").Text = "İlk Şirket A.Ş.";
                            Field<SimpleButton>(wizard, "btnNext").PerformClick();
                            Field<TextEdit>(wizard, "txtUsername").Text = "admin";
                            Field<TextEdit>(wizard, "txtFullName").Text = "Ayşe Yılmaz";
                            Field<TextEdit>(wizard, "txtPassword").Text = "Parola123";
                            Field<TextEdit>(wizard, "txtPasswordConfirm").Text = "Parola123";
                            Field<SimpleButton>(wizard, "btnNext").PerformClick();
                            return true;
                        case LoginForm login:
                            Field<TextEdit>(login, "txtUsername").Text = "admin";
                            Field<TextEdit>(login, "txtPassword").Text = "Parola123";
                            Field<SimpleButton>(login, "btnLogin").PerformClick();
                            return true;
                        default:
                            return false;
                    }
                }, () => typeof(MainForm).Assembly.GetType("WelroRex.Program")
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null));

                Assert.True(File.Exists(Path.Combine(home, "data", "WelroRex", "license.lic")), "no trial licence was made");
                Assert.True(LicenseManager.IsTrial);
                // The database name typed in the dialog must be the one saved in the ini file.
                Assert.Equal(database, new IniFile(iniPath).Read("Veritabani_Ayarlari", "Veritabani"));
            }
            finally
            {
                // Runs even when Main throws, so the signed-in profile, the timer and the
                // environment do not leak into other tests.
                MainWindowTests.ForgetProfile();
                timer.Dispose();
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
            }

            // Exactly these three dialogs, in this order; the main window is not among them.
            Assert.Equal(new[] { "DBAyarForm", "FirstRunSetupForm", "LoginForm" }, steps);
            // All three message texts are joined into the failure text so an unexpected count
            // shows what was said.
            Assert.True(messages.Count == 3, string.Join(" | ", messages));
            // The first message names the new database in single quotes.
            Assert.Contains("'" + database + "'", messages[0]);
            Assert.Equal(LanguageManager.T("Form.Settings.SettingsSaved"), messages[2]);
            Assert.NotNull(menu);
            // Top-level menu titles visible to the new admin, in this order.
            Assert.Equal(new[] { "Ana Sayfa", "Ürün & Hizmet", "Depo Yönetimi", "Cari Yönetimi", "Satış Yönetimi", "Perakende",
                "Fatura Yönetimi", "Finans", "Muhasebe & Entegrasyon", "Kasap İşlemleri", "CRM", "Pazaryeri", "Raporlar", "Ayarlar", "WelroRex" }, menu);
            // The dashboard is the active screen when the main window first shows.
            Assert.Equal("DashboardForm", screen);
            // The status bar shows the full name entered in the wizard.
            Assert.Contains("Ayşe Yılmaz", user);
            var cs = TestServer.ConnectionString(database);
            using (var conn = new SqlConnection(cs))
            using (var cmd = new SqlCommand("SELECT COUNT(*) FROM [Bravatix_Sessions] WHERE [IsActive] = 1", conn))
            {
                conn.Open();
                // No active session remains, so closing the main window ended the login's session.
                Assert.Equal(0, Convert.ToInt32(cmd.ExecuteScalar()));
            }
        }
    }
}

/*
 * Exercises the licence, update, feedback, REST API and dashboard screens. They run against the
 * shared test database and a local HTTP server whose address StandIn builds. Tests sign in with a
 * random company id and seed rows through SuiteDbContext or direct parameter updates. They open a
 * form, wait for its background work with Pump, and read its private controls with Field. Dialogs
 * raised during an action are caught through the static XtraForm.DialogShown event, recorded and
 * answered. Every helper unsubscribes in finally so that later tests do not meet the handler.
 * Licence state lives in static LicenseManager members, which one test changes and restores.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Newtonsoft.Json.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Dashboard;
using WelroRex.Forms.Feedback;
using WelroRex.Forms.License;
using WelroRex.Forms.Settings;
using WelroRex.Forms.Update;
using WelroRex.Helpers;
using WelroRex.Licensing;
using WelroRex.Localization;
using WelroRex.Security;
using WelroRex.Services;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>The WelroRex menu group (licence info, update check and the updater, feedback, REST API service) and the
    /// dashboard, opened as MainForm.HandleElementAction opens them.</summary>
    [Collection("CompanyDatabase")]
    public class WelroRexGroupTests
    {
        /// <summary>
        /// Shared fixture of the CompanyDatabase collection. Tests separate their rows by random
        /// company id or by unique titles.
        /// </summary>
        private readonly CompanyDatabase db;

        public WelroRexGroupTests(CompanyDatabase db)
        {
            this.db = db;
            LanguageManager.Initialize("tr");
        }

        /// <summary>The HTTP stand-ins (stubs/Servers), on WELROREX_STANDIN_PORT as start.sh starts them.</summary>
        private static string StandIn => "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("WELROREX_STANDIN_PORT") ?? "18080");

        // ---- Ana Sayfa ----

        [Fact]
        public void DashboardShowsTheKpisAndChartsAndTheCriticalStockCardOpensTheAlerts()
        {
            // products and their stock are not per company: a database of its own
            var own = new CompanyDatabase();
            // Signs in against the test's own database, so the dashboard reads only the trade
            // seeded next.
            int companyId = SignIn(own.ConnectionString);
            SeedTrade(own.ConnectionString, companyId);

            var dialogs = new List<Form>();
            using (var form = new DashboardForm())
            {
                form.Show();
                var today = Field<LabelControl>(form, "_lblTodaySalesValue");
                // The value labels read "..." while loading, so the test waits until today's sales
                // label changes, up to 20 seconds.
                Pump(() => today.Text != "...");

                // satış 2 x 100 + 1 x 300, KDV %20 = 600; alış 4 x 50, KDV %20 = 240
                Assert.Equal(600m.ToString("N2"), today.Text);
                Assert.Equal(600m.ToString("N2"), Field<LabelControl>(form, "_lblMonthlySalesValue").Text);
                // Monthly profit is 600 of sales minus 240 of purchases = 360, both with VAT.
                Assert.Equal(360m.ToString("N2"), Field<LabelControl>(form, "_lblMonthlyProfitValue").Text);
                // Only Kuzu But is critical: sold 2 with nothing bought, it stands at -2 against a
                // minimum of 5. Dana Kıyma has 4 - 1 = 3 against a minimum of 1.
                Assert.Equal("1", Field<LabelControl>(form, "_lblCriticalStockValue").Text);

                var trend = Field<DevExpress.XtraCharts.Series>(form, "_seriesSales");
                // Twelve points, one per month. The last is this month's 600.
                Assert.Equal(12, trend.Points.Count);
                Assert.Equal(600d, trend.Points.Last().Values[0]);
                var top = Field<DevExpress.XtraCharts.Series>(form, "_seriesTopProducts");
                // Top products are ranked by net amount without VAT: Dana Kıyma at 1 × 300 = 300,
                // then Kuzu But at 2 × 100 = 200.
                Assert.Equal(new[] { "Dana Kıyma", "Kuzu But" }, top.Points.Select(p => (string)p.Argument));
                Assert.Equal(new[] { 300d, 200d }, top.Points.Select(p => p.Values[0]));

                var receivables = (GridView)Field<GridControl>(form, "_gridTopReceivables").MainView;
                Assert.Equal(1, receivables.RowCount);
                Assert.Equal("Dashboard Ticaret", receivables.GetRowCellValue(0, "Definition"));

                // Clicking the critical stock label must open the stock alert list. Any other
                // dialog is cancelled by WithDialogs.
                WithDialogs(dialog =>
                {
                    if (!(dialog is StockAlertListForm alerts)) return false;
                    var grid = (GridView)Field<GridControl>(alerts, "_gridControl").MainView;
                    Pump(() => grid.RowCount > 0);
                    dialogs.Add(dialog);
                    Assert.Equal(1, grid.RowCount);
                    Assert.Equal("D-KUZU", grid.GetRowCellValue(0, "ProductCode"));
                    Assert.Equal(-2m, (decimal)grid.GetRowCellValue(0, "CurrentStock"));
                    dialog.Close();
                    return true;
                }, () => InvokeClick(Field<LabelControl>(form, "_lblCriticalStockValue")));
                // Proves the alert list did open once, so the assertions inside the callback
                // really ran.
                Assert.Single(dialogs);
            }
        }

        // ---- Lisans Bilgileri ----

        [Fact]
        public void LicenseInfoShowsTheTrialAndItsModulesReadOnly()
        {
            StartTrial();
            using (var form = new LicenseInfoForm())
            {
                form.Show();
                Application.DoEvents();
                Assert.Equal(LanguageManager.T("License.Info.TypeTrial"), Field<TextEdit>(form, "txtLicenseType").EditValue);
                // A freshly started trial reports 30 remaining days.
                Assert.Equal("30", Field<TextEdit>(form, "txtRemainingDays").EditValue);
                Assert.Equal(HardwareFingerprint.GetMachineId(), Field<TextEdit>(form, "txtMachineId").EditValue);

                var modules = Field<CheckedListBoxControl>(form, "chkModules");
                Assert.Equal(new[] { "Base", "Finance", "EDocument", "POS", "Reports" }, modules.Items.Select(i => (string)i.Value));
                Assert.All(modules.Items, i => Assert.Equal(CheckState.Checked, i.CheckState));

                // the list is read-only: unticking a module is refused
                modules.SetItemCheckState(1, CheckState.Unchecked);
                Assert.Equal(CheckState.Checked, modules.GetItemCheckState(1));
            }
        }

        [Fact]
        public void MenuItemsOfAModuleTheLicenceLacksAreNotAllowed()
        {
            StartTrial();
            Assert.True(LicenseModuleMap.IsModuleAllowed(AppPermission.Banks));
            Assert.True(LicenseModuleMap.IsModuleAllowed(AppPermission.POSCashier));

            // LicenseManager.Current is shared by every test, so its module list is kept here and
            // put back in finally.
            var current = LicenseManager.Current;
            var saved = current.Modules;
            try
            {
                // With only Base licensed, banking, POS and report items are refused, while
                // product and user management stay allowed.
                current.Modules = new List<string> { "Base" };
                Assert.False(LicenseModuleMap.IsModuleAllowed(AppPermission.Banks));
                Assert.False(LicenseModuleMap.IsModuleAllowed(AppPermission.POSCashier));
                Assert.False(LicenseModuleMap.IsModuleAllowed(AppPermission.Reports));
                Assert.True(LicenseModuleMap.IsModuleAllowed(AppPermission.Products));
                Assert.True(LicenseModuleMap.IsModuleAllowed(AppPermission.UserManagement));
            }
            finally
            {
                current.Modules = saved;
            }
        }

        // ---- Güncelleme Kontrol Et ----

        [Fact]
        public void UpdateCheckFindsTheNewReleaseAndRefusesItToATrialLicence()
        {
            StartTrial();
            using (var form = new UpdateCheckForm(true))
            {
                form.Show();
                var status = Field<LabelControl>(form, "lblStatus");
                // Waits until the check finishes and the status leaves the checking text, or 20
                // seconds pass.
                Pump(() => status.Text != LanguageManager.T("Update.Checking"));

                // A trial licence gets the insufficient-licence status, and the update button
                // stays disabled.
                Assert.Equal(LanguageManager.T("Update.LicenseInsufficient"), status.Text);
                Assert.False(Field<SimpleButton>(form, "btnUpdate").Enabled);
            }
        }

        [Fact]
        public void DownloadedUpdateIsVerifiedAndTheUpdaterPutsItsFilesInPlace()
        {
            var service = new UpdateService();
            // The async calls are waited on with GetAwaiter().GetResult() so they complete before
            // the next step.
            var info = service.CheckForUpdateAsync().GetAwaiter().GetResult();
            Assert.NotNull(info);
            Assert.True(info.IsNewerVersion);

            string zip = service.DownloadUpdateAsync(info).GetAwaiter().GetResult();
            Assert.True(File.Exists(zip));

            string appDir = Path.Combine(Path.GetTempPath(), "welrorex-app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(appDir);
            // An old release-notes file that the update has to overwrite.
            File.WriteAllText(Path.Combine(appDir, "WelroRex.ReleaseNotes.txt"), "eski");
            var main = typeof(WelroRex.Updater.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            int exitCode = (int)main.Invoke(null, new object[] { new[] { zip, appDir, Path.Combine(appDir, "WelroRexNotRunning.exe") } });

            Assert.Equal(0, exitCode);
            // The new notes start with the product name and the reported latest version, so they
            // came from the downloaded zip.
            Assert.StartsWith("WelroRex " + info.LatestVersion, File.ReadAllText(Path.Combine(appDir, "WelroRex.ReleaseNotes.txt")));
            // After installing, the updater has removed the downloaded zip.
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public void AnUpdateWhoseHashDoesNotMatchIsThrownAway()
        {
            var service = new UpdateService();
            var info = service.CheckForUpdateAsync().GetAwaiter().GetResult();
            // Replacing the expected hash with a different 64-character value makes the download
            // fail its hash check.
            info.Sha256Hash = new string('0', 64);

            var error = Assert.Throws<InvalidOperationException>(() => service.DownloadUpdateAsync(info).GetAwaiter().GetResult());
            Assert.Contains("hash", error.Message);
            // The rejected download is not left in the update folder under its version name.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "WelroRexUpdate", "WelroRex-" + info.LatestVersion + ".zip")));
        }

        // ---- Geri Bildirim ----

        [Fact]
        public void FeedbackIsSentToJiraAndKeptWithItsIssueKey()
        {
            SignIn(db.ConnectionString);
            // Points the feedback form at the local server's Jira path with a project key of WR.
            SetJira(StandIn + "/jira", "destek@welrorex.local", "token-1", "WR");
            // A short random suffix keeps the title unique, so Single below finds only this test's
            // row.
            string title = "Fatura listesi yavaş " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var messages = new List<string>();

            using (var form = new FeedbackForm())
            {
                form.Show();
                Field<ImageComboBoxEdit>(form, "cmbType").EditValue = FeedbackType.Suggestion;
                Field<TextEdit>(form, "txtTitle").Text = title;
                Field<MemoEdit>(form, "txtDescription").Text = "Liste 5 saniyede açılıyor.";
                Send(form, messages);
                // Success is seen as the form closing with DialogResult.OK.
                Pump(() => form.DialogResult == DialogResult.OK);
            }

            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var saved = ctx.feedbacks.Single(f => f.Title == title);
                Assert.Equal(FeedbackStatus.Sent, saved.Status);
                Assert.Equal(FeedbackType.Suggestion, saved.FeedbackType);
                Assert.Equal("tester", saved.UserLogin);
                // The issue key starts with the project key. The stored link is the Jira base plus
                // /browse/ and the key.
                Assert.StartsWith("WR-", saved.JiraIssueKey);
                Assert.Equal(StandIn + "/jira/browse/" + saved.JiraIssueKey, saved.JiraIssueUrl);
                Assert.Contains(saved.JiraIssueKey, messages.Single());

                // Reads the issue back from the local server to check the summary, issue type and
                // reporter it received.
                var issue = JObject.Parse(JiraGet(saved.JiraIssueKey));
                Assert.Equal(title, (string)issue["fields"]["summary"]);
                Assert.Equal("Task", (string)issue["fields"]["issuetype"]["name"]);
                Assert.Equal("destek@welrorex.local", (string)issue["reporter"]);
            }
        }

        [Fact]
        public void FeedbackWithoutJiraSettingsIsKeptLocallyAsNotSent()
        {
            SignIn(db.ConnectionString);
            // All four settings are set to empty strings, so the feedback is kept locally instead.
            SetJira("", "", "", "");
            string title = "Lisans talebi " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var messages = new List<string>();

            using (var form = new FeedbackForm())
            {
                form.Show();
                Field<ImageComboBoxEdit>(form, "cmbType").EditValue = FeedbackType.License;
                Field<TextEdit>(form, "txtTitle").Text = title;
                Field<MemoEdit>(form, "txtDescription").Text = "İki kullanıcılık lisans istiyoruz.";
                Send(form, messages);
                // Waits for the message box that reports local saving.
                Pump(() => messages.Count > 0);
            }

            Assert.Contains("lokal olarak kaydedildi", messages.Single());
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var saved = ctx.feedbacks.Single(f => f.Title == title);
                Assert.Equal(FeedbackStatus.Failed, saved.Status);
                // Even unsent, the record stores the machine id as its licence info, and it has no
                // issue key.
                Assert.Equal("MachineId: " + HardwareFingerprint.GetMachineId(), saved.LicenseInfo);
                Assert.Null(saved.JiraIssueKey);
            }
        }

        [Fact]
        public void FeedbackWithoutATitleIsRefusedAndNothingIsSaved()
        {
            SignIn(db.ConnectionString);
            var messages = new List<string>();
            // The row count taken before sending shows that the refused form adds no row.
            int before = Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM Bravatix_Feedbacks"));

            using (var form = new FeedbackForm())
            {
                form.Show();
                Field<MemoEdit>(form, "txtDescription").Text = "Başlıksız bildirim";
                Send(form, messages);
            }

            Assert.Equal(new[] { "Lütfen bir başlık girin." }, messages);
            Assert.Equal(before, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM Bravatix_Feedbacks")));
        }

        // ---- REST API Servisi ----

        [Fact]
        public void ApiServiceFormShowsTheServiceStateAndRefusesToInstallWithoutTheApiProgram()
        {
            var messages = new List<KasMessageForm>();
            using (var form = new ApiServiceForm())
            {
                form.Show();
                Application.DoEvents();
                // With no API program file present, the form shows that state, the service name
                // and the URL, and it disables installing.
                Assert.Equal("API dosyası bulunamadı", Field<LabelControl>(form, "lblStatus").Text);
                Assert.Equal("WelroRexAPI", Field<LabelControl>(form, "lblServiceName").Text);
                Assert.Equal("http://localhost:5050", Field<LabelControl>(form, "lblApiUrl").Text);
                Assert.False(Field<SimpleButton>(form, "btnInstall").Enabled);

                WithDialogs(dialog =>
                {
                    if (!(dialog is KasMessageForm box)) return false;
                    messages.Add(box);
                    box.Answer(DialogResult.OK);
                    return true;
                }, () => InvokeHandler(form, "BtnInstall_Click"));
            }
            Assert.Contains("API çalıştırılabilir dosyası bulunamadı", messages.Single().Message);
        }

        // ---- helpers ----

        internal static int SignIn(string connectionString)
        {
            // A new Guid seeds each Random so that calls close together do not share a seed. Next
            // excludes 999999.
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            MainForm.ConnectionString = connectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Test Şirketi");
            return companyId;
        }

        /// <summary>A firm, a sales invoice of two products today, a purchase invoice today; one product under its minimum.</summary>
        private static void SeedTrade(string connectionString, int companyId)
        {
            using (var ctx = new SuiteDbContext(connectionString))
            {
                var firm = new Firm { Code = "DB-1", Definition = "Dashboard Ticaret", Status = true, CompanyId = companyId };
                ctx.firms.Add(firm);
                var warehouse = new Warehouse { Code = "AD" + companyId, Name = "Ana Depo", CompanyId = companyId, IsActive = true };
                ctx.warehouses.Add(warehouse);
                var kuzu = new Product { Code = "D-KUZU", Name = "Kuzu But", Status = true, CompanyId = companyId, MinimumStock = 5m };
                var dana = new Product { Code = "D-DANA", Name = "Dana Kıyma", Status = true, CompanyId = companyId, MinimumStock = 1m };
                ctx.products.Add(kuzu);
                ctx.products.Add(dana);
                ctx.SaveChanges();

                // Both invoices are dated today, so they count toward today's figures and this
                // month's.
                var sale = new Invoice { InvoiceNumber = "SF-D1", InvoiceDate = DateTime.Today, InvoiceType = InvoiceType.Satis, FirmId = firm.ID, WarehouseId = warehouse.ID, CompanyId = companyId, Status = true, CreateDate = DateTime.Now };
                var purchase = new Invoice { InvoiceNumber = "AF-D1", InvoiceDate = DateTime.Today, InvoiceType = InvoiceType.Alis, FirmId = firm.ID, WarehouseId = warehouse.ID, CompanyId = companyId, Status = true, CreateDate = DateTime.Now };
                ctx.invoices.Add(sale);
                ctx.invoices.Add(purchase);
                // Saved before the lines so the invoices have IDs for InvoiceId.
                ctx.SaveChanges();
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = sale.ID, LineNr = 1, ItemType = 1, ProductId = kuzu.ID, Quantity = 2m, UnitPrice = 100m, VatRate = 20 });
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = sale.ID, LineNr = 2, ItemType = 1, ProductId = dana.ID, Quantity = 1m, UnitPrice = 300m, VatRate = 20 });
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = purchase.ID, LineNr = 1, ItemType = 1, ProductId = dana.ID, Quantity = 4m, UnitPrice = 50m, VatRate = 20 });
                ctx.SaveChanges();
            }
        }

        /// <summary>A fresh machine's licence: the program's own 30-day trial (the licence server stand-in refuses).</summary>
        private static void StartTrial()
        {
            var dataHome = Path.Combine(Path.GetTempPath(), "welrorex-lic-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataHome);
            // XDG_DATA_HOME is set to a new empty folder before loading, so each call starts
            // without stored data in that folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            Assert.True(LicenseManager.LoadOrActivateTrial());
            Assert.True(LicenseManager.IsTrial);
        }

        private void SetJira(string url, string email, string token, string project)
        {
            // Each parameter row is changed in place. UPDATE adds nothing when a code has no row.
            foreach (var kv in new Dictionary<string, string> { { "JIRA_URL", url }, { "JIRA_EMAIL", email }, { "JIRA_API_TOKEN", token }, { "JIRA_PROJECT_KEY", project } })
                db.Scalar("UPDATE Bravatix_Parameters SET [Value] = N'" + kv.Value + "' WHERE [Code] = N'" + kv.Key + "'");
        }

        private static string JiraGet(string key)
        {
            using (var client = new WebClient())
            {
                client.Encoding = System.Text.Encoding.UTF8;
                // A Basic authentication header built from a fixed user and password.
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("test:test"));
                return client.DownloadString(StandIn + "/jira/rest/api/2/issue/" + key);
            }
        }

        /// <summary>Clicks Gönder; the program's message boxes are recorded and answered OK.</summary>
        private static void Send(FeedbackForm form, List<string> messages)
        {
            // Only DevExpress message boxes are recorded and answered OK; other dialogs are left
            // as they are.
            EventHandler handler = (sender, e) =>
            {
                if (sender is XtraMessageBox.MessageBoxForm box)
                {
                    messages.Add(box.Message);
                    box.DialogResult = DialogResult.OK;
                }
            };
            XtraForm.DialogShown += handler;
            try
            {
                Field<SimpleButton>(form, "btnSend").PerformClick();
                // Returns once a message has been shown or the form has closed with OK, whichever
                // comes first, or after 20 seconds.
                Pump(() => messages.Count > 0 || form.DialogResult == DialogResult.OK);
            }
            finally
            {
                // Removed in finally because DialogShown is static and would otherwise also catch
                // dialogs of later tests.
                XtraForm.DialogShown -= handler;
            }
        }

        /// <summary>
        /// OnClick is protected, so reflection raises Click on controls such as labels that lack
        /// PerformClick.
        /// </summary>
        private static void InvokeClick(Control control) =>
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });

        /// <summary>
        /// Calls a private event handler by name with a null sender and empty event arguments.
        /// </summary>
        private static void InvokeHandler(Form form, string name) =>
            form.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });

        private static T Field<T>(object owner, string name)
        {
            // Walks up the base types because GetField on a type does not return private fields
            // declared in its base class.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            // Throws when no type in the chain declares the field, so a renamed control fails
            // loudly.
            throw new InvalidOperationException(name + " not found");
        }

        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Runs the message loop every 10 ms until done is true or 20 seconds pass. It does not
            // throw on timeout; the assertions that follow report the hang.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // One more pass after done turns true lets handlers queued by the last change run
            // before the caller reads controls.
            Application.DoEvents();
        }

        /// <summary>Runs an action; a dialog the handler does not take is cancelled.</summary>
        private static void WithDialogs(Func<Form, bool> handle, Action action)
        {
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                // A dialog the handler declines gets Cancel, so it closes and the action can go
                // on.
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                // Removed in finally because DialogShown is static and would otherwise also catch
                // dialogs of later tests.
                XtraForm.DialogShown -= handler;
            }
        }
    }
}

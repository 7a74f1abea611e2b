/*
 * Drives the e-document settings form, background worker and monitor form end to end in xUnit.
 * Tests fill the provider settings form and seed firms, approved invoices and outbox rows directly
 * through SuiteDbContext. They then run an EDocumentIntegrationWorker for a bounded time and check
 * the database, the monitor's grids and what the server at StandIn received. Everything rests on
 * static state: the constructor sets MainForm.ConnectionString and the session, the worker reads
 * MainForm.ActiveCompanyId, and WithMessages hooks the static XtraForm.DialogShown event to read
 * and answer each dialog. Private controls are reached by name through Field, and Pump keeps the
 * message loop turning while a button's work completes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Newtonsoft.Json.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.EDocument;
using WelroRex.Helpers;
using WelroRex.Integrations.EDoc;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>E-documents: the provider settings (Ayarlar › E-Belge Ayarları), the background worker Program.Main starts
    /// for the login company, and the monitor (Muhasebe &amp; Entegrasyon › Evrak İzleme), against the İzibiz stand-in
    /// (stubs/Servers, /izibiz) on a database of their own prepared by the program's start-up code.</summary>
    public class EDocumentsTests : IClassFixture<CompanyDatabase>
    {
        /// <summary>
        /// Shared by every test in the class through IClassFixture, so outbox, inbox and alias rows
        /// left by one test are still there for the next; tests that count rows allow for this.
        /// </summary>
        private readonly CompanyDatabase db;
        private readonly int companyId;

        /// <summary>
        /// Runs before each test. It resets the static connection string and session, which the
        /// first settings test points at a database of its own, so the other tests start on the
        /// fixture database and its first company.
        /// </summary>
        public EDocumentsTests(CompanyDatabase db)
        {
            this.db = db;
            // Loads the Turkish texts so LanguageManager.T returns the same strings the forms
            // show, which the message assertions compare against.
            LanguageManager.Initialize("tr");
            // the first company, for which CompanySchema seeds the active provider setting
            companyId = Convert.ToInt32(db.Scalar("SELECT MIN(ID) FROM Bravatix_Companies"));
            // Forms read this static value, so it must be set before any form is created.
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Test Şirketi");
        }

        /// <summary>
        /// Base address of the local HTTP server the tests talk to; the port comes from
        /// WELROREX_STANDIN_PORT and falls back to 18080 when the variable is unset.
        /// </summary>
        private static string StandIn => "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("WELROREX_STANDIN_PORT") ?? "18080");

        // ---- Ayarlar › E-Belge Ayarları ----

        [Fact]
        public void SettingsShowTheSeededRowPointItAtTheStandInTestTheConnectionAndSave()
        {
            // the seeded row as start-up leaves it: a database of its own
            var db = new CompanyDatabase();
            // The local db and companyId hide the fields. The static connection string stays on
            // this database until the next test's constructor resets it.
            MainForm.ConnectionString = db.ConnectionString;
            int companyId = Convert.ToInt32(db.Scalar("SELECT MIN(ID) FROM Bravatix_Companies"));
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Test Şirketi");
            // The seeded row's ID is kept so the checks after saving can show the form updated
            // this row rather than adding a second one.
            int seededId = Convert.ToInt32(db.Scalar("SELECT ID FROM Bravatix_EDocumentProviderSettings WHERE CompanyId = " + companyId));
            var messages = new List<string>();
            using (var form = new EDocumentProviderSettingsForm())
            {
                form.Show();
                // One DoEvents after Show lets the form's load handlers fill the controls from the
                // seeded row before they are read.
                Application.DoEvents();
                Assert.Equal("https://apitest.izibiz.com.tr", Field<TextEdit>(form, "txtServiceUrl").Text);
                Assert.True(Field<CheckEdit>(form, "chkIsActive").Checked);

                Field<TextEdit>(form, "txtServiceUrl").Text = StandIn + "/izibiz";
                // A random user name per run keeps this test's data on the server apart from other
                // tests.
                Field<TextEdit>(form, "txtUserName").Text = "ayar-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                Field<TextEdit>(form, "txtPassword").Text = "gizli";
                WithMessages(messages, () =>
                {
                    Field<SimpleButton>(form, "btnTestConnection").PerformClick();
                    // The connection test's message may only appear after later message-loop
                    // turns, so Pump runs inside WithMessages until one message is noted.
                    Pump(() => messages.Count > 0);
                });
                // Exactly one message is expected: the success text, with no error dialog before
                // it.
                Assert.Equal(new[] { LanguageManager.T("EDocument.TestConnectionSuccess") }, messages);

                WithMessages(messages, () => Field<SimpleButton>(form, "btnSave").PerformClick());
                Assert.Equal(LanguageManager.T("EDocument.SettingsSaved"), messages.Last());
            }

            // After saving, there is still one row for the company, and the new URL and password
            // are on the seeded row's ID.
            Assert.Equal(1, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM Bravatix_EDocumentProviderSettings WHERE CompanyId = " + companyId)));
            Assert.Equal(StandIn + "/izibiz", db.Scalar("SELECT ServiceUrl FROM Bravatix_EDocumentProviderSettings WHERE ID = " + seededId));
            Assert.Equal("gizli", db.Scalar("SELECT Password FROM Bravatix_EDocumentProviderSettings WHERE ID = " + seededId));
        }

        [Fact]
        public void SettingsConnectionTestWithoutAPasswordShowsTheProvidersRefusalAndSavesNothing()
        {
            // The stored password is read before the attempt and compared at the end, showing that
            // testing a connection writes nothing.
            object before = db.Scalar("SELECT Password FROM Bravatix_EDocumentProviderSettings WHERE CompanyId = " + companyId);
            var messages = new List<string>();
            using (var form = new EDocumentProviderSettingsForm())
            {
                form.Show();
                Application.DoEvents();
                Field<TextEdit>(form, "txtServiceUrl").Text = StandIn + "/izibiz";
                Field<TextEdit>(form, "txtUserName").Text = "kullanici";
                // An empty password makes the server refuse the login.
                Field<TextEdit>(form, "txtPassword").Text = "";
                WithMessages(messages, () =>
                {
                    Field<SimpleButton>(form, "btnTestConnection").PerformClick();
                    Pump(() => messages.Count > 0);
                });
            }
            // The expected text is the localized failure format with the provider's own refusal
            // message inserted as its argument.
            Assert.Equal(new[] { string.Format(LanguageManager.T("EDocument.TestConnectionFailed"), "Kullanıcı adı veya şifre hatalı.") }, messages);
            Assert.Equal(before, db.Scalar("SELECT Password FROM Bravatix_EDocumentProviderSettings WHERE CompanyId = " + companyId));
        }

        // ---- worker + Evrak İzleme ----

        [Fact]
        public void AnApprovedInvoiceGoesOutThroughTheWorkerAndAnInboxInvoiceIsAcceptedFromTheMonitor()
        {
            // An active setting with a new user means this user's inbox on the server holds only
            // the documents given to a fresh user.
            string user = PointSettingAtStandIn(true);
            var firm = AddFirm("1234567890");
            int invoiceId = AddApprovedInvoice(firm.ID);
            // The row is queued as PENDING with NextRetryDate set to now, so the worker's first
            // pass picks it up.
            var outbox = Queue(invoiceId);

            // Waits for both parts of the pass: the outbox row reaching FINAL_SUCCEED and the
            // inbox pull bringing in at least three documents.
            RunWorkerUntil(() => Outbox(outbox.ID).Status == "FINAL_SUCCEED" && InboxCount() >= 3);

            // the provider got the UBL of the invoice: 2 x 100 + 3 x 50 at 20 % VAT = 420
            var sent = StandInGet(user, "documents/outgoing/" + outbox.DocumentUuid);
            Assert.Equal(outbox.DocumentId, (string)sent["documentId"]);
            Assert.Equal("1234567890", (string)sent["receiverVkn"]);
            Assert.Equal(420m, (decimal)sent["payableAmount"]);
            Assert.Equal("TEMELFATURA", (string)sent["profileId"]); // sent before the pass fetched the alias list
            var saved = Outbox(outbox.ID);
            // The provider's transaction id is written back to the outbox row as IntTxnId.
            Assert.Equal((string)sent["txnId"], saved.IntTxnId);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // Single requires exactly one status history row for the document UUID after the
                // pass.
                var history = ctx.eDocumentStatusHistory.Single(h => h.DocumentUuid == outbox.DocumentUuid);
                Assert.Equal("SUCCEED", history.StatusCode);
                Assert.Equal("1300", history.GibStatusCode);
            }

            var messages = new List<string>();
            using (var form = new EDocumentMonitorForm())
            {
                form.Show();
                Application.DoEvents();
                // The grid's MainView is cast to GridView so rows can be looked up by the ID
                // column; LocateByValue returns a negative handle when the row is absent.
                var outView = (GridView)Field<GridControl>(form, "gridOutbox").MainView;
                int row = outView.LocateByValue("ID", outbox.ID);
                Assert.True(row >= 0);
                Assert.Equal("FINAL_SUCCEED", outView.GetRowCellValue(row, "Status"));

                var inView = (GridView)Field<GridControl>(form, "gridInbox").MainView;
                // Row handles 0 to RowCount-1 yield the bound EDocumentInbox objects, so the test
                // sees what the form loaded.
                var inboxRows = Enumerable.Range(0, inView.RowCount).Select(h => (EDocumentInbox)inView.GetRow(h)).ToList();
                // Single expects exactly one TICARIFATURA document among the company's inbox rows.
                var commercial = inboxRows.Single(r => r.ProfileId == "TICARIFATURA");
                Assert.Equal("PENDING", commercial.ResponseStatus);
                Assert.Equal("SENT", commercial.ReadMarkStatus);
                Assert.Equal(1180m, commercial.TotalAmount);

                // Clearing first makes the button act on exactly one selected row; the count
                // argument of 1 in ResponseSuccess depends on this.
                inView.ClearSelection();
                inView.SelectRow(inView.LocateByValue("ID", commercial.ID));
                WithMessages(messages, () =>
                {
                    Field<SimpleButton>(form, "btnAcceptInvoice").PerformClick();
                    // Two messages are awaited. WithMessages answers each one, and the assertion
                    // reads the second, which carries the count of answered invoices and the
                    // action name.
                    Pump(() => messages.Count >= 2);
                });
                Assert.Equal(string.Format(LanguageManager.T("Form.EDocument.ResponseSuccess"), 1, LanguageManager.T("Form.EDocument.AcceptInvoice")), messages[1]);

                using (var ctx = new SuiteDbContext(db.ConnectionString))
                    Assert.Equal("ACCEPTED", ctx.eDocumentInbox.Single(x => x.ID == commercial.ID).ResponseStatus);
                Assert.Equal("KABUL", (string)StandInGet(user, "documents/incoming/" + commercial.DocumentUuid)["response"]["responseType"]);
            }
        }

        [Fact]
        public void WithoutAnActiveSettingTheWorkerKeepsTheInvoiceAndTheMonitorResendsItOnceTheSettingIsActive()
        {
            // With the setting inactive, the worker finds no active provider setting for the
            // company.
            PointSettingAtStandIn(false);
            var firm = AddFirm("9876543210");
            var outbox = Queue(AddApprovedInvoice(firm.ID));

            // no active setting: the factory gives the null client, the row waits for a retry with its message
            RunWorkerUntil(() => Outbox(outbox.ID).Status == "RETRY");
            // RETRY with a future NextRetryDate means the row stays queued with its error rather
            // than being dropped.
            var waiting = Outbox(outbox.ID);
            Assert.StartsWith("Bu şirket için E-Fatura sistemi ayarı bulunamadı", waiting.LastError);
            Assert.True(waiting.NextRetryDate > DateTime.Now);

            // Reactivating the setting alone does not resend the row, because its NextRetryDate is
            // still in the future until the monitor's retry button changes it.
            PointSettingAtStandIn(true);
            var messages = new List<string>();
            using (var form = new EDocumentMonitorForm())
            {
                form.Show();
                Application.DoEvents();
                var view = (GridView)Field<GridControl>(form, "gridOutbox").MainView;
                view.ClearSelection();
                view.SelectRow(view.LocateByValue("ID", outbox.ID));
                WithMessages(messages, () => Field<SimpleButton>(form, "btnRetrySelected").PerformClick());
                // RetryQueued is formatted with the number of rows queued, here the one selected
                // row.
                Assert.Equal(string.Format(LanguageManager.T("Form.EDocument.RetryQueued"), 1), messages.Last());
            }
            // The button makes the row due at once, so the next worker pass sends it without
            // waiting out the delay.
            Assert.True(Outbox(outbox.ID).NextRetryDate <= DateTime.Now);

            RunWorkerUntil(() => Outbox(outbox.ID).Status == "FINAL_SUCCEED");
            // RetryCount reads 2 once the row has gone out after the pass without a setting.
            Assert.Equal(2, Outbox(outbox.ID).RetryCount);
        }

        [Fact]
        public void TheMonitorRefusesToAnswerABasicInvoiceAndChangesNothing()
        {
            PointSettingAtStandIn(true);
            int before = InboxCount(); // other tests' passes may have filled the inbox already: wait for this user's 3
            // Also waits until every inbox row of the company has ReadMarkStatus SENT before the
            // form loads them.
            RunWorkerUntil(() => InboxCount() >= before + 3 && Inbox().All(x => x.ReadMarkStatus == "SENT"));
            var messages = new List<string>();
            using (var form = new EDocumentMonitorForm())
            {
                form.Show();
                Application.DoEvents();
                var view = (GridView)Field<GridControl>(form, "gridInbox").MainView;
                // First rather than Single, because inbox rows from other tests' users may include
                // more than one TEMELFATURA document.
                var basic = Enumerable.Range(0, view.RowCount).Select(h => (EDocumentInbox)view.GetRow(h)).First(r => r.ProfileId == "TEMELFATURA");
                view.ClearSelection();
                view.SelectRow(view.LocateByValue("ID", basic.ID));
                WithMessages(messages, () => Field<SimpleButton>(form, "btnRejectInvoice").PerformClick());
                // Only the refusal message appears, with no confirmation question before it.
                Assert.Equal(new[] { LanguageManager.T("Form.EDocument.OnlyCommercialInvoiceResponseAllowed") }, messages);
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    var row = ctx.eDocumentInbox.Single(x => x.ID == basic.ID);
                    // Neither ResponseStatus nor ResponseDate is set, so the refusal happens
                    // before anything is written.
                    Assert.Null(row.ResponseStatus);
                    Assert.Null(row.ResponseDate);
                }
            }
        }

        [Fact]
        public void AWorkerPassFillsTheAliasCacheWithTheProvidersAliasList()
        {
            PointSettingAtStandIn(true);
            // Emptying the table ensures the count of 12 below comes only from this pass.
            db.Scalar("DELETE FROM Bravatix_EDocumentAliasCaches"); // other tests' passes may have filled it
            // the stand-in lists 3 registered users, each with a PK and a GB alias, for invoices and for despatch advices
            RunWorkerUntil(() => AliasCache().Count >= 12);
            var cache = AliasCache();
            Assert.Equal(12, cache.Count);
            var expected = from vkn in new[] { "1111111111", "1234567890", "9876543210" }
                           from type in new[] { "DESPATCHADVICE", "INVOICE" }
                           from aliasType in new[] { "GB", "PK" }
                           select $"{vkn} {type} {aliasType} urn:mail:{(type == "INVOICE" ? "fatura" : "irsaliye")}{aliasType.ToLowerInvariant()}@{vkn}.example";
            // Both sides are sorted ordinally, so the comparison ignores the order in which rows
            // come back.
            Assert.Equal(expected.OrderBy(x => x, StringComparer.Ordinal),
                         cache.Select(a => $"{a.Vkn} {a.DocumentType} {a.AliasType} {a.Alias}").OrderBy(x => x, StringComparer.Ordinal));
            var first = cache.First(a => a.Vkn == "1234567890" && a.DocumentType == "INVOICE" && a.AliasType == "PK");
            Assert.Equal("Örnek Tedarik A.Ş.", first.Title);
            Assert.Equal(new DateTime(2020, 1, 2), first.RegisterTime);
            Assert.True(first.IsActive);
            // A LastSyncDate within the last five minutes shows the row was written by this pass.
            Assert.True(first.LastSyncDate > DateTime.Now.AddMinutes(-5));
        }

        private List<EDocumentAliasCache> AliasCache()
        {
            // AsNoTracking with a new context reads fresh values on every call.
            using (var ctx = new SuiteDbContext(db.ConnectionString))
                return ctx.eDocumentAliasCache.AsNoTracking().ToList();
        }

        // ---- helpers ----

        /// <summary>Points the company's provider setting at the stand-in as the settings form does; a user of its own
        /// gives a fresh stand-in inbox.</summary>
        private string PointSettingAtStandIn(bool active)
        {
            string user = "edoc-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var messages = new List<string>();
            using (var form = new EDocumentProviderSettingsForm())
            {
                form.Show();
                Application.DoEvents();
                Field<TextEdit>(form, "txtServiceUrl").Text = StandIn + "/izibiz";
                Field<TextEdit>(form, "txtUserName").Text = user;
                Field<TextEdit>(form, "txtPassword").Text = "gizli";
                // Sender identifier 1111111111 is one of the three registered users in the
                // server's alias list.
                Field<TextEdit>(form, "txtSenderIdentifier").Text = "1111111111";
                // The active flag decides whether the worker finds a setting for the company.
                Field<CheckEdit>(form, "chkIsActive").Checked = active;
                // Messages shown on save are answered and collected but not checked here.
                WithMessages(messages, () => Field<SimpleButton>(form, "btnSave").PerformClick());
            }
            return user;
        }

        private Firm AddFirm(string taxNumber)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // A random code keeps firms from repeated runs apart, and the firm belongs to the
                // login company the worker runs for.
                var firm = new Firm { Code = "ED-" + Guid.NewGuid().ToString("N").Substring(0, 6), Definition = "E-Belge Alıcısı", TaxNumber = taxNumber, TaxOffice = "Kadıköy", Status = true, CompanyId = companyId };
                ctx.firms.Add(firm);
                ctx.SaveChanges();
                return firm;
            }
        }

        /// <summary>An approved (Status) sales invoice of two lines, as the invoice screen saves it.</summary>
        private int AddApprovedInvoice(int firmId)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var invoice = new Invoice
                {
                    InvoiceNumber = "EF" + Guid.NewGuid().ToString("N").Substring(0, 8),
                    InvoiceDate = DateTime.Today,
                    InvoiceType = InvoiceType.Satis,
                    FirmId = firmId,
                    CompanyId = companyId,
                    Status = true,
                    CreateDate = DateTime.Now,
                    CreatedBy = "tester"
                };
                ctx.invoices.Add(invoice);
                // The first SaveChanges assigns invoice.ID, which the detail lines need as their
                // InvoiceId.
                ctx.SaveChanges();
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = invoice.ID, LineNr = 1, Quantity = 2m, UnitPrice = 100m, VatRate = 20m, Description = "Dana Kıyma" });
                ctx.invoiceDetails.Add(new InvoiceDetail { InvoiceId = invoice.ID, LineNr = 2, Quantity = 3m, UnitPrice = 50m, VatRate = 20m, Description = "Kuzu But" });
                ctx.SaveChanges();
                return invoice.ID;
            }
        }

        /// <summary>Queues the invoice for the e-invoice system the way the invoice list's "send" button does.</summary>
        private EDocumentOutbox Queue(int invoiceId)
        {
            // One timestamp is used for NextRetryDate, the client transaction id and both dates,
            // so they match and the row is due immediately.
            DateTime now = DateTime.Now;
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var row = new EDocumentOutbox
                {
                    DocumentType = "INVOICE",
                    SourceDocumentId = invoiceId,
                    DocumentUuid = Guid.NewGuid().ToString("D"),
                    DocumentId = DocumentNumberator.GetNextNumber(db.ConnectionString, "EDOC-INVOICE", DateTime.Today, "EKF", 9, "", true),
                    Direction = "OUT",
                    Status = "PENDING",
                    NextRetryDate = now,
                    ClientTxnId = $"INV-{invoiceId}-{now:yyyyMMddHHmmss}",
                    CreateDate = now,
                    UpdateDate = now,
                    CompanyId = companyId
                };
                ctx.eDocumentOutbox.Add(row);
                ctx.SaveChanges();
                return row;
            }
        }

        /// <summary>Starts the worker as Program.Main does, for the login company, until its first pass has done the work.</summary>
        private void RunWorkerUntil(Func<bool> done)
        {
            // The using block disposes the worker once polling stops; the company id is the one
            // set by SetAuthenticatedSession.
            using (var worker = new EDocumentIntegrationWorker(db.ConnectionString, MainForm.ActiveCompanyId, null))
            {
                worker.Start();
                var watch = Stopwatch.StartNew();
                // Polls the condition every 200 ms for at most 25 seconds.
                while (!done() && watch.Elapsed < TimeSpan.FromSeconds(25))
                    System.Threading.Thread.Sleep(200);
            }
            // The condition is checked once more after disposal, so a timeout fails with this
            // message instead of passing silently.
            Assert.True(done(), "the e-document worker did not finish its pass");
        }

        private EDocumentOutbox Outbox(int id)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
                return ctx.eDocumentOutbox.AsNoTracking().Single(x => x.ID == id);
        }

        private List<EDocumentInbox> Inbox()
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
                return ctx.eDocumentInbox.AsNoTracking().Where(x => x.CompanyId == companyId).ToList();
        }

        private int InboxCount() => Inbox().Count;

        /// <summary>Reads a document back from the stand-in, as the given provider user.</summary>
        private static JObject StandInGet(string user, string path)
        {
            using (var client = new WebClient())
            {
                // UTF-8 so Turkish text in the responses decodes correctly.
                client.Encoding = System.Text.Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Posts the credentials as JSON to get a token, then sends it as a bearer header
                // when requesting the path under /izibiz/v1.
                var login = JObject.Parse(client.UploadString(StandIn + "/izibiz/v1/auth/token", new JObject { ["username"] = user, ["password"] = "x" }.ToString()));
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + (string)login["token"];
                return JObject.Parse(client.DownloadString(StandIn + "/izibiz/v1/" + path));
            }
        }

        /// <summary>Runs an action; each message the program shows (KasMessageForm or XtraMessageBox) is noted and
        /// answered Yes / OK.</summary>
        private static void WithMessages(List<string> messages, Action action)
        {
            // Any other dialog, or a KasMessageForm whose Answer returns false, is closed with
            // Cancel.
            EventHandler handler = (sender, e) =>
            {
                if (sender is KasMessageForm box)
                {
                    messages.Add(Field<LabelControl>(box, "lblMessage").Text);
                    // OK-only boxes are answered OK and any other button set is answered Yes,
                    // which accepts confirmation questions.
                    if (box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes)) return;
                }
                else if (sender is XtraMessageBox.MessageBoxForm xbox)
                {
                    messages.Add(xbox.Message);
                    xbox.DialogResult = DialogResult.OK;
                    return;
                }
                ((Form)sender).DialogResult = DialogResult.Cancel;
            };
            // DialogShown is static, so the handler is removed in finally to stop it answering
            // dialogs in later tests, even if the action throws.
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

        private static T Field<T>(object owner, string name)
        {
            // Walks up the base types because GetField with NonPublic does not return private
            // fields declared on a base class.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            // A missing control fails with its name instead of a null reference later.
            throw new InvalidOperationException(name + " not found");
        }

        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Runs the message loop every 10 ms until done or until 20 seconds pass, then once
            // more so events queued by the last step are handled.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Application.DoEvents();
        }
    }
}

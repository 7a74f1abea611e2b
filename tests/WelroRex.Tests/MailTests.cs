/*
 * Sends offers by e-mail through the real forms against a database and an SMTP server, then checks
 * what the server stored as .eml files in MailDir. Each test first saves the mail settings through
 * MailAyarForm and seeds a firm and an offer with SuiteDbContext or ManuelOfferService. It takes a
 * snapshot of the stored mail files, then clicks through the forms while WithDialogs answers every
 * message box and passes any other modal dialog to a handler written for that test. Afterwards it
 * checks the recorded message texts, the single new .eml file (attachment compared byte for byte
 * with the generated PDF) and the send fields saved on the offer. The constructor sets the static
 * session on MainForm, which every opened form relies on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// Sending offers by e-mail: OfferShowForm (from FirmListForm and OfferHistoryForm) and
    /// ManuelOfferProcessForm, with the mail settings MailAyarForm keeps pointed at the SMTP stand-in (stubs/Smtp),
    /// whose stored .eml files are read back. A database of their own: the send paths take the first mail settings
    /// row of the database, whatever its company.
    /// </summary>
    public class MailTests : IClassFixture<CompanyDatabase>
    {
        /// <summary>
        /// Company the session signs into; every seeded firm, product, category and link row is
        /// stamped with it.
        /// </summary>
        private const int CompanyId = 2323;
        /// <summary>
        /// Folder that StoredMails scans for received messages; the environment variable takes
        /// precedence over a folder under the user's temp path.
        /// </summary>
        private static readonly string MailDir = Environment.GetEnvironmentVariable("WELROREX_SMTP_MAILDIR")
            ?? Path.Combine(Path.GetTempPath(), "welrorex-smtp-mail");
        /// <summary>
        /// Written into the settings as the sender and login; AssertMail also expects it in the
        /// From header.
        /// </summary>
        private static readonly string MailUser = Environment.GetEnvironmentVariable("WELROREX_SMTP_USER") ?? "teklif@welrorex.test";
        private static readonly string MailPassword = Environment.GetEnvironmentVariable("WELROREX_SMTP_PASSWORD") ?? "MailSifre!2026";
        /// <summary>
        /// Parsed once when the class is first used, so a non-numeric WELROREX_SMTP_PORT makes the
        /// type initializer throw before any test runs.
        /// </summary>
        private static readonly int MailPort = int.Parse(Environment.GetEnvironmentVariable("WELROREX_SMTP_PORT") ?? "18025");
        private readonly CompanyDatabase db;

        /// <summary>
        /// xUnit creates a new instance for each test, so the language and the static session
        /// (connection string, user, company) are set again before every test. The expected texts
        /// below come from LanguageManager.T and follow the Turkish set chosen here.
        /// </summary>
        public MailTests(CompanyDatabase db)
        {
            this.db = db;
            LanguageManager.Initialize("tr");
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", CompanyId, "Posta Şirketi");
        }

        [Fact]
        public void OfferFromTheFirmListIsMailedWithItsPdfAndTheHistoryShowsTheAddress()
        {
            PointMailSettings(MailPassword);
            var firm = AddFirm("ML-001", "Posta Kebapçısı", "satin@kebapci-posta.example");
            AddPricedProduct("Dana", "ML-KIYMA", "Dana Kıyma", 420m);
            var messages = new List<KasMessageForm>();
            // Snapshot of the .eml files already present; Except against it later leaves only the
            // mails this test produced, even when earlier tests or runs left files behind.
            var before = StoredMails();

            using (var list = OpenList(new FirmListForm()))
            {
                var view = MainView(list);
                // The grid fills asynchronously, and LocateByValue gives a negative handle until
                // the row exists, so focusing waits for it.
                Pump(() => view.LocateByValue("Code", "ML-001") >= 0);
                view.FocusedRowHandle = view.LocateByValue("Code", "ML-001");
                ((SimpleButton)Find(list, "btnOfferSend")).PerformClick();
                // PerformClick returns before the offer form is handled, so the form is taken from
                // OpenForms rather than through the dialog hook; Single fails if none or several
                // are open.
                var show = Application.OpenForms.OfType<OfferShowForm>().Single();
                try
                {
                    Pump(() => show.IsHandleCreated);
                    // The handler d => false cancels any dialog other than a message box; the
                    // confirmation is answered Yes by WithDialogs, so the send goes ahead.
                    WithDialogs(messages, d => false, () => ((SimpleButton)Find(show, "btnOfferSend")).PerformClick());
                    Assert.Equal(new[]
                    {
                        string.Format(LanguageManager.T("Form.Offer.EmailConfirmSingle"), firm.Email),
                        LanguageManager.T("Form.Offer.EmailSentSuccess")
                    }, messages.Select(m => m.Message));

                    // Assert.Single requires exactly one new mail file since the snapshot.
                    var mail = Assert.Single(StoredMails().Except(before));
                    // pdfFilePath is read from the form's non-public field so the attachment is
                    // compared with the very file this form produced.
                    AssertMail(mail, firm.Email, Field<string>(show, "pdfFilePath"));
                }
                finally
                {
                    // Closed in finally so that a failed assertion does not leave the form open
                    // for the history step or for later tests.
                    show.Close();
                }

                // the sent offer is saved with the address it went to, and the history shows it
                using (var ctx = new SuiteDbContext(db.ConnectionString))
                {
                    // Single also checks that the send created exactly one offer row for this
                    // firm.
                    var offer = ctx.offers.Single(o => o.FirmID == firm.ID);
                    Assert.Equal(firm.Email, offer.MailSendTo);
                    Assert.NotNull(offer.MailSendTime);
                }
                view.FocusedRowHandle = view.LocateByValue("Code", "ML-001");
                string shownAddress = null;
                // The history form is shown modally: the handler reads MailAdres from its first
                // grid row while it is shown, then returns false so it is cancelled and the button
                // click returns.
                WithDialogs(messages, dialog =>
                {
                    if (!(dialog is OfferHistoryForm history)) return false;
                    shownAddress = (string)Field<GridView>(history, "gridView1").GetRowCellValue(0, "MailAdres");
                    return false;
                }, () => ((SimpleButton)Find(list, "btnOfferHistory")).PerformClick());
                Assert.Equal(firm.Email, shownAddress);
            }
        }

        [Fact]
        public void ManualOfferIsMailedWithItsPdfAndItsSendTimeIsKept()
        {
            PointMailSettings(MailPassword);
            var firm = AddFirm("ML-002", "Posta Lokantası", "alim@lokanta-posta.example");
            // The returned ID is used to find the offer both in the list grid and in the database
            // afterwards.
            int offerId = AddManualOffer(firm.ID);
            var messages = new List<KasMessageForm>();
            var before = StoredMails();
            string pdf = null;

            // btnEdit opens ManuelOfferProcessForm modally, so the send happens inside the hook
            // while that dialog is shown.
            using (var list = OpenList(new ManuelOfferListForm()))
            {
                var view = MainView(list);
                Pump(() => view.LocateByValue("ID", offerId) >= 0);
                view.FocusedRowHandle = view.LocateByValue("ID", offerId);
                WithDialogs(messages, dialog =>
                {
                    if (!(dialog is ManuelOfferProcessForm offer)) return false;
                    ((SimpleButton)Find(offer, "btnSendEmail")).PerformClick();
                    // Read after the send: the first expected message says no PDF existed yet, so
                    // the path is only known once the send has produced the file.
                    pdf = Field<string>(offer, "pdfFilePath");
                    return false;
                }, () => ((SimpleButton)Find(list, "btnEdit")).PerformClick());
            }

            // Three texts in this order: the no-PDF notice, the confirmation naming the address,
            // then the success text joined by a newline to the recipients label and the address.
            Assert.Equal(new[]
            {
                LanguageManager.T("Form.Offer.PdfNotCreated"),
                string.Format(LanguageManager.T("Form.Offer.EmailConfirmSingle"), firm.Email),
                LanguageManager.T("Form.Offer.EmailSentSuccess") + "\n" + LanguageManager.T("Form.Offer.Recipients") + ": " + firm.Email
            }, messages.Select(m => m.Message));
            AssertMail(Assert.Single(StoredMails().Except(before)), firm.Email, pdf);
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                // For the manual offer only the send time is checked, not the stored address.
                Assert.NotNull(ctx.manualOffers.Single(o => o.ID == offerId).MailSendTime);
            }
        }

        [Fact]
        public void AWrongMailPasswordShowsTheServersRefusalAndSendsNothing()
        {
            PointMailSettings("yanlis-sifre");
            var firm = AddFirm("ML-003", "Posta Kasabı", "kasap@posta.example");
            int offerId = AddManualOffer(firm.ID);
            var messages = new List<KasMessageForm>();
            var before = StoredMails();

            // Firma Listesi > Geçmiş Teklifler > the manual offer (double click) > Teklifi Gönder
            using (var list = OpenList(new FirmListForm()))
            {
                var view = MainView(list);
                Pump(() => view.LocateByValue("Code", "ML-003") >= 0);
                view.FocusedRowHandle = view.LocateByValue("Code", "ML-003");
                // Set only when OfferShowForm was reached through the history dialog, so a path
                // that never gets there fails with a clear message.
                bool sent = false;
                WithDialogs(messages, dialog =>
                {
                    if (dialog is OfferHistoryForm history)
                    {
                        var rows = Field<GridView>(history, "gridView1");
                        // The history dialog's grid is focused on this manual offer before its
                        // double-click handler is called.
                        rows.FocusedRowHandle = rows.LocateByValue("OfferID", offerId);
                        // The double-click handler is called by reflection with the form as
                        // sender; the OfferShowForm it opens comes back to this same hook while
                        // the history dialog is still shown.
                        Invoke(history, "GridView1_DoubleClick");
                        return false;
                    }
                    if (!(dialog is OfferShowForm show)) return false;
                    ((SimpleButton)Find(show, "btnOfferSend")).PerformClick();
                    sent = true;
                    return false;
                }, () => ((SimpleButton)Find(list, "btnOfferHistory")).PerformClick());
                Assert.True(sent, "OfferShowForm did not open");
            }

            // Only the confirmation and one error box appear, with no success message after them.
            Assert.Equal(2, messages.Count);
            Assert.Equal(string.Format(LanguageManager.T("Form.Offer.EmailConfirmSingle"), firm.Email), messages[0].Message);
            // The error box text starts with the localized error title and " : "; the rest must
            // carry 535, the SMTP reply code for failed authentication.
            Assert.StartsWith(LanguageManager.T("MsgTitle.Error") + " : ", messages[1].Message);
            Assert.Contains("535", messages[1].Message);
            Assert.Empty(StoredMails().Except(before));
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var offer = ctx.manualOffers.Single(o => o.ID == offerId);
                // After a failed send, neither the send time nor the recipient is stored on the
                // offer.
                Assert.Null(offer.MailSendTime);
                Assert.Null(offer.MailSendTo);
            }
        }

        [Fact]
        public void ManualOfferToAFirmWithoutAnEmailShowsTheMessageAndSendsNothing()
        {
            PointMailSettings(MailPassword);
            // A null Email makes the send stop at the address check.
            var firm = AddFirm("ML-004", "Adressiz Lokanta", null);
            var messages = new List<KasMessageForm>();
            var before = StoredMails();
            // Opened directly rather than through the list; _OfferId is set before Show so the
            // form has the offer when it loads.
            using (var offer = new ManuelOfferProcessForm())
            {
                offer._OfferId = AddManualOffer(firm.ID);
                offer.Show();
                Pump(() => offer.IsHandleCreated);
                WithDialogs(messages, d => false, () => ((SimpleButton)Find(offer, "btnSendEmail")).PerformClick());
            }

            // The no-PDF notice still comes first, so the PDF step runs before the address check;
            // no confirmation follows and no mail is stored.
            Assert.Equal(new[] { LanguageManager.T("Form.Offer.PdfNotCreated"), LanguageManager.T("Form.Offer.FirmEmailNotFound") },
                messages.Select(m => m.Message));
            Assert.Empty(StoredMails().Except(before));
        }

        // ---- helpers ----

        /// <summary>Ayarlar > Mail Ayarları: the SMTP stand-in on localhost (its certificate's name), SSL on.</summary>
        private void PointMailSettings(string password)
        {
            // Set inside the hook, so the assertion below fails if ShowDialog returned without
            // MailAyarForm ever reaching the handler.
            bool saved = false;
            WithDialogs(null, dialog =>
            {
                if (!(dialog is MailAyarForm form)) return false;
                Field<TextEdit>(form, "txtSmtp").Text = "localhost";
                Field<SpinEdit>(form, "spinPort").Value = MailPort;
                Field<CheckEdit>(form, "chkEnableSsl").Checked = true;
                Field<TextEdit>(form, "txtFromMail").Text = MailUser;
                Field<TextEdit>(form, "txtPassword").Text = password;
                ((SimpleButton)Find(form, "btnSave")).PerformClick();
                saved = true;
                // Returning true keeps WithDialogs from cancelling this dialog after the save.
                return true;
            }, () => new MailAyarForm().ShowDialog());
            Assert.True(saved);
        }

        /// <summary>The stored message: to the firm, from the settings' address, the offer's PDF attached as it is.</summary>
        private static void AssertMail(string file, string to, string pdfPath)
        {
            string eml = File.ReadAllText(file);
            // The envelope recipient must be a whole header line ending in CRLF, so an address
            // that merely starts with the expected one does not pass.
            Assert.Contains("X-Envelope-To: " + to + "\r\n", eml);
            // (?m) lets ^ match at every line start, so any From header line containing MailUser
            // passes; the address is escaped because its dots are regex metacharacters.
            Assert.Matches("(?m)^From: .*" + Regex.Escape(MailUser), eml);
            // Skips lazily from the PDF part's Content-Type to the first blank line, where that
            // part's headers end, then captures base64 characters and line breaks. The capture
            // stops at the first other character, such as the '-' that opens the next MIME
            // boundary.
            var part = Regex.Match(eml, @"(?is)content-type: application/pdf.*?\r\n\r\n(?<data>[A-Za-z0-9+/=\r\n]+)");
            Assert.True(part.Success, "no PDF attachment");
            // Convert.FromBase64String ignores the CRLFs kept in the capture; equal bytes mean the
            // file was attached unchanged.
            Assert.Equal(File.ReadAllBytes(pdfPath), Convert.FromBase64String(part.Groups["data"].Value));
        }

        /// <summary>
        /// A missing folder counts as no mail, so a snapshot taken before the server has written
        /// anything is empty instead of throwing.
        /// </summary>
        private static string[] StoredMails() =>
            Directory.Exists(MailDir) ? Directory.GetFiles(MailDir, "*.eml") : new string[0];

        private Firm AddFirm(string code, string name, string email)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var firm = new Firm { Code = code, Definition = name, Email = email, Status = true, CompanyId = CompanyId };
                ctx.firms.Add(firm);
                // SaveChanges fills firm.ID from the database, and the tests use it for offers and
                // queries.
                ctx.SaveChanges();
                return firm;
            }
        }

        private void AddPricedProduct(string categoryName, string code, string name, decimal price)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var category = new Category { Name = categoryName, Status = true, CompanyId = CompanyId };
                var product = new Product { Code = code, Name = name, Price = price, Status = true, CompanyId = CompanyId };
                ctx.categories.Add(category);
                ctx.products.Add(product);
                ctx.SaveChanges();
                // The link row needs the IDs that the first SaveChanges assigned to the product
                // and the category, hence two saves.
                ctx.productCategories.Add(new ProductCategory { ProductId = product.ID, CategoryId = category.ID, CompanyId = CompanyId });
                ctx.SaveChanges();
            }
        }

        private int AddManualOffer(int firmId)
        {
            return new ManuelOfferService(db.ConnectionString).SaveManuelOffer(null, firmId, DateTime.Today, new List<ManualOfferDetail>
            {
                new ManualOfferDetail { ProductGroup = "Kuzu", ProductName = "Kuzu Pirzola", Price = 640m, Unit = "Kg" },
                new ManualOfferDetail { ProductGroup = "Dana", ProductName = "Dana Antrikot", Price = 560m, Unit = "Kg" }
            });
        }

        /// <summary>
        /// Shows the list modelessly, waits until its grid has columns and a window handle, then
        /// pumps once more for work queued by the load.
        /// </summary>
        private static T OpenList<T>(T form) where T : BaseListForm
        {
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            Pump(() => view.Columns.Count > 0 && form.IsHandleCreated);
            Application.DoEvents();
            return form;
        }

        private static GridView MainView(BaseListForm form) =>
            (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        private static T Field<T>(object owner, string name)
        {
            // Walks up the base types for the same reason; the match nearest the runtime type
            // wins, and the cast throws if the field's value is not a T.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new InvalidOperationException(name + " not found");
        }

        /// <summary>
        /// Calls a non-public event handler declared on the owner's own type, with the owner as
        /// sender and empty args; anything it throws arrives wrapped in TargetInvocationException.
        /// </summary>
        private static void Invoke(object owner, string handler) =>
            owner.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(owner, new object[] { owner, EventArgs.Empty });

        private static Control Find(Control parent, string name)
        {
            // Searches all nested controls and returns the first match by name.
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return found[0];
        }

        /// <summary>
        /// Processes window messages between checks so forms can load and grids fill; after 20
        /// seconds it stops without throwing, leaving the caller's next assertion to fail.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // One final DoEvents runs messages queued by the step that satisfied the condition.
            Application.DoEvents();
        }

        /// <summary>Runs an action; message boxes are recorded and answered OK / Yes, other dialogs go to the handler
        /// and one it does not take is cancelled.</summary>
        private static void WithDialogs(List<KasMessageForm> messages, Func<Form, bool> handle, Action action)
        {
            // XtraForm.DialogShown is a static event, and this handler runs while each dialog is
            // shown modally, so dialogs opened from within a handler come back here as well.
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    messages?.Add(box);
                    // Boxes that are not plain OK get Yes, so every confirmation is accepted.
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                // Setting DialogResult on a modal form closes it, so ShowDialog returns and the
                // action carries on.
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                // Removed in finally because the event is static: a leftover handler would answer
                // dialogs in later tests.
                XtraForm.DialogShown -= handler;
            }
        }
    }
}

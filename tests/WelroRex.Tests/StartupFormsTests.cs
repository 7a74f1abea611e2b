/*
 * Drives the program's start-up forms on a machine whose data and config folders are replaced by
 * an empty temporary directory. FreshMachine sets the environment variables and takes the trial
 * licence in its constructor. It runs the first-run wizard lazily, on the first read of Database,
 * through RunFirstRunSetup. xUnit shares one FreshMachine across all StartupFormsTests, so the
 * licence, the company database, its session table and the language choice carry from test to
 * test, and tests that change them restore them in finally blocks. Get reaches a form's private
 * control fields by reflection, Click presses buttons, and WithAnswers records and answers each
 * message box opened meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Newtonsoft.Json.Linq;
using WelroRex.Core.Helpers;
using WelroRex.Forms.License;
using WelroRex.Forms.Security;
using WelroRex.Helpers;
using WelroRex.Licensing;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// A fresh machine, started as Program.Main does: no licence and no settings (temporary XDG_DATA_HOME and
    /// XDG_CONFIG_HOME), so LicenseManager.LoadOrActivateTrial makes the local trial (the licence server stand-in refuses);
    /// then a fresh company database prepared by CompanySchema.EnsureAll, where the first-run setup wizard, driven through
    /// its own fields and buttons, creates the company and the admin user the login tests use.
    /// </summary>
    public sealed class FreshMachine : IDisposable
    {
        /// <summary>
        /// The company and admin the fixture's wizard run creates. The login tests look them up by
        /// these values, and the login combo lists the company as its code and name joined by " -
        /// ".
        /// </summary>
        public const string CompanyCode = "MERKEZ";
        public const string CompanyName = "Merkez Ticaret A.Ş.";
        public const string Admin = "yonetici";
        public const string AdminPassword = "Gizli!2026";

        private readonly string _home;
        /// <summary>
        /// The previous values may be null. Passing null to SetEnvironmentVariable in Dispose then
        /// removes the variable again.
        /// </summary>
        private readonly string _oldDataHome;
        private readonly string _oldConfigHome;
        /// <summary>
        /// Lazy runs the wizard once, on first use, so a test that never reads Database creates no
        /// database. If the factory throws, the default Lazy mode keeps that exception and throws
        /// it again on every later read.
        /// </summary>
        private readonly Lazy<CompanyDatabase> _database;

        public FreshMachine()
        {
            // Each fixture gets its own directory, made unique by a 32-digit hex Guid, so no
            // licence or settings from an earlier run can be found.
            _home = Path.Combine(Path.GetTempPath(), "welrorex-startup-" + Guid.NewGuid().ToString("N"));
            _oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            _oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // These variables are set before LoadOrActivateTrial, which must find no licence and
            // therefore create the trial under this directory.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "config"));
            // The path where the activation test expects the trial licence file, which it reads
            // and compares before and after its attempt.
            LicenseFile = Path.Combine(_home, "data", "WelroRex", "license.lic");

            // The tests compare Turkish message texts, so the language is fixed before any form or
            // licence status is produced.
            LanguageManager.Initialize("tr");
            // The constructor fails if no licence loads, and also if the licence that loads is not
            // a trial.
            if (!LicenseManager.LoadOrActivateTrial() || !LicenseManager.IsTrial)
                throw new InvalidOperationException("No trial licence on a fresh machine: " + LicenseManager.Status);

            _database = new Lazy<CompanyDatabase>(() =>
            {
                var db = new CompanyDatabase();
                // No wrong confirmation is passed, so a correct wizard run shows no message box at
                // all.
                var messages = StartupFormsTests.RunFirstRunSetup(db.ConnectionString, CompanyCode, CompanyName,
                    Admin, "Sistem Yöneticisi", AdminPassword);
                // Both checks must pass: no message boxes, and IsFirstRun reporting false once the
                // wizard has finished.
                if (messages.Count != 0 || FirstRunSetupForm.IsFirstRun(db.ConnectionString))
                    throw new InvalidOperationException("First-run setup failed: " + string.Join(" | ", messages.ConvertAll(m => m.Message)));
                return db;
            });
        }

        /// <summary>The company database, set up by the first-run wizard when a test first asks for it.</summary>
        public CompanyDatabase Database => _database.Value;

        public string LicenseFile { get; }

        /// <summary>
        /// Only the two environment variables are put back. The license path and database names are
        /// not touched here.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldDataHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfigHome);
        }
    }

    /// <summary>
    /// Start-up steps 2 to 5 as a new user meets them: licence activation, first-run setup, login (Program.Main).
    /// The tests set the forms' own controls, click their buttons and answer the message boxes they open.
    /// </summary>
    public class StartupFormsTests : IClassFixture<FreshMachine>
    {
        private readonly FreshMachine _machine;

        /// <summary>
        /// xUnit builds a new instance for each test while the fixture is shared, so every test
        /// starts with Turkish texts whatever language the previous test left.
        /// </summary>
        public StartupFormsTests(FreshMachine machine)
        {
            _machine = machine;
            LanguageManager.Initialize("tr");
        }

        /// <summary>
        /// The first read of this property triggers the fixture's wizard run.
        /// </summary>
        private string ConnectionString => _machine.Database.ConnectionString;

        [Fact]
        public void FirstRunSetupCreatesTheCompanyAndTheAdminUser()
        {
            // The test uses a database of its own rather than the fixture's, so the wizard starts
            // on a schema with no company yet.
            var db = new CompanyDatabase();
            Assert.True(FirstRunSetupForm.IsFirstRun(db.ConnectionString));

            // The last argument differs from the password, so the wizard first refuses with a
            // mismatch warning and then finishes on the retry.
            var messages = RunFirstRunSetup(db.ConnectionString, "ANKARA", "Ankara Gıda Ltd.", "admin", "Ayşe Yılmaz", "Parola123",
                "Parola12");
            // Exactly one box is expected, the mismatch warning; the retry with the repeated
            // password shows none.
            var mismatch = Assert.Single(messages);
            Assert.Equal(MessageType.Warning, mismatch.Type);
            Assert.Equal("Şifreler eşleşmiyor.", mismatch.Message);

            Assert.False(FirstRunSetupForm.IsFirstRun(db.ConnectionString));
            Assert.Equal("ANKARA", db.Scalar("SELECT TOP(1) [Code] FROM [Bravatix_Companies] ORDER BY [ID]"));
            Assert.Equal("Ankara Gıda Ltd.", db.Scalar("SELECT TOP(1) [Name] FROM [Bravatix_Companies] ORDER BY [ID]"));
            Assert.Equal("Ayşe Yılmaz", db.Scalar("SELECT [FullName] FROM [Bravatix_Users] WHERE [Username] = N'admin'"));
            // The stored password is not the plain text but a value that
            // PasswordHelper.VerifyPassword accepts for it.
            var hash = (string)db.Scalar("SELECT [Password] FROM [Bravatix_Users] WHERE [Username] = N'admin'");
            Assert.NotEqual("Parola123", hash);
            Assert.True(PasswordHelper.VerifyPassword("Parola123", hash));
            // The admin user must have exactly one link to the role named Admin.
            Assert.Equal(1, db.Scalar(@"SELECT COUNT(*) FROM [Bravatix_UserRoles] ur
                JOIN [Bravatix_Users] u ON u.ID = ur.UserID JOIN [Bravatix_Roles] r ON r.ID = ur.RoleID
                WHERE u.Username = N'admin' AND r.Name = N'Admin'"));
            Assert.Equal("1", db.Scalar("SELECT [Value] FROM [Bravatix_Parameters] WHERE [Code] = N'SETUP_COMPLETED'"));
        }

        [Fact]
        public void LoginLogsTheAdminInToTheCompanyAndRecordsTheSession()
        {
            var messages = new List<KasMessageForm>();
            using (var login = OpenLogin())
            {
                var company = Get<ComboBoxEdit>(login, "cmbCompany");
                // IndexOf returns -1 when the combined "code - name" entry is missing.
                int index = company.Properties.Items.IndexOf(FreshMachine.CompanyCode + " - " + FreshMachine.CompanyName);
                Assert.True(index >= 0, "the company set up is not offered");
                company.SelectedIndex = index;
                Get<TextEdit>(login, "txtUsername").Text = FreshMachine.Admin;
                Get<TextEdit>(login, "txtPassword").Text = FreshMachine.AdminPassword;
                // No box may appear on a successful login, and the form must return OK with the
                // chosen user and company.
                WithAnswers(messages, () => Click(login, "btnLogin"));

                Assert.Empty(messages);
                Assert.Equal(DialogResult.OK, login.DialogResult);
                Assert.Equal(FreshMachine.Admin, login.SelectedUserLogin);
                Assert.Equal("Sistem Yöneticisi", login.SelectedUserName);
                Assert.Equal(CompanyId(), login.SelectedCompanyId);

                // Program.Main, once the login form returns OK
                SessionManager.RegisterSession(ConnectionString, login.SelectedUserLogin, login.SelectedCompanyId);
            }

            try
            {
                // The parameters become @p0 to @p2 through CompanyDatabase.Scalar, and the row
                // must carry this machine's fingerprint.
                Assert.Equal(1, _machine.Database.Scalar(@"SELECT COUNT(*) FROM [Bravatix_Sessions] WHERE [IsActive] = 1 AND [UserLogin] = @p0
                    AND [CompanyId] = @p1 AND [MachineId] = @p2", FreshMachine.Admin, CompanyId(), HardwareFingerprint.GetMachineId()));
                // The login records the user name in the program's INI file.
                Assert.Equal(FreshMachine.Admin, new IniFile(Program.GetIniFilePath()).Read("Kullanici_Ayarlari", "SonKullanici"));
            }
            finally
            {
                // The session is ended in finally so that a failed assertion does not leave an
                // active session behind. With the trial's one-session limit, such a session would
                // block later logins in the shared database.
                SessionManager.EndSession(ConnectionString);
            }
            // Ending the session leaves no active row at all.
            Assert.Equal(0, _machine.Database.Scalar("SELECT COUNT(*) FROM [Bravatix_Sessions] WHERE [IsActive] = 1"));
        }

        [Fact]
        public void EmptyUserNameAndWrongPasswordShowTheProgramsMessagesAndDoNotLogIn()
        {
            var messages = new List<KasMessageForm>();
            using (var login = OpenLogin())
            {
                // A whitespace-only name is expected to be treated as empty; this click produces
                // the first warning.
                Get<TextEdit>(login, "txtUsername").Text = "  ";
                Get<TextEdit>(login, "txtPassword").Text = FreshMachine.AdminPassword;
                WithAnswers(messages, () => Click(login, "btnLogin"));

                Get<TextEdit>(login, "txtUsername").Text = FreshMachine.Admin;
                Get<TextEdit>(login, "txtPassword").Text = "yanlis-sifre";
                // A known user with a wrong password produces the second warning, titled as a
                // failed login.
                WithAnswers(messages, () => Click(login, "btnLogin"));

                // After both refusals the form is still shown, has no result and has selected no
                // user.
                Assert.True(login.Visible, "the login form closed");
                Assert.Equal(DialogResult.None, login.DialogResult);
                Assert.Null(login.SelectedUserLogin);
            }

            Assert.Equal(2, messages.Count);
            Assert.Equal(MessageType.Warning, messages[0].Type);
            Assert.Equal("Kullanıcı adı girilmelidir.", messages[0].Message);
            Assert.Equal(MessageType.Warning, messages[1].Type);
            Assert.Equal("Kullanıcı adı veya şifre hatalı.", messages[1].Message);
            Assert.Equal("Giriş Başarısız", messages[1].Text);
        }

        [Fact]
        public void SessionLimitOfTheTrialRefusesASecondMachine()
        {
            // The trial allows a single concurrent session.
            Assert.Equal(1, LicenseManager.Current.MaxConcurrentUsers);
            // An active session from another machine for the same company fills the only slot.
            // Scalar here just runs the insert and returns nothing useful.
            _machine.Database.Scalar(@"INSERT INTO [Bravatix_Sessions]([UserLogin],[MachineId],[LoginTime],[LastHeartbeat],[IsActive],[CompanyId])
                VALUES (N'kasiyer', N'BASKA-MAKINE', GETDATE(), GETDATE(), 1, @p0)", CompanyId());
            var messages = new List<KasMessageForm>();
            try
            {
                using (var login = OpenLogin())
                {
                    Get<TextEdit>(login, "txtUsername").Text = FreshMachine.Admin;
                    Get<TextEdit>(login, "txtPassword").Text = FreshMachine.AdminPassword;
                    WithAnswers(messages, () => Click(login, "btnLogin"));
                    Assert.True(login.Visible, "the login form closed");
                    Assert.Equal(DialogResult.None, login.DialogResult);
                }
            }
            finally
            {
                // The foreign session is deactivated even when an assertion fails, so later login
                // tests are not refused.
                _machine.Database.Scalar("UPDATE [Bravatix_Sessions] SET [IsActive] = 0 WHERE [MachineId] = N'BASKA-MAKINE'");
            }

            var message = Assert.Single(messages);
            Assert.Equal(MessageType.Warning, message.Type);
            // The message reports the limit of 1 and the 1 session counted as open.
            Assert.Equal("En fazla 1 eşzamanlı oturuma izin veriliyor; şu anda 1 oturum açık.", message.Message);
        }

        [Fact]
        public void ActivationFormRefusesAPastedLicenceWithABadSignature()
        {
            // The trial licence is edited as JSON without signing it again, so its signature no
            // longer matches the changed fields.
            var trial = File.ReadAllText(_machine.LicenseFile);
            var forged = JObject.Parse(trial);
            forged["LicenseType"] = "Perpetual";
            forged["LicenseeCompany"] = "Merkez Ticaret A.Ş.";
            forged["ExpiryDate"] = null;
            forged["MaxConcurrentUsers"] = 50;

            var messages = new List<KasMessageForm>();
            using (var form = new LicenseActivationForm())
            {
                form.Show();
                Application.DoEvents();
                // The activation form shows this machine's fingerprint as its machine id.
                Assert.Equal(HardwareFingerprint.GetMachineId(), Get<TextEdit>(form, "_txtMachineId").Text);
                Get<MemoEdit>(form, "_txtLicenseKey").Text = forged.ToString();
                WithAnswers(messages, () => Click(form, "_btnActivate"));

                Assert.True(form.Visible, "the activation form closed");
                Assert.Equal(DialogResult.None, form.DialogResult);
            }

            var message = Assert.Single(messages);
            Assert.Equal(MessageType.Error, message.Type);
            Assert.Equal(LicenseManager.DescribeStatus(LicenseStatus.InvalidSignature), message.Message);
            // The refusal must leave the licence file byte-for-byte unchanged and keep the trial,
            // with its one-user limit, in effect.
            Assert.Equal(trial, File.ReadAllText(_machine.LicenseFile));
            Assert.True(LicenseManager.IsTrial);
            Assert.Equal(1, LicenseManager.Current.MaxConcurrentUsers);
        }

        [Fact]
        public void LoginScreenShowsTurkishTextsThenEnglishAfterChoosingEnglish()
        {
            // LanguageManager holds the language for the whole process, so finally resets it to
            // Turkish for the tests that compare Turkish texts.
            try
            {
                using (var login = OpenLogin())
                {
                    Assert.Equal("Kullanıcı Girişi", login.Text);
                    Assert.Equal("Kullanıcı Adı", Get<LabelControl>(login, "lblUsername").Text);
                    Assert.Equal("Şifre", Get<LabelControl>(login, "lblPassword").Text);
                    Assert.Equal("Şirket", Get<LabelControl>(login, "lblCompany").Text);
                    Assert.Equal("Giriş Yap", Get<SimpleButton>(login, "btnLogin").Text);
                    var language = Get<ComboBoxEdit>(login, "cmbLanguage");
                    Assert.Equal("Türkçe", language.Text);

                    // Index 1 is expected to be English. DoEvents lets the selection change
                    // relabel the form before the texts are read.
                    language.SelectedIndex = 1;
                    Application.DoEvents();

                    Assert.Equal("English", language.Text);
                    Assert.Equal("en", LanguageManager.CurrentLanguage);
                    Assert.Equal("User Login", login.Text);
                    Assert.Equal("User Name", Get<LabelControl>(login, "lblUsername").Text);
                    Assert.Equal("Password", Get<LabelControl>(login, "lblPassword").Text);
                    Assert.Equal("Company", Get<LabelControl>(login, "lblCompany").Text);
                    Assert.Equal("Language", Get<LabelControl>(login, "lblLanguage").Text);
                    Assert.Equal("Log In", Get<SimpleButton>(login, "btnLogin").Text);
                    Assert.Equal("Cancel", Get<SimpleButton>(login, "btnCancel").Text);
                }
            }
            finally
            {
                LanguageManager.Initialize("tr");
            }
        }

        /// <summary>
        /// Runs the first-run wizard as a new user: Next on the welcome step, company code and name, then the admin user
        /// (first with the confirmation given, when it differs, then with the password repeated) and Finish.
        /// Returns the message boxes the wizard showed.
        /// </summary>
        internal static List<KasMessageForm> RunFirstRunSetup(string connectionString, string code, string name,
            string user, string fullName, string password, string wrongConfirmation = null)
        {
            // One list collects the boxes from every step. The fixture requires it to be empty,
            // and the first-run test expects one warning.
            var messages = new List<KasMessageForm>();
            using (var wizard = new FirstRunSetupForm(connectionString))
            {
                wizard.Show();
                Application.DoEvents();
                // The first Next only leaves the welcome step.
                WithAnswers(messages, () => Click(wizard, "btnNext"));

                Get<TextEdit>(wizard, "txtCompanyCode").Text = code;
                Get<TextEdit>(wizard, "txtCompanyName").Text = name;
                WithAnswers(messages, () => Click(wizard, "btnNext"));

                Get<TextEdit>(wizard, "txtUsername").Text = user;
                Get<TextEdit>(wizard, "txtFullName").Text = fullName;
                Get<TextEdit>(wizard, "txtPassword").Text = password;
                // With a mismatched confirmation Next must not finish, and the wizard must still
                // have no DialogResult.
                if (wrongConfirmation != null)
                {
                    Get<TextEdit>(wizard, "txtPasswordConfirm").Text = wrongConfirmation;
                    WithAnswers(messages, () => Click(wizard, "btnNext"));
                    if (wizard.DialogResult != DialogResult.None)
                        throw new InvalidOperationException("the wizard finished with a mismatched password");
                }
                // The confirmation is always set to the password before the final Next, which must
                // close the wizard with OK. Otherwise the method throws with the collected
                // messages.
                Get<TextEdit>(wizard, "txtPasswordConfirm").Text = password;
                WithAnswers(messages, () => Click(wizard, "btnNext"));
                if (wizard.DialogResult != DialogResult.OK)
                    throw new InvalidOperationException("the wizard did not finish: " + string.Join(" | ", messages.ConvertAll(m => m.Message)));
            }
            return messages;
        }

        private LoginForm OpenLogin()
        {
            var login = new LoginForm(ConnectionString) { StartPosition = FormStartPosition.CenterScreen };
            // The form is shown non-modally so the test keeps control. DoEvents handles the
            // messages queued by showing it, such as Shown, before its controls are used.
            login.Show();
            Application.DoEvents();
            return login;
        }

        /// <summary>
        /// Looks up the fixture company's id by its code, which is a constant.
        /// </summary>
        private int CompanyId() =>
            Convert.ToInt32(_machine.Database.Scalar("SELECT [ID] FROM [Bravatix_Companies] WHERE [Code] = N'" + FreshMachine.CompanyCode + "'"));

        /// <summary>A control the form keeps in a field (the wizard and the activation form give theirs no names).</summary>
        private static T Get<T>(Form form, string field) where T : Control
        {
            // Only non-public instance fields of the form's own type are searched. The asserts
            // name the missing field instead of failing later with a null reference.
            var info = form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True(info != null, field + " not found");
            var control = info.GetValue(form) as T;
            Assert.True(control != null, field + " is not a " + typeof(T).Name);
            return control;
        }

        private static void Click(Form form, string button)
        {
            // DoEvents runs what the click queued before the caller inspects the form.
            Get<SimpleButton>(form, button).PerformClick();
            Application.DoEvents();
        }

        /// <summary>Runs an action, recording and confirming each message box it opens (OK or Yes).</summary>
        private static void WithAnswers(List<KasMessageForm> answered, Action action)
        {
            // Each dialog shown during the action raises the static XtraForm.DialogShown. A
            // KasMessageForm is recorded and answered OK when it has only an OK button, otherwise
            // Yes. When it refuses that answer, or the dialog is some other form, setting
            // DialogResult to Cancel closes it so the modal loop cannot block the test.
            EventHandler handler = (sender, e) =>
            {
                var box = sender as KasMessageForm;
                if (box != null)
                {
                    answered.Add(box);
                    if (box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes)) return;
                }
                ((Form)sender).DialogResult = DialogResult.Cancel;
            };
            // The handler is removed in finally, so a later call never records into this list or
            // answers that call's dialogs twice.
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

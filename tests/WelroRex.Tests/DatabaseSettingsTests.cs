/*
 * Drives the database settings dialog end to end against a live SQL Server. Each test opens the
 * form and waits for its server search to end, writes server, database, login and password into
 * the form's controls, clicks a button and records every message box the click raises. WithAnswers
 * hooks XtraForm.DialogShown for the length of one click, so modal boxes are answered without a
 * user. The save test then checks the outcome from outside the dialog: it queries master for the
 * new database, reads the ini at the path held in the dialog's static field, and drops the
 * database afterwards. The static constructor redirects XDG_CONFIG_HOME before any test runs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// The database settings dialog (start-up step 2, Ayarlar > Veritabanı Ayarları) against the SQL Server stand-in:
    /// the test sets the dialog's own fields, clicks its buttons and answers the message boxes it opens.
    /// Server, login and password come from WELROREX_SQL_SERVER / _USER / _PASSWORD (the stand-in's defaults otherwise);
    /// the ini file is written under a temporary XDG_CONFIG_HOME.
    /// </summary>
    public class DatabaseSettingsTests
    {
        /// <summary>
        /// Each value is read once, when the class is first used, and an unset or empty variable
        /// falls back to the literal through Env.
        /// </summary>
        private static readonly string Server = Env("WELROREX_SQL_SERVER", "127.0.0.1,14333");
        private static readonly string User = Env("WELROREX_SQL_USER", "sa");
        private static readonly string Password = Env("WELROREX_SQL_PASSWORD", "WelroRex!2026");

        /// <summary>
        /// Runs before any static field here is read and before any test, so the variable is
        /// already set when DBAyarForm resolves its ini path during its own type initialization.
        /// </summary>
        static DatabaseSettingsTests()
        {
            // Program.GetIniFilePath puts FenvivelAyar.ini under ApplicationData, which Mono reads from XDG_CONFIG_HOME
            var config = Path.Combine(Path.GetTempPath(), "welrorex-tests-config");
            // CreateDirectory does nothing when the folder exists, so a rerun reuses the same
            // folder and any ini left by an earlier run.
            Directory.CreateDirectory(config);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        }

        /// <summary>The ini the dialog writes: the path Program.GetIniFilePath gave when the process first used the dialog.</summary>
        internal static string DialogIniPath()
        {
            // Forces DBAyarForm's static initializer so iniFilePath is filled even before any
            // dialog is opened; EmptyServerShowsTheWarningAndSavesNothing reads the path first.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DBAyarForm).TypeHandle);
            // Reads a private static field by reflection; if the field is renamed, GetField
            // returns null and this line throws NullReferenceException.
            return (string)typeof(DBAyarForm).GetField("iniFilePath", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        }

        private static string Env(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            // An empty value counts as unset, so a variable set to nothing still yields the
            // fallback.
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        [Fact]
        public void TestButtonReportsSuccess()
        {
            var answered = new List<KasMessageForm>();
            using (var form = OpenDialog())
            {
                Fill(form, Server, "WelroRexTest", User, Password);
                // The given answer only applies to boxes offering more than OK; a successful test
                // produces exactly one box, the success message.
                WithAnswers(answered, DialogResult.Yes, () => Click(form, "btnTest"));
            }

            var message = Assert.Single(answered);
            Assert.Equal(MessageType.Success, message.Type);
            Assert.Equal(LanguageManager.T("Form.Settings.ConnectionSuccess"), message.Message);
        }

        [Fact]
        public void SaveCreatesTheMissingDatabaseAndWritesTheIni()
        {
            // The first eight hex digits of a fresh GUID give a name that does not exist yet, so
            // the save must take the path that creates the database.
            var database = "WelroRexTest_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var answered = new List<KasMessageForm>();
            try
            {
                using (var form = OpenDialog())
                {
                    Fill(form, Server, database, User, Password);
                    // Yes answers the creation question, so the dialog goes on to create the
                    // database and save; the list then holds the question, the success box and the
                    // saved notice, in that order.
                    WithAnswers(answered, DialogResult.Yes, () => Click(form, "btnSave"));
                    // Checked inside the using block, before the form is disposed; OK means the
                    // save closed the dialog as accepted.
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                }

                Assert.Equal(3, answered.Count);
                Assert.Equal(MessageType.Question, answered[0].Type);
                // The question must quote this run's database name in single quotes.
                Assert.Contains("'" + database + "'", answered[0].Message);
                Assert.Equal(MessageType.Success, answered[1].Type);
                Assert.Equal(LanguageManager.T("Form.Settings.SettingsSaved"), answered[2].Message);

                using (var connection = new SqlConnection(MasterConnectionString()))
                using (var command = new SqlCommand("SELECT DB_ID(@name)", connection))
                {
                    connection.Open();
                    command.Parameters.AddWithValue("@name", database);
                    var id = command.ExecuteScalar();
                    // DB_ID gives NULL for a missing database, which ExecuteScalar returns as
                    // DBNull.Value.
                    Assert.True(id != null && id != DBNull.Value, "the database was not created");
                }

                // Reads the file from the path the dialog itself resolved, so the test and the
                // dialog look at the same ini.
                var ini = new IniFile(DialogIniPath());
                Assert.Equal(Server, ini.Read("Veritabani_Ayarlari", "Server"));
                Assert.Equal(database, ini.Read("Veritabani_Ayarlari", "Veritabani"));
                Assert.Equal(User, ini.Read("Veritabani_Ayarlari", "KullaniciAdi"));
                var stored = ini.Read("Veritabani_Ayarlari", "Sifre");
                // The password must be stored with the prefix and not in clear text; Unprotect
                // returning the typed password shows that the stored value round-trips.
                Assert.StartsWith("DPAPI:", stored);
                Assert.DoesNotContain(Password, stored);
                Assert.Equal(Password, CredentialProtector.Unprotect(stored));
            }
            finally
            {
                // Runs whether or not the asserts passed, so a failed test still removes its
                // database.
                DropDatabase(database);
            }
        }

        [Fact]
        public void EmptyServerShowsTheWarningAndSavesNothing()
        {
            // Taken before the dialog opens; null stands for no file, so the final comparison also
            // holds when no ini exists yet.
            var iniPath = DialogIniPath();
            var before = File.Exists(iniPath) ? File.ReadAllText(iniPath) : null;
            var answered = new List<KasMessageForm>();
            using (var form = OpenDialog())
            {
                Fill(form, string.Empty, "WelroRexTest", User, Password);
                WithAnswers(answered, DialogResult.Yes, () => Click(form, "btnSave"));
                // A visible form whose DialogResult is still None shows that the warning kept the
                // dialog open.
                Assert.True(form.Visible, "the dialog closed");
                Assert.Equal(DialogResult.None, form.DialogResult);
            }

            var message = Assert.Single(answered);
            Assert.Equal(MessageType.Warning, message.Type);
            // Compared with a literal rather than through LanguageManager, so any change to the
            // form's wording breaks this assert.
            Assert.Equal("Server ve Veritabanı alanları boş olamaz.", message.Message);
            // Unchanged content, or still no file, shows that the rejected save wrote nothing.
            Assert.Equal(before, File.Exists(iniPath) ? File.ReadAllText(iniPath) : null);
        }

        /// <summary>Opens the dialog as the program does and waits until its server search has finished.</summary>
        private static DBAyarForm OpenDialog()
        {
            var form = new DBAyarForm { StartPosition = FormStartPosition.CenterScreen };
            form.Show();
            var status = (LabelControl)Find(form, "lblStatus");
            var searching = LanguageManager.T("Form.Settings.SearchingSqlServer");
            var watch = Stopwatch.StartNew();
            // The search counts as finished once the status label is neither empty nor the
            // searching text; after 30 seconds the loop gives up and the assert below fails.
            while ((status.Text.Length == 0 || status.Text == searching) && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                // The test holds the UI thread, so DoEvents is what lets the form's handlers and
                // status updates run.
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.NotEqual(searching, status.Text);
            return form;
        }

        private static void Fill(Form form, string server, string database, string user, string password)
        {
            Find(form, "cmbServer").Text = server;
            Find(form, "txtDatabase").Text = database;
            Find(form, "txtUserName").Text = user;
            Find(form, "txtPassword").Text = password;
            // Pumps messages so handlers reacting to the text changes run before any button is
            // clicked.
            Application.DoEvents();
        }

        private static Control Find(Form form, string name)
        {
            // Searches nested containers too; requiring exactly one match keeps a duplicated name
            // from picking the wrong control.
            var found = form.Controls.Find(name, true);
            Assert.True(found.Length == 1, name + " not found");
            return found[0];
        }

        private static void Click(Form form, string button)
        {
            ((SimpleButton)Find(form, button)).PerformClick();
            // Any modal box opened by the click runs inside PerformClick; DoEvents then processes
            // whatever the click posted.
            Application.DoEvents();
        }

        /// <summary>Runs an action, answering each message box it opens: questions with the given answer, others with OK.</summary>
        private static void WithAnswers(List<KasMessageForm> answered, DialogResult answer, Action action)
        {
            // Raised for each dialog shown while the handler is attached, with the dialog as
            // sender.
            EventHandler handler = (sender, e) =>
            {
                var dialog = sender as Form;
                var box = sender as KasMessageForm;
                if (box != null)
                {
                    answered.Add(box);
                    // OK-only boxes get OK and all others the given answer; if Answer returns
                    // false, the box falls through and is cancelled like any other dialog.
                    if (box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : answer)) return;
                }
                // Cancels anything else that opens, so no modal window blocks the test.
                dialog.DialogResult = DialogResult.Cancel;
            };
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                // Detached in finally, so a failing action leaves no handler answering dialogs in
                // later tests.
                XtraForm.DialogShown -= handler;
            }
        }

        /// <summary>
        /// Connects to master because the test database may not exist yet, and SQL Server will not
        /// drop a database that is in use by the connection.
        /// </summary>
        private static string MasterConnectionString() =>
            new SqlConnectionStringBuilder { DataSource = Server, InitialCatalog = "master", UserID = User, Password = Password }.ConnectionString;

        private static void DropDatabase(string database)
        {
            try
            {
                // The DB_ID guard turns the drop into a no-op when the save never created the
                // database.
                using (var connection = new SqlConnection(MasterConnectionString()))
                using (var command = new SqlCommand("IF DB_ID(N'" + database + "') IS NOT NULL DROP DATABASE [" + database + "]", connection))
                {
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }
            catch (SqlException)
            {
                // leaving a uniquely named test database behind does no harm
            }
        }
    }
}

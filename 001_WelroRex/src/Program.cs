/*
 * Starts the desktop application by running a fixed chain of gates: license, database connection,
 * company schema, first-run setup and login. Main returns after a log entry as soon as any dialog
 * in that chain is not confirmed. The connection string built from the settings INI file is passed
 * to schema setup, the setup and login forms, the session registry and a background e-document
 * worker. Login results go into static MainForm state before the main window is created. Any
 * exception thrown along this path is logged and handed to the shared error handler instead of
 * escaping Main.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using System.Drawing;
using WelroRex.Data;
using WelroRex.Forms.Security;
using WelroRex.Integrations.EDoc;
using WelroRex.Licensing;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs before any form below is created.
            LanguageManager.Initialize("tr");

            AppLogger.Info("App.Startup",
                $"WelroRex başlatıldı (v{Application.ProductVersion})");

            // Subscribed before any early return. The handler writes a shutdown entry whenever
            // WinForms raises ApplicationExit.
            Application.ApplicationExit += (s, e) =>
                AppLogger.Info("App.Shutdown", "WelroRex kapatıldı");

            try
            {
                // 1. ADIM: LİSANS KONTROLÜ
                if (!LicenseManager.LoadOrActivateTrial())
                {
                    // Reached when LoadOrActivateTrial returns false. Any result other than OK
                    // from this dialog ends Main without touching the database.
                    using (var activationForm = new WelroRex.Forms.License.LicenseActivationForm())
                    {
                        if (activationForm.ShowDialog() != DialogResult.OK)
                        {
                            AppLogger.Info("App.License", "Lisans aktif edilmedi, uygulama kapandı.");
                            return;
                        }
                    }
                }

                // The data context gets a delegate that reads LicenseManager.IsTrial only when it
                // is invoked, not a value captured here. The record limit on the next line goes
                // with this trial flag.
                SuiteDbContext.GetIsTrialMode = () => LicenseManager.IsTrial;
                SuiteDbContext.TrialRecordLimit = 2000;

                if (LicenseManager.Current != null)
                {
                    AppLogger.Info("App.License",
                        $"Lisans OK: {LicenseManager.Current.LicenseType} | " +
                        $"Firma: {LicenseManager.Current.LicenseeCompany}");

                    if (LicenseManager.Current.LicenseType == LicenseType.Trial)
                    {
                        int? remaining = LicenseManager.GetTrialDaysRemaining();
                        // A null day count skips the warning. With 7 days left the warning is
                        // logged; with 8 it is not.
                        if (remaining.HasValue && remaining.Value <= 7)
                            AppLogger.Warning("App.License", $"Trial bitiyor: {remaining} gün kaldı.");
                    }

                    // The revocation check runs on a thread-pool thread, so startup does not wait
                    // for it, and its result is not awaited here.
                    System.Threading.ThreadPool.QueueUserWorkItem(_ => LicenseManager.CheckOnlineRevocation());

                    // A product version above the licensed maximum only produces a warning box;
                    // startup still continues.
                    if (!LicenseManager.CheckVersionRestriction(Application.ProductVersion))
                    {
                        MessageBox.Show(
                            $"Bu versiyon ({Application.ProductVersion}) lisansinizin izin verdigi maksimum versiyonun ({LicenseManager.Current.MaxVersion}) uzerinde.\n\nLutfen lisansinizi yukseltiniz.",
                            "Lisans Versiyon Kisitlamasi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }

                // 2. ADIM: DB BAĞLANTI KONTROLÜ
                string connectionString = EnsureDatabaseConnection();
                // EnsureDatabaseConnection returns null only when the user cancels the database
                // settings dialog.
                if (connectionString == null)
                {
                    AppLogger.Info("App.Database", "Veritabanı bağlantısı yapılandırılmadı, uygulama kapandı.");
                    return;
                }

                // Stored statically before schema setup and the forms below.
                MainForm.ConnectionString = connectionString;
                WelroRex.Helpers.CompanySchema.EnsureAll(connectionString);

                // 3. ADIM: İLK KURULUM KONTROLÜ (Kullanıcı tablosu boşsa)
                if (FirstRunSetupForm.IsFirstRun(connectionString))
                {
                    using (var setupForm = new FirstRunSetupForm(connectionString))
                    {
                        setupForm.StartPosition = FormStartPosition.CenterScreen;
                        if (setupForm.ShowDialog() != DialogResult.OK)
                        {
                            AppLogger.Info("App.Setup", "İlk kurulum tamamlanmadı, uygulama kapandı.");
                            return;
                        }
                        AppLogger.Info("App.Setup", "İlk kurulum tamamlandı.");
                    }
                }

                // 4. ADIM: GİRİŞ
                using (var login = new LoginForm(connectionString))
                {
                    // Centers the login form on the working area of the screen under the cursor.
                    // Math.Max stops a form larger than that area from starting above or left of
                    // it. For example, a width of 1000 with a 1200-wide form gives (1000-1200)/2 =
                    // -100, which is clamped to 0, so the form starts at wa.Left.
                    var wa = Screen.FromPoint(Cursor.Position).WorkingArea;
                    login.StartPosition = FormStartPosition.Manual;
                    login.Location = new Point(wa.Left + Math.Max(0, (wa.Width - login.Width) / 2),
                                               wa.Top + Math.Max(0, (wa.Height - login.Height) / 2));
                    if (login.ShowDialog() != DialogResult.OK)
                    {
                        AppLogger.Info("App.Login", "Kullanıcı giriş yapmadan çıktı");
                        return;
                    }

                    // Must run before MainForm.ActiveCompanyId is read for the worker below and
                    // before the main window is constructed.
                    MainForm.SetAuthenticatedSession(
                        login.SelectedUserLogin,
                        login.SelectedUserName,
                        login.SelectedCompanyId,
                        login.SelectedCompanyName);

                    AppLogger.Info("App.Login",
                        $"Kullanıcı girişi: {login.SelectedUserLogin} | Şirket: {login.SelectedCompanyName}");

                    // Aktif oturum kaydı — admin "Aktif Oturumlar" ekranında görür.
                    // MainForm kapatıldığında SessionManager.EndSession çağrılır.
                    SessionManager.RegisterSession(
                        connectionString,
                        login.SelectedUserLogin,
                        login.SelectedCompanyId);
                }

                // 5. ADIM: ANA PENCERE ÇALIŞTIRMA
                using (var edocWorker = new EDocumentIntegrationWorker(
                    connectionString, MainForm.ActiveCompanyId, null))
                {
                    // The worker starts before the message loop. The using block disposes it once
                    // Application.Run returns, which happens when the main window closes.
                    edocWorker.Start();
                    Application.Run(new MainForm());
                }

                // Reached only when Application.Run returns normally. An exception leaves through
                // the catch block without this call.
                SessionManager.EndSession(connectionString);
            }
            catch (Exception ex)
            {
                // After logging and handling, Main returns and the process ends.
                AppLogger.Error("App.Unhandled", ex);
                AppErrorHandler.Handle(ex, "Uygulama başlatılırken hata oluştu");
            }
        }

        /// <summary>
        /// Tries the saved settings first. On failure it loops with no retry limit: it shows
        /// DBAyarForm, re-reads the INI after each OK, tests the result again and shows a warning
        /// box when it still fails. Cancelling the dialog returns null.
        /// </summary>
        private static string EnsureDatabaseConnection()
        {
            string connectionString = BuildConnectionString();
            if (TestConnection(connectionString))
                return connectionString;

            AppLogger.Info("App.Database", "Veritabanı bağlantısı kurulamadı, ayar ekranı gösteriliyor.");

            while (true)
            {
                using (var ayarForm = new DBAyarForm())
                {
                    ayarForm.StartPosition = FormStartPosition.CenterScreen;
                    if (ayarForm.ShowDialog() != DialogResult.OK)
                        return null;
                }
                connectionString = BuildConnectionString();
                if (TestConnection(connectionString))
                    return connectionString;
                MessageBox.Show(
                    "Veritabanı bağlantısı kurulamadı. Lütfen bilgileri kontrol edip tekrar deneyin.",
                    "Bağlantı Hatası",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        private static bool TestConnection(string connectionString)
        {
            // A null string from BuildConnectionString (missing file, or missing server or
            // database) counts as a failed test.
            if (string.IsNullOrWhiteSpace(connectionString))
                return false;
            try
            {
                // Success means Open did not throw, and the using block closes the connection at
                // once. Every exception, including one from a malformed string, is swallowed and
                // returns false.
                using (var conn = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    conn.Open();
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Prefers the INI in the per-user ApplicationData WelroRex folder. If only a copy beside
        /// the executable exists, it tries to move that file there. When neither file exists, it
        /// creates the folder and returns the ApplicationData path anyway, so callers must check
        /// that the file exists, as BuildConnectionString does.
        /// </summary>
        internal static string GetIniFilePath()
        {
            string appDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "WelroRex");
            string appDataIni = Path.Combine(appDataFolder, "FenvivelAyar.ini");

            if (File.Exists(appDataIni))
                return appDataIni;

            string legacyIni = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FenvivelAyar.ini");
            if (File.Exists(legacyIni))
            {
                try
                {
                    Directory.CreateDirectory(appDataFolder);
                    // The copy comes first, so the legacy file is deleted only after the copy
                    // succeeds. Failures are swallowed, and the File.Exists check below decides
                    // whether the copied path is returned.
                    File.Copy(legacyIni, appDataIni, true);
                    File.Delete(legacyIni);
                }
                catch { }
                if (File.Exists(appDataIni))
                    return appDataIni;
            }

            Directory.CreateDirectory(appDataFolder);
            return appDataIni;
        }

        /// <summary>
        /// Reads four keys from the Veritabani_Ayarlari section. The stored password is passed
        /// through CredentialProtector.Unprotect before use. A missing server or database name
        /// returns null.
        /// </summary>
        private static string BuildConnectionString()
        {
            string iniPath = GetIniFilePath();
            if (!File.Exists(iniPath))
                return null;
            IniFile ini = new IniFile(iniPath);
            string kullaniciAdi = ini.Read("Veritabani_Ayarlari", "KullaniciAdi");
            string sifre = WelroRex.Helpers.CredentialProtector.Unprotect(ini.Read("Veritabani_Ayarlari", "Sifre"));
            string serverName = ini.Read("Veritabani_Ayarlari", "Server");
            string dbName = ini.Read("Veritabani_Ayarlari", "Veritabani");

            if (string.IsNullOrEmpty(serverName) || string.IsNullOrEmpty(dbName))
                return null;

            // Each credential becomes its own key=value fragment only when non-empty. If both are
            // empty, Trusted_Connection is appended instead. For example, server S, database D,
            // user u and password p give "Server =S; Database = D; Password=p; User Id=u;". With
            // no credentials the result is "Server =S; Database = D;   Trusted_Connection =
            // True;".
            kullaniciAdi = !string.IsNullOrEmpty(kullaniciAdi) ? "User Id=" + kullaniciAdi + ";" : kullaniciAdi;
            sifre = !string.IsNullOrEmpty(sifre) ? "Password=" + sifre + ";" : sifre;

            return $"Server ={serverName}; Database = {dbName}; {sifre} {kullaniciAdi}" + (string.IsNullOrEmpty(kullaniciAdi) && string.IsNullOrEmpty(sifre) ? " Trusted_Connection = True;" : "");
        }
    }
}

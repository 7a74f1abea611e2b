/*
 * Lets the user install, uninstall, start and stop the Windows service that hosts the local REST
 * API, shows its live state, and exposes the API key and docs page. The constructor resolves the
 * executable and settings paths once, wires the buttons, and starts a timer that calls
 * RefreshStatus every five seconds. Every action builds an sc.exe command line, runs it elevated
 * through RunElevatedCommand, and judges success by searching the captured text output.
 * RefreshStatus reads the state through GetServiceStatus and sets which buttons are enabled, so
 * each action ends by calling it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using WelroRex.Helpers;

namespace WelroRex.Forms.Settings
{
    public partial class ApiServiceForm : XtraForm
    {
        private const string ServiceName = "WelroRexAPI";
        private const string ServiceDisplayName = "WelroRex REST API";
        private const int ApiPort = 5050;
        /// <summary>
        /// Set once in the constructor from FindApiExe and FindApiSettings and never changed after
        /// that; they may point at a file that does not exist.
        /// </summary>
        private string _apiExePath;
        private string _apiSettingsPath;

        public ApiServiceForm()
        {
            InitializeComponent();

            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            _apiExePath = FindApiExe(baseDir);
            _apiSettingsPath = FindApiSettings(baseDir);

            btnInstall.Click += BtnInstall_Click;
            btnUninstall.Click += BtnUninstall_Click;
            btnStart.Click += BtnStart_Click;
            btnStop.Click += BtnStop_Click;
            // The manual refresh and the timer both call the same RefreshStatus, so the button
            // only brings forward the next five-second update.
            btnRefresh.Click += (s, e) => RefreshStatus();
            btnOpenDocs.Click += BtnOpenDocs_Click;
            btnCopyKey.Click += BtnCopyKey_Click;
            timerRefresh.Tick += (s, e) => RefreshStatus();
            timerRefresh.Start();

            // The key is read once when the form opens, so later edits to the settings file appear
            // only after the form is reopened.
            LoadApiKey();
            RefreshStatus();
        }

        /// <summary>
        /// Scans the raw JSON text rather than parsing it, and takes the first quoted string after
        /// the '[' that follows "ApiKeys". For example, "ApiKeys": ["abc","def"] gives "abc". Any
        /// read error is swallowed and the key box stays empty.
        /// </summary>
        private void LoadApiKey()
        {
            try
            {
                if (File.Exists(_apiSettingsPath))
                {
                    var json = File.ReadAllText(_apiSettingsPath);
                    var keysIdx = json.IndexOf("\"ApiKeys\"");
                    if (keysIdx >= 0)
                    {
                        // start is the opening quote of the first array element and end is its
                        // closing quote; the Substring call drops both quotes.
                        var start = json.IndexOf('"', json.IndexOf('[', keysIdx) + 1);
                        var end = json.IndexOf('"', start + 1);
                        if (start >= 0 && end > start)
                            txtApiKey.Text = json.Substring(start + 1, end - start - 1);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs on the UI thread from the timer, the refresh button and each action handler. Each
        /// known state sets a label, a colour and the enabled state of all five action buttons.
        /// </summary>
        private void RefreshStatus()
        {
            var status = GetServiceStatus();
            switch (status)
            {
                case "Running":
                    lblStatus.Text = "Çalışıyor";
                    lblStatus.Appearance.ForeColor = System.Drawing.Color.FromArgb(0, 150, 0);
                    panelStatus.Appearance.BackColor = System.Drawing.Color.FromArgb(0, 200, 0);
                    btnStart.Enabled = false;
                    btnStop.Enabled = true;
                    btnInstall.Enabled = false;
                    btnUninstall.Enabled = false;
                    btnOpenDocs.Enabled = true;
                    break;
                case "Stopped":
                    lblStatus.Text = "Durduruldu";
                    lblStatus.Appearance.ForeColor = System.Drawing.Color.FromArgb(200, 150, 0);
                    panelStatus.Appearance.BackColor = System.Drawing.Color.FromArgb(255, 200, 0);
                    btnStart.Enabled = true;
                    btnStop.Enabled = false;
                    btnInstall.Enabled = false;
                    btnUninstall.Enabled = true;
                    btnOpenDocs.Enabled = false;
                    break;
                case "NotInstalled":
                    lblStatus.Text = "Kurulu Değil";
                    lblStatus.Appearance.ForeColor = System.Drawing.Color.Gray;
                    panelStatus.Appearance.BackColor = System.Drawing.Color.LightGray;
                    btnStart.Enabled = false;
                    btnStop.Enabled = false;
                    btnInstall.Enabled = true;
                    btnUninstall.Enabled = false;
                    btnOpenDocs.Enabled = false;
                    break;
                // Covers transitional states such as StartPending or StopPending; the button
                // states from the previous refresh are left as they were.
                default:
                    lblStatus.Text = status;
                    lblStatus.Appearance.ForeColor = System.Drawing.Color.Gray;
                    panelStatus.Appearance.BackColor = System.Drawing.Color.LightGray;
                    break;
            }
            lblServiceName.Text = ServiceName;
            lblPort.Text = ApiPort.ToString();
            lblApiUrl.Text = $"http://localhost:{ApiPort}";
            // Checked after the switch so that a missing executable overrides whatever status was
            // shown and keeps Install disabled in every state.
            if (!File.Exists(_apiExePath))
            {
                btnInstall.Enabled = false;
                lblStatus.Text = "API dosyası bulunamadı";
                lblStatus.Appearance.ForeColor = System.Drawing.Color.Red;
                panelStatus.Appearance.BackColor = System.Drawing.Color.Red;
            }
        }

        /// <summary>
        /// Returns the ServiceControllerStatus enum name, such as "Running" or "Stopped".
        /// ServiceController throws InvalidOperationException when no service has that name, and
        /// that case is mapped to "NotInstalled"; other exceptions are not caught here.
        /// </summary>
        private string GetServiceStatus()
        {
            try
            {
                using (var sc = new ServiceController(ServiceName))
                {
                    return sc.Status.ToString();
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is NotImplementedException) // Mono: Windows servisi yok
            {
                return "NotInstalled";
            }
        }

        private void BtnInstall_Click(object sender, EventArgs e)
        {
            if (!File.Exists(_apiExePath))
            {
                BravatixMessageBox.ShowError("API çalıştırılabilir dosyası bulunamadı:\n" + _apiExePath);
                return;
            }

            // Caret-escapes cmd.exe metacharacters because the path passes through cmd /c. For
            // example, C:\A&B\x.exe becomes C:\A^&B\x.exe, so the & is not read as a command
            // separator.
            var cmdExePath = _apiExePath.Replace("^", "^^").Replace("&", "^&").Replace("(", "^(").Replace(")", "^)").Replace("|", "^|").Replace("<", "^<").Replace(">", "^>");
            // sc.exe expects a space after each "option=". The escaped inner quotes keep a path
            // with spaces whole inside binPath, and && runs the description step only if create
            // succeeded.
            var output = RunElevatedCommand($"sc.exe create {ServiceName} binPath= \"\\\"{cmdExePath}\\\" --urls=http://localhost:{ApiPort}\" start= auto DisplayName= \"{ServiceDisplayName}\" && sc.exe description {ServiceName} \"WelroRex REST API Servisi\"");
            // "Hata:" is the prefix RunElevatedCommand puts on its own errors, such as a declined
            // elevation prompt, so one check covers both sc.exe and launch failures.
            if (output.Contains("FAILED") || output.Contains("Hata:"))
                BravatixMessageBox.ShowError($"Servis kurulumu başarısız:\n{output}");
            else
                BravatixMessageBox.ShowSuccess("Servis başarıyla kuruldu.");
            RefreshStatus();
        }

        private void BtnUninstall_Click(object sender, EventArgs e)
        {
            if (!BravatixMessageBox.AskQuestion("Servisi kaldırmak istediğinize emin misiniz?"))
                return;

            // A single & runs delete even if stop fails, for example when the service is already
            // stopped. The two-second timeout gives the service time to stop first.
            var output = RunElevatedCommand("sc.exe stop WelroRexAPI & timeout /t 2 /nobreak >nul & sc.exe delete WelroRexAPI");
            // Only the "FAILED 5" text (access denied) counts as failure here, so other FAILED
            // codes from the stop step still show success.
            if (output.Contains("FAILED 5") || output.Contains("Hata:"))
                BravatixMessageBox.ShowError($"Servis kaldırma başarısız:\n{output}");
            else
                BravatixMessageBox.ShowSuccess("Servis başarıyla kaldırıldı.");
            RefreshStatus();
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            var output = RunElevatedCommand("sc.exe start WelroRexAPI");
            if (output.Contains("FAILED") || output.Contains("Hata:"))
            {
                BravatixMessageBox.ShowError($"Servis başlatılamadı:\n{output}");
                RefreshStatus();
                return;
            }
            // Blocks the UI thread for two seconds so the service can leave StartPending before
            // its state is read again; timer ticks wait until this finishes.
            Thread.Sleep(2000);
            RefreshStatus();
            // A service still starting after the wait gets an informational message instead of an
            // error; the next timer tick updates the display.
            if (GetServiceStatus() == "Running")
                BravatixMessageBox.ShowSuccess("Servis başlatıldı.");
            else
                BravatixMessageBox.ShowInfo("Servis başlatılıyor, birkaç saniye bekleyin...");
        }

        private void BtnStop_Click(object sender, EventArgs e)
        {
            var output = RunElevatedCommand("sc.exe stop WelroRexAPI");
            if (output.Contains("FAILED") || output.Contains("Hata:"))
                BravatixMessageBox.ShowError($"Servis durdurulamadı:\n{output}");
            else
            {
                Thread.Sleep(2000);
                BravatixMessageBox.ShowSuccess("Servis durduruldu.");
            }
            RefreshStatus();
        }

        private void BtnOpenDocs_Click(object sender, EventArgs e)
        {
            try
            {
                // UseShellExecute is needed so the URL opens in the default browser rather than
                // being run as a program.
                Process.Start(new ProcessStartInfo
                {
                    FileName = $"http://localhost:{ApiPort}/scalar/v1",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError("Tarayıcı açılamadı: " + ex.Message);
            }
        }

        private void BtnCopyKey_Click(object sender, EventArgs e)
        {
            // The key box may be empty when the settings file or the ApiKeys entry was missing,
            // and then nothing is copied.
            if (!string.IsNullOrEmpty(txtApiKey.Text))
            {
                Clipboard.SetText(txtApiKey.Text);
                BravatixMessageBox.ShowInfo("API Key panoya kopyalandı.");
            }
        }

        /// <summary>
        /// The "runas" verb needs UseShellExecute, which rules out redirecting the process streams.
        /// So cmd itself redirects stdout and stderr of the whole parenthesised command into a temp
        /// file, which is read back afterwards.
        /// </summary>
        private static string RunElevatedCommand(string command)
        {
            try
            {
                var tempFile = System.IO.Path.GetTempFileName();
                var psi = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/c (" + command + ") > \"" + tempFile + "\" 2>&1",
                    UseShellExecute = true,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                using (var proc = Process.Start(psi))
                {
                    // Waits at most 30 seconds; if cmd is still running after that, the output
                    // read next may be incomplete.
                    proc.WaitForExit(30000);
                }
                var output = System.IO.File.Exists(tempFile) ? System.IO.File.ReadAllText(tempFile) : "";
                // Deleting the temp file is best effort; a failure leaves the file behind and does
                // not affect the result.
                try { System.IO.File.Delete(tempFile); } catch { }
                return output;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Process.Start throws Win32Exception when the elevation prompt is declined; the
                // "Hata:" prefix lets callers treat it as a failure.
                return "Hata: Yönetici izni reddedildi.";
            }
            catch (Exception ex)
            {
                return "Hata: " + ex.Message;
            }
        }

        /// <summary>
        /// Tries a sibling deployment folder, then the app's own folder, then Debug and Release
        /// build outputs three levels up, and returns the first that exists. If none exists it
        /// returns the first candidate, so error messages show the expected deployment location.
        /// </summary>
        private static string FindApiExe(string baseDir)
        {
            var candidates = new[]
            {
                Path.Combine(baseDir, "..", "WelroRex.API", "WelroRex.API.exe"),
                Path.Combine(baseDir, "WelroRex.API.exe"),
                Path.Combine(baseDir, "..", "..", "..", "WelroRex.API", "bin", "Debug", "net9.0", "WelroRex.API.exe"),
                Path.Combine(baseDir, "..", "..", "..", "WelroRex.API", "bin", "Release", "net9.0", "WelroRex.API.exe")
            };
            foreach (var c in candidates)
            {
                var full = Path.GetFullPath(c);
                if (File.Exists(full)) return full;
            }
            return Path.GetFullPath(candidates[0]);
        }

        /// <summary>
        /// Uses the same search order as FindApiExe, minus the build-output folders, and falls back
        /// to the first candidate. In that case LoadApiKey finds no file and leaves the key empty.
        /// </summary>
        private static string FindApiSettings(string baseDir)
        {
            var candidates = new[]
            {
                Path.Combine(baseDir, "..", "WelroRex.API", "appsettings.json"),
                Path.Combine(baseDir, "appsettings.json"),
                Path.Combine(baseDir, "..", "..", "..", "WelroRex.API", "appsettings.json")
            };
            foreach (var c in candidates)
            {
                var full = Path.GetFullPath(c);
                if (File.Exists(full)) return full;
            }
            return Path.GetFullPath(candidates[0]);
        }
    }
}

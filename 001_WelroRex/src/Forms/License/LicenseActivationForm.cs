/*
 * Shows a fixed-size dialog through which the user gets a license in place: it displays this
 * machine's identifier for copying or mailing, and it takes license text pasted into a memo or
 * loaded from a file and hands it to LicenseManager.InstallLicense. It can also start a trial
 * through LicenseManager.ActivateTrial. The constructor builds every control first and only then
 * fills the status line from LicenseManager.Status, which is read again after each failed
 * activation. A successful activation or trial start closes the dialog with DialogResult.OK, while
 * the close button returns Cancel, so the caller can tell the outcomes apart.
 */
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WelroRex.Licensing;
using WelroRex.Localization;

namespace WelroRex.Forms.License
{
    /// <summary>
    /// Lisans etkinleştirme: makine kimliği, lisans anahtarını yapıştırma veya dosyadan yükleme,
    /// deneme sürümünü başlatma.
    /// </summary>
    public class LicenseActivationForm : XtraForm
    {
        private LabelControl _lblTitle;
        private LabelControl _lblStatus;
        private LabelControl _lblMachineIdLabel;
        private TextEdit _txtMachineId;
        private SimpleButton _btnCopyMachineId;
        private SimpleButton _btnSendMachineId;
        private LabelControl _lblPasteLicense;
        private MemoEdit _txtLicenseKey;
        private SimpleButton _btnActivate;
        private SimpleButton _btnStartTrial;
        private SimpleButton _btnLoadFile;
        private SimpleButton _btnExit;

        public LicenseActivationForm()
        {
            Text = LanguageManager.T("License.Form.Title");
            Size = new Size(620, 520);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = true;
            ShowIcon = false;
            BuildUI();
            // This must come after BuildUI, because it writes to _lblStatus and _btnStartTrial,
            // which stay null until BuildUI creates them.
            UpdateStatusDisplay();
        }

        private void BuildUI()
        {
            // y is a running top coordinate in pixels: each section places its controls at y and
            // then advances it, so a new row only needs its height added and every later section
            // moves down. Traced through, the title sits at 20, status at 65, the machine-ID row
            // at 115, the paste label at 155, the memo at 177 and the buttons at 392.
            int y = 20;

            // ── Title ──
            _lblTitle = new LabelControl
            {
                Text = LanguageManager.T("License.Form.Title"),
                Location = new Point(20, y),
                Font = new Font("Segoe UI", 14, FontStyle.Bold),
                AutoSizeMode = LabelAutoSizeMode.Default
            };
            y += 45;

            // ── Status ──
            _lblStatus = new LabelControl
            {
                Location = new Point(20, y),
                AutoSizeMode = LabelAutoSizeMode.None,
                Size = new Size(565, 40),
                Appearance = { ForeColor = Color.Crimson, Font = new Font("Segoe UI", 9.5f) }
            };
            // The status label is 40 pixels tall, so 50 leaves a 10-pixel gap; its text is filled
            // later by UpdateStatusDisplay.
            y += 50;

            // ── Machine ID ──
            _lblMachineIdLabel = new LabelControl
            {
                Text = LanguageManager.T("License.Form.MachineId"),
                Location = new Point(20, y + 3),
                AutoSizeMode = LabelAutoSizeMode.Default
            };
            _txtMachineId = new TextEdit
            {
                Location = new Point(150, y),
                Size = new Size(250, 24),
                Properties = { ReadOnly = true },
                Font = new Font("Courier New", 10, FontStyle.Bold)
            };
            // The identifier is read once here; the copy and mail handlers later take it from this
            // read-only box rather than asking HardwareFingerprint again.
            _txtMachineId.Text = HardwareFingerprint.GetMachineId();
            _btnCopyMachineId = new SimpleButton
            {
                Text = LanguageManager.T("Common.Copy"),
                Location = new Point(410, y),
                Size = new Size(80, 24)
            };
            _btnCopyMachineId.Click += BtnCopyMachineId_Click;

            _btnSendMachineId = new SimpleButton
            {
                Text = LanguageManager.T("License.Form.SendMail"),
                Location = new Point(495, y),
                Size = new Size(90, 24)
            };
            _btnSendMachineId.Click += BtnSendMachineId_Click;
            y += 40;

            // ── Paste License ──
            _lblPasteLicense = new LabelControl
            {
                Text = LanguageManager.T("License.Form.PasteLicense"),
                Location = new Point(20, y),
                AutoSizeMode = LabelAutoSizeMode.Default
            };
            y += 22;

            _txtLicenseKey = new MemoEdit
            {
                Location = new Point(20, y),
                Size = new Size(565, 200)
            };
            _txtLicenseKey.Properties.ScrollBars = ScrollBars.Vertical;
            // The memo is 200 pixels tall, so 215 leaves 15 pixels before the button row.
            y += 215;

            // ── Buttons ──
            _btnActivate = new SimpleButton
            {
                Text = LanguageManager.T("License.Form.Activate"),
                Location = new Point(20, y),
                Size = new Size(150, 36)
            };
            _btnActivate.Click += BtnActivate_Click;

            _btnLoadFile = new SimpleButton
            {
                Text = "...",
                Location = new Point(175, y),
                Size = new Size(40, 36)
            };
            _btnLoadFile.Click += BtnLoadFile_Click;

            _btnStartTrial = new SimpleButton
            {
                Text = LanguageManager.T("License.Form.StartTrial"),
                Location = new Point(230, y),
                Size = new Size(200, 36)
            };
            _btnStartTrial.Click += BtnStartTrial_Click;

            _btnExit = new SimpleButton
            {
                Text = LanguageManager.T("Common.Close"),
                Location = new Point(500, y),
                Size = new Size(85, 36)
            };
            _btnExit.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };

            Controls.AddRange(new Control[]
            {
                _lblTitle, _lblStatus,
                _lblMachineIdLabel, _txtMachineId, _btnCopyMachineId, _btnSendMachineId,
                _lblPasteLicense, _txtLicenseKey,
                _btnActivate, _btnLoadFile, _btnStartTrial, _btnExit
            });
        }

        private void UpdateStatusDisplay()
        {
            // The trial button is made visible on every call, whatever the status turns out to be.
            _btnStartTrial.Visible = true;
            // Only NotFound, Expired, MachineMismatch, InvalidSignature and Tampered have their
            // own branches, and InvalidSignature and Tampered share one message. Any other status,
            // Valid included, falls to the default and shows the not-found message.
            switch (LicenseManager.Status)
            {
                case LicenseStatus.NotFound:
                    _lblStatus.Text = LanguageManager.T("License.Status.NotFound");
                    break;
                case LicenseStatus.Expired:
                    _lblStatus.Text = LanguageManager.T("License.Status.Expired");
                    break;
                case LicenseStatus.MachineMismatch:
                    _lblStatus.Text = LanguageManager.T("License.Status.MachineMismatch");
                    break;
                case LicenseStatus.InvalidSignature:
                case LicenseStatus.Tampered:
                    _lblStatus.Text = LanguageManager.T("License.Status.Invalid");
                    break;
                default:
                    _lblStatus.Text = LanguageManager.T("License.Status.NotFound");
                    break;
            }
        }

        private void BtnSendMachineId_Click(object sender, EventArgs e)
        {
            try
            {
                string machineId = _txtMachineId.Text;
                // Subject and body are percent-escaped separately with Uri.EscapeDataString, so
                // the CRLF breaks, spaces and non-ASCII letters survive inside the mailto URI, and
                // an ampersand in the identifier cannot split the query.
                string subject = Uri.EscapeDataString("WelroRex Lisans Talebi");
                string body = "Merhaba,\r\n\r\nWelroRex için lisans talebinde bulunmak istiyorum.\r\n\r\nMakine Kimliği: " + machineId + "\r\nFirma Adı: \r\nİletişim: \r\n\r\nTeşekkürler.";

                string bodyEncoded = Uri.EscapeDataString(body);
                // Process.Start asks the system to open the mailto URI. When that throws, for
                // example with no mail program set up, the catch shows the address in a warning so
                // it can be used by hand, and it logs the exception message.
                System.Diagnostics.Process.Start($"mailto:license@vendor.example?subject={subject}&body={bodyEncoded}");
            }
            catch (Exception ex)
            {
                WelroRex.Helpers.BravatixMessageBox.ShowWarning(LanguageManager.T("License.Form.SendMailFailed") + "\n\nlicense@vendor.example");
                WelroRex.Helpers.AppLogger.Warning("LicenseActivation.SendMail", ex.Message);
            }
        }

        private void BtnCopyMachineId_Click(object sender, EventArgs e)
        {
            try
            {
                // Clipboard.SetText throws on an empty string and when the clipboard is held
                // elsewhere; the bare catch turns any such failure into a warning.
                Clipboard.SetText(_txtMachineId.Text);
                WelroRex.Helpers.BravatixMessageBox.ShowInfo(LanguageManager.T("Common.Copied"));
            }
            catch { WelroRex.Helpers.BravatixMessageBox.ShowWarning(LanguageManager.T("Common.CopyFailed")); }
        }

        private void BtnActivate_Click(object sender, EventArgs e)
        {
            // The null-conditional Trim lets a null Text reach the empty check, and
            // whitespace-only input trims to an empty string, so both show the paste hint without
            // calling LicenseManager.
            string input = _txtLicenseKey.Text?.Trim();
            if (string.IsNullOrEmpty(input))
            {
                WelroRex.Helpers.BravatixMessageBox.ShowWarning(LanguageManager.T("License.Form.PasteLicenseHint"));
                return;
            }

            if (LicenseManager.InstallLicense(input, out LicenseStatus status, out string error))
            {
                WelroRex.Helpers.BravatixMessageBox.ShowInfo(LanguageManager.T("License.Form.ActivatedSuccess"));
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // On failure a specific error text wins, and when error is null the message is
                // built from the returned status. The label is then refreshed from
                // LicenseManager.Status so it describes the state after this attempt.
                WelroRex.Helpers.BravatixMessageBox.ShowError(error ?? LicenseManager.DescribeStatus(status));
                UpdateStatusDisplay();
            }
        }

        private void BtnLoadFile_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "License files (*.lic)|*.lic|All files (*.*)|*.*";
                dlg.Title = LanguageManager.T("License.Form.Title");
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // Loading only copies the file, read as UTF-8, into the memo; the user
                        // still has to press the activate button. A cancelled dialog leaves the
                        // memo untouched, and a read failure shows the exception message while the
                        // old text stays.
                        _txtLicenseKey.Text = System.IO.File.ReadAllText(dlg.FileName, System.Text.Encoding.UTF8);
                    }
                    catch (Exception ex)
                    {
                        WelroRex.Helpers.BravatixMessageBox.ShowError(ex.Message);
                    }
                }
            }
        }

        private void BtnStartTrial_Click(object sender, EventArgs e)
        {
            if (LicenseManager.ActivateTrial(out string error))
            {
                // When GetTrialDaysRemaining returns null, 30 is shown instead. That number is the
                // single argument string.Format fills into the localized message.
                int days = LicenseManager.GetTrialDaysRemaining() ?? 30;
                WelroRex.Helpers.BravatixMessageBox.ShowInfo(string.Format(LanguageManager.T("License.Form.TrialStarted"), days));
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // The generic trial-failed text is used only when ActivateTrial left error null.
                WelroRex.Helpers.BravatixMessageBox.ShowError(error ?? LanguageManager.T("License.Form.TrialFailed"));
            }
        }
    }
}

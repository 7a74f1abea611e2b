/*
 * Shows a dialog that checks for an application update, shows the outcome and release notes, and,
 * if the user agrees, downloads the package and hands it to the updater. The check runs once the
 * form is shown, and its result is kept in _checkResult. The Update button is enabled only when
 * that result reports an available update, and its click handler reads the same stored result to
 * download. During a download, progress and status events from the service arrive off the UI
 * thread and are marshalled back with BeginInvoke before they touch any control.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Localization;
using WelroRex.Services;

namespace WelroRex.Forms.Update
{
    /// <summary>
    /// Güncelleme kontrol ve indirme formu
    /// </summary>
    public class UpdateCheckForm : XtraForm
    {
        #region UI

        private DevExpress.XtraEditors.LabelControl lblStatus;
        private DevExpress.XtraEditors.MemoEdit memoReleaseNotes;
        private DevExpress.XtraEditors.ProgressBarControl progressBar;
        private DevExpress.XtraEditors.SimpleButton btnUpdate;
        private DevExpress.XtraEditors.SimpleButton btnClose;
        private DevExpress.XtraEditors.LabelControl lblVersionInfo;

        #endregion

        /// <summary>
        /// One service instance is used for both the check and the download, so event handlers
        /// attached at download time belong to the same object that performed the check.
        /// </summary>
        private readonly UpdateService _updateService;
        /// <summary>
        /// Stays null until CheckForUpdate finishes, and stays null if that call throws, which the
        /// click handler's null guard covers.
        /// </summary>
        private UpdateCheckResult _checkResult;
        private bool _isManualCheck;

        public UpdateCheckForm(bool isManualCheck = true)
        {
            _isManualCheck = isManualCheck;
            _updateService = new UpdateService();

            InitializeComponents();

            // The check starts on Shown rather than in the constructor, so the window is already
            // visible with its "checking" text while the service call is awaited.
            Shown += async (s, e) => await CheckForUpdate();
        }

        private void InitializeComponents()
        {
            Text = LanguageManager.T("Update.Title");
            Size = new System.Drawing.Size(520, 420);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            // The grid has five rows: status, version, notes, progress and buttons. Only the notes
            // row is percentage-sized, so it absorbs all height left after the fixed 30+30+30+40
            // pixel rows and the 16-pixel padding.
            var tableLayout = new System.Windows.Forms.TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(16),
                RowCount = 5,
                ColumnCount = 2
            };
            // Two equal columns let the two buttons in the last row each take half the width,
            // while the other controls span both columns.
            tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50));
            tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50));
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30));
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30));
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100));
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30));
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40));

            lblStatus = new DevExpress.XtraEditors.LabelControl
            {
                Text = LanguageManager.T("Update.Checking"),
                Dock = DockStyle.Fill
            };
            lblStatus.Appearance.Font = new System.Drawing.Font("Tahoma", 10, System.Drawing.FontStyle.Bold);
            tableLayout.Controls.Add(lblStatus, 0, 0);
            tableLayout.SetColumnSpan(lblStatus, 2);

            lblVersionInfo = new DevExpress.XtraEditors.LabelControl
            {
                Text = LanguageManager.T("Update.CurrentVersion") + ": " + Application.ProductVersion,
                Dock = DockStyle.Fill
            };
            lblVersionInfo.Appearance.Font = new System.Drawing.Font("Tahoma", 9);
            tableLayout.Controls.Add(lblVersionInfo, 0, 1);
            tableLayout.SetColumnSpan(lblVersionInfo, 2);

            memoReleaseNotes = new DevExpress.XtraEditors.MemoEdit
            {
                Dock = DockStyle.Fill
            };
            memoReleaseNotes.Properties.ReadOnly = true;
            memoReleaseNotes.Properties.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            tableLayout.Controls.Add(memoReleaseNotes, 0, 2);
            tableLayout.SetColumnSpan(memoReleaseNotes, 2);

            // Kept hidden until a download starts, so the 30-pixel row stays empty during the
            // check.
            progressBar = new DevExpress.XtraEditors.ProgressBarControl
            {
                Dock = DockStyle.Fill,
                Visible = false
            };
            tableLayout.Controls.Add(progressBar, 0, 3);
            tableLayout.SetColumnSpan(progressBar, 2);

            // Güncelle butonu
            btnUpdate = new DevExpress.XtraEditors.SimpleButton
            {
                Text = LanguageManager.T("Update.UpdateNow"),
                Dock = DockStyle.Fill,
                Enabled = false
            };
            btnUpdate.Appearance.BackColor = System.Drawing.Color.FromArgb(0, 122, 204);
            btnUpdate.Appearance.ForeColor = System.Drawing.Color.White;
            // DevExpress appearance colours take effect only when the matching Use flags are set,
            // so without these the blue background and white text would not show.
            btnUpdate.Appearance.Options.UseBackColor = true;
            btnUpdate.Appearance.Options.UseForeColor = true;
            btnUpdate.Click += BtnUpdate_Click;
            tableLayout.Controls.Add(btnUpdate, 0, 4);

            btnClose = new DevExpress.XtraEditors.SimpleButton
            {
                Text = LanguageManager.T("Buttons.Close"),
                Dock = DockStyle.Fill
            };
            btnClose.Click += (s, e) => Close();
            tableLayout.Controls.Add(btnClose, 1, 4);

            Controls.Add(tableLayout);
        }

        private async Task CheckForUpdate()
        {
            try
            {
                _checkResult = await _updateService.CheckForUpdateWithLicenseAsync();

                // Each status sets both the headline label and the notes box. A status not listed
                // here leaves the "checking" text in place and the Update button disabled.
                switch (_checkResult.Status)
                {
                    case UpdateCheckStatus.UpToDate:
                        lblStatus.Text = LanguageManager.T("Update.UpToDate");
                        memoReleaseNotes.Text = LanguageManager.T("Update.UpToDateMessage");
                        break;

                    case UpdateCheckStatus.UpdateAvailable:
                        lblStatus.Text = string.Format(
                            LanguageManager.T("Update.Available"),
                            _checkResult.UpdateInfo.LatestVersion);
                        // Null release notes become an empty box.
                        memoReleaseNotes.Text = _checkResult.UpdateInfo.ReleaseNotes ?? "";
                        btnUpdate.Enabled = true;

                        // A required update keeps the same flow and only adds a suffix to the
                        // label, e.g. "<available text> (<required text>)".
                        if (_checkResult.UpdateInfo.IsRequired)
                        {
                            lblStatus.Text += " (" + LanguageManager.T("Update.Required") + ")";
                        }
                        break;

                    case UpdateCheckStatus.LicenseNotSufficient:
                        lblStatus.Text = LanguageManager.T("Update.LicenseInsufficient");
                        // When the service gives no maximum version, "?" is passed into the
                        // message format.
                        var maxVer = _checkResult.MaxAllowedVersion ?? "?";
                        memoReleaseNotes.Text = string.Format(
                            LanguageManager.T("Update.LicenseMessage"), maxVer);
                        break;

                    case UpdateCheckStatus.CheckFailed:
                        lblStatus.Text = LanguageManager.T("Update.CheckFailed");
                        memoReleaseNotes.Text = LanguageManager.T("Update.CheckFailedMessage");
                        break;
                }
            }
            catch (Exception ex)
            {
                lblStatus.Text = LanguageManager.T("Update.CheckFailed");
                memoReleaseNotes.Text = ex.Message;
                Helpers.AppLogger.Error("UpdateCheckForm.CheckForUpdate", ex);
            }
        }

        /// <summary>
        /// This is async void because it is an event handler. Every failure after the guard is
        /// caught below, so none escapes to the message loop.
        /// </summary>
        private async void BtnUpdate_Click(object sender, EventArgs e)
        {
            if (_checkResult?.UpdateInfo == null) return;

            // Both buttons are disabled so the dialog cannot be closed or a second download
            // started while this one runs.
            btnUpdate.Enabled = false;
            btnClose.Enabled = false;
            progressBar.Visible = true;

            _updateService.DownloadProgressChanged += (pct) =>
            {
                // BeginInvoke needs a live window handle, so progress reports that arrive after
                // the form is disposed are dropped.
                if (IsDisposed || !IsHandleCreated) return;
                BeginInvoke(new Action(() =>
                {
                    progressBar.EditValue = pct;
                    // The percent sign comes before the number, so a value of 45 shows as
                    // "<downloading text> %45".
                    lblStatus.Text = $"{LanguageManager.T("Update.Downloading")} %{pct}";
                }));
            };

            _updateService.StatusChanged += (msg) =>
            {
                // Status messages are marshalled to the UI thread the same way as progress
                // updates.
                BeginInvoke(new Action(() => lblStatus.Text = msg));
            };

            try
            {
                string zipPath = await _updateService.DownloadUpdateAsync(_checkResult.UpdateInfo);
                lblStatus.Text = LanguageManager.T("Update.Installing");

                // The user confirms before the restart because LaunchUpdaterAndExit receives the
                // downloaded zip path and, by its name, ends this process.
                var result = XtraMessageBox.Show(
                    LanguageManager.T("Update.RestartConfirm"),
                    LanguageManager.T("Update.Title"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    _updateService.LaunchUpdaterAndExit(zipPath);
                }
                else
                {
                    lblStatus.Text = LanguageManager.T("Update.ReadyToInstall");
                    btnClose.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                // On failure the exception message replaces the release notes and Close is
                // re-enabled so the dialog can be dismissed. Update stays disabled.
                lblStatus.Text = LanguageManager.T("Update.DownloadFailed");
                memoReleaseNotes.Text = ex.Message;
                btnClose.Enabled = true;
                Helpers.AppLogger.Error("UpdateCheckForm.Download", ex);
            }
        }
    }
}

/*
 * Dialog that lists the active company's fiscal years and, through FiscalYearService, runs or
 * reverses a year-end closing for the selected one. LoadFiscalYears fills _fiscalYears and the
 * combo box in the same order, so a combo index is used directly as a list index. It runs in the
 * constructor and again after each closing or revert that does not throw. UpdateButtons allows
 * closing only for an open year and reverting only for a closed one. Progress goes to a read-only
 * log through AppendLog, which processes pending window messages so each line appears before the
 * blocking service call runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Localization;
using WelroRex.Data;
using WelroRex.Core.Entities;
using WelroRex.Helpers;
using WelroRex.Business.Services;

namespace WelroRex.Forms.Accounting
{
    public class YearEndClosingForm : XtraForm
    {
        private ComboBoxEdit cmbFiscalYear;
        private MemoEdit memoLog;
        private SimpleButton btnClose;
        private SimpleButton btnRevert;
        private SimpleButton btnCancel;
        private ProgressBarControl progressBar;

        // Dropdown'a eklenen item'ları takip etmek için
        private List<FiscalYearItem> _fiscalYears;

        /// <summary>
        /// Holds just the fields the dialog needs, copied out inside the query so nothing depends
        /// on the disposed context.
        /// </summary>
        private class FiscalYearItem
        {
            public int ID { get; set; }
            public int Year { get; set; }
            public string Name { get; set; }
            public FiscalYearStatus Status { get; set; }
        }

        public YearEndClosingForm()
        {
            this.Text = LanguageManager.T("Form.YearEndClosing.Title");
            this.Size = new System.Drawing.Size(600, 500);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            InitializeComponents();
            LoadFiscalYears();
        }

        private void InitializeComponents()
        {
            int y = 20;

            // Fiscal Year selector
            var lblFiscalYear = new LabelControl
            {
                Text = LanguageManager.T("Form.YearEndClosing.SelectYear"),
                Location = new System.Drawing.Point(20, y + 3),
                AutoSizeMode = LabelAutoSizeMode.None,
                Width = 100
            };
            this.Controls.Add(lblFiscalYear);

            cmbFiscalYear = new ComboBoxEdit
            {
                Location = new System.Drawing.Point(130, y),
                Width = 300
            };
            // Text editing is disabled so only listed items can be chosen, which keeps
            // SelectedIndex either a list index or -1.
            cmbFiscalYear.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            cmbFiscalYear.SelectedIndexChanged += CmbFiscalYear_SelectedIndexChanged;
            this.Controls.Add(cmbFiscalYear);
            y += 40;

            // Info panel
            var grpInfo = new GroupControl
            {
                Text = LanguageManager.T("Form.YearEndClosing.InfoTitle"),
                Location = new System.Drawing.Point(20, y),
                Size = new System.Drawing.Size(545, 100)
            };
            this.Controls.Add(grpInfo);

            var lblInfo = new LabelControl
            {
                Text = LanguageManager.T("Form.YearEndClosing.InfoText"),
                Location = new System.Drawing.Point(15, 25),
                AutoSizeMode = LabelAutoSizeMode.None,
                Size = new System.Drawing.Size(510, 65)
            };
            lblInfo.Appearance.Font = new System.Drawing.Font("Tahoma", 8.5f);
            grpInfo.Controls.Add(lblInfo);
            y += 110;

            // Progress bar
            progressBar = new ProgressBarControl
            {
                Location = new System.Drawing.Point(20, y),
                Size = new System.Drawing.Size(545, 20),
                Visible = false
            };
            this.Controls.Add(progressBar);
            y += 30;

            // Log window
            memoLog = new MemoEdit
            {
                Location = new System.Drawing.Point(20, y),
                Size = new System.Drawing.Size(545, 200),
                Properties = { ReadOnly = true }
            };
            this.Controls.Add(memoLog);
            y += 210;

            // Buttons
            btnClose = new SimpleButton
            {
                Text = LanguageManager.T("Form.YearEndClosing.PerformClosing"),
                Location = new System.Drawing.Point(130, y),
                Width = 150,
                Height = 30
            };
            btnClose.Click += BtnClose_Click;
            this.Controls.Add(btnClose);

            btnRevert = new SimpleButton
            {
                Text = LanguageManager.T("Form.YearEndClosing.RevertClosing"),
                Location = new System.Drawing.Point(290, y),
                Width = 150,
                Height = 30
            };
            btnRevert.Click += BtnRevert_Click;
            this.Controls.Add(btnRevert);

            btnCancel = new SimpleButton
            {
                Text = LanguageManager.T("Common.Close"),
                Location = new System.Drawing.Point(450, y),
                Width = 100,
                Height = 30
            };
            btnCancel.Click += (s, e) => Close();
            this.Controls.Add(btnCancel);
        }

        private void LoadFiscalYears()
        {
            // A missing active company becomes 0 and is matched in the query like any other ID.
            var companyId = MainForm.ActiveCompanyId ?? 0;

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Ordered newest year first, so index 0, which is selected below, is the most
                // recent year.
                _fiscalYears = db.fiscalYears
                    .Where(f => f.CompanyId == companyId)
                    .OrderByDescending(f => f.Year)
                    .Select(f => new FiscalYearItem
                    {
                        ID = f.ID,
                        Year = f.Year,
                        Name = f.Name,
                        Status = f.Status
                    })
                    .ToList();
            }

            // The items are cleared before refilling so that a reload does not duplicate entries.
            cmbFiscalYear.Properties.Items.Clear();

            foreach (var fy in _fiscalYears)
            {
                // Any status other than Open or Closed is shown with the StatusClosing label.
                string statusText = fy.Status == FiscalYearStatus.Open ? LanguageManager.T("Form.FiscalYear.StatusOpen") :
                                   fy.Status == FiscalYearStatus.Closed ? LanguageManager.T("Form.FiscalYear.StatusClosed") : LanguageManager.T("Form.FiscalYear.StatusClosing");
                cmbFiscalYear.Properties.Items.Add($"{fy.Name} [{statusText}]");
            }

            if (_fiscalYears.Any())
            {
                // When this changes the index, SelectedIndexChanged updates the buttons. With no
                // years nothing is selected, and the buttons keep whatever state they had.
                cmbFiscalYear.SelectedIndex = 0;
            }
        }

        private void CmbFiscalYear_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // Both bounds are checked because the index is used on _fiscalYears directly.
            if (cmbFiscalYear.SelectedIndex < 0 || cmbFiscalYear.SelectedIndex >= _fiscalYears.Count)
                return;

            // Any status other than Open or Closed disables both buttons.
            var selectedFy = _fiscalYears[cmbFiscalYear.SelectedIndex];

            // Açık dönem kapatılabilir
            btnClose.Enabled = selectedFy.Status == FiscalYearStatus.Open;

            // Kapalı dönem açılabilir
            btnRevert.Enabled = selectedFy.Status == FiscalYearStatus.Closed;
        }

        private void AppendLog(string message)
        {
            // Each entry gets an HH:mm:ss timestamp and a CRLF ending, and the whole text is
            // reassigned every time.
            memoLog.Text += $"[{DateTime.Now:HH:mm:ss}] {message}\r\n";
            memoLog.SelectionStart = memoLog.Text.Length;
            memoLog.ScrollToCaret();
            // The work runs on the UI thread, so without this the log and progress bar would not
            // repaint until the handler returns.
            Application.DoEvents();
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            if (cmbFiscalYear.SelectedIndex < 0)
                return;

            // Only -1 is checked here, because the combo and the list are always rebuilt together.
            var selectedFy = _fiscalYears[cmbFiscalYear.SelectedIndex];

            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.YearEndClosing.ConfirmClosing"), selectedFy.Name)))
                return;

            try
            {
                // Both buttons stay disabled during the run until UpdateButtons sets them again.
                btnClose.Enabled = false;
                btnRevert.Enabled = false;
                progressBar.Visible = true;
                // The run has three steps: positions 1 and 2 only record log lines before the
                // service call, and position 3 marks the call's return.
                progressBar.Properties.Maximum = 3;
                memoLog.Text = ""; // Log'u temizle

                // Adım 1: Başlangıç
                AppendLog(LanguageManager.T("Form.YearEndClosing.LogStarting"));
                progressBar.Position = 1;

                // Adım 2: Dönem kontrolleri
                AppendLog(LanguageManager.T("Form.YearEndClosing.LogCheckingPeriods"));
                progressBar.Position = 2;

                // Adım 3: Devir kayıtları
                AppendLog(LanguageManager.T("Form.YearEndClosing.LogGeneratingEntries"));
                // This single service call does the whole closing and returns a result carrying
                // Success and the two entry numbers logged below.
                var result = FiscalYearService.PerformYearEndClosing(
                    MainForm.ConnectionString,
                    selectedFy.ID,
                    MainForm.ActiveUserLogin);

                progressBar.Position = 3;

                // When Success is false, nothing is logged or shown, but the list is still
                // reloaded.
                if (result.Success)
                {
                    AppendLog(string.Format(LanguageManager.T("Form.YearEndClosing.LogClosingEntry"), result.ClosingEntryNumber));
                    AppendLog(string.Format(LanguageManager.T("Form.YearEndClosing.LogOpeningEntry"), result.OpeningEntryNumber));
                    AppendLog(LanguageManager.T("Form.YearEndClosing.LogCompleted"));

                    BravatixMessageBox.ShowInfo(LanguageManager.T("Form.YearEndClosing.ClosingSuccess"));
                }

                // Reloading refreshes the statuses and sets the selection to index 0, the newest
                // year, which need not be the year just closed.
                LoadFiscalYears();
            }
            catch (Exception ex)
            {
                AppendLog("HATA: " + ex.Message);
                BravatixMessageBox.ShowError(ex.Message);
                // After an error the list is not reloaded, so the buttons are set from the
                // statuses already held in _fiscalYears.
                UpdateButtons();
            }
            finally
            {
                // The bar is hidden whether the run succeeded or failed, while the log stays
                // visible for reading.
                progressBar.Visible = false;
            }
        }

        private void BtnRevert_Click(object sender, EventArgs e)
        {
            if (cmbFiscalYear.SelectedIndex < 0)
                return;

            var selectedFy = _fiscalYears[cmbFiscalYear.SelectedIndex];

            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.YearEndClosing.ConfirmRevert"), selectedFy.Name)))
                return;

            try
            {
                // A revert does not clear the log, disable the buttons or show progress, so its
                // lines follow any earlier run's lines.
                AppendLog(LanguageManager.T("Form.YearEndClosing.LogReverting"));
                FiscalYearService.RevertYearEndClosing(MainForm.ConnectionString, selectedFy.ID);

                AppendLog(LanguageManager.T("Form.YearEndClosing.LogRevertCompleted"));
                BravatixMessageBox.ShowInfo(LanguageManager.T("Form.YearEndClosing.RevertSuccess"));
                LoadFiscalYears();
            }
            catch (Exception ex)
            {
                AppendLog("HATA: " + ex.Message);
                // On failure the list is not reloaded and the button states stay as they were.
                BravatixMessageBox.ShowError(ex.Message);
            }
        }
    }
}

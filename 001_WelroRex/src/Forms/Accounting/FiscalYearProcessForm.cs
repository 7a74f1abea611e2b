/*
 * Dialog for creating a fiscal year for the active company or editing an existing one. The
 * constructor builds the controls and, when given a positive ID, fills them from the stored row.
 * Changing the year rewrites the name and sets the dates to January 1 through December 31. Saving
 * either passes the values to FiscalYearService.CreateFiscalYear or updates the row directly. On
 * success it closes with DialogResult.OK so the caller can tell a save from a cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Localization;
using WelroRex.Data;
using WelroRex.Core.Entities;
using WelroRex.Helpers;
using WelroRex.Business.Services;

namespace WelroRex.Forms.Accounting
{
    public class FiscalYearProcessForm : XtraForm
    {
        private SpinEdit seYear;
        private TextEdit txtName;
        private DateEdit deStartDate;
        private DateEdit deEndDate;
        private SimpleButton btnSave;
        private SimpleButton btnCancel;
        /// <summary>
        /// A value of 0 means create mode. Any other value sends saving down the update branch, but
        /// only a positive value loads data in the constructor.
        /// </summary>
        private int _editId;

        public FiscalYearProcessForm(int editId = 0)
        {
            _editId = editId;
            this.Text = editId == 0 ? LanguageManager.T("Form.FiscalYear.NewTitle") : LanguageManager.T("Form.FiscalYear.EditTitle");
            this.Size = new Size(420, 260);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            // The controls must exist before LoadData writes into them.
            InitializeComponents();
            
            if (editId > 0)
            {
                LoadData();
            }
        }

        private void InitializeComponents()
        {
            // y is the top of the current row. Each row adds 35 pixels, labels sit 3 pixels lower
            // to line up with the editor text, and the last row adds 45 before the buttons.
            int y = 20;

            // Year
            var lblYear = new LabelControl { Text = LanguageManager.T("Form.FiscalYear.Year"), Location = new Point(20, y + 3) };
            seYear = new SpinEdit { Location = new Point(150, y), Width = 100 };
            seYear.Properties.MinValue = 2000;
            seYear.Properties.MaxValue = 2099;
            seYear.Properties.IsFloatValue = false;
            seYear.Value = DateTime.Now.Year;
            // The handler is attached only after the initial Value is set, because an earlier
            // attachment could run it while txtName and the date editors are still null.
            seYear.ValueChanged += SeYear_ValueChanged;
            this.Controls.Add(lblYear);
            this.Controls.Add(seYear);
            y += 35;

            // Name
            var lblName = new LabelControl { Text = LanguageManager.T("Form.FiscalYear.PeriodName"), Location = new Point(20, y + 3) };
            txtName = new TextEdit { Location = new Point(150, y), Width = 220 };
            txtName.Text = $"{DateTime.Now.Year} Mali Yılı";
            this.Controls.Add(lblName);
            this.Controls.Add(txtName);
            y += 35;

            // Start Date
            var lblStartDate = new LabelControl { Text = LanguageManager.T("Form.FiscalYear.StartDate"), Location = new Point(20, y + 3) };
            deStartDate = new DateEdit { Location = new Point(150, y), Width = 140 };
            deStartDate.DateTime = new DateTime(DateTime.Now.Year, 1, 1);
            this.Controls.Add(lblStartDate);
            this.Controls.Add(deStartDate);
            y += 35;

            // End Date
            var lblEndDate = new LabelControl { Text = LanguageManager.T("Form.FiscalYear.EndDate"), Location = new Point(20, y + 3) };
            deEndDate = new DateEdit { Location = new Point(150, y), Width = 140 };
            deEndDate.DateTime = new DateTime(DateTime.Now.Year, 12, 31);
            this.Controls.Add(lblEndDate);
            this.Controls.Add(deEndDate);
            y += 45;

            // Buttons
            btnSave = new SimpleButton { Text = LanguageManager.T("Common.Save"), Location = new Point(150, y), Width = 100 };
            btnSave.Click += BtnSave_Click;
            this.Controls.Add(btnSave);

            btnCancel = new SimpleButton { Text = LanguageManager.T("Common.Cancel"), Location = new Point(260, y), Width = 100 };
            btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            this.Controls.Add(btnCancel);
        }

        /// <summary>
        /// Any name or dates typed by hand are overwritten. For example, picking 2026 gives a start
        /// of 2026-01-01 and an end of 2026-12-31; the 2000–2099 range keeps these dates valid.
        /// </summary>
        private void SeYear_ValueChanged(object sender, EventArgs e)
        {
            var year = (int)seYear.Value;
            txtName.Text = $"{year} Mali Yılı";
            deStartDate.DateTime = new DateTime(year, 1, 1);
            deEndDate.DateTime = new DateTime(year, 12, 31);
        }

        private void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var fy = db.fiscalYears.Find(_editId);
                // If no row matches, the defaults stay and the year remains editable.
                if (fy == null) return;

                // Setting the year fires SeYear_ValueChanged, which overwrites the name and dates,
                // so the stored values must be assigned after this line.
                seYear.Value = fy.Year;
                seYear.Enabled = false; // Yıl değiştirilemez
                txtName.Text = fy.Name;
                deStartDate.DateTime = fy.StartDate;
                deEndDate.DateTime = fy.EndDate;
            }
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            var year = (int)seYear.Value;
            // A null Text gives null, which the check below treats as empty; a name of only spaces
            // trims to empty and is rejected too.
            var name = txtName.Text?.Trim();

            if (string.IsNullOrEmpty(name))
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.FiscalYear.NameRequired"));
                return;
            }

            try
            {
                if (_editId == 0)
                {
                    // The dates are sent with their time part removed, and a missing active
                    // company is sent as 0.
                    FiscalYearService.CreateFiscalYear(MainForm.ConnectionString, year, MainForm.ActiveCompanyId ?? 0, MainForm.ActiveUserLogin,
                        name, deStartDate.DateTime.Date, deEndDate.DateTime.Date);
                    BravatixMessageBox.ShowInfo(LanguageManager.T("Form.FiscalYear.Created"));
                }
                else
                {
                    using (var db = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        var fy = db.fiscalYears.Find(_editId);
                        // If the row no longer exists, the method returns without a message and
                        // the dialog stays open.
                        if (fy == null) return;

                        // The year is not written back, matching the lock placed on it in
                        // LoadData.
                        fy.Name = name;
                        fy.StartDate = deStartDate.DateTime.Date;
                        fy.EndDate = deEndDate.DateTime.Date;
                        fy.UpdatedDate = DateTime.Now;
                        fy.UpdatedBy = MainForm.ActiveUserLogin;

                        db.SaveChanges();
                        BravatixMessageBox.ShowInfo(LanguageManager.T("Common.SavedSuccessfully"));
                    }
                }

                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // An exception from either branch is shown, and the dialog stays open so the user
                // can try again.
                BravatixMessageBox.ShowError(ex.Message);
            }
        }
    }
}

/*
 * Shows a read-only dialog with the details of the license held by LicenseManager: its status,
 * licensee, type, dates, remaining days, user limits, licensed modules and machine identifier. The
 * constructor first builds a two-column table of labels and read-only editors. Only then does
 * LoadLicenseData fill them, an order the code needs because the editor fields are null until
 * built. Values are read once when the form is created and are not refreshed. With no current
 * license every field shows a dash, except the machine identifier, which then comes from
 * HardwareFingerprint.
 */
using DevExpress.XtraEditors;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Licensing;
using WelroRex.Localization;

namespace WelroRex.Forms.License
{
    /// <summary>Lisans Bilgileri Formu</summary>
    public class LicenseInfoForm : XtraForm
    {
        private LabelControl lblStatusValue;
        private TextEdit txtCompany;
        private TextEdit txtLicenseType;
        private TextEdit txtIssuedDate;
        private TextEdit txtExpiryDate;
        private TextEdit txtRemainingDays;
        private TextEdit txtMaxUsers;
        private TextEdit txtMaxConcurrent;
        private CheckedListBoxControl chkModules;
        private TextEdit txtMachineId;

        public LicenseInfoForm()
        {
            InitializeComponents();
            LoadLicenseData();
        }

        private void InitializeComponents()
        {
            Text = LanguageManager.T("License.Info.Title");
            Size = new Size(500, 520);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;

            // RowCount 11 covers the ten fixed-height rows added below plus the final stretching
            // row that holds the close button. The fixed heights total 32 + 8×28 + 75 = 331
            // pixels, and the rest of the client area goes to that last row.
            var layout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(16),
                ColumnCount = 2,
                RowCount = 11,
                AutoSize = false
            };

            // The label column is fixed at 150 pixels; the value column takes all the remaining
            // width.
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            // r is the row index for the next pair. Each section adds one RowStyle and then places
            // its label in column 0 and its value in column 1 at r, which keeps RowStyles and r in
            // step, so a section can be moved as a whole block.
            int r = 0;

            // Status
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
            layout.Controls.Add(CreateLabel($"{LanguageManager.T("License.Info.Status")}"), 0, r);
            lblStatusValue = new LabelControl { Dock = DockStyle.Fill, AutoSizeMode = LabelAutoSizeMode.None };
            lblStatusValue.Appearance.Font = new Font("Tahoma", 9.5f, FontStyle.Bold);
            layout.Controls.Add(lblStatusValue, 1, r);
            r++;

            // Company
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            layout.Controls.Add(CreateLabel($"{LanguageManager.T("License.Info.Company")}"), 0, r);
            txtCompany = CreateReadOnlyEdit();
            layout.Controls.Add(txtCompany, 1, r);
            r++;

            // Type
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            layout.Controls.Add(CreateLabel($"{LanguageManager.T("License.Info.Type")}"), 0, r);
            txtLicenseType = CreateReadOnlyEdit();
            layout.Controls.Add(txtLicenseType, 1, r);
            r++;

            // Issued
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            layout.Controls.Add(CreateLabel($"{LanguageManager.T("License.Info.IssuedDate")}"), 0, r);
            txtIssuedDate = CreateReadOnlyEdit();
            layout.Controls.Add(txtIssuedDate, 1, r);
            r++;

            // Expiry
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            layout.Controls.Add(CreateLabel($"{LanguageManager.T("License.Info.ExpiryDate")}"), 0, r);
            txtExpiryDate = CreateReadOnlyEdit();
            layout.Controls.Add(txtExpiryDate, 1, r);
            r++;

            // Remaining days (for trial)
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            layout.Controls.Add(CreateLabel($"{LanguageManager.T("License.Info.RemainingDays")}"), 0, r);
            txtRemainingDays = CreateReadOnlyEdit();
            layout.Controls.Add(txtRemainingDays, 1, r);
            r++;

            // Max Users
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            layout.Controls.Add(CreateLabel($"{LanguageManager.T("License.Info.MaxUsers")}"), 0, r);
            txtMaxUsers = CreateReadOnlyEdit();
            layout.Controls.Add(txtMaxUsers, 1, r);
            r++;

            // Max Concurrent
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            layout.Controls.Add(CreateLabel($"{LanguageManager.T("License.Info.MaxConcurrent")}"), 0, r);
            txtMaxConcurrent = CreateReadOnlyEdit();
            layout.Controls.Add(txtMaxConcurrent, 1, r);
            r++;

            // Modules
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 75));
            layout.Controls.Add(CreateLabel($"{LanguageManager.T("License.Info.Modules")}"), 0, r);
            chkModules = new CheckedListBoxControl { Dock = DockStyle.Fill };
            // Cancelling every ItemChecking keeps user clicks from changing the check marks, so
            // the list shows only what LoadModules set.
            chkModules.ItemChecking += (s, e) => e.Cancel = true;
            layout.Controls.Add(chkModules, 1, r);
            r++;

            // Machine ID
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            layout.Controls.Add(CreateLabel($"{LanguageManager.T("License.Info.MachineId")}"), 0, r);
            txtMachineId = CreateReadOnlyEdit();
            layout.Controls.Add(txtMachineId, 1, r);
            r++;

            // Spacer
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            // Close button
            var btnClose = new SimpleButton { Text = $"{LanguageManager.T("License.Info.Close")}", Width = 100, Dock = DockStyle.Right };
            btnClose.Click += (s, e) => Close();
            // After the ten data rows r is 10, so the button lands in the percent-sized last row,
            // docked to its right edge.
            layout.Controls.Add(btnClose, 1, r);

            Controls.Add(layout);
        }

        private void LoadLicenseData()
        {
            var license = LicenseManager.Current;
            var status = LicenseManager.Status;

            lblStatusValue.Text = LicenseManager.DescribeStatus(status);
            // Only Valid is shown in green; every other status is shown in red.
            lblStatusValue.Appearance.ForeColor = status == LicenseStatus.Valid ? Color.Green : Color.Red;

            // With no license the fields show a dash, but the machine identifier is still computed
            // for this machine so it can be read and copied.
            if (license == null)
            {
                txtCompany.EditValue = "-";
                txtLicenseType.EditValue = "-";
                txtIssuedDate.EditValue = "-";
                txtExpiryDate.EditValue = "-";
                txtRemainingDays.EditValue = "-";
                txtMaxUsers.EditValue = "-";
                txtMaxConcurrent.EditValue = "-";
                txtMachineId.EditValue = HardwareFingerprint.GetMachineId();
                LoadModules(null);
                return;
            }

            txtCompany.EditValue = license.LicenseeCompany;

            // Type
            switch (license.LicenseType)
            {
                // A LicenseType without a case here leaves the type field empty, since it is never
                // assigned.
                case LicenseType.Trial:
                    txtLicenseType.EditValue = $"{LanguageManager.T("License.Info.TypeTrial")}";
                    break;
                case LicenseType.Subscription:
                    txtLicenseType.EditValue = $"{LanguageManager.T("License.Info.TypeSubscription")}";
                    break;
                case LicenseType.Perpetual:
                    txtLicenseType.EditValue = $"{LanguageManager.T("License.Info.TypePerpetual")}";
                    break;
            }

            // Dates
            txtIssuedDate.EditValue = license.IssuedDate.ToString("dd.MM.yyyy");
            // Dates use a day.month.four-digit-year pattern with leading zeros. A null ExpiryDate
            // means no end date and shows the perpetual text.
            txtExpiryDate.EditValue = license.ExpiryDate.HasValue
                ? license.ExpiryDate.Value.ToString("dd.MM.yyyy")
                : $"{LanguageManager.T("License.Info.Perpetual")}";

            // Remaining days
            var remaining = LicenseManager.GetTrialDaysRemaining();
            // Perpetual licenses show the unlimited text whatever GetTrialDaysRemaining returns.
            // For other types its value is shown as a plain number, and null becomes a dash.
            if (license.LicenseType == LicenseType.Perpetual)
                txtRemainingDays.EditValue = $"{LanguageManager.T("License.Info.Unlimited")}";
            else if (remaining.HasValue)
                txtRemainingDays.EditValue = remaining.Value.ToString();
            else
                txtRemainingDays.EditValue = "-";

            txtMaxUsers.EditValue = license.MaxUsers.ToString();
            txtMaxConcurrent.EditValue = license.MaxConcurrentUsers.ToString();
            // This is the identifier stored in the license, not the one computed for this machine,
            // so the two can differ.
            txtMachineId.EditValue = license.MachineId;

            LoadModules(license);
        }

        private void LoadModules(LicenseInfo license)
        {
            // Every entry of AvailableModules except Admin is listed, and the skip uses an exact,
            // case-sensitive match. An entry is checked only when the license's Modules contains
            // it, so a null license or a null Modules list leaves every item unchecked. Items are
            // appended, so a second call would list the modules twice.
            var all = LicenseModuleMap.AvailableModules;
            var licensed = license?.Modules;

            foreach (var mod in all)
            {
                if (mod == "Admin")
                    continue;
                bool isChecked = licensed != null && licensed.Contains(mod);
                chkModules.Items.Add(mod, mod, isChecked ? System.Windows.Forms.CheckState.Checked : System.Windows.Forms.CheckState.Unchecked, false);
            }
        }

        private static LabelControl CreateLabel(string text)
        {
            var lbl = new LabelControl
            {
                Text = text,
                Dock = DockStyle.Fill,
                AutoSizeMode = LabelAutoSizeMode.None
            };
            // Centres the text vertically inside the docked cell so each label lines up with the
            // editor beside it.
            lbl.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            return lbl;
        }

        private static TextEdit CreateReadOnlyEdit()
        {
            var te = new TextEdit { Dock = DockStyle.Fill };
            // Read-only keeps the value from being edited while its text can still be selected.
            te.Properties.ReadOnly = true;
            return te;
        }
    }
}

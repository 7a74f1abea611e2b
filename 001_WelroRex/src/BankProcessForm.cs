/*
 * Shows a dialog for creating or editing one bank account record and writes it back through
 * SuiteDbContext. LoadData fills the currency list first. For an existing record it then copies
 * the stored bank into the editors. SaveRecord either inserts a new Bank for the active company or
 * updates the one found by RecordId, then publishes the saved key through BankID. Each load and
 * save opens its own short-lived context, so no entity is kept between the two.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Banka kartı (yeni / düzenle). BankListForm'un Yeni/Düzenle düğmeleri ve banka lookup'ının
    /// Yeni/Düzenle işlemleri açar; kaydedilen kaydın ID'si BankID'dedir.
    /// </summary>
    public class BankProcessForm : BaseProcessForm
    {
        private LayoutControl layoutControl;
        private TextEdit txtBankName;
        private TextEdit txtBranchName;
        private TextEdit txtBranchCode;
        private TextEdit txtAccountNumber;
        private TextEdit txtIban;
        private ComboBoxEdit cmbCurrency;
        private TextEdit txtAccountCode;
        private MemoEdit memoDescription;
        private CheckEdit chkStatus;

        /// <summary>
        /// The Banks permission ties this dialog to the same module as the bank list.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.Banks;

        /// <summary>Kaydedilen (veya düzenlenen) bankanın ID'si.</summary>
        public int BankID { get; private set; }

        public BankProcessForm()
        {
            InitializeComponent();
        }

        public BankProcessForm(int id) : base(id)
        {
            BankID = id;
            InitializeComponent();
        }

        /// <summary>
        /// Builds the whole layout in code. The bank name is capped at 100 characters and the IBAN
        /// at 34. The currency combo has its text editor disabled, so a value can only be picked
        /// from the loaded codes.
        /// </summary>
        private void InitializeComponent()
        {
            layoutControl = new LayoutControl { Dock = DockStyle.Fill };
            txtBankName = new TextEdit { Name = "txtBankName" };
            txtBranchName = new TextEdit { Name = "txtBranchName" };
            txtBranchCode = new TextEdit { Name = "txtBranchCode" };
            txtAccountNumber = new TextEdit { Name = "txtAccountNumber" };
            txtIban = new TextEdit { Name = "txtIban" };
            cmbCurrency = new ComboBoxEdit { Name = "cmbCurrency" };
            txtAccountCode = new TextEdit { Name = "txtAccountCode" };
            memoDescription = new MemoEdit { Name = "memoDescription" };
            chkStatus = new CheckEdit { Name = "chkStatus", Checked = true };

            txtBankName.Properties.MaxLength = 100;
            txtIban.Properties.MaxLength = 34;
            cmbCurrency.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;

            layoutControl.Controls.Add(txtBankName);
            layoutControl.Controls.Add(txtBranchName);
            layoutControl.Controls.Add(txtBranchCode);
            layoutControl.Controls.Add(txtAccountNumber);
            layoutControl.Controls.Add(txtIban);
            layoutControl.Controls.Add(cmbCurrency);
            layoutControl.Controls.Add(txtAccountCode);
            layoutControl.Controls.Add(memoDescription);
            layoutControl.Controls.Add(chkStatus);

            var group = layoutControl.Root;
            group.TextVisible = false;
            group.AddItem(LanguageManager.T("Form.Bank.BankName"), txtBankName);
            group.AddItem(LanguageManager.T("Form.Bank.BranchName"), txtBranchName);
            group.AddItem(LanguageManager.T("Form.Bank.BranchCode"), txtBranchCode);
            group.AddItem(LanguageManager.T("Form.Bank.AccountNumber"), txtAccountNumber);
            group.AddItem("IBAN", txtIban);
            group.AddItem(LanguageManager.T("Common.Currency"), cmbCurrency);
            group.AddItem(LanguageManager.T("Form.Bank.AccountCode"), txtAccountCode);
            group.AddItem(LanguageManager.T("Common.Description"), memoDescription);
            group.AddItem(LanguageManager.T("Common.Active"), chkStatus);

            Controls.Add(layoutControl);
            layoutControl.BringToFront();

            FormTitle = LanguageManager.T("Form.Bank.ProcessTitle");
            StartPosition = FormStartPosition.CenterParent;
            Width = 560;
            Height = 460;
        }

        protected override void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The currency codes are the fixedDefinitions rows with Type 3 that are active and
                // not deleted, sorted by Code. ToList runs the query before the context is
                // disposed.
                var codes = db.fixedDefinitions
                    .Where(fd => fd.Type == 3 && fd.IsActive && !fd.IsDeleted)
                    .OrderBy(fd => fd.Code)
                    .Select(fd => fd.Code)
                    .ToList();
                cmbCurrency.Properties.Items.AddRange(codes.ToArray());
                // A new record defaults to "TRY" when that code exists, and otherwise to the first
                // code. If no codes exist, FirstOrDefault gives null and the combo stays empty.
                cmbCurrency.EditValue = codes.Contains("TRY") ? "TRY" : codes.FirstOrDefault();

                // A new record stops here, after the currency list has been filled.
                if (IsNewRecord) return;

                // Find looks the bank up by primary key. A missing row only shows a warning and
                // leaves the editors at their defaults.
                var bank = db.banks.Find(RecordId);
                if (bank == null)
                {
                    ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                    return;
                }

                txtBankName.Text = bank.BankName;
                txtBranchName.Text = bank.BranchName;
                txtBranchCode.Text = bank.BranchCode;
                txtAccountNumber.Text = bank.AccountNumber;
                txtIban.Text = bank.IBAN;
                cmbCurrency.EditValue = bank.Currency;
                txtAccountCode.Text = bank.AccountCode;
                memoDescription.Text = bank.Description;
                chkStatus.Checked = bank.Status;
            }
        }

        protected override bool ValidateForm()
        {
            if (IsNullOrEmpty(txtBankName.Text, LanguageManager.T("Form.Bank.BankName")))
            {
                txtBankName.Focus();
                return false;
            }
            return true;
        }

        protected override bool SaveRecord()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                Bank bank;
                if (IsNewRecord)
                {
                    bank = new Bank { CompanyId = MainForm.ActiveCompanyId };
                    db.banks.Add(bank);
                }
                else
                {
                    bank = db.banks.Find(RecordId);
                    if (bank == null)
                    {
                        ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                        return false;
                    }
                }

                // The bank name is trimmed without a null check. The optional fields use ?. so
                // that null text stays null instead of throwing.
                bank.BankName = txtBankName.Text.Trim();
                bank.BranchName = txtBranchName.Text?.Trim();
                bank.BranchCode = txtBranchCode.Text?.Trim();
                bank.AccountNumber = txtAccountNumber.Text?.Trim();
                bank.IBAN = txtIban.Text?.Trim();
                // The "as string" cast stores null when nothing is selected in the combo.
                bank.Currency = cmbCurrency.EditValue as string;
                bank.AccountCode = txtAccountCode.Text?.Trim();
                bank.Description = memoDescription.Text?.Trim();
                bank.Status = chkStatus.Checked;

                // BankID is read only after SaveChanges, so a newly inserted row already carries
                // its generated ID.
                db.SaveChanges();
                BankID = bank.ID;
            }
            return true;
        }
    }
}

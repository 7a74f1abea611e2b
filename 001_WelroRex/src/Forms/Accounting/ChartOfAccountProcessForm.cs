/*
 * Adds or edits one chart-of-accounts record in a dialog built on BaseProcessForm, through
 * overrides for loading, validation, saving, clearing and read-only mode. The constructor takes an
 * optional parent ID and code from the list form, used only to label the parent and prefill the
 * code. On save, the record's parent, level, group and nature are derived from the typed code and
 * the selected type. The database context is created by whichever of LoadData, ValidateForm or
 * SaveRecord runs first, and it is disposed with the form.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Security;
using WelroRex.Localization;

namespace WelroRex.Forms.Accounting
{
    /// <summary>
    /// Hesap Planı İşlem Formu.
    /// </summary>
    public class ChartOfAccountProcessForm : BaseProcessForm
    {
        #region Controls

        private TextEdit txtCode;
        private TextEdit txtName;
        private ComboBoxEdit cmbAccountType;
        private CheckEdit chkIsPostable;
        private CheckEdit chkStatus;
        private LabelControl lblParent;
        private LayoutControl layoutControl;

        #endregion

        #region Properties

        /// <summary>
        /// Parent from the constructor or, when editing, from the loaded record. It only feeds the
        /// parent label; SaveRecord resolves the stored parent from the code.
        /// </summary>
        private int? _parentId;
        private string _parentCode;
        private Data.SuiteDbContext _context;

        protected override AppPermission? FormModule => AppPermission.ChartOfAccounts;
        protected override string FormHelpKey => "ChartOfAccountProcess";

        #endregion

        #region Constructor

        public ChartOfAccountProcessForm() : this(0, null, null) { }

        public ChartOfAccountProcessForm(int recordId) : this(recordId, null, null) { }

        public override string FormTitle { get; set; } = "Hesap Planı";

        public ChartOfAccountProcessForm(int recordId, int? parentId, string parentCode) : base(recordId)
        {
            _parentId = parentId;
            _parentCode = parentCode;

            InitializeFormControls();

            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Size = new System.Drawing.Size(500, 420);
        }

        private void InitializeFormControls()
        {
            layoutControl = new LayoutControl { Dock = DockStyle.Fill };
            this.Controls.Add(layoutControl);
            layoutControl.BringToFront();

            txtCode = new TextEdit();
            txtName = new TextEdit();
            cmbAccountType = new ComboBoxEdit();
            // Item order defines the stored type: combo index + 1 gives AccountType 1–5, matching
            // GetAccountTypeName in the list form.
            cmbAccountType.Properties.Items.AddRange(new[] {
                LanguageManager.T("Form.ChartOfAccount.Type.Asset"),
                LanguageManager.T("Form.ChartOfAccount.Type.Liability"),
                LanguageManager.T("Form.ChartOfAccount.Type.Equity"),
                LanguageManager.T("Form.ChartOfAccount.Type.Income"),
                LanguageManager.T("Form.ChartOfAccount.Type.Expense")
            });
            // HideTextEditor lets the type only be picked from the list, never typed.
            cmbAccountType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            chkIsPostable = new CheckEdit { Text = LanguageManager.T("Form.ChartOfAccount.IsPostable") };
            chkStatus = new CheckEdit { Text = LanguageManager.T("Common.Active") };
            chkStatus.Checked = true;

            lblParent = new LabelControl { Text = _parentId.HasValue ? $"{LanguageManager.T("Form.ChartOfAccount.ParentAccount")}: {_parentCode}" : $"{LanguageManager.T("Form.ChartOfAccount.ParentAccount")}: ({LanguageManager.T("Form.ChartOfAccount.RootAccount")})" };

            layoutControl.AddItem(LanguageManager.T("Form.ChartOfAccount.Code"), txtCode);
            layoutControl.AddItem(LanguageManager.T("Form.ChartOfAccount.Name"), txtName);
            layoutControl.AddItem(LanguageManager.T("Form.ChartOfAccount.ParentAccount"), lblParent);
            layoutControl.AddItem(LanguageManager.T("Form.ChartOfAccount.AccountType"), cmbAccountType);
            layoutControl.AddItem("", chkIsPostable);
            layoutControl.AddItem("", chkStatus);

            // Kod ön ekini oluştur
            if (!string.IsNullOrEmpty(_parentCode))
            {
                // Prefills the code as the parent code plus a dot, e.g. parent "100" gives "100.",
                // so the user types only the child suffix.
                txtCode.Text = _parentCode + ".";
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// New records skip loading and keep the prefilled fields; a record that cannot be found
        /// closes the form.
        /// </summary>
        protected override void LoadData()
        {
            if (IsNewRecord) return;

            _context = new Data.SuiteDbContext(MainForm.ConnectionString);
            var record = _context.chartOfAccounts.Find(RecordId);
            if (record == null)
            {
                Close();
                return;
            }

            txtCode.Text = record.Code;
            txtName.Text = record.Name;
            // Overwrites the parent passed to the constructor with the stored one.
            _parentId = record.ParentId;
            // Stored type 1–5 maps back to combo index 0–4.
            cmbAccountType.SelectedIndex = record.AccountType - 1;
            chkIsPostable.Checked = record.IsPostable;
            chkStatus.Checked = record.Status;

            if (_parentId.HasValue)
            {
                var parent = _context.chartOfAccounts.Find(_parentId.Value);
                lblParent.Text = $"{LanguageManager.T("Form.ChartOfAccount.ParentAccount")}: {parent?.Code} - {parent?.Name}";
            }
        }

        /// <summary>
        /// Checks run in this order and stop at the first failure: code, name, type, then
        /// uniqueness.
        /// </summary>
        protected override bool ValidateForm()
        {
            if (IsNullOrEmpty(txtCode.Text?.Trim(), LanguageManager.T("Form.ChartOfAccount.Code"))) { txtCode.Focus(); return false; }
            if (IsNullOrEmpty(txtName.Text?.Trim(), LanguageManager.T("Form.ChartOfAccount.Name"))) { txtName.Focus(); return false; }
            if (cmbAccountType.SelectedIndex < 0)
            {
                ShowWarning(LanguageManager.T("Form.ChartOfAccount.SelectType"));
                return false;
            }

            // Kod tekrarı kontrolü
            var code = txtCode.Text.Trim();
            // A null active company is treated as 0, the same value SaveRecord stores.
            int companyId = MainForm.ActiveCompanyId ?? 0;
            if (_context == null) _context = new Data.SuiteDbContext(MainForm.ConnectionString);
            // A duplicate is another active account in the same company with the same trimmed
            // code. The record being edited is excluded by its ID, and codes of inactive accounts
            // may be reused.
            var existing = _context.chartOfAccounts
                .Any(a => a.Code == code && a.CompanyId == companyId && a.ID != RecordId && a.Status);
            if (existing)
            {
                ShowWarning($"\"{code}\" {LanguageManager.T("Form.ChartOfAccount.CodeExists")}");
                return false;
            }

            return true;
        }

        protected override bool SaveRecord()
        {
            if (_context == null) _context = new Data.SuiteDbContext(MainForm.ConnectionString);

            var code = txtCode.Text.Trim();
            int companyId = MainForm.ActiveCompanyId ?? 0;

            ChartOfAccount record;
            if (!IsNewRecord)
            {
                record = _context.chartOfAccounts.Find(RecordId);
            }
            else
            {
                // CompanyId and CreateDate are set only for new records, so edits keep their
                // original values.
                record = new ChartOfAccount
                {
                    CompanyId = companyId,
                    CreateDate = DateTime.Now
                };
                _context.chartOfAccounts.Add(record);
            }

            record.Code = code;
            record.Name = txtName.Text.Trim();
            // Parent comes from the code, not the constructor: for "100.01.005" the text before
            // the last dot, "100.01", is looked up among the company's active accounts, and no
            // match leaves the account at root.
            record.ParentId = ResolveParentIdFromCode(code, companyId);
            // Combo index 0–4 becomes AccountType 1–5. AccountGroup then takes the first character
            // when it is a digit ("320.01" gives 3, otherwise 0). Level is the parent's Level plus
            // 1, or 1 at root.
            record.AccountType = cmbAccountType.SelectedIndex + 1;

            // Hesap grubu = ilk hane
            record.AccountGroup = int.TryParse(code.Substring(0, 1), out var group) ? group : 0;

            // Seviye hesapla
            record.Level = record.ParentId.HasValue
                ? GetParentLevel(record.ParentId) + 1
                : 1;

            // Types 1 and 5 get Nature 1; every other type gets 2.
            record.Nature = record.AccountType == 1 || record.AccountType == 5 ? 1 : 2;
            record.IsPostable = chkIsPostable.Checked;
            record.Status = chkStatus.Checked;
            record.UpdateDate = DateTime.Now;

            _context.SaveChanges();
            return true;
        }

        /// <summary>
        /// Resets the type to the first item and re-applies the parent code prefix when one was
        /// given.
        /// </summary>
        protected override void ClearForm()
        {
            txtCode.Text = string.Empty;
            txtName.Text = string.Empty;
            cmbAccountType.SelectedIndex = 0;
            chkIsPostable.Checked = false;
            chkStatus.Checked = true;

            if (!string.IsNullOrEmpty(_parentCode))
            {
                txtCode.Text = _parentCode + ".";
            }
        }

        protected override void SetReadOnlyMode()
        {
            SetAllControlsReadOnly(true);
            // Save is disabled only when the base form has created btnSave.
            if (btnSave != null) btnSave.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the context only on explicit disposal, not when called from the finalizer.
            if (disposing) _context?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns 0 when there is no parent or the parent is not found, which gives the child a
        /// Level of 1.
        /// </summary>
        private int GetParentLevel(int? parentId)
        {
            if (!parentId.HasValue) return 0;
            var parent = _context.chartOfAccounts.Find(parentId.Value);
            return parent?.Level ?? 0;
        }

        /// <summary>
        /// Returns null when the code has no dot or starts with one (e.g. "100" or ".5"), or when
        /// no active account of the company has the prefix as its code.
        /// </summary>
        private int? ResolveParentIdFromCode(string code, int companyId)
        {
            var lastDotIndex = code.LastIndexOf('.');
            if (lastDotIndex <= 0)
                return null;

            var parentCode = code.Substring(0, lastDotIndex);
            var parent = _context.chartOfAccounts
                .FirstOrDefault(a => a.Code == parentCode && a.CompanyId == companyId && a.Status);
            return parent?.ID;
        }

        #endregion
    }
}

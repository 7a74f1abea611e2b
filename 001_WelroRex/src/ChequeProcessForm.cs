/*
 * Creates or edits one cheque. The parameterless constructor is used for a new record; the
 * id-taking constructor passes the ID to the base class, which exposes it to LoadData and
 * SaveRecord as RecordId. LoadData first fills the type, status and currency combos from fixed
 * definitions of types 1, 2 and 3, and only then, when editing, copies the stored cheque into the
 * controls. This order matters because selecting a stored definition searches the combo's items.
 * ValidateForm requires a number, a type, a positive amount and a due date, and SaveRecord writes
 * the controls back and stamps creation or update fields.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraLayout;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Çek / senet kaydı (yeni / düzenle). ChequeListForm'un Yeni/Düzenle düğmeleri açar.
    /// Tür, durum ve para birimi sabit tanımlardandır (FixedDefinitions Type 1, 2, 3).
    /// </summary>
    public class ChequeProcessForm : BaseProcessForm
    {
        private LayoutControl layoutControl;
        private TextEdit txtChequeNumber;
        private ComboBoxEdit cmbChequeType;
        private ComboBoxEdit cmbStatus;
        private FirmLookupButtonEdit firmLookup;
        private TextEdit txtBankName;
        private TextEdit txtBranchName;
        private TextEdit txtAccountNumber;
        private SpinEdit spinAmount;
        private ComboBoxEdit cmbCurrency;
        private DateEdit dateIssue;
        private DateEdit dateDue;
        private CheckEdit chkEndorsed;
        private TextEdit txtEndorsedTo;
        private DateEdit datePayment;
        private MemoEdit memoDescription;

        protected override AppPermission? FormModule => AppPermission.Cheques;

        public ChequeProcessForm()
        {
            InitializeComponent();
        }

        public ChequeProcessForm(int id) : base(id)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the layout in code. The three combos disable text editing, so only list items can
        /// be chosen. The amount is capped at 999999999 with a two-decimal mask. The firm lookup
        /// searches by name within the active company.
        /// </summary>
        private void InitializeComponent()
        {
            layoutControl = new LayoutControl { Dock = DockStyle.Fill };
            txtChequeNumber = new TextEdit { Name = "txtChequeNumber" };
            cmbChequeType = new ComboBoxEdit { Name = "cmbChequeType" };
            cmbStatus = new ComboBoxEdit { Name = "cmbStatus" };
            firmLookup = new FirmLookupButtonEdit { Name = "firmLookup" };
            txtBankName = new TextEdit { Name = "txtBankName" };
            txtBranchName = new TextEdit { Name = "txtBranchName" };
            txtAccountNumber = new TextEdit { Name = "txtAccountNumber" };
            spinAmount = new SpinEdit { Name = "spinAmount" };
            cmbCurrency = new ComboBoxEdit { Name = "cmbCurrency" };
            dateIssue = new DateEdit { Name = "dateIssue", DateTime = DateTime.Today };
            dateDue = new DateEdit { Name = "dateDue", DateTime = DateTime.Today };
            chkEndorsed = new CheckEdit { Name = "chkEndorsed" };
            txtEndorsedTo = new TextEdit { Name = "txtEndorsedTo" };
            datePayment = new DateEdit { Name = "datePayment" };
            memoDescription = new MemoEdit { Name = "memoDescription" };

            cmbChequeType.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            cmbStatus.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            cmbCurrency.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            spinAmount.Properties.MaxValue = 999999999;
            spinAmount.Properties.Mask.EditMask = "N2";
            firmLookup.DataSource = new FirmLookupDataSource(MainForm.ConnectionString, FirmSearchMode.Name, MainForm.ActiveCompanyId);
            firmLookup.DisplayMode = LookupDisplayMode.Name;

            foreach (Control control in new Control[] { txtChequeNumber, cmbChequeType, cmbStatus, firmLookup, txtBankName, txtBranchName,
                txtAccountNumber, spinAmount, cmbCurrency, dateIssue, dateDue, chkEndorsed, txtEndorsedTo, datePayment, memoDescription })
            {
                layoutControl.Controls.Add(control);
            }

            var group = layoutControl.Root;
            group.TextVisible = false;
            group.AddItem(LanguageManager.T("Form.Cheque.ChequeNumber"), txtChequeNumber);
            group.AddItem(LanguageManager.T("Form.Cheque.ChequeType"), cmbChequeType);
            group.AddItem(LanguageManager.T("Common.Status"), cmbStatus);
            group.AddItem(LanguageManager.T("Form.Cheque.Firm"), firmLookup);
            group.AddItem(LanguageManager.T("Form.Cheque.BankName"), txtBankName);
            group.AddItem(LanguageManager.T("Form.Cheque.BranchName"), txtBranchName);
            group.AddItem(LanguageManager.T("Form.Cheque.AccountNumber"), txtAccountNumber);
            group.AddItem(LanguageManager.T("Common.Amount"), spinAmount);
            group.AddItem(LanguageManager.T("Common.Currency"), cmbCurrency);
            group.AddItem(LanguageManager.T("Form.Cheque.IssueDate"), dateIssue);
            group.AddItem(LanguageManager.T("Common.DueDate"), dateDue);
            group.AddItem(LanguageManager.T("Form.Cheque.IsEndorsed"), chkEndorsed);
            group.AddItem(LanguageManager.T("Form.Cheque.EndorsedTo"), txtEndorsedTo);
            group.AddItem(LanguageManager.T("Form.Cheque.PaymentDate"), datePayment);
            group.AddItem(LanguageManager.T("Common.Description"), memoDescription);

            Controls.Add(layoutControl);
            layoutControl.BringToFront();

            FormTitle = LanguageManager.T("Form.Cheque.ProcessTitle");
            StartPosition = FormStartPosition.CenterParent;
            Width = 600;
            Height = 640;
        }

        protected override void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                FillDefinitions(db, cmbChequeType, 1);
                FillDefinitions(db, cmbStatus, 2);
                FillDefinitions(db, cmbCurrency, 3);

                // A new record keeps the defaults that FillDefinitions selected and today's issue
                // and due dates.
                if (IsNewRecord) return;

                var cheque = db.cheques.Find(RecordId);
                if (cheque == null)
                {
                    ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                    return;
                }

                txtChequeNumber.Text = cheque.ChequeNumber;
                SelectDefinition(cmbChequeType, cheque.ChequeType);
                SelectDefinition(cmbStatus, cheque.Status);
                SelectDefinition(cmbCurrency, cheque.Currency);
                // A null FirmId leaves the lookup empty.
                if (cheque.FirmId.HasValue) firmLookup.SelectedId = cheque.FirmId.Value;
                txtBankName.Text = cheque.BankName;
                txtBranchName.Text = cheque.BranchName;
                txtAccountNumber.Text = cheque.AccountNumber;
                spinAmount.Value = cheque.Amount;
                dateIssue.DateTime = cheque.IssueDate;
                dateDue.DateTime = cheque.DueDate;
                chkEndorsed.Checked = cheque.IsEndorsed;
                txtEndorsedTo.Text = cheque.EndorsedTo;
                // EditValue is used instead of DateTime so that a null payment date leaves the
                // editor blank.
                datePayment.EditValue = cheque.PaymentDate;
                memoDescription.Text = cheque.Description;
            }
        }

        /// <summary>Sabit tanımları (Type) kombo öğesi yapar; varsayılan tanım seçili gelir.</summary>
        private static void FillDefinitions(SuiteDbContext db, ComboBoxEdit combo, int type)
        {
            // Only active, non-deleted definitions of the given type are offered, in Id order. The
            // first one marked IsDefault is preselected, or else the first item. For example, IDs
            // 4, 7 and 9 with 7 as default preselect 7. An empty result leaves the combo with no
            // selection.
            var items = db.fixedDefinitions
                .Where(fd => fd.Type == type && fd.IsActive && !fd.IsDeleted)
                .OrderBy(fd => fd.Id)
                .ToList();
            foreach (var fd in items)
            {
                combo.Properties.Items.Add(new DefinitionItem { Id = fd.Id, Code = fd.Code, Name = fd.Name });
            }
            var selected = items.FirstOrDefault(fd => fd.IsDefault) ?? items.FirstOrDefault();
            if (selected != null) SelectDefinition(combo, selected.Id);
        }

        private static void SelectDefinition(ComboBoxEdit combo, int id)
        {
            // Linear search by definition ID. If no item matches, for instance when the stored
            // definition is now inactive, the current selection is left unchanged.
            for (int i = 0; i < combo.Properties.Items.Count; i++)
            {
                if (combo.Properties.Items[i] is DefinitionItem item && item.Id == id)
                {
                    combo.SelectedIndex = i;
                    return;
                }
            }
        }

        protected override bool ValidateForm()
        {
            // Checks run in order and stop at the first failure, moving focus to the offending
            // control. IsNullOrEmpty reports true for a blank cheque number.
            if (IsNullOrEmpty(txtChequeNumber.Text, LanguageManager.T("Form.Cheque.ChequeNumber")))
            {
                txtChequeNumber.Focus();
                return false;
            }
            // Only the type is required. Status and currency may be unselected, and SaveRecord
            // then stores 0 for them.
            if (!(cmbChequeType.SelectedItem is DefinitionItem))
            {
                ShowWarning(LanguageManager.T("Validation.FieldRequired", LanguageManager.T("Form.Cheque.ChequeType")));
                cmbChequeType.Focus();
                return false;
            }
            if (spinAmount.Value <= 0)
            {
                ShowWarning(LanguageManager.T("Validation.AmountMustBePositive"));
                spinAmount.Focus();
                return false;
            }
            if (dateDue.EditValue == null)
            {
                ShowWarning(LanguageManager.T("Validation.SelectDateRequired"));
                dateDue.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// A new cheque gets the company, creation time and creating user, while an edit only sets
        /// UpdateDate. If the edited row has disappeared, a warning is shown and false is returned
        /// without saving.
        /// </summary>
        protected override bool SaveRecord()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                Cheque cheque;
                if (IsNewRecord)
                {
                    cheque = new Cheque
                    {
                        CompanyId = MainForm.ActiveCompanyId,
                        CreateDate = DateTime.Now,
                        CreatedBy = MainForm.ActiveUserLogin
                    };
                    db.cheques.Add(cheque);
                }
                else
                {
                    cheque = db.cheques.Find(RecordId);
                    if (cheque == null)
                    {
                        ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                        return false;
                    }
                    cheque.UpdateDate = DateTime.Now;
                }

                cheque.ChequeNumber = txtChequeNumber.Text.Trim();
                // The direct cast relies on ValidateForm having rejected a missing type.
                cheque.ChequeType = ((DefinitionItem)cmbChequeType.SelectedItem).Id;
                cheque.Status = (cmbStatus.SelectedItem as DefinitionItem)?.Id ?? 0;
                cheque.Currency = (cmbCurrency.SelectedItem as DefinitionItem)?.Id ?? 0;
                cheque.FirmId = firmLookup.SelectedId;
                cheque.BankName = txtBankName.Text?.Trim();
                cheque.BranchName = txtBranchName.Text?.Trim();
                cheque.AccountNumber = txtAccountNumber.Text?.Trim();
                cheque.Amount = spinAmount.Value;
                // An empty issue date falls back to today. All stored dates are cut to midnight
                // with .Date.
                cheque.IssueDate = dateIssue.EditValue == null ? DateTime.Today : dateIssue.DateTime.Date;
                cheque.DueDate = dateDue.DateTime.Date;
                cheque.IsEndorsed = chkEndorsed.Checked;
                cheque.EndorsedTo = txtEndorsedTo.Text?.Trim();
                // Clearing the payment date stores null.
                cheque.PaymentDate = datePayment.EditValue == null ? (DateTime?)null : datePayment.DateTime.Date;
                cheque.Description = memoDescription.Text?.Trim();

                db.SaveChanges();
            }
            return true;
        }

        /// <summary>Kombo öğesi: sabit tanım.</summary>
        private class DefinitionItem
        {
            public int Id { get; set; }
            public string Code { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// The combo shows this ToString value, so each item is listed by its Name.
            /// </summary>
            public override string ToString() => Name;
        }
    }
}

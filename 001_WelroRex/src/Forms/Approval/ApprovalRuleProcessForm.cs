/*
 * Edits a single approval rule record: the constructors build the form and fill its combo boxes
 * (document types from the enum, two fixed approver types, active user names and role names), and
 * the overridden LoadData, ValidateForm, SaveRecord and ApplyLocalization supply the
 * record-specific steps to BaseProcessForm. Combo positions stand for enum values, so LoadData and
 * SaveRecord convert between SelectedIndex and ApprovalDocumentType or ApproverType by plain
 * casts. Each read or write opens its own short-lived SuiteDbContext, so no entity is shared
 * between loading and saving. LoadData depends on the combo lists already being filled, which both
 * constructors do before returning.
 */
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex.Forms.Approval
{
    /// <summary>
    /// Onay kuralı ekleme/düzenleme formu
    /// </summary>
    public class ApprovalRuleProcessForm : BaseProcessForm
    {
        #region Override Properties

        /// <summary>
        /// Reports ApprovalWorkflow to the base class as the permission module this form belongs
        /// to.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.ApprovalWorkflow;

        #endregion

        /// <summary>
        /// Opens the form for a new rule; no record ID is passed to the base class.
        /// </summary>
        public ApprovalRuleProcessForm()
        {
            InitializeComponent();
            FormTitle = LanguageManager.T("Approval.RuleProcessTitle");
            LoadComboBoxes();
        }

        /// <summary>
        /// Opens the form for an existing rule, passing its ID to the base class;
        /// InitializeComponent must run before LoadComboBoxes because the combos are created there.
        /// </summary>
        public ApprovalRuleProcessForm(int recordId) : base(recordId)
        {
            InitializeComponent();
            FormTitle = LanguageManager.T("Approval.RuleProcessTitle");
            LoadComboBoxes();
        }

        #region Private Methods

        private void LoadComboBoxes()
        {
            // Belge tipleri
            cmbDocumentType.Properties.Items.Clear();
            // Items are added in Enum.GetValues order, which is ascending by underlying value, so
            // an item's index equals the enum value only while the values run 0, 1, 2 with no
            // gaps; the casts in LoadData and SaveRecord rely on this.
            foreach (ApprovalDocumentType docType in Enum.GetValues(typeof(ApprovalDocumentType)))
            {
                var field = docType.GetType().GetField(docType.ToString());
                // Uses the enum member's Description attribute as the caption and falls back to
                // the member name when no attribute is present.
                var desc = (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute));
                cmbDocumentType.Properties.Items.Add(desc?.Description ?? docType.ToString());
            }
            cmbDocumentType.SelectedIndex = 0;

            // Onaylayıcı tipleri
            cmbApproverType.Properties.Items.Clear();
            // Index 0 means a single user and index 1 means a role; the whole class treats index 1
            // as the role case, and SaveRecord casts this index directly to ApproverType.
            cmbApproverType.Properties.Items.Add(LanguageManager.T("Approval.ApproverTypeUser"));
            cmbApproverType.Properties.Items.Add(LanguageManager.T("Approval.ApproverTypeRole"));
            cmbApproverType.SelectedIndex = 0;
            // The handler is attached after SelectedIndex is set to 0, so that first assignment
            // does not raise it; UpdateApproverVisibility is called explicitly at the end instead.
            cmbApproverType.SelectedIndexChanged += CmbApproverType_SelectedIndexChanged;

            // Kullanıcıları yükle
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Only active accounts are offered, sorted by user name, and the stored value
                    // is the bare user name string that SaveRecord later writes to
                    // ApproverUserLogin.
                    var users = context.userAccounts.Where(u => u.IsActive).OrderBy(u => u.Username).Select(u => u.Username).ToList();
                    cmbApprover.Properties.Items.Clear();
                    foreach (var user in users)
                        cmbApprover.Properties.Items.Add(user);
                }
            }
            catch
            {
                // Kullanıcı yüklenemezse sessizce devam et
            }

            // Rolleri yükle
            LoadRoles();

            UpdateApproverVisibility();
        }

        private void LoadRoles()
        {
            cmbApproverRole.Properties.Items.Clear();
            try
            {
                using (var conn = new SqlConnection(MainForm.ConnectionString))
                {
                    conn.Open();
                    // Role names are read with a plain SqlCommand rather than through the context;
                    // if the query fails partway, the names already read stay in the list and the
                    // error is swallowed.
                    using (var cmd = new SqlCommand("SELECT [Name] FROM Bravatix_Roles ORDER BY [Name]", conn))
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                            cmbApproverRole.Properties.Items.Add(rdr.GetString(0));
                    }
                }
            }
            catch
            {
                // Roller yüklenemezse sessizce devam et
            }
        }

        private void CmbApproverType_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateApproverVisibility();
        }

        private void UpdateApproverVisibility()
        {
            // Shows exactly one of the two approver rows: the role row when index 1 is selected,
            // otherwise the user row.
            bool isRole = cmbApproverType.SelectedIndex == 1;
            layoutItemApprover.Visibility = isRole ? DevExpress.XtraLayout.Utils.LayoutVisibility.Never : DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutItemApproverRole.Visibility = isRole ? DevExpress.XtraLayout.Utils.LayoutVisibility.Always : DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
        }

        #endregion

        #region Override Methods

        protected override void LoadData()
        {
            // A new record keeps the designer defaults: step order 1, active checked, and both
            // amounts 0.
            if (IsNewRecord)
                return;

            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var rule = context.approvalRules.Find(RecordId);
                    // If the record has been deleted in the meantime, the user is warned and the
                    // form closes without filling any fields.
                    if (rule == null)
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                        Close();
                        return;
                    }

                    txtRuleName.Text = rule.RuleName;
                    cmbDocumentType.SelectedIndex = (int)rule.DocumentType;
                    // A null amount is shown as 0; SaveRecord turns 0 back into null, so a rule
                    // with no minimum loads as 0 and is saved again as null.
                    txtMinAmount.Value = rule.MinAmount ?? 0;
                    txtMaxAmount.Value = rule.MaxAmount ?? 0;
                    // Setting SelectedIndex here can raise the approver-type handler; the explicit
                    // UpdateApproverVisibility call below makes sure the visibility matches either
                    // way.
                    cmbApproverType.SelectedIndex = (int)rule.ApproverType;
                    // Both approver fields are filled from the record, even though only the one
                    // that matches the approver type is shown.
                    cmbApprover.Text = rule.ApproverUserLogin ?? "";
                    cmbApproverRole.Text = rule.ApproverRoleName ?? "";
                    txtStepOrder.Value = rule.StepOrder;
                    chkIsActive.Checked = rule.IsActive;
                    txtDescription.Text = rule.Description;

                    UpdateApproverVisibility();
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Common.ErrorLoadingData") + "\n" + ex.Message);
            }
        }

        protected override bool ValidateForm()
        {
            // The checks run in order, and the first one that fails shows its warning, moves focus
            // to the offending control and stops validation.
            if (string.IsNullOrWhiteSpace(txtRuleName.Text))
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Approval.RuleNameRequired"));
                txtRuleName.Focus();
                return false;
            }

            // Only the approver field that matches the selected type is required; the hidden field
            // is not checked.
            var isRole = cmbApproverType.SelectedIndex == 1;
            if (isRole && string.IsNullOrWhiteSpace(cmbApproverRole.Text))
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Approval.ApproverRoleRequired"));
                cmbApproverRole.Focus();
                return false;
            }
            if (!isRole && string.IsNullOrWhiteSpace(cmbApprover.Text))
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Approval.ApproverRequired"));
                cmbApprover.Focus();
                return false;
            }

            return true;
        }

        protected override bool SaveRecord()
        {
            // Called before any database work, so it runs even when the save later fails or the
            // record is not found.
            NotifySaveHandlerCalled();
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    ApprovalRule rule;
                    if (IsNewRecord)
                    {
                        rule = new ApprovalRule();
                        // Creation stamps are set only for new rows and modification stamps only
                        // for existing ones, using local time and the logged-in user.
                        rule.CreatedDate = DateTime.Now;
                        rule.CreatedBy = MainForm.ActiveUserLogin;
                        context.approvalRules.Add(rule);
                    }
                    else
                    {
                        // The rule is fetched again in this new context because the context used
                        // by LoadData has already been disposed.
                        rule = context.approvalRules.Find(RecordId);
                        if (rule == null)
                        {
                            BravatixMessageBox.ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                            return false;
                        }
                        rule.ModifiedDate = DateTime.Now;
                        rule.ModifiedBy = MainForm.ActiveUserLogin;
                    }

                    rule.RuleName = txtRuleName.Text.Trim();
                    rule.DocumentType = (ApprovalDocumentType)cmbDocumentType.SelectedIndex;
                    // A value of 0 is stored as null, meaning no bound: for example, min 0 and max
                    // 5000 are saved as MinAmount null and MaxAmount 5000.
                    rule.MinAmount = txtMinAmount.Value != 0 ? txtMinAmount.Value : (decimal?)null;
                    rule.MaxAmount = txtMaxAmount.Value != 0 ? txtMaxAmount.Value : (decimal?)null;
                    rule.ApproverType = (ApproverType)cmbApproverType.SelectedIndex;
                    // The approver field that does not match the type is cleared, so a saved rule
                    // never holds both a user and a role.
                    if (rule.ApproverType == ApproverType.Role)
                    {
                        rule.ApproverRoleName = cmbApproverRole.Text;
                        rule.ApproverUserLogin = null;
                    }
                    else
                    {
                        rule.ApproverUserLogin = cmbApprover.Text;
                        rule.ApproverRoleName = null;
                    }
                    // The cast is exact because the spin editor is integer-only and limited to the
                    // range 1 to 100.
                    rule.StepOrder = (int)txtStepOrder.Value;
                    rule.IsActive = chkIsActive.Checked;
                    rule.Description = txtDescription.Text?.Trim();

                    context.SaveChanges();
                    AppLogger.Info("ApprovalRuleProcessForm", $"Onay kuralı kaydedildi: {rule.RuleName} (ID: {rule.ID})");
                }

                // On success the dialog returns OK and closes; on any exception the error is
                // shown, false is returned and the form stays open with the user's input.
                DialogResult = DialogResult.OK;
                Close();
                return true;
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Common.ErrorDuringSave") + "\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Replaces the Turkish captions set in the designer with translated texts for the current
        /// language.
        /// </summary>
        protected override void ApplyLocalization()
        {
            layoutItemRuleName.Text = LanguageManager.T("Approval.RuleName");
            layoutItemDocumentType.Text = LanguageManager.T("Approval.DocumentType");
            layoutItemMinAmount.Text = LanguageManager.T("Approval.MinAmount");
            layoutItemMaxAmount.Text = LanguageManager.T("Approval.MaxAmount");
            layoutItemApproverType.Text = LanguageManager.T("Approval.ApproverType");
            layoutItemApprover.Text = LanguageManager.T("Approval.Approver");
            layoutItemApproverRole.Text = LanguageManager.T("Approval.ApproverRole");
            layoutItemStepOrder.Text = LanguageManager.T("Approval.StepOrder");
            layoutItemIsActive.Text = LanguageManager.T("Common.Active");
            layoutItemDescription.Text = LanguageManager.T("Common.Description");
        }

        #endregion

        #region Designer Generated Code

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraEditors.TextEdit txtRuleName;
        private DevExpress.XtraEditors.ComboBoxEdit cmbDocumentType;
        private DevExpress.XtraEditors.SpinEdit txtMinAmount;
        private DevExpress.XtraEditors.SpinEdit txtMaxAmount;
        private DevExpress.XtraEditors.ComboBoxEdit cmbApproverType;
        private DevExpress.XtraEditors.ComboBoxEdit cmbApprover;
        private DevExpress.XtraEditors.ComboBoxEdit cmbApproverRole;
        private DevExpress.XtraEditors.SpinEdit txtStepOrder;
        private DevExpress.XtraEditors.CheckEdit chkIsActive;
        private DevExpress.XtraEditors.MemoEdit txtDescription;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemRuleName;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemDocumentType;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemMinAmount;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemMaxAmount;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemApproverType;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemApprover;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemApproverRole;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemStepOrder;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemIsActive;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemDescription;

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer component container, if one exists, before the base form
            // releases its own resources.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the amount spinners accept decimals from 0 to 999999999, the step
        /// spinner accepts whole numbers from 1 to 100, and the three selection combos do not
        /// accept typed text.
        /// </summary>
        private void InitializeComponent()
        {
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.txtRuleName = new DevExpress.XtraEditors.TextEdit();
            this.cmbDocumentType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.txtMinAmount = new DevExpress.XtraEditors.SpinEdit();
            this.txtMaxAmount = new DevExpress.XtraEditors.SpinEdit();
            this.cmbApproverType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cmbApprover = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cmbApproverRole = new DevExpress.XtraEditors.ComboBoxEdit();
            this.txtStepOrder = new DevExpress.XtraEditors.SpinEdit();
            this.chkIsActive = new DevExpress.XtraEditors.CheckEdit();
            this.txtDescription = new DevExpress.XtraEditors.MemoEdit();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutItemRuleName = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemDocumentType = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemMinAmount = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemMaxAmount = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemApproverType = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemApprover = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemApproverRole = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemStepOrder = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemIsActive = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemDescription = new DevExpress.XtraLayout.LayoutControlItem();

            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtRuleName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbDocumentType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtMinAmount.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtMaxAmount.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbApproverType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbApprover.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbApproverRole.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtStepOrder.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkIsActive.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemRuleName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemDocumentType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemMinAmount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemMaxAmount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApproverType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApprover)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApproverRole)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStepOrder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemIsActive)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemDescription)).BeginInit();
            this.SuspendLayout();

            // layoutControl1
            this.layoutControl1.Controls.Add(this.txtRuleName);
            this.layoutControl1.Controls.Add(this.cmbDocumentType);
            this.layoutControl1.Controls.Add(this.txtMinAmount);
            this.layoutControl1.Controls.Add(this.txtMaxAmount);
            this.layoutControl1.Controls.Add(this.cmbApproverType);
            this.layoutControl1.Controls.Add(this.cmbApprover);
            this.layoutControl1.Controls.Add(this.cmbApproverRole);
            this.layoutControl1.Controls.Add(this.txtStepOrder);
            this.layoutControl1.Controls.Add(this.chkIsActive);
            this.layoutControl1.Controls.Add(this.txtDescription);
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new System.Drawing.Point(0, 60);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Root = this.layoutControlGroup1;
            this.layoutControl1.Size = new System.Drawing.Size(500, 390);
            this.layoutControl1.TabIndex = 0;

            // txtRuleName
            this.txtRuleName.Location = new System.Drawing.Point(124, 12);
            this.txtRuleName.Name = "txtRuleName";
            this.txtRuleName.Size = new System.Drawing.Size(364, 20);
            this.txtRuleName.StyleController = this.layoutControl1;
            this.txtRuleName.TabIndex = 0;

            // cmbDocumentType
            this.cmbDocumentType.Location = new System.Drawing.Point(124, 36);
            this.cmbDocumentType.Name = "cmbDocumentType";
            this.cmbDocumentType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbDocumentType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbDocumentType.Size = new System.Drawing.Size(364, 20);
            this.cmbDocumentType.StyleController = this.layoutControl1;
            this.cmbDocumentType.TabIndex = 1;

            // txtMinAmount
            this.txtMinAmount.EditValue = 0m;
            this.txtMinAmount.Location = new System.Drawing.Point(124, 60);
            this.txtMinAmount.Name = "txtMinAmount";
            this.txtMinAmount.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.txtMinAmount.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this.txtMinAmount.Properties.IsFloatValue = true;
            this.txtMinAmount.Properties.MaxValue = 999999999m;
            this.txtMinAmount.Size = new System.Drawing.Size(364, 20);
            this.txtMinAmount.StyleController = this.layoutControl1;
            this.txtMinAmount.TabIndex = 2;

            // txtMaxAmount
            this.txtMaxAmount.EditValue = 0m;
            this.txtMaxAmount.Location = new System.Drawing.Point(124, 84);
            this.txtMaxAmount.Name = "txtMaxAmount";
            this.txtMaxAmount.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.txtMaxAmount.Properties.IsFloatValue = true;
            this.txtMaxAmount.Properties.MaxValue = 999999999m;
            this.txtMaxAmount.Size = new System.Drawing.Size(364, 20);
            this.txtMaxAmount.StyleController = this.layoutControl1;
            this.txtMaxAmount.TabIndex = 3;

            // cmbApproverType
            this.cmbApproverType.Location = new System.Drawing.Point(124, 108);
            this.cmbApproverType.Name = "cmbApproverType";
            this.cmbApproverType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbApproverType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbApproverType.Size = new System.Drawing.Size(364, 20);
            this.cmbApproverType.StyleController = this.layoutControl1;
            this.cmbApproverType.TabIndex = 4;

            // cmbApprover
            this.cmbApprover.Location = new System.Drawing.Point(124, 132);
            this.cmbApprover.Name = "cmbApprover";
            this.cmbApprover.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbApprover.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbApprover.Size = new System.Drawing.Size(364, 20);
            this.cmbApprover.StyleController = this.layoutControl1;
            this.cmbApprover.TabIndex = 5;

            // cmbApproverRole
            this.cmbApproverRole.Location = new System.Drawing.Point(124, 156);
            this.cmbApproverRole.Name = "cmbApproverRole";
            this.cmbApproverRole.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbApproverRole.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbApproverRole.Size = new System.Drawing.Size(364, 20);
            this.cmbApproverRole.StyleController = this.layoutControl1;
            this.cmbApproverRole.TabIndex = 6;

            // txtStepOrder
            this.txtStepOrder.EditValue = 1m;
            this.txtStepOrder.Location = new System.Drawing.Point(124, 180);
            this.txtStepOrder.Name = "txtStepOrder";
            this.txtStepOrder.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.txtStepOrder.Properties.IsFloatValue = false;
            this.txtStepOrder.Properties.MinValue = 1m;
            this.txtStepOrder.Properties.MaxValue = 100m;
            this.txtStepOrder.Size = new System.Drawing.Size(364, 20);
            this.txtStepOrder.StyleController = this.layoutControl1;
            this.txtStepOrder.TabIndex = 7;

            // chkIsActive
            this.chkIsActive.EditValue = true;
            this.chkIsActive.Location = new System.Drawing.Point(124, 204);
            this.chkIsActive.Name = "chkIsActive";
            this.chkIsActive.Properties.Caption = "";
            this.chkIsActive.Size = new System.Drawing.Size(364, 20);
            this.chkIsActive.StyleController = this.layoutControl1;
            this.chkIsActive.TabIndex = 8;

            // txtDescription
            this.txtDescription.Location = new System.Drawing.Point(124, 228);
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new System.Drawing.Size(364, 80);
            this.txtDescription.StyleController = this.layoutControl1;
            this.txtDescription.TabIndex = 9;

            // layoutControlGroup1
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
                this.layoutItemRuleName, this.layoutItemDocumentType, this.layoutItemMinAmount,
                this.layoutItemMaxAmount, this.layoutItemApproverType, this.layoutItemApprover,
                this.layoutItemApproverRole, this.layoutItemStepOrder, this.layoutItemIsActive,
                this.layoutItemDescription});
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.Size = new System.Drawing.Size(500, 390);
            this.layoutControlGroup1.TextVisible = false;

            // layoutItemRuleName
            this.layoutItemRuleName.Control = this.txtRuleName;
            this.layoutItemRuleName.Location = new System.Drawing.Point(0, 0);
            this.layoutItemRuleName.Name = "layoutItemRuleName";
            this.layoutItemRuleName.Size = new System.Drawing.Size(480, 24);
            this.layoutItemRuleName.Text = "Kural Adı";
            this.layoutItemRuleName.TextSize = new System.Drawing.Size(100, 13);

            // layoutItemDocumentType
            this.layoutItemDocumentType.Control = this.cmbDocumentType;
            this.layoutItemDocumentType.Location = new System.Drawing.Point(0, 24);
            this.layoutItemDocumentType.Name = "layoutItemDocumentType";
            this.layoutItemDocumentType.Size = new System.Drawing.Size(480, 24);
            this.layoutItemDocumentType.Text = "Belge Türü";
            this.layoutItemDocumentType.TextSize = new System.Drawing.Size(100, 13);

            // layoutItemMinAmount
            this.layoutItemMinAmount.Control = this.txtMinAmount;
            this.layoutItemMinAmount.Location = new System.Drawing.Point(0, 48);
            this.layoutItemMinAmount.Name = "layoutItemMinAmount";
            this.layoutItemMinAmount.Size = new System.Drawing.Size(480, 24);
            this.layoutItemMinAmount.Text = "Min. Tutar";
            this.layoutItemMinAmount.TextSize = new System.Drawing.Size(100, 13);

            // layoutItemMaxAmount
            this.layoutItemMaxAmount.Control = this.txtMaxAmount;
            this.layoutItemMaxAmount.Location = new System.Drawing.Point(0, 72);
            this.layoutItemMaxAmount.Name = "layoutItemMaxAmount";
            this.layoutItemMaxAmount.Size = new System.Drawing.Size(480, 24);
            this.layoutItemMaxAmount.Text = "Max. Tutar";
            this.layoutItemMaxAmount.TextSize = new System.Drawing.Size(100, 13);

            // layoutItemApproverType
            this.layoutItemApproverType.Control = this.cmbApproverType;
            this.layoutItemApproverType.Location = new System.Drawing.Point(0, 96);
            this.layoutItemApproverType.Name = "layoutItemApproverType";
            this.layoutItemApproverType.Size = new System.Drawing.Size(480, 24);
            this.layoutItemApproverType.Text = "Onaylayıcı Tipi";
            this.layoutItemApproverType.TextSize = new System.Drawing.Size(100, 13);

            // layoutItemApprover
            this.layoutItemApprover.Control = this.cmbApprover;
            this.layoutItemApprover.Location = new System.Drawing.Point(0, 120);
            this.layoutItemApprover.Name = "layoutItemApprover";
            this.layoutItemApprover.Size = new System.Drawing.Size(480, 24);
            this.layoutItemApprover.Text = "Onaylayıcı";
            this.layoutItemApprover.TextSize = new System.Drawing.Size(100, 13);

            // layoutItemApproverRole
            this.layoutItemApproverRole.Control = this.cmbApproverRole;
            this.layoutItemApproverRole.Location = new System.Drawing.Point(0, 144);
            this.layoutItemApproverRole.Name = "layoutItemApproverRole";
            this.layoutItemApproverRole.Size = new System.Drawing.Size(480, 24);
            this.layoutItemApproverRole.Text = "Onaylayıcı Rol";
            this.layoutItemApproverRole.TextSize = new System.Drawing.Size(100, 13);

            // layoutItemStepOrder
            this.layoutItemStepOrder.Control = this.txtStepOrder;
            this.layoutItemStepOrder.Location = new System.Drawing.Point(0, 168);
            this.layoutItemStepOrder.Name = "layoutItemStepOrder";
            this.layoutItemStepOrder.Size = new System.Drawing.Size(480, 24);
            this.layoutItemStepOrder.Text = "Adım Sırası";
            this.layoutItemStepOrder.TextSize = new System.Drawing.Size(100, 13);

            // layoutItemIsActive
            this.layoutItemIsActive.Control = this.chkIsActive;
            this.layoutItemIsActive.Location = new System.Drawing.Point(0, 192);
            this.layoutItemIsActive.Name = "layoutItemIsActive";
            this.layoutItemIsActive.Size = new System.Drawing.Size(480, 24);
            this.layoutItemIsActive.Text = "Aktif";
            this.layoutItemIsActive.TextSize = new System.Drawing.Size(100, 13);

            // layoutItemDescription
            this.layoutItemDescription.Control = this.txtDescription;
            this.layoutItemDescription.Location = new System.Drawing.Point(0, 216);
            this.layoutItemDescription.Name = "layoutItemDescription";
            this.layoutItemDescription.Size = new System.Drawing.Size(480, 84);
            this.layoutItemDescription.Text = "Açıklama";
            this.layoutItemDescription.TextSize = new System.Drawing.Size(100, 13);

            // Form
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(500, 450);
            this.Controls.Add(this.layoutControl1);
            this.Name = "ApprovalRuleProcessForm";
            this.Text = "Onay Kuralı";
            this.Controls.SetChildIndex(this.layoutControl1, 0);

            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.txtRuleName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbDocumentType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtMinAmount.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtMaxAmount.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbApproverType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbApprover.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbApproverRole.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtStepOrder.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkIsActive.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemRuleName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemDocumentType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemMinAmount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemMaxAmount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApproverType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApprover)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApproverRole)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStepOrder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemIsActive)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemDescription)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}

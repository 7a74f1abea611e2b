/*
 * Creates or edits one branch of the active company, with a required code and name and an active
 * flag. LoadData only fills the editors for an existing record. ValidateForm rejects a blank code
 * or name. SaveRecord inserts or updates in its own context and then writes the generated ID back
 * to RecordId.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Şube kartı (yeni / düzenle): aktif şirketin şubesi (Bravatix_Branches). BranchListForm'un Yeni/Düzenle düğmeleri açar.
    /// </summary>
    public class BranchProcessForm : BaseProcessForm
    {
        private LayoutControl layoutControl;
        private TextEdit txtCode;
        private TextEdit txtName;
        private CheckEdit chkIsActive;

        protected override AppPermission? FormModule => AppPermission.Branches;

        public BranchProcessForm()
        {
            InitializeComponent();
        }

        public BranchProcessForm(int id) : base(id)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            layoutControl = new LayoutControl { Dock = DockStyle.Fill };
            txtCode = new TextEdit { Name = "txtCode" };
            txtName = new TextEdit { Name = "txtName" };
            chkIsActive = new CheckEdit { Name = "chkIsActive", Checked = true };

            txtCode.Properties.MaxLength = 32;
            txtName.Properties.MaxLength = 128;

            layoutControl.Controls.Add(txtCode);
            layoutControl.Controls.Add(txtName);
            layoutControl.Controls.Add(chkIsActive);

            var group = layoutControl.Root;
            group.TextVisible = false;
            group.AddItem(LanguageManager.T("Common.Code"), txtCode);
            group.AddItem(LanguageManager.T("Common.Name"), txtName);
            group.AddItem(LanguageManager.T("Common.Active"), chkIsActive);

            Controls.Add(layoutControl);
            layoutControl.BringToFront();

            FormTitle = LanguageManager.T("Form.Branch.Title");
            StartPosition = FormStartPosition.CenterParent;
            Width = 460;
            Height = 240;
        }

        protected override void LoadData()
        {
            // A new branch needs nothing from the database, so the editors keep their defaults,
            // with Active checked.
            if (IsNewRecord) return;

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var branch = db.branches.Find(RecordId);
                if (branch == null)
                {
                    ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                    return;
                }

                txtCode.Text = branch.Code;
                txtName.Text = branch.Name;
                chkIsActive.Checked = branch.IsActive;
            }
        }

        protected override bool ValidateForm()
        {
            // Whitespace-only input counts as empty. The code is checked before the name, so focus
            // moves to the first missing field.
            if (string.IsNullOrWhiteSpace(txtCode.Text))
            {
                ShowWarning(LanguageManager.T("Form.Branch.CodeRequired"));
                txtCode.Focus();
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                ShowWarning(LanguageManager.T("Form.Branch.NameRequired"));
                txtName.Focus();
                return false;
            }
            return true;
        }

        protected override bool SaveRecord()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                Branch branch;
                if (IsNewRecord)
                {
                    // A new branch gets the active company, or 0 when none is set, and a local
                    // creation time.
                    branch = new Branch { CompanyId = MainForm.ActiveCompanyId ?? 0, CreateDate = DateTime.Now };
                    db.branches.Add(branch);
                }
                else
                {
                    branch = db.branches.Find(RecordId);
                    // A record that has disappeared makes the save fail without a warning.
                    // UpdateDate is stamped only on edits.
                    if (branch == null) return false;
                    branch.UpdateDate = DateTime.Now;
                }

                branch.Code = txtCode.Text.Trim();
                branch.Name = txtName.Text.Trim();
                branch.IsActive = chkIsActive.Checked;
                db.SaveChanges();
                // RecordId now holds the generated key, so a new record is treated as existing
                // afterwards.
                RecordId = branch.ID;
            }
            return true;
        }
    }
}

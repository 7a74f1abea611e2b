/*
 * Adds or edits one representative row through overrides of BaseProcessForm. LoadData makes sure
 * the representative tables exist, then fills the editors from the row whose ID equals RecordId; a
 * new record only gets its status switched on. ValidateForm rejects a blank name, and SaveRecord
 * builds or re-reads the entity, copies the trimmed editor values into it and writes it. Each data
 * method opens its own short-lived context on MainForm.ConnectionString, so no entity is kept
 * between loading and saving.
 */
using System;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex.Forms.CRM
{
    /// <summary>
    /// Representative (Temsilci) entity add/edit form.
    /// </summary>
    public partial class RepresentativeProcessForm : BaseProcessForm
    {
        protected override AppPermission? FormModule => AppPermission.Representatives;

        public RepresentativeProcessForm(int representativeId = 0)
        {
            InitializeComponent();
            // The id, 0 by default, is kept as RecordId, which both LoadData and SaveRecord use to
            // look up the row.
            RecordId = representativeId;
        }

        protected override void ApplyLocalization()
        {
            // Replaces the designer's fixed captions and toggle texts with translated ones, and
            // picks the title from IsNewRecord.
            Text = IsNewRecord
                ? LanguageManager.T("Form.Representative.NewTitle")
                : LanguageManager.T("Form.Representative.EditTitle");

            layoutItemCode.Text = LanguageManager.T("Form.Representative.Code");
            layoutItemName.Text = LanguageManager.T("Form.Representative.Name");
            layoutItemPhone.Text = LanguageManager.T("Form.Representative.Phone");
            layoutItemGSM.Text = LanguageManager.T("Form.Representative.GSM");
            layoutItemEmail.Text = LanguageManager.T("Form.Representative.Email");
            layoutItemCommissionRate.Text = LanguageManager.T("Form.Representative.CommissionRate");
            layoutItemDescription.Text = LanguageManager.T("Form.Representative.Description");
            layoutItemStatus.Text = LanguageManager.T("Form.Representative.Status");
            toggleSwitchStatus.Properties.OnText = LanguageManager.T("Form.Representative.StatusActive");
            toggleSwitchStatus.Properties.OffText = LanguageManager.T("Form.Representative.StatusInactive");
        }

        protected override void LoadData()
        {
            // Runs before any query, including for new records, so the table exists before the
            // first save.
            CompanySchema.EnsureRepresentativeTables(MainForm.ConnectionString);

            if (IsNewRecord)
            {
                toggleSwitchStatus.IsOn = true;
                return;
            }

            using (var suID = new SuiteDbContext(MainForm.ConnectionString))
            {
                var rec = suID.representatives.FirstOrDefault(r => r.ID == RecordId);
                // If no row matches, the editors stay blank, and a later save returns false at the
                // same lookup.
                if (rec == null) return;

                txtCode.Text = rec.Code;
                txtName.Text = rec.Name;
                txtPhone.Text = rec.Phone;
                txtGSM.Text = rec.GSM;
                txtEmail.Text = rec.Email;
                // A null rate is shown as 0, so saving writes 0 back rather than null.
                spinCommissionRate.Value = rec.CommissionRate ?? 0;
                memoDescription.Text = rec.Description;
                toggleSwitchStatus.IsOn = rec.Status;
            }
        }

        protected override bool ValidateForm()
        {
            // Whitespace-only input such as "   " counts as blank; focus moves to the name box so
            // it can be corrected.
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                ShowWarning(LanguageManager.T("Form.Representative.NameRequired"), null);
                txtName.Focus();
                return false;
            }
            return true;
        }

        protected override bool SaveRecord()
        {
            using (var suID = new SuiteDbContext(MainForm.ConnectionString))
            {
                Representative rec;
                if (IsNewRecord)
                {
                    // Only new records get creation date, user and active company; edits stamp
                    // update fields instead.
                    rec = new Representative
                    {
                        CreateDate = DateTime.Now,
                        CreatedBy = MainForm.ActiveUserLogin,
                        CompanyId = MainForm.ActiveCompanyId
                    };
                }
                else
                {
                    rec = suID.representatives.FirstOrDefault(r => r.ID == RecordId);
                    if (rec == null) return false;
                    rec.UpdateDate = DateTime.Now;
                    rec.UpdatedBy = MainForm.ActiveUserLogin;
                }

                // Every text field is trimmed, so leading or trailing spaces are never stored.
                rec.Code = txtCode.Text.Trim();
                rec.Name = txtName.Text.Trim();
                rec.Phone = txtPhone.Text.Trim();
                rec.GSM = txtGSM.Text.Trim();
                rec.Email = txtEmail.Text.Trim();
                rec.CommissionRate = spinCommissionRate.Value;
                rec.Description = memoDescription.Text.Trim();
                rec.Status = toggleSwitchStatus.IsOn;

                // AddOrUpdate inserts the new entity or updates the re-read one, matched by its
                // key.
                suID.representatives.AddOrUpdate(rec);
                suID.SaveChanges();

                // Copies the key the save produced back into RecordId.
                RecordId = rec.ID;
            }

            return true;
        }
    }
}

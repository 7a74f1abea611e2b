/*
 * Edits a single unit record. The constructor builds a four-field layout. LoadData fills it when
 * RecordId points to an existing row, ValidateForm checks the required fields and code uniqueness,
 * and SaveRecord inserts or updates the row and writes its key back to RecordId. Each data method
 * opens its own short-lived SuiteDbContext, so no entity is kept between calls; RecordId and the
 * editor controls are the only shared state.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex
{
    /// <summary>
    /// Birim kartı (Yeni / Düzenle) - UnitListForm'dan açılır
    /// </summary>
    public class UnitProcessForm : BaseProcessForm
    {
        private readonly LayoutControl layoutControl;
        private readonly TextEdit txtCode;
        private readonly TextEdit txtName;
        private readonly TextEdit txtDescription;
        private readonly ToggleSwitch toggleActive;

        protected override AppPermission? FormModule => AppPermission.Units;

        /// <summary>
        /// A unitId of 0, the default, opens an empty card for a new unit, and the toggle starts
        /// on, so new units default to active.
        /// </summary>
        public UnitProcessForm(int unitId = 0)
        {
            RecordId = unitId;
            FormTitle = LanguageManager.T("Form.Unit.CardTitle");
            Size = new Size(520, 320);

            layoutControl = new LayoutControl { Dock = DockStyle.Fill };
            Controls.Add(layoutControl);

            txtCode = new TextEdit { Name = "txtCode" };
            txtName = new TextEdit { Name = "txtName" };
            txtDescription = new TextEdit { Name = "txtDescription" };
            toggleActive = new ToggleSwitch { Name = "toggleActive" };
            toggleActive.IsOn = true;
            toggleActive.Properties.OnText = LanguageManager.T("Common.Active");
            toggleActive.Properties.OffText = LanguageManager.T("Common.Passive");

            layoutControl.Controls.Add(txtCode);
            layoutControl.Controls.Add(txtName);
            layoutControl.Controls.Add(txtDescription);
            layoutControl.Controls.Add(toggleActive);

            var rootGroup = new LayoutControlGroup
            {
                EnableIndentsWithoutBorders = DefaultBoolean.False,
                GroupBordersVisible = false
            };
            layoutControl.Root = rootGroup;

            // All four labels share a 76-pixel text width so the editors line up in one column,
            // and the trailing EmptySpaceItem keeps at least 40 pixels below them.
            rootGroup.Add(new LayoutControlItem { Control = txtCode, Text = LanguageManager.T("Common.Code") + ":", TextSize = new Size(76, 13) });
            rootGroup.Add(new LayoutControlItem { Control = txtName, Text = LanguageManager.T("Form.Unit.Name") + ":", TextSize = new Size(76, 13) });
            rootGroup.Add(new LayoutControlItem { Control = txtDescription, Text = LanguageManager.T("Common.Description") + ":", TextSize = new Size(76, 13) });
            rootGroup.Add(new LayoutControlItem { Control = toggleActive, Text = LanguageManager.T("Common.Status") + ":", TextSize = new Size(76, 13) });
            rootGroup.Add(new EmptySpaceItem { AllowHotTrack = false, SizeConstraintsType = SizeConstraintsType.Custom, MinSize = new Size(0, 40) });
        }

        protected override void LoadData()
        {
            // Zero or negative IDs mean a new record, and an ID whose row no longer exists also
            // leaves the fields at their defaults.
            if (RecordId <= 0)
                return;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var unit = context.units.FirstOrDefault(u => u.ID == RecordId);
                if (unit == null)
                    return;

                txtCode.Text = unit.Code;
                txtName.Text = unit.Name;
                txtDescription.Text = unit.Description;
                toggleActive.IsOn = unit.IsActive;
            }
        }

        protected override bool ValidateForm()
        {
            // The code is trimmed before both the emptiness check and the duplicate query,
            // matching the trimmed value SaveRecord stores, so " KG " is compared as "KG".
            var code = txtCode.Text?.Trim();

            if (string.IsNullOrWhiteSpace(code))
            {
                ShowWarning(LanguageManager.T("Form.Unit.CodeRequired"));
                txtCode.Focus();
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                ShowWarning(LanguageManager.T("Form.Unit.NameRequired"));
                txtName.Focus();
                return false;
            }

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // A code is taken if another row uses it in the active company or in a row with no
                // company. Excluding RecordId lets an edited unit keep its own code; for a new
                // unit RecordId is 0, so every matching row counts.
                bool duplicate = context.units.Any(u => u.Code == code && u.ID != RecordId
                    && (u.CompanyId == MainForm.ActiveCompanyId || u.CompanyId == null));
                if (duplicate)
                {
                    ShowWarning(LanguageManager.T("Form.Unit.CodeUsed"));
                    txtCode.Focus();
                    return false;
                }
            }

            return true;
        }

        protected override bool SaveRecord()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // If RecordId is set but the row is gone, a new unit is inserted instead.
                // CompanyId is assigned only on creation, so an edit never moves a unit to another
                // company.
                Unit entity = RecordId > 0 ? context.units.FirstOrDefault(u => u.ID == RecordId) : null;
                if (entity == null)
                {
                    entity = new Unit { CompanyId = MainForm.ActiveCompanyId };
                    context.units.Add(entity);
                }

                entity.Code = txtCode.Text.Trim();
                entity.Name = txtName.Text.Trim();
                entity.Description = txtDescription.Text?.Trim();
                entity.IsActive = toggleActive.IsOn;

                context.SaveChanges();
                // SaveChanges fills the generated key, so after the first save RecordId points at
                // the new row and a later save updates it instead of inserting again.
                RecordId = entity.ID;
                return true;
            }
        }
    }
}

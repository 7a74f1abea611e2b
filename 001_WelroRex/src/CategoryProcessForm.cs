/*
 * Edits or creates a category of the active company, whose parent can be any category that would
 * not create a cycle. The constructor builds the layout and stores the record id and an optional
 * parent used to preselect a new subcategory. LoadData removes the edited category and all of its
 * descendants from the parent list before binding it. SaveRecord converts the lookup value to a
 * nullable parent id and stores the category under the active company.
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
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex
{
    /// <summary>
    /// Kategori kartı (Yeni / Alt Kategori / Düzenle) - CategoryListForm'dan açılır
    /// </summary>
    public class CategoryProcessForm : BaseProcessForm
    {
        private readonly LayoutControl layoutControl;
        private readonly TextEdit txtName;
        private readonly LookUpEdit lookUpParent;
        private readonly SpinEdit spinColumnNumber;
        private readonly ToggleSwitch toggleStatus;
        /// <summary>
        /// The parent to preselect when a new subcategory is created; null means a root category.
        /// </summary>
        private readonly int? _parentId;

        protected override AppPermission? FormModule => AppPermission.Categories;

        protected override string FormHelpKey => "CategoryProcess";

        /// <summary>
        /// A categoryId of 0 means a new record. RecordId is set directly here rather than through
        /// a base constructor.
        /// </summary>
        public CategoryProcessForm(int categoryId = 0, int? parentId = null)
        {
            RecordId = categoryId;
            _parentId = parentId;
            FormTitle = LanguageManager.T("Form.Category.CardTitle");
            Size = new Size(520, 320);

            layoutControl = new LayoutControl { Dock = DockStyle.Fill };
            Controls.Add(layoutControl);

            txtName = new TextEdit { Name = "txtName" };
            lookUpParent = new LookUpEdit { Name = "lookUpParent" };
            // The lookup shows Name and stores ID. With no value it shows the root category text,
            // which is how a null ParentId appears.
            lookUpParent.Properties.DisplayMember = "Name";
            lookUpParent.Properties.ValueMember = "ID";
            lookUpParent.Properties.NullText = LanguageManager.T("Form.Category.RootCategory");

            spinColumnNumber = new SpinEdit { Name = "spinColumnNumber" };
            // The column number accepts whole numbers only, from 0 to 9999.
            spinColumnNumber.Properties.IsFloatValue = false;
            spinColumnNumber.Properties.MinValue = 0;
            spinColumnNumber.Properties.MaxValue = 9999;

            toggleStatus = new ToggleSwitch { Name = "toggleStatus" };
            toggleStatus.IsOn = true;
            toggleStatus.Properties.OnText = LanguageManager.T("Common.Active");
            toggleStatus.Properties.OffText = LanguageManager.T("Common.Passive");

            layoutControl.Controls.Add(txtName);
            layoutControl.Controls.Add(lookUpParent);
            layoutControl.Controls.Add(spinColumnNumber);
            layoutControl.Controls.Add(toggleStatus);

            // A borderless root group without indents replaces the default root, so the items sit
            // flush inside the dialog.
            var rootGroup = new LayoutControlGroup
            {
                EnableIndentsWithoutBorders = DefaultBoolean.False,
                GroupBordersVisible = false
            };
            layoutControl.Root = rootGroup;

            rootGroup.Add(new LayoutControlItem { Control = txtName, Text = LanguageManager.T("Form.Category.CategoryName") + ":", TextSize = new Size(90, 13) });
            rootGroup.Add(new LayoutControlItem { Control = lookUpParent, Text = LanguageManager.T("Form.Category.ParentCategory") + ":", TextSize = new Size(90, 13) });
            rootGroup.Add(new LayoutControlItem { Control = spinColumnNumber, Text = LanguageManager.T("Form.Category.ColumnNumber") + ":", TextSize = new Size(90, 13) });
            rootGroup.Add(new LayoutControlItem { Control = toggleStatus, Text = LanguageManager.T("Common.Status") + ":", TextSize = new Size(90, 13) });
            // The empty item has a minimum height of 40, which keeps the editors grouped at the
            // top when the dialog grows.
            rootGroup.Add(new EmptySpaceItem { AllowHotTrack = false, SizeConstraintsType = SizeConstraintsType.Custom, MinSize = new Size(0, 40) });
        }

        protected override void LoadData()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Only the id, name and parent of each category are loaded, sorted by name. These
                // rows serve both the descendant search and the lookup's data source.
                var allCategories = context.categories
                    .Where(c => c.CompanyId == MainForm.ActiveCompanyId)
                    .OrderBy(c => c.Name)
                    .Select(c => new { c.ID, c.Name, c.ParentId })
                    .ToList();
                // The excluded set starts with the edited category. For a new record it starts
                // empty and the loop is skipped.
                var excluded = new HashSet<int>();
                if (RecordId > 0)
                    excluded.Add(RecordId);
                bool addedAny = excluded.Count > 0;
                // Each pass adds every category whose parent is already excluded, and the loop
                // repeats until a pass adds nothing. For example, editing 5, with 8 under 5 and 12
                // under 8, ends with {5, 8, 12}. Because excluded.Add returns false for ids
                // already present, each id marks progress only once.
                while (addedAny)
                {
                    addedAny = false;
                    foreach (var c in allCategories)
                        if (c.ParentId.HasValue && excluded.Contains(c.ParentId.Value) && excluded.Add(c.ID))
                            addedAny = true;
                }
                // The remaining categories become the parent choices, so a category can never be
                // made its own ancestor.
                var parents = allCategories
                    .Where(c => !excluded.Contains(c.ID))
                    .Select(c => new { c.ID, c.Name })
                    .ToList();
                lookUpParent.Properties.DataSource = parents;

                // A new category only preselects the parent it was opened for, and null shows the
                // root text.
                if (RecordId <= 0)
                {
                    lookUpParent.EditValue = _parentId;
                    return;
                }

                // An existing category is loaded only if it belongs to the active company;
                // otherwise the editors keep their defaults.
                var category = context.categories.FirstOrDefault(c => c.ID == RecordId && c.CompanyId == MainForm.ActiveCompanyId);
                if (category == null)
                    return;

                txtName.Text = category.Name;
                lookUpParent.EditValue = category.ParentId;
                spinColumnNumber.Value = category.ColumnNumber;
                toggleStatus.IsOn = category.Status;
            }
        }

        protected override bool ValidateForm()
        {
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                ShowWarning(LanguageManager.T("Form.Category.NameRequired"));
                txtName.Focus();
                return false;
            }

            return true;
        }

        protected override bool SaveRecord()
        {
            // Both null and DBNull mean no parent, which makes a root category; any other value is
            // converted to an int id.
            int? parentId = lookUpParent.EditValue == null || lookUpParent.EditValue == DBNull.Value
                ? (int?)null : Convert.ToInt32(lookUpParent.EditValue);

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // This lookup uses the ID alone. When nothing is found, or RecordId is 0, a new
                // Category is added.
                Category entity = RecordId > 0 ? context.categories.FirstOrDefault(c => c.ID == RecordId) : null;
                if (entity == null)
                {
                    entity = new Category();
                    context.categories.Add(entity);
                }

                entity.Name = txtName.Text.Trim();
                entity.ParentId = parentId;
                // The cast drops the decimal part, which is always zero because the spin editor
                // accepts whole numbers only.
                entity.ColumnNumber = (int)spinColumnNumber.Value;
                entity.Status = toggleStatus.IsOn;
                // CompanyId is overwritten with the active company on every save, including edits.
                entity.CompanyId = MainForm.ActiveCompanyId;

                context.SaveChanges();
                // RecordId receives the saved key, including a key generated for a new row.
                RecordId = entity.ID;
                return true;
            }
        }
    }
}

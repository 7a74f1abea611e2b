/*
 * Edits a variant template and its ordered groups of values. The editable state is the _groups
 * BindingList, with one view-model row per group and that group's values held as a single
 * comma-separated string. LoadData builds this list from the group and value tables and binds it
 * to the grid, the add and delete buttons change it in place, and SaveRecord splits the strings
 * back into value rows. Saving replaces the template's groups and values wholesale instead of
 * matching them to existing rows, so group IDs change on every save.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex
{
    /// <summary>
    /// Varyant şablonu kartı: şablon adı ve grupları (Renk: Kırmızı,Mavi / Beden: S,M,L ...).
    /// Ürün kartındaki "Şablondan Uygula" bu grupları ürünün varyant gruplarına kopyalar.
    /// </summary>
    public class VariantTemplateProcessForm : BaseProcessForm
    {
        private readonly LayoutControl layoutControl;
        private readonly TextEdit txtName;
        private readonly ToggleSwitch toggleActive;
        private readonly GridControl gridGroups;
        private readonly GridView gridViewGroups;
        private readonly SimpleButton btnAddGroup;
        private readonly SimpleButton btnDeleteGroup;
        /// <summary>
        /// Grid rows and this list are the same objects, so edits in the grid land directly in
        /// these view models. The ID of a loaded group is kept here, but SaveRecord does not read
        /// it.
        /// </summary>
        private readonly BindingList<VariantGroupViewModel> _groups = new BindingList<VariantGroupViewModel>();

        protected override AppPermission? FormModule => AppPermission.Products;

        public VariantTemplateProcessForm(int templateId = 0)
        {
            RecordId = templateId;
            FormTitle = LanguageManager.T("Form.VariantTemplate.CardTitle");
            Size = new Size(640, 460);

            layoutControl = new LayoutControl { Dock = DockStyle.Fill };
            Controls.Add(layoutControl);

            txtName = new TextEdit { Name = "txtName" };
            toggleActive = new ToggleSwitch { Name = "toggleActive" };
            toggleActive.IsOn = true;
            toggleActive.Properties.OnText = LanguageManager.T("Common.Active");
            toggleActive.Properties.OffText = LanguageManager.T("Common.Passive");

            gridGroups = new GridControl { Name = "gridGroups" };
            gridViewGroups = new GridView(gridGroups) { Name = "gridViewGroups" };
            gridGroups.MainView = gridViewGroups;
            gridViewGroups.OptionsView.ShowGroupPanel = false;
            // Automatic column creation is off, so only the Name and ValuesText columns added
            // below appear, each bound by that property name.
            gridViewGroups.OptionsBehavior.AutoPopulateColumns = false;
            var colName = gridViewGroups.Columns.AddVisible("Name", LanguageManager.T("Form.VariantTemplate.ColGroup"));
            colName.Width = 150;
            var colValues = gridViewGroups.Columns.AddVisible("ValuesText", LanguageManager.T("Form.VariantTemplate.ColValues"));
            colValues.Width = 350;

            btnAddGroup = new SimpleButton { Name = "btnAddGroup", Text = LanguageManager.T("Form.VariantTemplate.AddGroup") };
            btnAddGroup.Click += btnAddGroup_Click;
            btnDeleteGroup = new SimpleButton { Name = "btnDeleteGroup", Text = LanguageManager.T("Form.VariantTemplate.DeleteGroup") };
            btnDeleteGroup.Click += btnDeleteGroup_Click;

            layoutControl.Controls.Add(txtName);
            layoutControl.Controls.Add(toggleActive);
            layoutControl.Controls.Add(btnAddGroup);
            layoutControl.Controls.Add(btnDeleteGroup);
            layoutControl.Controls.Add(gridGroups);

            var rootGroup = new LayoutControlGroup
            {
                EnableIndentsWithoutBorders = DefaultBoolean.False,
                GroupBordersVisible = false
            };
            layoutControl.Root = rootGroup;

            rootGroup.Add(new LayoutControlItem { Control = txtName, Text = LanguageManager.T("Form.VariantTemplate.Name") + ":", TextSize = new Size(90, 13) });
            rootGroup.Add(new LayoutControlItem { Control = toggleActive, Text = LanguageManager.T("Common.Status") + ":", TextSize = new Size(90, 13) });
            var itemAdd = new LayoutControlItem { Control = btnAddGroup, TextVisible = false };
            rootGroup.Add(itemAdd);
            // The delete button sits to the right of the add button on one row, and the grid below
            // gets at least 220 pixels of height.
            rootGroup.AddItem(new LayoutControlItem { Control = btnDeleteGroup, TextVisible = false }, itemAdd, DevExpress.XtraLayout.Utils.InsertType.Right);
            rootGroup.Add(new LayoutControlItem { Control = gridGroups, TextVisible = false, MinSize = new Size(0, 220) });
        }

        protected override void LoadData()
        {
            if (RecordId > 0)
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var template = context.variantTemplates.FirstOrDefault(t => t.ID == RecordId);
                    if (template != null)
                    {
                        txtName.Text = template.Name;
                        toggleActive.IsOn = template.IsActive;

                        // Groups come back by SortOrder with ID as a tie-breaker, and all their
                        // values are fetched in one query over the collected group IDs instead of
                        // one query per group.
                        var groups = context.variantTemplateGroups
                            .Where(g => g.TemplateId == RecordId)
                            .OrderBy(g => g.SortOrder).ThenBy(g => g.ID)
                            .ToList();
                        var groupIds = groups.Select(g => g.ID).ToList();
                        var values = context.variantTemplateGroupValues
                            .Where(v => groupIds.Contains(v.TemplateGroupId))
                            .OrderBy(v => v.SortOrder).ThenBy(v => v.ID)
                            .ToList();

                        foreach (var g in groups)
                        {
                            _groups.Add(new VariantGroupViewModel
                            {
                                ID = g.ID,
                                Name = g.Name,
                                ValuesText = string.Join(",", values.Where(v => v.TemplateGroupId == g.ID).Select(v => v.Value))
                            });
                        }
                    }
                }
            }

            // Binding happens for a new template too, so the grid starts with an empty list that
            // the add button can grow.
            gridGroups.DataSource = _groups;
        }

        private void btnAddGroup_Click(object sender, EventArgs e)
        {
            _groups.Add(new VariantGroupViewModel { Name = "", ValuesText = "" });
            // The new row is the last item in the list, so Count - 1 focuses it for typing.
            gridViewGroups.FocusedRowHandle = _groups.Count - 1;
        }

        private void btnDeleteGroup_Click(object sender, EventArgs e)
        {
            // Nothing happens when no row is focused, and removal affects only the in-memory list
            // until the next save.
            var selected = gridViewGroups.GetFocusedRow() as VariantGroupViewModel;
            if (selected != null)
                _groups.Remove(selected);
        }

        protected override bool ValidateForm()
        {
            // Commits any cell still being edited into its view model, so a value typed in the
            // last cell without leaving it is seen by these checks and by SaveRecord.
            gridViewGroups.PostEditor();
            gridViewGroups.UpdateCurrentRow();

            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                ShowWarning(LanguageManager.T("Form.VariantTemplate.NameRequired"));
                txtName.Focus();
                return false;
            }

            // At least one group must have both a name and a value text; the other rows may be
            // blank.
            if (!_groups.Any(g => !string.IsNullOrWhiteSpace(g.Name) && !string.IsNullOrWhiteSpace(g.ValuesText)))
            {
                ShowWarning(LanguageManager.T("Form.VariantTemplate.GroupRequired"));
                return false;
            }

            return true;
        }

        protected override bool SaveRecord()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // A positive RecordId whose row is missing leads to an insert, as for a new
                // template, and CreatedDate and CompanyId are set only when the row is created.
                var template = RecordId > 0 ? context.variantTemplates.FirstOrDefault(t => t.ID == RecordId) : null;
                if (template == null)
                {
                    template = new VariantTemplate { CreatedDate = DateTime.Now, CompanyId = MainForm.ActiveCompanyId };
                    context.variantTemplates.Add(template);
                }

                template.Name = txtName.Text.Trim();
                template.IsActive = toggleActive.IsOn;
                // This first save gives a new template its ID, which the group rows below need as
                // TemplateId.
                context.SaveChanges();

                // Şablonun grupları ve değerleri baştan yazılır
                var oldGroups = context.variantTemplateGroups.Where(g => g.TemplateId == template.ID).ToList();
                var oldGroupIds = oldGroups.Select(g => g.ID).ToList();
                // Value rows are removed before their groups and saved in a separate step, so no
                // value is left pointing to a deleted group.
                context.variantTemplateGroupValues.RemoveRange(
                    context.variantTemplateGroupValues.Where(v => oldGroupIds.Contains(v.TemplateGroupId)).ToList());
                context.variantTemplateGroups.RemoveRange(oldGroups);
                context.SaveChanges();

                int sortOrder = 0;
                // Rows with a blank name are skipped, while a named row with empty values still
                // becomes a group with no values. sortOrder counts only the kept groups, so it
                // runs 0, 1, 2 without gaps.
                foreach (var gvm in _groups.Where(g => !string.IsNullOrWhiteSpace(g.Name)))
                {
                    var group = new VariantTemplateGroup { TemplateId = template.ID, Name = gvm.Name.Trim(), SortOrder = sortOrder++ };
                    context.variantTemplateGroups.Add(group);
                    // Saving each group here assigns group.ID, which its value rows need. Those
                    // value rows are written by the next group's save or by the final one.
                    context.SaveChanges();

                    // Splitting " S, M ,,M" gives S and M with SortOrder 0 and 1: each part is
                    // trimmed, empty parts are dropped and repeats are removed.
                    var values = (gvm.ValuesText ?? "").Split(',')
                        .Select(v => v.Trim()).Where(v => v.Length > 0).Distinct().ToList();
                    for (int i = 0; i < values.Count; i++)
                    {
                        context.variantTemplateGroupValues.Add(new VariantTemplateGroupValue { TemplateGroupId = group.ID, Value = values[i], SortOrder = i });
                    }
                }

                context.SaveChanges();
                // RecordId is updated so a new template is treated as an existing one from here
                // on.
                RecordId = template.ID;
                return true;
            }
        }
    }
}

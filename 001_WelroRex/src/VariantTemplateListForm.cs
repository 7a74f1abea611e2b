/*
 * Lists variant templates in a DevExpress grid and handles the list form's new, edit and delete
 * actions for them. The grid shows templates of the active company together with shared ones whose
 * CompanyId is null. Each row also carries the number of groups in that template. New and edit
 * open VariantTemplateProcessForm as a dialog and reload the list when it returns OK. Delete
 * removes the template's group values, then its groups, then the template, all in one save. Every
 * database operation opens its own short-lived SuiteDbContext from MainForm.ConnectionString.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex
{
    public class VariantTemplateListForm : BaseListForm
    {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        protected override AppPermission? FormModule => AppPermission.Products;

        public VariantTemplateListForm()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because gridControl1 and gridView1 are still null
            // until the designer code creates them.
            SetGridControl(gridControl1, gridView1);

            FormTitle = "Varyant Şablonları";
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Escape closes the form only when it is shown as a dialog. KeyPreview lets the form
            // see the key before the focused grid does.
            if (Modal)
            {
                CloseBox = true;
                KeyPreview = true;
                KeyDown += (s, ke) =>
                {
                    if (ke.KeyCode == Keys.Escape)
                        Close();
                };
            }
        }

        protected override void ApplyLocalization()
        {
            Text = "Varyant Şablonları";
        }

        protected override void LoadData()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // With no active company, companyId becomes 0, so the filter then matches rows
                // with CompanyId 0 plus the shared null rows.
                int companyId = MainForm.ActiveCompanyId.GetValueOrDefault();

                // GroupCount is a correlated subquery inside the same query, so the list and all
                // its counts come from a single round trip.
                var templates = context.variantTemplates
                    .Where(t => t.CompanyId == companyId || t.CompanyId == null)
                    .OrderBy(t => t.Name)
                    .Select(t => new
                    {
                        t.ID,
                        t.Name,
                        GroupCount = context.variantTemplateGroups.Count(g => g.TemplateId == t.ID),
                        t.IsActive,
                        t.CreatedDate
                    })
                    .ToList();

                mainGridControl.DataSource = templates;
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            // The grid generates columns from the anonymous type's property names. A property
            // renamed in LoadData leaves its column uncaptioned without error because of these
            // null checks.
            if (mainGridView.Columns["Name"] != null)
                mainGridView.Columns["Name"].Caption = "Şablon Adı";
            if (mainGridView.Columns["GroupCount"] != null)
                mainGridView.Columns["GroupCount"].Caption = "Grup Sayısı";
            if (mainGridView.Columns["IsActive"] != null)
                mainGridView.Columns["IsActive"].Caption = "Aktif";
            if (mainGridView.Columns["CreatedDate"] != null)
            {
                mainGridView.Columns["CreatedDate"].Caption = "Oluşturma Tarihi";
                // Shows the creation time as, for example, 05.03.2024 14:30.
                mainGridView.Columns["CreatedDate"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                mainGridView.Columns["CreatedDate"].DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
            }
        }

        protected override void OnNewRecord()
        {
            using (var form = new VariantTemplateProcessForm())
            {
                // Cancelling the dialog leaves the grid as it is.
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnEditRecord()
        {
            // The value is null when no row is focused, for example on an empty or fully filtered
            // grid.
            var id = mainGridView.GetFocusedRowCellValue("ID");
            if (id == null)
            {
                BravatixMessageBox.ShowWarning(Localization.LanguageManager.T("Validation.SelectRecordToEdit"));
                return;
            }

            using (var form = new VariantTemplateProcessForm(Convert.ToInt32(id)))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnDeleteRecord()
        {
            var id = mainGridView.GetFocusedRowCellValue("ID");
            // The name is read only to word the confirmation message, and ?. keeps a null cell
            // from throwing.
            var name = mainGridView.GetFocusedRowCellValue("Name")?.ToString();

            if (id == null)
            {
                BravatixMessageBox.ShowWarning(Localization.LanguageManager.T("Validation.SelectRecordToDelete"));
                return;
            }

            var result = BravatixMessageBox.Show($"'{name}' şablonunu silmek istediğinize emin misiniz?",
                Localization.LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (result != DialogResult.Yes)
                return;

            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    int templateId = Convert.ToInt32(id);
                    // The row may already be gone, for example deleted elsewhere since the grid
                    // was loaded.
                    var template = context.variantTemplates.Find(templateId);
                    if (template == null)
                    {
                        BravatixMessageBox.ShowWarning(Localization.LanguageManager.T("Validation.RecordNotFound"));
                        return;
                    }

                    // The group IDs are materialised first so that Contains below becomes a fixed
                    // IN list in the value query.
                    var groupIds = context.variantTemplateGroups
                        .Where(g => g.TemplateId == templateId)
                        .Select(g => g.ID)
                        .ToList();

                    // Delete group values first (FK dependency)
                    var groupValues = context.variantTemplateGroupValues
                        .Where(v => groupIds.Contains(v.TemplateGroupId))
                        .ToList();
                    context.variantTemplateGroupValues.RemoveRange(groupValues);

                    // Delete template groups
                    var groups = context.variantTemplateGroups
                        .Where(g => g.TemplateId == templateId)
                        .ToList();
                    context.variantTemplateGroups.RemoveRange(groups);

                    // Delete template
                    context.variantTemplates.Remove(template);

                    // The three removals are sent in one SaveChanges call. If it throws, the catch
                    // shows the error text and the grid is not refreshed.
                    context.SaveChanges();
                }

                BravatixMessageBox.ShowSuccess(Localization.LanguageManager.T("Common.RecordDeleted"));
                RefreshData();
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(string.Format(Localization.LanguageManager.T("Validation.DeleteError"), ex.Message));
            }
        }

        /// <summary>
        /// Frees the designer container if one was created, then lets the base form dispose its own
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout code. The last two SetChildIndex calls put the grid at index
        /// 0, so the fill-docked grid takes only the space the toolbar leaves.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            //
            // toolbarPanel
            //
            this.toolbarPanel.Size = new System.Drawing.Size(900, 60);
            //
            // gridControl1
            //
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(900, 440);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            //
            // gridView1
            //
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            //
            // VariantTemplateListForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 500);
            this.Controls.Add(this.gridControl1);
            this.Icon = global::WelroRex.Properties.Resources.AppIcon;
            this.Name = "VariantTemplateListForm";
            this.Text = "Varyant Şablonları";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}

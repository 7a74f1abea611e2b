/*
 * Lists the report definitions, sorted by SortOrder and then Name, in a grid supplied to the list
 * base form, under the Reports permission. New and edit open ReportDefinitionProcessForm and
 * reload the list only when it returns OK. Delete removes the record after the user confirms. An
 * extra toolbar button opens ReportWizardForm for the selected definition's MenuKey to try the
 * report. LoadData, ConfigureGridColumns and the On*Record methods override base-class members.
 * After SetGridControl, the code reaches the grid through mainGridControl and mainGridView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Forms.Base;
using WelroRex.Security;

namespace WelroRex.Forms.Reports
{
    /// <summary>
    /// Rapor tanımları liste formu
    /// </summary>
    public class ReportDefinitionListForm : BaseListForm
    {
        /// <summary>
        /// These are created in InitializeComponents and handed to the base through SetGridControl.
        /// </summary>
        private GridControl gridControl1;
        private GridView gridView1;
        private SimpleButton btnTest;

        protected override AppPermission? FormModule => AppPermission.Reports;

        public ReportDefinitionListForm() : base()
        {
            // InitializeComponents has to run first, because SetGridControl needs the grid and
            // view to exist.
            InitializeComponents();
            SetGridControl(gridControl1, gridView1);
            FormTitle = LanguageManager.T("Report.Definition.Title");
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;
        }

        private void InitializeComponents()
        {
            gridControl1 = new GridControl();
            gridView1 = new GridView();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();

            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1200, 540);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridView1 });

            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;

            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.gridControl1);
            // Child index 0 puts the grid at the front of the z-order. WinForms docks it last, so
            // its Fill takes only the space left by other docked controls such as the toolbar.
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.Name = "ReportDefinitionListForm";
            this.Text = LanguageManager.T("Report.Definition.Title");
            
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);

            // The test button is created in code, after the designer-style block.
            this.btnTest = new SimpleButton
            {
                Text = LanguageManager.T("Report.Definition.TestReport"),
                Width = 100,
                Height = 30
            };
            this.btnTest.Appearance.BackColor = Color.FromArgb(0, 122, 204);
            this.btnTest.Appearance.ForeColor = Color.White;
            this.btnTest.Appearance.Font = new Font("Tahoma", 8.5F, FontStyle.Bold);
            // DevExpress applies the appearance values set above only when these Use* flags are
            // set.
            this.btnTest.Appearance.Options.UseBackColor = true;
            this.btnTest.Appearance.Options.UseForeColor = true;
            this.btnTest.Appearance.Options.UseFont = true;
            this.btnTest.Click += BtnTest_Click;

            // The button is added only if the base toolbar panel exists; otherwise it is created
            // but never shown.
            if (toolbarPanel != null)
            {
                toolbarPanel.Controls.Add(this.btnTest);
            }
        }

        /// <summary>
        /// A new context is used for each load and disposed afterwards, so the bound entities are
        /// detached copies.
        /// </summary>
        protected override void LoadData()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var list = context.reportDefinitions
                    .OrderBy(r => r.SortOrder)
                    .ThenBy(r => r.Name)
                    .ToList();
                
                mainGridControl.DataSource = new BindingList<ReportDefinition>(list);
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            // Bulky columns such as SQL text, JSON and layout XML, along with internal fields, are
            // hidden. HideColumn ignores names the grid does not have.
            HideColumn("ID");
            HideColumn("SqlQuery");
            HideColumn("FiltersJson");
            HideColumn("ColumnsJson");
            HideColumn("ReportLayoutXml");
            HideColumn("CreatedDate");
            HideColumn("ModifiedDate");

            SetColumnCaption("Name", LanguageManager.T("Report.Definition.Name"), 250);
            SetColumnCaption("Description", LanguageManager.T("Report.Definition.Description"), 200);
            SetColumnCaption("Category", LanguageManager.T("Report.Definition.Category"), 100);
            SetColumnCaption("MenuKey", LanguageManager.T("Report.Definition.MenuKey"), 120);
            SetColumnCaption("SortOrder", LanguageManager.T("Report.Definition.SortOrder"), 80);
            SetColumnCaption("IsActive", LanguageManager.T("Report.Definition.IsActive"), 70);
            SetColumnCaption("DataScopeMode", LanguageManager.T("Report.Definition.DataScopeMode"), 100);
            SetColumnCaption("PostProcessType", LanguageManager.T("Report.Definition.PostProcessType"), 120);
        }

        private void HideColumn(string fieldName)
        {
            var col = mainGridView.Columns[fieldName];
            if (col != null) col.Visible = false;
        }

        /// <summary>
        /// If the field is absent, nothing happens and no error is raised.
        /// </summary>
        private void SetColumnCaption(string fieldName, string caption, int width)
        {
            var col = mainGridView.Columns[fieldName];
            if (col != null)
            {
                col.Caption = caption;
                col.Width = width;
            }
        }

        protected override void OnNewRecord()
        {
            var frm = new ReportDefinitionProcessForm();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                RefreshData();
            }
        }

        protected override void OnEditRecord()
        {
            // Does nothing when no row is selected.
            var selected = GetSelectedRecord<ReportDefinition>();
            if (selected == null) return;

            var frm = new ReportDefinitionProcessForm(selected.ID);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                RefreshData();
            }
        }

        protected override void OnDeleteRecord()
        {
            var def = GetSelectedRecord<ReportDefinition>();
            if (def == null) return;

            // The confirmation text is formatted with the definition's name.
            if (BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Report.Definition.DeleteConfirm"), def.Name)))
            {
                // The entity is loaded again by ID in a fresh context before removal. If it was
                // already gone, nothing is deleted and the list is not reloaded. Errors are routed
                // to TryExecute with the operation-error message.
                TryExecute(() =>
                {
                    using (var context = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        var entity = context.reportDefinitions.Find(def.ID);
                        if (entity != null)
                        {
                            context.reportDefinitions.Remove(entity);
                            context.SaveChanges();
                            RefreshData();
                        }
                    }
                }, LanguageManager.T("BaseProcess.OperationError"));
            }
        }

        private void BtnTest_Click(object sender, EventArgs e)
        {
            var selected = GetSelectedRecord<ReportDefinition>();
            // A definition without a MenuKey cannot be tested, because the wizard is opened by
            // MenuKey.
            if (selected == null || string.IsNullOrEmpty(selected.MenuKey))
            {
                ShowWarning(LanguageManager.T("Report.Definition.SelectToTest"));
                return;
            }

            // The wizard is shown modally and disposed when it closes.
            using (var frm = new ReportWizardForm(selected.MenuKey))
            {
                frm.ShowDialog();
            }
        }
    }
}

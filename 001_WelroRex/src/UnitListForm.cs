/*
 * Lists units of measure for the active company in a read-only grid and opens UnitProcessForm to
 * add or edit one. The base list form supplies the toolbar and calls the overrides here for
 * loading, column setup and the new, edit and delete actions. Deleting does not remove a unit; it
 * marks the unit inactive and reloads the list.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Birim listesi (ADET, KG, LT ...): ürün, hizmet ve fiş satırlarının ölçü birimleri.
    /// </summary>
    public class UnitListForm : BaseListForm
    {
        /// <summary>
        /// Ties the form to the Units permission.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.Units;

        public UnitListForm()
        {
            InitializeComponent();
            // The designer grid is handed to the base class before the title, filter row and
            // toolbar options are set.
            SetGridControl(gridControl1, gridView1);

            FormTitle = LanguageManager.T("Form.Unit.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;
        }

        protected override void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Shows the active company's units plus shared units whose CompanyId is null;
                // inactive units remain in the list.
                var list = db.units
                    .Where(u => u.CompanyId == MainForm.ActiveCompanyId || u.CompanyId == null)
                    .OrderBy(u => u.Code)
                    .ToList();
                mainGridControl.DataSource = new BindingList<Unit>(list);
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();
            // Each column is checked for null before it is changed, so a missing field does not
            // stop the rest of the setup.
            if (mainGridView.Columns["ID"] != null)
                mainGridView.Columns["ID"].Width = 60;
            if (mainGridView.Columns["Code"] != null)
                mainGridView.Columns["Code"].Caption = LanguageManager.T("Common.Code");
            if (mainGridView.Columns["Name"] != null)
                mainGridView.Columns["Name"].Caption = LanguageManager.T("Form.Unit.Name");
            if (mainGridView.Columns["Description"] != null)
                mainGridView.Columns["Description"].Caption = LanguageManager.T("Common.Description");
            if (mainGridView.Columns["IsActive"] != null)
                mainGridView.Columns["IsActive"].Caption = LanguageManager.T("Common.Active");
            // CompanyId stays bound to the grid but is not shown.
            if (mainGridView.Columns["CompanyId"] != null)
                mainGridView.Columns["CompanyId"].Visible = false;
        }

        protected override void ApplyLocalization()
        {
            Text = LanguageManager.T("Form.Unit.ListTitle");
        }

        protected override void OnNewRecord()
        {
            using (var frm = new UnitProcessForm())
            {
                // The list reloads only when the dialog returns OK; cancelling leaves it as it is.
                if (frm.ShowDialog(this) == DialogResult.OK) RefreshData();
            }
        }

        protected override void OnEditRecord()
        {
            var unit = GetSelectedRecord<Unit>();
            if (unit == null) return;

            using (var frm = new UnitProcessForm(unit.ID))
            {
                if (frm.ShowDialog(this) == DialogResult.OK) RefreshData();
            }
        }

        protected override void OnDeleteRecord()
        {
            var unit = GetSelectedRecord<Unit>();
            if (unit == null) return;

            // The confirmation names the unit and asks to set it passive, which matches the soft
            // delete below.
            if (!BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Validation.ConfirmSetPassive"), unit.Name)))
                return;

            // Any exception inside is handled by TryExecute and reported with the generic
            // operation error text.
            TryExecute(() =>
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var entity = db.units.Find(unit.ID);
                    // If the unit is no longer found, a warning is shown and the method ends
                    // without the success message or a refresh.
                    if (entity == null) { ShowWarning(LanguageManager.T("Validation.RecordNotFound")); return; }
                    // Soft delete: the row stays in the table, and in this list, with IsActive set
                    // to false.
                    entity.IsActive = false;
                    db.SaveChanges();
                }
                ShowInfo(LanguageManager.T("Form.Unit.SetPassive"));
                RefreshData();
            }, LanguageManager.T("Common.ErrorDuringOperation"));
        }

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup of a non-editable, fill-docked grid without a group panel. The grid
        /// is moved to the front of the z-order, and WinForms docks controls from back to front, so
        /// the grid takes the space the toolbar leaves.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();

            this.toolbarPanel.Size = new System.Drawing.Size(900, 60);

            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(900, 440);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridView1 });

            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 500);
            this.Controls.Add(this.gridControl1);
            this.Name = "UnitListForm";
            this.Text = "Birim Listesi";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}

/*
 * Shows the active company's warehouses in a read-only grid and opens WarehouseProcessForm to
 * create or edit one. The constructor hands the designer grid to the base list form, sets the
 * toolbar options and loads data at once. LoadData narrows rows by company and, for users without
 * full access, by branch, while ConfigureGridColumns trims and orders the visible columns. New and
 * edit reload the list only when the dialog returns OK, and delete asks for confirmation before
 * removing the row.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Depo listeleme ekranı (menü «Depo Yönetimi › Depo Listesi»): aktif şirketin depoları; Yeni/Düzenle WarehouseProcessForm'u açar.
    /// </summary>
    public class WarehouseListForm : BaseListForm
    {
        protected override AppPermission? FormModule => AppPermission.Warehouses;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        public WarehouseListForm()
        {
            InitializeComponent();

            SetGridControl(gridControl1, gridView1);

            FormTitle = LanguageManager.T("Form.Warehouse.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;

            // Data is loaded in the constructor, so the grid is filled before the form is first
            // shown.
            LoadData();
        }

        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            Text = LanguageManager.T("Form.Warehouse.ListTitle");
        }

        protected override void LoadData()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var query = context.warehouses
                    .Where(x => x.CompanyId == MainForm.ActiveCompanyId);
                var dataScope = MainForm.ActiveDataScope;

                // Scoping applies only when a data scope exists and lacks full access. Warehouses
                // with no branch stay visible to everyone; the others stay only if their branch is
                // in the allowed list.
                if (dataScope != null && !dataScope.HasFullAccess)
                {
                    // The allowed IDs are copied into a list once, before being used inside the
                    // query.
                    var allowedBranches = dataScope.AllowedBranchIds.ToList();
                    query = query.Where(x => x.BranchId == null || allowedBranches.Contains(x.BranchId.Value));
                }

                var depolar = query
                    .OrderBy(d => d.Code)
                    .ToList();

                // The grid gets a fresh BindingList on every load, so a refresh replaces all rows.
                mainGridControl.DataSource = new BindingList<Warehouse>(depolar);
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            var colID = mainGridView.Columns["ID"];
            if (colID != null)
            {
                colID.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Near;
                colID.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Near;
                colID.Width = 60;
            }

            string[] visibleFields = new[]
            {
                "ID",
                "Code",
                "Name",
                "IsStore",
                "Address",
                "Phone",
                "IsActive"
            };

            // Every column not in visibleFields is hidden, and the listed ones then get
            // consecutive positions in array order. A missing field is skipped without leaving a
            // gap, e.g. without Phone, IsActive takes position 5.
            foreach (DevExpress.XtraGrid.Columns.GridColumn column in mainGridView.Columns)
            {
                column.Visible = visibleFields.Contains(column.FieldName);
            }

            int index = 0;
            foreach (string fieldName in visibleFields)
            {
                var column = mainGridView.Columns[fieldName];
                if (column != null)
                    column.VisibleIndex = index++;
            }
        }

        protected override void OnNewRecord()
        {
            var frm = new WarehouseProcessForm();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                RefreshData();
            }
        }

        protected override void OnEditRecord()
        {
            // Nothing opens when no row is selected; otherwise the dialog receives the selected
            // warehouse's ID.
            var depo = GetSelectedRecord<Warehouse>();
            if (depo == null)
                return;

            var frm = new WarehouseProcessForm(depo.ID);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                RefreshData();
            }
        }

        protected override void OnDeleteRecord()
        {
            var depo = GetSelectedRecord<Warehouse>();

            if (depo == null)
                return;

            // The confirmation text gets the warehouse name in its placeholder, and exceptions
            // inside the delete go to TryExecute together with the localized error text.
            if (BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Form.Warehouse.DeleteConfirm"), depo.Name)))
            {
                TryExecute(() =>
                {
                    using (var context = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // The row is looked up again by ID in a new context. If it no longer
                        // exists, nothing is deleted, no message is shown and the list is not
                        // refreshed.
                        var entity = context.warehouses.Find(depo.ID);
                        if (entity != null)
                        {
                            context.warehouses.Remove(entity);
                            context.SaveChanges();
                            ShowInfo(LanguageManager.T("Form.Warehouse.DeleteSuccess"));
                            RefreshData();
                        }
                    }
                }, LanguageManager.T("Form.Warehouse.DeleteError"));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid fills the form next to the 60-pixel toolbar panel and is read-only, and the
        /// final SetChildIndex calls bring the grid to the front of the control order after the
        /// toolbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();

            // toolbarPanel
            this.toolbarPanel.Size = new System.Drawing.Size(1200, 60);

            // gridControl
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1200, 540);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});

            // gridView
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;

            // WarehouseListForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "WarehouseListForm";
            this.Text = "Depo Listesi";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);

            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}

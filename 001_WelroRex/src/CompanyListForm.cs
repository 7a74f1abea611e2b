/*
 * Lists company records in a read-only grid and connects the base list form's new, edit and delete
 * actions to them. The constructor builds the grid, registers it with the base form, sets the
 * toolbar flags and loads the data at once. New and edit open CompanyProcessForm as a dialog and
 * reload only when it returns OK. Delete asks for confirmation, removes the record by ID in its
 * own context, then reloads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex
{
    /// <summary>
    /// Şirket kartları listesi (BaseListForm'dan türetilmiş). Yeni/Düzenle CompanyProcessForm'u açar.
    /// </summary>
    public class CompanyListForm : BaseListForm
    {
        public CompanyListForm()
        {
            InitializeComponent();
            // Registers the designer grid and view with the base form, ahead of the LoadData call
            // at the end of the constructor.
            SetGridControl(gridControl1, gridView1);

            FormTitle = LanguageManager.T("Menu.CompanyList");
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;

            LoadData();
        }

        protected override void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Sorting is by Code, then Name, so two companies with the same code appear in
                // name order; ToList runs the query before the context is disposed.
                var list = db.companies.OrderBy(c => c.Code).ThenBy(c => c.Name).ToList();
                mainGridControl.DataSource = new BindingList<Company>(list);
            }
        }

        protected override void OnNewRecord()
        {
            var frm = new CompanyProcessForm();
            if (frm.ShowDialog() == DialogResult.OK) RefreshData();
        }

        protected override void OnEditRecord()
        {
            var company = GetSelectedRecord<Company>();
            if (company == null) return;

            var frm = new CompanyProcessForm(company.ID);
            if (frm.ShowDialog() == DialogResult.OK) RefreshData();
        }

        protected override void OnDeleteRecord()
        {
            var company = GetSelectedRecord<Company>();
            if (company == null) return;

            if (!BravatixMessageBox.AskDelete(LanguageManager.T("Common.DeleteConfirmMsg")))
                return;

            TryExecute(() =>
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The record is looked up again by ID in a fresh context; if it no longer
                    // exists, Find returns null and no message or refresh follows.
                    var entity = db.companies.Find(company.ID);
                    if (entity != null)
                    {
                        db.companies.Remove(entity);
                        db.SaveChanges();
                        ShowInfo(LanguageManager.T("Common.RecordDeleted"));
                        RefreshData();
                    }
                }
            }, LanguageManager.T("Common.ErrorDuringOperation"));
        }

        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            Text = LanguageManager.T("Menu.CompanyList");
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
        /// gridControl1 ends at child index 0 with toolbarPanel at 1; WinForms docks from the
        /// highest index down, so the toolbar is placed first and the filling grid takes the
        /// remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            gridControl1 = new DevExpress.XtraGrid.GridControl();
            gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)gridControl1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).BeginInit();
            SuspendLayout();

            gridControl1.Dock = DockStyle.Fill;
            gridControl1.MainView = gridView1;
            gridControl1.Name = "gridControl1";
            gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView1 });

            gridView1.GridControl = gridControl1;
            gridView1.Name = "gridView1";
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsView.ShowGroupPanel = false;

            ClientSize = new Size(1000, 560);
            Controls.Add(gridControl1);
            Name = "CompanyListForm";
            Text = "Şirket Kartları";
            Controls.SetChildIndex(toolbarPanel, 0);
            Controls.SetChildIndex(gridControl1, 0);

            ((System.ComponentModel.ISupportInitialize)gridControl1).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).EndInit();
            ResumeLayout(false);
        }
    }
}

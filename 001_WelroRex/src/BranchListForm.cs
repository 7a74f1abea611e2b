/*
 * Lists the branches of the active company in a read-only grid. It opens BranchProcessForm modally
 * for new and edited rows and reloads the grid only when that dialog returns OK. Deletion asks for
 * confirmation and then removes the row by ID in a fresh context. The constructor registers the
 * designer grid with the base list form, sets the toolbar flags and loads the data immediately.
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
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Aktif şirketin şube listesi (BaseListForm'dan türetilmiş). Yeni/Düzenle BranchProcessForm'u açar.
    /// </summary>
    public class BranchListForm : BaseListForm
    {
        protected override AppPermission? FormModule => AppPermission.Branches;

        public BranchListForm()
        {
            InitializeComponent();
            // This registers the designer grid and view with the base list form. LoadData writes
            // to mainGridControl, and the base form uses the registered grid.
            SetGridControl(gridControl1, gridView1);

            FormTitle = LanguageManager.T("Menu.BranchList");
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
                // With no active company the filter falls back to 0, so only branches with
                // CompanyId 0 are listed.
                var companyId = MainForm.ActiveCompanyId ?? 0;
                var list = db.branches.Where(b => b.CompanyId == companyId).OrderBy(b => b.Code).ThenBy(b => b.Name).ToList();
                // The grid is bound to a detached in-memory list, because the context is disposed
                // when the using block ends.
                mainGridControl.DataSource = new BindingList<Branch>(list);
            }
        }

        protected override void OnNewRecord()
        {
            var frm = new BranchProcessForm();
            // The grid reloads only when the dialog closes with OK; a cancelled dialog leaves the
            // grid untouched.
            if (frm.ShowDialog() == DialogResult.OK) RefreshData();
        }

        protected override void OnEditRecord()
        {
            var branch = GetSelectedRecord<Branch>();
            // Without a selected row the edit request does nothing and shows no message.
            if (branch == null) return;

            var frm = new BranchProcessForm(branch.ID);
            if (frm.ShowDialog() == DialogResult.OK) RefreshData();
        }

        protected override void OnDeleteRecord()
        {
            var branch = GetSelectedRecord<Branch>();
            if (branch == null) return;

            if (!BravatixMessageBox.AskDelete(LanguageManager.T("Common.DeleteConfirmMsg")))
                return;

            TryExecute(() =>
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The selected row is detached from any context, so the entity is fetched
                    // again by ID in this context before Remove. If another user has already
                    // deleted it, nothing happens and no message is shown.
                    var entity = db.branches.Find(branch.ID);
                    if (entity != null)
                    {
                        db.branches.Remove(entity);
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
            Text = LanguageManager.T("Menu.BranchList");
        }

        /// <summary>
        /// Stays null here, so Dispose only passes through to the base form.
        /// </summary>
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
        /// The grid is docked to fill and cannot be edited. Setting gridControl1 to child index 0
        /// last puts it at the front of the z-order. Docking then gives it the space left over
        /// after the toolbar panel.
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
            Name = "BranchListForm";
            Text = "Şube Listesi";
            Controls.SetChildIndex(toolbarPanel, 0);
            Controls.SetChildIndex(gridControl1, 0);

            ((System.ComponentModel.ISupportInitialize)gridControl1).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).EndInit();
            ResumeLayout(false);
        }
    }
}

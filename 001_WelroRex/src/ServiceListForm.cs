/*
 * Shows the active company's services in a read-only grid, with unit names joined in, and lets the
 * user create, edit or deactivate a service or open its movement report. The base list form owns
 * the toolbar and the grid plumbing, and this class supplies the data query, column setup and
 * record actions. After a dialog returns OK, or after a status update, each action calls
 * RefreshData. A right-click focuses the clicked row before the menu opens, so the report acts on
 * that row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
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
    public class ServiceListForm : BaseListForm
    {
        /// <summary>
        /// Built in code rather than by the designer, and holds the single report entry shown on a
        /// right-click over a row.
        /// </summary>
        private readonly ContextMenuStrip _contextMenu;
        private readonly ToolStripMenuItem _menuItemHizmetHareketleri;

        /// <summary>
        /// This form reports the Products permission as its module.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.Products;

        public ServiceListForm()
        {
            InitializeComponent();
            // Hands the designer grid to the base class, and LoadData and ConfigureGridColumns
            // then reach it through mainGridControl and mainGridView.
            SetGridControl(gridControl1, gridView1);

            _contextMenu = new ContextMenuStrip();
            _menuItemHizmetHareketleri = new ToolStripMenuItem(LanguageManager.T("Form.HizmetHareket.ReportTitle"));
            _menuItemHizmetHareketleri.Click += MenuItemHizmetHareketleri_Click;
            _contextMenu.Items.Add(_menuItemHizmetHareketleri);
            // Removing the handler before adding it keeps it attached exactly once.
            gridView1.MouseUp -= GridView1_MouseUp;
            gridView1.MouseUp += GridView1_MouseUp;

            FormTitle = LanguageManager.T("Form.Service.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;
            // Runs after the toolbar flags are set, so the first load happens with the form fully
            // configured.
            LoadData();
        }

        private void GridView1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            var hitInfo = gridView1.CalcHitInfo(e.Location);
            // Clicks on headers or empty space open no menu.
            if (!hitInfo.InRow) return;
            // Focusing the hit row first means the report item acts on the row under the cursor,
            // not on the row that was focused before.
            gridView1.FocusedRowHandle = hitInfo.RowHandle;
            // Control.MousePosition is in screen coordinates, which is what ContextMenuStrip.Show
            // expects here.
            _contextMenu.Show(Control.MousePosition);
        }

        private void MenuItemHizmetHareketleri_Click(object sender, EventArgs e)
        {
            var selected = GetSelectedRecord<ServiceListRow>();
            if (selected == null) { ShowWarning(LanguageManager.T("Form.Service.SelectService")); return; }
            using (var f = new HizmetHareketRaporForm(selected.ID, selected.Name))
            {
                f.StartPosition = FormStartPosition.CenterParent;
                f.ShowDialog(this);
            }
        }

        protected override void LoadData()
        {
            // A new context is used per load, and ToList runs inside the using block, so the grid
            // receives plain rows that need no open context.
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The into/DefaultIfEmpty pair makes a left join, so a service whose UnitId
                // matches no unit still appears, with an empty UnitName. The highest IDs are
                // listed first.
                mainGridControl.DataSource = new BindingList<ServiceListRow>(
                    (from s in db.services
                     where s.CompanyId == MainForm.ActiveCompanyId
                     orderby s.ID descending
                     join u in db.units on s.UnitId equals u.ID into ug
                     from u in ug.DefaultIfEmpty()
                     select new ServiceListRow
                     {
                         ID = s.ID,
                         Code = s.Code,
                         Name = s.Name,
                         UnitName = u != null ? u.Name : string.Empty,
                         Price = s.Price,
                         Status = s.Status
                     }).ToList());
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();
            // Each column is checked before use, so a column the grid did not create is skipped
            // instead of causing a null reference.
            if (mainGridView.Columns["ID"] != null)
            {
                mainGridView.Columns["ID"].Caption = "ID";
                mainGridView.Columns["ID"].Width = 60;
            }
            if (mainGridView.Columns["Code"] != null)
            {
                mainGridView.Columns["Code"].Caption = LanguageManager.T("Entity.Service.Code");
                mainGridView.Columns["Code"].Width = 110;
            }
            if (mainGridView.Columns["Name"] != null)
            {
                mainGridView.Columns["Name"].Caption = LanguageManager.T("Entity.Service.Name");
                mainGridView.Columns["Name"].Width = 260;
            }
            if (mainGridView.Columns["UnitName"] != null)
            {
                mainGridView.Columns["UnitName"].Caption = LanguageManager.T("Entity.Service.Unit");
                mainGridView.Columns["UnitName"].Width = 110;
            }
            if (mainGridView.Columns["Price"] != null)
            {
                mainGridView.Columns["Price"].Caption = LanguageManager.T("Entity.Service.Price");
                mainGridView.Columns["Price"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                // With "n2" a price of 1234.5 displays as 1,234.50 under a culture that uses comma
                // grouping, and a null price shows blank.
                mainGridView.Columns["Price"].DisplayFormat.FormatString = "n2";
                mainGridView.Columns["Price"].Width = 110;
            }
            if (mainGridView.Columns["Status"] != null)
            {
                mainGridView.Columns["Status"].Caption = LanguageManager.T("Common.Status");
                mainGridView.Columns["Status"].Width = 80;
            }
        }

        protected override void ApplyLocalization()
        {
            Text = LanguageManager.T("Form.Service.ListTitle");
        }

        protected override void OnNewRecord()
        {
            // The cast selects the string-typed constructor, and passing null opens the form for a
            // new service.
            var form = new ServiceProcessForm((string)null);
            if (form.ShowDialog(this) == DialogResult.OK) RefreshData();
        }

        protected override void OnEditRecord()
        {
            var selected = GetSelectedRecord<ServiceListRow>();
            if (selected == null) return;

            var form = new ServiceProcessForm(selected.ID);
            if (form.ShowDialog(this) == DialogResult.OK) RefreshData();
        }

        protected override void OnDeleteRecord()
        {
            var selected = GetSelectedRecord<ServiceListRow>();
            if (selected == null) return;

            // Deletion is confirmed with the set-passive wording, because the record is
            // deactivated rather than removed.
            if (!BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Validation.ConfirmSetPassive"), selected.Name))) return;

            TryExecute(() =>
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The record is loaded again with the company filter, so a row deleted in the
                    // meantime, or belonging to another company, leads to the warning below.
                    var service = db.services.FirstOrDefault(x => x.ID == selected.ID && x.CompanyId == MainForm.ActiveCompanyId);
                    if (service == null) { ShowWarning(LanguageManager.T("Validation.RecordNotFound")); return; }
                    // A soft delete: the row stays in the table with Status false.
                    service.Status = false;
                    db.SaveChanges();
                }

                // Reached only after SaveChanges succeeds, because the not-found branch returns
                // before this point. The text passed as the second argument to TryExecute is the
                // set-passive error message.
                ShowInfo(LanguageManager.T("Form.Service.SetPassive"));
                RefreshData();
            }, LanguageManager.T("Form.Service.SetPassiveError"));
        }
        private IContainer components = null;
        /// <summary>
        /// Disposes the designer container when one exists, then lets the base form release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
  {
   this.gridControl1 = new DevExpress.XtraGrid.GridControl();
   this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
   this.toolbarPanel.SuspendLayout(); ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit(); ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit(); this.SuspendLayout();
   // 
   // toolbarPanel
   // 
   this.toolbarPanel.Size = new System.Drawing.Size(1200, 60);
   // 
   // gridControl1
   // 
   this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
   this.gridControl1.Location = new System.Drawing.Point(0, 60);
   this.gridControl1.MainView = this.gridView1;
   this.gridControl1.Name = "gridControl1";
   this.gridControl1.Size = new System.Drawing.Size(1200, 540);
   this.gridControl1.TabIndex = 1;
   this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridView1 });
   // 
   // gridView1
   // 
   this.gridView1.GridControl = this.gridControl1;
   this.gridView1.Name = "gridView1";
   this.gridView1.OptionsBehavior.Editable = false;
   this.gridView1.OptionsView.ShowGroupPanel = false;
   // 
   // ServiceListForm
   // 
   this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
   this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
   this.ClientSize = new System.Drawing.Size(1200, 600);
   this.Controls.Add(this.gridControl1);
   this.Name = "ServiceListForm";
   this.Text = "Hizmet Listesi";
   this.Controls.SetChildIndex(this.toolbarPanel, 0);
   this.Controls.SetChildIndex(this.gridControl1, 0);
   this.toolbarPanel.ResumeLayout(false); ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit(); ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit(); this.ResumeLayout(false);
  }
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        #endregion
        /// <summary>
        /// A flat projection whose property names match the column keys used in
        /// ConfigureGridColumns. Price is nullable, so a service without a price stays blank in the
        /// grid.
        /// </summary>
        private class ServiceListRow
        {
            public int ID { get; set; }
            public string Code { get; set; }
            public string Name { get; set; }
            public string UnitName { get; set; }
            public decimal? Price { get; set; }
            public bool Status { get; set; }
        }
    }
}

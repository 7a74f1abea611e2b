/*
 * Lists the active company's current accounts, together with their balances, from the
 * cariHesapListViews view. New and edit open CariHesapProcessForm as a modal dialog and reload the
 * grid only on OK. Delete removes the firm row by ID after confirmation. A right-click on a grid
 * row focuses that row and opens a context menu. The menu opens a movement report or a statement
 * for the focused firm, and both read the selection through GetSelectedRecord.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Data;
using WelroRex.Data.ViewModels;
using WelroRex.Forms.Base;
using WelroRex.Forms.Reports;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Cari hesap listesi (BaseListForm'dan türetilmiş): vw_CariHesapList görünümünden aktif şirketin carileri ve
    /// bakiyeleri. Yeni/Düzenle CariHesapProcessForm'u açar; sağ tık menüsünde "Cari Hareketleri" ve "Cari Ekstre"
    /// seçenekleri bulunur.
    /// </summary>
    public class CariHesapListForm : BaseListForm
    {
        /// <summary>
        /// The context menu and its two items are created in the constructor. ApplyLocalization
        /// updates their texts when the language changes.
        /// </summary>
        private readonly ContextMenuStrip contextMenuFirm;
        private readonly ToolStripMenuItem menuItemHareketler;
        private readonly ToolStripMenuItem menuItemEkstre;

        protected override AppPermission? FormModule => AppPermission.CurrentAccounts;

        public CariHesapListForm()
        {
            InitializeComponent();

            SetGridControl(gridControl1, gridView1);

            contextMenuFirm = new ContextMenuStrip();
            menuItemHareketler = new ToolStripMenuItem(LanguageManager.T("Form.CariHesap.Movements"));
            menuItemHareketler.Click += MenuItemHareketler_Click;
            menuItemEkstre = new ToolStripMenuItem(LanguageManager.T("Report.CariEkstre.Title"));
            menuItemEkstre.Click += MenuItemEkstre_Click;
            contextMenuFirm.Items.Add(menuItemHareketler);
            contextMenuFirm.Items.Add(menuItemEkstre);

            // Right-clicks are handled on MouseUp so that the clicked row can be focused before
            // the menu opens.
            gridView1.MouseUp += GridView1_MouseUp;

            FormTitle = LanguageManager.T("Form.CariHesap.ListTitle");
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
                // The list holds only rows of the active company, ordered by code.
                var companyId = MainForm.ActiveCompanyId;
                var list = db.cariHesapListViews
                    .Where(f => f.CompanyId == companyId)
                    .OrderBy(f => f.Code)
                    .ToList();
                mainGridControl.DataSource = new BindingList<CariHesapListViewModel>(list);
            }
        }

        /// <summary>
        /// The base configuration runs first, and then each column is overridden by name. ID,
        /// CompanyId and the raw BalanceAmount stay hidden. The formatted BalanceDisplay is shown
        /// right-aligned under the same Balance caption.
        /// </summary>
        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();
            SetColumn("ID", "ID", 60, false);
            SetColumn("CompanyId", "CompanyId", 60, false);
            SetColumn("Code", LanguageManager.T("Entity.CariHesap.Code"), 120);
            SetColumn("Definition", LanguageManager.T("Entity.CariHesap.Definition"), 300);
            SetColumn("ContactPerson", LanguageManager.T("Form.CariHesap.ContactPerson"), 150);
            SetColumn("GSM", LanguageManager.T("Form.CariHesap.GSM"), 120);
            SetColumn("Email", LanguageManager.T("Form.CariHesap.Email"), 180);
            SetColumn("Status", LanguageManager.T("Common.Status"), 60);
            SetColumn("BalanceAmount", LanguageManager.T("Common.Balance"), 120, false);
            SetColumn("BalanceDisplay", LanguageManager.T("Common.Balance"), 140);

            var balanceCol = mainGridView.Columns["BalanceDisplay"];
            if (balanceCol != null)
            {
                balanceCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                balanceCol.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            }
        }

        /// <summary>
        /// A field missing from the view is skipped silently. Setting VisibleIndex to the column
        /// count places each visible column after those already placed, so the call order above
        /// defines the display order.
        /// </summary>
        private void SetColumn(string fieldName, string caption, int width, bool visible = true)
        {
            var col = mainGridView.Columns[fieldName];
            if (col == null) return;
            col.Caption = caption;
            col.Width = width;
            col.Visible = visible;
            if (visible)
                col.VisibleIndex = mainGridView.Columns.Count;
        }

        protected override void OnNewRecord()
        {
            // The using block disposes the dialog after it closes, and passing this makes the list
            // the owner of the modal dialog.
            using (var frm = new CariHesapProcessForm())
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                if (frm.ShowDialog(this) == DialogResult.OK) RefreshData();
            }
        }

        protected override void OnEditRecord()
        {
            var firm = GetSelectedRecord<CariHesapListViewModel>();
            if (firm == null) return;

            using (var frm = new CariHesapProcessForm(firm.ID))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                if (frm.ShowDialog(this) == DialogResult.OK) RefreshData();
            }
        }

        protected override void OnDeleteRecord()
        {
            var firm = GetSelectedRecord<CariHesapListViewModel>();
            if (firm == null) return;

            // The firm's Definition is formatted into the confirmation text.
            if (!BravatixMessageBox.AskDelete(
                string.Format(LanguageManager.T("Common.DeleteConfirmMsg"), firm.Definition)))
                return;

            TryExecute(() =>
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Deletes from the firms table by the view row's ID, fetched again in a new
                    // context, because the bound row is not tracked. If the row is already gone,
                    // no message is shown.
                    var entity = db.firms.Find(firm.ID);
                    if (entity != null)
                    {
                        db.firms.Remove(entity);
                        db.SaveChanges();
                        ShowInfo(LanguageManager.T("Common.RecordDeleted"));
                        RefreshData();
                    }
                }
            }, LanguageManager.T("Common.ErrorDuringOperation"));
        }

        /// <summary>
        /// Re-applies the window title and the context menu captions, which were set once in the
        /// constructor and are not updated by the base call.
        /// </summary>
        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            this.Text = LanguageManager.T("Form.CariHesap.ListTitle");
            menuItemHareketler.Text = LanguageManager.T("Form.CariHesap.Movements");
            menuItemEkstre.Text = LanguageManager.T("Report.CariEkstre.Title");
        }

        /// <summary>
        /// Only a right-click on a data row focuses that row and shows the menu at the screen
        /// cursor position. Clicks on headers or empty space are ignored.
        /// </summary>
        private void GridView1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            var hit = gridView1.CalcHitInfo(e.Location);
            if (!hit.InRow) return;

            gridView1.FocusedRowHandle = hit.RowHandle;
            contextMenuFirm.Show(Control.MousePosition);
        }

        /// <summary>
        /// Opens the movement report for the selected firm as a modal dialog, passing its ID and
        /// Definition. Without a selection it warns instead.
        /// </summary>
        private void MenuItemHareketler_Click(object sender, EventArgs e)
        {
            var firm = GetSelectedRecord<CariHesapListViewModel>();
            if (firm == null)
            {
                ShowWarning(LanguageManager.T("Form.Firm.SelectFirm"));
                return;
            }

            using (var frm = new CariHesapHareketRaporForm(firm.ID, firm.Definition))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Opens the statement report in the same way as the movements item.
        /// </summary>
        private void MenuItemEkstre_Click(object sender, EventArgs e)
        {
            var firm = GetSelectedRecord<CariHesapListViewModel>();
            if (firm == null)
            {
                ShowWarning(LanguageManager.T("Form.Firm.SelectFirm"));
                return;
            }

            using (var frm = new CariEkstreRaporForm(firm.ID, firm.Definition))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Stays null, so Dispose only forwards to the base form.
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
        /// The base toolbar panel is resized to 60 pixels high inside its own suspend and resume
        /// pair. The grid is moved to the front of the z-order last, so its Fill docking takes the
        /// area below the toolbar.
        /// </summary>
        private void InitializeComponent()
        {
            gridControl1 = new DevExpress.XtraGrid.GridControl();
            gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            toolbarPanel.SuspendLayout();

            ((System.ComponentModel.ISupportInitialize)gridControl1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).BeginInit();
            SuspendLayout();

            toolbarPanel.Size = new Size(1200, 60);

            gridControl1.Dock = DockStyle.Fill;
            gridControl1.Location = new Point(0, 60);
            gridControl1.MainView = gridView1;
            gridControl1.Name = "gridControl1";
            gridControl1.Size = new Size(1200, 540);
            gridControl1.TabIndex = 1;
            gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView1 });

            gridView1.GridControl = gridControl1;
            gridView1.Name = "gridView1";
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsView.ShowGroupPanel = false;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1200, 600);
            Controls.Add(gridControl1);
            Name = "CariHesapListForm";
            Text = "Cari Hesap Listesi";
            Controls.SetChildIndex(toolbarPanel, 0);
            Controls.SetChildIndex(gridControl1, 0);

            toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridControl1).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).EndInit();
            ResumeLayout(false);
        }
    }
}

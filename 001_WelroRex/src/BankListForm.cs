/*
 * Shows the active company's banks in a read-only grid, narrowed by the user's branch scope, with
 * new, edit and delete records handled through BankProcessForm and direct database calls. The
 * constructor builds the grid, hands it to the base class through SetGridControl, adds a
 * right-click menu and sets toolbar flags before calling LoadData. LoadData and the delete handler
 * each open and dispose their own SuiteDbContext, and LoadData fully loads the rows into the grid
 * first. The right-click menu opens a movement report for the bank in the row that was clicked.
 */
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex
{
    /// <summary>
    /// Banka listesi formu (BaseListForm'dan türetilmiş)
    /// Kendi GridControl'ünü designer'da tutuyor.
    /// Sağ tık menüsünde "Banka Hareketleri" seçeneği bulunur.
    /// </summary>
    public class BankListForm : BaseListForm
    {
        /// <summary>
        /// Built in the constructor rather than in InitializeComponent, and shown only from
        /// GridView1_MouseUp.
        /// </summary>
        private readonly ContextMenuStrip contextMenuBank;
        private readonly ToolStripMenuItem menuItemHareketler;

        protected override AppPermission? FormModule => AppPermission.Banks;

        public BankListForm()
        {
            // Must run first so gridControl1 and gridView1 exist before SetGridControl and the
            // MouseUp subscription use them.
            InitializeComponent();

            // Base sınıfın gridControl ve gridView değişkenlerine designer'daki nesneleri bağla
            SetGridControl(gridControl1, gridView1);

            // Sağ tık menüsü oluştur
            contextMenuBank = new ContextMenuStrip();
            // The caption is set here and set again in ApplyLocalization, so a language change
            // updates it.
            menuItemHareketler = new ToolStripMenuItem(LanguageManager.T("Form.Bank.BankMovements"));
            menuItemHareketler.Image = SystemIcons.Application.ToBitmap();
            menuItemHareketler.Click += MenuItemHareketler_Click;
            contextMenuBank.Items.Add(menuItemHareketler);

            gridView1.MouseUp += GridView1_MouseUp;

            FormTitle = LanguageManager.T("Form.Bank.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;

            // Runs after all display flags are set, so the first load sees the final
            // configuration.
            LoadData();
        }

        protected override void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var query = db.banks.Where(b => b.CompanyId == MainForm.ActiveCompanyId);

                // Scope filtresi: BranchId ataması olan banka yoksa (null) veya
                //  allowed scope'ın içindeyse listele.
                var scope = MainForm.ActiveDataScope;
                // A null scope or one with full access skips branch filtering. Example: with
                // allowed branches {1, 2}, banks with BranchId 2 or null are listed and a bank
                // with BranchId 3 is hidden.
                if (scope != null && !scope.HasFullAccess)
                {
                    // Copies the allowed ids into a local list so the Contains call below checks
                    // against an in-memory collection.
                    var allowedBranches = scope.AllowedBranchIds.ToList();
                    query = query.Where(x =>
                        x.BranchId == null ||
                        allowedBranches.Contains(x.BranchId.Value));
                }

                var list = query.OrderBy(b => b.BankName).ToList();
                // ToList has already run the query, so the rows stay usable after the context is
                // disposed at the end of the using block.
                mainGridControl.DataSource = new BindingList<Bank>(list);
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            // The lookup returns null if no ID column exists, so the alignment and the 60 px width
            // are applied only when it is present.
            var colId = mainGridView.Columns["ID"];
            if (colId != null)
            {
                colId.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                colId.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                colId.Width = 60;
            }
        }

        protected override void OnNewRecord()
        {
            var frm = new BankProcessForm();
            // The list is refreshed only when the dialog returns OK. Cancelling leaves the grid as
            // it was.
            if (frm.ShowDialog() == DialogResult.OK) RefreshData();
        }

        protected override void OnEditRecord()
        {
            var bank = GetSelectedRecord<Bank>();
            if (bank == null) return;

            var frm = new BankProcessForm(bank.ID);
            if (frm.ShowDialog() == DialogResult.OK) RefreshData();
        }

        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            this.Text = LanguageManager.T("Form.Bank.ListTitle");
            menuItemHareketler.Text = LanguageManager.T("Form.Bank.BankMovements");
        }

        private void GridView1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            var hit = gridView1.CalcHitInfo(e.Location);
            // Clicks on headers or empty space are ignored, so the menu appears only over a data
            // row.
            if (!hit.InRow) return;

            // Focuses the clicked row before the menu opens, so the focused row is the one that
            // was right-clicked.
            gridView1.FocusedRowHandle = hit.RowHandle;
            contextMenuBank.Show(Control.MousePosition);
        }

        private void MenuItemHareketler_Click(object sender, EventArgs e)
        {
            var bank = GetSelectedRecord<Bank>();
            if (bank == null)
            {
                ShowWarning(LanguageManager.T("Validation.SelectBank"));
                return;
            }

            using (var frm = new BankaHareketRaporForm(bank.ID, bank.BankName))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.ShowDialog(this);
            }
        }

        protected override void OnDeleteRecord()
        {
            var bank = GetSelectedRecord<Bank>();
            if (bank == null) return;

            // The bank name fills the confirmation message. If the user declines, nothing is sent
            // to the database.
            if (!BravatixMessageBox.AskDelete(
                string.Format(LanguageManager.T("Common.DeleteConfirmMsg"), bank.BankName)))
                return;

            TryExecute(() =>
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var entity = db.banks.Find(bank.ID);
                    // If the row was already removed elsewhere, Find returns null and the method
                    // ends with no message and no refresh.
                    if (entity != null)
                    {
                        db.banks.Remove(entity);
                        db.SaveChanges();
                        ShowInfo(LanguageManager.T("Common.RecordDeleted"));
                        RefreshData();
                    }
                }
            }, LanguageManager.T("Common.ErrorDuringOperation"));
        }

        // Designer benzeri manuel component init + dispose.
        // gridControl1/gridView1 bu sınıfta yaratılıyor ve mainGridControl/mainGridView'e SetGridControl ile bağlanıyor.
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
        /// The BeginInit/EndInit and Suspend/ResumeLayout pairs hold back grid initialisation and
        /// layout until every property is set.
        /// </summary>
        private void InitializeComponent()
        {
            gridControl1 = new DevExpress.XtraGrid.GridControl();
            gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            toolbarPanel.SuspendLayout();

            ((System.ComponentModel.ISupportInitialize)gridControl1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).BeginInit();
            SuspendLayout();

            // ---------- toolbarPanel (60 px) ----------
            toolbarPanel.Size = new Size(1200, 60);
            btnNew.Appearance.Font = new Font("Tahoma", 9F);
            btnNew.Appearance.Options.UseFont = true;
            btnEdit.Appearance.Font = new Font("Tahoma", 9F);
            btnEdit.Appearance.Options.UseFont = true;
            btnDelete.Appearance.Font = new Font("Tahoma", 9F);
            btnDelete.Appearance.Options.UseFont = true;
            btnRefresh.Appearance.Font = new Font("Tahoma", 9F);
            btnRefresh.Appearance.Options.UseFont = true;
            btnPrint.Appearance.Font = new Font("Tahoma", 9F);
            btnPrint.Appearance.Options.UseFont = true;

            // ---------- gridControl1: toolbar'ın altına yerleştir ----------
            gridControl1.Dock = DockStyle.Fill;
            gridControl1.Location = new Point(0, 60);
            gridControl1.MainView = gridView1;
            gridControl1.Name = "gridControl1";
            gridControl1.Size = new Size(1200, 540);
            gridControl1.TabIndex = 1;
            gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView1 });

            // ---------- gridView1 ----------
            gridView1.GridControl = gridControl1;
            gridView1.Name = "gridView1";
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsView.ShowGroupPanel = false;

            // ---------- BankListForm ----------
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1200, 600);
            Controls.Add(gridControl1);
            Name = "BankListForm";
            Text = "Banka Listesi";
            // Z-order: gridControl1 en önde, toolbar'dan kalan alanı doldurur
            Controls.SetChildIndex(toolbarPanel, 0);
            Controls.SetChildIndex(gridControl1, 0);

            toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridControl1).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).EndInit();
            ResumeLayout(false);
        }
    }
}

/*
 * Lists the active company's cash boxes in a DevExpress grid, hiding boxes from branches outside
 * the user's data scope, and shows each box's current balance as its opening balance plus net
 * movements. The constructor builds a right-click menu whose items open a movement report or a
 * collection or payment dialog for the row under the cursor. The base list form's new, edit and
 * delete actions are overridden to use KasaProcessForm and the database context. Dialogs that
 * return OK, and successful deletes, call RefreshData so that balances are recomputed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;
using System.Diagnostics;

namespace WelroRex
{
    /// <summary>
    /// Kasa listeleme ekranı
    /// </summary>
    public class KasaListForm : BaseListForm
    {
        protected override AppPermission? FormModule => AppPermission.Cash;
        private readonly ContextMenuStrip contextMenuKasa;
        private readonly ToolStripMenuItem menuItemHareketler;
        private readonly ToolStripMenuItem menuItemTahsilat;
        private readonly ToolStripMenuItem menuItemOdeme;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        public KasaListForm()
        {
            InitializeComponent();

            SetGridControl(gridControl1, gridView1);

            // The menu is built in code rather than in InitializeComponent, and its texts are set
            // again in ApplyLocalization so they follow a language change.
            contextMenuKasa = new ContextMenuStrip();
            menuItemHareketler = new ToolStripMenuItem(LanguageManager.T("Form.Kasa.CashMovements"));
            menuItemTahsilat = new ToolStripMenuItem(LanguageManager.T("Form.Kasa.MakeCollection"));
            menuItemOdeme = new ToolStripMenuItem(LanguageManager.T("Form.Kasa.MakePayment"));

            menuItemHareketler.Image = SystemIcons.Application.ToBitmap();
            menuItemTahsilat.Image = SystemIcons.Information.ToBitmap();
            menuItemOdeme.Image = SystemIcons.Warning.ToBitmap();

            menuItemHareketler.Click += MenuItemHareketler_Click;
            menuItemTahsilat.Click += MenuItemTahsilat_Click;
            menuItemOdeme.Click += MenuItemOdeme_Click;

            contextMenuKasa.Items.Add(menuItemHareketler);
            contextMenuKasa.Items.Add(new ToolStripSeparator());
            contextMenuKasa.Items.Add(menuItemTahsilat);
            contextMenuKasa.Items.Add(menuItemOdeme);

            gridView1.MouseUp += GridView1_MouseUp;

            // Başlangıç ayarları
            FormTitle = LanguageManager.T("Form.Kasa.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;

            // Loads data while the form is constructed, so the grid is filled before the form is
            // first shown.
            LoadData();
        }

        protected override void ApplyLocalization()
        {
            // Runs the base localization first, then replaces the title and menu texts using the
            // same keys as the constructor.
            base.ApplyLocalization();
            Text = LanguageManager.T("Form.Kasa.ListTitle");
            menuItemHareketler.Text = LanguageManager.T("Form.Kasa.CashMovements");
            menuItemTahsilat.Text = LanguageManager.T("Form.Kasa.MakeCollection");
            menuItemOdeme.Text = LanguageManager.T("Form.Kasa.MakePayment");
        }

        /// <summary>
        /// Opens the menu only on a right-click over a data row; clicks on headers, the filter row
        /// area or empty space show nothing.
        /// </summary>
        private void GridView1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            var hitInfo = gridView1.CalcHitInfo(e.Location);
            if (!hitInfo.InRow) return;

            // Focusing the clicked row first makes GetSelectedRecord in the menu handlers return
            // the row under the cursor, not the row that was focused before.
            gridView1.FocusedRowHandle = hitInfo.RowHandle;
            // Control.MousePosition is in screen coordinates, which this Show overload expects.
            contextMenuKasa.Show(Control.MousePosition);
        }

        private void MenuItemTahsilat_Click(object sender, EventArgs e)
        {
            // Type 1 is the type that LoadData adds to the balance; any other value is subtracted.
            OpenMovementProcess(1);
        }

        private void MenuItemHareketler_Click(object sender, EventArgs e)
        {
            var kasa = GetSelectedRecord<CashBox>();
            if (kasa == null)
            {
                ShowWarning(LanguageManager.T("Validation.SelectKasa"));
                return;
            }

            // The report only views movements, so the grid is not refreshed after it closes.
            using (var kasaHareketRaporlari = new KasaHareketRaporForm(kasa.ID, kasa.KasaName))
            {
                kasaHareketRaporlari.StartPosition = FormStartPosition.CenterParent;
                kasaHareketRaporlari.ShowDialog(this);
            }
        }

        private void MenuItemOdeme_Click(object sender, EventArgs e)
        {
            OpenMovementProcess(2);
        }

        /// <summary>
        /// Passes movementType unchanged to KasaTahsilatOdemeForm and refreshes only when the
        /// dialog returns OK; the trace logs 1 as Tahsilat and any other value as Odeme.
        /// </summary>
        private void OpenMovementProcess(int movementType)
        {
            var kasa = GetSelectedRecord<CashBox>();
            if (kasa == null)
            {
                ShowWarning(LanguageManager.T("Validation.SelectKasa"));
                return;
            }

            using (var form = new KasaTahsilatOdemeForm(kasa.ID, kasa.KasaName, movementType))
            {
                form.StartPosition = FormStartPosition.CenterParent;
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    Trace.WriteLine($"[KasaList] Kasa hareketi işlendi. KasaId={kasa.ID}, Tip={(movementType == 1 ? "Tahsilat" : "Odeme")}, Kullanici={Environment.UserName}");
                    RefreshData();
                }
            }
        }

        protected override void LoadData()
        {
            // Makes sure the schema exists before the cash box tables are queried.
            KasaProcessForm.EnsureSchemaForActiveConnection();

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var query = context.cashBoxes
                    .Where(x => x.CompanyId == MainForm.ActiveCompanyId);
                var dataScope = MainForm.ActiveDataScope;

                // A null scope or full access applies no branch filter; otherwise boxes with no
                // branch stay visible alongside those in allowed branches.
                if (dataScope != null && !dataScope.HasFullAccess)
                {
                    // The allowed ids are copied to a local list first so that the Contains call
                    // in the query runs against a plain in-memory list.
                    var allowedBranches = dataScope.AllowedBranchIds.ToList();
                    query = query.Where(x => x.BranchId == null || allowedBranches.Contains(x.BranchId.Value));
                }

                var kasalar = query
                    .OrderBy(k => k.KasaName)
                    .ToList();

                // Sums movements per box, counting type 1 as plus and every other type as minus;
                // for example, 50 of type 1 and 30 of type 2 give a net of 20.
                var kasaHareketTotals = context.cashBoxMovements
                    .GroupBy(x => x.KasaId)
                    .Select(g => new
                    {
                        KasaId = g.Key,
                        Total = g.Sum(x => x.MovementType == 1 ? x.Amount : -x.Amount)
                    })
                    .ToDictionary(x => x.KasaId, x => x.Total);

                foreach (var kasa in kasalar)
                {
                    // Boxes with no movements get a net of 0; an opening balance of 100 with a net
                    // of 20 gives a balance of 120, shown as "120.00" in en-US.
                    var netHareket = kasaHareketTotals.ContainsKey(kasa.ID) ? kasaHareketTotals[kasa.ID] : 0m;
                    kasa.CurrentBalance = kasa.OpeningBalance + netHareket;
                    kasa.CurrentBalanceDisplay = kasa.CurrentBalance.ToString("N2");
                }

                // The list is bound through mainGridControl, not through the designer field
                // gridControl1.
                mainGridControl.DataSource = new BindingList<CashBox>(kasalar);
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            // ID kolonu - Sola dayalı ve 60 genişlik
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
                "KasaCode",
                "KasaName",
                "Currency",
                "OpeningBalance",
                "CurrentBalanceDisplay",
                "Status"
            };

            // Hides every column not named in visibleFields, including any other bound property of
            // CashBox.
            foreach (DevExpress.XtraGrid.Columns.GridColumn column in mainGridView.Columns)
            {
                column.Visible = visibleFields.Contains(column.FieldName);
            }

            // Visible order follows the array; a field with no column is skipped, and because
            // index only grows on a match, no gap is left.
            int index = 0;
            foreach (string fieldName in visibleFields)
            {
                var column = mainGridView.Columns[fieldName];
                if (column != null)
                    column.VisibleIndex = index++;
            }

            // Hesaplanan alanlar için sağa dayalı format
            var colBalance = mainGridView.Columns["CurrentBalanceDisplay"];
            if (colBalance != null)
            {
                // The balance column is bound to the preformatted string, so it gets the balance
                // caption and right alignment to read like a number.
                colBalance.Caption = LanguageManager.T("Entity.Kasa.CurrentBalance");
                colBalance.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
                colBalance.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
                colBalance.Width = 120;
            }
        }

        /// <summary>
        /// Opens KasaProcessForm without an ID to add a box and reloads only on OK.
        /// </summary>
        protected override void OnNewRecord()
        {
            var frm = new KasaProcessForm();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                RefreshData();
            }
        }

        protected override void OnEditRecord()
        {
            var kasa = GetSelectedRecord<CashBox>();
            if (kasa == null)
                return;

            // Passes the selected box's ID so that the process form edits that record.
            var frm = new KasaProcessForm(kasa.ID);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                RefreshData();
            }
        }

        protected override void OnDeleteRecord()
        {
            var kasa = GetSelectedRecord<CashBox>();

            if (kasa == null)
                return;

            // Asks for confirmation, with the box name inserted into the localized message.
            if (BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Form.Kasa.DeleteConfirm"), kasa.KasaName)))
            {
                TryExecute(() =>
                {
                    using (var context = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // Re-reads the box by ID in a fresh context; if the row is already gone,
                        // nothing is removed and no message is shown.
                        var entity = context.cashBoxes.Find(kasa.ID);
                        if (entity != null)
                        {
                            context.cashBoxes.Remove(entity);
                            context.SaveChanges();
                            ShowInfo(LanguageManager.T("Form.Kasa.DeleteSuccess"));
                            RefreshData();
                        }
                    }
                }, LanguageManager.T("Form.Kasa.DeleteError"));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only when called from Dispose, then lets the base
            // form release its own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the grid, the toolbar button fonts and the form size. The two SetChildIndex
        /// calls leave the grid at index 0 and the toolbar at 1. WinForms docks children from the
        /// highest index down, so the toolbar is placed before the filling grid takes the remaining
        /// space.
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

            this.btnNew.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnNew.Appearance.Options.UseFont = true;
            this.btnEdit.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnEdit.Appearance.Options.UseFont = true;
            this.btnDelete.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnDelete.Appearance.Options.UseFont = true;
            this.btnRefresh.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnRefresh.Appearance.Options.UseFont = true;
            this.btnPrint.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnPrint.Appearance.Options.UseFont = true;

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

            // KasaListForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "KasaListForm";
            this.Text = "Kasa Listesi";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);

            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}

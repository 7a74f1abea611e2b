/*
 * Lists consignment receipts in a read-only DevExpress grid and starts the receipt, delivery,
 * delete and cancel actions on them. LoadData queries vw_ConsignmentReceiptList through a
 * SuiteDbContext kept in _listContext and binds it as a server-mode source, limited to open
 * statuses unless _showAll is set. ConfigureGridColumns sets captions, date formats, localized
 * status text and status colors on that grid. Every row action reads the focused row through
 * GetSelectedId, and each dialog or service call that succeeds ends with LoadData, so the grid is
 * rebuilt from the saved state. The context stays open while it is bound and is released on reload
 * or when the form closes.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Business.Services;
using WelroRex.Data.ViewModels;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;
using System;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex.Forms
{
    /// <summary>
    /// Builds on the base list form, which supplies the toolbar, mainGridControl, the cgi item
    /// collection and the New/Edit/Delete hooks overridden below.
    /// </summary>
    public class EmanetListForm : WelroRex.Forms.Base.BaseListForm
    {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        protected override AppPermission? FormModule => AppPermission.Emanet;

        /// <summary>
        /// Kept as a field because the server-mode source bound in LoadData keeps reading through
        /// this context while the grid is in use. It is replaced on every reload and disposed in
        /// FormClosing.
        /// </summary>
        private Data.SuiteDbContext _listContext;
        /// <summary>
        /// False by default, which limits the list to Waiting and PartialDelivery receipts. The
        /// toggle button flips it.
        /// </summary>
        private bool _showAll;
        private DevExpress.XtraEditors.SimpleButton _btnShowAll;
        private ToolStripMenuItem _menuYeniTeslimFisi;
        private ToolStripMenuItem _menuIptal;

        public EmanetListForm()
        {
            InitializeComponent();

            // BaseListForm'a bu formun GridControl + GridView'ı veriliyor
            SetGridControl(gridControl1, gridView1);

            // Form başlığı
            FormTitle = LanguageManager.T("Form.Consignment.ListTitle");

            // AutoFilterRow
            ShowAutoFilterRow = true;

            // Toolbar butonları ayarla
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = false; // Yeni İşlem dropdown ile değiştirildi
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;

            // Yeni İşlem dropdown butonu
            AddYeniIslemButton();

            // Açık/Kapalı toggle
            AddAcikKapalıToggle();

            // Context menu
            InitContextMenuItems();
        }

        /// <summary>
        /// Clicking this button opens a two-item menu. The receipt item calls OpenKabulForm(0) and
        /// the delivery item calls OpenTeslimForm(0, 0), so both pass zero ids, the same value
        /// OnNewRecord passes.
        /// </summary>
        private void AddYeniIslemButton()
        {
            // Dropdown menu
            var menu = new ContextMenuStrip { Font = new System.Drawing.Font("Tahoma", 9.5f) };

            var menuKabul = new ToolStripMenuItem("  " + LanguageManager.T("Form.Consignment.NewReceipt"));
            menuKabul.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
            menuKabul.ForeColor = System.Drawing.Color.FromArgb(46, 125, 50);
            var svgKabul = Helpers.MenuIcons.GetColored("FilePlus", "#2E7D32");
            // The icon is optional. When GetColored returns null, the item shows text only.
            if (svgKabul != null) menuKabul.Image = new DevExpress.Utils.Svg.SvgBitmap(svgKabul).Render(new System.Drawing.Size(18, 18), null);
            menuKabul.Click += (s, e) => OpenKabulForm(0);

            var menuTeslim = new ToolStripMenuItem("  " + LanguageManager.T("Form.Consignment.NewDelivery"));
            menuTeslim.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
            menuTeslim.ForeColor = System.Drawing.Color.FromArgb(21, 101, 192);
            var svgTeslim = Helpers.MenuIcons.GetColored("FileCheck", "#1565C0");
            if (svgTeslim != null) menuTeslim.Image = new DevExpress.Utils.Svg.SvgBitmap(svgTeslim).Render(new System.Drawing.Size(18, 18), null);
            menuTeslim.Click += (s, e) => OpenTeslimForm(0, 0);

            menu.Items.Add(menuKabul);
            menu.Items.Add(menuTeslim);

            // Yeni İşlem button (toolbar'da başta)
            var btn = new DevExpress.XtraEditors.SimpleButton();
            btn.Text = "+ " + LanguageManager.T("Form.Consignment.NewOperation") + "  ▼";
            btn.Name = "btnYeniIslem";
            btn.Size = new System.Drawing.Size(150, 34);
            btn.Appearance.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
            btn.Appearance.Options.UseFont = true;
            btn.Appearance.BackColor = System.Drawing.Color.FromArgb(41, 128, 185);
            btn.Appearance.ForeColor = System.Drawing.Color.White;
            btn.Click += (s, e) =>
            {
                // Opens the menu just under the button by offsetting it by the button's height.
                menu.Show(btn, new System.Drawing.Point(0, btn.Height));
            };

            // Added before the show-all toggle, so it comes first in PriorityToolbarControls. It
            // stands in for the standard new button, which is switched off.
            PriorityToolbarControls.Add(btn);
        }

        private void AddAcikKapalıToggle()
        {
            _btnShowAll = new DevExpress.XtraEditors.SimpleButton();
            _btnShowAll.Text = LanguageManager.T("Form.Consignment.ShowAll");
            _btnShowAll.Name = "btnShowAll";
            _btnShowAll.Size = new System.Drawing.Size(130, 34);
            _btnShowAll.Appearance.Font = new System.Drawing.Font("Tahoma", 9f);
            _btnShowAll.Appearance.Options.UseFont = true;
            _btnShowAll.Click += (s, e) =>
            {
                // Example: starting from false, one click sets _showAll to true, relabels the
                // button to offer ShowOpen and reloads without the status filter. A second click
                // brings back the open-only list and the ShowAll label.
                _showAll = !_showAll;
                _btnShowAll.Text = _showAll ? LanguageManager.T("Form.Consignment.ShowOpen") : LanguageManager.T("Form.Consignment.ShowAll");
                LoadData();
            };
            PriorityToolbarControls.Add(_btnShowAll);
        }

        /// <summary>
        /// Appends a separator and two receipt actions to cgi's items. Both read the focused row
        /// when they are clicked, not when the menu is built.
        /// </summary>
        private void InitContextMenuItems()
        {
            _menuYeniTeslimFisi = new ToolStripMenuItem(LanguageManager.T("Form.Consignment.CreateDelivery"));
            _menuYeniTeslimFisi.Click += (s, e) =>
            {
                var id = GetSelectedId();
                // Opens the delivery form with a zero delivery id and the focused receipt as
                // kabulFisId. Nothing happens when no data row is focused.
                if (id > 0) OpenTeslimForm(0, id);
            };

            _menuIptal = new ToolStripMenuItem(LanguageManager.T("Form.Consignment.Cancel"));
            _menuIptal.ForeColor = System.Drawing.Color.Red;
            _menuIptal.Click += (s, e) => IptalSeciliFis();

            cgi.Items.Add(new ToolStripSeparator());
            cgi.Items.Add(_menuYeniTeslimFisi);
            cgi.Items.Add(_menuIptal);
        }

        protected override void LoadData()
        {
            try
            {
                ShowLoading("Emanet fişleri yükleniyor...");

                // The previous context is disposed first because the source bound to it is
                // replaced a few lines below.
                _listContext?.Dispose();
                _listContext = new Data.SuiteDbContext(MainForm.ConnectionString);

                var sql = "SELECT * FROM vw_ConsignmentReceiptList";
                // Wrapped with AsQueryable because LinqServerModeSource takes a QueryableSource.
                // The status filter is added on top of it.
                var query = _listContext.Database.SqlQuery<ConsignmentReceiptListViewModel>(sql).AsQueryable();
                
                if (!_showAll)
                {
                    // Open means Waiting or PartialDelivery, so Completed and Cancelled rows are
                    // hidden. Statuses are compared as ints.
                    int[] openStatuses = new[] { (int)Core.Entities.ConsignmentStatus.Waiting, (int)Core.Entities.ConsignmentStatus.PartialDelivery };
                    query = query.Where(x => openStatuses.Contains((int)x.Status));
                }

                // KeyExpression "ID" names the same key property that GetSelectedId later reads
                // from the focused view model.
                var ds = new DevExpress.Data.Linq.LinqServerModeSource
                {
                    KeyExpression = "ID",
                    QueryableSource = query
                };
                mainGridControl.DataSource = ds;

                HideLoading();
            }
            catch (Exception ex)
            {
                // HideLoading runs on both the success and the error path, so a failed query does
                // not leave the loading indicator showing.
                HideLoading();
                BravatixMessageBox.ShowError(
                    "Emanet fişleri yüklenirken hata oluştu:\n" + ex.Message);
            }
        }

        protected override void ConfigureGridColumns()
        {
            var view = mainGridControl.MainView as DevExpress.XtraGrid.Views.Grid.GridView;
            if (view == null) return;

            view.CustomColumnDisplayText += (s, e) =>
            {
                // Only Status cells holding a ConsignmentStatus get new text. Other cells keep the
                // grid's default text, and any enum value not listed falls back to its name.
                if (e.Column.FieldName == "Status" && e.Value is Core.Entities.ConsignmentStatus status)
                {
                    switch (status)
                    {
                        case Core.Entities.ConsignmentStatus.Waiting:
                            e.DisplayText = LanguageManager.T("Form.Consignment.StatusWaiting");
                            break;
                        case Core.Entities.ConsignmentStatus.PartialDelivery:
                            e.DisplayText = LanguageManager.T("Form.Consignment.StatusPartial");
                            break;
                        case Core.Entities.ConsignmentStatus.Completed:
                            e.DisplayText = LanguageManager.T("Form.Consignment.StatusCompleted");
                            break;
                        case Core.Entities.ConsignmentStatus.Cancelled:
                            e.DisplayText = LanguageManager.T("Form.Consignment.StatusCancelled");
                            break;
                        default:
                            e.DisplayText = status.ToString();
                            break;
                    }
                }
            };

            // ── Kolonları yerleştir ──
            var colID = view.Columns["ID"];
            // ID stays in the data source as the key but is hidden from users.
            if (colID != null) colID.Visible = false;

            // Places one column by setting its caption, position and width. Fields the view does
            // not have are skipped without error.
            void dzg(string field, string caption, int idx, int width)
            {
                var col = view.Columns[field];
                if (col == null) return;
                col.Caption = caption;
                col.VisibleIndex = idx;
                col.Width = width;
            }

            dzg("SlipNo",               "Fiş No",      0, 130);
            dzg("ReceiptDate",          "Kabul Tarihi", 1, 100);
            dzg("DueDate",              "Son Teslim",   2, 100);
            dzg("FirmName",             "Firma",        3, 240);
            dzg("Status",               "Durum",        4, 110);
            dzg("LineCount",            "Ürün Sayısı",  5,  80);
            dzg("TotalReceivedQty",     "Kabul",        6,  80);
            dzg("TotalDeliveredQty",    "Teslim",       7,  80);
            dzg("TotalRemainingQty",    "Kalan",        8,  80);
            dzg("CreatedBy",            "Oluşturan",    9, 120);

            // Both date columns show only the date part, in day.month.year order.
            foreach (var dtCol in new[] { "ReceiptDate", "DueDate" })
            {
                var col = view.Columns[dtCol];
                if (col != null)
                {
                    col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    col.DisplayFormat.FormatString = "dd.MM.yyyy";
                }
            }

            // ── Durum renkleri ──
            view.RowCellStyle += (s, e) =>
            {
                // Only the Status cell is styled, not the whole row.
                if (e.Column.FieldName != "Status")
                    return;

                // Cells whose row is not a ConsignmentReceiptListViewModel are left unstyled.
                var vm = view.GetRow(e.RowHandle) as ConsignmentReceiptListViewModel;
                if (vm == null)
                    return;

                switch (vm.Status)
                {
                    case Core.Entities.ConsignmentStatus.Waiting:
                        e.Appearance.ForeColor = System.Drawing.Color.FromArgb(21, 101, 192);
                        break;
                    case Core.Entities.ConsignmentStatus.PartialDelivery:
                        e.Appearance.ForeColor = System.Drawing.Color.FromArgb(230, 81, 0);
                        break;
                    case Core.Entities.ConsignmentStatus.Completed:
                        e.Appearance.ForeColor = System.Drawing.Color.FromArgb(46, 125, 50);
                        break;
                    case Core.Entities.ConsignmentStatus.Cancelled:
                        e.Appearance.ForeColor = System.Drawing.Color.Gray;
                        break;
                }

                // Gecikme kontrolü
                if (vm.Status == Core.Entities.ConsignmentStatus.Waiting ||
                    vm.Status == Core.Entities.ConsignmentStatus.PartialDelivery)
                {
                    // Overdue open receipts get a light red background on top of their status text
                    // color. Example: a Waiting receipt due yesterday shows blue text on pink. A
                    // receipt due today is not flagged, because the test is strictly earlier than
                    // today.
                    if (vm.DueDate.HasValue && vm.DueDate.Value < DateTime.Today)
                    {
                        e.Appearance.BackColor = System.Drawing.Color.FromArgb(255, 235, 238);
                    }
                }
            };
        }

        /// <summary>
        /// Opens the receipt form with id 0, just as the dropdown's receipt item does.
        /// </summary>
        protected override void OnNewRecord()
        {
            OpenKabulForm(0);
        }

        /// <summary>
        /// Editing always opens the receipt form for the focused row. An id of 0 means no usable
        /// row is focused, and the call does nothing.
        /// </summary>
        protected override void OnEditRecord()
        {
            var id = GetSelectedId();
            if (id <= 0) return;
            OpenKabulForm(id);
        }

        protected override void OnDeleteRecord()
        {
            var id = GetSelectedId();
            if (id <= 0) return;

            // Asks for confirmation before calling the service. Declining leaves both the data and
            // the grid unchanged.
            if (!BravatixMessageBox.AskDelete(LanguageManager.T("Form.Consignment.DeleteConfirm"), null))
                return;

            // Each delete creates a fresh EmanetService on the main connection string, separate
            // from _listContext.
            var svc = new EmanetService(MainForm.ConnectionString);
            var result = svc.DeleteReceipt(id);
            if (result.Success)
            {
                BravatixMessageBox.ShowInfo(LanguageManager.T("Form.Consignment.Deleted"), LanguageManager.T("MsgTitle.Info"));
                LoadData();
            }
            else
            {
                // Service errors are shown one per line, and the list is not reloaded.
                BravatixMessageBox.ShowError(string.Join("\n", result.Errors), null);
            }
        }

        private void OpenKabulForm(int id)
        {
            // The dialog is disposed once it closes. Only an OK result triggers a reload.
            using (var f = new EmanetKabulProcessForm(id))
            {
                if (f.ShowDialog() == DialogResult.OK)
                    LoadData();
            }
        }

        private void OpenTeslimForm(int teslimFisId, int kabulFisId)
        {
            using (var f = new EmanetTeslimProcessForm(teslimFisId, kabulFisId))
            {
                if (f.ShowDialog() == DialogResult.OK)
                    LoadData();
            }
        }

        /// <summary>
        /// Cancels the focused receipt after a yes/no question and passes MainForm.ActiveUserLogin
        /// to CancelReceipt. On success it shows a notice and reloads; on failure it shows the
        /// joined errors.
        /// </summary>
        private void IptalSeciliFis()
        {
            var id = GetSelectedId();
            if (id <= 0) return;

            if (!BravatixMessageBox.AskQuestion(LanguageManager.T("Form.Consignment.CancelConfirm"), LanguageManager.T("Form.Consignment.CancelTitle"))) return;

            var svc = new EmanetService(MainForm.ConnectionString);
            var result = svc.CancelReceipt(id, MainForm.ActiveUserLogin);
            if (result.Success)
            {
                BravatixMessageBox.ShowInfo(LanguageManager.T("Form.Consignment.Cancelled"), LanguageManager.T("MsgTitle.Info"));
                LoadData();
            }
            else
            {
                BravatixMessageBox.ShowError(string.Join("\n", result.Errors), null);
            }
        }

        /// <summary>
        /// Returns 0 in three cases: there is no grid view, the focused handle is negative (a
        /// non-data row such as a group or filter row), or the focused row is not a view model.
        /// Callers treat any value of 0 or less as no selection.
        /// </summary>
        private int GetSelectedId()
        {
            var view = mainGridControl.MainView as DevExpress.XtraGrid.Views.Grid.GridView;
            if (view == null || view.FocusedRowHandle < 0) return 0;
            var vm = view.GetFocusedRow() as ConsignmentReceiptListViewModel;
            return vm?.ID ?? 0;
        }

        /// <summary>
        /// Releases the context the server-mode source was reading through and clears the field.
        /// </summary>
        private void EmanetListForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            _listContext?.Dispose();
            _listContext = null;
        }

        /// <summary>
        /// Disposes the designer components. _listContext is released in FormClosing instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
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
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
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
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsBehavior.ReadOnly = true;
            this.gridView1.OptionsFind.AlwaysVisible = true;
            this.gridView1.OptionsView.ShowAutoFilterRow = true;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            // 
            // EmanetListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 600);
            this.Controls.Add(this.gridControl1);
            this.Icon = WelroRex.Properties.Resources.AppIcon;
            this.Name = "EmanetListForm";
            this.Text = "Emanet Kabul Fişleri";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EmanetListForm_FormClosing);
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}

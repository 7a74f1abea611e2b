/*
 * Shows firms in a server-mode grid, optionally including passive ones, and launches the add,
 * edit, delete, price-offer, offer-PDF and offer-history actions for the selected firm. LoadData
 * builds an Entity Framework query on a context the form keeps, and the grid pages through that
 * query on demand. That context stays open until the next reload replaces it. Each change (delete)
 * uses its own short-lived context and then calls RefreshData. Several actions read the selected
 * row through GetSelectedRecord<Firm> and warn when nothing is selected.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Properties;
using WelroRex.Security;
using System;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex
{
    public class FirmListForm : BaseListForm
    {
        protected override AppPermission? FormModule => AppPermission.Firms;

        /// <summary>
        /// Kept as a field rather than in a using block, because the server-mode source built in
        /// LoadData queries through this context after LoadData returns.
        /// </summary>
        private SuiteDbContext _listContext;
        /// <summary>
        /// False by default, so the list first shows only firms whose Status is true.
        /// </summary>
        private bool _showPassive;
        private SimpleButton _btnShowPassive;
        private System.ComponentModel.IContainer components;
        private SimpleButton btnOfferSend;
        private SimpleButton btnPriceOffer;
        private SimpleButton btnOfferHistory;
        private GridControl gridControlList;
        private GridView gridView1;

        public FirmListForm()
        {
            InitializeComponent();

            SetGridControl(gridControlList, gridView1);
            FormTitle = LanguageManager.T("Form.Firm.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = false;

            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;

            // Pasif Dahil / Sadece Aktif toggle butonu
            _btnShowPassive = new DevExpress.XtraEditors.SimpleButton();
            _btnShowPassive.Text = "Pasif Dahil";
            _btnShowPassive.Name = "btnShowPassive";
            _btnShowPassive.Size = new System.Drawing.Size(105, 34);
            _btnShowPassive.Location = new System.Drawing.Point(335, 13);
            _btnShowPassive.Appearance.Font = new System.Drawing.Font("Tahoma", 9f, System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, (byte)0);
            _btnShowPassive.Appearance.Options.UseFont = true;
            // Each click flips the filter, relabels the button to describe the next click's
            // effect, and reloads the grid with a new query.
            _btnShowPassive.Click += (s, e) =>
            {
                _showPassive = !_showPassive;
                _btnShowPassive.Text = _showPassive ? "Sadece Aktif" : "Pasif Dahil";
                LoadData();
            };
            toolbarPanel.Controls.Add(_btnShowPassive);
        }

        /// <summary>
        /// Disposes the previous context before creating a new one, so repeated reloads (toggle,
        /// refresh) keep only one list context alive.
        /// </summary>
        protected override void LoadData()
        {
            _listContext?.Dispose();
            _listContext = new SuiteDbContext(MainForm.ConnectionString);
            var query = _listContext.firms.AsQueryable();
            if (!_showPassive)
                query = query.Where(f => f.Status);

            // Rows are identified by the ID column, and sorting, filtering and paging are
            // translated into queries against the database instead of loading every firm into
            // memory.
            var source = new DevExpress.Data.Linq.LinqServerModeSource
            {
                KeyExpression = "ID",
                QueryableSource = query
            };
            mainGridControl.DataSource = source;
        }

        /// <summary>
        /// Nulls the field after disposing so that a later Dispose through the null-conditional
        /// call has nothing left to act on.
        /// </summary>
        private void FirmListForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            _listContext?.Dispose();
            _listContext = null;
        }

        protected override void ConfigureGridColumns()
        {
            // The base call runs first so the columns exist before the ID column is adjusted. The
            // null check covers a grid without an ID column.
            base.ConfigureGridColumns();

            // ID kolonunu ortala
            var idCol = mainGridView.Columns["ID"];
            if (idCol != null)
            {
                idCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                idCol.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                idCol.Width = 60;
            }
        }
        private void btnPriceOffer_Click(object sender, EventArgs e)
        {
            var selectedFirm = GetSelectedRecord<Firm>();
            if (selectedFirm == null)
            {
                ShowWarning(LanguageManager.T("Form.Firm.SelectFirm"));
                return;
            }

            int firmId = selectedFirm.ID;

            // Opens the product list for this firm as a non-modal window, sharing this form's MDI
            // parent when there is one.
            this.Activate();

            var form = new ProductListForm();
            form.FirmId = firmId;
            if (this.MdiParent != null)
                form.MdiParent = this.MdiParent;
            form.WindowState = FormWindowState.Maximized;
            form.Show();
        }

        protected override void OnNewRecord()
        {
            using (var form = new CariHesapProcessForm())
            {
                form.StartPosition = FormStartPosition.CenterParent;
                // Refreshes only when the dialog returns OK and reports a positive FirmID, meaning
                // a firm was actually saved.
                if (form.ShowDialog(this) == DialogResult.OK && form.FirmID > 0)
                    RefreshData();
            }
        }

        protected override void OnEditRecord()
        {
            EditSelectedFirm();
        }

        private void EditSelectedFirm()
        {
            var selectedFirm = GetSelectedRecord<Firm>();
            if (selectedFirm == null)
            {
                ShowWarning(LanguageManager.T("Form.Firm.SelectFirm"));
                return;
            }

            using (var form = new CariHesapProcessForm())
            {
                form.FirmID = selectedFirm.ID;
                form.StartPosition = FormStartPosition.CenterParent;
                // Unlike a new record, an edit refreshes on OK alone because the ID is already
                // known.
                if (form.ShowDialog(this) == DialogResult.OK)
                    RefreshData();
            }
        }

        protected override void OnDeleteRecord()
        {
            var selectedFirm = GetSelectedRecord<Firm>();
            if (selectedFirm == null)
            {
                ShowWarning(LanguageManager.T("Form.Firm.SelectFirm"));
                return;
            }

            if (!WelroRex.Helpers.BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Common.DeleteConfirmMsg"), selectedFirm.Definition)))
                return;

            // The entity is loaded again by ID in a separate context, since the grid row comes
            // from the server-mode list context. If the firm no longer exists, nothing is removed
            // and no message is shown.
            TryExecute(() =>
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var entity = db.firms.Find(selectedFirm.ID);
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

        private void btnOfferSend_Click(object sendere, EventArgs e)
        {
            // Reads the ID straight from the focused grid row. With no focused row the value is
            // null and the click does nothing.
            var firmID = gridView1.GetRowCellValue(gridView1.FocusedRowHandle, "ID");

            if (firmID == null) return;

            var service = new WelroRex.Business.Services.OfferService(MainForm.ConnectionString);

            var model = service.BuildOfferModelForFirm((int)firmID);
            if (model == null)
            {
                ShowWarning(LanguageManager.T("Form.Firm.SelectFirm"));
                return;
            }

            // Stops before generating the PDF when the offer model has no e-mail address.
            if (string.IsNullOrEmpty(model.EmailAdres))
            {
                ShowWarning(LanguageManager.T("Validation.NoEmailAddress"));
                return;
            }

            var generator = new PdfGenerator();
            generator.GeneratePdf(model);

            var showForm = new OfferShowForm(model);
            showForm.Show();
        }

        protected override void ApplyLocalization()
        {
            btnOfferHistory.Text = LanguageManager.T("Form.Firm.OfferHistory");
            btnOfferSend.Text = LanguageManager.T("Form.Firm.OfferPdf");
            btnPriceOffer.Text = LanguageManager.T("Form.Firm.PriceOffer");
        }

        private void btnOfferHistory_Click(object sender, EventArgs e)
        {
            var selectedFirm = GetSelectedRecord<Firm>();
            if (selectedFirm == null)
            {
                ShowWarning(LanguageManager.T("Form.Firm.SelectFirm"));
                return;
            }

            int firmId = selectedFirm.ID;
            // Falls back to "Firma" as the display name when the firm has no Definition.
            string firmName = selectedFirm.Definition ?? "Firma";

            var form = new OfferHistoryForm(firmId, firmName);
            form.ShowDialog(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each SetChildIndex(…, 0) moves that control to the front, so the last one set ends up at
        /// index 0. At the form level the grid is placed in front of the toolbar, so the
        /// fill-docked grid is laid out last and takes only the space the toolbar leaves.
        /// </summary>
        private void InitializeComponent()
        {
            btnOfferHistory = new DevExpress.XtraEditors.SimpleButton();
            btnOfferSend = new DevExpress.XtraEditors.SimpleButton();
            btnPriceOffer = new DevExpress.XtraEditors.SimpleButton();
            gridControlList = new DevExpress.XtraGrid.GridControl();
            gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(gridControlList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(gridView1)).BeginInit();
            SuspendLayout();
            // 
            // toolbarPanel
            // 
            toolbarPanel.Controls.Add(btnOfferHistory);
            toolbarPanel.Controls.Add(btnOfferSend);
            toolbarPanel.Controls.Add(btnPriceOffer);
            toolbarPanel.Size = new Size(910, 60);
            toolbarPanel.Controls.SetChildIndex(btnPriceOffer, 0);
            toolbarPanel.Controls.SetChildIndex(btnOfferSend, 0);
            toolbarPanel.Controls.SetChildIndex(btnOfferHistory, 0);
            toolbarPanel.Controls.SetChildIndex(btnNew, 0);
            toolbarPanel.Controls.SetChildIndex(btnEdit, 0);
            toolbarPanel.Controls.SetChildIndex(btnDelete, 0);
            toolbarPanel.Controls.SetChildIndex(btnRefresh, 0);
            toolbarPanel.Controls.SetChildIndex(btnPrint, 0);
            // 
            // btnNew
            // 
            btnNew.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnNew.Appearance.Options.UseFont = true;
            // 
            // btnEdit
            // 
            btnEdit.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnEdit.Appearance.Options.UseFont = true;
            // 
            // btnDelete
            // 
            btnDelete.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnDelete.Appearance.Options.UseFont = true;
            // 
            // btnRefresh
            // 
            btnRefresh.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnRefresh.Appearance.Options.UseFont = true;
            // 
            // btnPrint
            // 
            btnPrint.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnPrint.Appearance.Options.UseFont = true;
            // 
            // btnOfferHistory
            // 
            btnOfferHistory.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnOfferHistory.Appearance.ForeColor = Color.FromArgb(0, 0, 192);
            btnOfferHistory.Appearance.Options.UseFont = true;
            btnOfferHistory.Appearance.Options.UseForeColor = true;
            btnOfferHistory.Location = new Point(826, 13);
            btnOfferHistory.Name = "btnOfferHistory";
            btnOfferHistory.Size = new Size(150, 34);
            btnOfferHistory.TabIndex = 8;
            btnOfferHistory.Text = "📋 Geçmiş Teklifler";
            btnOfferHistory.Click += btnOfferHistory_Click;
            // 
            // btnOfferSend
            // 
            btnOfferSend.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnOfferSend.Appearance.ForeColor = Color.FromArgb(192, 0, 0);
            btnOfferSend.Appearance.Options.UseFont = true;
            btnOfferSend.Appearance.Options.UseForeColor = true;
            btnOfferSend.Location = new Point(670, 13);
            btnOfferSend.Name = "btnOfferSend";
            btnOfferSend.Size = new Size(150, 34);
            btnOfferSend.TabIndex = 7;
            btnOfferSend.Text = "📄 Teklif PDF";
            btnOfferSend.Click += btnOfferSend_Click;
            // 
            // btnPriceOffer
            // 
            btnPriceOffer.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnPriceOffer.Appearance.ForeColor = Color.FromArgb(192, 0, 0);
            btnPriceOffer.Appearance.Options.UseFont = true;
            btnPriceOffer.Appearance.Options.UseForeColor = true;
            btnPriceOffer.Location = new Point(514, 13);
            btnPriceOffer.Name = "btnPriceOffer";
            btnPriceOffer.Size = new Size(150, 34);
            btnPriceOffer.TabIndex = 6;
            btnPriceOffer.Text = "💰 Fiyat Teklifi";
            btnPriceOffer.Click += btnPriceOffer_Click;
            // 
            // gridControlList
            // 
            gridControlList.Dock = DockStyle.Fill;
            gridControlList.Location = new Point(0, 60);
            gridControlList.MainView = gridView1;
            gridControlList.Name = "gridControlList";
            gridControlList.Size = new Size(910, 502);
            gridControlList.TabIndex = 1;
            gridControlList.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView1 });
            // 
            // gridView1
            // 
            gridView1.GridControl = gridControlList;
            gridView1.Name = "gridView1";
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsBehavior.ReadOnly = true;
            gridView1.OptionsFind.AlwaysVisible = true;
            gridView1.OptionsView.ShowAutoFilterRow = true;
            gridView1.OptionsView.ShowGroupPanel = false;
            // 
            // FirmListForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(910, 562);
            Controls.Add(gridControlList);
            FormBorderStyle = FormBorderStyle.None;
            Icon = Properties.Resources.AppIcon;
            Name = "FirmListForm";
            Text = "Firma Listesi";
            WindowState = FormWindowState.Maximized;
            Controls.SetChildIndex(toolbarPanel, 0);
            Controls.SetChildIndex(gridControlList, 0);
            toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(gridControlList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(gridView1)).EndInit();
            ResumeLayout(false);
        }
    }
}

/*
 * Lets a user create or edit a stock count voucher: a header with voucher number, date, warehouse
 * and description, a grid of counted product lines, and buttons to save as a draft or approve. The
 * constructors only build controls. The Load handler reads the product and warehouse caches from
 * the database, sets up the grid, then either starts a new voucher with a generated number or
 * loads an existing one, and binds _satirlar to the grid. The warehouse combo index is also used
 * as an index into _warehouseCache, so both lists must keep the same order. Grid product cells are
 * resolved against _productCache. Saving validates the form, turns the rows into DTOs and passes
 * them to StockCountService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Core.Numbering;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex
{
    /// <summary>
    /// Voucher editor form; it opens for a new voucher or for an existing one given by its ID.
    /// </summary>
    public class SayimFisProcessForm : XtraForm
    {
        /// <summary>
        /// Zero means a new voucher; any other value is the ID that LoadExisting loads and Save
        /// sends back.
        /// </summary>
        private readonly int _sayimId;
        /// <summary>
        /// Set only by LoadExisting from the stored status. ConfigureGrid runs before LoadExisting,
        /// so it still sees false, and LoadExisting applies the read-only lock for approved
        /// vouchers itself.
        /// </summary>
        private bool _isOnaylandi;

        private TextEdit txtFisNo;
        private DateEdit dateFisTarihi;
        private ComboBoxEdit cmbDepo;
        private TextEdit txtAciklama;
        private Label lblDurum;
        private GridControl gridControl;
        private GridView gridView;
        /// <summary>
        /// Created in the Load handler (empty for new, filled by LoadExisting), so rows added or
        /// removed through the list show in the bound grid.
        /// </summary>
        private BindingList<SayimSatirRow> _satirlar;
        private SimpleButton btnKaydet, btnOnayla, btnIptal, btnSatirEkle, btnSatirSil;
        private readonly StockCountService _stockCountService;
        private RepositoryItemButtonEdit repoProductCode;
        private RepositoryItemTextEdit repoProductName;
        /// <summary>
        /// Products with Status true, ordered by code then name; used for code lookups and the
        /// search dialog.
        /// </summary>
        private List<Product> _productCache;
        /// <summary>
        /// Active warehouses limited to the user's scope; combo items are added in this same order,
        /// so a combo index maps straight to a list entry.
        /// </summary>
        private List<Warehouse> _warehouseCache;

        /// <summary>
        /// New voucher: _sayimId stays 0, so Load generates a number and starts with no rows.
        /// </summary>
        public SayimFisProcessForm()
        {
            _sayimId = 0;
            _stockCountService = new StockCountService(MainForm.ConnectionString);
            InitializeFormControls();
        }

        /// <summary>
        /// Opens an existing voucher; its data is read in the Load handler, not here.
        /// </summary>
        public SayimFisProcessForm(int sayimId)
        {
            _sayimId = sayimId;
            _stockCountService = new StockCountService(MainForm.ConnectionString);
            InitializeFormControls();
        }

        /// <summary>
        /// Only builds the layout. Data loading waits for the Load event, when all controls exist.
        /// </summary>
        private void InitializeFormControls()
        {
            Text = LanguageManager.T("Form.SayimFis.ProcessTitle");
            Size = new Size(950, 680);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new System.Drawing.Size(800, 500);

            BuildHeaderPanel();
            BuildGrid();
            BuildFooterBar();

            // Database reads and grid setup happen here instead of in the constructor.
            Load += SayimFisProcessForm_Load;
        }

        private void BuildHeaderPanel()
        {
            var pnl = new Panel { Dock = DockStyle.Top, Height = 100, Padding = new Padding(10, 8, 10, 4) };
            var lbl1 = new Label { Text = LanguageManager.T("Common.VoucherNo") + ":", Left = 10, Top = 14, Width = 60, TextAlign = ContentAlignment.MiddleRight };
            txtFisNo = new TextEdit { Left = 75, Top = 10, Width = 160, Properties = { ReadOnly = true } };
            var lbl2 = new Label { Text = LanguageManager.T("Common.Date") + ":", Left = 255, Top = 14, Width = 50, TextAlign = ContentAlignment.MiddleRight };
            dateFisTarihi = new DateEdit { Left = 310, Top = 10, Width = 120 };
            dateFisTarihi.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            dateFisTarihi.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            dateFisTarihi.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.DateTimeAdvancingCaret;
            dateFisTarihi.Properties.Mask.EditMask = "dd.MM.yyyy";
            var lbl3 = new Label { Text = LanguageManager.T("Common.Warehouse") + ":", Left = 450, Top = 14, Width = 50, TextAlign = ContentAlignment.MiddleRight };
            cmbDepo = new ComboBoxEdit { Left = 505, Top = 10, Width = 180 };
            cmbDepo.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            // Shows draft or approved status; the text and colour are set in the Load handler or
            // LoadExisting.
            lblDurum = new Label { Left = 700, Top = 14, Width = 130, ForeColor = Color.DarkGreen, Font = new Font("Tahoma", 8.5f, FontStyle.Bold) };
            var lbl4 = new Label { Text = LanguageManager.T("Common.Description") + ":", Left = 10, Top = 50, Width = 60, TextAlign = ContentAlignment.MiddleRight };
            txtAciklama = new TextEdit { Left = 75, Top = 46, Width = 700 };
            pnl.Controls.AddRange(new Control[] { lbl1, txtFisNo, lbl2, dateFisTarihi, lbl3, cmbDepo, lblDurum, lbl4, txtAciklama });
            Controls.Add(pnl);
        }

        private void BuildGrid()
        {
            var pnl = new Panel { Dock = DockStyle.Fill };
            var toolbar = new Panel { Dock = DockStyle.Top, Height = 36, Padding = new Padding(6, 4, 6, 4) };
            btnSatirEkle = new SimpleButton { Text = LanguageManager.T("Common.AddRow"), Left = 6, Top = 4, Width = 100, Height = 28 };
            btnSatirSil = new SimpleButton { Text = LanguageManager.T("Common.DeleteRow"), Left = 114, Top = 4, Width = 100, Height = 28 };
            btnSatirEkle.Click += BtnSatirEkle_Click;
            btnSatirSil.Click += BtnSatirSil_Click;
            toolbar.Controls.AddRange(new Control [] { btnSatirEkle, btnSatirSil });

            gridControl = new GridControl { Dock = DockStyle.Fill };
            gridView = new GridView(gridControl) { Name = "gridViewSayim" };
            gridControl.MainView = gridView;
            gridControl.ViewCollection.Add(gridView);
            pnl.Controls.Add(gridControl);
            // The toolbar is added after the grid. WinForms docks the highest index first, so the
            // toolbar takes the top strip and the grid fills what is left.
            pnl.Controls.Add(toolbar);
            Controls.Add(pnl);
            // Index 0 makes this Fill panel dock last, after the top header and bottom footer have
            // taken their space; otherwise it would sit under them.
            Controls.SetChildIndex(pnl, 0);
        }

        private void BuildFooterBar()
        {
            var pnl = new Panel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(6, 6, 6, 6) };
            btnKaydet = new SimpleButton { Text = LanguageManager.T("Common.SaveDraft"), Width = 150, Height = 30, Dock = DockStyle.Right };
            btnOnayla = new SimpleButton { Text = LanguageManager.T("Common.Approve"), Width = 110, Height = 30, Dock = DockStyle.Right };
            btnIptal = new SimpleButton { Text = LanguageManager.T("Common.Cancel"), Width = 80, Height = 30, Dock = DockStyle.Right };
            btnKaydet.Click += BtnKaydet_Click;
            btnOnayla.Click += BtnOnayla_Click;
            // Cancel closes without setting DialogResult, so the caller does not see OK.
            btnIptal.Click += (s, e) => Close();
            pnl.Controls.Add(btnKaydet);
            pnl.Controls.Add(btnOnayla);
            // Each right-docked button that is added later docks first. Cancel ends up rightmost,
            // then Approve, with Save Draft on the left.
            pnl.Controls.Add(btnIptal);
            Controls.Add(pnl);
        }

        /// <summary>
        /// The caches and combo must be filled before LoadExisting, because it matches the stored
        /// warehouse and products against them.
        /// </summary>
        private void SayimFisProcessForm_Load(object sender, EventArgs e)
        {
            LoadProductCache();
            LoadWarehouseCache();
            FillDepoCombo();
            ConfigureGrid();

            if (_sayimId == 0)
            {
                dateFisTarihi.EditValue = DateTime.Today;
                txtFisNo.Text = GenerateFisNo(DateTime.Today);
                _satirlar = new BindingList<SayimSatirRow>();
                lblDurum.Text = LanguageManager.T("Common.DraftStatus");
                lblDurum.ForeColor = Color.OrangeRed;
            }
            else LoadExisting();

            // Binding happens after either branch so the grid gets whichever list was built.
            gridControl.DataSource = _satirlar;
        }

        private void LoadProductCache()
        {
            using var ctx = new SuiteDbContext(MainForm.ConnectionString);
            // Only active products are kept, so a line whose product is inactive gets no code or
            // name when loaded.
            _productCache = ctx.products.Where(p => p.Status).OrderBy(p => p.Code).ThenBy(p => p.Name).ToList();
        }

        private void LoadWarehouseCache()
        {
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                _warehouseCache = ctx.warehouses.Where(w => w.IsActive).OrderBy(w => w.Name).ToList();
            }

            // Kullanıcının yetkili depolarına göre filtrele
            var scope = MainForm.ActiveDataScope;
            // Filtering applies only for a known, limited scope with at least one allowed ID; a
            // null scope, full access or an empty list keeps every active warehouse.
            if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds.Count > 0)
                _warehouseCache = _warehouseCache
                    .Where(w => scope.AllowedWarehouseIds.Contains(w.ID))
                    .ToList();
        }

        private void FillDepoCombo()
        {
            cmbDepo.Properties.Items.Clear();
            // With no cache the combo stays empty, and Validate rejects the save because no index
            // is selected.
            if (_warehouseCache == null) return;
            foreach (var w in _warehouseCache)
                cmbDepo.Properties.Items.Add(w.Name);
        }

        private void LoadExisting()
        {
            var sayim = _stockCountService.LoadStockCount(_sayimId);
            // If no voucher is found, the fields and _satirlar are left as they were and nothing
            // is shown.
            if (sayim == null) return;

            txtFisNo.Text = sayim.FisNo;
            dateFisTarihi.EditValue = sayim.FisTarihi;
            txtAciklama.Text = sayim.Aciklama;
            _isOnaylandi = sayim.Durum;

            // _warehouseCache ile eşleştir (FillDepoCombo ile sıralama tutarlı)
            var warehouse = _warehouseCache?.FirstOrDefault(w => w.ID == sayim.WarehouseId);
            // A stored warehouse that is inactive or outside the user's scope is not in the cache,
            // so nothing is selected and the user must pick one before saving.
            if (warehouse != null)
                cmbDepo.SelectedIndex = _warehouseCache.IndexOf(warehouse);

            if (_isOnaylandi)
            {
                lblDurum.Text = LanguageManager.T("Common.ApprovedStatus");
                lblDurum.ForeColor = Color.DarkGreen;
                dateFisTarihi.Properties.ReadOnly = true;
                txtAciklama.Properties.ReadOnly = true;
                // Approved vouchers are fully locked: row, save and approve buttons are disabled
                // and the grid becomes non-editable.
                btnSatirEkle.Enabled = btnSatirSil.Enabled = btnKaydet.Enabled = btnOnayla.Enabled = false;
                gridView.OptionsBehavior.Editable = false;
            }
            else
            {
                lblDurum.Text = LanguageManager.T("Common.DraftStatus");
                lblDurum.ForeColor = Color.OrangeRed;
            }

            // Lines are shown in SiraNo order; a null line collection gives an empty grid.
            var lines = (sayim.Satirlar ?? new List<StockCountLine>()).OrderBy(x => x.SiraNo).ToList();
            var list = lines.Select(s =>
            {
                // If the product is not in the cache, ProductId is still kept but code and name
                // are empty; the row still passes Validate, since it checks only ProductId.
                var p = _productCache.FirstOrDefault(p => p.ID == s.ProductId);
                return new SayimSatirRow
                {
                    ID = s.ID, SiraNo = s.SiraNo, ProductId = s.ProductId,
                    ProductCode = p?.Code ?? string.Empty, ProductName = p?.Name ?? string.Empty,
                    SayilanMiktar = s.SayilanMiktar, Aciklama = s.Aciklama
                };
            }).ToList();
            _satirlar = new BindingList<SayimSatirRow>(list);
        }

        /// <summary>
        /// Asks the numbering service for the next STOK_SAYIM number for the active company, on a
        /// global scope, reset yearly, using a template of year plus a five-digit sequence.
        /// </summary>
        private string GenerateFisNo(DateTime tarih)
        {
            try
            {
                var numberator = new SqlServerDocumentNumberator();
                var request = new DocumentNumberRequest
                {
                    DocumentKey = "STOK_SAYIM",
                    CompanyId = MainForm.ActiveCompanyId,
                    ScopeKey = "GLOBAL",
                    DocumentDate = tarih,
                    ResetPolicy = DocumentNumberResetPolicy.Yearly,
                    DefaultTemplate = "SAY-{YYYY}-{SEQ:5}",
                    StartNumber = 1,
                    Step = 1
                };

                var reservation = numberator.GetNext(MainForm.ConnectionString, request);
                return reservation.Number;
            }
            catch
            {
                // On any failure the number is built locally from the date's year and its time
                // part, so the form still opens with a voucher number.
                return $"SAY-{tarih:yyyy}-{tarih:HHmmss}";
            }
        }

        /// <summary>
        /// Clearing columns first and removing the handler before adding it keep columns and
        /// handlers from doubling if this runs again.
        /// </summary>
        private void ConfigureGrid()
        {
            gridView.Columns.Clear();
            gridView.OptionsBehavior.Editable = !_isOnaylandi;
            gridView.OptionsBehavior.ReadOnly = _isOnaylandi;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ShowIndicator = true;
            gridView.OptionsView.ColumnAutoWidth = false;
            gridView.OptionsView.NewItemRowPosition = _isOnaylandi ? NewItemRowPosition.None : NewItemRowPosition.None;

            // ID and ProductId are hidden but stay bound, so row values can still be read through
            // the grid.
            gridView.Columns.AddField("ID").Visible = false;
            gridView.Columns.AddField("ProductId").Visible = false;
            var colSiraNo = gridView.Columns.AddVisible("SiraNo", LanguageManager.T("Common.RowNo")); colSiraNo.Width = 45; colSiraNo.OptionsColumn.AllowEdit = false; colSiraNo.OptionsColumn.FixedWidth = true; colSiraNo.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

            repoProductCode = new RepositoryItemButtonEdit();
            repoProductCode.TextEditStyle = TextEditStyles.Standard;
            // The editor's only button gets the Close glyph, but a click opens the product search,
            // the same as F3 or Enter.
            repoProductCode.Buttons[0].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Close;
            repoProductCode.Buttons[0].ToolTip = LanguageManager.T("Form.Product.SelectProduct");
            repoProductCode.KeyDown += RepoProductCode_KeyDown;
            repoProductCode.ButtonClick += RepoProductCode_ButtonClick;
            gridControl.RepositoryItems.Add(repoProductCode);
            var colCode = gridView.Columns.AddVisible("ProductCode", LanguageManager.T("Entity.Product.Code")); colCode.Width = 110;
            colCode.ColumnEdit = repoProductCode;

            repoProductName = new RepositoryItemTextEdit();
            repoProductName.ReadOnly = true;
            gridControl.RepositoryItems.Add(repoProductName);
            // The name is filled only from a product lookup, so the column is not editable.
            var colName = gridView.Columns.AddVisible("ProductName", LanguageManager.T("Entity.Product.Name")); colName.Width = 280; colName.OptionsColumn.AllowEdit = false;

            var colSayilan = gridView.Columns.AddVisible("SayilanMiktar", LanguageManager.T("Common.CountedQuantity")); colSayilan.Width = 120;
            // N3 shows three decimals; 12.5 displays as 12.500 with the current culture's
            // separators.
            colSayilan.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric; colSayilan.DisplayFormat.FormatString = "N3";
            colSayilan.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colSayilan.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            gridView.Columns.AddVisible("Aciklama", LanguageManager.T("Common.Description")).Width = 250;

            gridView.CellValueChanged -= GridView_CellValueChanged;
            gridView.CellValueChanged += GridView_CellValueChanged;
        }

        /// <summary>
        /// Resolves text typed in a code cell. A case-insensitive match on either code or name
        /// picks the first hit in cache order, so typing abc finds a product coded ABC. With no
        /// match, ProductId becomes 0 and the name is cleared, which makes Validate reject the row
        /// while the typed text stays.
        /// </summary>
        private void GridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column?.FieldName != nameof(SayimSatirRow.ProductCode)) return;
            if (gridView.GetRow(e.RowHandle) is not SayimSatirRow row) return;
            var code = (e.Value as string ?? string.Empty).Trim();
            var product = _productCache.FirstOrDefault(p =>
                string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(p.Name, code, StringComparison.OrdinalIgnoreCase));
            if (product != null)
            {
                row.ProductId = product.ID;
                row.ProductCode = product.Code;
                row.ProductName = product.Name;
                // SayimSatirRow raises no change events, so the row is repainted by hand to show
                // the new code and name.
                gridView.RefreshRow(e.RowHandle);
            }
            else
            {
                row.ProductId = 0;
                row.ProductName = string.Empty;
            }
        }

        private void RepoProductCode_KeyDown(object sender, KeyEventArgs e)
        {
            // F3 or Enter in a code cell opens the search dialog for the focused row.
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.Return)
                OpenProductSearch();
        }

        private void RepoProductCode_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
            => OpenProductSearch();

        private void OpenProductSearch()
        {
            var rowHandle = gridView.FocusedRowHandle;
            if (gridView.GetRow(rowHandle) is not SayimSatirRow row) return;

            // The row's current code is passed to the dialog as its starting text.
            var currentText = row.ProductCode ?? string.Empty;

            using var dlg = new ProductSearchDialog(_productCache, currentText);
            // A cancelled dialog, or OK with no product chosen, leaves the row unchanged.
            if (dlg.ShowDialog(this) != DialogResult.OK || dlg.SelectedProduct == null) return;

            row.ProductId = dlg.SelectedProduct.ID;
            row.ProductCode = dlg.SelectedProduct.Code;
            row.ProductName = dlg.SelectedProduct.Name;
            gridView.RefreshRow(rowHandle);
        }

        private void BtnSatirEkle_Click(object sender, EventArgs e)
        {
            // The next number is one past the highest existing SiraNo, not the row count; rows
            // numbered 1, 2 and 5 give 6.
            var siraNo = _satirlar.Count > 0 ? _satirlar.Max(x => x.SiraNo) + 1 : 1;
            _satirlar.Add(new SayimSatirRow { SiraNo = siraNo, SayilanMiktar = 0 });
            // The new row is focused by its position in the list, and its code cell is opened for
            // typing.
            gridView.FocusedRowHandle = _satirlar.Count - 1;
            gridView.FocusedColumn = gridView.Columns["ProductCode"];
            gridView.ShowEditor();
        }

        private void BtnSatirSil_Click(object sender, EventArgs e)
        {
            var row = gridView.GetRow(gridView.FocusedRowHandle) as SayimSatirRow;
            if (row == null) return;
            _satirlar.Remove(row);
            // After a removal, rows are renumbered 1 to n in list order; deleting the middle of 1,
            // 2, 3 leaves 1, 2.
            for (int i = 0; i < _satirlar.Count; i++) _satirlar[i].SiraNo = i + 1;
        }

        private void BtnKaydet_Click(object sender, EventArgs e)
        {
            // Commits the cell being edited, so a code or quantity still in the editor is included
            // before validation.
            gridView.CloseEditor();
            if (!Validate(out var msg)) { XtraMessageBox.Show(msg, LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            Save(false);
        }

        private void BtnOnayla_Click(object sender, EventArgs e)
        {
            gridView.CloseEditor();
            if (!Validate(out var msg)) { XtraMessageBox.Show(msg, LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            // Approval locks the voucher in LoadExisting, so it needs an explicit Yes.
            if (XtraMessageBox.Show(LanguageManager.T("Validation.ApproveConfirm"), LanguageManager.T("MsgTitle.Confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            Save(true);
        }

        /// <summary>
        /// Checks in order: at least one row, a selected warehouse, then a resolved product on each
        /// row. The row number in the message is the 1-based list position, not SiraNo.
        /// </summary>
        private bool Validate(out string message)
        {
            if (_satirlar == null || _satirlar.Count == 0)
            {
                message = LanguageManager.T("Validation.AtLeastOneRow");
                return false;
            }
            if (cmbDepo.SelectedIndex < 0)
            {
                message = LanguageManager.T("Validation.SelectWarehouse");
                return false;
            }
            for (int i = 0; i < _satirlar.Count; i++)
                if (_satirlar[i].ProductId <= 0)
                {
                    message = string.Format(LanguageManager.T("Validation.InvalidProductOnRow"), i + 1);
                    return false;
                }
            message = null;
            return true;
        }

        /// <summary>
        /// Builds the voucher and its lines from the form and lets the service store them as draft
        /// or approved based on onayla.
        /// </summary>
        private void Save(bool onayla)
        {
            try
            {
                // ID 0 marks a new voucher; otherwise the loaded voucher's ID is sent with the
                // header fields.
                var sayim = new StockCount
                {
                    ID = _sayimId,
                    FisNo = txtFisNo.Text.Trim(),
                    FisTarihi = Convert.ToDateTime(dateFisTarihi.EditValue),
                    Aciklama = txtAciklama.Text.Trim(),
                    WarehouseId = _warehouseCache[cmbDepo.SelectedIndex].ID,
                    CompanyId = MainForm.ActiveCompanyId,
                    CreatedBy = MainForm.ActiveUserName,
                    UpdatedBy = MainForm.ActiveUserName
                };
                // Each line DTO carries only order number, product, counted quantity and
                // description.
                var satirlar = _satirlar.Select(row => new StockCountLineDto
                {
                    SiraNo = row.SiraNo,
                    ProductId = row.ProductId,
                    SayilanMiktar = row.SayilanMiktar,
                    Aciklama = row.Aciklama
                }).ToList();
                _stockCountService.SaveStockCount(sayim, satirlar, onayla);
                // The form closes with OK only after the service returns; on an exception the
                // error is shown and the form stays open with its data.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(string.Format(LanguageManager.T("Validation.SaveError"), ex.Message), LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Grid row model with no change notification; code paths that update a row call RefreshRow
        /// themselves.
        /// </summary>
        public class SayimSatirRow
        {
            public int ID { get; set; }
            public int SiraNo { get; set; }
            public int ProductId { get; set; }
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public decimal SayilanMiktar { get; set; }
            public string Aciklama { get; set; }
        }
    }
}

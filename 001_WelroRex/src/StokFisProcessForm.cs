/*
 * Edits one stock voucher of a given type, either a new one or an existing one loaded by ID. The
 * header holds voucher number, date, warehouse and description, plus a target warehouse for
 * transfer vouchers, above a grid of line rows. The constructors only build controls; the Load
 * handler fills the product and warehouse caches, configures the grid, then either numbers a fresh
 * draft or loads the stored voucher into the bound row list. Product and serial/lot choices are
 * made per row through dialogs, and serial/lot picks are kept in a dictionary keyed by line
 * number. Save and Approve both validate, then hand the header, line DTOs and picks to the voucher
 * service and close with OK on success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Data;
using WelroRex.Localization;
using WelroRex.Core.Numbering;
using WelroRex.Services;

namespace WelroRex
{
    /// <summary>
    /// The same form edits a draft and shows an approved voucher read-only; _isOnaylandi switches
    /// between the two.
    /// </summary>
    public class StokFisProcessForm : XtraForm
    {
        /// <summary>
        /// Zero means a new voucher; any other value is passed to LoadVoucher in the Load handler.
        /// </summary>
        private readonly int _fisId;
        /// <summary>
        /// Voucher type. It decides the title key, the number prefix and document key, whether the
        /// target warehouse controls and column exist, and, through its stock multiplier, whether
        /// serial/lot picking is outgoing.
        /// </summary>
        private readonly StockVoucherType _fisTuru;
        /// <summary>
        /// Set only from the loaded voucher; when true, the header, grid and buttons become
        /// read-only.
        /// </summary>
        private bool _isOnaylandi;
        private readonly StockVoucherService _stockVoucherService;
        // Header
        private TextEdit txtFisNo;
        private DateEdit dateFisTarihi;
        private ComboBoxEdit cmbDepo;
        private ComboBoxEdit cmbHedefDepo;
        private Label lblHedefDepo;
        private TextEdit txtAciklama;
        private Label lblDurum;

        // Grid
        private GridControl gridControl;
        private GridView gridView;
        /// <summary>
        /// Rows bound to the grid. The field is null until the Load handler runs, and LoadExisting
        /// replaces it wholesale for existing vouchers.
        /// </summary>
        private BindingList<FisSatirRow> _satirlar;

        // Buttons
        private SimpleButton btnKaydet;
        private SimpleButton btnOnayla;
        private SimpleButton btnIptal;
        private SimpleButton btnSatirEkle;
        private SimpleButton btnSatirSil;

        // Repository items
        private RepositoryItemButtonEdit repoProductCode;
        private RepositoryItemButtonEdit repoProductName;
        private RepositoryItemButtonEdit repoSerialLot;
        /// <summary>
        /// Holds only active products, ordered by code then name; it backs code matching, the names
        /// shown for loaded lines and the search dialog.
        /// </summary>
        private List<Product> _productCache;
        /// <summary>
        /// Index-aligned with the items of both warehouse combos, so a combo's SelectedIndex is
        /// used directly as an index into this list.
        /// </summary>
        private List<Warehouse> _warehouseCache;
        /// <summary>
        /// Active, non-deleted locations of the source warehouse, reloaded each time the source
        /// combo selection changes.
        /// </summary>
        private List<WarehouseLocation> _locationCache;
        /// <summary>
        /// Null until ConfigureGrid runs; both refresh methods check for that before setting a data
        /// source.
        /// </summary>
        private RepositoryItemLookUpEdit repoLocation;
        /// <summary>
        /// Created only for transfer vouchers.
        /// </summary>
        private RepositoryItemLookUpEdit repoTargetLocation;

        /// <summary>
        /// Serial/lot picks per row, keyed by the row's LineNo rather than by grid handle or list
        /// index. An entry is dropped when its row's product changes and re-keyed when rows are
        /// deleted, and ValidateForm requires one for every tracked row.
        /// </summary>
        private Dictionary<int, SerialLotPickerResult> _serialLotData = new Dictionary<int, SerialLotPickerResult>();

        /// <summary>
        /// New voucher: _fisId stays zero, so the Load handler numbers a fresh draft.
        /// </summary>
        public StokFisProcessForm(StockVoucherType fisTuru)
        {
            _fisId = 0;
            _fisTuru = fisTuru;
            _stockVoucherService = new StockVoucherService(MainForm.ConnectionString);
            InitializeFormControls();
        }

        /// <summary>
        /// Existing voucher: the Load handler reads it through the service and uses its approval
        /// flag to decide whether editing is allowed.
        /// </summary>
        public StokFisProcessForm(StockVoucherType fisTuru, int fisId)
        {
            _fisId = fisId;
            _fisTuru = fisTuru;
            _stockVoucherService = new StockVoucherService(MainForm.ConnectionString);
            InitializeFormControls();
        }


        /// <summary>
        /// Builds the header, grid and footer in that order; data loading waits for the Load event,
        /// so every control field exists before any handler touches it.
        /// </summary>
        private void InitializeFormControls()
        {
            Text = LanguageManager.T("Form.StokFis." + _fisTuru);
            Size = new System.Drawing.Size(980, 680);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new System.Drawing.Size(800, 500);

            BuildHeaderPanel();
            BuildGrid();
            BuildFooterBar();

            Load += StokFisProcessForm_Load;
        }

        /// <summary>
        /// Transfer vouchers get a 132-pixel header instead of 100, making room for the target
        /// warehouse row at Top 82. For other types lblHedefDepo and cmbHedefDepo stay null, and
        /// later code checks for that.
        /// </summary>
        private void BuildHeaderPanel()
        {
            bool isTransfer = _fisTuru == StockVoucherType.DepoAktarim;
            int headerH = isTransfer ? 132 : 100;
            var pnl = new Panel { Dock = DockStyle.Top, Height = headerH, Padding = new System.Windows.Forms.Padding(10, 8, 10, 4) };

            var lbl = new Label { Text = LanguageManager.T("Common.VoucherNo") + ":", Left = 10, Top = 14, Width = 60, TextAlign = System.Drawing.ContentAlignment.MiddleRight };
            txtFisNo = new TextEdit { Left = 75, Top = 10, Width = 160 };
            // The number comes from GenerateFisNo or from the stored voucher, never from typing.
            txtFisNo.Properties.ReadOnly = true;

            var lblT = new Label { Text = LanguageManager.T("Common.Date") + ":", Left = 255, Top = 14, Width = 50, TextAlign = System.Drawing.ContentAlignment.MiddleRight };
            dateFisTarihi = new DateEdit { Left = 310, Top = 10, Width = 120 };
            dateFisTarihi.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            dateFisTarihi.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            // The mask and both formats use dd.MM.yyyy, so typed and shown dates agree.
            dateFisTarihi.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.DateTimeAdvancingCaret;
            dateFisTarihi.Properties.Mask.EditMask = "dd.MM.yyyy";

            var lblD = new Label { Text = LanguageManager.T("Common.Warehouse") + ":", Left = 450, Top = 14, Width = 50, TextAlign = System.Drawing.ContentAlignment.MiddleRight };
            cmbDepo = new ComboBoxEdit { Left = 505, Top = 10, Width = 180 };
            // HideTextEditor allows only picking a listed name, which keeps SelectedIndex aligned
            // with _warehouseCache.
            cmbDepo.Properties.TextEditStyle = TextEditStyles.HideTextEditor;

            // Shows the draft or approved status; its text and color are set in the Load path.
            lblDurum = new Label
            {
                Left = 700, Top = 14, Width = 160,
                ForeColor = System.Drawing.Color.DarkGreen,
                Font = new System.Drawing.Font("Tahoma", 8.5f, System.Drawing.FontStyle.Bold)
            };

            var lblA = new Label { Text = LanguageManager.T("Common.Description") + ":", Left = 10, Top = 50, Width = 60, TextAlign = System.Drawing.ContentAlignment.MiddleRight };
            txtAciklama = new TextEdit { Left = 75, Top = 46, Width = 700 };

            pnl.Controls.AddRange(new Control[] { lbl, txtFisNo, lblT, dateFisTarihi, lblD, cmbDepo, lblDurum, lblA, txtAciklama });

            if (isTransfer)
            {
                lblHedefDepo = new Label { Text = LanguageManager.T("Common.TargetWarehouse") + ":", Left = 10, Top = 86, Width = 75, TextAlign = System.Drawing.ContentAlignment.MiddleRight };
                cmbHedefDepo = new ComboBoxEdit { Left = 90, Top = 82, Width = 200 };
                cmbHedefDepo.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
                pnl.Controls.AddRange(new Control[] { lblHedefDepo, cmbHedefDepo });
            }
            Controls.Add(pnl);
        }

        /// <summary>
        /// Builds the grid with a toolbar above it. The add-row button is created hidden, so rows
        /// come from the grid's new item row or from the product lookup keys.
        /// </summary>
        private void BuildGrid()
        {
            var panel = new Panel { Dock = DockStyle.Fill };

            var toolbarPanel = new Panel { Dock = DockStyle.Top, Height = 36, Padding = new System.Windows.Forms.Padding(6, 4, 6, 4) };
            btnSatirEkle = new SimpleButton { Text = LanguageManager.T("Common.AddRow"), Left = 6, Top = 4, Width = 100, Height = 28 };
            btnSatirSil = new SimpleButton { Text = LanguageManager.T("Common.DeleteRow"), Left = 114, Top = 4, Width = 100, Height = 28 };
            btnSatirEkle.Visible = false;
            btnSatirSil.Click += BtnSatirSil_Click;
            toolbarPanel.Controls.AddRange(new Control[] { btnSatirEkle, btnSatirSil });

            gridControl = new GridControl { Dock = DockStyle.Fill };
            gridView = new GridView(gridControl) { Name = "gridViewFis" };

            gridControl.MainView = gridView;
            gridControl.ViewCollection.Add(gridView);

            panel.Controls.Add(gridControl);
            // The toolbar is added after the grid, so it docks first at the top and the grid fills
            // what is left.
            panel.Controls.Add(toolbarPanel);
            Controls.Add(panel);
            // Moves the fill panel to the front of the z-order. WinForms docks from the back of
            // the collection, so this panel is laid out after the header and the later-added
            // footer and fills the space between them.
            Controls.SetChildIndex(panel, 0);
        }

        /// <summary>
        /// Docking runs from the last-added control, so Cancel ends up at the far right, with
        /// Approve and then Save Draft to its left.
        /// </summary>
        private void BuildFooterBar()
        {
            var footerPanel = new Panel { Dock = DockStyle.Bottom, Height = 44, Padding = new System.Windows.Forms.Padding(6, 6, 6, 6) };
            btnKaydet = new SimpleButton { Text = LanguageManager.T("Common.SaveDraft"), Width = 150, Height = 30, Dock = DockStyle.Right };
            btnOnayla = new SimpleButton { Text = LanguageManager.T("Common.Approve"), Width = 110, Height = 30, Dock = DockStyle.Right };
            btnIptal = new SimpleButton { Text = LanguageManager.T("Common.Cancel"), Width = 80, Height = 30, Dock = DockStyle.Right };
            btnKaydet.Click += BtnKaydet_Click;
            btnOnayla.Click += BtnOnayla_Click;
            btnIptal.Click += (s, e) => Close();
            footerPanel.Controls.AddRange(new Control[] { btnKaydet, btnOnayla, btnIptal });
            Controls.Add(footerPanel);
        }

        /// <summary>
        /// Order matters here. The caches load first because the combos and grid read them, and
        /// ConfigureGrid creates repoLocation before any location refresh. The combo handlers are
        /// attached before LoadExisting, so its SelectedIndex assignments already reload the
        /// lookups. ConfigureGrid runs while _isOnaylandi is still false, which is why LoadExisting
        /// locks the grid again itself.
        /// </summary>
        private void StokFisProcessForm_Load(object sender, EventArgs e)
        {
            LoadProductCache();
            LoadWarehouseCache();
            FillDepoCombos();
            ConfigureGrid();

            cmbDepo.SelectedIndexChanged += (s, ev) =>
            {
                RefreshLocationLookups();
            };

            if (cmbHedefDepo != null)
            {
                cmbHedefDepo.SelectedIndexChanged += (s, ev) =>
                {
                    RefreshTargetLocationLookup();
                };
            }

            if (_fisId == 0)
            {
                dateFisTarihi.EditValue = DateTime.Today;
                txtFisNo.Text = GenerateFisNo(DateTime.Today);
                _satirlar = new BindingList<FisSatirRow>();
                lblDurum.Text = LanguageManager.T("Common.DraftStatus");
                lblDurum.ForeColor = System.Drawing.Color.OrangeRed;
            }
            else
            {
                LoadExisting();
            }

            // Binding happens last, after either branch has set _satirlar.
            gridControl.DataSource = _satirlar;
        }

        private void LoadProductCache()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Only products with Status true are cached, so lines that refer to any other
                // product load with an empty code and name.
                _productCache = db.products.Where(p => p.Status).OrderBy(p => p.Code).ThenBy(p => p.Name).ToList();
            }
        }

        private void LoadWarehouseCache()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                _warehouseCache = db.warehouses.Where(w => w.IsActive).OrderBy(w => w.Name).ToList();
            }

            // Veri kapsamı: izinli depolar varsa filtrele
            var scope = MainForm.ActiveDataScope;
            // No filter is applied when the scope is missing, grants full access or lists no
            // warehouses. Otherwise only the listed IDs remain, which also narrows which stored
            // warehouses an existing voucher can match.
            if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds.Count > 0)
            {
                _warehouseCache = _warehouseCache.Where(w => scope.AllowedWarehouseIds.Contains(w.ID)).ToList();
            }
        }

        /// <summary>
        /// Fills both combos with names in cache order; the item position is the only link back to
        /// a warehouse, because names are never looked up.
        /// </summary>
        private void FillDepoCombos()
        {
            if (_warehouseCache == null) return;

            cmbDepo.Properties.Items.Clear();
            foreach (var d in _warehouseCache)
                cmbDepo.Properties.Items.Add(d.Name);

            if (cmbHedefDepo != null)
            {
                cmbHedefDepo.Properties.Items.Clear();
                foreach (var d in _warehouseCache)
                    cmbHedefDepo.Properties.Items.Add(d.Name);
            }
        }

        /// <summary>
        /// Runs on every change of the source selection. It reads locations afresh from the
        /// database and rebinds the location lookup, so the lookup offers only the chosen
        /// warehouse's active, non-deleted locations, ordered by path. Location IDs already set on
        /// rows are left as they are.
        /// </summary>
        private void RefreshLocationLookups()
        {
            if (cmbDepo.SelectedIndex < 0 || _warehouseCache == null) return;

            int warehouseId = _warehouseCache[cmbDepo.SelectedIndex].ID;
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                _locationCache = db.warehouseLocations
                    .Where(l => l.WarehouseId == warehouseId && !l.IsDeleted && l.IsActive)
                    .OrderBy(l => l.FullPath)
                    .ToList();
            }

            if (repoLocation != null)
            {
                repoLocation.DataSource = _locationCache;
            }
        }

        /// <summary>
        /// Works like RefreshLocationLookups but for the target warehouse; the resulting list is
        /// held only by the target lookup.
        /// </summary>
        private void RefreshTargetLocationLookup()
        {
            if (cmbHedefDepo == null || cmbHedefDepo.SelectedIndex < 0 || _warehouseCache == null) return;

            int targetWarehouseId = _warehouseCache[cmbHedefDepo.SelectedIndex].ID;
            List<WarehouseLocation> targetLocations;
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                targetLocations = db.warehouseLocations
                    .Where(l => l.WarehouseId == targetWarehouseId && !l.IsDeleted && l.IsActive)
                    .OrderBy(l => l.FullPath)
                    .ToList();
            }

            if (repoTargetLocation != null)
            {
                repoTargetLocation.DataSource = targetLocations;
            }
        }

        /// <summary>
        /// Copies a stored voucher into the header and the rows; when the service returns null,
        /// nothing is filled.
        /// </summary>
        private void LoadExisting()
        {
            var fis = _stockVoucherService.LoadVoucher(_fisId);
            if (fis == null) return;

            txtFisNo.Text = fis.VoucherNo;
            dateFisTarihi.EditValue = fis.VoucherDate;
            txtAciklama.Text = fis.Description;
            _isOnaylandi = fis.IsApproved;

            // A stored warehouse that is inactive or outside the data scope is not in the cache,
            // so the combo stays unselected and validation will ask for a warehouse.
            var depo = _warehouseCache?.FirstOrDefault(w => w.ID == fis.WarehouseId);
            if (depo != null)
                cmbDepo.SelectedIndex = _warehouseCache.IndexOf(depo);

            if (cmbHedefDepo != null)
            {
                if (fis.TargetWarehouseId.HasValue)
                {
                    var hedefDepo = _warehouseCache?.FirstOrDefault(w => w.ID == fis.TargetWarehouseId.Value);
                    if (hedefDepo != null)
                        cmbHedefDepo.SelectedIndex = _warehouseCache.IndexOf(hedefDepo);
                }
            }

            // Load location lookups for the selected warehouse(s)
            RefreshLocationLookups();
            // The target lookup exists only for transfer vouchers.
            if (_fisTuru == StockVoucherType.DepoAktarim)
            {
                RefreshTargetLocationLookup();
            }

            // This is needed here because ConfigureGrid already ran with _isOnaylandi false and
            // left the grid editable.
            if (_isOnaylandi)
            {
                lblDurum.Text = LanguageManager.T("Common.ApprovedStatus");
                lblDurum.ForeColor = System.Drawing.Color.DarkGreen;
                dateFisTarihi.Properties.ReadOnly = true;
                txtAciklama.Properties.ReadOnly = true;
                btnSatirEkle.Enabled = false;
                btnSatirSil.Enabled = false;
                btnKaydet.Enabled = false;
                btnOnayla.Enabled = false;
                gridView.OptionsBehavior.Editable = false;
            }
            else
            {
                lblDurum.Text = LanguageManager.T("Common.DraftStatus");
                lblDurum.ForeColor = System.Drawing.Color.OrangeRed;
            }

            // Lines are sorted by LineNo; a null line collection gives an empty grid.
            var lines = fis.Lines?.OrderBy(x => x.LineNo).ToList() ?? new List<StockVoucherLine>();
            // Each stored line becomes a grid row whose product code, name and tracking type come
            // from the cache, not from the line. Serial/lot picks are not read back, so
            // _serialLotData starts empty and each tracked row shows the not-selected text until
            // it is picked again.
            var list = lines.Select(s =>
            {
                var prod = _productCache.FirstOrDefault(p => p.ID == s.ProductId);
                return new FisSatirRow
                {
                    ID = s.ID,
                    LineNo = s.LineNo,
                    ProductId = s.ProductId,
                    ProductCode = prod?.Code ?? string.Empty,
                    ProductName = prod?.Name ?? string.Empty,
                    Quantity = s.Quantity,
                    UnitPrice = s.UnitPrice,
                    Description = s.Description,
                    LocationId = s.WarehouseLocationId,
                    LocationPath = s.WarehouseLocation?.FullPath,
                    TargetLocationId = s.TargetWarehouseLocationId,
                    TargetLocationPath = s.TargetWarehouseLocation?.FullPath,
                    TrackingType = prod?.TrackingType ?? ProductTrackingType.None,
                    SerialLotInfo = prod != null && prod.TrackingType != ProductTrackingType.None ? LanguageManager.T("Form.SerialLotPicker.NotSelected") : ""
                };
            }).ToList();

            _satirlar = new BindingList<FisSatirRow>(list);
        }

        /// <summary>
        /// Asks the SQL Server numberator for the next number under this voucher type's document
        /// key and the active company, in one GLOBAL scope, restarting each year. The default
        /// template is the type's prefix, the four-digit year and a five-digit sequence. On any
        /// exception the number is built locally from the prefix, the year and the HHmmss time of
        /// tarih, without touching the sequence.
        /// </summary>
        private string GenerateFisNo(DateTime tarih)
        {
            try
            {
                var numberator = new SqlServerDocumentNumberator();
                var result = numberator.GetNext(MainForm.ConnectionString, new DocumentNumberRequest
                {
                    DocumentKey = StockVoucherHelper.GetDocumentKey(_fisTuru),
                    CompanyId = MainForm.ActiveCompanyId,
                    ScopeKey = "GLOBAL",
                    DocumentDate = tarih,
                    ResetPolicy = DocumentNumberResetPolicy.Yearly,
                    DefaultTemplate = StockVoucherHelper.GetFisNoPrefix(_fisTuru) + "-{YYYY}-{SEQ:5}",
                    StartNumber = 1,
                    Step = 1
                });

                return result.Number;
            }
            catch
            {
                return $"{StockVoucherHelper.GetFisNoPrefix(_fisTuru)}-{tarih:yyyy}-{tarih:HHmmss}";
            }
        }

        /// <summary>
        /// Rebuilds the columns from scratch; each handler is removed before it is added, so
        /// repeated calls never attach it twice.
        /// </summary>
        private void ConfigureGrid()
        {
            gridView.Columns.Clear();
            gridView.OptionsBehavior.Editable = !_isOnaylandi;
            gridView.OptionsBehavior.ReadOnly = _isOnaylandi;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ShowIndicator = true;
            gridView.OptionsView.ColumnAutoWidth = false;
            // The new item row at the bottom lets users start a line directly; such rows get a
            // LineNo and zero amounts in GridView_InitNewRow.
            gridView.OptionsView.NewItemRowPosition = NewItemRowPosition.Bottom;
            gridView.OptionsBehavior.EditorShowMode = EditorShowMode.MouseUp;

            gridView.InitNewRow -= GridView_InitNewRow;
            gridView.InitNewRow += GridView_InitNewRow;

            // ID and ProductId are bound but hidden; ProductId is what validation and saving use.
            gridView.Columns.AddField("ID").Visible = false;
            gridView.Columns.AddField("ProductId").Visible = false;

            var colRowNo = gridView.Columns.AddVisible("LineNo", LanguageManager.T("Common.RowNo"));
            colRowNo.Width = 45;
            // The row number shown comes from LineNo and cannot be edited.
            colRowNo.OptionsColumn.AllowEdit = false;
            colRowNo.OptionsColumn.FixedWidth = true;
            colRowNo.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

            // ProductCode — editable, triggers product lookup on change
            repoProductCode = new RepositoryItemButtonEdit();
            repoProductCode.TextEditStyle = TextEditStyles.Standard;
            repoProductCode.Buttons[0].Kind = ButtonPredefines.Close;
            repoProductCode.Buttons[0].ToolTip = LanguageManager.T("Form.Product.SelectProduct");
            // F3, Enter and the button all open the product search; plain typing is resolved in
            // GridView_CellValueChanged instead.
            repoProductCode.KeyDown += RepoProductCode_KeyDown;
            repoProductCode.ButtonClick += RepoProductCode_ButtonClick;
            gridControl.RepositoryItems.Add(repoProductCode);

            var colProdCode = gridView.Columns.AddVisible("ProductCode", LanguageManager.T("Entity.Product.Code"));
            colProdCode.Width = 110;
            colProdCode.ColumnEdit = repoProductCode;
            colProdCode.OptionsColumn.AllowEdit = true;
            colProdCode.OptionsColumn.AllowFocus = true;
            colProdCode.OptionsColumn.ReadOnly = false;

            // ProductName — editable, opens product search
            repoProductName = new RepositoryItemButtonEdit();
            repoProductName.TextEditStyle = TextEditStyles.Standard;
            repoProductName.Buttons[0].Kind = ButtonPredefines.Close;
            repoProductName.Buttons[0].ToolTip = LanguageManager.T("Form.Product.SelectProduct");
            repoProductName.KeyDown += RepoProductName_KeyDown;
            repoProductName.ButtonClick += RepoProductName_ButtonClick;
            gridControl.RepositoryItems.Add(repoProductName);

            var colProdName = gridView.Columns.AddVisible("ProductName", LanguageManager.T("Entity.Product.Name"));
            colProdName.Width = 280;
            colProdName.ColumnEdit = repoProductName;
            colProdName.OptionsColumn.AllowEdit = true;
            colProdName.OptionsColumn.AllowFocus = true;
            colProdName.OptionsColumn.ReadOnly = false;

            var colQty = gridView.Columns.AddVisible("Quantity", LanguageManager.T("Common.Quantity"));
            colQty.Width = 110;
            colQty.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            // Quantity shows three decimals, price two.
            colQty.DisplayFormat.FormatString = "N3";
            colQty.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colQty.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            var colFiyat = gridView.Columns.AddVisible("UnitPrice", LanguageManager.T("Common.UnitPrice"));
            colFiyat.Width = 110;
            colFiyat.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colFiyat.DisplayFormat.FormatString = "N2";
            colFiyat.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colFiyat.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            // Serial/Lot column (for tracked products)
            repoSerialLot = new RepositoryItemButtonEdit();
            repoSerialLot.TextEditStyle = TextEditStyles.Standard;
            repoSerialLot.Buttons[0].Kind = ButtonPredefines.Close;
            repoSerialLot.Buttons[0].ToolTip = LanguageManager.T("Form.SerialLotPicker.SelectTitle");
            repoSerialLot.ButtonClick += RepoSerialLot_ButtonClick;
            gridControl.RepositoryItems.Add(repoSerialLot);

            // Bound to the display text only; the picks themselves live in _serialLotData.
            var colSerialLot = gridView.Columns.AddVisible("SerialLotInfo", LanguageManager.T("Form.SerialLotPicker.ColumnTitle"));
            colSerialLot.Width = 130;
            colSerialLot.ColumnEdit = repoSerialLot;
            colSerialLot.OptionsColumn.AllowEdit = true;

            repoLocation = new RepositoryItemLookUpEdit();
            repoLocation.Columns.AddRange(new[]
            {
                new LookUpColumnInfo("FullPath", LanguageManager.T("Form.WarehouseLocation.FullPath"), 120),
                new LookUpColumnInfo("Name", LanguageManager.T("Form.WarehouseLocation.Name"), 120)
            });
            // Shows the path but writes the location ID into LocationId.
            repoLocation.DisplayMember = "FullPath";
            repoLocation.ValueMember = "ID";
            repoLocation.NullText = "";
            repoLocation.ShowFooter = false;
            repoLocation.ShowHeader = true;
            gridControl.RepositoryItems.Add(repoLocation);

            var colLocation = gridView.Columns.AddVisible("LocationId", LanguageManager.T("Common.Location"));
            colLocation.Width = 120;
            colLocation.ColumnEdit = repoLocation;

            // The target location column appears only for transfer vouchers, matching the header.
            if (_fisTuru == StockVoucherType.DepoAktarim)
            {
                repoTargetLocation = new RepositoryItemLookUpEdit();
                repoTargetLocation.Columns.AddRange(new[]
                {
                    new LookUpColumnInfo("FullPath", LanguageManager.T("Form.WarehouseLocation.FullPath"), 120),
                    new LookUpColumnInfo("Name", LanguageManager.T("Form.WarehouseLocation.Name"), 120)
                });
                repoTargetLocation.DisplayMember = "FullPath";
                repoTargetLocation.ValueMember = "ID";
                repoTargetLocation.NullText = "";
                repoTargetLocation.ShowFooter = false;
                repoTargetLocation.ShowHeader = true;
                gridControl.RepositoryItems.Add(repoTargetLocation);

                var colTargetLocation = gridView.Columns.AddVisible("TargetLocationId", LanguageManager.T("Common.TargetLocation"));
                colTargetLocation.Width = 120;
                colTargetLocation.ColumnEdit = repoTargetLocation;
            }

            var colAciklama = gridView.Columns.AddVisible("Description", LanguageManager.T("Common.Description"));
            colAciklama.Width = 230;

            // When ProductCode cell value changes, sync ProductName
            gridView.CellValueChanged -= GridView_CellValueChanged;
            gridView.CellValueChanged += GridView_CellValueChanged;

            // SerialLotInfo kolonu sadece tracked ürünlerde aktif — diğer satırlarda readonly yap
            gridView.CustomRowCellEdit -= GridView_CustomRowCellEdit;
            gridView.CustomRowCellEdit += GridView_CustomRowCellEdit;
        }

        /// <summary>
        /// Resolves a typed product code. After trimming, the first cached product whose code or
        /// name equals the text, ignoring case, wins, so typing a full name also works. Example: "
        /// abc " matches a product coded "ABC".
        /// </summary>
        private void GridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column?.FieldName != "ProductCode") return;

            var row = gridView.GetRow(e.RowHandle) as FisSatirRow;
            if (row == null) return;

            string code = (e.Value as string ?? string.Empty).Trim();
            var match = _productCache.FirstOrDefault(p =>
                string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(p.Name, code, StringComparison.OrdinalIgnoreCase));

            if (match != null)
            {
                // A new product invalidates any earlier serial/lot picks for this line.
                _serialLotData.Remove(row.LineNo);
                row.ProductId = match.ID;
                // The code is overwritten with the cached spelling; a name typed into the code
                // cell becomes that product's code.
                row.ProductCode = match.Code;
                row.ProductName = match.Name;
                row.TrackingType = match.TrackingType;
                row.SerialLotInfo = match.TrackingType != ProductTrackingType.None ? LanguageManager.T("Form.SerialLotPicker.NotSelected") : "";
                gridView.RefreshRow(e.RowHandle);
            }
            else
            {
                // With no match ProductId is 0, which ValidateForm rejects, so a half-typed code
                // cannot be saved.
                row.ProductId = 0;
                row.ProductName = string.Empty;
                row.TrackingType = ProductTrackingType.None;
                row.SerialLotInfo = "";
                // Keep the code text, don't clear to allow partial input
            }
        }

        private void RepoProductCode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.Return)
            {
                // Ensure row exists before opening lookup
                try
                {
                    if (gridView.FocusedRowHandle == GridControl.NewItemRowHandle)
                    {
                        int nextLine = _satirlar.Count > 0 ? _satirlar.Max(x => x.LineNo) + 1 : 1;
                        _satirlar.Add(new FisSatirRow { LineNo = nextLine, Quantity = 0m, UnitPrice = 0m });
                        gridControl.RefreshDataSource();
                        int handle = gridView.GetRowHandle(_satirlar.Count - 1);
                        gridView.FocusedRowHandle = handle;
                    }
                }
                catch { }
                OpenProductSearch();
            }
        }

        /// <summary>
        /// Button counterpart of the key handler, with the same row-creation step.
        /// </summary>
        private void RepoProductCode_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            try
            {
                if (gridView.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    int nextLine = _satirlar.Count > 0 ? _satirlar.Max(x => x.LineNo) + 1 : 1;
                    _satirlar.Add(new FisSatirRow { LineNo = nextLine, Quantity = 0m, UnitPrice = 0m });
                    gridControl.RefreshDataSource();
                    int handle = gridView.GetRowHandle(_satirlar.Count - 1);
                    gridView.FocusedRowHandle = handle;
                }
            }
            catch { }
            OpenProductSearch();
        }

        /// <summary>
        /// Same F3/Enter flow as for the code column, here on the name column.
        /// </summary>
        private void RepoProductName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.Return)
            {
                try
                {
                    if (gridView.FocusedRowHandle == GridControl.NewItemRowHandle)
                    {
                        int nextLine = _satirlar.Count > 0 ? _satirlar.Max(x => x.LineNo) + 1 : 1;
                        _satirlar.Add(new FisSatirRow { LineNo = nextLine, Quantity = 0m, UnitPrice = 0m });
                        gridControl.RefreshDataSource();
                        int handle = gridView.GetRowHandle(_satirlar.Count - 1);
                        gridView.FocusedRowHandle = handle;
                    }
                }
                catch { }
                OpenProductSearch();
            }
        }

        /// <summary>
        /// Button counterpart for the name column, with the same row-creation step.
        /// </summary>
        private void RepoProductName_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            try
            {
                if (gridView.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    int nextLine = _satirlar.Count > 0 ? _satirlar.Max(x => x.LineNo) + 1 : 1;
                    _satirlar.Add(new FisSatirRow { LineNo = nextLine, Quantity = 0m, UnitPrice = 0m });
                    gridControl.RefreshDataSource();
                    int handle = gridView.GetRowHandle(_satirlar.Count - 1);
                    gridView.FocusedRowHandle = handle;
                }
            }
            catch { }
            OpenProductSearch();
        }

        /// <summary>
        /// Works on the focused row. On OK with a chosen product, it replaces the ID, code, name
        /// and tracking type, sets the not-selected text for tracked products, and drops any
        /// earlier picks stored under the row's LineNo.
        /// </summary>
        private void OpenProductSearch()
        {
            int handle = gridView.FocusedRowHandle;
            var row = gridView.GetRow(handle) as FisSatirRow;
            if (row == null) return;

            using (var dlg = new ProductSearchDialog(_productCache, row.ProductCode ?? string.Empty))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK && dlg.SelectedProduct != null)
                {
                    row.ProductId = dlg.SelectedProduct.ID;
                    row.ProductCode = dlg.SelectedProduct.Code;
                    row.ProductName = dlg.SelectedProduct.Name;
                    row.TrackingType = dlg.SelectedProduct.TrackingType;
                    row.SerialLotInfo = dlg.SelectedProduct.TrackingType != ProductTrackingType.None ? LanguageManager.T("Form.SerialLotPicker.NotSelected") : "";
                    _serialLotData.Remove(row.LineNo);
                    gridView.RefreshRow(handle);
                }
            }
        }

        /// <summary>
        /// Gives untracked rows, and cells with no row behind them, a read-only plain editor
        /// instead of the picker button; tracked rows keep repoSerialLot. A new repository item is
        /// created on every call.
        /// </summary>
        private void GridView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (e.Column?.FieldName == "SerialLotInfo")
            {
                var row = gridView.GetRow(e.RowHandle) as FisSatirRow;
                if (row == null || row.TrackingType == ProductTrackingType.None)
                {
                    // Tracking tipi None ise readonly text edit göster
                    e.RepositoryItem = new RepositoryItemTextEdit { ReadOnly = true };
                }
            }
        }

        /// <summary>
        /// Opens the serial/lot picker only for a tracked row that has a product and a positive
        /// quantity.
        /// </summary>
        private void RepoSerialLot_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            int handle = gridView.FocusedRowHandle;
            var row = gridView.GetRow(handle) as FisSatirRow;
            if (row == null || row.TrackingType == ProductTrackingType.None) return;

            // Ürün seçilmemiş olabilir
            if (row.ProductId <= 0) return;

            if (row.Quantity <= 0)
            {
                XtraMessageBox.Show(
                    LanguageManager.T("Form.SerialLotPicker.EnterQuantityFirst"),
                    LanguageManager.T("MsgTitle.Warning"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // Direction comes from the voucher type's stock multiplier; a negative multiplier
            // tells the picker the movement is outgoing.
            bool isOutgoing = StockVoucherHelper.GetStokCarpani(_fisTuru) < 0;
            // When no source warehouse is selected, the picker gets null.
            int? warehouseId = cmbDepo.SelectedIndex >= 0 ? _warehouseCache[cmbDepo.SelectedIndex].ID : (int?)null;

            using (var frm = new SerialLotPickerForm(
                row.ProductId,
                row.ProductName,
                row.TrackingType,
                row.Quantity,
                isOutgoing,
                warehouseId, null, null))
            {
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    var result = new SerialLotPickerResult
                    {
                        SelectedSerialIds = frm.SelectedSerialIds,
                        NewSerialNumbers = frm.NewSerialNumbers,
                        LotSelections = frm.SelectedLots.Select(l => (l.LotId, l.Quantity)).ToList()
                    };
                    // Overwrites any earlier picks stored under this LineNo.
                    _serialLotData[row.LineNo] = result;

                    // Update display
                    if (row.TrackingType == ProductTrackingType.Serial)
                    {
                        // Serial rows count picked and newly entered serial numbers together, so 2
                        // existing plus 1 new shows 3. Lot rows count lot entries, not quantity.
                        int count = result.SelectedSerialIds.Count + result.NewSerialNumbers.Count;
                        row.SerialLotInfo = string.Format(LanguageManager.T("Form.SerialLotPicker.SerialSelectedFormat"), count);
                    }
                    else
                    {
                        int count = result.LotSelections.Count;
                        row.SerialLotInfo = string.Format(LanguageManager.T("Form.SerialLotPicker.LotSelectedFormat"), count);
                    }
                    gridView.RefreshRow(handle);
                }
            }
        }

        /// <summary>
        /// Numbers a row coming from the new item row one above the highest LineNo in the list and
        /// zeroes its amounts.
        /// </summary>
        private void GridView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            var row = gridView.GetRow(e.RowHandle) as FisSatirRow;
            if (row == null) return;
            int nextLine = _satirlar.Count > 0 ? _satirlar.Max(x => x.LineNo) + 1 : 1;
            row.LineNo = nextLine;
            row.Quantity = 0m;
            row.UnitPrice = 0m;
        }

        /// <summary>
        /// Appends a numbered row, focuses it and opens the editor on the product code column.
        /// </summary>
        private void BtnSatirEkle_Click(object sender, EventArgs e)
        {
            int nextLine = _satirlar.Count > 0 ? _satirlar.Max(x => x.LineNo) + 1 : 1;
            _satirlar.Add(new FisSatirRow { LineNo = nextLine, Quantity = 0m, UnitPrice = 0m });
            gridView.FocusedRowHandle = _satirlar.Count - 1;
            gridView.FocusedColumn = gridView.Columns["ProductCode"];
            gridView.ShowEditor();
        }

        private void BtnSatirSil_Click(object sender, EventArgs e)
        {
            var row = gridView.GetRow(gridView.FocusedRowHandle) as FisSatirRow;
            if (row == null) return;
            _satirlar.Remove(row);
            var remapped = new Dictionary<int, SerialLotPickerResult>();
            for (int i = 0; i < _satirlar.Count; i++)
            {
                if (_serialLotData.TryGetValue(_satirlar[i].LineNo, out var data))
                    remapped[i + 1] = data;
                _satirlar[i].LineNo = i + 1;
            }
            _serialLotData = remapped;
        }

        /// <summary>
        /// CloseEditor commits the cell being edited so validation sees its value; this button
        /// saves as a draft.
        /// </summary>
        private void BtnKaydet_Click(object sender, EventArgs e)
        {
            gridView.CloseEditor();
            if (!ValidateForm(out var hata))
            {
                XtraMessageBox.Show(hata, LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Save(onayla: false);
        }

        /// <summary>
        /// Runs the same validation, then asks for Yes/No confirmation before saving with approval.
        /// </summary>
        private void BtnOnayla_Click(object sender, EventArgs e)
        {
            gridView.CloseEditor();
            if (!ValidateForm(out var hata))
            {
                XtraMessageBox.Show(hata, LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (XtraMessageBox.Show(LanguageManager.T("Validation.ApproveConfirm"),
                    LanguageManager.T("MsgTitle.Confirm"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            Save(onayla: true);
        }

        /// <summary>
        /// Checks in order and returns the first failure: at least one row, a chosen source
        /// warehouse and, for transfers, a target warehouse that differs from the source. Row
        /// problems are reported by 1-based list position. A null message means success.
        /// </summary>
        private bool ValidateForm(out string message)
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
            // The lifted comparison is false when cmbHedefDepo is null; for transfers,
            // BuildHeaderPanel always creates it.
            if (_fisTuru == StockVoucherType.DepoAktarim && cmbHedefDepo?.SelectedIndex < 0)
            {
                message = LanguageManager.T("Validation.SelectTargetWarehouse");
                return false;
            }
            // Both combos list the same cache in the same order, so equal indexes mean the same
            // warehouse.
            if (_fisTuru == StockVoucherType.DepoAktarim && cmbDepo.SelectedIndex == cmbHedefDepo?.SelectedIndex)
            {
                message = LanguageManager.T("Validation.SourceTargetWarehouseSame");
                return false;
            }
            for (int i = 0; i < _satirlar.Count; i++)
            {
                if (_satirlar[i].ProductId <= 0)
                {
                    message = string.Format(LanguageManager.T("Validation.InvalidProductOnRow"), i + 1);
                    return false;
                }
                if (_satirlar[i].Quantity <= 0)
                {
                    message = string.Format(LanguageManager.T("Validation.QuantityMustBePositiveOnRow"), i + 1);
                    return false;
                }

                // Serialized/lot tracked ise serial/lot detaylarını zorunlu kıl
                if (_satirlar[i].TrackingType != ProductTrackingType.None)
                {
                    // Each tracked row needs an entry under its LineNo; rows loaded from a stored
                    // voucher have none until picked in this session.
                    if (!_serialLotData.ContainsKey(_satirlar[i].LineNo))
                    {
                        message = $"{string.Format(LanguageManager.T("Form.SerialLotPicker.SelectionRequired"), (i + 1).ToString())}";
                        return false;
                    }
                }
            }

            message = null;
            return true;
        }

        /// <summary>
        /// Builds the voucher header and the line DTOs and passes them, with the serial/lot picks,
        /// to the service in one call; when onayla is true the voucher is also approved. Success
        /// closes the form with OK; on failure the form stays open with its data.
        /// </summary>
        private void Save(bool onayla)
        {
            try
            {
                var fis = new StockVoucher
                {
                    ID = _fisId,
                    SlipType = _fisTuru,
                    CompanyId = MainForm.ActiveCompanyId.Value,
                    VoucherNo = txtFisNo.Text.Trim(),
                    VoucherDate = Convert.ToDateTime(dateFisTarihi.EditValue),
                    Description = txtAciklama.Text.Trim(),
                    WarehouseId = _warehouseCache[cmbDepo.SelectedIndex].ID,
                    TargetWarehouseId = _fisTuru == StockVoucherType.DepoAktarim && cmbHedefDepo?.SelectedIndex >= 0 ? _warehouseCache[cmbHedefDepo.SelectedIndex].ID : (int?)null,
                    CreatedBy = MainForm.ActiveUserName,
                    UpdatedBy = MainForm.ActiveUserName
                };

                var lines = _satirlar.Select(row => new StockVoucherLineDto
                {
                    LineNo = row.LineNo,
                    ProductId = row.ProductId,
                    Quantity = row.Quantity,
                    UnitPrice = row.UnitPrice,
                    Description = row.Description,
                    WarehouseLocationId = row.LocationId,
                    TargetWarehouseLocationId = row.TargetLocationId
                }).ToList();

                // SerialLot verisini DTO'ya dönüştür
                var serialLotData = new Dictionary<int, SerialLotData>();
                // Keys stay LineNo values, the same values set on each line DTO, so picks and
                // lines share one key.
                foreach (var kv in _serialLotData)
                {
                    serialLotData[kv.Key] = new SerialLotData
                    {
                        SelectedSerialIds = kv.Value.SelectedSerialIds,
                        NewSerialNumbers = kv.Value.NewSerialNumbers,
                        LotSelections = kv.Value.LotSelections
                    };
                }

                _stockVoucherService.SaveVoucher(fis, lines, onayla, serialLotData);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (InvalidOperationException ex)
            {
                XtraMessageBox.Show(ex.Message, LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(string.Format(LanguageManager.T("Validation.SaveError"), ex.Message), LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Grid row for one voucher line. LocationPath and TargetLocationPath are filled when
        /// loading, but the grid shows locations through lookup columns keyed by ID.
        /// </summary>
        public class FisSatirRow
        {
            public int ID { get; set; }
            public int LineNo { get; set; }
            public int ProductId { get; set; }
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public decimal Quantity { get; set; }
            public decimal UnitPrice { get; set; }
            public string Description { get; set; }
            public ProductTrackingType TrackingType { get; set; } = ProductTrackingType.None;
            /// <summary>
            /// Display text only; the picks themselves are stored in _serialLotData.
            /// </summary>
            public string SerialLotInfo { get; set; }
            public int? LocationId { get; set; }
            public string LocationPath { get; set; }
            public int? TargetLocationId { get; set; }
            public string TargetLocationPath { get; set; }
        }

        /// <summary>
        /// Picker output kept per line until saving, when it is copied into SerialLotData for the
        /// service.
        /// </summary>
        public class SerialLotPickerResult
        {
            public List<int> SelectedSerialIds { get; set; } = new List<int>();
            public List<string> NewSerialNumbers { get; set; } = new List<string>();
            public List<(int LotId, decimal Quantity)> LotSelections { get; set; } = new List<(int, decimal)>();
        }
    }
}

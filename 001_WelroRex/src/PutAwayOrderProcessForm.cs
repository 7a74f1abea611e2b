/*
 * Shows one put-away order so it can be created or processed. A header holds the order number,
 * date, warehouse, description and status, and a grid of lines below it is bound to a list of row
 * objects. On load the form reads active products and warehouses into memory, then either starts a
 * new draft with a generated number or loads an existing order through the service and fills the
 * header, status label and rows. The status decides what can change: a draft can edit header,
 * product, quantity and description and is validated and saved whole; an in-progress order can
 * edit only placed quantities and actual locations and is sent as a placed-quantity update; any
 * other status is view-only. Product cells resolve to a product by typed code or name or through a
 * search dialog, and the location lookups are reloaded whenever the selected warehouse changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Localization;
using WelroRex.Services;

namespace WelroRex
{
    /// <summary>
    /// Both save paths set DialogResult to OK before closing, so a caller showing this form as a
    /// dialog can tell whether anything was stored.
    /// </summary>
    public class PutAwayOrderProcessForm : XtraForm
    {
        // ── State ────────────────────────────────────────────────────────────
        private readonly int _orderId;
        /// <summary>
        /// Loads and saves the order; one instance per form, created with the main form's
        /// connection string.
        /// </summary>
        private readonly PutAwayOrderService _service;
        /// <summary>
        /// Draft for new orders, otherwise the loaded status. LoadExisting, ConfigureGrid and
        /// BtnKaydet_Click all branch on it, so it must be set before ConfigureGrid runs.
        /// </summary>
        private PutAwayOrderStatus _currentStatus;

        // ── Header controls ──────────────────────────────────────────────────
        private DevExpress.XtraLayout.LayoutControl layoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup Root;
        private TextEdit txtOrderNo, txtAciklama;
        private DateEdit dateOrderDate;
        private ComboBoxEdit cmbDepo;
        private LabelControl lblDurum;
        private DevExpress.XtraLayout.LayoutControlItem lciOrderNo, lciOrderDate, lciDepo, lciAciklama, lciDurum;

        // ── Grid ─────────────────────────────────────────────────────────────
        private GridControl gridControl;
        private GridView gridView;
        /// <summary>
        /// Grid edits, search-dialog picks and row deletes all change these objects in place, and
        /// both save paths build their line DTOs from this list in list order.
        /// </summary>
        private BindingList<PutAwayLineRow> _satirlar;

        // ── Buttons ──────────────────────────────────────────────────────────
        private SimpleButton btnKaydet, btnIptal, btnSatirSil;

        // ── Repositories ─────────────────────────────────────────────────────
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repoProductCode, repoProductName;
        /// <summary>
        /// Active products only, sorted by code then name. It serves typed-code matching, the
        /// search dialog, and code and name for loaded lines.
        /// </summary>
        private List<Product> _productCache;
        /// <summary>
        /// Its order must match the combo items, because the combo's SelectedIndex is used directly
        /// as an index into this list.
        /// </summary>
        private List<Warehouse> _warehouseCache;
        /// <summary>
        /// Created in ConfigureGrid, so both are null before it runs; RefreshLocationLookups checks
        /// for that.
        /// </summary>
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repoSuggestedLocation, repoActualLocation;

        // =====================================================================
        // CONSTRUCTORS
        // =====================================================================

        public PutAwayOrderProcessForm() : this(0) { }

        /// <summary>
        /// An orderId of 0 means a new order, which the parameterless constructor passes; any other
        /// value is loaded through the service when the form loads.
        /// </summary>
        public PutAwayOrderProcessForm(int orderId)
        {
            _orderId = orderId;
            _service = new PutAwayOrderService(MainForm.ConnectionString);
            InitializeFormControls();
        }

        // =====================================================================
        // FORM LAYOUT
        // =====================================================================

        private void InitializeFormControls()
        {
            Text = LanguageManager.T("Form.PutAwayOrder.ProcessTitle");
            Size = new Size(980, 680);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(800, 500);

            // Docking depends on this build order: the header docks Top, the footer Bottom, and
            // BuildGrid moves its Fill panel to the front of the z-order so it takes the space
            // left between them.
            BuildHeaderLayout();
            BuildGrid();
            BuildFooterBar();

            // Data is loaded only in Load, after all controls above exist, so caches and values
            // have somewhere to go.
            Load += PutAwayOrderProcessForm_Load;
        }

        private void BuildHeaderLayout()
        {
            layoutControl = new DevExpress.XtraLayout.LayoutControl
            {
                Dock = DockStyle.Top,
                Height = 130
            };
            Root = layoutControl.Root;
            Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            // Padding is 8 on the left, top and right and only 4 at the bottom, above the grid.
            Root.Padding = new DevExpress.XtraLayout.Utils.Padding(8, 8, 8, 4);
            Root.GroupBordersVisible = false;

            txtOrderNo = new TextEdit { StyleController = layoutControl };
            // The number is generated for a new order or loaded for an existing one, never typed.
            txtOrderNo.Properties.ReadOnly = true;

            dateOrderDate = new DateEdit { StyleController = layoutControl };
            dateOrderDate.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            dateOrderDate.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            // Display, edit format and mask all use day.month.year, so a typed date and a shown
            // date look the same.
            dateOrderDate.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.DateTimeAdvancingCaret;
            dateOrderDate.Properties.Mask.EditMask = "dd.MM.yyyy";

            cmbDepo = new ComboBoxEdit { StyleController = layoutControl };
            // Only picking from the list is possible, so SelectedIndex is either -1 or points to a
            // warehouse that was loaded into the list.
            cmbDepo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;

            txtAciklama = new TextEdit { StyleController = layoutControl };

            lblDurum = new LabelControl { AutoSizeMode = LabelAutoSizeMode.Horizontal };
            lblDurum.Appearance.Font = new Font("Tahoma", 9f, FontStyle.Bold);
            lblDurum.Appearance.ForeColor = Color.OrangeRed;

            lciOrderNo = new DevExpress.XtraLayout.LayoutControlItem { Text = LanguageManager.T("Form.PutAwayOrder.OrderNo") + ":", Control = txtOrderNo, Name = "lciOrderNo" };
            lciOrderDate = new DevExpress.XtraLayout.LayoutControlItem { Text = LanguageManager.T("Form.PutAwayOrder.OrderDate") + ":", Control = dateOrderDate, Name = "lciOrderDate" };
            // The status item hides its caption; only the coloured label text is shown.
            lciDurum = new DevExpress.XtraLayout.LayoutControlItem { Text = "", Control = lblDurum, Name = "lciDurum", TextVisible = false };
            lciDepo = new DevExpress.XtraLayout.LayoutControlItem { Text = LanguageManager.T("Form.PutAwayOrder.Warehouse") + ":", Control = cmbDepo, Name = "lciDepo" };
            lciAciklama = new DevExpress.XtraLayout.LayoutControlItem { Text = LanguageManager.T("Common.Description") + ":", Control = txtAciklama, Name = "lciAciklama" };

            // Layout updates are batched and the item list is cleared first, so the header is
            // built in one pass from an empty root.
            Root.BeginUpdate();
            Root.Items.Clear();

            // Row 1: OrderNo, OrderDate, Status
            Root.AddItem(lciOrderNo);
            Root.AddItem(lciOrderDate);
            Root.AddItem(lciDurum);

            // Row 2: Warehouse
            DevExpress.XtraLayout.LayoutControlGroup grpRow2 = new DevExpress.XtraLayout.LayoutControlGroup
            {
                Name = "grpRow2",
                TextVisible = false,
                GroupBordersVisible = false,
                Padding = new DevExpress.XtraLayout.Utils.Padding(0)
            };
            // The group has no caption, border or padding, so only the warehouse item is visible
            // inside it.
            grpRow2.AddItem(lciDepo);
            Root.AddItem(grpRow2);

            // Row 3: Aciklama
            DevExpress.XtraLayout.LayoutControlGroup grpRow3 = new DevExpress.XtraLayout.LayoutControlGroup
            {
                Name = "grpRow3",
                TextVisible = false,
                GroupBordersVisible = false,
                Padding = new DevExpress.XtraLayout.Utils.Padding(0)
            };
            grpRow3.AddItem(lciAciklama);
            Root.AddItem(grpRow3);

            Root.EndUpdate();

            Controls.Add(layoutControl);
        }

        private void BuildGrid()
        {
            Panel gridPanel = new Panel { Dock = DockStyle.Fill };
            // A 36-high strip with 4 padding at top and bottom leaves room for the 28-high delete
            // button.
            Panel toolbarStrip = new Panel { Dock = DockStyle.Top, Height = 36, Padding = new Padding(6, 4, 6, 4) };

            btnSatirSil = new SimpleButton { Text = LanguageManager.T("Common.DeleteRow"), Left = 6, Top = 4, Width = 100, Height = 28 };
            btnSatirSil.Click += BtnSatirSil_Click;
            toolbarStrip.Controls.Add(btnSatirSil);

            gridControl = new GridControl { Dock = DockStyle.Fill };
            gridView = new GridView(gridControl);
            gridView.Name = "gridViewPutAway";
            gridControl.MainView = gridView;
            gridControl.ViewCollection.Add(gridView);

            gridPanel.Controls.Add(gridControl);
            // The toolbar is added after the grid, so it gets the higher child index and is docked
            // first at the top; the grid then fills the rest of the panel.
            gridPanel.Controls.Add(toolbarStrip);

            Controls.Add(gridPanel);
            // Index 0 makes this panel the last one docked, so its Fill area sits between the Top
            // header and the Bottom footer added afterwards.
            Controls.SetChildIndex(gridPanel, 0);
        }

        private void BuildFooterBar()
        {
            Panel footerPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 44,
                Padding = new Padding(6, 6, 6, 6)
            };

            btnKaydet = new SimpleButton { Text = LanguageManager.T("Common.SaveDraft"), Width = 150, Height = 30, Dock = DockStyle.Right };
            btnIptal = new SimpleButton { Text = LanguageManager.T("Common.Cancel"), Width = 80, Height = 30, Dock = DockStyle.Right };
            btnKaydet.Click += BtnKaydet_Click;
            btnIptal.Click += (s, e) => Close();

            // Both buttons dock Right; the one added later docks first, so Cancel sits at the far
            // right edge and Save to its left.
            footerPanel.Controls.Add(btnKaydet);
            footerPanel.Controls.Add(btnIptal);

            Controls.Add(footerPanel);
        }

        // =====================================================================
        // FORM LOAD
        // =====================================================================

        private void PutAwayOrderProcessForm_Load(object sender, EventArgs e)
        {
            // Caches come first: the combo is filled from the warehouse cache, and LoadExisting
            // needs both caches to select the warehouse and fill product code and name.
            LoadProductCache();
            LoadWarehouseCache();
            FillDepoCombo();

            // Hooked before LoadExisting, so setting the warehouse of a loaded order also reloads
            // the location lists.
            cmbDepo.SelectedIndexChanged += (s, ev) => RefreshLocationLookups();

            if (_orderId == 0)
            {
                dateOrderDate.EditValue = DateTime.Today;
                // The number is generated for today's date, before anything is saved.
                txtOrderNo.Text = GenerateOrderNo(DateTime.Today);
                _satirlar = new BindingList<PutAwayLineRow>();
                _currentStatus = PutAwayOrderStatus.Draft;
                lblDurum.Text = LanguageManager.T("Common.DraftStatus");
                lblDurum.Appearance.ForeColor = Color.OrangeRed;
            }
            else
            {
                // Sets the status, header values, read-only states and the row list.
                LoadExisting();
            }

            // Runs only after the status is known, because columns, editability and the new-item
            // row all depend on it.
            ConfigureGrid();
            // Called again here because the lookup repositories exist only after ConfigureGrid;
            // earlier calls found them null and did not set any data source.
            RefreshLocationLookups();
            // Bound only after columns and lookups are set up.
            gridControl.DataSource = _satirlar;
        }

        private void LoadProductCache()
        {
            // A short-lived context per load; ToList materialises the list before the context is
            // disposed.
            using (SuiteDbContext db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Only rows with Status true are cached. Products outside this set cannot be
                // matched or picked, and loaded lines that refer to them show an empty code and
                // name.
                _productCache = db.products
                    .Where(p => p.Status)
                    .OrderBy(p => p.Code)
                    .ThenBy(p => p.Name)
                    .ToList();
            }
        }

        private void LoadWarehouseCache()
        {
            using (SuiteDbContext db = new SuiteDbContext(MainForm.ConnectionString))
            {
                _warehouseCache = db.warehouses.Where(w => w.IsActive).OrderBy(w => w.Name).ToList();
            }

            WelroRex.Security.DataScope scope = MainForm.ActiveDataScope;
            // The list is narrowed only for a scope without full access that lists at least one
            // warehouse; a null scope or an empty allowed list leaves all active warehouses.
            // Filtering keeps the name order.
            if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds.Count > 0)
            {
                _warehouseCache = _warehouseCache
                    .Where(w => scope.AllowedWarehouseIds.Contains(w.ID))
                    .ToList();
            }
        }

        private void FillDepoCombo()
        {
            // Nothing is added if the cache was never loaded.
            if (_warehouseCache == null) return;
            cmbDepo.Properties.Items.Clear();
            foreach (Warehouse w in _warehouseCache)
            {
                // Only names are added; a warehouse is found again by position, so item N is
                // always _warehouseCache[N].
                cmbDepo.Properties.Items.Add(w.Name);
            }
        }

        private void RefreshLocationLookups()
        {
            // With no selection (-1) or no cache, the lookups keep whatever data source they had.
            if (cmbDepo.SelectedIndex < 0 || _warehouseCache == null) return;

            // Combo position maps straight to the cache entry, e.g. SelectedIndex 2 gives the
            // third active, scoped warehouse by name order.
            int warehouseId = _warehouseCache[cmbDepo.SelectedIndex].ID;
            List<WarehouseLocation> locs;
            using (SuiteDbContext db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Only active, not-deleted locations of that warehouse, sorted by full path, which
                // is also what the lookups display.
                locs = db.warehouseLocations
                    .Where(l => l.WarehouseId == warehouseId && !l.IsDeleted && l.IsActive)
                    .OrderBy(l => l.FullPath)
                    .ToList();
            }

            // Both lookups share one list; during the first load they are still null and are
            // skipped.
            if (repoSuggestedLocation != null)
                repoSuggestedLocation.DataSource = locs;
            if (repoActualLocation != null)
                repoActualLocation.DataSource = locs;
        }

        private void LoadExisting()
        {
            PutAwayOrder order = _service.LoadOrder(_orderId);
            // With no order found, the method returns before any header value, status or row is
            // filled.
            if (order == null) return;

            txtOrderNo.Text = order.OrderNo;
            dateOrderDate.EditValue = order.OrderDate;
            txtAciklama.Text = order.Description;
            _currentStatus = order.Status;

            Warehouse matchWh = _warehouseCache?.FirstOrDefault(w => w.ID == order.WarehouseId);
            // Setting the index fires SelectedIndexChanged, which reloads locations. If the
            // order's warehouse is not in the cache, because it is inactive or outside the scope,
            // the combo stays unselected.
            if (matchWh != null) cmbDepo.SelectedIndex = _warehouseCache.IndexOf(matchWh);

            RefreshLocationLookups();

            // isReadOnly holds for every status except Draft, so the first branch below covers
            // Completed, Cancelled and any other value that is neither draft nor in progress.
            bool isReadOnly = _currentStatus != PutAwayOrderStatus.Draft;
            bool isInProgress = _currentStatus == PutAwayOrderStatus.InProgress;

            switch (_currentStatus)
            {
                case PutAwayOrderStatus.Draft:
                    lblDurum.Text = LanguageManager.T("Common.DraftStatus");
                    lblDurum.Appearance.ForeColor = Color.OrangeRed;
                    break;
                case PutAwayOrderStatus.InProgress:
                    lblDurum.Text = LanguageManager.T("Common.InProgress");
                    lblDurum.Appearance.ForeColor = Color.DarkBlue;
                    break;
                case PutAwayOrderStatus.Completed:
                    lblDurum.Text = LanguageManager.T("Common.Completed");
                    lblDurum.Appearance.ForeColor = Color.DarkGreen;
                    break;
                case PutAwayOrderStatus.Cancelled:
                    lblDurum.Text = LanguageManager.T("Common.Cancelled");
                    lblDurum.Appearance.ForeColor = Color.Gray;
                    break;
                default:
                    // Status values without a case show the enum name in dark blue.
                    lblDurum.Text = _currentStatus.ToString();
                    lblDurum.Appearance.ForeColor = Color.DarkBlue;
                    break;
            }

            // Fully locked: header, delete, save and grid. ConfigureGrid later sets grid
            // editability again from the status, and for these statuses it is also off.
            if (isReadOnly && !isInProgress)
            {
                dateOrderDate.Properties.ReadOnly = true;
                txtAciklama.Properties.ReadOnly = true;
                cmbDepo.Enabled = false;
                btnSatirSil.Enabled = false;
                btnKaydet.Enabled = false;
                gridView.OptionsBehavior.Editable = false;
            }
            else if (isInProgress)
            {
                // In progress, the header and delete are locked, but save stays enabled so placed
                // quantities and actual locations can be stored.
                dateOrderDate.Properties.ReadOnly = true;
                txtAciklama.Properties.ReadOnly = true;
                cmbDepo.Enabled = false;
                btnSatirSil.Enabled = false;
            }

            // Lines are sorted by LineNo, and a null line list gives an empty grid. Product code
            // and name come from the product cache, not from the stored line.
            List<PutAwayLineRow> rows = (order.Lines ?? new List<PutAwayOrderLine>())
                .OrderBy(l => l.LineNo)
                .Select(l =>
                {
                    Product prod = _productCache?.FirstOrDefault(p => p.ID == l.ProductId);
                    return new PutAwayLineRow
                    {
                        ID = l.ID,
                        LineNo = l.LineNo,
                        ProductId = l.ProductId,
                        ProductCode = prod?.Code ?? "",
                        ProductName = prod?.Name ?? "",
                        Quantity = l.Quantity,
                        PlacedQty = l.PlacedQty,
                        SuggestedLocationId = l.SuggestedLocationId,
                        ActualLocationId = l.ActualLocationId,
                        Description = l.Description
                    };
                })
                .ToList();

            // The list is replaced wholesale; the grid is bound to it later in Load.
            _satirlar = new BindingList<PutAwayLineRow>(rows);
        }

        // =====================================================================
        // HELPERS
        // =====================================================================

        private string GenerateOrderNo(DateTime tarih)
        {
            // The number comes from the numberator for the PutAwayOrder key of the active company,
            // with a yearly reset. If that call throws, the error is traced and a time-based
            // number is returned instead.
            try
            {
                WelroRex.Core.Numbering.DocumentNumberRequest req = new WelroRex.Core.Numbering.DocumentNumberRequest
                {
                    DocumentKey = "PutAwayOrder",
                    CompanyId = MainForm.ActiveCompanyId,
                    ScopeKey = "GLOBAL",
                    DocumentDate = tarih,
                    ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly,
                    DefaultTemplate = "YE-{YYYY}-{SEQ:5}",
                    StartNumber = 1,
                    Step = 1
                };
                return new WelroRex.Core.Numbering.SqlServerDocumentNumberator().GetNext(MainForm.ConnectionString, req).Number;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
                // The fallback joins the document's year with the current time, e.g. a call at
                // 14:05:09 ends in -140509. Two calls in the same second give the same number.
                return string.Format("YE-{0:yyyy}-{1:HHmmss}", tarih, DateTime.Now);
            }
        }

        private void ConfigureGrid()
        {
            // Lines are editable only in Draft or InProgress, and only a draft gets the new-item
            // row at the bottom for adding lines.
            bool isDraft = _currentStatus == PutAwayOrderStatus.Draft;
            bool isInProgress = _currentStatus == PutAwayOrderStatus.InProgress;
            bool isEditable = isDraft || isInProgress;

            // Columns are cleared and rebuilt, so another call leaves exactly one set of columns.
            gridView.Columns.Clear();
            gridView.OptionsBehavior.Editable = isEditable;
            gridView.OptionsBehavior.ReadOnly = !isEditable;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ShowIndicator = true;
            gridView.OptionsView.ColumnAutoWidth = false;
            gridView.OptionsView.NewItemRowPosition = isDraft ? NewItemRowPosition.Bottom : NewItemRowPosition.None;
            gridView.OptionsBehavior.EditorShowMode = EditorShowMode.MouseUp;

            // Detaching before attaching keeps a single subscription if this method runs more than
            // once.
            gridView.InitNewRow -= GridView_InitNewRow;
            gridView.InitNewRow += GridView_InitNewRow;

            gridView.Columns.AddField("ID").Visible = false;
            gridView.Columns.AddField("ProductId").Visible = false;

            GridColumn colLineNo = gridView.Columns.AddVisible("LineNo", LanguageManager.T("Common.RowNo"));
            colLineNo.Width = 45;
            // Line numbers are assigned by code when a row is created or deleted, never typed.
            colLineNo.OptionsColumn.AllowEdit = false;
            colLineNo.OptionsColumn.FixedWidth = true;
            colLineNo.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;

            // ProductCode
            repoProductCode = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            repoProductCode.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            repoProductCode.Buttons[0].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
            repoProductCode.Buttons[0].ToolTip = LanguageManager.T("Form.Product.SelectProduct");
            // F3, Enter and the glyph button all open the same product search.
            repoProductCode.KeyDown += RepoProduct_KeyDown;
            repoProductCode.ButtonClick += RepoProduct_ButtonClick;
            gridControl.RepositoryItems.Add(repoProductCode);

            GridColumn colProductCode = gridView.Columns.AddVisible("ProductCode", LanguageManager.T("Entity.Product.Code"));
            colProductCode.Width = 110;
            colProductCode.ColumnEdit = repoProductCode;
            // Product code and name cells can be edited or even focused only in Draft.
            colProductCode.OptionsColumn.AllowEdit = isDraft;
            colProductCode.OptionsColumn.AllowFocus = isDraft;
            colProductCode.OptionsColumn.ReadOnly = !isDraft;

            // ProductName
            repoProductName = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            repoProductName.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            repoProductName.Buttons[0].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
            repoProductName.Buttons[0].ToolTip = LanguageManager.T("Form.Product.SelectProduct");
            repoProductName.KeyDown += RepoProduct_KeyDown;
            repoProductName.ButtonClick += RepoProduct_ButtonClick;
            gridControl.RepositoryItems.Add(repoProductName);

            GridColumn colProductName = gridView.Columns.AddVisible("ProductName", LanguageManager.T("Entity.Product.Name"));
            colProductName.Width = 280;
            colProductName.ColumnEdit = repoProductName;
            colProductName.OptionsColumn.AllowEdit = isDraft;
            colProductName.OptionsColumn.AllowFocus = isDraft;
            colProductName.OptionsColumn.ReadOnly = !isDraft;

            // Quantity (order qty — editable only in Draft)
            GridColumn colQty = gridView.Columns.AddVisible("Quantity", LanguageManager.T("Common.Quantity"));
            colQty.Width = 110;
            colQty.DisplayFormat.FormatType = FormatType.Numeric;
            // N3 shows three decimals, e.g. 12.5 shows as 12.500, with separators from the current
            // culture.
            colQty.DisplayFormat.FormatString = "N3";
            colQty.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            colQty.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colQty.OptionsColumn.AllowEdit = isDraft;
            colQty.OptionsColumn.ReadOnly = !isDraft;

            // PlacedQty (placed so far — editable only in InProgress)
            GridColumn colPlacedQty = gridView.Columns.AddVisible("PlacedQty", LanguageManager.T("Form.PutAwayOrder.PlacedQty"));
            colPlacedQty.Width = 110;
            colPlacedQty.DisplayFormat.FormatType = FormatType.Numeric;
            colPlacedQty.DisplayFormat.FormatString = "N3";
            colPlacedQty.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            colPlacedQty.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            // In progress this is the only editable quantity column; Quantity stays locked then.
            colPlacedQty.OptionsColumn.AllowEdit = isInProgress;
            colPlacedQty.OptionsColumn.ReadOnly = !isInProgress;

            // SuggestedLocationId (read-only)
            repoSuggestedLocation = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            repoSuggestedLocation.Columns.AddRange(new DevExpress.XtraEditors.Controls.LookUpColumnInfo[]
            {
                new DevExpress.XtraEditors.Controls.LookUpColumnInfo("FullPath", LanguageManager.T("Form.WarehouseLocation.FullPath"), 120),
                new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", LanguageManager.T("Form.WarehouseLocation.Name"), 120)
            });
            // The cell holds the location ID as its value and shows that location's full path; a
            // null ID shows as blank text.
            repoSuggestedLocation.DisplayMember = "FullPath";
            repoSuggestedLocation.ValueMember = "ID";
            repoSuggestedLocation.NullText = "";
            repoSuggestedLocation.ShowFooter = false;
            repoSuggestedLocation.ShowHeader = true;
            // The lookup itself is also read-only, on top of the column settings below, in every
            // status.
            repoSuggestedLocation.ReadOnly = true;
            gridControl.RepositoryItems.Add(repoSuggestedLocation);

            GridColumn colSugLoc = gridView.Columns.AddVisible("SuggestedLocationId", LanguageManager.T("Form.PutAwayOrder.SuggestedLocation"));
            colSugLoc.Width = 140;
            colSugLoc.ColumnEdit = repoSuggestedLocation;
            colSugLoc.OptionsColumn.AllowEdit = false;
            colSugLoc.OptionsColumn.ReadOnly = true;

            // ActualLocationId (lookup, editable only in InProgress)
            repoActualLocation = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            repoActualLocation.Columns.AddRange(new DevExpress.XtraEditors.Controls.LookUpColumnInfo[]
            {
                new DevExpress.XtraEditors.Controls.LookUpColumnInfo("FullPath", LanguageManager.T("Form.WarehouseLocation.FullPath"), 120),
                new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", LanguageManager.T("Form.WarehouseLocation.Name"), 120)
            });
            repoActualLocation.DisplayMember = "FullPath";
            repoActualLocation.ValueMember = "ID";
            repoActualLocation.NullText = "";
            repoActualLocation.ShowFooter = false;
            repoActualLocation.ShowHeader = true;
            gridControl.RepositoryItems.Add(repoActualLocation);

            GridColumn colActLoc = gridView.Columns.AddVisible("ActualLocationId", LanguageManager.T("Form.PutAwayOrder.ActualLocation"));
            colActLoc.Width = 140;
            colActLoc.ColumnEdit = repoActualLocation;
            // Choices come from the location list that RefreshLocationLookups set for the selected
            // warehouse.
            colActLoc.OptionsColumn.AllowEdit = isInProgress;
            colActLoc.OptionsColumn.ReadOnly = !isInProgress;

            // Description
            GridColumn colDesc = gridView.Columns.AddVisible("Description", LanguageManager.T("Common.Description"));
            colDesc.Width = 230;
            colDesc.OptionsColumn.AllowEdit = isDraft;
            colDesc.OptionsColumn.ReadOnly = !isDraft;

            // ProductCode value-changed → look up product
            gridView.CellValueChanged -= GridView_CellValueChanged;
            gridView.CellValueChanged += GridView_CellValueChanged;
        }

        private void GridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // Only product-code edits are handled; text typed into the name cell does not trigger
            // a lookup.
            if (e.Column?.FieldName != "ProductCode") return;

            PutAwayLineRow row = gridView.GetRow(e.RowHandle) as PutAwayLineRow;
            if (row == null) return;

            // Input is trimmed and compared, ignoring case, with both code and name, so typing a
            // product name into the code cell also works, e.g. "  abc " matches code "ABC". The
            // first hit in code-then-name cache order wins.
            string code = (e.Value as string ?? "").Trim();
            Product found = _productCache.FirstOrDefault(p =>
                string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(p.Name, code, StringComparison.OrdinalIgnoreCase));

            if (found != null)
            {
                // A match rewrites the code to the product's own spelling and fills the name and
                // ID.
                row.ProductId = found.ID;
                row.ProductCode = found.Code;
                row.ProductName = found.Name;
                gridView.RefreshRow(e.RowHandle);
            }
            else
            {
                // With no match, the ID is reset to 0 and the name cleared while the typed code
                // stays; ValidateForm then rejects the row for having no valid product.
                row.ProductId = 0;
                row.ProductName = "";
            }
        }

        private void EnsureRealRow()
        {
            try
            {
                // The search needs a real row object to write into. On the new-item row, a row is
                // appended to the list with the next line number and focus moves to it as the last
                // row.
                if (gridView.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    // The next number is max+1, not count+1, e.g. lines numbered 1, 2, 5 give 6;
                    // an empty list gives 1.
                    int nextLineNo = _satirlar.Count > 0 ? _satirlar.Max(x => x.LineNo) + 1 : 1;
                    _satirlar.Add(new PutAwayLineRow { LineNo = nextLineNo, Quantity = 0m });
                    gridControl.RefreshDataSource();
                    gridView.FocusedRowHandle = gridView.GetRowHandle(_satirlar.Count - 1);
                }
            }
            catch { }
        }

        private void RepoProduct_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.Return)
            {
                EnsureRealRow();
                OpenProductSearch();
            }
        }

        private void RepoProduct_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            EnsureRealRow();
            OpenProductSearch();
        }

        private void OpenProductSearch()
        {
            // Works on the focused row, which EnsureRealRow has already moved off the new-item row
            // if needed; without a row object nothing opens.
            int rowHandle = gridView.FocusedRowHandle;
            PutAwayLineRow row = gridView.GetRow(rowHandle) as PutAwayLineRow;
            if (row == null) return;

            // The dialog receives the cached products and the row's current code, or an empty
            // string when the code is null.
            using (ProductSearchDialog dlg = new ProductSearchDialog(_productCache, row.ProductCode ?? ""))
            {
                // Only an OK result with a selected product changes the row; cancelling leaves it
                // as it was.
                if (dlg.ShowDialog(this) == DialogResult.OK && dlg.SelectedProduct != null)
                {
                    row.ProductId = dlg.SelectedProduct.ID;
                    row.ProductCode = dlg.SelectedProduct.Code;
                    row.ProductName = dlg.SelectedProduct.Name;
                    gridView.RefreshRow(rowHandle);
                }
            }
        }

        private void GridView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            PutAwayLineRow newRow = gridView.GetRow(e.RowHandle) as PutAwayLineRow;
            if (newRow == null) return;

            // Same max+1 rule as EnsureRealRow, with a zero starting quantity.
            newRow.LineNo = _satirlar.Count > 0 ? _satirlar.Max(x => x.LineNo) + 1 : 1;
            newRow.Quantity = 0m;
        }

        private void BtnSatirSil_Click(object sender, EventArgs e)
        {
            PutAwayLineRow row = gridView.GetRow(gridView.FocusedRowHandle) as PutAwayLineRow;
            if (row == null) return;
            _satirlar.Remove(row);
            for (int i = 0; i < _satirlar.Count; i++)
                _satirlar[i].LineNo = i + 1;
        }

        private void BtnKaydet_Click(object sender, EventArgs e)
        {
            // Posts the value in the open cell editor to its row first, so the last edit is not
            // lost from the save.
            gridView.CloseEditor();

            // In-progress orders skip ValidateForm and send only line updates; every other status
            // goes through validation and a full save.
            if (_currentStatus == PutAwayOrderStatus.InProgress)
            {
                SaveInProgressUpdates();
                return;
            }

            string validationError;
            if (!ValidateForm(out validationError))
            {
                WelroRex.Helpers.BravatixMessageBox.ShowWarning(validationError);
                return;
            }
            Save();
        }

        private void SaveInProgressUpdates()
        {
            try
            {
                // Every row is sent with its current placed quantity and actual location.
                List<PutAwayOrderLineDto> dtos = _satirlar.Select(row => new PutAwayOrderLineDto
                {
                    LineNo = row.LineNo,
                    ProductId = row.ProductId,
                    Quantity = row.Quantity,
                    PlacedQty = row.PlacedQty,
                    SuggestedLocationId = row.SuggestedLocationId,
                    ActualLocationId = row.ActualLocationId,
                    Description = row.Description
                }).ToList();

                // An InvalidOperationException from the service is shown as a warning with its own
                // message; any other error uses the localized save-error text.
                _service.UpdatePlacedQuantities(_orderId, dtos, MainForm.ActiveUserLogin);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (InvalidOperationException ex)
            {
                WelroRex.Helpers.BravatixMessageBox.ShowWarning(ex.Message);
            }
            catch (Exception ex)
            {
                WelroRex.Helpers.BravatixMessageBox.ShowError(string.Format(WelroRex.Localization.LanguageManager.T("Validation.SaveError"), ex.Message));
            }
        }

        private bool ValidateForm(out string message)
        {
            // Checks run in order (at least one row, a warehouse, then each row's product and
            // quantity), and the first failure is returned. Row numbers in messages are 1-based
            // list positions, not LineNo.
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
            {
                // ProductId 0 is what an unmatched code or an untouched new row leaves behind.
                if (_satirlar[i].ProductId <= 0)
                {
                    message = string.Format(LanguageManager.T("Validation.InvalidProductOnRow"), i + 1);
                    return false;
                }
                // Quantity must be strictly positive; new rows start at 0, so a row left untouched
                // fails here.
                if (_satirlar[i].Quantity <= 0m)
                {
                    message = string.Format(LanguageManager.T("Validation.QuantityMustBePositiveOnRow"), i + 1);
                    return false;
                }
            }

            message = null;
            return true;
        }

        private void Save()
        {
            try
            {
                // The returned ID is not used; on success the form closes with OK.
                SaveAndGetId();
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (InvalidOperationException ex)
            {
                WelroRex.Helpers.BravatixMessageBox.ShowWarning(ex.Message);
            }
            catch (Exception ex)
            {
                WelroRex.Helpers.BravatixMessageBox.ShowError(string.Format(WelroRex.Localization.LanguageManager.T("Validation.SaveError"), ex.Message));
            }
        }

        private int SaveAndGetId()
        {
            // ID is 0 for a new order and the loaded order's ID otherwise.
            PutAwayOrder header = new PutAwayOrder
            {
                ID = _orderId,
                OrderNo = txtOrderNo.Text.Trim(),
                OrderDate = Convert.ToDateTime(dateOrderDate.EditValue),
                Description = txtAciklama.Text.Trim(),
                WarehouseId = _warehouseCache[cmbDepo.SelectedIndex].ID,
                RequestedBy = MainForm.ActiveUserLogin,
                CompanyId = MainForm.ActiveCompanyId.Value,
                CreatedBy = MainForm.ActiveUserLogin,
                UpdatedBy = MainForm.ActiveUserLogin
            };

            // Lines are sent in list order, without the row's ID.
            List<PutAwayOrderLineDto> lines = _satirlar.Select(row => new PutAwayOrderLineDto
            {
                LineNo = row.LineNo,
                ProductId = row.ProductId,
                Quantity = row.Quantity,
                PlacedQty = row.PlacedQty,
                SuggestedLocationId = row.SuggestedLocationId,
                ActualLocationId = row.ActualLocationId,
                Description = row.Description
            }).ToList();

            return _service.SaveOrder(header, lines);
        }

        // =====================================================================
        // INTERNAL ROW CLASS
        // =====================================================================

        public class PutAwayLineRow
        {
            /// <summary>
            /// 0 for rows created in this form; loaded rows carry the stored line ID, though the
            /// DTOs built on save do not include it.
            /// </summary>
            public int ID { get; set; }
            public int LineNo { get; set; }
            /// <summary>
            /// Stays 0 until a product is matched by code or name or picked in the search dialog.
            /// </summary>
            public int ProductId { get; set; }
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public decimal Quantity { get; set; }
            public decimal PlacedQty { get; set; }
            /// <summary>
            /// Nullable: a line may have no suggested or actual location yet, and the lookups show
            /// it as blank.
            /// </summary>
            public int? SuggestedLocationId { get; set; }
            public int? ActualLocationId { get; set; }
            public string Description { get; set; }
        }
    }
}

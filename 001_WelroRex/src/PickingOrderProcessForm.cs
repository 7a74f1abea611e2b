/*
 * Edits one picking order: a header with number, date, warehouse, description and status label
 * sits above a grid of lines, and a footer holds the save and cancel buttons. All controls are
 * built in code when the form is constructed. The Load handler fills the product and warehouse
 * caches first. It then either starts a new draft with a generated number or loads an existing
 * order through PickingOrderService, and only after that configures the grid and binds the line
 * list. The order's status decides what can be changed: a Draft order is fully editable and goes
 * through ValidateForm and SaveOrder, an InProgress order accepts only picked quantities and
 * actual locations sent through UpdatePickedQuantities, and any other status is shown read-only.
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
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Core.Numbering;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;

namespace WelroRex
{
    /// <summary>
    /// After a successful save in either mode the form closes with DialogResult.OK, which the
    /// caller can test; Cancel closes without setting it.
    /// </summary>
    public class PickingOrderProcessForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Zero means a new order; any other value is loaded on Load and sent back as the order ID
        /// when saving.
        /// </summary>
        private readonly int _orderId;
        /// <summary>
        /// Built from the main form's connection string; used to load the order and for both save
        /// paths.
        /// </summary>
        private readonly PickingOrderService _service;

        /// <summary>
        /// Set to Draft for a new order or read from the loaded order, then read by LoadExisting,
        /// ConfigureGrid and BtnKaydet_Click to choose the editable fields and the save path.
        /// </summary>
        private PickingOrderStatus _currentStatus;

        // Header alanları
        private LayoutControl layoutControl;
        private LayoutControlGroup Root;
        private TextEdit txtOrderNo;
        private DateEdit dateOrderDate;
        /// <summary>
        /// Items are added in the same order as _warehouseCache, so SelectedIndex is used directly
        /// as an index into that list; the two must stay aligned.
        /// </summary>
        private ComboBoxEdit cmbDepo;
        private TextEdit txtAciklama;
        /// <summary>
        /// Shows the status text; its colour is chosen per status in Load and LoadExisting.
        /// </summary>
        private LabelControl lblDurum;
        private LayoutControlItem lciOrderNo;
        private LayoutControlItem lciOrderDate;
        private LayoutControlItem lciDepo;
        private LayoutControlItem lciAciklama;
        private LayoutControlItem lciDurum;

        // Grid
        private GridControl gridControl;
        private GridView gridView;
        /// <summary>
        /// Grid data source; replaced on Load by an empty list or the loaded lines, and read by
        /// validation and both save paths.
        /// </summary>
        private BindingList<PickingLineRow> _satirlar;

        // Butonlar
        private SimpleButton btnKaydet;
        private SimpleButton btnIptal;
        private SimpleButton btnSatirSil;

        // RepositoryItem
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repoProductCode;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repoProductName;
        /// <summary>
        /// Active products ordered by code, then name; used for typed code lookups, the search
        /// dialog and filling code and name of loaded lines.
        /// </summary>
        private List<Product> _productCache;
        /// <summary>
        /// Active warehouses narrowed by the data scope; a warehouse's position in this list equals
        /// its position in cmbDepo.
        /// </summary>
        private List<Warehouse> _warehouseCache;

        // Lokasyon lookup'ları: depo seçildiğinde yüklenir
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repoSourceLocation;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repoActualLocation;

        // ── Constructors ──────────────────────────────────────────────────
        public PickingOrderProcessForm()
        {
            _orderId = 0;
            _service = new PickingOrderService(MainForm.ConnectionString);
            InitializeFormControls();
        }

        /// <summary>
        /// Opens an existing order; it is read in the Load handler, not here.
        /// </summary>
        public PickingOrderProcessForm(int orderId)
        {
            _orderId = orderId;
            _service = new PickingOrderService(MainForm.ConnectionString);
            InitializeFormControls();
        }

        // ── Layout ────────────────────────────────────────────────────────
        private void InitializeFormControls()
        {
            Text = LanguageManager.T("Form.PickingOrder.ProcessTitle");
            Size = new Size(980, 680);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(800, 500);

            // Build order matters for docking; BuildGrid moves its panel so the grid fills the
            // space left by header and footer.
            BuildHeaderLayout();
            BuildGrid();
            BuildFooterBar();

            // Loading waits for Load, so every control exists before queries and status logic run.
            Load += PickingOrderProcessForm_Load;
        }

        private void BuildHeaderLayout()
        {
            layoutControl = new LayoutControl { Dock = DockStyle.Top, Height = 110 };
            Root = layoutControl.Root;
            Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            Root.Padding = new DevExpress.XtraLayout.Utils.Padding(8, 8, 8, 4);
            Root.GroupBordersVisible = false;

            txtOrderNo = new TextEdit { StyleController = layoutControl };
            txtOrderNo.Properties.ReadOnly = true;

            dateOrderDate = new DateEdit { StyleController = layoutControl };
            dateOrderDate.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            dateOrderDate.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            dateOrderDate.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.DateTimeAdvancingCaret;
            dateOrderDate.Properties.Mask.EditMask = "dd.MM.yyyy";

            cmbDepo = new ComboBoxEdit { StyleController = layoutControl };
            cmbDepo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;

            txtAciklama = new TextEdit { StyleController = layoutControl };

            lblDurum = new LabelControl
            {
                AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical
            };
            lblDurum.Appearance.Font = new Font("Tahoma", 9f, FontStyle.Bold);
            lblDurum.Appearance.ForeColor = Color.OrangeRed;

            lciOrderNo = new LayoutControlItem { Text = LanguageManager.T("Form.PickingOrder.OrderNo") + ":", Control = txtOrderNo, Name = "lciOrderNo" };
            lciOrderDate = new LayoutControlItem { Text = LanguageManager.T("Form.PickingOrder.OrderDate") + ":", Control = dateOrderDate, Name = "lciOrderDate" };
            // Caption-less item so the status label sits in the first row beside number and date.
            lciDurum = new LayoutControlItem { Text = "", Control = lblDurum, Name = "lciDurum", TextVisible = false };
            lciDepo = new LayoutControlItem { Text = LanguageManager.T("Common.Warehouse") + ":", Control = cmbDepo, Name = "lciDepo" };
            lciAciklama = new LayoutControlItem { Text = LanguageManager.T("Common.Description") + ":", Control = txtAciklama, Name = "lciAciklama" };

            Root.BeginUpdate();
            Root.Items.Clear();
            Root.AddItem(lciOrderNo);
            Root.AddItem(lciOrderDate);
            Root.AddItem(lciDurum);
            // A borderless nested group places warehouse and description on a second row below the
            // first three items.
            var row2 = new LayoutControlGroup { Name = "grpRow2", TextVisible = false, GroupBordersVisible = false, Padding = new DevExpress.XtraLayout.Utils.Padding(0) };
            row2.AddItem(lciDepo);
            row2.AddItem(lciAciklama);
            Root.AddItem(row2);
            Root.EndUpdate();

            Controls.Add(layoutControl);
        }

        private void BuildGrid()
        {
            var panel = new Panel { Dock = DockStyle.Fill };

            var toolbar = new Panel { Dock = DockStyle.Top, Height = 36, Padding = new Padding(6, 4, 6, 4) };
            btnSatirSil = new SimpleButton { Text = LanguageManager.T("Common.DeleteRow"), Left = 6, Top = 4, Width = 100, Height = 28 };
            btnSatirSil.Click += BtnSatirSil_Click;
            toolbar.Controls.Add(btnSatirSil);

            gridControl = new GridControl { Dock = DockStyle.Fill };
            gridView = new GridView(gridControl) { Name = "gridViewPicking" };
            gridControl.MainView = gridView;
            gridControl.ViewCollection.Add(gridView);

            // WinForms docks from the highest child index down, so the Top toolbar (added second)
            // is placed first and the Fill grid takes the rest below it.
            panel.Controls.Add(gridControl);
            panel.Controls.Add(toolbar);
            Controls.Add(panel);
            // Index 0 makes this panel the last docked control of the form, so its Fill uses only
            // the space left by the Top header and the Bottom footer.
            Controls.SetChildIndex(panel, 0);
        }

        private void BuildFooterBar()
        {
            var panel = new Panel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(6, 6, 6, 6) };

            // LoadExisting renames this to a plain save for InProgress orders and disables it for
            // read-only statuses.
            btnKaydet = new SimpleButton { Text = LanguageManager.T("Common.SaveDraft"), Width = 150, Height = 30, Dock = DockStyle.Right };
            btnIptal = new SimpleButton { Text = LanguageManager.T("Common.Cancel"), Width = 80, Height = 30, Dock = DockStyle.Right };

            btnKaydet.Click += BtnKaydet_Click;
            btnIptal.Click += (s, e) => Close();

            // Both dock Right; btnIptal, at the higher index, is docked first at the right edge
            // and btnKaydet sits to its left.
            panel.Controls.Add(btnKaydet);
            panel.Controls.Add(btnIptal);
            Controls.Add(panel);
        }

        // ── Load ──────────────────────────────────────────────────────────
        private void PickingOrderProcessForm_Load(object sender, EventArgs e)
        {
            // Both caches must be filled before FillDepoCombo and before LoadExisting, which maps
            // warehouse and product IDs through them.
            LoadProductCache();
            LoadWarehouseCache();
            FillDepoCombo();

            // Depo değiştiğinde lokasyon lookup'larını güncelle
            cmbDepo.SelectedIndexChanged += (s, ev) =>
            {
                RefreshLocationLookups();
            };

            if (_orderId == 0)
            {
                dateOrderDate.EditValue = DateTime.Today;
                // The number is drawn from the numerator for today's date when the form opens, not
                // at save time.
                txtOrderNo.Text = GenerateOrderNo(DateTime.Today);
                _satirlar = new BindingList<PickingLineRow>();
                _currentStatus = PickingOrderStatus.Draft;
                lblDurum.Text = LanguageManager.T("Common.DraftStatus");
                lblDurum.Appearance.ForeColor = Color.OrangeRed;
            }
            else
            {
                LoadExisting();
            }

            // ConfigureGrid needs _currentStatus already set and creates the location editors that
            // the next call fills for the selected warehouse; binding the data source comes last.
            ConfigureGrid();
            RefreshLocationLookups();
            gridControl.DataSource = _satirlar;
        }

        private void LoadProductCache()
        {
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Only products whose Status flag is true are cached, so lines referring to other
                // products show no code or name.
                _productCache = ctx.products
                    .Where(p => p.Status)
                    .OrderBy(p => p.Code)
                    .ThenBy(p => p.Name)
                    .ToList();
            }
        }

        private void LoadWarehouseCache()
        {
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                _warehouseCache = ctx.warehouses
                    .Where(w => w.IsActive)
                    .OrderBy(w => w.Name)
                    .ToList();
            }
            // Scope filtresi
            var scope = MainForm.ActiveDataScope;
            // Filtering only applies to a restricted scope with at least one allowed ID; no scope,
            // full access or an empty allowed list keeps every active warehouse.
            if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds.Count > 0)
                _warehouseCache = _warehouseCache
                    .Where(w => scope.AllowedWarehouseIds.Contains(w.ID))
                    .ToList();
        }

        private void FillDepoCombo()
        {
            if (_warehouseCache == null) return;
            cmbDepo.Properties.Items.Clear();
            foreach (var w in _warehouseCache)
                cmbDepo.Properties.Items.Add(w.Name);
        }

        /// <summary>Seçili depoya ait lokasyonları repo item'lara yükler.</summary>
        private void RefreshLocationLookups()
        {
            // Without a selected warehouse nothing is queried and the editors keep whatever list
            // they had.
            if (cmbDepo.SelectedIndex < 0 || _warehouseCache == null)
                return;

            // Valid because cmbDepo items mirror _warehouseCache index by index.
            int warehouseId = _warehouseCache[cmbDepo.SelectedIndex].ID;
            List<WarehouseLocation> locations;
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Yalnızca seçili depoya ait aktif ve silinmemiş lokasyonlar
                locations = ctx.warehouseLocations
                    .Where(l => l.WarehouseId == warehouseId && !l.IsDeleted && l.IsActive)
                    .OrderBy(l => l.FullPath)
                    .ToList();
            }

            // Both editors share one list, so source and actual locations offer the same choices.
            if (repoSourceLocation != null)
                repoSourceLocation.DataSource = locations;

            if (repoActualLocation != null)
                repoActualLocation.DataSource = locations;
        }

        private void LoadExisting()
        {
            PickingOrder order = _service.LoadOrder(_orderId);
            // An unknown ID leaves _satirlar null and _currentStatus at its default; ValidateForm
            // treats a null list as having no rows.
            if (order == null) return;

            txtOrderNo.Text = order.OrderNo;
            dateOrderDate.EditValue = order.OrderDate;
            txtAciklama.Text = order.Description;
            _currentStatus = order.Status;

            // A stored warehouse that is inactive or outside the scope is not in the cache, so the
            // combo stays unselected.
            var selectedWarehouse = _warehouseCache?.FirstOrDefault(w => w.ID == order.WarehouseId);
            if (selectedWarehouse != null)
                cmbDepo.SelectedIndex = _warehouseCache.IndexOf(selectedWarehouse);

            // Depoyu seçtikten sonra lokasyonları doldur (grid hücre editörleri hazır olsun)
            RefreshLocationLookups();

            // Only Draft and InProgress are editable; Completed, Cancelled and any other value
            // take the read-only branch below.
            bool isReadOnly = _currentStatus != PickingOrderStatus.Draft
                           && _currentStatus != PickingOrderStatus.InProgress;

            switch (_currentStatus)
            {
                case PickingOrderStatus.Draft:
                    lblDurum.Text = LanguageManager.T("Common.DraftStatus");
                    lblDurum.Appearance.ForeColor = Color.OrangeRed;
                    break;
                case PickingOrderStatus.InProgress:
                    lblDurum.Text = LanguageManager.T("Common.InProgress");
                    lblDurum.Appearance.ForeColor = Color.DarkBlue;
                    break;
                case PickingOrderStatus.Completed:
                    lblDurum.Text = LanguageManager.T("Common.Completed");
                    lblDurum.Appearance.ForeColor = Color.DarkGreen;
                    break;
                case PickingOrderStatus.Cancelled:
                    lblDurum.Text = LanguageManager.T("Common.Cancelled");
                    lblDurum.Appearance.ForeColor = Color.Gray;
                    break;
                default:
                    lblDurum.Text = _currentStatus.ToString();
                    lblDurum.Appearance.ForeColor = Color.DarkBlue;
                    break;
            }

            // ConfigureGrid runs later and sets the grid's Editable flag again from the same
            // status, so the two agree.
            if (isReadOnly)
            {
                dateOrderDate.Properties.ReadOnly = true;
                txtAciklama.Properties.ReadOnly = true;
                cmbDepo.Enabled = false;
                btnSatirSil.Enabled = false;
                btnKaydet.Enabled = false;
                gridView.OptionsBehavior.Editable = false;
            }
            else if (_currentStatus == PickingOrderStatus.InProgress)
            {
                // InProgress keeps the grid and save button enabled but locks the header and row
                // deletion; ConfigureGrid then limits edits to picked quantity and actual
                // location.
                dateOrderDate.Properties.ReadOnly = true;
                txtAciklama.Properties.ReadOnly = true;
                cmbDepo.Enabled = false;
                btnSatirSil.Enabled = false;
                btnKaydet.Text = LanguageManager.T("Common.Save");
            }

            // Lines are shown in LineNo order; a null Lines collection yields an empty grid.
            var list = (order.Lines ?? new List<PickingOrderLine>())
                .OrderBy(l => l.LineNo)
                .Select(l =>
                {
                    // A product missing from the cache gives empty code and name, while ProductId
                    // keeps the stored value.
                    var product = _productCache?.FirstOrDefault(p => p.ID == l.ProductId);
                    return new PickingLineRow
                    {
                        ID = l.ID,
                        LineNo = l.LineNo,
                        ProductId = l.ProductId,
                        VariantId = l.VariantId,
                        ProductCode = product?.Code ?? "",
                        ProductName = product?.Name ?? "",
                        RequestedQty = l.RequestedQty,
                        PickedQty = l.PickedQty,
                        SourceLocationId = l.SourceLocationId,
                        ActualLocationId = l.ActualLocationId,
                        Description = l.Description
                    };
                }).ToList();
            _satirlar = new BindingList<PickingLineRow>(list);
        }

        private string GenerateOrderNo(DateTime tarih)
        {
            try
            {
                // Requests the next "PickingOrder" number for the active company under one global
                // scope, with yearly reset, start 1 and step 1; the template is passed as the
                // default for the numerator to use.
                return new SqlServerDocumentNumberator().GetNext(MainForm.ConnectionString,
                    new DocumentNumberRequest
                    {
                        DocumentKey = "PickingOrder",
                        CompanyId = MainForm.ActiveCompanyId,
                        ScopeKey = "GLOBAL",
                        DocumentDate = tarih,
                        ResetPolicy = DocumentNumberResetPolicy.Yearly,
                        DefaultTemplate = "TP-{YYYY}-{SEQ:5}",
                        StartNumber = 1,
                        Step = 1
                    }).Number;
            }
            catch (Exception ex)
            {
                // On any failure the error is traced and a number is built locally instead of
                // throwing to the caller.
                System.Diagnostics.Trace.TraceError(ex.ToString());
                // Fallback: prefix, four-digit year of the given date and the current time as
                // HHmmss, so a call at 14:30:05 ends in "-143005".
                return string.Format("TP-{0:yyyy}-{1:HHmmss}", tarih, DateTime.Now);
            }
        }

        private void ConfigureGrid()
        {
            // Clearing first rebuilds the whole column set from the current status on each call.
            gridView.Columns.Clear();
            // Here "pending" means Draft status.
            bool isPending = (_currentStatus == PickingOrderStatus.Draft);
            bool isInProgress = (_currentStatus == PickingOrderStatus.InProgress);

            // Any status other than Draft or InProgress makes the whole view non-editable.
            gridView.OptionsBehavior.Editable = isPending || isInProgress;
            gridView.OptionsBehavior.ReadOnly = !(isPending || isInProgress);
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ShowIndicator = true;
            gridView.OptionsView.ColumnAutoWidth = false;
            // InProgress modunda yeni satır ekleme kapalı
            gridView.OptionsView.NewItemRowPosition = isPending
                ? NewItemRowPosition.Bottom
                : NewItemRowPosition.None;

            gridView.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
            // Removing before adding keeps exactly one subscription if ConfigureGrid runs again.
            gridView.InitNewRow -= GridView_InitNewRow;
            gridView.InitNewRow += GridView_InitNewRow;

            gridView.Columns.AddField("ID").Visible = false;
            gridView.Columns.AddField("ProductId").Visible = false;

            var colLineNo = gridView.Columns.AddVisible("LineNo", LanguageManager.T("Common.RowNo"));
            colLineNo.Width = 45;
            // LineNo is assigned by code in InitNewRow, EnsureRealRow and row deletion, so the
            // cell can't be edited.
            colLineNo.OptionsColumn.AllowEdit = false;
            colLineNo.OptionsColumn.FixedWidth = true;
            colLineNo.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

            // The code and name editors share KeyDown and ButtonClick handlers, so either cell
            // opens the same product search.
            repoProductCode = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            repoProductCode.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            repoProductCode.Buttons[0].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
            repoProductCode.Buttons[0].ToolTip = LanguageManager.T("Form.Product.SelectProduct");
            repoProductCode.KeyDown += RepoProduct_KeyDown;
            repoProductCode.ButtonClick += RepoProduct_ButtonClick;
            gridControl.RepositoryItems.Add(repoProductCode);

            var colCode = gridView.Columns.AddVisible("ProductCode", LanguageManager.T("Entity.Product.Code"));
            colCode.Width = 110;
            colCode.ColumnEdit = repoProductCode;
            // Outside Draft the column also can't take focus, so keyboard navigation skips it.
            colCode.OptionsColumn.AllowEdit = isPending;
            colCode.OptionsColumn.AllowFocus = isPending;
            colCode.OptionsColumn.ReadOnly = !isPending;

            repoProductName = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            repoProductName.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            repoProductName.Buttons[0].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
            repoProductName.Buttons[0].ToolTip = LanguageManager.T("Form.Product.SelectProduct");
            repoProductName.KeyDown += RepoProduct_KeyDown;
            repoProductName.ButtonClick += RepoProduct_ButtonClick;
            gridControl.RepositoryItems.Add(repoProductName);

            var colName = gridView.Columns.AddVisible("ProductName", LanguageManager.T("Entity.Product.Name"));
            colName.Width = 240;
            colName.ColumnEdit = repoProductName;
            colName.OptionsColumn.AllowEdit = isPending;
            colName.OptionsColumn.AllowFocus = isPending;
            colName.OptionsColumn.ReadOnly = !isPending;

            // Talep Miktarı: yalnızca Pending'de düzenlenir, InProgress'te read-only
            var colReqQty = gridView.Columns.AddVisible("RequestedQty", LanguageManager.T("Form.PickingOrder.RequestedQty"));
            colReqQty.Width = 110;
            colReqQty.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            // N3 shows three decimals, so 2.5 appears as 2.500 with the current culture's
            // separators.
            colReqQty.DisplayFormat.FormatString = "N3";
            colReqQty.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colReqQty.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colReqQty.OptionsColumn.AllowEdit = isPending;
            colReqQty.OptionsColumn.ReadOnly = !isPending;

            // Toplanan Miktar: yalnızca InProgress'te düzenlenir
            var colPickedQty = gridView.Columns.AddVisible("PickedQty", LanguageManager.T("Form.PickingOrder.PickedQty"));
            colPickedQty.Width = 110;
            colPickedQty.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colPickedQty.DisplayFormat.FormatString = "N3";
            colPickedQty.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colPickedQty.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            // Picked quantity is editable only in InProgress, the reverse of requested quantity.
            colPickedQty.OptionsColumn.AllowEdit = isInProgress;
            colPickedQty.OptionsColumn.ReadOnly = !isInProgress;

            // Kaynak Lokasyon: yalnızca Pending'de düzenlenir
            repoSourceLocation = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            repoSourceLocation.Columns.AddRange(new DevExpress.XtraEditors.Controls.LookUpColumnInfo[]
            {
                new DevExpress.XtraEditors.Controls.LookUpColumnInfo("FullPath", LanguageManager.T("Form.WarehouseLocation.FullPath"), 120),
                new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name",     LanguageManager.T("Form.WarehouseLocation.Name"),     120),
            });
            // Cells store the location ID and display its FullPath; empty NullText leaves unset
            // cells blank.
            repoSourceLocation.DisplayMember = "FullPath";
            repoSourceLocation.ValueMember   = "ID";
            repoSourceLocation.NullText      = "";
            repoSourceLocation.ShowFooter    = false;
            repoSourceLocation.ShowHeader    = true;
            // The list of locations is assigned afterwards by RefreshLocationLookups for the
            // selected warehouse.
            gridControl.RepositoryItems.Add(repoSourceLocation);

            var colSourceLoc = gridView.Columns.AddVisible("SourceLocationId", LanguageManager.T("Form.PickingOrder.SourceLocation"));
            colSourceLoc.Width = 130;
            colSourceLoc.ColumnEdit = repoSourceLocation;
            colSourceLoc.OptionsColumn.AllowEdit = isPending;
            colSourceLoc.OptionsColumn.ReadOnly = !isPending;

            // Gerçek Lokasyon: yalnızca InProgress'te düzenlenir
            repoActualLocation = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            repoActualLocation.Columns.AddRange(new DevExpress.XtraEditors.Controls.LookUpColumnInfo[]
            {
                new DevExpress.XtraEditors.Controls.LookUpColumnInfo("FullPath", LanguageManager.T("Form.WarehouseLocation.FullPath"), 120),
                new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name",     LanguageManager.T("Form.WarehouseLocation.Name"),     120),
            });
            repoActualLocation.DisplayMember = "FullPath";
            repoActualLocation.ValueMember   = "ID";
            repoActualLocation.NullText      = "";
            repoActualLocation.ShowFooter    = false;
            repoActualLocation.ShowHeader    = true;
            gridControl.RepositoryItems.Add(repoActualLocation);

            var colActualLoc = gridView.Columns.AddVisible("ActualLocationId", LanguageManager.T("Form.PickingOrder.ActualLocation"));
            colActualLoc.Width = 130;
            colActualLoc.ColumnEdit = repoActualLocation;
            colActualLoc.OptionsColumn.AllowEdit = isInProgress;
            colActualLoc.OptionsColumn.ReadOnly = !isInProgress;

            var colDesc = gridView.Columns.AddVisible("Description", LanguageManager.T("Common.Description"));
            colDesc.Width = 200;
            // Line descriptions can change only in Draft.
            colDesc.OptionsColumn.AllowEdit = isPending;
            colDesc.OptionsColumn.ReadOnly = !isPending;

            gridView.CellValueChanged -= GridView_CellValueChanged;
            gridView.CellValueChanged += GridView_CellValueChanged;
        }

        /// <summary>
        /// Runs after a cell value is committed and reacts only to the ProductCode column; edits in
        /// the name column do not trigger a lookup here.
        /// </summary>
        private void GridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column?.FieldName != "ProductCode") return;
            var row = gridView.GetRow(e.RowHandle) as PickingLineRow;
            if (row == null) return;

            // The trimmed text is compared case-insensitively with both code and name, and the
            // first match in cache order wins; "abc-1" matches code "ABC-1" and the cell is
            // rewritten with the cached casing.
            var code = (e.Value as string ?? "").Trim();
            var found = _productCache.FirstOrDefault(p =>
                string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(p.Name, code, StringComparison.OrdinalIgnoreCase));

            if (found != null)
            {
                row.ProductId = found.ID;
                row.ProductCode = found.Code;
                row.ProductName = found.Name;
                gridView.RefreshRow(e.RowHandle);
            }
            else
            {
                // Ürün bulunamadı — ProductId'yi sıfırla. ValidateForm bu durumu yakalar.
                row.ProductId = 0;
                row.ProductName = "";
            }
        }

        /// <summary>
        /// Turns the grid's new-item row into a real list entry so the product search has a
        /// PickingLineRow to fill.
        /// </summary>
        private void EnsureRealRow()
        {
            // Any exception in these steps is discarded and the caller still goes on to open the
            // search.
            try
            {
                if (gridView.FocusedRowHandle == DevExpress.XtraGrid.GridControl.NewItemRowHandle)
                {
                    int nextLine = _satirlar.Count > 0 ? _satirlar.Max(x => x.LineNo) + 1 : 1;
                    _satirlar.Add(new PickingLineRow { LineNo = nextLine, RequestedQty = 0, PickedQty = 0 });
                    gridControl.RefreshDataSource();
                    // GetRowHandle maps the list index of the appended row to its grid handle,
                    // moving focus onto it.
                    gridView.FocusedRowHandle = gridView.GetRowHandle(_satirlar.Count - 1);
                }
            }
            catch { }
        }

        private void RepoProduct_KeyDown(object sender, KeyEventArgs e)
        {
            // F3 or Enter in either product cell opens the search for the focused row.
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
            int handle = gridView.FocusedRowHandle;
            var row = gridView.GetRow(handle) as PickingLineRow;
            if (row == null) return;

            // The dialog searches the cached products starting from the row's current code;
            // cancelling or closing without a selection leaves the row unchanged.
            using (var dlg = new ProductSearchDialog(_productCache, row.ProductCode ?? ""))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK && dlg.SelectedProduct != null)
                {
                    row.ProductId = dlg.SelectedProduct.ID;
                    row.ProductCode = dlg.SelectedProduct.Code;
                    row.ProductName = dlg.SelectedProduct.Name;
                    gridView.RefreshRow(handle);
                }
            }
        }

        /// <summary>
        /// Defaults for a row begun in the new-item row: LineNo follows the same max-plus-one rule
        /// as EnsureRealRow and both quantities start at zero.
        /// </summary>
        private void GridView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            var row = gridView.GetRow(e.RowHandle) as PickingLineRow;
            if (row == null) return;
            row.LineNo = _satirlar.Count > 0 ? _satirlar.Max(x => x.LineNo) + 1 : 1;
            row.RequestedQty = 0;
            row.PickedQty = 0;
        }

        private void BtnSatirSil_Click(object sender, EventArgs e)
        {
            var row = gridView.GetRow(gridView.FocusedRowHandle) as PickingLineRow;
            if (row == null) return;
            _satirlar.Remove(row);
            for (int i = 0; i < _satirlar.Count; i++)
                _satirlar[i].LineNo = i + 1;
        }

        private void BtnKaydet_Click(object sender, EventArgs e)
        {
            // Commits an open cell editor into the bound row, so the value being typed is part of
            // what is checked and saved.
            gridView.CloseEditor();

            // InProgress saves skip ValidateForm and go straight to the picked-quantity update.
            if (_currentStatus == PickingOrderStatus.InProgress)
            {
                SavePickedQuantities();
                return;
            }

            if (!ValidateForm(out string message))
            {
                BravatixMessageBox.ShowWarning(message);
                return;
            }

            Save();
        }

        /// <summary>
        /// Checks in order and stops at the first failure: no rows, no warehouse, then per row a
        /// missing product before a non-positive requested quantity; message is null only when all
        /// pass.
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
            for (int i = 0; i < _satirlar.Count; i++)
            {
                if (_satirlar[i].ProductId <= 0)
                {
                    // The row number in the message is the list position plus one, not the row's
                    // LineNo.
                    message = string.Format(LanguageManager.T("Validation.InvalidProductOnRow"), i + 1);
                    return false;
                }
                if (_satirlar[i].RequestedQty <= 0)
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
                // The returned ID is not used here; success sets DialogResult.OK and closes the
                // form.
                SaveAndGetId();
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (System.InvalidOperationException ex)
            {
                // InvalidOperationException messages are shown as warnings as they are; any other
                // exception goes through the localized SaveError format and the form stays open.
                BravatixMessageBox.ShowWarning(ex.Message);
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(string.Format(LanguageManager.T("Validation.SaveError"), ex.Message));
            }
        }

        private int SaveAndGetId()
        {
            // ID is _orderId, zero for a new order; the active login fills requester, creator and
            // updater, and the warehouse comes from the combo index checked by ValidateForm.
            var order = new PickingOrder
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

            // One DTO per grid row in list order, carrying LineNo, product, variant, quantities,
            // both locations and description.
            var lines = _satirlar.Select(row => new PickingOrderLineDto
            {
                LineNo = row.LineNo,
                ProductId = row.ProductId,
                VariantId = row.VariantId,
                RequestedQty = row.RequestedQty,
                PickedQty = row.PickedQty,
                SourceLocationId = row.SourceLocationId,
                ActualLocationId = row.ActualLocationId,
                Description = row.Description
            }).ToList();

            // Returns the ID the service reports for the saved order.
            return _service.SaveOrder(order, lines);
        }

        /// <summary>
        /// Sends the current lines of an InProgress order to UpdatePickedQuantities with the order
        /// ID and login; success closes with OK, and errors are shown the same way as in Save.
        /// </summary>
        private void SavePickedQuantities()
        {
            try
            {
                var lines = _satirlar.Select(row => new PickingOrderLineDto
                {
                    LineNo = row.LineNo,
                    ProductId = row.ProductId,
                    RequestedQty = row.RequestedQty,
                    PickedQty = row.PickedQty,
                    SourceLocationId = row.SourceLocationId,
                    ActualLocationId = row.ActualLocationId,
                    Description = row.Description
                }).ToList();

                _service.UpdatePickedQuantities(_orderId, lines, MainForm.ActiveUserLogin);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (System.InvalidOperationException ex)
            {
                BravatixMessageBox.ShowWarning(ex.Message);
            }
            catch (System.Exception ex)
            {
                BravatixMessageBox.ShowError(string.Format(LanguageManager.T("Validation.SaveError"), ex.Message));
            }
        }

        // ── Inner type ────────────────────────────────────────────────────
        public class PickingLineRow
        {
            /// <summary>
            /// Property names are used as FieldName strings in ConfigureGrid and
            /// GridView_CellValueChanged, so a rename must be made there too; ID is zero for rows
            /// added in this form.
            /// </summary>
            public int ID { get; set; }
            public int LineNo { get; set; }
            /// <summary>
            /// Zero or less marks a row without a valid product, which ValidateForm rejects.
            /// </summary>
            public int ProductId { get; set; }
            public int? VariantId { get; set; }
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public decimal RequestedQty { get; set; }
            public decimal PickedQty { get; set; }
            /// <summary>
            /// Hold location IDs matching the lookups' ValueMember; null shows as a blank cell.
            /// </summary>
            public int? SourceLocationId { get; set; }
            public int? ActualLocationId { get; set; }
            public string Description { get; set; }
        }
    }
}

/*
 * Edits one stock transfer order between warehouses in a DevExpress WinForms dialog: a header with
 * number, date, source and target warehouse and description, a grid of product lines, and footer
 * buttons to save a draft or approve. On Load the form caches active products and the user's
 * allowed active warehouses, fills both warehouse combos from that one warehouse list, and builds
 * the grid columns. It then either starts a new draft with a generated number or loads an existing
 * order through TransferOrderService. Combo positions are used as indexes into the warehouse cache
 * throughout, so the combo items and the cache must keep the same order. Saving validates header
 * and lines, maps grid rows to line DTOs and sends them to the service; approving saves first and
 * then approves the returned id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;

namespace WelroRex
{
    /// <summary>
    /// Form that creates a new transfer order or edits the one given by id; orders whose status is
    /// not Draft are shown read-only.
    /// </summary>
    public class TransferOrderProcessForm : XtraForm
    {
        private readonly int _orderId; // 0 = yeni
        /// <summary>
        /// Loads, saves and approves orders; each constructor builds it from the shared connection
        /// string.
        /// </summary>
        private readonly TransferOrderService _service;

        /// <summary>
        /// Starts as Draft and is replaced by the stored status in LoadExisting; ConfigureGrid
        /// reads it before that happens.
        /// </summary>
        private TransferOrderStatus _currentStatus = TransferOrderStatus.Draft;
        /// <summary>
        /// Id returned by the last successful save; once it is nonzero it is sent instead of
        /// _orderId, so later saves from this form carry the id the service returned.
        /// </summary>
        private int _savedOrderId;

        // Header
        private LayoutControl layoutControl;
        private LayoutControlGroup Root;
        private TextEdit txtOrderNo;
        private DateEdit dateOrderDate;
        private ComboBoxEdit cmbKaynakDepo;
        private ComboBoxEdit cmbHedefDepo;
        private TextEdit txtAciklama;
        private LabelControl lblDurum;

        private LayoutControlItem lciOrderNo;
        private LayoutControlItem lciOrderDate;
        private LayoutControlItem lciKaynakDepo;
        private LayoutControlItem lciHedefDepo;
        private LayoutControlItem lciAciklama;
        private LayoutControlItem lciDurum;

        // Grid
        private GridControl gridControl;
        private GridView gridView;
        /// <summary>
        /// Rows bound to the grid; created on Load for a new order or by LoadExisting, and left
        /// null when an existing order is not found.
        /// </summary>
        private BindingList<TransferLineRow> _satirlar;

        // Alt butonlar
        private SimpleButton btnKaydet;
        private SimpleButton btnOnayla;
        private SimpleButton btnIptal;
        private SimpleButton btnSatirSil;

        // Grid repository items
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repoProductCode;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repoProductName;
        /// <summary>
        /// Active products ordered by code then name, loaded once on Load; used for typed-code
        /// lookup and passed to the search dialog.
        /// </summary>
        private List<Product> _productCache;
        /// <summary>
        /// Active warehouses ordered by name and narrowed to the user's scope; item i of each
        /// warehouse combo is _warehouseCache[i].
        /// </summary>
        private List<Warehouse> _warehouseCache;
        /// <summary>
        /// Location lookups whose data sources are replaced each time the matching warehouse combo
        /// changes.
        /// </summary>
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repoSourceLocation;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repoTargetLocation;
        /// <summary>Form constructor — designer compatibility.</summary>
        public TransferOrderProcessForm()
        {
            // Parameterless constructor behaves like the new-order case.
            _orderId = 0;
            _service = new TransferOrderService(MainForm.ConnectionString);
            InitializeFormControls();
        }

        /// <summary>
        /// Opens the order with this id; passing 0 gives the same new-order behaviour as the
        /// parameterless constructor.
        /// </summary>
        public TransferOrderProcessForm(int orderId)
        {
            _orderId = orderId;
            _service = new TransferOrderService(MainForm.ConnectionString);
            InitializeFormControls();
        }

        /// <summary>
        /// Sets window properties and builds header, grid and footer; all database reads are left
        /// to the Load event.
        /// </summary>
        private void InitializeFormControls()
        {
            Text = LanguageManager.T("Form.TransferOrder.ProcessTitle");
            Size = new Size(980, 680);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(800, 500);

            BuildHeaderLayout();
            BuildGrid();
            BuildFooterBar();

            Load += TransferOrderProcessForm_Load;
        }

        private void BuildHeaderLayout()
        {
            // Fixed-height top band; the grid panel fills the space left between it and the
            // footer.
            layoutControl = new LayoutControl { Dock = DockStyle.Top, Height = 130 };
            Root = layoutControl.Root;
            Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            Root.Padding = new DevExpress.XtraLayout.Utils.Padding(8, 8, 8, 4);
            Root.GroupBordersVisible = false;

            txtOrderNo = new TextEdit { StyleController = layoutControl };
            // The number comes from GenerateOrderNo or from the stored order, so it cannot be
            // typed.
            txtOrderNo.Properties.ReadOnly = true;

            dateOrderDate = new DateEdit { StyleController = layoutControl };
            dateOrderDate.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            dateOrderDate.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            // The mask makes input follow the same day.month.year pattern as the display and edit
            // formats.
            dateOrderDate.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.DateTimeAdvancingCaret;
            dateOrderDate.Properties.Mask.EditMask = "dd.MM.yyyy";

            cmbKaynakDepo = new ComboBoxEdit { StyleController = layoutControl };
            // With the text editor disabled only listed names can be chosen, which keeps
            // SelectedIndex usable as a cache index.
            cmbKaynakDepo.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;

            cmbHedefDepo = new ComboBoxEdit { StyleController = layoutControl };
            cmbHedefDepo.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;

            txtAciklama = new TextEdit { StyleController = layoutControl };

            lblDurum = new LabelControl { AutoSizeMode = LabelAutoSizeMode.Horizontal };
            lblDurum.Appearance.Font = new Font("Tahoma", 9f, FontStyle.Bold);
            lblDurum.Appearance.ForeColor = Color.OrangeRed;

            lciOrderNo = new LayoutControlItem { Text = LanguageManager.T("Form.TransferOrder.OrderNo") + ":", Control = txtOrderNo, Name = "lciOrderNo" };
            lciOrderDate = new LayoutControlItem { Text = LanguageManager.T("Form.TransferOrder.OrderDate") + ":", Control = dateOrderDate, Name = "lciOrderDate" };
            // The status label has no caption; its text and colour are set on Load according to
            // the order status.
            lciDurum = new LayoutControlItem { Text = "", Control = lblDurum, Name = "lciDurum", TextVisible = false };
            lciKaynakDepo = new LayoutControlItem { Text = LanguageManager.T("Form.TransferOrder.SourceWarehouse") + ":", Control = cmbKaynakDepo, Name = "lciKaynakDepo" };
            lciHedefDepo = new LayoutControlItem { Text = LanguageManager.T("Form.TransferOrder.TargetWarehouse") + ":", Control = cmbHedefDepo, Name = "lciHedefDepo" };
            lciAciklama = new LayoutControlItem { Text = LanguageManager.T("Common.Description") + ":", Control = txtAciklama, Name = "lciAciklama" };

            // Satır 1: Sipariş No | Tarih | Durum
            Root.BeginUpdate();
            Root.Items.Clear();
            Root.AddItem(lciOrderNo);
            Root.AddItem(lciOrderDate);
            Root.AddItem(lciDurum);

            // Satır 2: Kaynak Depo | Hedef Depo
            var grpRow2 = new LayoutControlGroup
            {
                Name = "grpRow2", TextVisible = false,
                GroupBordersVisible = false,
                Padding = new DevExpress.XtraLayout.Utils.Padding(0)
            };
            grpRow2.AddItem(lciKaynakDepo);
            grpRow2.AddItem(lciHedefDepo);
            Root.AddItem(grpRow2);

            // Satır 3: Açıklama
            var grpRow3 = new LayoutControlGroup
            {
                Name = "grpRow3", TextVisible = false,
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
            var gridPanel = new System.Windows.Forms.Panel { Dock = DockStyle.Fill };

            var topBar = new System.Windows.Forms.Panel
            {
                Dock = DockStyle.Top, Height = 36,
                Padding = new System.Windows.Forms.Padding(6, 4, 6, 4)
            };
            btnSatirSil = new SimpleButton { Text = LanguageManager.T("Common.DeleteRow"), Left = 6, Top = 4, Width = 100, Height = 28 };

            btnSatirSil.Click += BtnSatirSil_Click;
            topBar.Controls.Add(btnSatirSil);

            gridControl = new GridControl { Dock = DockStyle.Fill };
            gridView = new GridView(gridControl) { Name = "gridViewTransfer" };
            gridControl.MainView = gridView;
            gridControl.ViewCollection.Add(gridView);

            gridPanel.Controls.Add(gridControl);
            // Added after the grid, the top bar gets the higher child index and docks first, so
            // the grid fills the area below it.
            gridPanel.Controls.Add(topBar);
            Controls.Add(gridPanel);
            // WinForms docks children from the highest index down, so moving the fill panel to
            // index 0 makes it dock last and take only what the header and footer leave.
            Controls.SetChildIndex(gridPanel, 0);
        }

        private void BuildFooterBar()
        {
            var footerPanel = new System.Windows.Forms.Panel
            {
                Dock = DockStyle.Bottom, Height = 44,
                Padding = new System.Windows.Forms.Padding(6, 6, 6, 6)
            };
            // All three buttons dock right; the last added (Cancel) docks first and sits
            // rightmost, giving Save, Approve, Cancel from left to right.
            btnKaydet = new SimpleButton { Text = LanguageManager.T("Common.SaveDraft"), Width = 150, Height = 30, Dock = DockStyle.Right };
            btnOnayla = new SimpleButton { Text = LanguageManager.T("Common.Approve"), Width = 110, Height = 30, Dock = DockStyle.Right };
            btnIptal = new SimpleButton { Text = LanguageManager.T("Common.Cancel"), Width = 80, Height = 30, Dock = DockStyle.Right };

            btnKaydet.Click += BtnKaydet_Click;
            btnOnayla.Click += BtnOnayla_Click;
            // Cancel closes without setting DialogResult.
            btnIptal.Click += (s, e) => Close();

            footerPanel.Controls.Add(btnKaydet);
            footerPanel.Controls.Add(btnOnayla);
            footerPanel.Controls.Add(btnIptal);
            Controls.Add(footerPanel);
        }

        /// <summary>
        /// Order matters: caches must exist before combos are filled and rows are mapped, and
        /// ConfigureGrid must create the location lookups before any combo selection refreshes
        /// them.
        /// </summary>
        private void TransferOrderProcessForm_Load(object sender, EventArgs e)
        {
            LoadProductCache();
            LoadWarehouseCache();
            FillDepoCombos();
            ConfigureGrid();

            // Attached after FillDepoCombos, so filling the combos runs no location query; the
            // selections made in LoadExisting do fire these handlers.
            cmbKaynakDepo.SelectedIndexChanged += (s, ev) => RefreshSourceLocationLookup();
            cmbHedefDepo.SelectedIndexChanged += (s, ev) => RefreshTargetLocationLookup();

            if (_orderId == 0)
            {
                dateOrderDate.EditValue = DateTime.Today;
                txtOrderNo.Text = GenerateOrderNo(DateTime.Today);
                _satirlar = new BindingList<TransferLineRow>();
                _currentStatus = TransferOrderStatus.Draft;
                lblDurum.Text = LanguageManager.T("Common.DraftStatus");
                lblDurum.Appearance.ForeColor = Color.OrangeRed;
            }
            else
            {
                LoadExisting();
            }
            // Bound after both branches so the grid sees whichever list was created; if
            // LoadExisting found no order this is null and the grid stays empty.
            gridControl.DataSource = _satirlar;
        }

        private void LoadProductCache()
        {
            // Status is a boolean flag; only products with it set are offered.
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                _productCache = ctx.products.Where(p => p.Status).OrderBy(p => p.Code).ThenBy(p => p.Name).ToList();
        }

        private void LoadWarehouseCache()
        {
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                _warehouseCache = ctx.warehouses.Where(w => w.IsActive).OrderBy(w => w.Name).ToList();

            // DG-7: filter warehouses by user's allowed scope
            var scope = MainForm.ActiveDataScope;
            // Filtering applies only for a limited scope with a non-empty id list; no scope, full
            // access or an empty list keeps every active warehouse.
            if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds.Count > 0)
                _warehouseCache = _warehouseCache.Where(w => scope.AllowedWarehouseIds.Contains(w.ID)).ToList();
        }

        /// <summary>
        /// Adds names in cache order so combo positions equal cache indexes; with a null cache both
        /// combos are left as they are.
        /// </summary>
        private void FillDepoCombos()
        {
            if (_warehouseCache == null) return;
            cmbKaynakDepo.Properties.Items.Clear();
            cmbHedefDepo.Properties.Items.Clear();
            foreach (var d in _warehouseCache)
            {
                cmbKaynakDepo.Properties.Items.Add(d.Name);
                cmbHedefDepo.Properties.Items.Add(d.Name);
            }
        }

        /// <summary>
        /// Reloads the source-location choices for the selected source warehouse: active,
        /// not-deleted locations ordered by full path. Location ids already stored in rows are left
        /// as they are.
        /// </summary>
        private void RefreshSourceLocationLookup()
        {
            if (cmbKaynakDepo.SelectedIndex < 0 || _warehouseCache == null) return;
            var depoId = _warehouseCache[cmbKaynakDepo.SelectedIndex].ID;
            List<WarehouseLocation> locs;
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                locs = ctx.warehouseLocations.Where(l => l.WarehouseId == depoId && !l.IsDeleted && l.IsActive).OrderBy(l => l.FullPath).ToList();
            // The null check covers a call made before ConfigureGrid has created the editor.
            if (repoSourceLocation != null) repoSourceLocation.DataSource = locs;
        }

        /// <summary>
        /// Same as RefreshSourceLocationLookup, for the target combo and lookup.
        /// </summary>
        private void RefreshTargetLocationLookup()
        {
            if (cmbHedefDepo.SelectedIndex < 0 || _warehouseCache == null) return;
            var depoId = _warehouseCache[cmbHedefDepo.SelectedIndex].ID;
            List<WarehouseLocation> locs;
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                locs = ctx.warehouseLocations.Where(l => l.WarehouseId == depoId && !l.IsDeleted && l.IsActive).OrderBy(l => l.FullPath).ToList();
            if (repoTargetLocation != null) repoTargetLocation.DataSource = locs;
        }

        /// <summary>
        /// Fills header, status and rows from the stored order. If the service returns null nothing
        /// is filled and _satirlar stays null, which ValidateForm reports as having no rows.
        /// </summary>
        private void LoadExisting()
        {
            var order = _service.LoadOrder(_orderId);
            if (order == null) return;

            txtOrderNo.Text = order.OrderNo;
            dateOrderDate.EditValue = order.OrderDate;
            txtAciklama.Text = order.Description;
            _currentStatus = order.Status;

            var kd = _warehouseCache?.FirstOrDefault(w => w.ID == order.SourceWarehouseId);
            // A warehouse missing from the cache (inactive or outside the user's scope) leaves its
            // combo unselected, and ValidateForm then asks for one.
            if (kd != null) cmbKaynakDepo.SelectedIndex = _warehouseCache.IndexOf(kd);

            var hd = _warehouseCache?.FirstOrDefault(w => w.ID == order.TargetWarehouseId);
            if (hd != null) cmbHedefDepo.SelectedIndex = _warehouseCache.IndexOf(hd);

            // These repeat the refresh after both selections are made; each returns early when its
            // combo has no selection.
            RefreshSourceLocationLookup();
            RefreshTargetLocationLookup();

            // Any status other than Draft locks header, buttons and grid; ConfigureGrid ran while
            // the status was still Draft, so the grid is made non-editable here.
            if (_currentStatus != TransferOrderStatus.Draft)
            {
                switch (_currentStatus)
                {
                    case TransferOrderStatus.Completed:
                        lblDurum.Text = LanguageManager.T("Common.Completed"); lblDurum.Appearance.ForeColor = Color.DarkGreen; break;
                    case TransferOrderStatus.Cancelled:
                        lblDurum.Text = LanguageManager.T("Common.Cancelled"); lblDurum.Appearance.ForeColor = Color.Gray; break;
                    default:
                        // Statuses without their own text show the enum name.
                        lblDurum.Text = _currentStatus.ToString(); lblDurum.Appearance.ForeColor = Color.DarkBlue; break;
                }
                dateOrderDate.Properties.ReadOnly = true;
                txtAciklama.Properties.ReadOnly = true;
                cmbKaynakDepo.Enabled = false;
                cmbHedefDepo.Enabled = false;
                btnSatirSil.Enabled = false;
                btnKaydet.Enabled = false;
                btnOnayla.Enabled = false;
                gridView.OptionsBehavior.Editable = false;
            }
            else
            {
                lblDurum.Text = LanguageManager.T("Common.DraftStatus");
                lblDurum.Appearance.ForeColor = Color.OrangeRed;
            }

            // Lines are sorted by LineNo and joined to the product cache for code and name; a
            // product not in the cache, such as an inactive one, shows empty code and name but
            // keeps its ProductId.
            var lines = (order.Lines ?? new List<TransferOrderLine>()).OrderBy(l => l.LineNo).Select(l =>
            {
                var product = _productCache?.FirstOrDefault(p => p.ID == l.ProductId);
                return new TransferLineRow
                {
                    ID = l.ID, LineNo = l.LineNo,
                    ProductId = l.ProductId,
                    ProductCode = product?.Code ?? "",
                    ProductName = product?.Name ?? "",
                    Quantity = l.Quantity,
                    Description = l.Description,
                    SourceLocationId = l.SourceLocationId,
                    TargetLocationId = l.TargetLocationId
                };
            }).ToList();
            _satirlar = new BindingList<TransferLineRow>(lines);
        }

        /// <summary>
        /// Asks the document numbering service for the next TransferOrder number of the active
        /// company, reset yearly; any exception gives a number built locally from the date instead.
        /// </summary>
        private string GenerateOrderNo(DateTime tarih)
        {
            try
            {
                var numberator = new WelroRex.Core.Numbering.SqlServerDocumentNumberator();
                var request = new WelroRex.Core.Numbering.DocumentNumberRequest
                {
                    DocumentKey = "TransferOrder",
                    CompanyId = MainForm.ActiveCompanyId,
                    ScopeKey = "GLOBAL",
                    DocumentDate = tarih,
                    ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly,
                    DefaultTemplate = "TE-{YYYY}-{SEQ:5}",
                    StartNumber = 1,
                    Step = 1
                };
                // Called on Load for new orders only.
                return numberator.GetNext(MainForm.ConnectionString, request).Number;
            }
            catch
            {
                // Keeps the template's prefix and year so the field has a value when the numbering
                // service fails.
                return $"TE-{tarih:yyyy}-{tarih:HHmmss}";
            }
        }

        /// <summary>
        /// Rebuilds every column and editor; the -=/+= pairs keep each handler attached once even
        /// if this runs again.
        /// </summary>
        private void ConfigureGrid()
        {
            gridView.Columns.Clear();
            // During Load this reads the initial Draft status, so new and existing orders both
            // start editable until LoadExisting decides otherwise.
            gridView.OptionsBehavior.Editable = _currentStatus == TransferOrderStatus.Draft;
            gridView.OptionsBehavior.ReadOnly = _currentStatus != TransferOrderStatus.Draft;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ShowIndicator = true;
            gridView.OptionsView.ColumnAutoWidth = false;
            // The bottom new-item row lets users append lines; GridView_InitNewRow gives them
            // numbers.
            gridView.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridView.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
            gridView.InitNewRow -= GridView_InitNewRow;
            gridView.InitNewRow += GridView_InitNewRow;

            // Hidden columns keep ID and ProductId in the view without showing them.
            gridView.Columns.AddField("ID").Visible = false;
            gridView.Columns.AddField("ProductId").Visible = false;

            var colLineNo = gridView.Columns.AddVisible("LineNo", LanguageManager.T("Common.RowNo"));
            colLineNo.Width = 45;
            // LineNo is set by code only.
            colLineNo.OptionsColumn.AllowEdit = false;
            colLineNo.OptionsColumn.FixedWidth = true;
            colLineNo.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

            // Code and name cells share the same editor setup: F3, Enter or the ellipsis button
            // opens the search dialog, while a typed value is resolved by
            // GridView_CellValueChanged for the code column only.
            repoProductCode = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            repoProductCode.TextEditStyle = TextEditStyles.Standard;
            repoProductCode.Buttons[0].Kind = ButtonPredefines.Ellipsis;
            repoProductCode.Buttons[0].ToolTip = LanguageManager.T("Form.Product.SelectProduct");
            repoProductCode.KeyDown += RepoProduct_KeyDown;
            repoProductCode.ButtonClick += RepoProduct_ButtonClick;
            gridControl.RepositoryItems.Add(repoProductCode);

            var colCode = gridView.Columns.AddVisible("ProductCode", LanguageManager.T("Entity.Product.Code"));
            colCode.Width = 110;
            colCode.ColumnEdit = repoProductCode;
            colCode.OptionsColumn.AllowEdit = true;
            colCode.OptionsColumn.AllowFocus = true;
            colCode.OptionsColumn.ReadOnly = false;

            repoProductName = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            repoProductName.TextEditStyle = TextEditStyles.Standard;
            repoProductName.Buttons[0].Kind = ButtonPredefines.Ellipsis;
            repoProductName.Buttons[0].ToolTip = LanguageManager.T("Form.Product.SelectProduct");
            repoProductName.KeyDown += RepoProduct_KeyDown;
            repoProductName.ButtonClick += RepoProduct_ButtonClick;
            gridControl.RepositoryItems.Add(repoProductName);

            var colName = gridView.Columns.AddVisible("ProductName", LanguageManager.T("Entity.Product.Name"));
            colName.Width = 280;
            colName.ColumnEdit = repoProductName;
            colName.OptionsColumn.AllowEdit = true;
            colName.OptionsColumn.AllowFocus = true;
            colName.OptionsColumn.ReadOnly = false;

            var colQty = gridView.Columns.AddVisible("Quantity", LanguageManager.T("Common.Quantity"));
            colQty.Width = 110;
            colQty.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            // Quantities are shown with three decimal places.
            colQty.DisplayFormat.FormatString = "N3";
            colQty.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colQty.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            // Lokasyon lookup (kaynak)
            repoSourceLocation = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            repoSourceLocation.Columns.AddRange(new[] {
                new LookUpColumnInfo("FullPath", LanguageManager.T("Form.WarehouseLocation.FullPath"), 120),
                new LookUpColumnInfo("Name", LanguageManager.T("Form.WarehouseLocation.Name"), 120)
            });
            // The lookup writes the location ID into the row and shows its full path; a blank
            // NullText leaves rows without a location empty.
            repoSourceLocation.DisplayMember = "FullPath";
            repoSourceLocation.ValueMember = "ID";
            repoSourceLocation.NullText = "";
            repoSourceLocation.ShowFooter = false;
            repoSourceLocation.ShowHeader = true;
            gridControl.RepositoryItems.Add(repoSourceLocation);

            var colSourceLoc = gridView.Columns.AddVisible("SourceLocationId", LanguageManager.T("Form.TransferOrder.SourceLocation"));
            colSourceLoc.Width = 120;
            colSourceLoc.ColumnEdit = repoSourceLocation;

            // Lokasyon lookup (hedef)
            repoTargetLocation = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            repoTargetLocation.Columns.AddRange(new[] {
                new LookUpColumnInfo("FullPath", LanguageManager.T("Form.WarehouseLocation.FullPath"), 120),
                new LookUpColumnInfo("Name", LanguageManager.T("Form.WarehouseLocation.Name"), 120)
            });
            repoTargetLocation.DisplayMember = "FullPath";
            repoTargetLocation.ValueMember = "ID";
            repoTargetLocation.NullText = "";
            repoTargetLocation.ShowFooter = false;
            repoTargetLocation.ShowHeader = true;
            gridControl.RepositoryItems.Add(repoTargetLocation);

            var colTargetLoc = gridView.Columns.AddVisible("TargetLocationId", LanguageManager.T("Form.TransferOrder.TargetLocation"));
            colTargetLoc.Width = 120;
            colTargetLoc.ColumnEdit = repoTargetLocation;

            var colDesc = gridView.Columns.AddVisible("Description", LanguageManager.T("Common.Description"));
            colDesc.Width = 230;

            // Detach before attach so repeated configuration does not run the handler twice.
            gridView.CellValueChanged -= GridView_CellValueChanged;
            gridView.CellValueChanged += GridView_CellValueChanged;
        }

        /// <summary>
        /// Resolves a typed product code. The text is trimmed and compared case-insensitively to
        /// both code and name, taking the first match in cache order: typing "abc" finds a product
        /// coded "ABC" and stores the code as "ABC". With no match the id is reset to 0 and the
        /// name cleared while the typed code stays, so ValidateForm rejects that row.
        /// </summary>
        private void GridView_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            if (e.Column?.FieldName != "ProductCode") return;
            var row = gridView.GetRow(e.RowHandle) as TransferLineRow;
            if (row == null) return;
            var code = (e.Value as string ?? "").Trim();
            var product = _productCache.FirstOrDefault(p =>
                string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(p.Name, code, StringComparison.OrdinalIgnoreCase));
            if (product != null)
            {
                row.ProductId = product.ID; row.ProductCode = product.Code; row.ProductName = product.Name;
                gridView.RefreshRow(e.RowHandle);
            }
            else { row.ProductId = 0; row.ProductName = ""; }
        }

        /// <summary>
        /// When the focused row is the grid's new-item placeholder, adds a real row to the list
        /// with the next line number and focuses it, so OpenProductSearch has a TransferLineRow to
        /// write to. Any exception is swallowed and focus stays where it was.
        /// </summary>
        private void EnsureRealRow()
        {
            try
            {
                if (gridView.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    int nextLineNo = _satirlar.Count > 0 ? _satirlar.Max(x => x.LineNo) + 1 : 1;
                    _satirlar.Add(new TransferLineRow { LineNo = nextLineNo, Quantity = 0 });
                    gridControl.RefreshDataSource();
                    // The last list item is the row just added.
                    gridView.FocusedRowHandle = gridView.GetRowHandle(_satirlar.Count - 1);
                }
            }
            catch { }
        }

        /// <summary>
        /// F3 or Enter in a product cell opens the search dialog, adding a real row first if the
        /// new-item row has focus.
        /// </summary>
        private void RepoProduct_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.Return)
            {
                EnsureRealRow();
                OpenProductSearch();
            }
        }

        /// <summary>
        /// The ellipsis button works the same way as F3 or Enter.
        /// </summary>
        private void RepoProduct_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            EnsureRealRow();
            OpenProductSearch();
        }

        /// <summary>
        /// Works on the focused row and does nothing if it is not a TransferLineRow. The row's
        /// current code seeds the dialog, and only an OK result with a selected product changes the
        /// row.
        /// </summary>
        private void OpenProductSearch()
        {
            int rowHandle = gridView.FocusedRowHandle;
            var row = gridView.GetRow(rowHandle) as TransferLineRow;
            if (row == null) return;

            using (var dlg = new ProductSearchDialog(_productCache, row.ProductCode ?? ""))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK && dlg.SelectedProduct != null)
                {
                    row.ProductId = dlg.SelectedProduct.ID;
                    row.ProductCode = dlg.SelectedProduct.Code;
                    row.ProductName = dlg.SelectedProduct.Name;
                    gridView.RefreshRow(rowHandle);
                }
            }
        }

        /// <summary>
        /// Numbers rows started from the new-item row the same way as EnsureRealRow and gives them
        /// zero quantity, which ValidateForm rejects until a positive value is entered.
        /// </summary>
        private void GridView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            var row = gridView.GetRow(e.RowHandle) as TransferLineRow;
            if (row == null) return;
            row.LineNo = _satirlar.Count > 0 ? _satirlar.Max(x => x.LineNo) + 1 : 1;
            row.Quantity = 0;
        }

        private void BtnSatirSil_Click(object sender, EventArgs e)
        {
            var row = gridView.GetRow(gridView.FocusedRowHandle) as TransferLineRow;
            if (row == null) return;
            _satirlar.Remove(row);
            for (int i = 0; i < _satirlar.Count; i++) _satirlar[i].LineNo = i + 1;
        }

        /// <summary>
        /// CloseEditor commits the value still in an open cell before validation reads the rows.
        /// </summary>
        private void BtnKaydet_Click(object sender, EventArgs e)
        {
            gridView.CloseEditor();
            if (!ValidateForm(out string msg)) { BravatixMessageBox.ShowWarning(msg, null); return; }
            Save();
        }

        /// <summary>
        /// Saves the current form contents first, then approves the saved id and shows the id
        /// returned by the approval. An InvalidOperationException message is shown as a warning and
        /// any other exception as a save error; the form stays open on failure and closes with OK
        /// on success.
        /// </summary>
        private void BtnOnayla_Click(object sender, EventArgs e)
        {
            gridView.CloseEditor();
            if (!ValidateForm(out string msg)) { BravatixMessageBox.ShowWarning(msg, null); return; }

            // Nothing is saved if the user declines the confirmation.
            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.TransferOrder.ApproveConfirm"), txtOrderNo.Text), null))
                return;

            try
            {
                int id = SaveAndGetId();
                int fisId = _service.ApproveOrder(id, MainForm.ActiveUserLogin);
                BravatixMessageBox.ShowSuccess(string.Format(LanguageManager.T("Form.TransferOrder.ApproveSuccess"), fisId), null);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (InvalidOperationException ex)
            {
                BravatixMessageBox.ShowWarning(ex.Message, null);
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(string.Format(LanguageManager.T("Validation.SaveError"), ex.Message), null);
            }
        }

        /// <summary>
        /// Checks in order: at least one row, both warehouses chosen, then for each row a product,
        /// a positive quantity and, when source and target are the same warehouse, two different
        /// locations. It stops at the first failure; row numbers in messages are 1-based list
        /// positions, not LineNo values.
        /// </summary>
        private bool ValidateForm(out string message)
        {
            if (_satirlar == null || _satirlar.Count == 0)
            {
                message = LanguageManager.T("Validation.AtLeastOneRow");
                return false;
            }
            if (cmbKaynakDepo.SelectedIndex < 0)
            {
                message = LanguageManager.T("Validation.SelectWarehouse");
                return false;
            }
            if (cmbHedefDepo.SelectedIndex < 0)
            {
                message = LanguageManager.T("Validation.SelectTargetWarehouse");
                return false;
            }

            // Both combos map position for position to the cache, so equal indexes mean the same
            // warehouse.
            bool sameWarehouse = cmbKaynakDepo.SelectedIndex == cmbHedefDepo.SelectedIndex;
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
                if (sameWarehouse)
                {
                    // Aynı depo transferi: kaynak ve hedef lokasyon zorunlu, birbirinden farklı olmalı
                    if (_satirlar[i].SourceLocationId == null || _satirlar[i].TargetLocationId == null)
                    {
                        message = string.Format(LanguageManager.T("Form.TransferOrder.SameWarehouseNeedsLocations"), i + 1);
                        return false;
                    }
                    if (_satirlar[i].SourceLocationId == _satirlar[i].TargetLocationId)
                    {
                        message = string.Format(LanguageManager.T("Form.TransferOrder.SameLocationError"), i + 1);
                        return false;
                    }
                }
            }
            message = null;
            return true;
        }

        /// <summary>
        /// Saves and closes with OK; on failure shows the message and keeps the form open.
        /// </summary>
        private void Save()
        {
            try { SaveAndGetId(); DialogResult = DialogResult.OK; Close(); }
            catch (InvalidOperationException ex) { BravatixMessageBox.ShowWarning(ex.Message, null); }
            catch (Exception ex) { BravatixMessageBox.ShowError(string.Format(LanguageManager.T("Validation.SaveError"), ex.Message), null); }
        }

        /// <summary>
        /// Builds the header entity from the controls and the line DTOs from the grid rows, sends
        /// both to the service and keeps the returned id. It expects ValidateForm to have passed,
        /// since it indexes the cache by combo position and converts the date editor value
        /// directly.
        /// </summary>
        private int SaveAndGetId()
        {
            var order = new TransferOrder
            {
                ID = _savedOrderId != 0 ? _savedOrderId : _orderId,
                OrderNo = txtOrderNo.Text.Trim(),
                OrderDate = Convert.ToDateTime(dateOrderDate.EditValue),
                Description = txtAciklama.Text.Trim(),
                SourceWarehouseId = _warehouseCache[cmbKaynakDepo.SelectedIndex].ID,
                TargetWarehouseId = _warehouseCache[cmbHedefDepo.SelectedIndex].ID,
                RequestedBy = MainForm.ActiveUserLogin,
                CompanyId = MainForm.ActiveCompanyId.Value,
                CreatedBy = MainForm.ActiveUserLogin,
                UpdatedBy = MainForm.ActiveUserLogin
            };

            // LineNo values are taken from the rows as set by new-row numbering and by renumbering
            // after deletes.
            var lines = _satirlar.Select(row => new TransferOrderLineDto
            {
                LineNo = row.LineNo,
                ProductId = row.ProductId,
                Quantity = row.Quantity,
                Description = row.Description,
                SourceLocationId = row.SourceLocationId,
                TargetLocationId = row.TargetLocationId
            }).ToList();

            _savedOrderId = _service.SaveOrder(order, lines);
            return _savedOrderId;
        }

        /// <summary>
        /// Grid row for one line: stored ids, product code and name for display, and nullable
        /// location ids matching the lookup editors' value member.
        /// </summary>
        public class TransferLineRow
        {
            public int ID { get; set; }
            public int LineNo { get; set; }
            public int ProductId { get; set; }
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public decimal Quantity { get; set; }
            public string Description { get; set; }
            public int? SourceLocationId { get; set; }
            public int? TargetLocationId { get; set; }
        }
    }
}

/*
 * A cashier point-of-sale screen. When the form loads it creates the cart list, fills the
 * warehouse and customer selectors from the database, builds the cart and stock grid columns,
 * wires the buttons and keys, and reads all barcodes into memory. A code entered in the barcode
 * box and confirmed with Enter goes to ProcessBarcode. Every change the cart list reports triggers
 * RecalculateTotals. The payment buttons either open the cash or card panel or call
 * CompleteSaleWithPayment directly. The selected warehouse, firm and bank ids, _grandTotal and the
 * barcode dictionary are form-level state shared by these handlers.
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
using WelroRex.Core.Models;
using WelroRex.Data;
using WelroRex.Helpers;
using WinPoint = System.Drawing.Point;

namespace WelroRex.Forms
{
    /// <summary>
    /// Cashier POS Form.
    /// Barcode scan → Cart → Payment.
    /// </summary>
    public partial class POSCashierForm : DevExpress.XtraEditors.XtraForm
    {
        #region Constants

        private const int FavoriteSlotCount = 20;

        #endregion

        #region Fields

        /// <summary>
        /// Created in OnLoad and bound as gridCart's DataSource. Its ListChanged handler
        /// recalculates totals, so adding, removing or resetting items refreshes them; edits inside
        /// an item raise ListChanged only if POSCartItem sends property change notifications, as
        /// BindingList requires.
        /// </summary>
        private BindingList<POSCartItem> _cartItems;
        /// <summary>
        /// Set to the first warehouse in InitializeWarehouseSelector and then kept in step by the
        /// lookup's EditValueChanged handler. It stays null when there is no active company or no
        /// warehouse, or when the edit value is not an int.
        /// </summary>
        private int? _selectedWarehouseId;
        /// <summary>
        /// Written only inside the two firm lookup handlers, and only when their SelectedIds
        /// differed, taking the id of whichever lookup the user changed.
        /// </summary>
        private int? _selectedFirmId;
        private int? _selectedKasaId;
        private int? _selectedBankId;
        private decimal _receivedAmount;
        private bool _isProcessing;
        /// <summary>
        /// Re-entrancy guard for the two firm lookups. Setting one lookup's SelectedId raises its
        /// SelectedValueChanged, and that handler must return at once instead of writing back to
        /// the lookup that started the change.
        /// </summary>
        private bool _isFirmSyncing;
        /// <summary>
        /// Read when the exact-amount button is clicked, not when the handler is wired, so it gives
        /// the total at the moment of the click.
        /// </summary>
        private decimal _grandTotal;
        /// <summary>
        /// Keyed by barcode text and filled once per form load by LoadBarcodeCache. If loading
        /// fails it is replaced by an empty dictionary, so after OnLoad it is not null.
        /// </summary>
        private Dictionary<string, BarcodeHelper.BarcodeResult> _barcodeCache;
        private FavoriteSlot[] _favoriteSlots;

        #endregion

        #region Controls

        private IContainer components;
        private PanelControl panelHeader;
        private LabelControl lblFormTitle;
        private LabelControl lblWarehouse;
        private LookUpEdit lookUpWarehouse;
        private LabelControl lblFirm;
        /// <summary>
        /// Both firm edits point at the same firm. One searches and displays by code, the other by
        /// name, and the handlers in InitializeFirmLookup keep their SelectedId equal.
        /// </summary>
        private WelroRex.Controls.Lookup.FirmLookupButtonEdit lookUpFirmCode;
        private WelroRex.Controls.Lookup.FirmLookupButtonEdit lookUpFirmName;
        private LabelControl lblDate;
        private LabelControl lblCashier;
        private PanelControl panelRight;
        private PanelControl panelBarcode;
        private TextEdit txtBarcode;
        private LabelControl lblBarcodeHint;
        private SimpleButton btnManualSearch;
        private PanelControl panelStockInfo;
        private LabelControl lblStockTitle;
        private GridControl gridStockInfo;
        private GridView gridViewStockInfo;
        private PanelControl panelTotals;
        private LabelControl lblSubTotalCaption;
        private LabelControl lblSubTotal;
        private LabelControl lblVatCaption;
        private LabelControl lblVatTotal;
        private LabelControl lblGrandTotalCaption;
        private LabelControl lblGrandTotal;
        private PanelControl panelActions;
        private SimpleButton btnCompleteSale;
        private SimpleButton btnRemoveItem;
        private SimpleButton btnCancelSale;
        private SimpleButton btnNewSale;
        private PanelControl panelFavorites;
        private LabelControl lblFavoritesTitle;
        private FlowLayoutPanel flowFavorites;
        private PanelControl panelLeft;
        private GridControl gridCart;
        private GridView gridViewCart;
        private PanelControl panelPaymentOverlay;
        private PanelControl panelPaymentBox;
        private LabelControl lblPaymentTitle;
        private LabelControl lblPaymentAmount;
        private SimpleButton btnPayCash;
        private SimpleButton btnPayCard;
        private SimpleButton btnPayCredit;
        private SimpleButton btnPayCancel;
        private PanelControl panelCashPayment;
        private LabelControl lblCashPaymentTitle;
        private LabelControl lblCashTotal;
        private LabelControl lblReceivedCaption;
        private TextEdit txtReceivedAmount;
        private SimpleButton btnQuick50;
        private SimpleButton btnQuick100;
        private SimpleButton btnQuick200;
        private SimpleButton btnQuick500;
        private SimpleButton btnExactAmount;
        private LabelControl lblChangeCaption;
        private LabelControl lblChangeAmount;
        private SimpleButton btnConfirmCash;
        private SimpleButton btnCashBack;
        private PanelControl panelCardPayment;
        private LabelControl lblCardPaymentTitle;
        private LabelControl lblCardTotal;
        private LabelControl lblSelectBank;
        private LookUpEdit lookUpBank;
        private SimpleButton btnConfirmCard;
        private SimpleButton btnCardBack;

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeComponent must run first because ApplyLocalization writes into the controls it
        /// creates. Database access is left to OnLoad, so constructing the form does not query
        /// anything.
        /// </summary>
        public POSCashierForm()
        {
            InitializeComponent();
            ApplyLocalization();
        }

        /// <summary>
        /// Replaces designer texts with LanguageManager.T lookups under "Form.POS." keys. Grid
        /// column captions are set separately in InitializeCartGrid and InitializeStockGrid, and
        /// the payment sub-panel labels are not set here.
        /// </summary>
        private void ApplyLocalization()
        {
            lblFormTitle.Text = Localization.LanguageManager.T("Form.POS.Title");
            lblWarehouse.Text = Localization.LanguageManager.T("Form.POS.Warehouse");
            lookUpWarehouse.Properties.NullText = Localization.LanguageManager.T("Form.POS.SelectWarehouse");
            lblFirm.Text = Localization.LanguageManager.T("Form.POS.Customer");
            lblBarcodeHint.Text = Localization.LanguageManager.T("Form.POS.BarcodeHint");
            lblStockTitle.Text = Localization.LanguageManager.T("Form.POS.StockTitle");
            lblSubTotalCaption.Text = Localization.LanguageManager.T("Form.POS.SubTotal");
            lblVatCaption.Text = Localization.LanguageManager.T("Form.POS.Vat");
            lblGrandTotalCaption.Text = Localization.LanguageManager.T("Form.POS.GrandTotal");
            btnCompleteSale.Text = Localization.LanguageManager.T("Form.POS.CompleteSale");
            btnRemoveItem.Text = Localization.LanguageManager.T("Form.POS.RemoveItem");
            btnCancelSale.Text = Localization.LanguageManager.T("Form.POS.CancelSale");
            btnNewSale.Text = Localization.LanguageManager.T("Form.POS.NewSale");
            btnManualSearch.Text = Localization.LanguageManager.T("Form.POS.ManualSearch");
            lblPaymentTitle.Text = Localization.LanguageManager.T("Form.POS.PaymentTitle");
            btnPayCash.Text = Localization.LanguageManager.T("Form.POS.PayCash");
            btnPayCard.Text = Localization.LanguageManager.T("Form.POS.PayCard");
            btnPayCredit.Text = Localization.LanguageManager.T("Form.POS.PayCredit");
            btnPayCancel.Text = Localization.LanguageManager.T("Form.POS.PayCancel");
            lblFavoritesTitle.Text = Localization.LanguageManager.T("Form.POS.FavoritesTitle");
        }

        #endregion

        #region Initialization

        protected override void OnLoad(EventArgs e)
        {
            // base.OnLoad raises the Load event to any subscribers before the setup below runs.
            base.OnLoad(e);

            _cartItems = new BindingList<POSCartItem>();
            // Subscribed before the list is bound or filled, so no cart change can happen without
            // a total recalculation.
            _cartItems.ListChanged += (s, ev) => RecalculateTotals();

            InitializeWarehouseSelector();
            InitializeFirmLookup();
            // The columns must exist before gridCart.DataSource is assigned below, so the grid
            // shows these fields rather than generating its own columns.
            InitializeCartGrid();
            InitializeStockGrid();
            InitializeFavorites();
            WireUpEvents();
            // Runs last and, on success, overwrites the window Text with the count of loaded
            // barcodes.
            LoadBarcodeCache();

            // Captured once at load; the label does not update afterwards.
            lblDate.Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
            // Falls back to the operating-system user name when no application user name is set.
            lblCashier.Text = MainForm.ActiveUserName ?? Environment.UserName;
            gridCart.DataSource = _cartItems;

            // Focus barcode input
            txtBarcode.Focus();
        }

        /// <summary>
        /// Without an active company it returns early. The lookup then has no data source and no
        /// EditValueChanged handler, and _selectedWarehouseId stays null.
        /// </summary>
        private void InitializeWarehouseSelector()
        {
            if (MainForm.ActiveCompanyId == null)
                return;

            var companyId = MainForm.ActiveCompanyId.Value;
            List<WarehouseSelectionItem> warehouses;

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Only warehouses that are not deleted, are active and belong to the active
                // company are listed, sorted by name. The query projects to an anonymous type and
                // materializes it before building DisplayText, so the null-or-whitespace check and
                // string joining run in memory. For example, Code "D01" and Name "Main" give "D01
                // - Main", and a blank Code gives just "Main".
                warehouses = db.warehouses
                    .Where(w => !w.IsDeleted && w.IsActive && w.CompanyId == companyId)
                    .OrderBy(w => w.Name)
                    .Select(w => new
                    {
                        ID = w.ID,
                        Code = w.Code,
                        Name = w.Name
                    })
                    .ToList()
                    .Select(w => new WarehouseSelectionItem
                    {
                        ID = w.ID,
                        DisplayText = string.IsNullOrWhiteSpace(w.Code)
                            ? w.Name
                            : w.Code + " - " + w.Name
                    })
                    .ToList();
            }

            lookUpWarehouse.Properties.DataSource = warehouses;
            lookUpWarehouse.Properties.DisplayMember = "DisplayText";
            lookUpWarehouse.Properties.ValueMember = "ID";
            // An empty list disables the selector, leaving no warehouse chosen.
            lookUpWarehouse.Enabled = warehouses.Count > 0;

            // Attached before the initial EditValue is set, so the preselection below also passes
            // through this handler with the same id.
            lookUpWarehouse.EditValueChanged += (s, e) =>
            {
                // A boxed int is taken as the id. Null or any other type clears the selection.
                if (lookUpWarehouse.EditValue is int warehouseId)
                    _selectedWarehouseId = warehouseId;
                else
                    _selectedWarehouseId = null;
            };

            // Preselects the first warehouse in name order. FirstOrDefault cannot return null here
            // because Count is above zero.
            if (warehouses.Count > 0)
            {
                var firstWarehouse = warehouses.FirstOrDefault();
                _selectedWarehouseId = firstWarehouse?.ID;
                if (_selectedWarehouseId.HasValue)
                {
                    lookUpWarehouse.EditValue = _selectedWarehouseId.Value;
                }
            }
        }

        /// <summary>
        /// Builds two data sources on the same connection and company id, one searching by code and
        /// one by name. Any exception thrown during setup is shown as an error and the form keeps
        /// loading, with the firm lookups possibly unbound.
        /// </summary>
        private void InitializeFirmLookup()
        {
            try
            {
                lookUpFirmCode.DataSource = new WelroRex.Controls.Lookup.FirmLookupDataSource(
                    MainForm.ConnectionString,
                    WelroRex.Controls.Lookup.FirmSearchMode.Code,
                    MainForm.ActiveCompanyId);
                lookUpFirmCode.DisplayMode = WelroRex.Controls.Lookup.LookupDisplayMode.Code;

                lookUpFirmName.DataSource = new WelroRex.Controls.Lookup.FirmLookupDataSource(
                    MainForm.ConnectionString,
                    WelroRex.Controls.Lookup.FirmSearchMode.Name,
                    MainForm.ActiveCompanyId);
                lookUpFirmName.DisplayMode = WelroRex.Controls.Lookup.LookupDisplayMode.Name;

                // Sync across the two firm lookups when selection changes
                lookUpFirmCode.SelectedValueChanged += (s, e) =>
                {
                    // Stops the echo from the name lookup when this handler itself has just set
                    // its SelectedId.
                    if (_isFirmSyncing) return;
                    // Example: the user picks firm 7 in the code box while the name box holds 3.
                    // The flag is set, the name box becomes 7 and its handler returns early,
                    // _selectedFirmId becomes 7, and the flag is cleared. If both already hold 7,
                    // nothing is written.
                    if (lookUpFirmCode.SelectedId != lookUpFirmName.SelectedId)
                    {
                        _isFirmSyncing = true;
                        lookUpFirmName.SelectedId = lookUpFirmCode.SelectedId;
                        _selectedFirmId = lookUpFirmCode.SelectedId;
                        _isFirmSyncing = false;
                    }
                };

                lookUpFirmName.SelectedValueChanged += (s, e) =>
                {
                    // Mirror of the code-box handler for changes made in the name box.
                    if (_isFirmSyncing) return;
                    if (lookUpFirmName.SelectedId != lookUpFirmCode.SelectedId)
                    {
                        _isFirmSyncing = true;
                        lookUpFirmCode.SelectedId = lookUpFirmName.SelectedId;
                        _selectedFirmId = lookUpFirmName.SelectedId;
                        _isFirmSyncing = false;
                    }
                };
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(
                    Localization.LanguageManager.T("Form.POS.FirmLookupError") + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the cart columns from scratch, binding each one by field name to a POSCartItem
        /// property. Only Quantity and UnitPrice allow editing; the other visible columns are
        /// read-only. ProductId and UnitId are added as hidden columns.
        /// </summary>
        private void InitializeCartGrid()
        {
            gridViewCart.Columns.Clear();

            var colLineNr = gridViewCart.Columns.AddField("LineNr");
            colLineNr.Caption = Localization.LanguageManager.T("Form.POS.CartLineNr");
            colLineNr.VisibleIndex = 0;
            colLineNr.Width = 50;
            colLineNr.OptionsColumn.AllowEdit = false;
            colLineNr.OptionsColumn.FixedWidth = true;
            colLineNr.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;

            var colProductCode = gridViewCart.Columns.AddField("ProductCode");
            colProductCode.Caption = Localization.LanguageManager.T("Form.POS.CartProductCode");
            colProductCode.VisibleIndex = 1;
            colProductCode.Width = 80;
            colProductCode.OptionsColumn.AllowEdit = false;
            colProductCode.OptionsColumn.FixedWidth = true;

            var colProductName = gridViewCart.Columns.AddField("ProductName");
            colProductName.Caption = Localization.LanguageManager.T("Form.POS.CartProductName");
            colProductName.VisibleIndex = 2;
            colProductName.Width = 300;
            colProductName.OptionsColumn.AllowEdit = false;

            var colQty = gridViewCart.Columns.AddField("Quantity");
            colQty.Caption = Localization.LanguageManager.T("Form.POS.CartQuantity");
            colQty.VisibleIndex = 3;
            colQty.Width = 110;
            colQty.OptionsColumn.AllowEdit = true;
            colQty.DisplayFormat.FormatType = FormatType.Numeric;
            colQty.DisplayFormat.FormatString = "N2";
            // Quantity and LineTotal use a larger bold font.
            colQty.AppearanceCell.Font = new Font("Tahoma", 12, FontStyle.Bold);
            colQty.AppearanceCell.Options.UseFont = true;

            var colUnit = gridViewCart.Columns.AddField("UnitName");
            colUnit.Caption = Localization.LanguageManager.T("Form.POS.CartUnit");
            colUnit.VisibleIndex = 4;
            colUnit.Width = 70;
            colUnit.OptionsColumn.AllowEdit = false;

            var colUnitPrice = gridViewCart.Columns.AddField("UnitPrice");
            colUnitPrice.Caption = Localization.LanguageManager.T("Form.POS.CartUnitPrice");
            colUnitPrice.VisibleIndex = 5;
            colUnitPrice.Width = 100;
            colUnitPrice.OptionsColumn.AllowEdit = true;
            colUnitPrice.DisplayFormat.FormatType = FormatType.Numeric;
            colUnitPrice.DisplayFormat.FormatString = "N2";

            var colVatRate = gridViewCart.Columns.AddField("VatRate");
            colVatRate.Caption = Localization.LanguageManager.T("Form.POS.CartVatRate");
            colVatRate.VisibleIndex = 6;
            colVatRate.Width = 60;
            colVatRate.OptionsColumn.AllowEdit = false;
            colVatRate.DisplayFormat.FormatType = FormatType.Numeric;
            // VAT rate shows with no decimals, while amounts and quantity use two.
            colVatRate.DisplayFormat.FormatString = "N0";

            var colLineTotal = gridViewCart.Columns.AddField("LineTotal");
            colLineTotal.Caption = Localization.LanguageManager.T("Form.POS.CartLineTotal");
            colLineTotal.VisibleIndex = 7;
            colLineTotal.Width = 120;
            colLineTotal.OptionsColumn.AllowEdit = false;
            colLineTotal.DisplayFormat.FormatType = FormatType.Numeric;
            colLineTotal.DisplayFormat.FormatString = "N2";
            colLineTotal.AppearanceCell.Font = new Font("Tahoma", 12, FontStyle.Bold);
            colLineTotal.AppearanceCell.Options.UseFont = true;

            var colLineTotalWithVat = gridViewCart.Columns.AddField("LineTotalWithVat");
            colLineTotalWithVat.Caption = Localization.LanguageManager.T("Form.POS.CartLineTotalWithVat");
            colLineTotalWithVat.VisibleIndex = 8;
            colLineTotalWithVat.Width = 120;
            colLineTotalWithVat.OptionsColumn.AllowEdit = false;
            colLineTotalWithVat.DisplayFormat.FormatType = FormatType.Numeric;
            colLineTotalWithVat.DisplayFormat.FormatString = "N2";

            // Hidden
            var colProductId = gridViewCart.Columns.AddField("ProductId");
            colProductId.Visible = false;
            var colUnitId = gridViewCart.Columns.AddField("UnitId");
            colUnitId.Visible = false;

            // Moving, filtering and sorting are turned off, so rows appear in the same order as
            // _cartItems and their LineNr values.
            gridViewCart.OptionsCustomization.AllowColumnMoving = false;
            gridViewCart.OptionsCustomization.AllowFilter = false;
            gridViewCart.OptionsCustomization.AllowSort = false;
            gridViewCart.OptionsView.ShowGroupPanel = false;
            gridViewCart.OptionsView.ShowIndicator = false;
            // There is no new-item row, so lines can enter the cart only through code, not by
            // typing into the grid.
            gridViewCart.OptionsView.NewItemRowPosition = NewItemRowPosition.None;
            gridViewCart.FocusRectStyle = DrawFocusRectStyle.RowFocus;

            // Edits, editor opening and cell clicks are handled by the GridViewCart handlers.
            gridViewCart.CellValueChanged += GridViewCart_CellValueChanged;
            gridViewCart.ShowingEditor += GridViewCart_ShowingEditor;
            gridViewCart.RowCellClick += GridViewCart_RowCellClick;
        }

        /// <summary>
        /// Defines only two columns, WarehouseName and Qty with two decimals. The grid's data
        /// source is not assigned here.
        /// </summary>
        private void InitializeStockGrid()
        {
            gridViewStockInfo.Columns.Clear();
            var col1 = gridViewStockInfo.Columns.AddField("WarehouseName");
            col1.Caption = Localization.LanguageManager.T("Form.POS.StockWarehouse");
            col1.VisibleIndex = 0;
            var col2 = gridViewStockInfo.Columns.AddField("Qty");
            col2.Caption = Localization.LanguageManager.T("Form.POS.StockQty");
            col2.VisibleIndex = 1;
            col2.DisplayFormat.FormatType = FormatType.Numeric;
            col2.DisplayFormat.FormatString = "N2";
        }

        /// <summary>
        /// Cash and card open their own sub-panels before a sale is completed. The credit button
        /// calls CompleteSaleWithPayment with AcikHesap directly, with no extra step.
        /// </summary>
        private void WireUpEvents()
        {
            // Barcode input
            txtBarcode.KeyDown += TxtBarcode_KeyDown;

            // Buttons
            btnManualSearch.Click += BtnManualSearch_Click;
            btnCompleteSale.Click += BtnCompleteSale_Click;
            btnRemoveItem.Click += BtnRemoveItem_Click;
            btnCancelSale.Click += BtnCancelSale_Click;
            btnNewSale.Click += BtnNewSale_Click;

            // Payment buttons
            btnPayCash.Click += (s, e) => ShowCashPaymentPanel();
            btnPayCard.Click += (s, e) => ShowCardPaymentPanel();
            // Completes the sale on open account right away; there is no received-amount or bank
            // step.
            btnPayCredit.Click += (s, e) => CompleteSaleWithPayment(PaymentMethod.AcikHesap);
            btnPayCancel.Click += (s, e) => HidePaymentPanel();

            // Quick cash buttons
            btnQuick50.Click += (s, e) => SetReceivedAmount(50);
            // The quick buttons set fixed received amounts of 50, 100, 200 and 500. The
            // exact-amount button uses the grand total at the time of the click.
            btnQuick100.Click += (s, e) => SetReceivedAmount(100);
            btnQuick200.Click += (s, e) => SetReceivedAmount(200);
            btnQuick500.Click += (s, e) => SetReceivedAmount(500);
            btnExactAmount.Click += (s, e) => SetReceivedAmount(_grandTotal);

            // Cash confirm
            btnConfirmCash.Click += (s, e) => CompleteSaleWithPayment(PaymentMethod.Nakit);
            // Returns from the cash panel to the method choice without completing anything.
            btnCashBack.Click += (s, e) => SwitchPaymentPanel(PaymentPanel.Method);

            // Amount changed
            txtReceivedAmount.EditValueChanged += (s, e) => CalculateChange();

            // Card confirm
            btnConfirmCard.Click += (s, e) => ConfirmCardPayment();
            // Card confirmation goes through ConfirmCardPayment, while back returns to the method
            // choice.
            btnCardBack.Click += (s, e) => SwitchPaymentPanel(PaymentPanel.Method);

            // Re-centres the visible payment panel whenever the form or the overlay changes size.
            Resize += (s, e) => CenterActivePaymentPanel();
            panelPaymentOverlay.Resize += (s, e) => CenterActivePaymentPanel();
        }

        /// <summary>
        /// All barcodes are read into memory once, so each scan is a dictionary lookup. On failure
        /// the dictionary is set to empty so later lookups still work, and the error is shown.
        /// </summary>
        private void LoadBarcodeCache()
        {
            try
            {
                _barcodeCache = BarcodeHelper.LoadAllBarcodes(MainForm.ConnectionString);
                // The localized text is used as a format string with the barcode count as its
                // first argument.
                Text = string.Format(Localization.LanguageManager.T("Form.POS.BarcodeLoaded"), _barcodeCache.Count);
            }
            catch (Exception ex)
            {
                _barcodeCache = new Dictionary<string, BarcodeHelper.BarcodeResult>();
                BravatixMessageBox.ShowError(Localization.LanguageManager.T("Form.POS.BarcodeLoadError") + ":\n" + ex.Message);
            }
        }

        #endregion

        #region Barcode Input

        /// <summary>
        /// Handles only Enter, which closes a typed or scanned code. Other keys pass through
        /// unchanged.
        /// </summary>
        private void TxtBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Surrounding spaces are trimmed, so "  ABC123 " is processed as "ABC123". A blank
                // or all-space entry is skipped.
                var code = txtBarcode.Text.Trim();
                if (!string.IsNullOrEmpty(code))
                {
                    ProcessBarcode(code);
                }

                // The box is cleared and refocused even when the code was empty, so the next scan
                // starts in a clean field.
                txtBarcode.Text = string.Empty;
                txtBarcode.Focus();
                // Marking the key handled and suppressing the key press stops the Enter from being
                // processed further by the control or the form.
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }
        #endregion
    }
}

/*
 * Edits one product in a form derived from BaseProcessForm. It shows general, stock, unit,
 * barcode, attribute, variant, serial/lot and user-defined info data, with most collections held
 * in BindingLists that the DevExpress grids bind to. LoadData loads the shared lookup data on
 * every open. It fills the per-product lists only when ID is above zero; a new record gets fresh
 * empty lists. SaveRecord copies the editor values onto the single shared product entity and
 * upserts it in its own SuiteDbContext. It writes the generated key back into ID and then runs the
 * child save steps. Category choices move between the database and the checked combo box as a
 * comma-separated string of ids.
 */
using DevExpress.XtraEditors;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex
{
    public partial class ProductProcessForm : BaseProcessForm
    {
        protected override string FormHelpKey => "ProductProcess";

        /// <summary>
        /// Wraps the base class's RecordId, so this property and RecordId always hold the same
        /// value. SaveRecord writes the database key back through it, which turns a new record into
        /// an existing one after its first save.
        /// </summary>
        public int ID
        {
            get { return RecordId; }
            set { RecordId = value; }
        }

        List<Category> categories = new List<Category>();
        /// <summary>
        /// The one entity instance this form edits. SaveRecord overwrites its fields from the
        /// editors on every save, and after the first save it carries its assigned ID, so
        /// AddOrUpdate matches the existing row instead of inserting again.
        /// </summary>
        Product product = new Product();
        private readonly string _initialProductName;
        /// <summary>
        /// Created in the constructor from the main connection string, so it exists before LoadData
        /// or SaveRecord run.
        /// </summary>
        private ProductService _productService;
        private List<UdiLookupItem> _udiLookupList;

        // Yeni koleksiyonlar
        private BindingList<ProductUnitViewModel> productUnits;
        /// <summary>
        /// These lists are either filled by their Load methods for an existing product or replaced
        /// in LoadData for a new one. Each grid is bound to the instance present at that time, so a
        /// list replaced later must be bound to its grid again or the grid keeps showing the old
        /// one.
        /// </summary>
        private BindingList<ProductUnitConversionViewModel> productConversions;
        private BindingList<ProductBarcodeViewModel> productBarcodes;
        private BindingList<ProductAttributeViewModel> productAttributes;
        private BindingList<VariantGroupViewModel> _variantGroups;
        private BindingList<VariantViewModel> _variants;

        // Ürün Öz Bilgileri (UDI)
        private BindingList<UdiGridItem> _udiItems = new BindingList<UdiGridItem>();

        // Seri/Lot Numaraları
        private BindingList<SerialLotViewModel> serialLotItems;
        /// <summary>
        /// May be null; SaveRecord checks it before it reads the tax class, and leaves TaxClassId
        /// untouched when it is missing.
        /// </summary>
        private LookUpEdit cmbTaxClass;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemTaxClass;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The constructor calls InitializeComponent before it touches any of these controls, so
        /// code that uses them must run after that call.
        /// </summary>
        private DevExpress.XtraTab.XtraTabControl xtraTabControl1;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageGeneral;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageStock;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageUnits;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageBarcodes;
        private TextEdit teProductCode;
        private TextEdit teProductName;
        private ToggleSwitch toggleSwitchStatus;
        private SpinEdit spPrice;
        private CheckedComboBoxEdit lookUpEditCategory;
        private CheckedComboBoxEdit checkedComboBoxFirms;
        private TextEdit teUnit;
        private TextEdit txtSalesAccountCode;
        private TextEdit txtPurchaseAccountCode;
        private TextEdit txtInventoryAccountCode;
        private ComboBoxEdit cmbTrackingType;
        private SpinEdit spMinimumStock;
        private SpinEdit spMaximumStock;
        private SpinEdit spReorderPoint;
        private SpinEdit spAverageCost;
        private LabelControl lblCurrentStockValue;
        private LabelControl lblTurnoverValue;
        private GroupControl groupControlUnits;
        private SimpleButton btnAddUnit;
        private SimpleButton btnDeleteUnit;
        private SimpleButton btnManageUnits;
        private DevExpress.XtraGrid.GridControl gridControlUnits;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewUnits;
        private DevExpress.XtraGrid.Columns.GridColumn colUnitId;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryItemLookUpEditUnit;
        private DevExpress.XtraGrid.Columns.GridColumn colIsBaseUnit;
        private GroupControl groupControlConversions;
        private SimpleButton btnAddConversion;
        private SimpleButton btnDeleteConversion;
        private DevExpress.XtraGrid.GridControl gridControlConversions;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewConversions;
        private DevExpress.XtraGrid.Columns.GridColumn colFromUnitId;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryItemLookUpEditFromUnit;
        private DevExpress.XtraGrid.Columns.GridColumn colConversionRate;
        private DevExpress.XtraGrid.Columns.GridColumn colToUnitId;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryItemLookUpEditToUnit;
        private DevExpress.XtraGrid.Columns.GridColumn colDescription;
        private GroupControl groupControlBarcodes;
        private SimpleButton btnAddBarcode;
        private SimpleButton btnDeleteBarcode;
        private DevExpress.XtraGrid.GridControl gridControlBarcodes;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewBarcodes;
        private DevExpress.XtraGrid.Columns.GridColumn colBarcodeUnitId;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryItemLookUpEditBarcodeUnit;
        private DevExpress.XtraGrid.Columns.GridColumn colBarcode;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageAttributes;
        private Panel panelAttributesTop;
        private SimpleButton btnManageAttributes;
        private DevExpress.XtraGrid.GridControl gridControlAttributes;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewAttributes;
        private DevExpress.XtraGrid.Columns.GridColumn colAttrName;
        private DevExpress.XtraGrid.Columns.GridColumn colAttrValue;
        private DevExpress.XtraGrid.Columns.GridColumn colAttrDataType;
        private DevExpress.XtraGrid.Columns.GridColumn colAttrRequired;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBoxAttrValue;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEditAttrBool;
        private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit repositoryItemDateEditAttr;
        private DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit repositoryItemSpinEditAttr;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEditAttr;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageSerialLot;
        private Panel panelSerialLotTop;
        private SimpleButton btnAddSerialLot;
        private SimpleButton btnDeleteSerialLot;
        private DevExpress.XtraGrid.GridControl gridControlSerialLot;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewSerialLot;
        private DevExpress.XtraGrid.Columns.GridColumn colSerialLotNumber;
        private DevExpress.XtraGrid.Columns.GridColumn colSerialLotStatus;
        private DevExpress.XtraGrid.Columns.GridColumn colSerialLotWarehouse;
        private DevExpress.XtraGrid.Columns.GridColumn colSerialLotDescription;
        private DevExpress.XtraGrid.Columns.GridColumn colSerialLotExpiry;
        private DevExpress.XtraLayout.LayoutControl layoutControlGeneral;
        private DevExpress.XtraLayout.LayoutControlGroup lcgGeneralRoot;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemCategory;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemProductCode;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemProductName;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemPrice;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemUnit;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemStatus;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemFirms;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemTrackingType;
        private DevExpress.XtraLayout.LayoutControlGroup layoutGroupAccounting;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemSalesAccount;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemPurchaseAccount;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemInventoryAccount;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceGeneral;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageVariants;
        private Panel panelVariantsTop;
        private CheckEdit chkHasVariants;
        private SimpleButton btnGenerateVariants;
        private SimpleButton btnApplyTemplate;
        private SimpleButton btnManageTemplates;
        private GroupControl groupControlVariantGroups;
        private Panel panelVariantGroupsTop;
        private SimpleButton btnAddVariantGroup;
        private SimpleButton btnDeleteVariantGroup;
        private DevExpress.XtraGrid.GridControl gridControlVariantGroups;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewVariantGroups;
        private DevExpress.XtraGrid.Columns.GridColumn colVGName;
        private DevExpress.XtraGrid.Columns.GridColumn colVGValues;
        private GroupControl groupControlVariants;
        private Panel panelVariantsGridTop;
        private SimpleButton btnDeleteVariant;
        private DevExpress.XtraGrid.GridControl gridControlVariants;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewVariants;
        private DevExpress.XtraGrid.Columns.GridColumn colVarCombination;
        private DevExpress.XtraGrid.Columns.GridColumn colVarCode;
        private DevExpress.XtraGrid.Columns.GridColumn colVarBarcode;
        private DevExpress.XtraGrid.Columns.GridColumn colVarPrice;
        private DevExpress.XtraGrid.Columns.GridColumn colVarActive;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageUdi;
        private DevExpress.XtraGrid.GridControl gridControlUdi;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewUdi;
        private DevExpress.XtraGrid.Columns.GridColumn colUdiCode;
        private DevExpress.XtraGrid.Columns.GridColumn colUdiDescription;
        private DevExpress.XtraLayout.LayoutControl layoutControlHeader;
        private DevExpress.XtraLayout.LayoutControlGroup lcgHeaderRoot;
        /// <summary>
        /// The root group of the stock tab, which the constructor switches to table layout and
        /// divides into a two-by-two grid.
        /// </summary>
        private DevExpress.XtraLayout.LayoutControl layoutControlStock;
        private DevExpress.XtraLayout.LayoutControlGroup lcgStockRoot;
        private DevExpress.XtraLayout.LayoutControlGroup layoutGroupStockLimits;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemMinStock;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemMaxStock;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemReorderPoint;
        private DevExpress.XtraLayout.LayoutControlGroup layoutGroupStockInfo;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemAvgCost;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemCurrentStock;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemTurnover;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceStock;

        /// <summary>
        /// The order matters: the controls must exist before the service, the combos and the layout
        /// are set up. The table-layout settings below are applied after SetupEuTaxFields.
        /// </summary>
        public ProductProcessForm()
        {
            InitializeComponent();

            _productService = new ProductService(MainForm.ConnectionString);
            FormTitle = LanguageManager.T("Form.Product.ProcessTitle");

            // Seri/Lot tipi combo'sunu yukle ve event bagla
            InitTrackingTypeCombo();
            SetupUdiGrid();
            // The handler is attached only after InitTrackingTypeCombo, so any index change made
            // while the combo is being filled does not call it. For that reason LoadData calls
            // UpdateSerialLotTabVisibility itself once.
            cmbTrackingType.SelectedIndexChanged += (s, e) => UpdateSerialLotTabVisibility();

            // Stok tabındaki LayoutMode.Regular yüzünden iç içe düzen bozuluyordu;
            // Table moda alıp sütun/satır genişliklerini yüzde olarak veriyoruz.
            SetupEuTaxFields();

            lcgStockRoot.LayoutMode = DevExpress.XtraLayout.Utils.LayoutMode.Table;
            // Two columns of 50 percent each split the tab's width evenly, whatever the form's
            // width.
            lcgStockRoot.OptionsTableLayoutGroup.ColumnDefinitions.Add(new DevExpress.XtraLayout.ColumnDefinition { SizeType = SizeType.Percent, Width = 50 });
            lcgStockRoot.OptionsTableLayoutGroup.ColumnDefinitions.Add(new DevExpress.XtraLayout.ColumnDefinition { SizeType = SizeType.Percent, Width = 50 });
            // The first row sizes itself to the two groups. The second row takes all of the
            // remaining height, so the groups keep their natural height.
            lcgStockRoot.OptionsTableLayoutGroup.RowDefinitions.Add(new DevExpress.XtraLayout.RowDefinition { SizeType = SizeType.AutoSize });
            lcgStockRoot.OptionsTableLayoutGroup.RowDefinitions.Add(new DevExpress.XtraLayout.RowDefinition { SizeType = SizeType.Percent, Height = 100 });

            // The limits group goes top-left and the info group top-right. The empty space fills
            // the whole second row across both columns and takes up any extra height.
            layoutGroupStockLimits.OptionsTableLayoutItem.ColumnIndex = 0;
            layoutGroupStockLimits.OptionsTableLayoutItem.RowIndex = 0;
            layoutGroupStockInfo.OptionsTableLayoutItem.ColumnIndex = 1;
            layoutGroupStockInfo.OptionsTableLayoutItem.RowIndex = 0;
            emptySpaceStock.OptionsTableLayoutItem.ColumnIndex = 0;
            emptySpaceStock.OptionsTableLayoutItem.RowIndex = 1;
            emptySpaceStock.OptionsTableLayoutItem.ColumnSpan = 2;
        }

        /// <summary>
        /// Runs the full parameterless setup through this() first, then keeps the given name in a
        /// read-only field.
        /// </summary>
        public ProductProcessForm(string initialProductName) : this()
        {
            _initialProductName = initialProductName;
        }

        /// <summary>
        /// Sets ID after the shared setup, so that LoadData sees ID above zero and takes the
        /// existing-product branch.
        /// </summary>
        public ProductProcessForm(int productId) : this()
        {
            ID = productId;
        }

        /// <summary>
        /// Fills the form in a fixed order: general data, unit lookups, stock figures and attribute
        /// grid setup come first on every open. Only then come the per-product collections or the
        /// empty lists for a new record.
        /// </summary>
        protected override void LoadData()
        {
            // Lap timing: each AppendLine records the milliseconds since the previous mark and
            // then moves lastTime forward. For example, marks at 40 and 65 give "LoadUnitsData: 25
            // ms".
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var sb = new System.Text.StringBuilder();
            long lastTime = 0;

            DataLoad();
            sb.AppendLine($"DataLoad: {sw.ElapsedMilliseconds - lastTime} ms"); lastTime = sw.ElapsedMilliseconds;

            LoadUnitsData();
            sb.AppendLine($"LoadUnitsData: {sw.ElapsedMilliseconds - lastTime} ms"); lastTime = sw.ElapsedMilliseconds;

            LoadCurrentStock();
            sb.AppendLine($"LoadCurrentStock: {sw.ElapsedMilliseconds - lastTime} ms"); lastTime = sw.ElapsedMilliseconds;

            SetupAttributesGrid();
            sb.AppendLine($"SetupAttributesGrid: {sw.ElapsedMilliseconds - lastTime} ms"); lastTime = sw.ElapsedMilliseconds;

            // ID above zero means a saved product whose child rows can be read. ID 0 means a new
            // product, which has no rows to load.
            if (ID > 0)
            {
                LoadProductUnits();
                sb.AppendLine($"LoadProductUnits: {sw.ElapsedMilliseconds - lastTime} ms"); lastTime = sw.ElapsedMilliseconds;

                LoadProductConversions();
                sb.AppendLine($"LoadProductConversions: {sw.ElapsedMilliseconds - lastTime} ms"); lastTime = sw.ElapsedMilliseconds;

                LoadProductBarcodes();
                sb.AppendLine($"LoadProductBarcodes: {sw.ElapsedMilliseconds - lastTime} ms"); lastTime = sw.ElapsedMilliseconds;

                LoadProductAttributes();
                sb.AppendLine($"LoadProductAttributes: {sw.ElapsedMilliseconds - lastTime} ms"); lastTime = sw.ElapsedMilliseconds;

                LoadVariantsData();
                sb.AppendLine($"LoadVariantsData: {sw.ElapsedMilliseconds - lastTime} ms"); lastTime = sw.ElapsedMilliseconds;

                LoadSerialLotData();
                sb.AppendLine($"LoadSerialLotData: {sw.ElapsedMilliseconds - lastTime} ms"); lastTime = sw.ElapsedMilliseconds;
            }
            else
            {
                // Fresh empty lists for a new product, so that every grid bound below has a list
                // to add rows to instead of a null source.
                productUnits = new BindingList<ProductUnitViewModel>();
                productConversions = new BindingList<ProductUnitConversionViewModel>();
                productBarcodes = new BindingList<ProductBarcodeViewModel>();
                productAttributes = new BindingList<ProductAttributeViewModel>();
                serialLotItems = new BindingList<SerialLotViewModel>();
                _variantGroups = new BindingList<VariantGroupViewModel>();
                _variants = new BindingList<VariantViewModel>();

                // Binding happens here, in the branch for new products. In the other branch each
                // Load method is left to set up its own grid.
                gridControlUnits.DataSource = productUnits;
                gridControlConversions.DataSource = productConversions;
                gridControlBarcodes.DataSource = productBarcodes;
                gridControlAttributes.DataSource = productAttributes;
                gridControlSerialLot.DataSource = serialLotItems;
                gridControlVariantGroups.DataSource = _variantGroups;
                gridControlVariants.DataSource = _variants;
            }

            // The user-defined info list is created where it is declared, so it is bound in both
            // branches.
            gridControlUdi.DataSource = _udiItems;
            // Run after all loads so that the serial/lot tab matches the tracking type just shown.
            // The event handler covers only later changes.
            UpdateSerialLotTabVisibility();

            sw.Stop();
            sb.AppendLine($"--- TOPLAM: {sw.ElapsedMilliseconds} ms ---");
        }

        /// <summary>
        /// Sets captions from LanguageManager.T keys. The unit caption key is shared by the unit
        /// and barcode-unit columns, and Common.Description is shared by the conversion and
        /// user-defined info grids.
        /// </summary>
        protected override void ApplyLocalization()
        {
            xtraTabPageGeneral.Text = LanguageManager.T("Form.Product.TabGeneral");
            xtraTabPageUnits.Text = LanguageManager.T("Form.Product.TabUnits");
            xtraTabPageBarcodes.Text = LanguageManager.T("Form.Product.TabBarcodes");
            xtraTabPageStock.Text = LanguageManager.T("Form.Product.TabStock");
            xtraTabPageAttributes.Text = LanguageManager.T("Form.Product.TabAttributes");
            xtraTabPageVariants.Text = LanguageManager.T("Form.Product.TabVariants");

            layoutItemCategory.Text = LanguageManager.T("Form.Product.LabelCategory");
            layoutItemProductName.Text = LanguageManager.T("Form.Product.LabelProductName");
            layoutItemStatus.Text = LanguageManager.T("Form.Product.LabelStatus");
            layoutItemSalesAccount.Text = LanguageManager.T("Form.Product.SalesAccountCode");
            layoutItemPurchaseAccount.Text = LanguageManager.T("Form.Product.PurchaseAccountCode");
            layoutItemInventoryAccount.Text = LanguageManager.T("Form.Product.InventoryAccountCode");
            layoutGroupAccounting.Text = LanguageManager.T("Form.Product.AccountingGroup");
            layoutItemTrackingType.Text = LanguageManager.T("Form.Product.LabelTrackingType");

            xtraTabPageUdi.Text = LanguageManager.T("Form.Product.UserDefinedInfo");
            colUdiCode.Caption = LanguageManager.T("Common.Code");
            colUdiDescription.Caption = LanguageManager.T("Common.Description");

            lookUpEditCategory.Properties.NullText = LanguageManager.T("Form.Product.SelectCategory");
            toggleSwitchStatus.Properties.OnText = LanguageManager.T("Form.Product.StatusInUse");
            toggleSwitchStatus.Properties.OffText = LanguageManager.T("Form.Product.StatusNotInUse");

            // Stok tabı etiketleri
            layoutGroupStockLimits.Text = LanguageManager.T("Form.Product.StockLimitsGroup");
            layoutGroupStockInfo.Text = LanguageManager.T("Form.Product.StockInfoGroup");
            layoutItemMinStock.Text = LanguageManager.T("Form.Product.LabelMinStock");
            layoutItemMaxStock.Text = LanguageManager.T("Form.Product.LabelMaxStock");
            layoutItemReorderPoint.Text = LanguageManager.T("Form.Product.LabelReorderPoint");
            layoutItemAvgCost.Text = LanguageManager.T("Form.Product.LabelAvgCost");
            layoutItemCurrentStock.Text = LanguageManager.T("Form.Product.LabelCurrentStock");
            layoutItemTurnover.Text = LanguageManager.T("Form.Product.LabelTurnover");

            groupControlUnits.Text = LanguageManager.T("Form.Product.GroupUnits");
            groupControlConversions.Text = LanguageManager.T("Form.Product.GroupConversions");
            btnAddConversion.Text = LanguageManager.T("Form.Product.AddConversion");
            btnDeleteConversion.Text = LanguageManager.T("Form.Product.DeleteConversion");
            btnAddUnit.Text = LanguageManager.T("Form.Product.AddUnit");
            btnManageUnits.Text = LanguageManager.T("Form.Product.ManageUnits");
            btnDeleteUnit.Text = LanguageManager.T("Form.Product.DeleteUnit");

            colUnitId.Caption = LanguageManager.T("Form.Product.ColUnit");
            colIsBaseUnit.Caption = LanguageManager.T("Form.Product.ColBaseUnit");
            colFromUnitId.Caption = LanguageManager.T("Form.Product.ColFromUnit");
            colConversionRate.Caption = LanguageManager.T("Form.Product.ColConversionRate");
            colToUnitId.Caption = LanguageManager.T("Form.Product.ColToUnit");
            colDescription.Caption = LanguageManager.T("Common.Description");

            groupControlBarcodes.Text = LanguageManager.T("Form.Product.GroupBarcodes");
            btnAddBarcode.Text = LanguageManager.T("Form.Product.AddBarcode");
            btnDeleteBarcode.Text = LanguageManager.T("Form.Product.DeleteBarcode");
            colBarcodeUnitId.Caption = LanguageManager.T("Form.Product.ColUnit");
            colBarcode.Caption = LanguageManager.T("Form.Product.ColBarcode");
        }

        /// <summary>
        /// The product name is the only field checked; any other field may be left empty. A name
        /// made only of spaces passes, because IsNullOrEmpty does not trim.
        /// </summary>
        protected override bool ValidateForm()
        {
            if (string.IsNullOrEmpty(teProductName.Text))
            {
                // The caption is an empty string and there is no icon, so only the localized
                // message is shown.
                BravatixMessageBox.Show(LanguageManager.T("Validation.EnterProductName"), "", MessageBoxButtons.OK, MessageBoxIcon.None);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the editors onto the product, saves it, and then saves the child collections. The
        /// child steps run only after SaveChanges, because they need the key that is now in ID. An
        /// exception from any step leaves this method before true is returned.
        /// </summary>
        protected override bool SaveRecord()
        {
            // Ürün kodu boş ise otomatik üret
            var prodCode = teProductCode.Text?.Trim();
            // A code made only of spaces trims to empty and also gets a generated code. Any other
            // code is saved trimmed, while the name is saved as typed.
            if (string.IsNullOrEmpty(prodCode))
            {
                prodCode = GenerateProductCode();
            }

            product.Code = prodCode;
            product.Name = teProductName.Text;
            // An unset toggle has a null EditValue, which is saved as false (not in use).
            product.Status = toggleSwitchStatus.EditValue != null && (bool)toggleSwitchStatus.EditValue;

            // Muhasebe kodları
            product.SalesAccountCode = txtSalesAccountCode.Text?.Trim();
            // Account codes are trimmed. An empty text editor stores an empty string here, not
            // null.
            product.PurchaseAccountCode = txtPurchaseAccountCode.Text?.Trim();
            product.InventoryAccountCode = txtInventoryAccountCode.Text?.Trim();
            // The tracking type and the variant flag are stored on every save, whichever tab is
            // visible.
            product.TrackingType = GetSelectedTrackingType();
            product.HasVariants = chkHasVariants.Checked;
            if (cmbTaxClass != null)
            {
                // The "as int?" cast yields null when the editor holds no value or a value that is
                // not an int, which clears the tax class.
                product.TaxClassId = cmbTaxClass.EditValue as int?;
            }

            // Stok değerleri
            product.MinimumStock = spMinimumStock.EditValue != null && Convert.ToDecimal(spMinimumStock.EditValue) > 0
                ? Convert.ToDecimal(spMinimumStock.EditValue) : (decimal?)null;
            // Only positive values are stored; zero, a negative or an empty spin editor becomes
            // null. For example, a maximum of 0 is saved as null, while 250 is saved as 250.
            product.MaximumStock = spMaximumStock.EditValue != null && Convert.ToDecimal(spMaximumStock.EditValue) > 0
                ? Convert.ToDecimal(spMaximumStock.EditValue) : (decimal?)null;
            product.ReorderPoint = spReorderPoint.EditValue != null && Convert.ToDecimal(spReorderPoint.EditValue) > 0
                ? Convert.ToDecimal(spReorderPoint.EditValue) : (decimal?)null;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The company is stamped from the active company on every save, so saving in a
                // different company moves the product to that company.
                product.CompanyId = MainForm.ActiveCompanyId;
                // AddOrUpdate matches on the key. A product with ID 0 is inserted, and a loaded or
                // already saved product is updated in place.
                context.products.AddOrUpdate(product);
                context.SaveChanges();
                // SaveChanges fills the generated key into product.ID. Copying it into ID lets the
                // save steps below and any later save use it.
                ID = product.ID;
            }

            // These run after the context above is disposed. Each works from the ID just set, so
            // they must stay after the product save.
            SaveProductCategories();
            SaveProductUnits();
            SaveProductBarcodes();
            SaveProductAttributes();
            SaveVariantsData();
            SaveUdiAssignments();

            return true;
        }

        /// <summary>
        /// Turns the combo's comma-separated value into ids. For example, "3, 7,x" becomes [3, 7].
        /// Parts that are not numbers are skipped, duplicates are kept, and a null or empty value
        /// gives an empty list.
        /// </summary>
        private List<int> GetSelectedCategoryIds()
        {
            var categoryIds = new List<int>();
            var selectedValues = this.lookUpEditCategory.EditValue?.ToString();

            // When nothing is selected EditValue is null, and "?." turns that into null, which
            // ends the method here with no ids.
            if (string.IsNullOrEmpty(selectedValues))
                return categoryIds;

            var splitValues = selectedValues.Split(',');

            foreach (var value in splitValues)
            {
                // Each part is trimmed, so a separator of ", " parses the same as ",".
                if (int.TryParse(value.Trim(), out int id))
                    categoryIds.Add(id);
            }

            return categoryIds;
        }

        /// <summary>
        /// Reads this product's category ids and writes them to the combo in the same
        /// comma-separated form that GetSelectedCategoryIds parses.
        /// </summary>
        private void LoadProductCategories()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var categoryIds = context.productCategories
                    .Where(pc => pc.ProductId == this.ID)
                    .Select(pc => pc.CategoryId)
                    .ToList();
                // With no linked categories the editor is left as it was, so it keeps showing its
                // null text.
                if (categoryIds.Count > 0)
                {
                    // The ids are joined without spaces. For example, rows for categories 3 and 7
                    // give "3,7", which reads back as [3, 7].
                    lookUpEditCategory.EditValue = string.Join(",", categoryIds);
                }
            }
        }
    }
}

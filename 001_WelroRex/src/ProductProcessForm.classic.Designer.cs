namespace WelroRex
{
partial class ProductProcessForm
{
    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(ProductProcessForm));
        this.xtraTabControl1 = new DevExpress.XtraTab.XtraTabControl();
        this.xtraTabPageGeneral = new DevExpress.XtraTab.XtraTabPage();
        this.xtraTabPageStock = new DevExpress.XtraTab.XtraTabPage();
        this.xtraTabPageUnits = new DevExpress.XtraTab.XtraTabPage();
        this.xtraTabPageBarcodes = new DevExpress.XtraTab.XtraTabPage();
        this.xtraTabPageAttributes = new DevExpress.XtraTab.XtraTabPage();
        this.xtraTabPageSerialLot = new DevExpress.XtraTab.XtraTabPage();
        this.xtraTabPageVariants = new DevExpress.XtraTab.XtraTabPage();
        this.xtraTabPageUdi = new DevExpress.XtraTab.XtraTabPage();
        this.panelVariantsTop = new System.Windows.Forms.Panel();
        this.chkHasVariants = new DevExpress.XtraEditors.CheckEdit();
        this.btnGenerateVariants = new DevExpress.XtraEditors.SimpleButton();
        this.groupControlVariantGroups = new DevExpress.XtraEditors.GroupControl();
        this.panelVariantGroupsTop = new System.Windows.Forms.Panel();
        this.btnAddVariantGroup = new DevExpress.XtraEditors.SimpleButton();
        this.btnDeleteVariantGroup = new DevExpress.XtraEditors.SimpleButton();
        this.gridControlVariantGroups = new DevExpress.XtraGrid.GridControl();
        this.gridViewVariantGroups = new DevExpress.XtraGrid.Views.Grid.GridView();
        this.colVGName = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colVGValues = new DevExpress.XtraGrid.Columns.GridColumn();
        this.groupControlVariants = new DevExpress.XtraEditors.GroupControl();
        this.panelVariantsGridTop = new System.Windows.Forms.Panel();
        this.btnDeleteVariant = new DevExpress.XtraEditors.SimpleButton();
        this.gridControlVariants = new DevExpress.XtraGrid.GridControl();
        this.gridViewVariants = new DevExpress.XtraGrid.Views.Grid.GridView();
        this.colVarCombination = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colVarCode = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colVarBarcode = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colVarPrice = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colVarActive = new DevExpress.XtraGrid.Columns.GridColumn();
        this.gridControlUdi = new DevExpress.XtraGrid.GridControl();
        this.gridViewUdi = new DevExpress.XtraGrid.Views.Grid.GridView();
        this.colUdiCode = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colUdiDescription = new DevExpress.XtraGrid.Columns.GridColumn();
        this.panelAttributesTop = new System.Windows.Forms.Panel();
        this.btnManageAttributes = new DevExpress.XtraEditors.SimpleButton();
        this.gridControlAttributes = new DevExpress.XtraGrid.GridControl();
        this.gridViewAttributes = new DevExpress.XtraGrid.Views.Grid.GridView();
        this.colAttrName = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colAttrValue = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colAttrDataType = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colAttrRequired = new DevExpress.XtraGrid.Columns.GridColumn();
        this.repositoryItemComboBoxAttrValue = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
        this.repositoryItemCheckEditAttrBool = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
        this.repositoryItemDateEditAttr = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
        this.repositoryItemSpinEditAttr = new DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit();
        this.repositoryItemTextEditAttr = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
        this.teProductCode = new DevExpress.XtraEditors.TextEdit();
        this.teProductName = new DevExpress.XtraEditors.TextEdit();
        this.toggleSwitchStatus = new DevExpress.XtraEditors.ToggleSwitch();
        this.spPrice = new DevExpress.XtraEditors.SpinEdit();
        this.lookUpEditCategory = new DevExpress.XtraEditors.CheckedComboBoxEdit();
        this.checkedComboBoxFirms = new DevExpress.XtraEditors.CheckedComboBoxEdit();
        this.teUnit = new DevExpress.XtraEditors.TextEdit();
        this.txtSalesAccountCode = new DevExpress.XtraEditors.TextEdit();
        this.txtPurchaseAccountCode = new DevExpress.XtraEditors.TextEdit();
        this.txtInventoryAccountCode = new DevExpress.XtraEditors.TextEdit();
        this.spMinimumStock = new DevExpress.XtraEditors.SpinEdit();
        this.spMaximumStock = new DevExpress.XtraEditors.SpinEdit();
        this.spReorderPoint = new DevExpress.XtraEditors.SpinEdit();
        this.spAverageCost = new DevExpress.XtraEditors.SpinEdit();
        this.lblCurrentStockValue = new DevExpress.XtraEditors.LabelControl();
        this.lblTurnoverValue = new DevExpress.XtraEditors.LabelControl();
        this.groupControlUnits = new DevExpress.XtraEditors.GroupControl();
        this.btnAddUnit = new DevExpress.XtraEditors.SimpleButton();
        this.btnDeleteUnit = new DevExpress.XtraEditors.SimpleButton();
        this.btnManageUnits = new DevExpress.XtraEditors.SimpleButton();
        this.gridControlUnits = new DevExpress.XtraGrid.GridControl();
        this.gridViewUnits = new DevExpress.XtraGrid.Views.Grid.GridView();
        this.colUnitId = new DevExpress.XtraGrid.Columns.GridColumn();
        this.repositoryItemLookUpEditUnit = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
        this.colIsBaseUnit = new DevExpress.XtraGrid.Columns.GridColumn();
        this.groupControlConversions = new DevExpress.XtraEditors.GroupControl();
        this.btnAddConversion = new DevExpress.XtraEditors.SimpleButton();
        this.btnDeleteConversion = new DevExpress.XtraEditors.SimpleButton();
        this.gridControlConversions = new DevExpress.XtraGrid.GridControl();
        this.gridViewConversions = new DevExpress.XtraGrid.Views.Grid.GridView();
        this.colFromUnitId = new DevExpress.XtraGrid.Columns.GridColumn();
        this.repositoryItemLookUpEditFromUnit = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
        this.colConversionRate = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colToUnitId = new DevExpress.XtraGrid.Columns.GridColumn();
        this.repositoryItemLookUpEditToUnit = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
        this.colDescription = new DevExpress.XtraGrid.Columns.GridColumn();
        this.groupControlBarcodes = new DevExpress.XtraEditors.GroupControl();
        this.btnAddBarcode = new DevExpress.XtraEditors.SimpleButton();
        this.btnDeleteBarcode = new DevExpress.XtraEditors.SimpleButton();
        this.gridControlBarcodes = new DevExpress.XtraGrid.GridControl();
        this.gridViewBarcodes = new DevExpress.XtraGrid.Views.Grid.GridView();
        this.colBarcodeUnitId = new DevExpress.XtraGrid.Columns.GridColumn();
        this.repositoryItemLookUpEditBarcodeUnit = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
        this.colBarcode = new DevExpress.XtraGrid.Columns.GridColumn();
        this.cmbTrackingType = new DevExpress.XtraEditors.ComboBoxEdit();
        this.panelSerialLotTop = new System.Windows.Forms.Panel();
        this.btnAddSerialLot = new DevExpress.XtraEditors.SimpleButton();
        this.btnDeleteSerialLot = new DevExpress.XtraEditors.SimpleButton();
        this.gridControlSerialLot = new DevExpress.XtraGrid.GridControl();
        this.gridViewSerialLot = new DevExpress.XtraGrid.Views.Grid.GridView();
        this.colSerialLotNumber = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colSerialLotStatus = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colSerialLotWarehouse = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colSerialLotDescription = new DevExpress.XtraGrid.Columns.GridColumn();
        this.colSerialLotExpiry = new DevExpress.XtraGrid.Columns.GridColumn();
        this.layoutControlHeader = new DevExpress.XtraLayout.LayoutControl();
        this.lcgHeaderRoot = new DevExpress.XtraLayout.LayoutControlGroup();
        this.layoutItemProductCode = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutItemProductName = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutItemStatus = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutControlGeneral = new DevExpress.XtraLayout.LayoutControl();
        this.lcgGeneralRoot = new DevExpress.XtraLayout.LayoutControlGroup();
        this.layoutItemCategory = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutItemPrice = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutItemUnit = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutItemFirms = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutItemTrackingType = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutGroupAccounting = new DevExpress.XtraLayout.LayoutControlGroup();
        this.layoutItemSalesAccount = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutItemPurchaseAccount = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutItemInventoryAccount = new DevExpress.XtraLayout.LayoutControlItem();
        this.emptySpaceGeneral = new DevExpress.XtraLayout.EmptySpaceItem();
        this.layoutControlStock = new DevExpress.XtraLayout.LayoutControl();
        this.lcgStockRoot = new DevExpress.XtraLayout.LayoutControlGroup();
        this.layoutGroupStockLimits = new DevExpress.XtraLayout.LayoutControlGroup();
        this.layoutItemMinStock = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutItemMaxStock = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutItemReorderPoint = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutGroupStockInfo = new DevExpress.XtraLayout.LayoutControlGroup();
        this.layoutItemAvgCost = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutItemCurrentStock = new DevExpress.XtraLayout.LayoutControlItem();
        this.layoutItemTurnover = new DevExpress.XtraLayout.LayoutControlItem();
        this.emptySpaceStock = new DevExpress.XtraLayout.EmptySpaceItem();
        ((System.ComponentModel.ISupportInitialize) (this.xtraTabControl1)).BeginInit();
        this.xtraTabControl1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize) (this.teProductName.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.toggleSwitchStatus.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.spPrice.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.lookUpEditCategory.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.checkedComboBoxFirms.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.teUnit.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.txtSalesAccountCode.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.txtPurchaseAccountCode.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.txtInventoryAccountCode.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.cmbTrackingType.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlUdi)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridViewUdi)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.spMinimumStock.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.spMaximumStock.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.spReorderPoint.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.spAverageCost.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.groupControlUnits)).BeginInit();
        this.groupControlUnits.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlUnits)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridViewUnits)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemLookUpEditUnit)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.groupControlConversions)).BeginInit();
        this.groupControlConversions.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlConversions)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridViewConversions)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemLookUpEditFromUnit)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemLookUpEditToUnit)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.groupControlBarcodes)).BeginInit();
        this.groupControlBarcodes.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlBarcodes)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridViewBarcodes)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemLookUpEditBarcodeUnit)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlAttributes)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridViewAttributes)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemComboBoxAttrValue)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemCheckEditAttrBool)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemDateEditAttr)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemDateEditAttr.CalendarTimeProperties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemSpinEditAttr)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemTextEditAttr)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlSerialLot)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridViewSerialLot)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.chkHasVariants.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.groupControlVariantGroups)).BeginInit();
        this.groupControlVariantGroups.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlVariantGroups)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridViewVariantGroups)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.groupControlVariants)).BeginInit();
        this.groupControlVariants.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlVariants)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridViewVariants)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutControlHeader)).BeginInit();
        this.layoutControlHeader.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize) (this.lcgHeaderRoot)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.teProductCode.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemProductCode)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemProductName)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemStatus)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutControlGeneral)).BeginInit();
        this.layoutControlGeneral.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize) (this.lcgGeneralRoot)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemCategory)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemPrice)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemUnit)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemFirms)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemTrackingType)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutGroupAccounting)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemSalesAccount)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemPurchaseAccount)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemInventoryAccount)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.emptySpaceGeneral)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutControlStock)).BeginInit();
        this.layoutControlStock.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize) (this.lcgStockRoot)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutGroupStockLimits)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemMinStock)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemMaxStock)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemReorderPoint)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutGroupStockInfo)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemAvgCost)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemCurrentStock)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemTurnover)).BeginInit();
        ((System.ComponentModel.ISupportInitialize) (this.emptySpaceStock)).BeginInit();
        this.SuspendLayout();
        // 
        // teProductName
        // 
        this.teProductName.Name = "teProductName";
        this.teProductName.TabIndex = 1;
        // 
        // toggleSwitchStatus
        // 
        this.toggleSwitchStatus.Name = "toggleSwitchStatus";
        this.toggleSwitchStatus.Properties.OffText = "Kullanım Dışı";
        this.toggleSwitchStatus.Properties.OnText = "Kullanımda";
        this.toggleSwitchStatus.TabIndex = 4;
        // 
        // spPrice
        // 
        this.spPrice.EditValue = new decimal(new int[] {0, 0, 0, 0});
        this.spPrice.Name = "spPrice";
        this.spPrice.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.spPrice.TabIndex = 2;
        // 
        // lookUpEditCategory
        // 
        this.lookUpEditCategory.Name = "lookUpEditCategory";
        this.lookUpEditCategory.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.lookUpEditCategory.Properties.SelectAllItemVisible = false;
        this.lookUpEditCategory.TabIndex = 0;
        // 
        // checkedComboBoxFirms
        // 
        this.checkedComboBoxFirms.Name = "checkedComboBoxFirms";
        this.checkedComboBoxFirms.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.checkedComboBoxFirms.TabIndex = 5;
        // 
        // teUnit
        // 
        this.teUnit.Name = "teUnit";
        this.teUnit.TabIndex = 3;
        // 
        // txtSalesAccountCode
        // 
        this.txtSalesAccountCode.Name = "txtSalesAccountCode";
        this.txtSalesAccountCode.TabIndex = 6;
        // 
        // txtPurchaseAccountCode
        // 
        this.txtPurchaseAccountCode.Name = "txtPurchaseAccountCode";
        this.txtPurchaseAccountCode.TabIndex = 7;
        // 
        // txtInventoryAccountCode
        // 
        this.txtInventoryAccountCode.Name = "txtInventoryAccountCode";
        this.txtInventoryAccountCode.TabIndex = 8;
        // 
        // cmbTrackingType
        // 
        this.cmbTrackingType.Name = "cmbTrackingType";
        this.cmbTrackingType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
        this.cmbTrackingType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.cmbTrackingType.TabIndex = 9;
        // 
        // spMinimumStock
        // 
        this.spMinimumStock.EditValue = new decimal(new int[] {0, 0, 0, 0});
        this.spMinimumStock.Name = "spMinimumStock";
        this.spMinimumStock.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.spMinimumStock.Properties.IsFloatValue = true;
        this.spMinimumStock.Properties.Mask.EditMask = "n4";
        this.spMinimumStock.TabIndex = 0;
        // 
        // spMaximumStock
        // 
        this.spMaximumStock.EditValue = new decimal(new int[] {0, 0, 0, 0});
        this.spMaximumStock.Name = "spMaximumStock";
        this.spMaximumStock.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.spMaximumStock.Properties.IsFloatValue = true;
        this.spMaximumStock.Properties.Mask.EditMask = "n4";
        this.spMaximumStock.TabIndex = 1;
        // 
        // spReorderPoint
        // 
        this.spReorderPoint.EditValue = new decimal(new int[] {0, 0, 0, 0});
        this.spReorderPoint.Name = "spReorderPoint";
        this.spReorderPoint.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.spReorderPoint.Properties.IsFloatValue = true;
        this.spReorderPoint.Properties.Mask.EditMask = "n4";
        this.spReorderPoint.TabIndex = 2;
        // 
        // spAverageCost
        // 
        this.spAverageCost.EditValue = new decimal(new int[] {0, 0, 0, 0});
        this.spAverageCost.Name = "spAverageCost";
        this.spAverageCost.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.spAverageCost.Properties.IsFloatValue = true;
        this.spAverageCost.Properties.Mask.EditMask = "n4";
        this.spAverageCost.Properties.ReadOnly = true;
        this.spAverageCost.TabIndex = 3;
        // 
        // lblCurrentStockValue
        // 
        this.lblCurrentStockValue.Appearance.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold);
        this.lblCurrentStockValue.Appearance.Options.UseFont = true;
        this.lblCurrentStockValue.Name = "lblCurrentStockValue";
        this.lblCurrentStockValue.Text = "—";
        // 
        // lblTurnoverValue
        // 
        this.lblTurnoverValue.Appearance.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold);
        this.lblTurnoverValue.Appearance.Options.UseFont = true;
        this.lblTurnoverValue.Name = "lblTurnoverValue";
        this.lblTurnoverValue.Text = "—";
        // 
        // layoutControlHeader
        // 
        this.layoutControlHeader.Controls.Add(this.teProductCode);
        this.layoutControlHeader.Controls.Add(this.toggleSwitchStatus);
        this.layoutControlHeader.Controls.Add(this.teProductName);
        this.layoutControlHeader.Dock = System.Windows.Forms.DockStyle.Top;
        this.layoutControlHeader.Location = new System.Drawing.Point(0, 0);
        this.layoutControlHeader.Name = "layoutControlHeader";
        this.layoutControlHeader.Root = this.lcgHeaderRoot;
        this.layoutControlHeader.Size = new System.Drawing.Size(834, 62);
        this.layoutControlHeader.TabIndex = 0;
        // 
        // lcgHeaderRoot
        // 
        this.lcgHeaderRoot.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
        this.lcgHeaderRoot.GroupBordersVisible = false;
        this.lcgHeaderRoot.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutItemProductCode,
            this.layoutItemStatus,
            this.layoutItemProductName
        });
        this.lcgHeaderRoot.Name = "Root";
        this.lcgHeaderRoot.Size = new System.Drawing.Size(834, 62);
        this.lcgHeaderRoot.TextVisible = false;
        this.lcgHeaderRoot.Padding = new DevExpress.XtraLayout.Utils.Padding(5, 5, 5, 2);
        // 
        // xtraTabControl1
        // 
        this.xtraTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.xtraTabControl1.Location = new System.Drawing.Point(0, 62);
        this.xtraTabControl1.Name = "xtraTabControl1";
        this.xtraTabControl1.SelectedTabPage = this.xtraTabPageGeneral;
        this.xtraTabControl1.Size = new System.Drawing.Size(834, 511);
        this.xtraTabControl1.TabIndex = 5;
        this.xtraTabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.xtraTabPageGeneral,
            this.xtraTabPageStock,
            this.xtraTabPageUnits,
            this.xtraTabPageBarcodes,
            this.xtraTabPageAttributes,
            this.xtraTabPageSerialLot,
            this.xtraTabPageVariants,
            this.xtraTabPageUdi
        });
        // 
        // xtraTabPageGeneral
        // 
        this.xtraTabPageGeneral.Controls.Add(this.layoutControlGeneral);
        this.xtraTabPageGeneral.Name = "xtraTabPageGeneral";
        this.xtraTabPageGeneral.Size = new System.Drawing.Size(832, 486);
        this.xtraTabPageGeneral.Text = "Genel Bilgiler";
        // 
        // layoutControlGeneral
        // 
        this.layoutControlGeneral.Controls.Add(this.lookUpEditCategory);
        this.layoutControlGeneral.Controls.Add(this.spPrice);
        this.layoutControlGeneral.Controls.Add(this.teUnit);
        this.layoutControlGeneral.Controls.Add(this.checkedComboBoxFirms);
        this.layoutControlGeneral.Controls.Add(this.txtSalesAccountCode);
        this.layoutControlGeneral.Controls.Add(this.txtPurchaseAccountCode);
        this.layoutControlGeneral.Controls.Add(this.txtInventoryAccountCode);
        this.layoutControlGeneral.Controls.Add(this.cmbTrackingType);
        this.layoutControlGeneral.Dock = System.Windows.Forms.DockStyle.Fill;
        this.layoutControlGeneral.Location = new System.Drawing.Point(0, 0);
        this.layoutControlGeneral.Name = "layoutControlGeneral";
        this.layoutControlGeneral.Root = this.lcgGeneralRoot;
        this.layoutControlGeneral.Size = new System.Drawing.Size(832, 486);
        this.layoutControlGeneral.TabIndex = 0;
        // 
        // lcgGeneralRoot
        // 
        this.lcgGeneralRoot.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
        this.lcgGeneralRoot.GroupBordersVisible = false;
        this.lcgGeneralRoot.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutItemCategory,
            this.layoutItemPrice,
            this.layoutItemUnit,
            this.layoutItemFirms,
            this.layoutItemTrackingType,
            this.layoutGroupAccounting,
            this.emptySpaceGeneral
        });
        this.lcgGeneralRoot.Name = "Root";
        this.lcgGeneralRoot.Size = new System.Drawing.Size(832, 486);
        this.lcgGeneralRoot.TextVisible = false;
        // 
        // teProductCode
        // 
        this.teProductCode.Name = "teProductCode";
        this.teProductCode.TabIndex = 1;
        this.layoutItemProductCode.Control = this.teProductCode;
        this.layoutItemProductCode.Location = new System.Drawing.Point(0, 0);
        this.layoutItemProductCode.Name = "layoutItemProductCode";
        this.layoutItemProductCode.Size = new System.Drawing.Size(412, 26);
        this.layoutItemProductCode.Text = "Ürün Kodu";
        this.layoutItemProductCode.TextSize = new System.Drawing.Size(80, 13);
        // 
        // layoutItemStatus
        // 
        this.layoutItemStatus.Control = this.toggleSwitchStatus;
        this.layoutItemStatus.Location = new System.Drawing.Point(412, 0);
        this.layoutItemStatus.Name = "layoutItemStatus";
        this.layoutItemStatus.Size = new System.Drawing.Size(412, 26);
        this.layoutItemStatus.Text = "Durumu";
        this.layoutItemStatus.TextSize = new System.Drawing.Size(80, 13);
        // 
        // layoutItemProductName
        // 
        this.layoutItemProductName.Control = this.teProductName;
        this.layoutItemProductName.Location = new System.Drawing.Point(0, 26);
        this.layoutItemProductName.Name = "layoutItemProductName";
        this.layoutItemProductName.Size = new System.Drawing.Size(824, 26);
        this.layoutItemProductName.Text = "Ürün Adı";
        this.layoutItemProductName.TextSize = new System.Drawing.Size(80, 13);
        // 
        // layoutItemPrice
        // 
        this.layoutItemPrice.Control = this.spPrice;
        this.layoutItemPrice.Location = new System.Drawing.Point(0, 0);
        this.layoutItemPrice.Name = "layoutItemPrice";
        this.layoutItemPrice.Size = new System.Drawing.Size(812, 26);
        this.layoutItemPrice.Text = "Fiyatı";
        this.layoutItemPrice.TextSize = new System.Drawing.Size(80, 13);
        this.layoutItemPrice.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
        // 
        // layoutItemUnit
        // 
        this.layoutItemUnit.Control = this.teUnit;
        this.layoutItemUnit.Location = new System.Drawing.Point(0, 26);
        this.layoutItemUnit.Name = "layoutItemUnit";
        this.layoutItemUnit.Size = new System.Drawing.Size(812, 26);
        this.layoutItemUnit.Text = "Birim";
        this.layoutItemUnit.TextSize = new System.Drawing.Size(80, 13);
        this.layoutItemUnit.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
        // 
        // layoutItemCategory
        // 
        this.layoutItemCategory.Control = this.lookUpEditCategory;
        this.layoutItemCategory.Location = new System.Drawing.Point(0, 52);
        this.layoutItemCategory.Name = "layoutItemCategory";
        this.layoutItemCategory.Size = new System.Drawing.Size(812, 26);
        this.layoutItemCategory.Text = "Kategori";
        this.layoutItemCategory.TextSize = new System.Drawing.Size(80, 13);
        // 
        // layoutItemFirms
        // 
        this.layoutItemFirms.Control = this.checkedComboBoxFirms;
        this.layoutItemFirms.Location = new System.Drawing.Point(0, 78);
        this.layoutItemFirms.Name = "layoutItemFirms";
        this.layoutItemFirms.Size = new System.Drawing.Size(812, 26);
        this.layoutItemFirms.Text = "Özel Firmalar";
        this.layoutItemFirms.TextSize = new System.Drawing.Size(80, 13);
        // 
        // layoutItemTrackingType
        // 
        this.layoutItemTrackingType.Control = this.cmbTrackingType;
        this.layoutItemTrackingType.Location = new System.Drawing.Point(0, 104);
        this.layoutItemTrackingType.Name = "layoutItemTrackingType";
        this.layoutItemTrackingType.Size = new System.Drawing.Size(406, 26);
        this.layoutItemTrackingType.Text = "Takip Türü";
        this.layoutItemTrackingType.TextSize = new System.Drawing.Size(80, 13);
        // 
        // layoutGroupAccounting
        // 
        this.layoutGroupAccounting.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutItemSalesAccount,
            this.layoutItemPurchaseAccount,
            this.layoutItemInventoryAccount
        });
        this.layoutGroupAccounting.Location = new System.Drawing.Point(0, 130);
        this.layoutGroupAccounting.Name = "layoutGroupAccounting";
        this.layoutGroupAccounting.Size = new System.Drawing.Size(812, 102);
        this.layoutGroupAccounting.Text = "Muhasebe Hesapları";
        // 
        // layoutItemSalesAccount
        // 
        this.layoutItemSalesAccount.Control = this.txtSalesAccountCode;
        this.layoutItemSalesAccount.Location = new System.Drawing.Point(0, 0);
        this.layoutItemSalesAccount.Name = "layoutItemSalesAccount";
        this.layoutItemSalesAccount.Size = new System.Drawing.Size(788, 26);
        this.layoutItemSalesAccount.Text = "Satış Hesabı";
        this.layoutItemSalesAccount.TextSize = new System.Drawing.Size(80, 13);
        // 
        // layoutItemPurchaseAccount
        // 
        this.layoutItemPurchaseAccount.Control = this.txtPurchaseAccountCode;
        this.layoutItemPurchaseAccount.Location = new System.Drawing.Point(0, 26);
        this.layoutItemPurchaseAccount.Name = "layoutItemPurchaseAccount";
        this.layoutItemPurchaseAccount.Size = new System.Drawing.Size(788, 26);
        this.layoutItemPurchaseAccount.Text = "Alış Hesabı";
        this.layoutItemPurchaseAccount.TextSize = new System.Drawing.Size(80, 13);
        // 
        // layoutItemInventoryAccount
        // 
        this.layoutItemInventoryAccount.Control = this.txtInventoryAccountCode;
        this.layoutItemInventoryAccount.Location = new System.Drawing.Point(0, 52);
        this.layoutItemInventoryAccount.Name = "layoutItemInventoryAccount";
        this.layoutItemInventoryAccount.Size = new System.Drawing.Size(788, 26);
        this.layoutItemInventoryAccount.Text = "Stok Hesabı";
        this.layoutItemInventoryAccount.TextSize = new System.Drawing.Size(80, 13);
        // 
        // emptySpaceGeneral
        // 
        this.emptySpaceGeneral.AllowHotTrack = false;
        this.emptySpaceGeneral.Location = new System.Drawing.Point(0, 232);
        this.emptySpaceGeneral.Name = "emptySpaceGeneral";
        this.emptySpaceGeneral.Size = new System.Drawing.Size(812, 234);
        this.emptySpaceGeneral.TextSize = new System.Drawing.Size(0, 0);
        // 
        // xtraTabPageStock
        // 
        this.xtraTabPageStock.Controls.Add(this.layoutControlStock);
        this.xtraTabPageStock.Name = "xtraTabPageStock";
        this.xtraTabPageStock.Size = new System.Drawing.Size(832, 548);
        this.xtraTabPageStock.Text = "Stok Ayarları";
        // 
        // layoutControlStock
        // 
        this.layoutControlStock.Controls.Add(this.spMinimumStock);
        this.layoutControlStock.Controls.Add(this.spMaximumStock);
        this.layoutControlStock.Controls.Add(this.spReorderPoint);
        this.layoutControlStock.Controls.Add(this.spAverageCost);
        this.layoutControlStock.Controls.Add(this.lblCurrentStockValue);
        this.layoutControlStock.Controls.Add(this.lblTurnoverValue);
        this.layoutControlStock.Dock = System.Windows.Forms.DockStyle.Fill;
        this.layoutControlStock.Location = new System.Drawing.Point(0, 0);
        this.layoutControlStock.Name = "layoutControlStock";
        this.layoutControlStock.Root = this.lcgStockRoot;
        this.layoutControlStock.Size = new System.Drawing.Size(832, 548);
        this.layoutControlStock.TabIndex = 0;
        // 
        // lcgStockRoot
        // 
        this.lcgStockRoot.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
        this.lcgStockRoot.GroupBordersVisible = false;
        this.lcgStockRoot.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutGroupStockLimits,
            this.layoutGroupStockInfo,
            this.emptySpaceStock
        });
        this.lcgStockRoot.Name = "Root";
        this.lcgStockRoot.Size = new System.Drawing.Size(832, 548);
        this.lcgStockRoot.TextVisible = false;
        // 
        // layoutGroupStockLimits
        // 
        this.layoutGroupStockLimits.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutItemMinStock,
            this.layoutItemMaxStock,
            this.layoutItemReorderPoint
        });
        this.layoutGroupStockLimits.Location = new System.Drawing.Point(0, 0);
        this.layoutGroupStockLimits.Name = "layoutGroupStockLimits";
        this.layoutGroupStockLimits.Size = new System.Drawing.Size(406, 102);
        this.layoutGroupStockLimits.Text = "Stok Limitleri";
        // 
        // layoutItemMinStock
        // 
        this.layoutItemMinStock.Control = this.spMinimumStock;
        this.layoutItemMinStock.Location = new System.Drawing.Point(0, 0);
        this.layoutItemMinStock.Name = "layoutItemMinStock";
        this.layoutItemMinStock.Size = new System.Drawing.Size(382, 26);
        this.layoutItemMinStock.Text = "Minimum Stok";
        this.layoutItemMinStock.TextSize = new System.Drawing.Size(90, 13);
        // 
        // layoutItemMaxStock
        // 
        this.layoutItemMaxStock.Control = this.spMaximumStock;
        this.layoutItemMaxStock.Location = new System.Drawing.Point(0, 26);
        this.layoutItemMaxStock.Name = "layoutItemMaxStock";
        this.layoutItemMaxStock.Size = new System.Drawing.Size(382, 26);
        this.layoutItemMaxStock.Text = "Maksimum Stok";
        this.layoutItemMaxStock.TextSize = new System.Drawing.Size(90, 13);
        // 
        // layoutItemReorderPoint
        // 
        this.layoutItemReorderPoint.Control = this.spReorderPoint;
        this.layoutItemReorderPoint.Location = new System.Drawing.Point(0, 52);
        this.layoutItemReorderPoint.Name = "layoutItemReorderPoint";
        this.layoutItemReorderPoint.Size = new System.Drawing.Size(382, 26);
        this.layoutItemReorderPoint.Text = "Sipariş Noktası";
        this.layoutItemReorderPoint.TextSize = new System.Drawing.Size(90, 13);
        // 
        // layoutGroupStockInfo
        // 
        this.layoutGroupStockInfo.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutItemAvgCost,
            this.layoutItemCurrentStock,
            this.layoutItemTurnover
        });
        this.layoutGroupStockInfo.Location = new System.Drawing.Point(406, 0);
        this.layoutGroupStockInfo.Name = "layoutGroupStockInfo";
        this.layoutGroupStockInfo.Size = new System.Drawing.Size(406, 102);
        this.layoutGroupStockInfo.Text = "Stok Bilgileri";
        // 
        // layoutItemAvgCost
        // 
        this.layoutItemAvgCost.Control = this.spAverageCost;
        this.layoutItemAvgCost.Location = new System.Drawing.Point(0, 0);
        this.layoutItemAvgCost.Name = "layoutItemAvgCost";
        this.layoutItemAvgCost.Size = new System.Drawing.Size(382, 26);
        this.layoutItemAvgCost.Text = "Ort. Maliyet";
        this.layoutItemAvgCost.TextSize = new System.Drawing.Size(90, 13);
        // 
        // layoutItemCurrentStock
        // 
        this.layoutItemCurrentStock.Control = this.lblCurrentStockValue;
        this.layoutItemCurrentStock.Location = new System.Drawing.Point(0, 26);
        this.layoutItemCurrentStock.Name = "layoutItemCurrentStock";
        this.layoutItemCurrentStock.Size = new System.Drawing.Size(382, 26);
        this.layoutItemCurrentStock.Text = "Güncel Stok";
        this.layoutItemCurrentStock.TextSize = new System.Drawing.Size(90, 13);
        // 
        // layoutItemTurnover
        // 
        this.layoutItemTurnover.Control = this.lblTurnoverValue;
        this.layoutItemTurnover.Location = new System.Drawing.Point(0, 52);
        this.layoutItemTurnover.Name = "layoutItemTurnover";
        this.layoutItemTurnover.Size = new System.Drawing.Size(382, 26);
        this.layoutItemTurnover.Text = "Devir Hızı";
        this.layoutItemTurnover.TextSize = new System.Drawing.Size(90, 13);
        // 
        // emptySpaceStock
        // 
        this.emptySpaceStock.AllowHotTrack = false;
        this.emptySpaceStock.Location = new System.Drawing.Point(0, 102);
        this.emptySpaceStock.Name = "emptySpaceStock";
        this.emptySpaceStock.Size = new System.Drawing.Size(812, 426);
        this.emptySpaceStock.TextSize = new System.Drawing.Size(0, 0);
        // 
        // xtraTabPageUnits
        // 
        this.xtraTabPageUnits.Controls.Add(this.groupControlConversions);
        this.xtraTabPageUnits.Controls.Add(this.groupControlUnits);
        this.xtraTabPageUnits.Name = "xtraTabPageUnits";
        this.xtraTabPageUnits.Size = new System.Drawing.Size(832, 548);
        this.xtraTabPageUnits.Text = "Birim Yönetimi";
        // 
        // groupControlUnits
        // 
        this.groupControlUnits.Controls.Add(this.btnManageUnits);
        this.groupControlUnits.Controls.Add(this.btnDeleteUnit);
        this.groupControlUnits.Controls.Add(this.btnAddUnit);
        this.groupControlUnits.Controls.Add(this.gridControlUnits);
        this.groupControlUnits.Dock = System.Windows.Forms.DockStyle.Top;
        this.groupControlUnits.Location = new System.Drawing.Point(0, 0);
        this.groupControlUnits.Name = "groupControlUnits";
        this.groupControlUnits.Size = new System.Drawing.Size(832, 230);
        this.groupControlUnits.TabIndex = 0;
        this.groupControlUnits.Text = "Ürün Birimleri";
        // 
        // btnAddUnit
        // 
        this.btnAddUnit.Location = new System.Drawing.Point(638, 1);
        this.btnAddUnit.Name = "btnAddUnit";
        this.btnAddUnit.Size = new System.Drawing.Size(90, 23);
        this.btnAddUnit.TabIndex = 1;
        this.btnAddUnit.Text = "Birim Ekle";
        this.btnAddUnit.Click += new System.EventHandler(this.btnAddUnit_Click);
        // 
        // btnDeleteUnit
        // 
        this.btnDeleteUnit.Location = new System.Drawing.Point(734, 1);
        this.btnDeleteUnit.Name = "btnDeleteUnit";
        this.btnDeleteUnit.Size = new System.Drawing.Size(90, 23);
        this.btnDeleteUnit.TabIndex = 2;
        this.btnDeleteUnit.Text = "Birim Sil";
        this.btnDeleteUnit.Click += new System.EventHandler(this.btnDeleteUnit_Click);
        // 
        // btnManageUnits
        // 
        this.btnManageUnits.Location = new System.Drawing.Point(512, 1);
        this.btnManageUnits.Name = "btnManageUnits";
        this.btnManageUnits.Size = new System.Drawing.Size(120, 23);
        this.btnManageUnits.TabIndex = 3;
        this.btnManageUnits.Text = "Birim Yönetimi";
        this.btnManageUnits.Click += new System.EventHandler(this.btnManageUnits_Click);
        // 
        // gridControlUnits
        // 
        this.gridControlUnits.Dock = System.Windows.Forms.DockStyle.Fill;
        this.gridControlUnits.Location = new System.Drawing.Point(2, 28);
        this.gridControlUnits.MainView = this.gridViewUnits;
        this.gridControlUnits.Name = "gridControlUnits";
        this.gridControlUnits.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemLookUpEditUnit});
        this.gridControlUnits.Size = new System.Drawing.Size(828, 200);
        this.gridControlUnits.TabIndex = 0;
        this.gridControlUnits.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewUnits});
        // 
        // gridViewUnits
        // 
        this.gridViewUnits.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colUnitId,
            this.colIsBaseUnit});
        this.gridViewUnits.GridControl = this.gridControlUnits;
        this.gridViewUnits.Name = "gridViewUnits";
        this.gridViewUnits.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.None;
        this.gridViewUnits.OptionsView.ShowGroupPanel = false;
        // 
        // colUnitId
        // 
        this.colUnitId.Caption = "Birim";
        this.colUnitId.ColumnEdit = this.repositoryItemLookUpEditUnit;
        this.colUnitId.FieldName = "UnitId";
        this.colUnitId.Name = "colUnitId";
        this.colUnitId.Visible = true;
        this.colUnitId.VisibleIndex = 0;
        this.colUnitId.Width = 500;
        // 
        // repositoryItemLookUpEditUnit
        // 
        this.repositoryItemLookUpEditUnit.AutoHeight = false;
        this.repositoryItemLookUpEditUnit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.repositoryItemLookUpEditUnit.Name = "repositoryItemLookUpEditUnit";
        // 
        // colIsBaseUnit
        // 
        this.colIsBaseUnit.Caption = "Ana Birim";
        this.colIsBaseUnit.FieldName = "IsBaseUnit";
        this.colIsBaseUnit.Name = "colIsBaseUnit";
        this.colIsBaseUnit.Visible = true;
        this.colIsBaseUnit.VisibleIndex = 1;
        this.colIsBaseUnit.Width = 150;
        // 
        // groupControlConversions
        // 
        this.groupControlConversions.Controls.Add(this.btnDeleteConversion);
        this.groupControlConversions.Controls.Add(this.btnAddConversion);
        this.groupControlConversions.Controls.Add(this.gridControlConversions);
        this.groupControlConversions.Dock = System.Windows.Forms.DockStyle.Fill;
        this.groupControlConversions.Location = new System.Drawing.Point(0, 230);
        this.groupControlConversions.Name = "groupControlConversions";
        this.groupControlConversions.Size = new System.Drawing.Size(832, 318);
        this.groupControlConversions.TabIndex = 1;
        this.groupControlConversions.Text = "Birim Dönüşümleri (Örnek: 1 KUTU = 20 ADET → Kaynak: KUTU, Oran: 20, Hedef: ADET)";
        // 
        // btnAddConversion
        // 
        this.btnAddConversion.Location = new System.Drawing.Point(558, 1);
        this.btnAddConversion.Name = "btnAddConversion";
        this.btnAddConversion.Size = new System.Drawing.Size(130, 23);
        this.btnAddConversion.TabIndex = 1;
        this.btnAddConversion.Text = "Dönüşüm Ekle";
        this.btnAddConversion.Click += new System.EventHandler(this.btnAddConversion_Click);
        // 
        // btnDeleteConversion
        // 
        this.btnDeleteConversion.Location = new System.Drawing.Point(694, 1);
        this.btnDeleteConversion.Name = "btnDeleteConversion";
        this.btnDeleteConversion.Size = new System.Drawing.Size(130, 23);
        this.btnDeleteConversion.TabIndex = 2;
        this.btnDeleteConversion.Text = "Dönüşüm Sil";
        this.btnDeleteConversion.Click += new System.EventHandler(this.btnDeleteConversion_Click);
        // 
        // gridControlConversions
        // 
        this.gridControlConversions.Dock = System.Windows.Forms.DockStyle.Fill;
        this.gridControlConversions.Location = new System.Drawing.Point(2, 28);
        this.gridControlConversions.MainView = this.gridViewConversions;
        this.gridControlConversions.Name = "gridControlConversions";
        this.gridControlConversions.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemLookUpEditFromUnit,
            this.repositoryItemLookUpEditToUnit});
        this.gridControlConversions.Size = new System.Drawing.Size(828, 288);
        this.gridControlConversions.TabIndex = 0;
        this.gridControlConversions.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewConversions});
        // 
        // gridViewConversions
        // 
        this.gridViewConversions.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colFromUnitId,
            this.colConversionRate,
            this.colToUnitId,
            this.colDescription});
        this.gridViewConversions.GridControl = this.gridControlConversions;
        this.gridViewConversions.Name = "gridViewConversions";
        this.gridViewConversions.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.None;
        this.gridViewConversions.OptionsView.ShowGroupPanel = false;
        // 
        // colFromUnitId
        // 
        this.colFromUnitId.Caption = "1 Birim (Kaynak)";
        this.colFromUnitId.ColumnEdit = this.repositoryItemLookUpEditFromUnit;
        this.colFromUnitId.FieldName = "FromUnitId";
        this.colFromUnitId.Name = "colFromUnitId";
        this.colFromUnitId.Visible = true;
        this.colFromUnitId.VisibleIndex = 0;
        this.colFromUnitId.Width = 150;
        // 
        // repositoryItemLookUpEditFromUnit
        // 
        this.repositoryItemLookUpEditFromUnit.AutoHeight = false;
        this.repositoryItemLookUpEditFromUnit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.repositoryItemLookUpEditFromUnit.Name = "repositoryItemLookUpEditFromUnit";
        // 
        // colConversionRate
        // 
        this.colConversionRate.Caption = "= Kaç";
        this.colConversionRate.FieldName = "ConversionRate";
        this.colConversionRate.Name = "colConversionRate";
        this.colConversionRate.Visible = true;
        this.colConversionRate.VisibleIndex = 1;
        this.colConversionRate.Width = 100;
        // 
        // colToUnitId
        // 
        this.colToUnitId.Caption = "Birim (Hedef)";
        this.colToUnitId.ColumnEdit = this.repositoryItemLookUpEditToUnit;
        this.colToUnitId.FieldName = "ToUnitId";
        this.colToUnitId.Name = "colToUnitId";
        this.colToUnitId.Visible = true;
        this.colToUnitId.VisibleIndex = 2;
        this.colToUnitId.Width = 150;
        // 
        // repositoryItemLookUpEditToUnit
        // 
        this.repositoryItemLookUpEditToUnit.AutoHeight = false;
        this.repositoryItemLookUpEditToUnit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.repositoryItemLookUpEditToUnit.Name = "repositoryItemLookUpEditToUnit";
        // 
        // colDescription
        // 
        this.colDescription.Caption = "Açıklama";
        this.colDescription.FieldName = "Description";
        this.colDescription.Name = "colDescription";
        this.colDescription.Visible = true;
        this.colDescription.VisibleIndex = 3;
        this.colDescription.Width = 250;
        // 
        // xtraTabPageBarcodes
        // 
        this.xtraTabPageBarcodes.Controls.Add(this.groupControlBarcodes);
        this.xtraTabPageBarcodes.Name = "xtraTabPageBarcodes";
        this.xtraTabPageBarcodes.Size = new System.Drawing.Size(832, 548);
        this.xtraTabPageBarcodes.Text = "Barkodlar";
        // 
        // groupControlBarcodes
        // 
        this.groupControlBarcodes.Controls.Add(this.btnDeleteBarcode);
        this.groupControlBarcodes.Controls.Add(this.btnAddBarcode);
        this.groupControlBarcodes.Controls.Add(this.gridControlBarcodes);
        this.groupControlBarcodes.Dock = System.Windows.Forms.DockStyle.Fill;
        this.groupControlBarcodes.Location = new System.Drawing.Point(0, 0);
        this.groupControlBarcodes.Name = "groupControlBarcodes";
        this.groupControlBarcodes.Size = new System.Drawing.Size(832, 548);
        this.groupControlBarcodes.TabIndex = 0;
        this.groupControlBarcodes.Text = "Ürün Barkodları (Her birim için ayrı barkod tanımlanabilir)";
        // 
        // btnAddBarcode
        // 
        this.btnAddBarcode.Location = new System.Drawing.Point(638, 1);
        this.btnAddBarcode.Name = "btnAddBarcode";
        this.btnAddBarcode.Size = new System.Drawing.Size(90, 23);
        this.btnAddBarcode.TabIndex = 1;
        this.btnAddBarcode.Text = "Barkod Ekle";
        this.btnAddBarcode.Click += new System.EventHandler(this.btnAddBarcode_Click);
        // 
        // btnDeleteBarcode
        // 
        this.btnDeleteBarcode.Location = new System.Drawing.Point(734, 1);
        this.btnDeleteBarcode.Name = "btnDeleteBarcode";
        this.btnDeleteBarcode.Size = new System.Drawing.Size(90, 23);
        this.btnDeleteBarcode.TabIndex = 2;
        this.btnDeleteBarcode.Text = "Barkod Sil";
        this.btnDeleteBarcode.Click += new System.EventHandler(this.btnDeleteBarcode_Click);
        // 
        // gridControlBarcodes
        // 
        this.gridControlBarcodes.Dock = System.Windows.Forms.DockStyle.Fill;
        this.gridControlBarcodes.Location = new System.Drawing.Point(2, 28);
        this.gridControlBarcodes.MainView = this.gridViewBarcodes;
        this.gridControlBarcodes.Name = "gridControlBarcodes";
        this.gridControlBarcodes.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemLookUpEditBarcodeUnit});
        this.gridControlBarcodes.Size = new System.Drawing.Size(828, 518);
        this.gridControlBarcodes.TabIndex = 0;
        this.gridControlBarcodes.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewBarcodes});
        // 
        // gridViewBarcodes
        // 
        this.gridViewBarcodes.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colBarcodeUnitId,
            this.colBarcode});
        this.gridViewBarcodes.GridControl = this.gridControlBarcodes;
        this.gridViewBarcodes.Name = "gridViewBarcodes";
        this.gridViewBarcodes.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.None;
        this.gridViewBarcodes.OptionsView.ShowGroupPanel = false;
        // 
        // colBarcodeUnitId
        // 
        this.colBarcodeUnitId.Caption = "Birim";
        this.colBarcodeUnitId.ColumnEdit = this.repositoryItemLookUpEditBarcodeUnit;
        this.colBarcodeUnitId.FieldName = "UnitId";
        this.colBarcodeUnitId.Name = "colBarcodeUnitId";
        this.colBarcodeUnitId.Visible = true;
        this.colBarcodeUnitId.VisibleIndex = 0;
        this.colBarcodeUnitId.Width = 200;
        // 
        // repositoryItemLookUpEditBarcodeUnit
        // 
        this.repositoryItemLookUpEditBarcodeUnit.AutoHeight = false;
        this.repositoryItemLookUpEditBarcodeUnit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.repositoryItemLookUpEditBarcodeUnit.Name = "repositoryItemLookUpEditBarcodeUnit";
        // 
        // colBarcode
        // 
        this.colBarcode.Caption = "Barkod";
        this.colBarcode.FieldName = "Barcode";
        this.colBarcode.Name = "colBarcode";
        this.colBarcode.Visible = true;
        this.colBarcode.VisibleIndex = 1;
        this.colBarcode.Width = 500;
        // 
        // xtraTabPageAttributes
        // 
        this.xtraTabPageAttributes.Controls.Add(this.gridControlAttributes);
        this.xtraTabPageAttributes.Controls.Add(this.panelAttributesTop);
        this.xtraTabPageAttributes.Name = "xtraTabPageAttributes";
        this.xtraTabPageAttributes.Size = new System.Drawing.Size(832, 548);
        this.xtraTabPageAttributes.Text = "Özellikler";
        // 
        // panelAttributesTop
        // 
        this.panelAttributesTop.Controls.Add(this.btnManageAttributes);
        this.panelAttributesTop.Dock = System.Windows.Forms.DockStyle.Top;
        this.panelAttributesTop.Location = new System.Drawing.Point(0, 0);
        this.panelAttributesTop.Name = "panelAttributesTop";
        this.panelAttributesTop.Size = new System.Drawing.Size(832, 36);
        this.panelAttributesTop.TabIndex = 0;
        // 
        // btnManageAttributes
        // 
        this.btnManageAttributes.Location = new System.Drawing.Point(4, 6);
        this.btnManageAttributes.Name = "btnManageAttributes";
        this.btnManageAttributes.Size = new System.Drawing.Size(180, 24);
        this.btnManageAttributes.TabIndex = 0;
        this.btnManageAttributes.Text = "Özellik Tanımlarını Yönet";
        this.btnManageAttributes.Click += new System.EventHandler(this.btnManageAttributes_Click);
        // 
        // gridControlAttributes
        // 
        this.gridControlAttributes.Dock = System.Windows.Forms.DockStyle.Fill;
        this.gridControlAttributes.Location = new System.Drawing.Point(0, 36);
        this.gridControlAttributes.MainView = this.gridViewAttributes;
        this.gridControlAttributes.Name = "gridControlAttributes";
        this.gridControlAttributes.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemComboBoxAttrValue,
            this.repositoryItemCheckEditAttrBool,
            this.repositoryItemDateEditAttr,
            this.repositoryItemSpinEditAttr,
            this.repositoryItemTextEditAttr});
        this.gridControlAttributes.Size = new System.Drawing.Size(832, 512);
        this.gridControlAttributes.TabIndex = 1;
        this.gridControlAttributes.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewAttributes});
        // 
        // gridViewAttributes
        // 
        this.gridViewAttributes.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colAttrName,
            this.colAttrValue,
            this.colAttrDataType,
            this.colAttrRequired});
        this.gridViewAttributes.GridControl = this.gridControlAttributes;
        this.gridViewAttributes.Name = "gridViewAttributes";
        this.gridViewAttributes.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.None;
        this.gridViewAttributes.OptionsView.ShowGroupPanel = false;
        // 
        // colAttrName
        // 
        this.colAttrName.Caption = "Özellik";
        this.colAttrName.FieldName = "AttributeName";
        this.colAttrName.Name = "colAttrName";
        this.colAttrName.Visible = true;
        this.colAttrName.VisibleIndex = 0;
        this.colAttrName.Width = 200;
        this.colAttrName.OptionsColumn.AllowEdit = false;
        // 
        // colAttrValue
        // 
        this.colAttrValue.Caption = "Değer";
        this.colAttrValue.FieldName = "Value";
        this.colAttrValue.Name = "colAttrValue";
        this.colAttrValue.Visible = true;
        this.colAttrValue.VisibleIndex = 1;
        this.colAttrValue.Width = 400;
        // 
        // colAttrDataType
        // 
        this.colAttrDataType.Caption = "Tip";
        this.colAttrDataType.FieldName = "DataTypeName";
        this.colAttrDataType.Name = "colAttrDataType";
        this.colAttrDataType.Visible = true;
        this.colAttrDataType.VisibleIndex = 2;
        this.colAttrDataType.Width = 100;
        this.colAttrDataType.OptionsColumn.AllowEdit = false;
        // 
        // colAttrRequired
        // 
        this.colAttrRequired.Caption = "Zorunlu";
        this.colAttrRequired.FieldName = "IsRequired";
        this.colAttrRequired.Name = "colAttrRequired";
        this.colAttrRequired.Visible = true;
        this.colAttrRequired.VisibleIndex = 3;
        this.colAttrRequired.Width = 80;
        this.colAttrRequired.OptionsColumn.AllowEdit = false;
        // 
        // repositoryItemComboBoxAttrValue
        // 
        this.repositoryItemComboBoxAttrValue.AutoHeight = false;
        this.repositoryItemComboBoxAttrValue.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.repositoryItemComboBoxAttrValue.Name = "repositoryItemComboBoxAttrValue";
        // 
        // repositoryItemCheckEditAttrBool
        // 
        this.repositoryItemCheckEditAttrBool.AutoHeight = false;
        this.repositoryItemCheckEditAttrBool.Name = "repositoryItemCheckEditAttrBool";
        // 
        // repositoryItemDateEditAttr
        // 
        this.repositoryItemDateEditAttr.AutoHeight = false;
        this.repositoryItemDateEditAttr.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.repositoryItemDateEditAttr.Name = "repositoryItemDateEditAttr";
        this.repositoryItemDateEditAttr.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        // 
        // repositoryItemSpinEditAttr
        // 
        this.repositoryItemSpinEditAttr.AutoHeight = false;
        this.repositoryItemSpinEditAttr.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
        this.repositoryItemSpinEditAttr.Name = "repositoryItemSpinEditAttr";
        this.repositoryItemSpinEditAttr.IsFloatValue = true;
        this.repositoryItemSpinEditAttr.Mask.EditMask = "n4";
        // 
        // repositoryItemTextEditAttr
        // 
        this.repositoryItemTextEditAttr.AutoHeight = false;
        this.repositoryItemTextEditAttr.Name = "repositoryItemTextEditAttr";
        // 
        // xtraTabPageSerialLot
        // 
        this.xtraTabPageSerialLot.Controls.Add(this.gridControlSerialLot);
        this.xtraTabPageSerialLot.Controls.Add(this.panelSerialLotTop);
        this.xtraTabPageSerialLot.Name = "xtraTabPageSerialLot";
        this.xtraTabPageSerialLot.Size = new System.Drawing.Size(832, 548);
        this.xtraTabPageSerialLot.Text = "Seri/Lot";
        this.xtraTabPageSerialLot.PageVisible = false;
        // 
        // panelSerialLotTop
        // 
        this.panelSerialLotTop.Controls.Add(this.btnDeleteSerialLot);
        this.panelSerialLotTop.Controls.Add(this.btnAddSerialLot);
        this.panelSerialLotTop.Dock = System.Windows.Forms.DockStyle.Top;
        this.panelSerialLotTop.Location = new System.Drawing.Point(0, 0);
        this.panelSerialLotTop.Name = "panelSerialLotTop";
        this.panelSerialLotTop.Size = new System.Drawing.Size(832, 36);
        this.panelSerialLotTop.TabIndex = 0;
        // 
        // btnAddSerialLot
        // 
        this.btnAddSerialLot.Location = new System.Drawing.Point(4, 6);
        this.btnAddSerialLot.Name = "btnAddSerialLot";
        this.btnAddSerialLot.Size = new System.Drawing.Size(130, 24);
        this.btnAddSerialLot.TabIndex = 0;
        this.btnAddSerialLot.Text = "Ekle";
        this.btnAddSerialLot.Click += new System.EventHandler(this.btnAddSerialLot_Click);
        // 
        // btnDeleteSerialLot
        // 
        this.btnDeleteSerialLot.Location = new System.Drawing.Point(140, 6);
        this.btnDeleteSerialLot.Name = "btnDeleteSerialLot";
        this.btnDeleteSerialLot.Size = new System.Drawing.Size(130, 24);
        this.btnDeleteSerialLot.TabIndex = 1;
        this.btnDeleteSerialLot.Text = "Sil";
        this.btnDeleteSerialLot.Click += new System.EventHandler(this.btnDeleteSerialLot_Click);
        // 
        // gridControlSerialLot
        // 
        this.gridControlSerialLot.Dock = System.Windows.Forms.DockStyle.Fill;
        this.gridControlSerialLot.Location = new System.Drawing.Point(0, 36);
        this.gridControlSerialLot.MainView = this.gridViewSerialLot;
        this.gridControlSerialLot.Name = "gridControlSerialLot";
        this.gridControlSerialLot.Size = new System.Drawing.Size(832, 512);
        this.gridControlSerialLot.TabIndex = 1;
        this.gridControlSerialLot.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewSerialLot});
        // 
        // gridViewSerialLot
        // 
        this.gridViewSerialLot.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colSerialLotNumber,
            this.colSerialLotStatus,
            this.colSerialLotWarehouse,
            this.colSerialLotExpiry,
            this.colSerialLotDescription});
        this.gridViewSerialLot.GridControl = this.gridControlSerialLot;
        this.gridViewSerialLot.Name = "gridViewSerialLot";
        this.gridViewSerialLot.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.None;
        this.gridViewSerialLot.OptionsView.ShowGroupPanel = false;
        // 
        // colSerialLotNumber
        // 
        this.colSerialLotNumber.Caption = "Numara";
        this.colSerialLotNumber.FieldName = "Number";
        this.colSerialLotNumber.Name = "colSerialLotNumber";
        this.colSerialLotNumber.Visible = true;
        this.colSerialLotNumber.VisibleIndex = 0;
        this.colSerialLotNumber.Width = 200;
        // 
        // colSerialLotStatus
        // 
        this.colSerialLotStatus.Caption = "Durum";
        this.colSerialLotStatus.FieldName = "StatusText";
        this.colSerialLotStatus.Name = "colSerialLotStatus";
        this.colSerialLotStatus.Visible = true;
        this.colSerialLotStatus.VisibleIndex = 1;
        this.colSerialLotStatus.Width = 120;
        this.colSerialLotStatus.OptionsColumn.AllowEdit = false;
        // 
        // colSerialLotWarehouse
        // 
        this.colSerialLotWarehouse.Caption = "Depo";
        this.colSerialLotWarehouse.FieldName = "WarehouseName";
        this.colSerialLotWarehouse.Name = "colSerialLotWarehouse";
        this.colSerialLotWarehouse.Visible = true;
        this.colSerialLotWarehouse.VisibleIndex = 2;
        this.colSerialLotWarehouse.Width = 150;
        this.colSerialLotWarehouse.OptionsColumn.AllowEdit = false;
        // 
        // colSerialLotExpiry
        // 
        this.colSerialLotExpiry.Caption = "SKT";
        this.colSerialLotExpiry.FieldName = "ExpiryDate";
        this.colSerialLotExpiry.Name = "colSerialLotExpiry";
        this.colSerialLotExpiry.Visible = true;
        this.colSerialLotExpiry.VisibleIndex = 3;
        this.colSerialLotExpiry.Width = 120;
        this.colSerialLotExpiry.OptionsColumn.AllowEdit = false;
        // 
        // colSerialLotDescription
        // 
        this.colSerialLotDescription.Caption = "Açıklama";
        this.colSerialLotDescription.FieldName = "Description";
        this.colSerialLotDescription.Name = "colSerialLotDescription";
        this.colSerialLotDescription.Visible = true;
        this.colSerialLotDescription.VisibleIndex = 4;
        this.colSerialLotDescription.Width = 200;
        this.colSerialLotDescription.OptionsColumn.AllowEdit = false;
        // 
        // xtraTabPageVariants
        // 
        this.xtraTabPageVariants.Controls.Add(this.groupControlVariants);
        this.xtraTabPageVariants.Controls.Add(this.groupControlVariantGroups);
        this.xtraTabPageVariants.Controls.Add(this.panelVariantsTop);
        this.xtraTabPageVariants.Name = "xtraTabPageVariants";
        this.xtraTabPageVariants.Size = new System.Drawing.Size(832, 548);
        this.xtraTabPageVariants.Text = "Varyantlar";
        // 
        // btnApplyTemplate
        // 
        this.btnApplyTemplate = new DevExpress.XtraEditors.SimpleButton();
        this.btnApplyTemplate.Location = new System.Drawing.Point(520, 6);
        this.btnApplyTemplate.Name = "btnApplyTemplate";
        this.btnApplyTemplate.Size = new System.Drawing.Size(160, 24);
        this.btnApplyTemplate.TabIndex = 2;
        this.btnApplyTemplate.Text = "Şablondan Uygula";
        this.btnApplyTemplate.Click += new System.EventHandler(this.btnApplyTemplate_Click);
        // 
        // btnManageTemplates
        // 
        this.btnManageTemplates = new DevExpress.XtraEditors.SimpleButton();
        this.btnManageTemplates.Location = new System.Drawing.Point(686, 6);
        this.btnManageTemplates.Name = "btnManageTemplates";
        this.btnManageTemplates.Size = new System.Drawing.Size(140, 24);
        this.btnManageTemplates.TabIndex = 3;
        this.btnManageTemplates.Text = "Şablonları Yönet";
        this.btnManageTemplates.Click += new System.EventHandler(this.btnManageTemplates_Click);
        // 
        // panelVariantsTop
        // 
        this.panelVariantsTop.Controls.Add(this.btnManageTemplates);
        this.panelVariantsTop.Controls.Add(this.btnApplyTemplate);
        this.panelVariantsTop.Controls.Add(this.btnGenerateVariants);
        this.panelVariantsTop.Controls.Add(this.chkHasVariants);
        this.panelVariantsTop.Dock = System.Windows.Forms.DockStyle.Top;
        this.panelVariantsTop.Location = new System.Drawing.Point(0, 0);
        this.panelVariantsTop.Name = "panelVariantsTop";
        this.panelVariantsTop.Size = new System.Drawing.Size(832, 36);
        this.panelVariantsTop.TabIndex = 0;
        // 
        // chkHasVariants
        // 
        this.chkHasVariants.Location = new System.Drawing.Point(4, 8);
        this.chkHasVariants.Name = "chkHasVariants";
        this.chkHasVariants.Properties.Caption = "Bu ürünün varyantları var (beden, renk vb.)";
        this.chkHasVariants.Size = new System.Drawing.Size(300, 20);
        this.chkHasVariants.TabIndex = 0;
        this.chkHasVariants.CheckedChanged += new System.EventHandler(this.chkHasVariants_CheckedChanged);
        // 
        // btnGenerateVariants
        // 
        this.btnGenerateVariants.Location = new System.Drawing.Point(314, 6);
        this.btnGenerateVariants.Name = "btnGenerateVariants";
        this.btnGenerateVariants.Size = new System.Drawing.Size(200, 24);
        this.btnGenerateVariants.TabIndex = 1;
        this.btnGenerateVariants.Text = "Kombinasyonları Oluştur";
        this.btnGenerateVariants.Click += new System.EventHandler(this.btnGenerateVariants_Click);
        // 
        // groupControlVariantGroups
        // 
        this.groupControlVariantGroups.Controls.Add(this.gridControlVariantGroups);
        this.groupControlVariantGroups.Controls.Add(this.panelVariantGroupsTop);
        this.groupControlVariantGroups.Dock = System.Windows.Forms.DockStyle.Top;
        this.groupControlVariantGroups.Location = new System.Drawing.Point(0, 36);
        this.groupControlVariantGroups.Name = "groupControlVariantGroups";
        this.groupControlVariantGroups.Size = new System.Drawing.Size(832, 210);
        this.groupControlVariantGroups.TabIndex = 1;
        this.groupControlVariantGroups.Text = "Varyant Grupları";
        // 
        // panelVariantGroupsTop
        // 
        this.panelVariantGroupsTop.Controls.Add(this.btnDeleteVariantGroup);
        this.panelVariantGroupsTop.Controls.Add(this.btnAddVariantGroup);
        this.panelVariantGroupsTop.Dock = System.Windows.Forms.DockStyle.Top;
        this.panelVariantGroupsTop.Location = new System.Drawing.Point(2, 21);
        this.panelVariantGroupsTop.Name = "panelVariantGroupsTop";
        this.panelVariantGroupsTop.Size = new System.Drawing.Size(828, 32);
        this.panelVariantGroupsTop.TabIndex = 0;
        // 
        // btnAddVariantGroup
        // 
        this.btnAddVariantGroup.Location = new System.Drawing.Point(4, 4);
        this.btnAddVariantGroup.Name = "btnAddVariantGroup";
        this.btnAddVariantGroup.Size = new System.Drawing.Size(120, 24);
        this.btnAddVariantGroup.TabIndex = 0;
        this.btnAddVariantGroup.Text = "Grup Ekle";
        this.btnAddVariantGroup.Click += new System.EventHandler(this.btnAddVariantGroup_Click);
        // 
        // btnDeleteVariantGroup
        // 
        this.btnDeleteVariantGroup.Location = new System.Drawing.Point(130, 4);
        this.btnDeleteVariantGroup.Name = "btnDeleteVariantGroup";
        this.btnDeleteVariantGroup.Size = new System.Drawing.Size(120, 24);
        this.btnDeleteVariantGroup.TabIndex = 1;
        this.btnDeleteVariantGroup.Text = "Grup Sil";
        this.btnDeleteVariantGroup.Click += new System.EventHandler(this.btnDeleteVariantGroup_Click);
        // 
        // gridControlVariantGroups
        // 
        this.gridControlVariantGroups.Dock = System.Windows.Forms.DockStyle.Fill;
        this.gridControlVariantGroups.Location = new System.Drawing.Point(2, 53);
        this.gridControlVariantGroups.MainView = this.gridViewVariantGroups;
        this.gridControlVariantGroups.Name = "gridControlVariantGroups";
        this.gridControlVariantGroups.Size = new System.Drawing.Size(828, 155);
        this.gridControlVariantGroups.TabIndex = 1;
        this.gridControlVariantGroups.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewVariantGroups});
        // 
        // gridViewVariantGroups
        // 
        this.gridViewVariantGroups.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colVGName,
            this.colVGValues});
        this.gridViewVariantGroups.GridControl = this.gridControlVariantGroups;
        this.gridViewVariantGroups.Name = "gridViewVariantGroups";
        this.gridViewVariantGroups.OptionsView.ShowGroupPanel = false;
        this.gridViewVariantGroups.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.None;
        // 
        // colVGName
        // 
        this.colVGName.Caption = "Grup Adı (örn: Beden)";
        this.colVGName.FieldName = "Name";
        this.colVGName.Name = "colVGName";
        this.colVGName.Visible = true;
        this.colVGName.VisibleIndex = 0;
        this.colVGName.Width = 200;
        // 
        // colVGValues
        // 
        this.colVGValues.Caption = "Değerler (virgülle ayırın: S,M,L,XL)";
        this.colVGValues.FieldName = "ValuesText";
        this.colVGValues.Name = "colVGValues";
        this.colVGValues.Visible = true;
        this.colVGValues.VisibleIndex = 1;
        this.colVGValues.Width = 400;
        // 
        // groupControlVariants
        // 
        this.groupControlVariants.Controls.Add(this.gridControlVariants);
        this.groupControlVariants.Controls.Add(this.panelVariantsGridTop);
        this.groupControlVariants.Dock = System.Windows.Forms.DockStyle.Fill;
        this.groupControlVariants.Location = new System.Drawing.Point(0, 246);
        this.groupControlVariants.Name = "groupControlVariants";
        this.groupControlVariants.Size = new System.Drawing.Size(832, 302);
        this.groupControlVariants.TabIndex = 2;
        this.groupControlVariants.Text = "Oluşturulan Varyantlar";
        // 
        // panelVariantsGridTop
        // 
        this.panelVariantsGridTop.Controls.Add(this.btnDeleteVariant);
        this.panelVariantsGridTop.Dock = System.Windows.Forms.DockStyle.Top;
        this.panelVariantsGridTop.Location = new System.Drawing.Point(2, 21);
        this.panelVariantsGridTop.Name = "panelVariantsGridTop";
        this.panelVariantsGridTop.Size = new System.Drawing.Size(828, 32);
        this.panelVariantsGridTop.TabIndex = 0;
        // 
        // btnDeleteVariant
        // 
        this.btnDeleteVariant.Location = new System.Drawing.Point(4, 4);
        this.btnDeleteVariant.Name = "btnDeleteVariant";
        this.btnDeleteVariant.Size = new System.Drawing.Size(120, 24);
        this.btnDeleteVariant.TabIndex = 0;
        this.btnDeleteVariant.Text = "Varyant Sil";
        this.btnDeleteVariant.Click += new System.EventHandler(this.btnDeleteVariant_Click);
        // 
        // gridControlVariants
        // 
        this.gridControlVariants.Dock = System.Windows.Forms.DockStyle.Fill;
        this.gridControlVariants.Location = new System.Drawing.Point(2, 53);
        this.gridControlVariants.MainView = this.gridViewVariants;
        this.gridControlVariants.Name = "gridControlVariants";
        this.gridControlVariants.Size = new System.Drawing.Size(828, 247);
        this.gridControlVariants.TabIndex = 1;
        this.gridControlVariants.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewVariants});
        // 
        // gridViewVariants
        // 
        this.gridViewVariants.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colVarCombination,
            this.colVarCode,
            this.colVarBarcode,
            this.colVarPrice,
            this.colVarActive});
        this.gridViewVariants.GridControl = this.gridControlVariants;
        this.gridViewVariants.Name = "gridViewVariants";
        this.gridViewVariants.OptionsView.ShowGroupPanel = false;
        this.gridViewVariants.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.None;
        // 
        // colVarCombination
        // 
        this.colVarCombination.Caption = "Kombinasyon";
        this.colVarCombination.FieldName = "Combination";
        this.colVarCombination.Name = "colVarCombination";
        this.colVarCombination.Visible = true;
        this.colVarCombination.VisibleIndex = 0;
        this.colVarCombination.Width = 200;
        this.colVarCombination.OptionsColumn.AllowEdit = false;
        // 
        // colVarCode
        // 
        this.colVarCode.Caption = "Ürün Kodu";
        this.colVarCode.FieldName = "Code";
        this.colVarCode.Name = "colVarCode";
        this.colVarCode.Visible = true;
        this.colVarCode.VisibleIndex = 1;
        this.colVarCode.Width = 150;
        // 
        // colVarBarcode
        // 
        this.colVarBarcode.Caption = "Barkod";
        this.colVarBarcode.FieldName = "Barcode";
        this.colVarBarcode.Name = "colVarBarcode";
        this.colVarBarcode.Visible = true;
        this.colVarBarcode.VisibleIndex = 2;
        this.colVarBarcode.Width = 150;
        // 
        // colVarPrice
        // 
        this.colVarPrice.Caption = "Fiyat (boş = ana üründen)";
        this.colVarPrice.FieldName = "Price";
        this.colVarPrice.Name = "colVarPrice";
        this.colVarPrice.Visible = true;
        this.colVarPrice.VisibleIndex = 3;
        this.colVarPrice.Width = 150;
        // 
        // colVarActive
        // 
        this.colVarActive.Caption = "Aktif";
        this.colVarActive.FieldName = "IsActive";
        this.colVarActive.Name = "colVarActive";
        this.colVarActive.Visible = true;
        this.colVarActive.VisibleIndex = 4;
        this.colVarActive.Width = 60;
        // 
        // xtraTabPageUdi
        // 
        this.xtraTabPageUdi.Controls.Add(this.gridControlUdi);
        this.xtraTabPageUdi.Name = "xtraTabPageUdi";
        this.xtraTabPageUdi.Size = new System.Drawing.Size(832, 548);
        this.xtraTabPageUdi.Text = "Kullanıcı Tanımlı Bilgi";
        // 
        // gridControlUdi
        // 
        this.gridControlUdi.Dock = System.Windows.Forms.DockStyle.Fill;
        this.gridControlUdi.Location = new System.Drawing.Point(0, 0);
        this.gridControlUdi.MainView = this.gridViewUdi;
        this.gridControlUdi.Name = "gridControlUdi";
        this.gridControlUdi.Size = new System.Drawing.Size(832, 548);
        this.gridControlUdi.TabIndex = 0;
        this.gridControlUdi.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewUdi});
        // 
        // gridViewUdi
        // 
        this.gridViewUdi.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colUdiCode,
            this.colUdiDescription});
        this.gridViewUdi.GridControl = this.gridControlUdi;
        this.gridViewUdi.Name = "gridViewUdi";
        this.gridViewUdi.OptionsView.ShowGroupPanel = false;
        this.gridViewUdi.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
        this.gridViewUdi.OptionsBehavior.Editable = true;
        this.gridViewUdi.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
        // 
        // colUdiCode
        // 
        this.colUdiCode.Caption = "Kod";
        this.colUdiCode.FieldName = "Code";
        this.colUdiCode.Name = "colUdiCode";
        this.colUdiCode.Visible = true;
        this.colUdiCode.VisibleIndex = 0;
        this.colUdiCode.Width = 200;
        // 
        // colUdiDescription
        // 
        this.colUdiDescription.Caption = "Açıklama";
        this.colUdiDescription.FieldName = "Description";
        this.colUdiDescription.Name = "colUdiDescription";
        this.colUdiDescription.Visible = true;
        this.colUdiDescription.VisibleIndex = 1;
        this.colUdiDescription.OptionsColumn.AllowEdit = false;
        // 
        // ProductProcessForm
        // 
        this.Appearance.Options.UseFont = true;
        this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 16F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(834, 628);
        this.Controls.Add(this.xtraTabControl1);
        this.Controls.Add(this.layoutControlHeader);
        this.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
        this.IconOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage) (resources.GetObject("ProductProcessForm.IconOptions.SvgImage")));
        this.Margin = new System.Windows.Forms.Padding(4);
        this.Name = "ProductProcessForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Ürün Düzenle";
        ((System.ComponentModel.ISupportInitialize) (this.xtraTabControl1)).EndInit();
        this.xtraTabControl1.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize) (this.teProductName.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.toggleSwitchStatus.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.spPrice.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.lookUpEditCategory.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.checkedComboBoxFirms.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.teUnit.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.txtSalesAccountCode.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.txtPurchaseAccountCode.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.txtInventoryAccountCode.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.cmbTrackingType.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.spMinimumStock.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.spMaximumStock.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.spReorderPoint.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.spAverageCost.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridViewUnits)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlUnits)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemLookUpEditUnit)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.groupControlUnits)).EndInit();
        this.groupControlUnits.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize) (this.gridViewConversions)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlConversions)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemLookUpEditFromUnit)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemLookUpEditToUnit)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.groupControlConversions)).EndInit();
        this.groupControlConversions.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize) (this.gridViewBarcodes)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlBarcodes)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemLookUpEditBarcodeUnit)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.groupControlBarcodes)).EndInit();
        this.groupControlBarcodes.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemTextEditAttr)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemSpinEditAttr)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemDateEditAttr.CalendarTimeProperties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemDateEditAttr)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemCheckEditAttrBool)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.repositoryItemComboBoxAttrValue)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridViewAttributes)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlAttributes)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridViewSerialLot)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlSerialLot)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.chkHasVariants.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridViewVariantGroups)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlVariantGroups)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.groupControlVariantGroups)).EndInit();
        this.groupControlVariantGroups.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize) (this.gridViewVariants)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlVariants)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.groupControlVariants)).EndInit();
        this.groupControlVariants.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize) (this.gridViewUdi)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.gridControlUdi)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.emptySpaceStock)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemTurnover)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemCurrentStock)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemAvgCost)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutGroupStockInfo)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemReorderPoint)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemMaxStock)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemMinStock)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutGroupStockLimits)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.lcgStockRoot)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutControlStock)).EndInit();
        this.layoutControlStock.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize) (this.emptySpaceGeneral)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemInventoryAccount)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemPurchaseAccount)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemSalesAccount)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutGroupAccounting)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemTrackingType)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemFirms)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemUnit)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemPrice)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemCategory)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.lcgGeneralRoot)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutControlGeneral)).EndInit();
        this.layoutControlGeneral.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemStatus)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemProductName)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutItemProductCode)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.teProductCode.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.lcgHeaderRoot)).EndInit();
        ((System.ComponentModel.ISupportInitialize) (this.layoutControlHeader)).EndInit();
        this.layoutControlHeader.ResumeLayout(false);
        this.ResumeLayout(false);
    }
}
}

namespace WelroRex.Forms
{
    partial class InvoiceProcessForm
    {
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InvoiceProcessForm));
            layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            txtInvoiceNumber = new DevExpress.XtraEditors.TextEdit();
            txtDocumentNumber = new DevExpress.XtraEditors.TextEdit();
            dateInvoiceDate = new DevExpress.XtraEditors.DateEdit();
            cmbInvoiceType = new DevExpress.XtraEditors.ComboBoxEdit();
            _lookUpWarehouse = new DevExpress.XtraEditors.LookUpEdit();
            lookUpFirmCode = new WelroRex.Controls.Lookup.FirmLookupButtonEdit();
            lookUpFirmName = new WelroRex.Controls.Lookup.FirmLookupButtonEdit();
            lookUpRepresentative = new DevExpress.XtraEditors.LookUpEdit();
            cmbCurrency = new DevExpress.XtraEditors.ComboBoxEdit();
            cmbPaymentMethod = new DevExpress.XtraEditors.ComboBoxEdit();
            spnPaymentDueDays = new DevExpress.XtraEditors.SpinEdit();
            txtDescription = new DevExpress.XtraEditors.MemoEdit();
            btnRemoveDetail = new DevExpress.XtraEditors.SimpleButton();
            gridControlDetails = new DevExpress.XtraGrid.GridControl();
            gridViewDetails = new DevExpress.XtraGrid.Views.Grid.GridView();
            gridControlExpensesDiscounts = new DevExpress.XtraGrid.GridControl();
            gridViewExpensesDiscounts = new DevExpress.XtraGrid.Views.Grid.GridView();
            gridControlTotals = new DevExpress.XtraGrid.GridControl();
            gridViewTotals = new DevExpress.XtraGrid.Views.Grid.GridView();
            txtTotalAmount = new DevExpress.XtraEditors.TextEdit();
            txtVatTotal = new DevExpress.XtraEditors.TextEdit();
            txtGrandTotal = new DevExpress.XtraEditors.TextEdit();
            layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
            _layoutWarehouseItem = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem5 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItemRepresentative = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem6 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem7 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem18 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItemExpensesDiscounts = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItemTotals = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem19 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem20 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem21 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItemPaymentMethod = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItemPaymentDueDays = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItemDocumentNumber = new DevExpress.XtraLayout.LayoutControlItem();
            emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            layoutControlItem17 = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)layoutControl1).BeginInit();
            layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)txtInvoiceNumber.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtDocumentNumber.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dateInvoiceDate.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dateInvoiceDate.Properties.CalendarTimeProperties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cmbInvoiceType.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)_lookUpWarehouse.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)lookUpFirmCode.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)lookUpFirmName.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)lookUpRepresentative.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cmbCurrency.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cmbPaymentMethod.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)spnPaymentDueDays.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtDescription.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridControlDetails).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewDetails).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridControlExpensesDiscounts).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewExpensesDiscounts).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridControlTotals).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewTotals).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtTotalAmount.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtVatTotal.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtGrandTotal.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlGroup1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)_layoutWarehouseItem).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem4).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem5).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItemRepresentative).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem6).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem7).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem18).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItemExpensesDiscounts).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItemTotals).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem19).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem20).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem21).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItemPaymentMethod).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItemPaymentDueDays).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItemDocumentNumber).BeginInit();
            ((System.ComponentModel.ISupportInitialize)emptySpaceItem1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem17).BeginInit();
            SuspendLayout();
            // 
            // layoutControl1
            // 
            layoutControl1.Controls.Add(txtInvoiceNumber);
            layoutControl1.Controls.Add(dateInvoiceDate);
            layoutControl1.Controls.Add(cmbInvoiceType);
            layoutControl1.Controls.Add(_lookUpWarehouse);
            layoutControl1.Controls.Add(lookUpFirmCode);
            layoutControl1.Controls.Add(lookUpFirmName);
            layoutControl1.Controls.Add(lookUpRepresentative);
            layoutControl1.Controls.Add(cmbCurrency);
            layoutControl1.Controls.Add(cmbPaymentMethod);
            layoutControl1.Controls.Add(spnPaymentDueDays);
            layoutControl1.Controls.Add(txtDescription);
            layoutControl1.Controls.Add(btnRemoveDetail);
            layoutControl1.Controls.Add(gridControlDetails);
            layoutControl1.Controls.Add(gridControlExpensesDiscounts);
            layoutControl1.Controls.Add(gridControlTotals);
            layoutControl1.Controls.Add(txtTotalAmount);
            layoutControl1.Controls.Add(txtVatTotal);
            layoutControl1.Controls.Add(txtGrandTotal);
            layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            layoutControl1.Location = new System.Drawing.Point(0, 0);
            layoutControl1.Name = "layoutControl1";
            layoutControl1.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(-1050, 191, 650, 400);
            layoutControl1.Root = layoutControlGroup1;
            layoutControl1.Size = new System.Drawing.Size(1576, 797);
            layoutControl1.TabIndex = 0;
            layoutControl1.Text = "layoutControl1";
            // 
            // txtInvoiceNumber
            // 
            txtInvoiceNumber.Location = new System.Drawing.Point(92, 12);
            txtInvoiceNumber.Name = "txtInvoiceNumber";
            txtInvoiceNumber.Size = new System.Drawing.Size(217, 20);
            txtInvoiceNumber.StyleController = layoutControl1;
            txtInvoiceNumber.TabIndex = 0;
            // 
            // dateInvoiceDate
            // 
            dateInvoiceDate.EditValue = null;
            dateInvoiceDate.Location = new System.Drawing.Point(400, 12);
            dateInvoiceDate.Name = "dateInvoiceDate";
            dateInvoiceDate.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            dateInvoiceDate.Properties.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            dateInvoiceDate.Properties.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
            dateInvoiceDate.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            dateInvoiceDate.Properties.EditFormat.FormatString = "dd.MM.yyyy HH:mm";
            dateInvoiceDate.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            dateInvoiceDate.Properties.Mask.EditMask = "dd.MM.yyyy HH:mm";
            dateInvoiceDate.Size = new System.Drawing.Size(217, 20);
            dateInvoiceDate.StyleController = layoutControl1;
            dateInvoiceDate.TabIndex = 1;
            // 
            // cmbInvoiceType
            // 
            cmbInvoiceType.Location = new System.Drawing.Point(710, 12);
            cmbInvoiceType.Name = "cmbInvoiceType";
            cmbInvoiceType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            cmbInvoiceType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            cmbInvoiceType.Size = new System.Drawing.Size(217, 20);
            cmbInvoiceType.StyleController = layoutControl1;
            cmbInvoiceType.TabIndex = 2;
            // 
            // _lookUpWarehouse
            // 
            _lookUpWarehouse.Location = new System.Drawing.Point(1020, 12);
            _lookUpWarehouse.Name = "_lookUpWarehouse";
            _lookUpWarehouse.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            _lookUpWarehouse.Properties.NullText = "Depo seçin";
            _lookUpWarehouse.Properties.ShowHeader = false;
            _lookUpWarehouse.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            _lookUpWarehouse.Size = new System.Drawing.Size(544, 20);
            _lookUpWarehouse.StyleController = layoutControl1;
            _lookUpWarehouse.TabIndex = 26;
            // 
            // lookUpFirmCode
            // 
            lookUpFirmCode.Location = new System.Drawing.Point(92, 36);
            lookUpFirmCode.Name = "lookUpFirmCode";
            lookUpFirmCode.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton() });
            lookUpFirmCode.Size = new System.Drawing.Size(217, 20);
            lookUpFirmCode.StyleController = layoutControl1;
            lookUpFirmCode.TabIndex = 3;
            // 
            // lookUpFirmName
            // 
            lookUpFirmName.Location = new System.Drawing.Point(400, 36);
            lookUpFirmName.Name = "lookUpFirmName";
            lookUpFirmName.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton() });
            lookUpFirmName.Size = new System.Drawing.Size(527, 20);
            lookUpFirmName.StyleController = layoutControl1;
            lookUpFirmName.TabIndex = 4;
            // 
            // lookUpRepresentative
            // 
            lookUpRepresentative.Location = new System.Drawing.Point(1020, 36);
            lookUpRepresentative.Name = "lookUpRepresentative";
            lookUpRepresentative.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            lookUpRepresentative.Properties.NullText = "Temsilci";
            lookUpRepresentative.Properties.ShowFooter = false;
            lookUpRepresentative.Properties.ShowHeader = false;
            lookUpRepresentative.Size = new System.Drawing.Size(544, 20);
            lookUpRepresentative.StyleController = layoutControl1;
            lookUpRepresentative.TabIndex = 27;
            // 
            // cmbCurrency
            // 
            cmbCurrency.Location = new System.Drawing.Point(92, 60);
            cmbCurrency.Name = "cmbCurrency";
            cmbCurrency.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            cmbCurrency.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            cmbCurrency.Size = new System.Drawing.Size(217, 20);
            cmbCurrency.StyleController = layoutControl1;
            cmbCurrency.TabIndex = 5;
            // 
            // cmbPaymentMethod
            // 
            cmbPaymentMethod.Location = new System.Drawing.Point(400, 60);
            cmbPaymentMethod.Name = "cmbPaymentMethod";
            cmbPaymentMethod.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            cmbPaymentMethod.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            cmbPaymentMethod.Size = new System.Drawing.Size(217, 20);
            cmbPaymentMethod.StyleController = layoutControl1;
            cmbPaymentMethod.TabIndex = 28;
            // 
            // spnPaymentDueDays
            // 
            spnPaymentDueDays.Location = new System.Drawing.Point(710, 60);
            spnPaymentDueDays.Name = "spnPaymentDueDays";
            spnPaymentDueDays.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            spnPaymentDueDays.Properties.IsFloatValue = false;
            spnPaymentDueDays.Properties.MinValue = 0M;
            spnPaymentDueDays.Properties.MaxValue = 365M;
            spnPaymentDueDays.Size = new System.Drawing.Size(100, 20);
            spnPaymentDueDays.StyleController = layoutControl1;
            spnPaymentDueDays.TabIndex = 29;
            // 
            // txtDescription
            // 
            txtDescription.Location = new System.Drawing.Point(400, 60);
            txtDescription.Name = "txtDescription";
            txtDescription.Size = new System.Drawing.Size(1164, 40);
            txtDescription.StyleController = layoutControl1;
            txtDescription.TabIndex = 6;
            // 
            // btnRemoveDetail
            // 
            btnRemoveDetail.Location = new System.Drawing.Point(12, 763);
            btnRemoveDetail.Name = "btnRemoveDetail";
            btnRemoveDetail.Size = new System.Drawing.Size(1552, 22);
            btnRemoveDetail.StyleController = layoutControl1;
            btnRemoveDetail.TabIndex = 16;
            btnRemoveDetail.Text = "Sil";
            btnRemoveDetail.Click += btnRemoveDetail_Click;
            // 
            // gridControlDetails
            // 
            gridControlDetails.Location = new System.Drawing.Point(12, 104);
            gridControlDetails.MainView = gridViewDetails;
            gridControlDetails.Name = "gridControlDetails";
            gridControlDetails.Size = new System.Drawing.Size(1552, 464);
            gridControlDetails.TabIndex = 17;
            gridControlDetails.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewDetails });
            // 
            // gridViewDetails
            // 
            gridViewDetails.GridControl = gridControlDetails;
            gridViewDetails.Name = "gridViewDetails";
            gridViewDetails.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
            gridViewDetails.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
            gridViewDetails.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridViewDetails.OptionsView.ShowGroupPanel = false;
            // 
            // gridControlExpensesDiscounts
            // 
            gridControlExpensesDiscounts.Location = new System.Drawing.Point(12, 572);
            gridControlExpensesDiscounts.MainView = gridViewExpensesDiscounts;
            gridControlExpensesDiscounts.Name = "gridControlExpensesDiscounts";
            gridControlExpensesDiscounts.Size = new System.Drawing.Size(896, 153);
            gridControlExpensesDiscounts.TabIndex = 24;
            gridControlExpensesDiscounts.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewExpensesDiscounts });
            // 
            // gridViewExpensesDiscounts
            // 
            gridViewExpensesDiscounts.GridControl = gridControlExpensesDiscounts;
            gridViewExpensesDiscounts.Name = "gridViewExpensesDiscounts";
            gridViewExpensesDiscounts.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
            gridViewExpensesDiscounts.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
            gridViewExpensesDiscounts.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridViewExpensesDiscounts.OptionsView.ShowGroupPanel = false;
            // 
            // gridControlTotals
            // 
            gridControlTotals.Location = new System.Drawing.Point(912, 572);
            gridControlTotals.MainView = gridViewTotals;
            gridControlTotals.Name = "gridControlTotals";
            gridControlTotals.Size = new System.Drawing.Size(652, 153);
            gridControlTotals.TabIndex = 25;
            gridControlTotals.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewTotals });
            // 
            // gridViewTotals
            // 
            gridViewTotals.GridControl = gridControlTotals;
            gridViewTotals.Name = "gridViewTotals";
            gridViewTotals.OptionsBehavior.Editable = false;
            gridViewTotals.OptionsView.ShowColumnHeaders = false;
            gridViewTotals.OptionsView.ShowGroupPanel = false;
            gridViewTotals.OptionsView.ShowIndicator = false;
            // 
            // txtTotalAmount
            // 
            txtTotalAmount.Location = new System.Drawing.Point(92, 729);
            txtTotalAmount.Name = "txtTotalAmount";
            txtTotalAmount.Properties.ReadOnly = true;
            txtTotalAmount.Size = new System.Drawing.Size(248, 20);
            txtTotalAmount.StyleController = layoutControl1;
            txtTotalAmount.TabIndex = 18;
            // 
            // txtVatTotal
            // 
            txtVatTotal.Location = new System.Drawing.Point(424, 729);
            txtVatTotal.Name = "txtVatTotal";
            txtVatTotal.Properties.ReadOnly = true;
            txtVatTotal.Size = new System.Drawing.Size(250, 20);
            txtVatTotal.StyleController = layoutControl1;
            txtVatTotal.TabIndex = 19;
            // 
            // txtGrandTotal
            // 
            txtGrandTotal.Location = new System.Drawing.Point(758, 729);
            txtGrandTotal.Name = "txtGrandTotal";
            txtGrandTotal.Properties.ReadOnly = true;
            txtGrandTotal.Size = new System.Drawing.Size(806, 20);
            txtGrandTotal.StyleController = layoutControl1;
            txtGrandTotal.TabIndex = 20;
            // 
            // layoutControlGroup1
            // 
            layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            layoutControlGroup1.GroupBordersVisible = false;
            layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] { layoutControlItem1, layoutControlItem2, layoutControlItem3, _layoutWarehouseItem, layoutControlItem4, layoutControlItem5, layoutControlItemRepresentative, layoutControlItem6, layoutControlItemPaymentMethod, layoutControlItemPaymentDueDays, layoutControlItemDocumentNumber, layoutControlItem7, layoutControlItem18, layoutControlItemExpensesDiscounts, layoutControlItemTotals, layoutControlItem19, layoutControlItem20, layoutControlItem21, emptySpaceItem1, layoutControlItem17 });
            layoutControlGroup1.Name = "Root";
            layoutControlGroup1.Size = new System.Drawing.Size(1576, 797);
            layoutControlGroup1.TextVisible = false;
            // 
            // layoutControlItem1
            // 
            layoutControlItem1.Control = txtInvoiceNumber;
            layoutControlItem1.Location = new System.Drawing.Point(0, 0);
            layoutControlItem1.Name = "layoutControlItem1";
            layoutControlItem1.Size = new System.Drawing.Size(301, 24);
            layoutControlItem1.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            layoutControlItem1.MinSize = new System.Drawing.Size(250, 24);
            layoutControlItem1.MaxSize = new System.Drawing.Size(350, 24);
            layoutControlItem1.Text = "Fiş No:";
            layoutControlItem1.TextSize = new System.Drawing.Size(68, 13);
            // 
            // layoutControlItem2
            // 
            layoutControlItem2.Control = dateInvoiceDate;
            layoutControlItem2.Location = new System.Drawing.Point(301, 0);
            layoutControlItem2.Name = "layoutControlItem2";
            layoutControlItem2.Size = new System.Drawing.Size(301, 24);
            layoutControlItem2.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            layoutControlItem2.MinSize = new System.Drawing.Size(280, 24);
            layoutControlItem2.MaxSize = new System.Drawing.Size(380, 24);
            layoutControlItem2.Text = "Fatura Tarihi:";
            layoutControlItem2.TextSize = new System.Drawing.Size(68, 13);
            // 
            // layoutControlItem3
            // 
            layoutControlItem3.Control = cmbInvoiceType;
            layoutControlItem3.Location = new System.Drawing.Point(602, 0);
            layoutControlItem3.Name = "layoutControlItem3";
            layoutControlItem3.Size = new System.Drawing.Size(301, 24);
            layoutControlItem3.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            layoutControlItem3.MinSize = new System.Drawing.Size(250, 24);
            layoutControlItem3.MaxSize = new System.Drawing.Size(350, 24);
            layoutControlItem3.Text = "Fatura Türü:";
            layoutControlItem3.TextSize = new System.Drawing.Size(68, 13);
            // 
            // _layoutWarehouseItem
            // 
            _layoutWarehouseItem.Control = _lookUpWarehouse;
            _layoutWarehouseItem.Location = new System.Drawing.Point(903, 0);
            _layoutWarehouseItem.Name = "layoutControlItemWarehouse";
            _layoutWarehouseItem.Size = new System.Drawing.Size(653, 24);
            _layoutWarehouseItem.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            _layoutWarehouseItem.MinSize = new System.Drawing.Size(300, 24);
            _layoutWarehouseItem.MaxSize = new System.Drawing.Size(0, 24);
            _layoutWarehouseItem.Text = "Depo:";
            _layoutWarehouseItem.TextSize = new System.Drawing.Size(68, 13);
            // 
            // layoutControlItem4
            // 
            layoutControlItem4.Control = lookUpFirmCode;
            layoutControlItem4.Location = new System.Drawing.Point(0, 24);
            layoutControlItem4.Name = "layoutControlItem4";
            layoutControlItem4.Size = new System.Drawing.Size(301, 24);
            layoutControlItem4.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            layoutControlItem4.MinSize = new System.Drawing.Size(250, 24);
            layoutControlItem4.MaxSize = new System.Drawing.Size(350, 24);
            layoutControlItem4.Text = "Firma Kodu:";
            layoutControlItem4.TextSize = new System.Drawing.Size(68, 13);
            // 
            // layoutControlItem5
            // 
            layoutControlItem5.Control = lookUpFirmName;
            layoutControlItem5.Location = new System.Drawing.Point(301, 24);
            layoutControlItem5.Name = "layoutControlItem5";
            layoutControlItem5.Size = new System.Drawing.Size(602, 24);
            layoutControlItem5.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            layoutControlItem5.MinSize = new System.Drawing.Size(400, 24);
            layoutControlItem5.MaxSize = new System.Drawing.Size(0, 24);
            layoutControlItem5.Text = "Firma Adı:";
            layoutControlItem5.TextSize = new System.Drawing.Size(68, 13);
            // 
            // layoutControlItemRepresentative
            // 
            layoutControlItemRepresentative.Control = lookUpRepresentative;
            layoutControlItemRepresentative.Location = new System.Drawing.Point(903, 24);
            layoutControlItemRepresentative.Name = "layoutControlItemRepresentative";
            layoutControlItemRepresentative.Size = new System.Drawing.Size(653, 24);
            layoutControlItemRepresentative.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            layoutControlItemRepresentative.MinSize = new System.Drawing.Size(300, 24);
            layoutControlItemRepresentative.MaxSize = new System.Drawing.Size(0, 24);
            layoutControlItemRepresentative.Text = "Temsilci:";
            layoutControlItemRepresentative.TextSize = new System.Drawing.Size(68, 13);
            // 
            // layoutControlItem6
            // 
            layoutControlItem6.Control = cmbCurrency;
            layoutControlItem6.Location = new System.Drawing.Point(301, 48);
            layoutControlItem6.Name = "layoutControlItem6";
            layoutControlItem6.Size = new System.Drawing.Size(301, 24);
            layoutControlItem6.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            layoutControlItem6.MinSize = new System.Drawing.Size(250, 24);
            layoutControlItem6.MaxSize = new System.Drawing.Size(350, 24);
            layoutControlItem6.Text = "Para Birimi:";
            layoutControlItem6.TextSize = new System.Drawing.Size(68, 13);
            // 
            // layoutControlItemPaymentMethod
            // 
            layoutControlItemPaymentMethod.Control = cmbPaymentMethod;
            layoutControlItemPaymentMethod.Location = new System.Drawing.Point(602, 48);
            layoutControlItemPaymentMethod.Name = "layoutControlItemPaymentMethod";
            layoutControlItemPaymentMethod.Size = new System.Drawing.Size(301, 24);
            layoutControlItemPaymentMethod.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            layoutControlItemPaymentMethod.MinSize = new System.Drawing.Size(250, 24);
            layoutControlItemPaymentMethod.MaxSize = new System.Drawing.Size(350, 24);
            layoutControlItemPaymentMethod.Text = "Ödeme Türü:";
            layoutControlItemPaymentMethod.TextSize = new System.Drawing.Size(68, 13);
            // 
            // layoutControlItemPaymentDueDays
            // 
            layoutControlItemPaymentDueDays.Control = spnPaymentDueDays;
            layoutControlItemPaymentDueDays.Location = new System.Drawing.Point(903, 48);
            layoutControlItemPaymentDueDays.Name = "layoutControlItemPaymentDueDays";
            layoutControlItemPaymentDueDays.Size = new System.Drawing.Size(200, 24);
            layoutControlItemPaymentDueDays.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            layoutControlItemPaymentDueDays.MinSize = new System.Drawing.Size(150, 24);
            layoutControlItemPaymentDueDays.MaxSize = new System.Drawing.Size(250, 24);
            layoutControlItemPaymentDueDays.Text = "Vade (Gün):";
            layoutControlItemPaymentDueDays.TextSize = new System.Drawing.Size(68, 13);
            // 
            // layoutControlItemDocumentNumber
            // 
            layoutControlItemDocumentNumber.Control = txtDocumentNumber;
            layoutControlItemDocumentNumber.Location = new System.Drawing.Point(0, 48);
            layoutControlItemDocumentNumber.Name = "layoutControlItemDocumentNumber";
            layoutControlItemDocumentNumber.Size = new System.Drawing.Size(301, 24);
            layoutControlItemDocumentNumber.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            layoutControlItemDocumentNumber.MinSize = new System.Drawing.Size(250, 24);
            layoutControlItemDocumentNumber.MaxSize = new System.Drawing.Size(350, 24);
            layoutControlItemDocumentNumber.Text = "Belge No:";
            layoutControlItemDocumentNumber.TextSize = new System.Drawing.Size(68, 13);
            // 
            // layoutControlItem7
            // 
            layoutControlItem7.Control = txtDescription;
            layoutControlItem7.Location = new System.Drawing.Point(1103, 48);
            layoutControlItem7.Name = "layoutControlItem7";
            layoutControlItem7.Size = new System.Drawing.Size(453, 44);
            layoutControlItem7.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            layoutControlItem7.MinSize = new System.Drawing.Size(400, 44);
            layoutControlItem7.MaxSize = new System.Drawing.Size(0, 44);
            layoutControlItem7.Text = "Açıklama:";
            layoutControlItem7.TextSize = new System.Drawing.Size(68, 13);
            // 
            // layoutControlItem18
            // 
            layoutControlItem18.Control = gridControlDetails;
            layoutControlItem18.Location = new System.Drawing.Point(0, 92);
            layoutControlItem18.Name = "layoutControlItem18";
            layoutControlItem18.Size = new System.Drawing.Size(1556, 468);
            layoutControlItem18.TextVisible = false;
            // 
            // layoutControlItemExpensesDiscounts
            // 
            layoutControlItemExpensesDiscounts.Control = gridControlExpensesDiscounts;
            layoutControlItemExpensesDiscounts.Location = new System.Drawing.Point(0, 560);
            layoutControlItemExpensesDiscounts.Name = "layoutControlItemExpensesDiscounts";
            layoutControlItemExpensesDiscounts.Size = new System.Drawing.Size(900, 157);
            layoutControlItemExpensesDiscounts.TextVisible = false;
            // 
            // layoutControlItemTotals
            // 
            layoutControlItemTotals.Control = gridControlTotals;
            layoutControlItemTotals.Location = new System.Drawing.Point(900, 560);
            layoutControlItemTotals.Name = "layoutControlItemTotals";
            layoutControlItemTotals.Size = new System.Drawing.Size(656, 157);
            layoutControlItemTotals.TextVisible = false;
            // 
            // layoutControlItem19
            // 
            layoutControlItem19.Control = txtTotalAmount;
            layoutControlItem19.Location = new System.Drawing.Point(0, 717);
            layoutControlItem19.Name = "layoutControlItem19";
            layoutControlItem19.Size = new System.Drawing.Size(332, 24);
            layoutControlItem19.Text = "Ara Toplam:";
            layoutControlItem19.TextSize = new System.Drawing.Size(68, 13);
            layoutControlItem19.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // layoutControlItem20
            // 
            layoutControlItem20.Control = txtVatTotal;
            layoutControlItem20.Location = new System.Drawing.Point(332, 717);
            layoutControlItem20.Name = "layoutControlItem20";
            layoutControlItem20.Size = new System.Drawing.Size(334, 24);
            layoutControlItem20.Text = "KDV Toplamı:";
            layoutControlItem20.TextSize = new System.Drawing.Size(68, 13);
            layoutControlItem20.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // layoutControlItem21
            // 
            layoutControlItem21.Control = txtGrandTotal;
            layoutControlItem21.Location = new System.Drawing.Point(666, 717);
            layoutControlItem21.Name = "layoutControlItem21";
            layoutControlItem21.Size = new System.Drawing.Size(890, 24);
            layoutControlItem21.Text = "Genel Toplam:";
            layoutControlItem21.TextSize = new System.Drawing.Size(68, 13);
            layoutControlItem21.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // emptySpaceItem1
            // 
            emptySpaceItem1.Location = new System.Drawing.Point(0, 741);
            emptySpaceItem1.Name = "emptySpaceItem1";
            emptySpaceItem1.Size = new System.Drawing.Size(1556, 10);
            // 
            // layoutControlItem17
            // 
            layoutControlItem17.Control = btnRemoveDetail;
            layoutControlItem17.Location = new System.Drawing.Point(0, 751);
            layoutControlItem17.Name = "layoutControlItem17";
            layoutControlItem17.Size = new System.Drawing.Size(1556, 26);
            layoutControlItem17.TextVisible = false;
            layoutControlItem17.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // InvoiceProcessForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1576, 856);
            Controls.Add(layoutControl1);
            FormTitle = "Fatura İşlemleri";
            IconOptions.Image = (System.Drawing.Image)resources.GetObject("InvoiceProcessForm.IconOptions.Image");
            Name = "InvoiceProcessForm";
            Text = "Fiş Türü / Fiş No";
            Load += InvoiceProcessForm_Load;
            Controls.SetChildIndex(layoutControl1, 0);
            ((System.ComponentModel.ISupportInitialize)layoutControl1).EndInit();
            layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)txtDocumentNumber.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtInvoiceNumber.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)dateInvoiceDate.Properties.CalendarTimeProperties).EndInit();
            ((System.ComponentModel.ISupportInitialize)dateInvoiceDate.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)cmbInvoiceType.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)_lookUpWarehouse.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)lookUpFirmCode.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)lookUpFirmName.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)lookUpRepresentative.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)cmbCurrency.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)cmbPaymentMethod.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)spnPaymentDueDays.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtDescription.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridControlDetails).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewDetails).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridControlExpensesDiscounts).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewExpensesDiscounts).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridControlTotals).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewTotals).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtTotalAmount.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtVatTotal.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtGrandTotal.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlGroup1).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem1).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem2).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem3).EndInit();
            ((System.ComponentModel.ISupportInitialize)_layoutWarehouseItem).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem4).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem5).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItemRepresentative).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem6).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem7).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem18).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItemExpensesDiscounts).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItemTotals).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem19).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem20).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem21).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItemPaymentMethod).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItemPaymentDueDays).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItemDocumentNumber).EndInit();
            ((System.ComponentModel.ISupportInitialize)emptySpaceItem1).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem17).EndInit();
            ResumeLayout(false);
        }
    }
}

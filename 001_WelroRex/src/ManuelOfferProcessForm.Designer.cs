namespace WelroRex
{
    partial class ManuelOfferProcessForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManuelOfferProcessForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnSendWhatsApp = new DevExpress.XtraEditors.SimpleButton();
            this.btnSendEmail = new DevExpress.XtraEditors.SimpleButton();
            this.btnCreatePdf = new DevExpress.XtraEditors.SimpleButton();
            this.btnExit = new DevExpress.XtraEditors.SimpleButton();
            this.btnSave = new DevExpress.XtraEditors.SimpleButton();
            this.panel2 = new System.Windows.Forms.Panel();
            this.labelProductGroup = new DevExpress.XtraEditors.LabelControl();
            this.cmbProductGroup = new DevExpress.XtraEditors.ComboBoxEdit();
            this.buttonEdit1 = new DevExpress.XtraEditors.ButtonEdit();
            this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.bbiSil = new DevExpress.XtraBars.BarButtonItem();
            this.teUnit = new System.Windows.Forms.TextBox();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.tbProductName = new System.Windows.Forms.TextBox();
            this.btnAddProduct = new DevExpress.XtraEditors.SimpleButton();
            this.cePrice = new DevExpress.XtraEditors.CalcEdit();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.deOfferDate = new DevExpress.XtraEditors.DateEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.btnEditFirm = new DevExpress.XtraEditors.ButtonEdit();
            this.gridControlList = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumnProductGroup = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemComboBoxProductGroup = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.gridColumnProductName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.Unit = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnPrice = new DevExpress.XtraGrid.Columns.GridColumn();
            this.popupMenu1 = new DevExpress.XtraBars.PopupMenu(this.components);
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.labelGroupFilter = new DevExpress.XtraEditors.LabelControl();
            this.checkedComboBoxGroups = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.labelPriceChange = new DevExpress.XtraEditors.LabelControl();
            this.btnDecreasePrice = new DevExpress.XtraEditors.SimpleButton();
            this.btnIncreasePrice = new DevExpress.XtraEditors.SimpleButton();
            this.radioGroupPriceType = new DevExpress.XtraEditors.RadioGroup();
            this.spinEditPriceChange = new DevExpress.XtraEditors.SpinEdit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbProductGroup.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonEdit1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cePrice.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.deOfferDate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.deOfferDate.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnEditFirm.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBoxProductGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkedComboBoxGroups.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupPriceType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditPriceChange.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.groupControl1);
            this.panel1.Controls.Add(this.btnSendWhatsApp);
            this.panel1.Controls.Add(this.btnSendEmail);
            this.panel1.Controls.Add(this.btnCreatePdf);
            this.panel1.Controls.Add(this.btnExit);
            this.panel1.Controls.Add(this.btnSave);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1300, 101);
            this.panel1.TabIndex = 4;
            // 
            // btnSendWhatsApp
            // 
            this.btnSendWhatsApp.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnSendWhatsApp.ImageOptions.SvgImage")));
            this.btnSendWhatsApp.Location = new System.Drawing.Point(492, 12);
            this.btnSendWhatsApp.Name = "btnSendWhatsApp";
            this.btnSendWhatsApp.Size = new System.Drawing.Size(114, 38);
            this.btnSendWhatsApp.TabIndex = 7;
            this.btnSendWhatsApp.Text = "WhatsApp";
            this.btnSendWhatsApp.Click += new System.EventHandler(this.btnSendWhatsApp_Click);
            // 
            // btnSendEmail
            // 
            this.btnSendEmail.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnSendEmail.ImageOptions.SvgImage")));
            this.btnSendEmail.Location = new System.Drawing.Point(372, 12);
            this.btnSendEmail.Name = "btnSendEmail";
            this.btnSendEmail.Size = new System.Drawing.Size(114, 38);
            this.btnSendEmail.TabIndex = 6;
            this.btnSendEmail.Text = "E-Mail Gönder";
            this.btnSendEmail.Click += new System.EventHandler(this.btnSendEmail_Click);
            // 
            // btnCreatePdf
            // 
            this.btnCreatePdf.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnCreatePdf.ImageOptions.SvgImage")));
            this.btnCreatePdf.Location = new System.Drawing.Point(252, 12);
            this.btnCreatePdf.Name = "btnCreatePdf";
            this.btnCreatePdf.Size = new System.Drawing.Size(114, 38);
            this.btnCreatePdf.TabIndex = 5;
            this.btnCreatePdf.Text = "PDF Oluştur";
            this.btnCreatePdf.Click += new System.EventHandler(this.btnCreatePdf_Click);
            // 
            // btnExit
            // 
            this.btnExit.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnExit.ImageOptions.SvgImage")));
            this.btnExit.Location = new System.Drawing.Point(132, 12);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(114, 38);
            this.btnExit.TabIndex = 4;
            this.btnExit.Text = "Vazgeç";
            // 
            // btnSave
            // 
            this.btnSave.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnSave.ImageOptions.SvgImage")));
            this.btnSave.Location = new System.Drawing.Point(12, 12);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(114, 38);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "Kaydet";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.labelProductGroup);
            this.panel2.Controls.Add(this.cmbProductGroup);
            this.panel2.Controls.Add(this.buttonEdit1);
            this.panel2.Controls.Add(this.teUnit);
            this.panel2.Controls.Add(this.labelControl5);
            this.panel2.Controls.Add(this.tbProductName);
            this.panel2.Controls.Add(this.btnAddProduct);
            this.panel2.Controls.Add(this.cePrice);
            this.panel2.Controls.Add(this.labelControl4);
            this.panel2.Controls.Add(this.labelControl3);
            this.panel2.Controls.Add(this.labelControl2);
            this.panel2.Controls.Add(this.deOfferDate);
            this.panel2.Controls.Add(this.labelControl1);
            this.panel2.Controls.Add(this.btnEditFirm);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 101);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1300, 119);
            this.panel2.TabIndex = 5;
            // 
            // labelProductGroup
            // 
            this.labelProductGroup.Location = new System.Drawing.Point(737, 43);
            this.labelProductGroup.Name = "labelProductGroup";
            this.labelProductGroup.Size = new System.Drawing.Size(59, 13);
            this.labelProductGroup.TabIndex = 21;
            this.labelProductGroup.Text = "Ürün Grubu:";
            // 
            // cmbProductGroup
            // 
            this.cmbProductGroup.Location = new System.Drawing.Point(815, 40);
            this.cmbProductGroup.Name = "cmbProductGroup";
            this.cmbProductGroup.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbProductGroup.Properties.Items.AddRange(new object[] {
            "Kuzu",
            "Dana",
            "Tavuk"});
            this.cmbProductGroup.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.cmbProductGroup.Size = new System.Drawing.Size(100, 20);
            this.cmbProductGroup.TabIndex = 20;
            // 
            // buttonEdit1
            // 
            this.buttonEdit1.Location = new System.Drawing.Point(92, 70);
            this.buttonEdit1.MenuManager = this.barManager1;
            this.buttonEdit1.Name = "buttonEdit1";
            this.buttonEdit1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.buttonEdit1.Size = new System.Drawing.Size(348, 20);
            this.buttonEdit1.TabIndex = 19;
            this.buttonEdit1.Visible = false;
            // 
            // barManager1
            // 
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.Form = this;
            this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.bbiSil});
            this.barManager1.MaxItemId = 1;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Manager = this.barManager1;
            this.barDockControlTop.Size = new System.Drawing.Size(1300, 0);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 586);
            this.barDockControlBottom.Manager = this.barManager1;
            this.barDockControlBottom.Size = new System.Drawing.Size(1300, 0);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 0);
            this.barDockControlLeft.Manager = this.barManager1;
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 586);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(1300, 0);
            this.barDockControlRight.Manager = this.barManager1;
            this.barDockControlRight.Size = new System.Drawing.Size(0, 586);
            // 
            // bbiSil
            // 
            this.bbiSil.Caption = "Sil";
            this.bbiSil.Id = 0;
            this.bbiSil.Name = "bbiSil";
            this.bbiSil.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiSil_ItemClick);
            // 
            // teUnit
            // 
            this.teUnit.Location = new System.Drawing.Point(571, 69);
            this.teUnit.Name = "teUnit";
            this.teUnit.Size = new System.Drawing.Size(152, 21);
            this.teUnit.TabIndex = 18;
            this.teUnit.Text = "Kg";
            // 
            // labelControl5
            // 
            this.labelControl5.Location = new System.Drawing.Point(498, 72);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(22, 13);
            this.labelControl5.TabIndex = 17;
            this.labelControl5.Text = "Birim";
            // 
            // tbProductName
            // 
            this.tbProductName.Location = new System.Drawing.Point(571, 13);
            this.tbProductName.Name = "tbProductName";
            this.tbProductName.Size = new System.Drawing.Size(344, 21);
            this.tbProductName.TabIndex = 16;
            // 
            // btnAddProduct
            // 
            this.btnAddProduct.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnAddProduct.ImageOptions.SvgImage")));
            this.btnAddProduct.Location = new System.Drawing.Point(927, 16);
            this.btnAddProduct.Name = "btnAddProduct";
            this.btnAddProduct.Size = new System.Drawing.Size(150, 48);
            this.btnAddProduct.TabIndex = 15;
            this.btnAddProduct.Text = "Ürün Ekle";
            this.btnAddProduct.Click += new System.EventHandler(this.btnAddProduct_Click);
            // 
            // cePrice
            // 
            this.cePrice.Location = new System.Drawing.Point(571, 41);
            this.cePrice.Name = "cePrice";
            this.cePrice.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cePrice.Size = new System.Drawing.Size(152, 20);
            this.cePrice.TabIndex = 14;
            // 
            // labelControl4
            // 
            this.labelControl4.Location = new System.Drawing.Point(498, 41);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(24, 13);
            this.labelControl4.TabIndex = 13;
            this.labelControl4.Text = "Fiyat";
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(498, 16);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(55, 13);
            this.labelControl3.TabIndex = 12;
            this.labelControl3.Text = "Ürün Seçimi";
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(12, 42);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(54, 13);
            this.labelControl2.TabIndex = 7;
            this.labelControl2.Text = "Teklif Tarihi";
            // 
            // deOfferDate
            // 
            this.deOfferDate.EditValue = null;
            this.deOfferDate.Location = new System.Drawing.Point(92, 39);
            this.deOfferDate.Name = "deOfferDate";
            this.deOfferDate.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.deOfferDate.Properties.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.deOfferDate.Size = new System.Drawing.Size(100, 20);
            this.deOfferDate.TabIndex = 6;
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(12, 16);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(58, 13);
            this.labelControl1.TabIndex = 5;
            this.labelControl1.Text = "Firma Seçimi";
            // 
            // btnEditFirm
            // 
            this.btnEditFirm.Location = new System.Drawing.Point(92, 13);
            this.btnEditFirm.Name = "btnEditFirm";
            this.btnEditFirm.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.btnEditFirm.Size = new System.Drawing.Size(348, 20);
            this.btnEditFirm.TabIndex = 4;
            this.btnEditFirm.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.buttonEdit1_ButtonClick);
            // 
            // gridControlList
            // 
            this.gridControlList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlList.Location = new System.Drawing.Point(0, 220);
            this.gridControlList.MainView = this.gridView1;
            this.gridControlList.Name = "gridControlList";
            this.gridControlList.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemComboBoxProductGroup});
            this.gridControlList.Size = new System.Drawing.Size(1300, 366);
            this.gridControlList.TabIndex = 8;
            this.gridControlList.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumnProductGroup,
            this.gridColumnProductName,
            this.Unit,
            this.gridColumnPrice});
            this.gridView1.GridControl = this.gridControlList;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
            this.gridView1.OptionsNavigation.AutoFocusNewRow = true;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            this.gridView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridView1_MouseUp);
            // 
            // gridColumnProductGroup
            // 
            this.gridColumnProductGroup.Caption = "Ürün Grubu";
            this.gridColumnProductGroup.ColumnEdit = this.repositoryItemComboBoxProductGroup;
            this.gridColumnProductGroup.FieldName = "ProductGroup";
            this.gridColumnProductGroup.Name = "gridColumnProductGroup";
            this.gridColumnProductGroup.Visible = true;
            this.gridColumnProductGroup.VisibleIndex = 0;
            // 
            // repositoryItemComboBoxProductGroup
            // 
            this.repositoryItemComboBoxProductGroup.AutoHeight = false;
            this.repositoryItemComboBoxProductGroup.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemComboBoxProductGroup.Items.AddRange(new object[] {
            "Kuzu",
            "Dana",
            "Tavuk"});
            this.repositoryItemComboBoxProductGroup.Name = "repositoryItemComboBoxProductGroup";
            this.repositoryItemComboBoxProductGroup.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // gridColumnProductName
            // 
            this.gridColumnProductName.Caption = "Ürün Adı";
            this.gridColumnProductName.FieldName = "ProductName";
            this.gridColumnProductName.Name = "gridColumnProductName";
            this.gridColumnProductName.Visible = true;
            this.gridColumnProductName.VisibleIndex = 1;
            // 
            // Unit
            // 
            this.Unit.Caption = "Birim";
            this.Unit.FieldName = "Unit";
            this.Unit.Name = "Unit";
            this.Unit.Visible = true;
            this.Unit.VisibleIndex = 2;
            // 
            // gridColumnPrice
            // 
            this.gridColumnPrice.Caption = "Fiyat";
            this.gridColumnPrice.FieldName = "Price";
            this.gridColumnPrice.Name = "gridColumnPrice";
            this.gridColumnPrice.Visible = true;
            this.gridColumnPrice.VisibleIndex = 3;
            // 
            // popupMenu1
            // 
            this.popupMenu1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiSil)});
            this.popupMenu1.Manager = this.barManager1;
            this.popupMenu1.Name = "popupMenu1";
            // 
            // groupControl1
            // 
            this.groupControl1.Controls.Add(this.labelGroupFilter);
            this.groupControl1.Controls.Add(this.checkedComboBoxGroups);
            this.groupControl1.Controls.Add(this.labelPriceChange);
            this.groupControl1.Controls.Add(this.btnDecreasePrice);
            this.groupControl1.Controls.Add(this.btnIncreasePrice);
            this.groupControl1.Controls.Add(this.radioGroupPriceType);
            this.groupControl1.Controls.Add(this.spinEditPriceChange);
            this.groupControl1.Location = new System.Drawing.Point(612, 9);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(676, 86);
            this.groupControl1.TabIndex = 15;
            this.groupControl1.Text = "Fiyat Ayarları";
            // 
            // labelGroupFilter
            // 
            this.labelGroupFilter.Location = new System.Drawing.Point(246, 35);
            this.labelGroupFilter.Name = "labelGroupFilter";
            this.labelGroupFilter.Size = new System.Drawing.Size(61, 13);
            this.labelGroupFilter.TabIndex = 21;
            this.labelGroupFilter.Text = "Grup Filtresi:";
            // 
            // checkedComboBoxGroups
            // 
            this.checkedComboBoxGroups.EditValue = "Kuzu, Dana, Tavuk";
            this.checkedComboBoxGroups.Location = new System.Drawing.Point(246, 53);
            this.checkedComboBoxGroups.Name = "checkedComboBoxGroups";
            this.checkedComboBoxGroups.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.checkedComboBoxGroups.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.CheckedListBoxItem[] {
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("Kuzu", "Kuzu", System.Windows.Forms.CheckState.Checked),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("Dana", "Dana", System.Windows.Forms.CheckState.Checked),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("Tavuk", "Tavuk", System.Windows.Forms.CheckState.Checked)});
            this.checkedComboBoxGroups.Properties.SelectAllItemCaption = "Tümü";
            this.checkedComboBoxGroups.Size = new System.Drawing.Size(130, 20);
            this.checkedComboBoxGroups.TabIndex = 20;
            // 
            // labelPriceChange
            // 
            this.labelPriceChange.Location = new System.Drawing.Point(15, 30);
            this.labelPriceChange.Name = "labelPriceChange";
            this.labelPriceChange.Size = new System.Drawing.Size(69, 13);
            this.labelPriceChange.TabIndex = 19;
            this.labelPriceChange.Text = "Fiyat Değişimi:";
            // 
            // btnDecreasePrice
            // 
            this.btnDecreasePrice.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnDecreasePrice.ImageOptions.SvgImage")));
            this.btnDecreasePrice.Location = new System.Drawing.Point(515, 36);
            this.btnDecreasePrice.Name = "btnDecreasePrice";
            this.btnDecreasePrice.Size = new System.Drawing.Size(114, 38);
            this.btnDecreasePrice.TabIndex = 18;
            this.btnDecreasePrice.Text = "Fiyatları Azalt";
            this.btnDecreasePrice.Click += new System.EventHandler(this.btnDecreasePrice_Click);
            // 
            // btnIncreasePrice
            // 
            this.btnIncreasePrice.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnIncreasePrice.ImageOptions.SvgImage")));
            this.btnIncreasePrice.Location = new System.Drawing.Point(394, 36);
            this.btnIncreasePrice.Name = "btnIncreasePrice";
            this.btnIncreasePrice.Size = new System.Drawing.Size(114, 38);
            this.btnIncreasePrice.TabIndex = 17;
            this.btnIncreasePrice.Text = "Fiyatları Artır";
            this.btnIncreasePrice.Click += new System.EventHandler(this.btnIncreasePrice_Click);
            // 
            // radioGroupPriceType
            // 
            this.radioGroupPriceType.EditValue = "rakam";
            this.radioGroupPriceType.Location = new System.Drawing.Point(125, 30);
            this.radioGroupPriceType.Name = "radioGroupPriceType";
            this.radioGroupPriceType.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioGroupPriceType.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroupPriceType.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.radioGroupPriceType.Properties.Columns = 1;
            this.radioGroupPriceType.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem("rakam", "Rakamsal (TL)"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("yuzde", "Yüzdesel (%)")});
            this.radioGroupPriceType.Size = new System.Drawing.Size(115, 50);
            this.radioGroupPriceType.TabIndex = 16;
            // 
            // spinEditPriceChange
            // 
            this.spinEditPriceChange.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.spinEditPriceChange.Location = new System.Drawing.Point(11, 48);
            this.spinEditPriceChange.Name = "spinEditPriceChange";
            this.spinEditPriceChange.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 12F);
            this.spinEditPriceChange.Properties.Appearance.Options.UseFont = true;
            this.spinEditPriceChange.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.spinEditPriceChange.Size = new System.Drawing.Size(100, 26);
            this.spinEditPriceChange.TabIndex = 15;
            // 
            // ManuelOfferProcessForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1300, 586);
            this.Controls.Add(this.gridControlList);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Icon = global::WelroRex.Properties.Resources.AppIcon;
            this.Name = "ManuelOfferProcessForm";
            this.Text = "Manuel Teklif Formu";
            this.Load += new System.EventHandler(this.ManuelOfferProcessForm_Load);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbProductGroup.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonEdit1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cePrice.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.deOfferDate.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.deOfferDate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnEditFirm.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBoxProductGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            this.groupControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkedComboBoxGroups.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupPriceType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditPriceChange.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraEditors.SimpleButton btnSendWhatsApp;
        private DevExpress.XtraEditors.SimpleButton btnSendEmail;
        private DevExpress.XtraEditors.SimpleButton btnCreatePdf;
        private DevExpress.XtraEditors.SimpleButton btnExit;
        private DevExpress.XtraEditors.SimpleButton btnSave;
        private System.Windows.Forms.Panel panel2;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.DateEdit deOfferDate;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.ButtonEdit btnEditFirm;
        private DevExpress.XtraGrid.GridControl gridControlList;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraEditors.SimpleButton btnAddProduct;
        private DevExpress.XtraEditors.CalcEdit cePrice;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private System.Windows.Forms.TextBox tbProductName;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnProductName;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnPrice;
        private DevExpress.XtraBars.PopupMenu popupMenu1;
        private DevExpress.XtraBars.BarButtonItem bbiSil;
        private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private System.Windows.Forms.TextBox teUnit;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraGrid.Columns.GridColumn Unit;
        private DevExpress.XtraEditors.ButtonEdit buttonEdit1;
        private DevExpress.XtraEditors.ComboBoxEdit cmbProductGroup;
        private DevExpress.XtraEditors.LabelControl labelProductGroup;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnProductGroup;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBoxProductGroup;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.LabelControl labelGroupFilter;
        private DevExpress.XtraEditors.CheckedComboBoxEdit checkedComboBoxGroups;
        private DevExpress.XtraEditors.LabelControl labelPriceChange;
        private DevExpress.XtraEditors.SimpleButton btnDecreasePrice;
        private DevExpress.XtraEditors.SimpleButton btnIncreasePrice;
        private DevExpress.XtraEditors.RadioGroup radioGroupPriceType;
        private DevExpress.XtraEditors.SpinEdit spinEditPriceChange;
    }
}

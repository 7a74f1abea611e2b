/*
 * Provides a DevExpress dialog for creating or editing one marketplace store record that belongs
 * to the active company. The base form's hooks drive it: LoadData fills the marketplace and
 * warehouse choices and then the fields, ValidateForm checks the minimum input, and SaveRecord
 * writes the fields back through a fresh SuiteDbContext. The marketplace combo box shows only
 * localized text, so the list of types behind it is kept in its Tag and matched to the selected
 * index by position. Every database step opens and disposes its own context, and each step needs
 * MainForm.ActiveCompanyId to have a value.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex.Forms.Marketplace
{
    /// <summary>
    /// Each edit session reads from a context and writes through a new one, so nothing stays
    /// tracked between LoadData and SaveRecord.
    /// </summary>
    public class MarketplaceStoreForm : BaseProcessForm
    {
        /// <summary>
        /// Hosts all the editors. Its root group arranges them in the order they are added in
        /// InitializeStoreComponents.
        /// </summary>
        private LayoutControl layoutControl;
        private LayoutControlGroup layoutControlGroup;

        /// <summary>
        /// Holds only display strings. The matching MarketplaceType values live in this control's
        /// Tag.
        /// </summary>
        private ComboBoxEdit cmbMarketplaceType;
        private TextEdit txtStoreName;
        private TextEdit txtSellerId;
        private TextEdit txtApiKey;
        /// <summary>
        /// Masked with '*' on screen. The text is still read and saved in full by SaveRecord.
        /// </summary>
        private TextEdit txtApiSecret;
        private TextEdit txtAdditionalCredential;
        private CheckEdit chkIsSandbox;
        /// <summary>
        /// Bound to the company's warehouses. Its value member is the warehouse ID, which
        /// SaveRecord reads as a nullable int.
        /// </summary>
        private LookUpEdit lueWarehouse;
        private CheckEdit chkAutoImportOrders;
        private CheckEdit chkAutoSyncStock;
        private CheckEdit chkAutoSyncPrice;

        /// <summary>
        /// Layout items wrap one editor each and supply its caption. They share a 120-pixel label
        /// width so all editors start in the same column.
        /// </summary>
        private LayoutControlItem layoutItemType;
        private LayoutControlItem layoutItemStoreName;
        private LayoutControlItem layoutItemSellerId;
        private LayoutControlItem layoutItemApiKey;
        private LayoutControlItem layoutItemApiSecret;
        private LayoutControlItem layoutItemAdditionalCredential;
        private LayoutControlItem layoutItemSandbox;
        private LayoutControlItem layoutItemWarehouse;
        private LayoutControlItem layoutItemAutoOrders;
        private LayoutControlItem layoutItemAutoStock;
        private LayoutControlItem layoutItemAutoPrice;
        /// <summary>
        /// Wired to BtnTestConnection_Click, which only shows an information message.
        /// </summary>
        private SimpleButton btnTestConnection;
        private LayoutControlItem layoutItemTestBtn;
        /// <summary>
        /// Spacer that separates the settings from the test button.
        /// </summary>
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;

        /// <summary>
        /// Reports the Marketplace permission as this form's module to the base form.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.Marketplace;

        /// <summary>
        /// Used for a new store. No id is passed to the base form.
        /// </summary>
        public MarketplaceStoreForm()
        {
            InitializeStoreComponents();
            FormTitle = "Pazaryeri Mağazası";
        }

        /// <summary>
        /// Used for an existing store. The id is handed to the base form, and LoadData and
        /// SaveRecord branch on RecordId being greater than zero.
        /// </summary>
        public MarketplaceStoreForm(int storeId) : base(storeId)
        {
            InitializeStoreComponents();
            FormTitle = "Pazaryeri Mağazası";
        }

        /// <summary>
        /// Builds the controls in designer style. All controls and layout items are created first,
        /// then their ISupportInitialize.BeginInit and layout suspension are opened, then the
        /// properties are set, and finally everything is closed with EndInit and ResumeLayout. The
        /// layout control resolves its items only after EndInit, so new items must be created and
        /// configured inside this bracket.
        /// </summary>
        private void InitializeStoreComponents()
        {
            this.layoutControl = new DevExpress.XtraLayout.LayoutControl();
            this.layoutControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            this.cmbMarketplaceType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.txtStoreName = new DevExpress.XtraEditors.TextEdit();
            this.txtSellerId = new DevExpress.XtraEditors.TextEdit();
            this.txtApiKey = new DevExpress.XtraEditors.TextEdit();
            this.txtApiSecret = new DevExpress.XtraEditors.TextEdit();
            this.txtAdditionalCredential = new DevExpress.XtraEditors.TextEdit();
            this.chkIsSandbox = new DevExpress.XtraEditors.CheckEdit();
            this.lueWarehouse = new DevExpress.XtraEditors.LookUpEdit();
            this.chkAutoImportOrders = new DevExpress.XtraEditors.CheckEdit();
            this.chkAutoSyncStock = new DevExpress.XtraEditors.CheckEdit();
            this.chkAutoSyncPrice = new DevExpress.XtraEditors.CheckEdit();
            this.btnTestConnection = new DevExpress.XtraEditors.SimpleButton();
            this.layoutItemType = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemStoreName = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemSellerId = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemApiKey = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemApiSecret = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemAdditionalCredential = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemSandbox = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemWarehouse = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemAutoOrders = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemAutoStock = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemAutoPrice = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemTestBtn = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl)).BeginInit();
            // The suspension opened here is closed at the end by
            // layoutControl.ResumeLayout(false), so the layout is not recalculated after each
            // property change.
            this.layoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbMarketplaceType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtStoreName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtSellerId.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtApiKey.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtApiSecret.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtAdditionalCredential.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkIsSandbox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lueWarehouse.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkAutoImportOrders.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkAutoSyncStock.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkAutoSyncPrice.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStoreName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemSellerId)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApiKey)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApiSecret)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemAdditionalCredential)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemSandbox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemWarehouse)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemAutoOrders)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemAutoStock)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemAutoPrice)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemTestBtn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            // Matches the this.ResumeLayout(false) at the end of the method.
            this.SuspendLayout();
            // 
            // layoutControl
            // 
            this.layoutControl.Controls.Add(this.cmbMarketplaceType);
            // A control must be in layoutControl.Controls before a LayoutControlItem can host it
            // through its Control property.
            this.layoutControl.Controls.Add(this.txtStoreName);
            this.layoutControl.Controls.Add(this.txtSellerId);
            this.layoutControl.Controls.Add(this.txtApiKey);
            this.layoutControl.Controls.Add(this.txtApiSecret);
            this.layoutControl.Controls.Add(this.txtAdditionalCredential);
            this.layoutControl.Controls.Add(this.chkIsSandbox);
            this.layoutControl.Controls.Add(this.lueWarehouse);
            this.layoutControl.Controls.Add(this.chkAutoImportOrders);
            this.layoutControl.Controls.Add(this.chkAutoSyncStock);
            this.layoutControl.Controls.Add(this.chkAutoSyncPrice);
            this.layoutControl.Controls.Add(this.btnTestConnection);
            // Fill docking lets the layout grow and shrink with the dialog.
            this.layoutControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl.Name = "layoutControl";
            // The group becomes the root of the layout tree, so the items added to it below are
            // what the layout control shows.
            this.layoutControl.Root = this.layoutControlGroup;
            // 
            // layoutControlGroup
            // 
            this.layoutControlGroup.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            // Hides the frame around the root group. The Padding set below then supplies the
            // 20-pixel margin instead.
            this.layoutControlGroup.GroupBordersVisible = false;
            // The order of this array is also the top-to-bottom order of the rows.
            this.layoutControlGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutItemType,
            this.layoutItemStoreName,
            this.layoutItemSellerId,
            this.layoutItemApiKey,
            this.layoutItemApiSecret,
            this.layoutItemAdditionalCredential,
            this.layoutItemSandbox,
            this.layoutItemWarehouse,
            this.layoutItemAutoOrders,
            this.layoutItemAutoStock,
            this.layoutItemAutoPrice,
            this.emptySpaceItem1,
            this.layoutItemTestBtn});
            // The layout control expects its root group to be named "Root".
            this.layoutControlGroup.Name = "Root";
            this.layoutControlGroup.Padding = new DevExpress.XtraLayout.Utils.Padding(20, 20, 20, 20);
            // 
            // cmbMarketplaceType
            // 
            this.cmbMarketplaceType.Name = "cmbMarketplaceType";
            this.cmbMarketplaceType.StyleController = this.layoutControl;
            // The user cannot type into the combo box and can only pick from the list. This keeps
            // SelectedIndex in step with the MarketplaceType array stored in Tag.
            this.cmbMarketplaceType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // txtStoreName
            // 
            this.txtStoreName.Name = "txtStoreName";
            this.txtStoreName.StyleController = this.layoutControl;
            // 
            // txtSellerId
            // 
            this.txtSellerId.Name = "txtSellerId";
            this.txtSellerId.StyleController = this.layoutControl;
            // 
            // txtApiKey
            // 
            this.txtApiKey.Name = "txtApiKey";
            this.txtApiKey.StyleController = this.layoutControl;
            // 
            // txtApiSecret
            // 
            this.txtApiSecret.Name = "txtApiSecret";
            this.txtApiSecret.StyleController = this.layoutControl;
            // Masks the secret in the editor. Its Text property still returns the real characters.
            this.txtApiSecret.Properties.PasswordChar = '*';
            // 
            // txtAdditionalCredential
            // 
            this.txtAdditionalCredential.Name = "txtAdditionalCredential";
            this.txtAdditionalCredential.StyleController = this.layoutControl;
            // 
            // chkIsSandbox
            // 
            this.chkIsSandbox.Name = "chkIsSandbox";
            this.chkIsSandbox.StyleController = this.layoutControl;
            this.chkIsSandbox.Properties.Caption = "Test/Sandbox Modu";
            // 
            // lueWarehouse
            // 
            this.lueWarehouse.Name = "lueWarehouse";
            this.lueWarehouse.StyleController = this.layoutControl;
            // Shown when EditValue is null, for example for a new store or a store with no default
            // warehouse.
            this.lueWarehouse.Properties.NullText = "(Seçiniz)";
            // 
            // chkAutoImportOrders
            // 
            this.chkAutoImportOrders.Name = "chkAutoImportOrders";
            this.chkAutoImportOrders.StyleController = this.layoutControl;
            this.chkAutoImportOrders.Properties.Caption = "Otomatik Sipariş Çek";
            // 
            // chkAutoSyncStock
            // 
            this.chkAutoSyncStock.Name = "chkAutoSyncStock";
            this.chkAutoSyncStock.StyleController = this.layoutControl;
            this.chkAutoSyncStock.Properties.Caption = "Otomatik Stok Güncelle";
            // 
            // chkAutoSyncPrice
            // 
            this.chkAutoSyncPrice.Name = "chkAutoSyncPrice";
            this.chkAutoSyncPrice.StyleController = this.layoutControl;
            this.chkAutoSyncPrice.Properties.Caption = "Otomatik Fiyat Güncelle";
            // 
            // btnTestConnection
            // 
            this.btnTestConnection.Name = "btnTestConnection";
            this.btnTestConnection.Text = "Bağlantıyı Test Et";
            // The only event handler this method wires up.
            this.btnTestConnection.Click += new System.EventHandler(this.BtnTestConnection_Click);
            // 
            // layoutItemType
            // 
            this.layoutItemType.Control = this.cmbMarketplaceType;
            this.layoutItemType.Name = "layoutItemType";
            this.layoutItemType.Text = "Pazaryeri";
            // The 120 x 13 label size is repeated on every labelled item so the editor column
            // lines up.
            this.layoutItemType.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemStoreName
            // 
            this.layoutItemStoreName.Control = this.txtStoreName;
            this.layoutItemStoreName.Name = "layoutItemStoreName";
            this.layoutItemStoreName.Text = "Mağaza Adı";
            this.layoutItemStoreName.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemSellerId
            // 
            this.layoutItemSellerId.Control = this.txtSellerId;
            this.layoutItemSellerId.Name = "layoutItemSellerId";
            this.layoutItemSellerId.Text = "Satıcı ID";
            this.layoutItemSellerId.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemApiKey
            // 
            this.layoutItemApiKey.Control = this.txtApiKey;
            this.layoutItemApiKey.Name = "layoutItemApiKey";
            this.layoutItemApiKey.Text = "API Key";
            this.layoutItemApiKey.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemApiSecret
            // 
            this.layoutItemApiSecret.Control = this.txtApiSecret;
            this.layoutItemApiSecret.Name = "layoutItemApiSecret";
            this.layoutItemApiSecret.Text = "API Secret";
            this.layoutItemApiSecret.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemAdditionalCredential
            // 
            this.layoutItemAdditionalCredential.Control = this.txtAdditionalCredential;
            this.layoutItemAdditionalCredential.Name = "layoutItemAdditionalCredential";
            this.layoutItemAdditionalCredential.Text = "Ek Kimlik Bilgisi";
            this.layoutItemAdditionalCredential.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemSandbox
            // 
            this.layoutItemSandbox.Control = this.chkIsSandbox;
            this.layoutItemSandbox.Name = "layoutItemSandbox";
            // A single-space caption still takes up the 120-pixel label area. This lines the check
            // box up under the text editors instead of starting at the left edge, and the same
            // trick is used for the other check box rows.
            this.layoutItemSandbox.Text = " ";
            this.layoutItemSandbox.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemWarehouse
            // 
            this.layoutItemWarehouse.Control = this.lueWarehouse;
            this.layoutItemWarehouse.Name = "layoutItemWarehouse";
            this.layoutItemWarehouse.Text = "Varsayılan Depo";
            this.layoutItemWarehouse.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemAutoOrders
            // 
            this.layoutItemAutoOrders.Control = this.chkAutoImportOrders;
            this.layoutItemAutoOrders.Name = "layoutItemAutoOrders";
            this.layoutItemAutoOrders.Text = " ";
            this.layoutItemAutoOrders.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemAutoStock
            // 
            this.layoutItemAutoStock.Control = this.chkAutoSyncStock;
            this.layoutItemAutoStock.Name = "layoutItemAutoStock";
            this.layoutItemAutoStock.Text = " ";
            this.layoutItemAutoStock.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemAutoPrice
            // 
            this.layoutItemAutoPrice.Control = this.chkAutoSyncPrice;
            this.layoutItemAutoPrice.Name = "layoutItemAutoPrice";
            this.layoutItemAutoPrice.Text = " ";
            this.layoutItemAutoPrice.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemTestBtn
            // 
            this.layoutItemTestBtn.Control = this.btnTestConnection;
            this.layoutItemTestBtn.Name = "layoutItemTestBtn";
            // The button row has no caption at all, so the button starts at the left edge.
            this.layoutItemTestBtn.TextVisible = false;
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            // Custom size constraints are needed for the MinSize and MaxSize below to take effect.
            // Both give a height of 20, which fixes the spacer at 20 pixels high.
            this.emptySpaceItem1.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem1.MinSize = new System.Drawing.Size(1, 20);
            this.emptySpaceItem1.MaxSize = new System.Drawing.Size(0, 20);
            // 
            // MarketplaceStoreForm
            // 
            this.ClientSize = new System.Drawing.Size(550, 520);
            this.Controls.Add(this.layoutControl);
            this.Name = "MarketplaceStoreForm";
            this.Text = "Pazaryeri Mağazası";
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemTestBtn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemAutoPrice)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemAutoStock)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemAutoOrders)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemWarehouse)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemSandbox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemAdditionalCredential)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApiSecret)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApiKey)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemSellerId)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStoreName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkAutoSyncPrice.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkAutoSyncStock.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkAutoImportOrders.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lueWarehouse.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkIsSandbox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtAdditionalCredential.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtApiSecret.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtApiKey.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtSellerId.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtStoreName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbMarketplaceType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl)).EndInit();
            // Passing false skips an immediate relayout. Sizing happens when the form is first
            // shown.
            this.layoutControl.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Fills the combo box with the marketplaces allowed for the company's tax mode. The tax
        /// mode falls back to "TR" when there is no active company, when the company row is not
        /// found, or when its TaxMode is null. The items are cleared first so that calling this
        /// again does not add duplicates. Each display string is added in the same order as
        /// supportedTypes, so item i always stands for supportedTypes[i].
        /// </summary>
        private void LoadMarketplaceTypes()
        {
            this.cmbMarketplaceType.Properties.Items.Clear();

            // Şirketin vergi modu sorgulanır
            string companyTaxMode = "TR";
            // The context is disposed right after reading the company. The supported types are
            // then worked out without holding a connection.
            using (SuiteDbContext context = new SuiteDbContext(MainForm.ConnectionString))
            {
                if (MainForm.ActiveCompanyId.HasValue)
                {
                    var company = context.companies.Find(MainForm.ActiveCompanyId.Value);
                    if (company != null)
                        companyTaxMode = company.TaxMode ?? "TR";
                }
            }

            // The returned sequence is enumerated once to add the items and then stored in Tag.
            var supportedTypes = MarketplaceRegion.GetByTaxMode(companyTaxMode);
            foreach (MarketplaceType type in supportedTypes)
            {
                this.cmbMarketplaceType.Properties.Items.Add(LanguageManager.GetEnumText(type));
            }
            
            // Combobox üzerinden seçilen nesneye indexten erişimi sağlamak için listeyi Tag üzerinde depolar
            this.cmbMarketplaceType.Tag = supportedTypes;
        }

        /// <summary>
        /// Turns the selected index back into a MarketplaceType through the array in Tag. For
        /// example, if Tag holds three types and SelectedIndex is 2, the third type is returned. If
        /// Tag is not a MarketplaceType array, or SelectedIndex is -1 or past the end, Trendyol is
        /// returned. SaveRecord relies on this, but ValidateForm has already rejected an index
        /// below zero.
        /// </summary>
        private MarketplaceType GetSelectedMarketplaceType()
        {
            // Tag dizisi üzerinden kullanıcı seçimi index'i eşleştirilir
            if (this.cmbMarketplaceType.Tag is MarketplaceType[] typesArray 
                && this.cmbMarketplaceType.SelectedIndex >= 0 
                && this.cmbMarketplaceType.SelectedIndex < typesArray.Length)
            {
                return typesArray[this.cmbMarketplaceType.SelectedIndex];
            }
            return MarketplaceType.Trendyol;
        }

        /// <summary>
        /// Selects the first position in the Tag array that holds the given type. If the type is
        /// not in the array, or Tag is not an array, the selection stays as it was. For a company
        /// whose tax mode does not list the stored type, the combo box therefore stays unselected.
        /// </summary>
        private void SetSelectedMarketplaceType(MarketplaceType type)
        {
            if (this.cmbMarketplaceType.Tag is MarketplaceType[] typesArray)
            {
                for (int i = 0; i < typesArray.Length; i++)
                {
                    if (typesArray[i] == type)
                    {
                        // Setting SelectedIndex also updates the text the combo box shows.
                        this.cmbMarketplaceType.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Binds the lookup to the active company's warehouses, sorted by name. It reads
        /// ActiveCompanyId.Value directly, so it must only run after LoadData has confirmed a
        /// company is active. The list is loaded fully with ToList before the context is disposed,
        /// so binding to it does not need a live connection.
        /// </summary>
        private void LoadWarehouses()
        {
            using (SuiteDbContext context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var warehouses = context.warehouses
                    .Where(w => w.CompanyId == MainForm.ActiveCompanyId.Value)
                    .OrderBy(w => w.Name)
                    .ToList();

                // DisplayMember and ValueMember name properties of the warehouse entity. The value
                // member "ID" is what EditValue holds and what SaveRecord reads back as an int?.
                this.lueWarehouse.Properties.DataSource = warehouses;
                this.lueWarehouse.Properties.DisplayMember = "Name";
                this.lueWarehouse.Properties.ValueMember = "ID";

                // Replaces the columns the lookup would otherwise generate with a single name
                // column in the drop-down.
                this.lueWarehouse.Properties.Columns.Clear();
                this.lueWarehouse.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", "Depo Adı"));
            }
        }

        /// <summary>
        /// Fills the form in a fixed order. Without an active company the dialog closes with
        /// Cancel, because the later queries need ActiveCompanyId.Value. The marketplace types must
        /// load before SetSelectedMarketplaceType, which searches the Tag array they leave behind.
        /// The warehouses must load before EditValue is set, so the lookup can show the stored
        /// warehouse's name.
        /// </summary>
        protected override void LoadData()
        {
            if (!MainForm.ActiveCompanyId.HasValue)
            {
                ShowWarning("Aktif şirket bulunamadı.");
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.Close();
                return;
            }

            LoadMarketplaceTypes();
            LoadWarehouses();

            using (SuiteDbContext context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // An existing record is read only if it also belongs to the active company. An id
                // from another company, or one that does not exist, leaves every field empty with
                // no message.
                if (RecordId > 0)
                {
                    MarketplaceStore store = context.marketplaceStores
                        .FirstOrDefault(s => s.ID == RecordId && s.CompanyId == MainForm.ActiveCompanyId.Value);

                    if (store != null)
                    {
                        // The type is matched by value, not by index, because the list order
                        // depends on the company's tax mode.
                        SetSelectedMarketplaceType(store.MarketplaceType);
                        this.txtStoreName.Text = store.StoreName;
                        this.txtSellerId.Text = store.SellerId;
                        this.txtApiKey.Text = store.ApiKey;
                        this.txtApiSecret.Text = store.ApiSecret;
                        this.txtAdditionalCredential.Text = store.AdditionalCredential;
                        this.chkIsSandbox.Checked = store.IsSandbox;
                        // A null DefaultWarehouseId leaves the lookup showing its NullText.
                        this.lueWarehouse.EditValue = store.DefaultWarehouseId;
                        this.chkAutoImportOrders.Checked = store.AutoImportOrders;
                        this.chkAutoSyncStock.Checked = store.AutoSyncStock;
                        this.chkAutoSyncPrice.Checked = store.AutoSyncPrice;
                    }
                }
                else if (this.cmbMarketplaceType.Properties.Items.Count > 0)
                {
                    this.cmbMarketplaceType.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Only the marketplace choice and a non-blank store name are required. The credential
        /// fields and the warehouse may stay empty. On the first failure it stops, warns the user,
        /// and moves focus to the field at fault.
        /// </summary>
        protected override bool ValidateForm()
        {
            if (this.cmbMarketplaceType.SelectedIndex < 0)
            {
                ShowWarning("Pazaryeri seçiniz.");
                this.cmbMarketplaceType.Focus();
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.txtStoreName.Text))
            {
                ShowWarning("Mağaza adı boş bırakılamaz.");
                this.txtStoreName.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a new, untracked MarketplaceStore from the editors and lets AddOrUpdate match it
        /// by primary key, so the same code both inserts and updates. Every mapped column takes
        /// this object's values, so the fields the form does not edit are copied from the stored
        /// row first. It returns false only when no company is active. Database errors from
        /// SaveChanges are not caught here.
        /// </summary>
        protected override bool SaveRecord()
        {
            if (!MainForm.ActiveCompanyId.HasValue)
            {
                ShowWarning("Aktif şirket bulunamadı. Kayıt yapılamaz.");
                return false;
            }

            using (SuiteDbContext context = new SuiteDbContext(MainForm.ConnectionString))
            {
                MarketplaceStore store = new MarketplaceStore();

                if (RecordId > 0)
                {
                    // Setting the key makes AddOrUpdate update the existing row instead of
                    // inserting a new one.
                    store.ID = RecordId;

                    // This row is read untracked, only to copy the creation and connection-status
                    // values onto the new instance. Without this copy the update would overwrite
                    // them with defaults. If the row is gone, those fields keep their defaults.
                    var existing = context.marketplaceStores.AsNoTracking().FirstOrDefault(s => s.ID == RecordId);
                    if (existing != null)
                    {
                        store.CreatedDate = existing.CreatedDate;
                        store.CreatedBy = existing.CreatedBy;
                        store.ConnectionStatus = existing.ConnectionStatus;
                        store.LastConnectionDate = existing.LastConnectionDate;
                        store.LastConnectionMessage = existing.LastConnectionMessage;
                    }

                    // ModifiedDate is set only on edits. A new record gets CreatedDate instead and
                    // a status of Inactive.
                    store.ModifiedDate = DateTime.Now;
                }
                else
                {
                    store.CreatedDate = DateTime.Now;
                    store.ConnectionStatus = MarketplaceConnectionStatus.Inactive;
                }

                store.MarketplaceType = GetSelectedMarketplaceType();
                // Text fields are trimmed before saving. An editor that was left blank is stored
                // as an empty string, not null.
                store.StoreName = this.txtStoreName.Text.Trim();
                store.SellerId = this.txtSellerId.Text.Trim();
                store.ApiKey = this.txtApiKey.Text.Trim();
                store.ApiSecret = this.txtApiSecret.Text.Trim();
                store.AdditionalCredential = this.txtAdditionalCredential.Text.Trim();
                store.IsSandbox = this.chkIsSandbox.Checked;
                // EditValue holds the warehouse ID as an int when one is chosen. When nothing is
                // chosen it is null, and the cast gives null.
                store.DefaultWarehouseId = this.lueWarehouse.EditValue as int?;
                store.AutoImportOrders = this.chkAutoImportOrders.Checked;
                store.AutoSyncStock = this.chkAutoSyncStock.Checked;
                store.AutoSyncPrice = this.chkAutoSyncPrice.Checked;

                // Company and IsDeleted are always overwritten. Saving a record therefore assigns
                // it to the current company and marks it as not deleted.
                store.CompanyId = MainForm.ActiveCompanyId.Value;
                store.IsDeleted = false;

                // AddOrUpdate from System.Data.Entity.Migrations searches for a row with this key.
                // It copies the values onto that row if one is found, or adds a new row if not. A
                // new store has ID 0, which finds no row, so it is inserted.
                context.marketplaceStores.AddOrUpdate(store);
                context.SaveChanges();

                // After SaveChanges the key the database generated is on store.ID. Copying it to
                // RecordId makes a later save from the same form an update.
                RecordId = store.ID;
            }

            return true;
        }

        /// <summary>
        /// Shows an information message only. No request is sent and the store's connection status
        /// is not changed.
        /// </summary>
        private void BtnTestConnection_Click(object sender, EventArgs e)
        {
            ShowInfo("Bağlantı testi henüz aktif değil.\nPazaryeri API entegrasyonu tamamlandığında bu özellik aktifleşecektir.");
        }
    }
}

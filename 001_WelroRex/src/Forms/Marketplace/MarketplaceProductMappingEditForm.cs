/*
 * Edit dialog that links one of the active company's products, and optionally one of its variants,
 * to a marketplace store's listing data and commission rate, and stores the link with Entity
 * Framework. The store id comes from the constructor, and an existing mapping's id goes to the
 * base class, which exposes it as RecordId. The LoadData override checks for an active company,
 * fills the product lookup and hooks product changes to reload the variant lookup, then fills the
 * editors from the stored mapping when RecordId is above zero. ValidateForm only requires a
 * product, and SaveRecord builds a fresh entity and writes it with AddOrUpdate, carrying the
 * creation fields over from the stored row. Each database step opens and disposes its own
 * SuiteDbContext, so no entity stays tracked between loading and saving.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using DevExpress.XtraEditors;
using WelroRex.Core.Entities;
using WelroRex.Forms.Base;

namespace WelroRex.Forms.Marketplace
{
    /// <summary>
    /// Dialog for one mapping row; which row comes from RecordId, and which store it belongs to
    /// comes from _storeId.
    /// </summary>
    public class MarketplaceProductMappingEditForm : BaseProcessForm
    {
        private DevExpress.XtraLayout.LayoutControl layoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup;
        private LookUpEdit lueProduct;
        private LookUpEdit lueVariant;
        private TextEdit txtExternalProductId;
        private TextEdit txtExternalBarcode;
        private TextEdit txtExternalTitle;
        private TextEdit txtExternalCategoryId;
        private SpinEdit spnCommissionRate;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemProduct;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemVariant;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemExtProductId;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemExtBarcode;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemExtTitle;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemExtCategoryId;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemCommission;

        /// <summary>
        /// Ties the form to the Marketplace permission for the base class's checks.
        /// </summary>
        protected override global::WelroRex.Security.AppPermission? FormModule => global::WelroRex.Security.AppPermission.Marketplace;
        /// <summary>
        /// Store that every mapping saved from this dialog belongs to; it is set once in the
        /// constructor, copied into MarketplaceStoreId on save, and never checked here.
        /// </summary>
        private int _storeId;

        /// <summary>
        /// Create mode: no mapping id reaches the base, and SaveRecord treats any RecordId not
        /// above zero as a new row.
        /// </summary>
        public MarketplaceProductMappingEditForm(int storeId)
        {
            _storeId = storeId;
            InitializeMappingEditComponents();
            FormTitle = "Ürün Eşleştirme";
        }

        /// <summary>
        /// Edit mode: the mapping id goes to the base and is read back through RecordId by LoadData
        /// and SaveRecord.
        /// </summary>
        public MarketplaceProductMappingEditForm(int storeId, int mappingId) : base(mappingId)
        {
            _storeId = storeId;
            InitializeMappingEditComponents();
            FormTitle = "Ürün Eşleştirme";
        }

        /// <summary>
        /// Builds the editors and layout in code; the BeginInit/EndInit brackets hold back property
        /// and layout processing until every control is set up, and EndInit runs in reverse order
        /// of BeginInit.
        /// </summary>
        private void InitializeMappingEditComponents()
        {
            layoutControl = new DevExpress.XtraLayout.LayoutControl();
            layoutControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            lueProduct = new LookUpEdit();
            lueVariant = new LookUpEdit();
            txtExternalProductId = new TextEdit();
            txtExternalBarcode = new TextEdit();
            txtExternalTitle = new TextEdit();
            txtExternalCategoryId = new TextEdit();
            spnCommissionRate = new SpinEdit();
            layoutItemProduct = new DevExpress.XtraLayout.LayoutControlItem();
            layoutItemVariant = new DevExpress.XtraLayout.LayoutControlItem();
            layoutItemExtProductId = new DevExpress.XtraLayout.LayoutControlItem();
            layoutItemExtBarcode = new DevExpress.XtraLayout.LayoutControlItem();
            layoutItemExtTitle = new DevExpress.XtraLayout.LayoutControlItem();
            layoutItemExtCategoryId = new DevExpress.XtraLayout.LayoutControlItem();
            layoutItemCommission = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(layoutControl)).BeginInit();
            layoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(layoutControlGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(lueProduct.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(lueVariant.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(txtExternalProductId.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(txtExternalBarcode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(txtExternalTitle.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(txtExternalCategoryId.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(spnCommissionRate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutItemProduct)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutItemVariant)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutItemExtProductId)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutItemExtBarcode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutItemExtTitle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutItemExtCategoryId)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutItemCommission)).BeginInit();
            // Paired with ResumeLayout(false) at the end, so the form is not laid out while
            // controls are being added.
            SuspendLayout();
            // 
            // layoutControl
            // 
            layoutControl.Controls.Add(this.lueProduct);
            layoutControl.Controls.Add(this.lueVariant);
            layoutControl.Controls.Add(this.txtExternalProductId);
            layoutControl.Controls.Add(this.txtExternalBarcode);
            layoutControl.Controls.Add(this.txtExternalTitle);
            layoutControl.Controls.Add(this.txtExternalCategoryId);
            layoutControl.Controls.Add(this.spnCommissionRate);
            layoutControl.Dock = System.Windows.Forms.DockStyle.Fill;
            layoutControl.Name = "layoutControl";
            // Makes the group the layout's root, so the items added to it below are what this
            // layout control arranges.
            layoutControl.Root = layoutControlGroup;
            // 
            // layoutControlGroup
            // 
            layoutControlGroup.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
            layoutControlGroup.GroupBordersVisible = false;
            layoutControlGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutItemProduct,
            this.layoutItemVariant,
            this.layoutItemExtProductId,
            this.layoutItemExtBarcode,
            this.layoutItemExtTitle,
            this.layoutItemExtCategoryId,
            this.layoutItemCommission});
            layoutControlGroup.Name = "Root";
            // Leaves a 20-pixel margin on every side between the form edge and the editors.
            layoutControlGroup.Padding = new DevExpress.XtraLayout.Utils.Padding(20, 20, 20, 20);
            // 
            // lueProduct
            // 
            lueProduct.Name = "lueProduct";
            // Text shown while EditValue is null, i.e. no product chosen, which ValidateForm
            // rejects.
            lueProduct.Properties.NullText = "(Ürün Seçin)";
            lueProduct.StyleController = layoutControl;
            // 
            // lueVariant
            // 
            lueVariant.Name = "lueVariant";
            // Shown when no variant is selected or the product has none; that state is saved as a
            // null VariantId.
            lueVariant.Properties.NullText = "(Varyant Yok)";
            lueVariant.StyleController = layoutControl;
            // 
            // txtExternalProductId
            // 
            txtExternalProductId.Name = "txtExternalProductId";
            txtExternalProductId.StyleController = layoutControl;
            // 
            // txtExternalBarcode
            // 
            txtExternalBarcode.Name = "txtExternalBarcode";
            txtExternalBarcode.StyleController = layoutControl;
            // 
            // txtExternalTitle
            // 
            txtExternalTitle.Name = "txtExternalTitle";
            txtExternalTitle.StyleController = layoutControl;
            // 
            // txtExternalCategoryId
            // 
            txtExternalCategoryId.Name = "txtExternalCategoryId";
            txtExternalCategoryId.StyleController = layoutControl;
            // 
            // spnCommissionRate
            // 
            spnCommissionRate.Name = "spnCommissionRate";
            // Commission is a percentage kept between 0 and 100; each spin step adds 0.5, so 12
            // becomes 12.5 and is edited as "12.50".
            spnCommissionRate.Properties.MinValue = 0M;
            spnCommissionRate.Properties.MaxValue = 100M;
            spnCommissionRate.Properties.Increment = 0.5M;
            spnCommissionRate.Properties.EditFormat.FormatString = "#,##0.00";
            spnCommissionRate.StyleController = layoutControl;
            // 
            // layoutItemProduct
            // 
            layoutItemProduct.Control = this.lueProduct;
            layoutItemProduct.Name = "layoutItemProduct";
            layoutItemProduct.Text = "Ürün";
            // Every item uses the same 120-pixel label width, so all editors line up in one
            // column.
            layoutItemProduct.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemVariant
            // 
            layoutItemVariant.Control = this.lueVariant;
            layoutItemVariant.Name = "layoutItemVariant";
            layoutItemVariant.Text = "Varyant";
            layoutItemVariant.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemExtProductId
            // 
            layoutItemExtProductId.Control = this.txtExternalProductId;
            layoutItemExtProductId.Name = "layoutItemExtProductId";
            layoutItemExtProductId.Text = "Pazar. Ürün ID";
            layoutItemExtProductId.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemExtBarcode
            // 
            layoutItemExtBarcode.Control = this.txtExternalBarcode;
            layoutItemExtBarcode.Name = "layoutItemExtBarcode";
            layoutItemExtBarcode.Text = "Pazar. Barkod";
            layoutItemExtBarcode.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemExtTitle
            // 
            layoutItemExtTitle.Control = this.txtExternalTitle;
            layoutItemExtTitle.Name = "layoutItemExtTitle";
            layoutItemExtTitle.Text = "Pazar. Başlık";
            layoutItemExtTitle.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemExtCategoryId
            // 
            layoutItemExtCategoryId.Control = this.txtExternalCategoryId;
            layoutItemExtCategoryId.Name = "layoutItemExtCategoryId";
            layoutItemExtCategoryId.Text = "Pazar. Kategori ID";
            layoutItemExtCategoryId.TextSize = new System.Drawing.Size(120, 13);
            // 
            // layoutItemCommission
            // 
            layoutItemCommission.Control = this.spnCommissionRate;
            layoutItemCommission.Name = "layoutItemCommission";
            layoutItemCommission.Text = "Komisyon (%)";
            layoutItemCommission.TextSize = new System.Drawing.Size(120, 13);
            // 
            // MarketplaceProductMappingEditForm
            // 
            ClientSize = new System.Drawing.Size(550, 400);
            Controls.Add(layoutControl);
            Name = "MarketplaceProductMappingEditForm";
            Text = "Ürün Eşleştirme";

            ((System.ComponentModel.ISupportInitialize)(layoutItemCommission)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutItemExtCategoryId)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutItemExtTitle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutItemExtBarcode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutItemExtProductId)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutItemVariant)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutItemProduct)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(spnCommissionRate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(txtExternalCategoryId.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(txtExternalTitle.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(txtExternalBarcode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(txtExternalProductId.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(lueVariant.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(lueProduct.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControl)).EndInit();
            layoutControl.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Fills the product lookup with the active company's products whose Status is true, sorted
        /// by name, projected to ID, Code and Name only; it needs ActiveCompanyId to have a value,
        /// which LoadData checks before calling it.
        /// </summary>
        private void LoadProducts()
        {
            using (var context = new Data.SuiteDbContext(MainForm.ConnectionString))
            {
                var products = context.products
                    .Where(p => p.CompanyId == MainForm.ActiveCompanyId.Value && p.Status)
                    .OrderBy(p => p.Name)
                    .Select(p => new { p.ID, p.Code, p.Name })
                    .ToList();

                // With ValueMember set to ID, the lookup's EditValue is the product's int ID,
                // which LoadVariants and SaveRecord read back.
                lueProduct.Properties.DataSource = products;
                lueProduct.Properties.DisplayMember = "Name";
                lueProduct.Properties.ValueMember = "ID";

                // Clears any columns first, so the dropdown shows exactly the code and name
                // columns defined here.
                lueProduct.Properties.Columns.Clear();
                lueProduct.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Code", "Kod", 80));
                lueProduct.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", "Ürün Adı", 200));
            }

            // Subscribed after the list is bound; from then on every change of the product
            // selection, by the user or by code, reloads the variant list.
            lueProduct.EditValueChanged += (s, e) => LoadVariants();
        }

        /// <summary>
        /// Rebinds the variant lookup to the variants of the selected product, or empties it when
        /// there is no product or the product has no variants.
        /// </summary>
        private void LoadVariants()
        {
            // The "as" cast yields null both when nothing is selected and when EditValue holds
            // something other than an int.
            var productId = lueProduct.EditValue as int?;
            if (productId == null)
            {
                // No product selected: clear both the list and the selection, so no variant of an
                // earlier product stays chosen.
                lueVariant.Properties.DataSource = null;
                lueVariant.EditValue = null;
                return;
            }

            using (var context = new Data.SuiteDbContext(MainForm.ConnectionString))
            {
                var variants = context.productVariants
                    .Where(v => v.ProductId == productId.Value)
                    .Select(v => new { v.ID, v.Code, v.ValueCombination })
                    .ToList();

                // Binds only a non-empty list; a product without variants takes the else branch
                // and shows "(Varyant Yok)".
                if (variants.Any())
                {
                    lueVariant.Properties.DataSource = variants;
                    // Resets the selection on every rebind, so a variant id from the previously
                    // selected product is never kept.
                    lueVariant.EditValue = null;
                    lueVariant.Properties.DisplayMember = "ValueCombination";
                    lueVariant.Properties.ValueMember = "ID";

                    lueVariant.Properties.Columns.Clear();
                    lueVariant.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Code", "Kod", 80));
                    lueVariant.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("ValueCombination", "Varyant", 200));
                }
                else
                {
                    lueVariant.Properties.DataSource = null;
                    lueVariant.EditValue = null;
                }
            }
        }

        /// <summary>
        /// Fills the form before it is shown; without an active company it warns, closes the dialog
        /// with Cancel and returns before any query runs.
        /// </summary>
        protected override void LoadData()
        {
            if (MainForm.ActiveCompanyId == null)
            {
                ShowWarning("Aktif şirket bulunamadı.");
                DialogResult = System.Windows.Forms.DialogResult.Cancel;
                Close();
                return;
            }

            LoadProducts();

            // A RecordId above zero means edit mode; Find looks the mapping up by primary key, and
            // if no row matches, the editors simply stay empty.
            if (RecordId > 0)
            {
                using (var context = new Data.SuiteDbContext(MainForm.ConnectionString))
                {
                    var mapping = context.marketplaceProductMappings.Find(RecordId);
                    if (mapping != null)
                    {
                        // Setting the product first matters: the variant list depends on it.
                        lueProduct.EditValue = mapping.ProductId;
                        // Ensures the variant list for the mapped product is bound before the
                        // stored VariantId is assigned next.
                        LoadVariants();
                        // Assigned after the list is loaded; a null VariantId leaves the variant
                        // lookup showing its null text.
                        lueVariant.EditValue = mapping.VariantId;
                        txtExternalProductId.Text = mapping.ExternalProductId;
                        txtExternalBarcode.Text = mapping.ExternalBarcode;
                        txtExternalTitle.Text = mapping.ExternalTitle;
                        txtExternalCategoryId.Text = mapping.ExternalCategoryId;
                        // CommissionRate is nullable in storage; a null is shown as 0 in the spin
                        // editor.
                        spnCommissionRate.EditValue = mapping.CommissionRate ?? 0;
                    }
                }
            }
        }

        /// <summary>
        /// Product is the only required field; the variant, the external ids, the title and the
        /// commission may all be left empty.
        /// </summary>
        protected override bool ValidateForm()
        {
            if (lueProduct.EditValue == null)
            {
                ShowWarning("Lütfen bir ürün seçin.");
                lueProduct.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the editor values as a new detached entity rather than editing a loaded one; it
        /// returns false without saving when there is no active company.
        /// </summary>
        protected override bool SaveRecord()
        {
            if (MainForm.ActiveCompanyId == null)
                return false;

            using (var context = new Data.SuiteDbContext(MainForm.ConnectionString))
            {
                var mapping = new MarketplaceProductMapping();
                
                // Edit mode: the entity keeps the existing ID, so AddOrUpdate matches it to the
                // stored row.
                if (RecordId > 0)
                {
                    mapping.ID = RecordId;
                    // Read without tracking, only to copy the creation fields that the rebuilt
                    // entity would otherwise overwrite with defaults.
                    var existing = context.marketplaceProductMappings
                        .AsNoTracking()
                        .FirstOrDefault(m => m.ID == RecordId);
                    
                    // If the row has disappeared, the creation fields stay unset and only
                    // ModifiedDate is filled.
                    if (existing != null)
                    {
                        mapping.CreatedDate = existing.CreatedDate;
                        mapping.CreatedBy = existing.CreatedBy;
                    }
                    // ModifiedDate is set only when editing; a new row gets only CreatedDate.
                    mapping.ModifiedDate = DateTime.Now;
                }
                else
                {
                    mapping.CreatedDate = DateTime.Now;
                }

                mapping.MarketplaceStoreId = _storeId;
                // ValidateForm has already required a product, and ValueMember makes the value an
                // int ID.
                mapping.ProductId = (int)lueProduct.EditValue;
                // Yields null when no variant is selected, which stores the mapping as a
                // product-level link.
                mapping.VariantId = lueVariant.EditValue as int?;
                // Trimmed, so identifiers pasted with surrounding spaces are stored without them.
                mapping.ExternalProductId = txtExternalProductId.Text.Trim();
                mapping.ExternalBarcode = txtExternalBarcode.Text.Trim();
                mapping.ExternalTitle = txtExternalTitle.Text.Trim();
                mapping.ExternalCategoryId = txtExternalCategoryId.Text.Trim();
                // Value is the spin editor's decimal, already limited to the 0 to 100 range set
                // above.
                mapping.CommissionRate = spnCommissionRate.Value;
                // Every save marks the mapping as Mapped, in both create and edit mode.
                mapping.Status = MarketplaceProductStatus.Mapped;
                mapping.CompanyId = MainForm.ActiveCompanyId.Value;

                // AddOrUpdate matches on the primary key: an ID of 0 inserts a new row, and an
                // existing ID updates that row with all the values above.
                context.marketplaceProductMappings.AddOrUpdate(mapping);
                context.SaveChanges();
                // After SaveChanges the entity holds the database-generated key; for example, a
                // newly inserted row with ID 57 sets RecordId to 57, so a later save from this
                // dialog updates that row instead of inserting another.
                RecordId = mapping.ID;
            }

            return true;
        }
    }
}

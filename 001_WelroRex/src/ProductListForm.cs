/*
 * Shows a product price list in a DevExpress grid and lets the user change prices in bulk and save
 * them. With FirmId 0 it lists the active company's products at their list prices and saves back
 * to the product table. Otherwise it builds a firm-specific list from that firm's latest offer and
 * firm-product links, and saves by rewriting that offer's detail rows. On Load the form applies
 * localized texts, sets up dialog mode, fills the category and status filters, then LoadData binds
 * a fresh BindingList to the grid. The price buttons, the add/edit dialogs and Save all read or
 * change that one shared list.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity.Migrations;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex
{
    public class ProductListForm : XtraForm
    {
        /// <summary>
        /// Zero selects the general price list. Any other value switches LoadData, btnSave_Click
        /// and FetchProductModel to the firm and offer path. It must be set before the form loads,
        /// because LoadData reads it from the Load handler.
        /// </summary>
        public int FirmId = 0;
        /// <summary>
        /// When true, the form opens as a centered, top-most window, disables its Owner, and makes
        /// a double-click close the form with OK instead of opening the product editor.
        /// </summary>
        public bool IsDialogMode { get; set; }
        /// <summary>
        /// The grid's data source. It stays null until LoadData runs, and every reload replaces it.
        /// The price buttons change its items in place, and btnSave_Click persists whatever it
        /// holds at that moment.
        /// </summary>
        private BindingList<ProductListModel> products;
        /// <summary>
        /// Active categories of the active company, ordered by name. GetSelectedCategories uses
        /// their names as the fallback when nothing is checked.
        /// </summary>
        private List<Category> categories = new List<Category>();

        public ProductListForm()
        {
            InitializeComponent();
            this.Shown += ProductListForm_Shown;
            this.FormClosing += ProductListForm_FormClosing;
        }

        private void ProductListForm_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Re-enables the owner that ConfigureDialogAppearance disabled. Without this step the
        /// parent window would stay unusable after the dialog closes.
        /// </summary>
        private void ProductListForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Dialog olarak açıldıysa, parent form'u geri aktif yap
            if (IsDialogMode && Owner != null)
            {
                Owner.Enabled = true;
                Owner.Activate();
            }
        }

        /// <summary>
        /// Called on Load before LoadData. In firm mode LoadData later overwrites labelControl1
        /// with the firm's own heading.
        /// </summary>
        private void ApplyLocalization()
        {
            this.Text = LanguageManager.T("Form.Product.PriceListTitle");
            
            labelControl1.Text = LanguageManager.T("Form.Product.GeneralPriceList");
            labelCategories.Text = LanguageManager.T("Form.Product.CategoriesMultiSelect");
            labelStatus.Text = LanguageManager.T("Form.Product.StatusFilter");
            
            btnCurrentPrice.Text = LanguageManager.T("Form.Product.GetFromListPrice");
            btnDecreasePrice.Text = LanguageManager.T("Form.Product.DecreasePrices");
            btnIncreasePrice.Text = LanguageManager.T("Form.Product.IncreasePrices");
            btnSave.Text = LanguageManager.T("Common.Save");
            
            menuItemAddProduct.Text = LanguageManager.T("Form.Product.AddProduct");
            menuItemEditProduct.Text = LanguageManager.T("Form.Product.EditProduct");

            // Grid sütun başlıkları
            colName.Caption = LanguageManager.T("Form.Product.ColProductName");
            colGroup.Caption = LanguageManager.T("Form.Product.ColGroup");
            colPrice.Caption = LanguageManager.T("Form.Product.ColPrice");
            colStatus.Caption = LanguageManager.T("Form.Product.ColStatus");
            
            // Radio group seçenekleri
            radioGroupPriceType.Properties.Items[0].Description = LanguageManager.T("Form.Product.NumericTL");
            radioGroupPriceType.Properties.Items[1].Description = LanguageManager.T("Form.Product.Percentage");
        }

        private void ProductListForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Skips database access when the form is hosted by the designer.
                if (IsInDesignMode()) return;

                ApplyLocalization();
                ConfigureDialogAppearance();

                // LoadCategories must run first because it fills the status combo that
                // GetSelectedStatuses reads. If LoadData ran on an empty combo, both active and
                // passive products would be listed.
                LoadCategories();
                LoadData();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Called once from Load. Items are appended to both combos without clearing them first.
        /// </summary>
        private void LoadCategories()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                categories = context.categories
                    .Where(c => c.Status == true && c.CompanyId == MainForm.ActiveCompanyId)
                    .OrderBy(c => c.Name)
                    .ToList();

                // Kategorileri checked combobox'a ekle ve hepsini seçili yap
                foreach (var category in categories)
                {
                    // Every category starts checked, so price adjustments apply to all categories
                    // until the user narrows the selection.
                    checkedComboBoxCategories.Properties.Items.Add(category.Name, CheckState.Checked);
                }
            }

            // Status checkbox'ları ekle ve yükle
            checkedComboBoxStatus.Properties.Items.Add(LanguageManager.T("Common.Active"), CheckState.Checked);
            // Passive starts unchecked, so the first load lists only active products.
            checkedComboBoxStatus.Properties.Items.Add(LanguageManager.T("Common.Passive"), CheckState.Unchecked);

            // Seçim değiştiğinde listeyi yenile
            checkedComboBoxStatus.EditValueChanged += (s, e) => LoadData();
        }

        /// <summary>
        /// Returns the checked item values, which are the category names because items were added
        /// with the name as their value. When nothing is checked it returns every loaded category
        /// name instead, so an empty selection adjusts all categories.
        /// </summary>
        private List<string> GetSelectedCategories()
        {
            var selectedCategories = new List<string>();
            var checkedItems = checkedComboBoxCategories.Properties.Items.GetCheckedValues();
            
            if (checkedItems != null && checkedItems.Count > 0)
            {
                foreach (var item in checkedItems)
                {
                    selectedCategories.Add(item.ToString());
                }
            }

            // Hiçbir kategori seçili değilse tümünü seç
            if (selectedCategories.Count == 0)
            {
                return categories.Select(c => c.Name).ToList();
            }

            return selectedCategories;
        }

        /// <summary>
        /// Turns checked items back into Status flags by comparing their text with the same
        /// localized strings used to create them. If nothing or both are checked, it returns {true,
        /// false}. For example, checking only Active yields {true}, and LoadData then lists active
        /// products only.
        /// </summary>
        private List<bool> GetSelectedStatuses()
        {
            var selectedStatuses = new List<bool>();
            var checkedItems = checkedComboBoxStatus.Properties.Items.GetCheckedValues();
            
            if (checkedItems != null && checkedItems.Count > 0)
            {
                foreach (var item in checkedItems)
                {
                    if (item.ToString() == LanguageManager.T("Common.Active"))
                        selectedStatuses.Add(true);
                    else if (item.ToString() == LanguageManager.T("Common.Passive"))
                        selectedStatuses.Add(false);
                }
            }

            // Hiçbiri veya ikisi de seçili değilse, ikisini de getir
            if (selectedStatuses.Count == 0 || selectedStatuses.Count == 2)
            {
                return new List<bool> { true, false };
            }

            return selectedStatuses;
        }

        /// <summary>
        /// GrupName holds category names joined with ", " by FillCategoryNames or
        /// FetchProductModel. This method splits them back and matches if any one is selected. For
        /// example, "Food, Drinks" matches a selection of ["Drinks"]. A product with no category
        /// name never matches, so the price buttons never change it.
        /// </summary>
        private bool MatchesSelectedCategories(string grupName, List<string> selectedCategories)
        {
            if (string.IsNullOrEmpty(grupName))
            {
                return false;
            }

            return grupName.Split(new[] { ", " }, StringSplitOptions.None).Any(selectedCategories.Contains);
        }

        /// <summary>
        /// Runs during Load, after the form is created, so these settings override the maximized,
        /// borderless defaults from InitializeComponent.
        /// </summary>
        private void ConfigureDialogAppearance()
        {
            if (IsDialogMode)
            {
                WindowState = FormWindowState.Normal;
                FormBorderStyle = FormBorderStyle.Sizable;
                MinimizeBox = false;
                MaximizeBox = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterParent;
                TopMost = true;

                // Ana formu pasif yap
                if (Owner != null)
                {
                    // Paired with the re-enable step in ProductListForm_FormClosing.
                    Owner.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole list from the database. Any unsaved price edits are discarded, which
        /// also happens whenever the status filter changes.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // The matching EndLoading sits in the finally block, so the indicator closes even
                // when a query throws.
                BravatixLoadingForm.BeginLoading(this, "Ürünler yükleniyor...");

                // The status list is read from the combo before querying, and Contains on it
                // becomes part of the database filter.
                var selectedStatuses = GetSelectedStatuses();

                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    List<ProductListModel> data;

                    // General mode lists every company product with a selected status, newest ID
                    // first, at its list price.
                    if (FirmId == 0)
                    {
                        data = context.products
                            .Where(p => p.CompanyId == MainForm.ActiveCompanyId && selectedStatuses.Contains(p.Status))
                            .OrderByDescending(p => p.ID)
                            .Select(p => new ProductListModel
                            {
                                ID = p.ID,
                                Name = p.Name,
                                Price = p.Price,
                                Status = p.Status,
                            })
                            .ToList();

                        FillCategoryNames(context, data);
                    }
                    else
                    {
                        var selectedFirm = context.firms.FirstOrDefault(x => x.ID == FirmId);
                        if (selectedFirm != null)
                        {
                            // If no firm matches FirmId, the heading keeps its localized general
                            // text.
                            labelControl1.Text = selectedFirm.Definition + " " + LanguageManager.T("Form.ProductPriceList.Title");
                        }

                        var firmProductIds = context.firmProducts
                            .Where(fp => fp.FirmID == FirmId)
                            .Select(fp => fp.ProductID)
                            .ToList();

                        var otherFirmsProductIds = context.firmProducts
                            .Where(fp => fp.FirmID != FirmId)
                            .Select(fp => fp.ProductID)
                            .Distinct()
                            .ToList();

                        // Example: firm A links products {1,2} and other firms link {2,3}. Then
                        // shared is {2} and exclusive becomes {3}. Product 3 is hidden from firm
                        // A, while product 2 stays allowed.
                        var sharedProductIds = firmProductIds.Intersect(otherFirmsProductIds).ToList();
                        var exclusiveOtherFirmsProductIds = otherFirmsProductIds.Except(sharedProductIds).ToList();

                        // The firm's offer with the latest OfferDate. btnSave_Click and
                        // FetchProductModel pick the same offer, so load and save work on one
                        // offer.
                        var latestOffer = context.offers
                            .Where(x => x.FirmID == FirmId)
                            .OrderByDescending(x => x.OfferDate)
                            .FirstOrDefault();

                        if (latestOffer != null)
                        {
                            // For each product in that offer, this takes the Price of the detail
                            // row with the highest ID. Grouping by ProductID keeps the dictionary
                            // keys unique.
                            var latestOfferDetails = context.offersDetails
                                .Where(od => od.OfferID == latestOffer.ID)
                                .GroupBy(od => od.ProductID)
                                .Select(g => new
                                {
                                    ProductID = g.Key,
                                    Price = g.OrderByDescending(x => x.ID).FirstOrDefault().Price
                                })
                                .ToDictionary(x => x.ProductID, x => x.Price);

                            var offerProductIds = latestOfferDetails.Keys.ToList();

                            // Lists products that appear in the offer or are linked to the firm,
                            // minus those linked only to other firms, filtered by status.
                            data = context.products
                                .Where(p => p.CompanyId == MainForm.ActiveCompanyId &&
                                           (offerProductIds.Contains(p.ID) || firmProductIds.Contains(p.ID)) &&
                                           !exclusiveOtherFirmsProductIds.Contains(p.ID) && selectedStatuses.Contains(p.Status))
                                .OrderByDescending(p => p.ID)
                                .Select(p => new ProductListModel
                                {
                                    ID = p.ID,
                                    Name = p.Name,
                                    Price = p.Price,
                                    Status = p.Status
                                })
                                .Distinct()
                                .ToList();

                            FillCategoryNames(context, data);

                            // Replaces each list price with the offer price. A null offer price
                            // keeps the list price. For example, list price 100 with an offer
                            // price of 90 shows 90.
                            foreach (var product in data)
                            {
                                if (latestOfferDetails.ContainsKey(product.ID))
                                {
                                    product.Price = latestOfferDetails[product.ID] ?? product.Price;
                                }
                            }
                        }
                        else
                        {
                            // Without an offer, the list holds the firm's linked products plus
                            // every active product not exclusive to another firm. Because of the
                            // Status == true clause, a passive product appears only when it is
                            // linked to this firm.
                            data = context.products
                                .Where(p => p.CompanyId == MainForm.ActiveCompanyId &&
                                           (firmProductIds.Contains(p.ID) || (p.Status == true && !exclusiveOtherFirmsProductIds.Contains(p.ID))) &&
                                           selectedStatuses.Contains(p.Status))
                                .OrderByDescending(p => p.ID)
                                .Select(p => new ProductListModel
                                {
                                    ID = p.ID,
                                    Name = p.Name,
                                    Price = p.Price,
                                    Status = p.Status
                                })
                                .ToList();

                            FillCategoryNames(context, data);
                        }
                    }

                    // A new binding list replaces the old one, so references to the previous items
                    // no longer reach the grid.
                    products = new BindingList<ProductListModel>(data ?? new List<ProductListModel>());
                    gridControlList.DataSource = products;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                BravatixLoadingForm.EndLoading();
            }
        }

        /// <summary>
        /// Changes prices only in memory. Nothing reaches the database until Save.
        /// </summary>
        private void btnIncreasePrice_Click(object sender, EventArgs e)
        {
            // Divisor that turns the spin value into a percentage.
            int centure = 100;

            // The spin editor has an integer mask, so the amount is a whole number. Zero is
            // rejected with a message.
            if (spinEditPrice.Value > 0)
            {
                var selectedCategories = GetSelectedCategories();
                bool isPercentage = radioGroupPriceType.EditValue.ToString() == "yuzde";

                // Walks rows in visible order and skips non-data rows. Only rows the grid
                // currently shows are touched.
                for (int i = 0; i < gridView1.RowCount; i++)
                {
                    var rowHandle = gridView1.GetVisibleRowHandle(i);
                    if (gridView1.IsDataRow(rowHandle))
                    {
                        ProductListModel selectedProduct = (ProductListModel)gridView1.GetRow(rowHandle);
                        
                        // Rows with a null or zero price, or with no selected category, are left
                        // unchanged.
                        if (MatchesSelectedCategories(selectedProduct.GrupName, selectedCategories) && selectedProduct.Price > 0)
                        {
                            if (isPercentage)
                            {
                                // Yüzdelik zam: Mevcut fiyatı al, yüzdesel zam uygula
                                decimal? oldPrice = selectedProduct.Price;
                                // Example: price 250 at 10 percent gives 250*10 = 2500, then
                                // 2500/100 = 25, so the new price is 275.
                                decimal? increase = selectedProduct.Price * spinEditPrice.Value;
                                decimal? result = increase / centure;
                                selectedProduct.Price = oldPrice + result;
                            }
                            else
                            {
                                // Rakamsal zam
                                selectedProduct.Price = (selectedProduct.Price ?? 0M) + spinEditPrice.Value;
                            }

                            // Rounds to whole currency units. Math.Round uses banker's rounding by
                            // default, so 12.5 becomes 12 and 13.5 becomes 14.
                            selectedProduct.Price = Math.Round(selectedProduct.Price.Value, 0);
                        }
                    }
                }

                // Redraws the grid so the changed model values appear.
                gridView1.RefreshData();
            }
            else
            {
                BravatixMessageBox.Show(LanguageManager.T("Validation.EnterValidPriceIncrease"));
            }
        }

        /// <summary>
        /// Mirrors btnIncreasePrice_Click but subtracts, with the same row selection and rounding.
        /// </summary>
        private void btnDecreasePrice_Click(object sender, EventArgs e)
        {
            int centure = 100;

            if (spinEditPrice.Value > 0)
            {
                var selectedCategories = GetSelectedCategories();
                bool isPercentage = radioGroupPriceType.EditValue.ToString() == "yuzde";

                for (int i = 0; i < gridView1.RowCount; i++)
                {
                    var rowHandle = gridView1.GetVisibleRowHandle(i);
                    if (gridView1.IsDataRow(rowHandle))
                    {
                        ProductListModel selectedProduct = (ProductListModel)gridView1.GetRow(rowHandle);
                        
                        if (MatchesSelectedCategories(selectedProduct.GrupName, selectedCategories) && selectedProduct.Price > 0)
                        {
                            if (isPercentage)
                            {
                                // Yüzdelik indirim: Mevcut fiyatı al, yüzdesel indirim uygula
                                decimal? oldPrice = selectedProduct.Price;
                                // Example: price 250 at 10 percent gives a cut of 25, so the new
                                // price is 225.
                                decimal? increase = selectedProduct.Price * spinEditPrice.Value;
                                decimal? result = increase / centure;
                                selectedProduct.Price = oldPrice - result;
                            }
                            else
                            {
                                // Rakamsal indirim
                                selectedProduct.Price = (selectedProduct.Price ?? 0M) - spinEditPrice.Value;
                            }

                            selectedProduct.Price = Math.Round(selectedProduct.Price.Value, 0);
                        }
                    }
                }

                gridView1.RefreshData();
            }
            else
            {
                BravatixMessageBox.Show(LanguageManager.T("Validation.EnterValidPriceDecrease"));
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                if (FirmId == 0)
                {
                    // General mode copies each in-memory price onto the matching tracked product
                    // entity. The final SaveChanges writes them out.
                    var productIds = products.Select(x => x.ID).ToList();
                    var priceMap = products.ToDictionary(x => x.ID, x => x.Price);

                    var dbProducts = context.products
                        .Where(p => productIds.Contains(p.ID))
                        .ToList();

                    foreach (var dbProduct in dbProducts)
                    {
                        if (priceMap.TryGetValue(dbProduct.ID, out decimal? updatedPrice))
                        {
                            dbProduct.Price = updatedPrice;
                        }
                    }
                }
                else
                {
                    // Firm mode rewrites the latest offer if one exists. Otherwise it creates a
                    // new offer.
                    var offer = context.offers
                        .Where(x => x.FirmID == FirmId)
                        .OrderByDescending(x => x.OfferDate)
                        .FirstOrDefault();

                    if (offer != null)
                    {
                        // Stamping the current time keeps this offer the newest, so later loads
                        // still pick it.
                        offer.OfferDate = DateTime.Now;
                        
                        var existingDetails = context.offersDetails
                            .Where(x => x.OfferID == offer.ID)
                            .ToList();
                        
                        // Removes only the details for products currently in the list. Details for
                        // products not shown, such as those hidden by the status filter, are kept.
                        context.offersDetails.RemoveRange(existingDetails.Where(d => products.Any(p => p.ID == d.ProductID)).ToList());
                        // Commits the deletions before the replacement details are added.
                        context.SaveChanges();

                        // Adds one detail per listed product carrying its current price, which may
                        // be null.
                        foreach (var item in products)
                        {
                            var newDetail = new OfferDetail
                            {
                                OfferID = offer.ID.Value,
                                Price = item.Price,
                                ProductID = item.ID
                            };
                            context.offersDetails.Add(newDetail);
                        }
                    }
                    else
                    {
                        var newOffer = new Offer
                        {
                            FirmID = FirmId,
                            OfferDate = DateTime.Now
                        };
                        // The offer is saved right away so the database assigns its ID. The new
                        // details below read newOffer.ID.Value.
                        context.offers.AddOrUpdate(newOffer);
                        context.SaveChanges();

                        foreach (var item in products)
                        {
                            var newDetail = new OfferDetail
                            {
                                OfferID = newOffer.ID.Value,
                                Price = item.Price,
                                ProductID = item.ID
                            };
                            context.offersDetails.Add(newDetail);
                        }
                    }
                }
                
                // Commits the product price updates in general mode, or the new offer details in
                // firm mode.
                context.SaveChanges();
            }

            // No exception is caught here. If saving fails, neither the message nor Close runs.
            BravatixMessageBox.Show(LanguageManager.T("Common.Saved"));
            Close();
        }

        /// <summary>
        /// Resets every listed item to its current list price from the product table. This drops
        /// unsaved edits and, in firm mode, the offer prices shown.
        /// </summary>
        private void btnCurrentPrice_Click(object sender, EventArgs e)
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var productIds = products.Select(x => x.ID).ToList();
                var priceMap = context.products
                    .Where(p => productIds.Contains(p.ID))
                    .ToDictionary(p => p.ID, p => p.Price);

                foreach (var item in products)
                {
                    if (priceMap.TryGetValue(item.ID, out decimal? currentPrice))
                    {
                        item.Price = currentPrice;
                    }
                }
            }

            gridView1.RefreshData();
        }

        private void gridView1_DoubleClick(object sender, EventArgs e)
        {
            if (IsDialogMode)
            {
                // Dialog modunda çift tıklama davranışı
                if (gridView1.FocusedRowHandle >= 0)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
            else
            {
                EditProduct();
            }
        }

        private bool IsInDesignMode()
        {
            // Design-time detection uses the LicenseManager usage mode and also checks whether the
            // host process is Visual Studio (devenv).
            return LicenseManager.UsageMode == LicenseUsageMode.Designtime ||
                   (Process.GetCurrentProcess().ProcessName.Equals("devenv", StringComparison.OrdinalIgnoreCase));
        }

        private void EditProduct()
        {
            var focusedRowHandle = gridView1.FocusedRowHandle;
            if (focusedRowHandle < 0)
            {
                return;
            }

            // Reads the ID cell of the focused row. The (int) unbox below relies on the ID column
            // holding an int.
            object idValue = gridView1.GetRowCellValue(focusedRowHandle, "ID");
            if (idValue == null)
            {
                return;
            }

            int productId = (int)idValue;
            using (var processForm = new ProductProcessForm())
            {
                processForm.ID = productId;
                processForm.StartPosition = FormStartPosition.CenterParent;
                // On OK, only this one row is reloaded instead of the whole list. On cancel, focus
                // returns to the edited product.
                if (processForm.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshProductRow(processForm.ID);
                }
                else
                {
                    FocusProductRow(productId);
                }
            }
        }

        private void menuItemAddProduct_Click(object sender, EventArgs e)
        {
            using (var processForm = new ProductProcessForm())
            {
                processForm.StartPosition = FormStartPosition.CenterParent;
                // processForm.ID above zero means a product was created. RefreshProductRow then
                // inserts it at the top.
                if (processForm.ShowDialog(this) == DialogResult.OK && processForm.ID > 0)
                {
                    RefreshProductRow(processForm.ID);
                }
            }
        }

        private void menuItemEditProduct_Click(object sender, EventArgs e)
        {
            EditProduct();
        }

        /// <summary>
        /// Updates a single row after an add or edit. It fetches a fresh model and either inserts
        /// it at index 0, matching the newest-first order, or copies its values into the existing
        /// instance so the bound object stays the same.
        /// </summary>
        private void RefreshProductRow(int productId)
        {
            if (productId <= 0)
            {
                return;
            }

            var refreshedProduct = FetchProductModel(productId);
            if (refreshedProduct == null)
            {
                return;
            }

            // Covers the case where LoadData never bound a list.
            if (products == null)
            {
                products = new BindingList<ProductListModel>();
                gridControlList.DataSource = products;
            }

            var existing = products.FirstOrDefault(x => x.ID == productId);
            if (existing == null)
            {
                // The inserted row is not checked against the status filter, so it shows until the
                // next reload even if its status is not selected.
                products.Insert(0, refreshedProduct);
                FocusProductRow(productId);
            }
            else
            {
                CopyProductValues(existing, refreshedProduct);
                var rowHandle = FocusProductRow(productId);
                if (rowHandle >= 0)
                {
                    gridView1.RefreshRow(rowHandle);
                }
            }
        }

        /// <summary>
        /// Focuses, selects only, and scrolls to the row for productId. It returns the row handle,
        /// and callers treat a negative value as not found.
        /// </summary>
        private int FocusProductRow(int productId)
        {
            if (productId <= 0)
            {
                return GridControl.InvalidRowHandle;
            }

            int handle = GetRowHandleByProductId(productId);
            if (handle >= 0)
            {
                gridView1.FocusedRowHandle = handle;
                gridView1.ClearSelection();
                gridView1.SelectRow(handle);
                gridView1.MakeRowVisible(handle);
            }

            return handle;
        }

        private int GetRowHandleByProductId(int productId)
        {
            return gridView1.LocateByValue("ID", productId);
        }

        /// <summary>
        /// Builds one map for the whole active company and fills GrupName for the given items.
        /// Products without categories keep their existing GrupName.
        /// </summary>
        private void FillCategoryNames(SuiteDbContext context, List<ProductListModel> items)
        {
            if (items == null || items.Count == 0)
            {
                return;
            }

            int? companyId = MainForm.ActiveCompanyId;

            var categoryMap = context.productCategories
                .Join(
                    context.categories,
                    pc => pc.CategoryId,
                    c => c.ID,
                    (pc, c) => new { pc, c })
                .Where(x => x.pc.CompanyId == companyId)
                .Select(x => new { x.pc.ProductId, CategoryName = x.c.Name })
                .ToList()
                .GroupBy(x => x.ProductId)
                .ToDictionary(
                    g => g.Key,
                    g => string.Join(", ", g.Select(x => x.CategoryName)));

            foreach (var item in items)
            {
                string groupName;
                if (categoryMap.TryGetValue(item.ID, out groupName))
                {
                    item.GrupName = groupName;
                }
            }
        }

        /// <summary>
        /// Loads one product as a list model, using the same price rule as LoadData. It returns
        /// null when no product has that ID.
        /// </summary>
        private ProductListModel FetchProductModel(int productId)
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var entity = context.products.FirstOrDefault(p => p.ID == productId);
                // Unlike FillCategoryNames, this join has no company filter.
                var groupName = context.productCategories
                    .Join(
                        context.categories,
                        pc => pc.CategoryId,
                        c => c.ID,
                        (pc, c) => new { pc, c })
                    .Where(x => x.pc.ProductId == productId)
                    .Select(x => x.c.Name)
                    .ToList();
                // A product without categories gets an empty GrupName, which
                // MatchesSelectedCategories treats as no match.
                var selected = entity == null ? null : new { Product = entity, GroupName = string.Join(", ", groupName) };
                if (selected == null)
                {
                    return null;
                }

                decimal? price;
                if (FirmId == 0)
                {
                    price = selected.Product.Price;
                }
                else
                {
                    var offer = context.offers
                        .Where(x => x.FirmID == FirmId)
                        .OrderByDescending(x => x.OfferDate)
                        .FirstOrDefault();

                    if (offer != null)
                    {
                        var offerDetail = context.offersDetails
                            .Where(x => x.OfferID == offer.ID && x.ProductID == productId)
                            .FirstOrDefault();

                        // Uses the product's price from the latest offer, falling back to the list
                        // price when no detail exists or its price is null.
                        price = offerDetail?.Price ?? selected.Product.Price;
                    }
                    else
                    {
                        price = selected.Product.Price;
                    }
                }

                return new ProductListModel
                {
                    ID = selected.Product.ID,
                    Name = selected.Product.Name,
                    GrupName = selected.GroupName,
                    Price = price,
                    Status = selected.Product.Status
                };
            }
        }

        /// <summary>
        /// Copies every field except ID, so the instance already bound to the grid shows the new
        /// values.
        /// </summary>
        private static void CopyProductValues(ProductListModel target, ProductListModel source)
        {
            target.Name = source.Name;
            target.GrupName = source.GrupName;
            target.Price = source.Price;
            target.Status = source.Status;
        }

        /// <summary>
        /// A right-click inside a row focuses that row first, so Edit in the context menu acts on
        /// the clicked product.
        /// </summary>
        private void gridView1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                var hitInfo = gridView1.CalcHitInfo(e.Location);
                if (hitInfo.InRow)
                {
                    gridView1.FocusedRowHandle = hitInfo.RowHandle;
                    contextMenuProducts.Show(Control.MousePosition);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and wires their handlers. It sets the radio values "rakam" and
        /// "yuzde", an integer-masked spin editor that steps by 5, and the maximized, borderless
        /// defaults that dialog mode overrides.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProductListForm));
            this.gridControlList = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.colId = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colGroup = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colPrice = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            this.panel1 = new System.Windows.Forms.Panel();
            this.checkedComboBoxStatus = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.labelStatus = new DevExpress.XtraEditors.LabelControl();
            this.checkedComboBoxCategories = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.labelCategories = new DevExpress.XtraEditors.LabelControl();
            this.radioGroupPriceType = new DevExpress.XtraEditors.RadioGroup();
            this.btnCurrentPrice = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.btnDecreasePrice = new DevExpress.XtraEditors.SimpleButton();
            this.spinEditPrice = new DevExpress.XtraEditors.SpinEdit();
            this.btnIncreasePrice = new DevExpress.XtraEditors.SimpleButton();
            this.btnSave = new DevExpress.XtraEditors.SimpleButton();
            this.contextMenuProducts = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItemAddProduct = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemEditProduct = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkedComboBoxStatus.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkedComboBoxCategories.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupPriceType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditPrice.Properties)).BeginInit();
            this.contextMenuProducts.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridControlList
            // 
            this.gridControlList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlList.Location = new System.Drawing.Point(0, 110);
            this.gridControlList.MainView = this.gridView1;
            this.gridControlList.Name = "gridControlList";
            this.gridControlList.Size = new System.Drawing.Size(1242, 570);
            this.gridControlList.TabIndex = 2;
            this.gridControlList.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colId,
            this.colName,
            this.colGroup,
            this.colPrice,
            this.colStatus});
            this.gridView1.GridControl = this.gridControlList;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsView.ColumnAutoWidth = false;
            this.gridView1.OptionsView.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.ShowAlways;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            this.gridView1.OptionsView.ShowIndicator = false;
            this.gridView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridView1_MouseUp);
            this.gridView1.DoubleClick += new System.EventHandler(this.gridView1_DoubleClick);
            // 
            // colId
            // 
            this.colId.Caption = "ID";
            this.colId.FieldName = "ID";
            this.colId.MinWidth = 60;
            this.colId.Name = "colId";
            this.colId.OptionsColumn.AllowEdit = false;
            this.colId.Visible = true;
            this.colId.VisibleIndex = 0;
            this.colId.Width = 70;
            // 
            // colName
            // 
            this.colName.Caption = "Ürün Adı";
            this.colName.FieldName = "Name";
            this.colName.MinWidth = 150;
            this.colName.Name = "colName";
            this.colName.OptionsColumn.AllowEdit = false;
            this.colName.Visible = true;
            this.colName.VisibleIndex = 1;
            this.colName.Width = 250;
            // 
            // colGroup
            // 
            this.colGroup.Caption = "Grup";
            this.colGroup.FieldName = "GrupName";
            this.colGroup.MinWidth = 120;
            this.colGroup.Name = "colGroup";
            this.colGroup.OptionsColumn.AllowEdit = false;
            this.colGroup.Visible = true;
            this.colGroup.VisibleIndex = 2;
            this.colGroup.Width = 160;
            // 
            // colPrice
            // 
            this.colPrice.Caption = "Fiyat";
            this.colPrice.DisplayFormat.FormatString = "c2";
            this.colPrice.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.colPrice.FieldName = "Price";
            this.colPrice.MinWidth = 100;
            this.colPrice.Name = "colPrice";
            this.colPrice.Visible = true;
            this.colPrice.VisibleIndex = 3;
            this.colPrice.Width = 120;
            // 
            // colStatus
            // 
            this.colStatus.Caption = "Durum";
            this.colStatus.FieldName = "Status";
            this.colStatus.MinWidth = 80;
            this.colStatus.Name = "colStatus";
            this.colStatus.OptionsColumn.AllowEdit = false;
            this.colStatus.Visible = true;
            this.colStatus.VisibleIndex = 4;
            this.colStatus.Width = 80;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.checkedComboBoxStatus);
            this.panel1.Controls.Add(this.labelStatus);
            this.panel1.Controls.Add(this.checkedComboBoxCategories);
            this.panel1.Controls.Add(this.labelCategories);
            this.panel1.Controls.Add(this.radioGroupPriceType);
            this.panel1.Controls.Add(this.btnCurrentPrice);
            this.panel1.Controls.Add(this.labelControl1);
            this.panel1.Controls.Add(this.btnDecreasePrice);
            this.panel1.Controls.Add(this.spinEditPrice);
            this.panel1.Controls.Add(this.btnIncreasePrice);
            this.panel1.Controls.Add(this.btnSave);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1242, 110);
            this.panel1.TabIndex = 3;
            // 
            // checkedComboBoxStatus
            // 
            this.checkedComboBoxStatus.Location = new System.Drawing.Point(1015, 76);
            this.checkedComboBoxStatus.Name = "checkedComboBoxStatus";
            this.checkedComboBoxStatus.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.checkedComboBoxStatus.Size = new System.Drawing.Size(209, 20);
            this.checkedComboBoxStatus.TabIndex = 14;
            // 
            // labelStatus
            // 
            this.labelStatus.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.labelStatus.Appearance.Options.UseFont = true;
            this.labelStatus.Location = new System.Drawing.Point(905, 79);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(88, 14);
            this.labelStatus.TabIndex = 13;
            this.labelStatus.Text = "Durum Filtresi:";
            // 
            // checkedComboBoxCategories
            // 
            this.checkedComboBoxCategories.Location = new System.Drawing.Point(484, 76);
            this.checkedComboBoxCategories.Name = "checkedComboBoxCategories";
            this.checkedComboBoxCategories.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.checkedComboBoxCategories.Size = new System.Drawing.Size(401, 20);
            this.checkedComboBoxCategories.TabIndex = 12;
            // 
            // labelCategories
            // 
            this.labelCategories.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.labelCategories.Appearance.Options.UseFont = true;
            this.labelCategories.Location = new System.Drawing.Point(319, 79);
            this.labelCategories.Name = "labelCategories";
            this.labelCategories.Size = new System.Drawing.Size(141, 14);
            this.labelCategories.TabIndex = 11;
            this.labelCategories.Text = "Kategoriler (Çoklu Seçim):";
            // 
            // radioGroupPriceType
            // 
            this.radioGroupPriceType.EditValue = "rakam";
            this.radioGroupPriceType.Location = new System.Drawing.Point(319, 16);
            this.radioGroupPriceType.Name = "radioGroupPriceType";
            this.radioGroupPriceType.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioGroupPriceType.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroupPriceType.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.radioGroupPriceType.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem("rakam", "Rakamsal (TL)"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("yuzde", "Yüzdesel (%)")});
            this.radioGroupPriceType.Size = new System.Drawing.Size(215, 50);
            this.radioGroupPriceType.TabIndex = 10;
            // 
            // btnCurrentPrice
            // 
            this.btnCurrentPrice.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnCurrentPrice.ImageOptions.Image")));
            this.btnCurrentPrice.Location = new System.Drawing.Point(891, 18);
            this.btnCurrentPrice.Name = "btnCurrentPrice";
            this.btnCurrentPrice.Size = new System.Drawing.Size(201, 38);
            this.btnCurrentPrice.TabIndex = 9;
            this.btnCurrentPrice.Text = "Liste Fiyatından Fiyatları Al";
            this.btnCurrentPrice.Click += new System.EventHandler(this.btnCurrentPrice_Click);
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 15.75F);
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.Location = new System.Drawing.Point(12, 22);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(167, 25);
            this.labelControl1.TabIndex = 8;
            this.labelControl1.Text = "Genel Fiyat Listesi";
            // 
            // btnDecreasePrice
            // 
            this.btnDecreasePrice.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnDecreasePrice.ImageOptions.Image")));
            this.btnDecreasePrice.Location = new System.Drawing.Point(771, 18);
            this.btnDecreasePrice.Name = "btnDecreasePrice";
            this.btnDecreasePrice.Size = new System.Drawing.Size(114, 38);
            this.btnDecreasePrice.TabIndex = 7;
            this.btnDecreasePrice.Text = "Fiyatları Azalt";
            this.btnDecreasePrice.Click += new System.EventHandler(this.btnDecreasePrice_Click);
            // 
            // spinEditPrice
            // 
            this.spinEditPrice.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.spinEditPrice.Location = new System.Drawing.Point(540, 21);
            this.spinEditPrice.Name = "spinEditPrice";
            this.spinEditPrice.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 15.75F);
            this.spinEditPrice.Properties.Appearance.Options.UseFont = true;
            this.spinEditPrice.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.spinEditPrice.Properties.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.spinEditPrice.Properties.IsFloatValue = false;
            this.spinEditPrice.Properties.MaskSettings.Set("mask", "N00");
            this.spinEditPrice.Size = new System.Drawing.Size(92, 32);
            this.spinEditPrice.TabIndex = 6;
            // 
            // btnIncreasePrice
            // 
            this.btnIncreasePrice.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnIncreasePrice.ImageOptions.Image")));
            this.btnIncreasePrice.Location = new System.Drawing.Point(651, 18);
            this.btnIncreasePrice.Name = "btnIncreasePrice";
            this.btnIncreasePrice.Size = new System.Drawing.Size(114, 38);
            this.btnIncreasePrice.TabIndex = 4;
            this.btnIncreasePrice.Text = "Fiyatları Arttır";
            this.btnIncreasePrice.Click += new System.EventHandler(this.btnIncreasePrice_Click);
            // 
            // btnSave
            // 
            this.btnSave.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.ImageOptions.Image")));
            this.btnSave.Location = new System.Drawing.Point(1098, 18);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(126, 38);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "Kaydet";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // contextMenuProducts
            // 
            this.contextMenuProducts.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemAddProduct,
            this.menuItemEditProduct});
            this.contextMenuProducts.Name = "contextMenuProducts";
            this.contextMenuProducts.Size = new System.Drawing.Size(153, 48);
            // 
            // menuItemAddProduct
            // 
            this.menuItemAddProduct.Name = "menuItemAddProduct";
            this.menuItemAddProduct.Size = new System.Drawing.Size(152, 22);
            this.menuItemAddProduct.Text = "Ürün Ekle";
            this.menuItemAddProduct.Click += new System.EventHandler(this.menuItemAddProduct_Click);
            // 
            // menuItemEditProduct
            // 
            this.menuItemEditProduct.Name = "menuItemEditProduct";
            this.menuItemEditProduct.Size = new System.Drawing.Size(152, 22);
            this.menuItemEditProduct.Text = "Ürünü Düzenle";
            this.menuItemEditProduct.Click += new System.EventHandler(this.menuItemEditProduct_Click);
            // 
            // ProductListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1242, 680);
            this.Controls.Add(this.gridControlList);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = Resources.AppIcon;
            this.Name = "ProductListForm";
            this.Text = "Ürün Listesi";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.ProductListForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gridControlList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkedComboBoxStatus.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkedComboBoxCategories.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupPriceType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditPrice.Properties)).EndInit();
            this.contextMenuProducts.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl gridControlList;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraEditors.SimpleButton btnIncreasePrice;
        private DevExpress.XtraEditors.SimpleButton btnSave;
        private DevExpress.XtraEditors.SimpleButton btnDecreasePrice;
        /// <summary>
        /// Holds the whole-number amount. The price buttons read it as currency or as a percentage,
        /// depending on radioGroupPriceType.
        /// </summary>
        private DevExpress.XtraEditors.SpinEdit spinEditPrice;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.SimpleButton btnCurrentPrice;
        private System.Windows.Forms.ContextMenuStrip contextMenuProducts;
        private System.Windows.Forms.ToolStripMenuItem menuItemAddProduct;
        private System.Windows.Forms.ToolStripMenuItem menuItemEditProduct;
        private DevExpress.XtraGrid.Columns.GridColumn colId;
        private DevExpress.XtraGrid.Columns.GridColumn colName;
        private DevExpress.XtraGrid.Columns.GridColumn colGroup;
        private DevExpress.XtraGrid.Columns.GridColumn colPrice;
        private DevExpress.XtraGrid.Columns.GridColumn colStatus;
        private DevExpress.XtraEditors.RadioGroup radioGroupPriceType;
        private DevExpress.XtraEditors.LabelControl labelCategories;
        /// <summary>
        /// Its checked names limit only the price buttons. They never filter the grid.
        /// </summary>
        private DevExpress.XtraEditors.CheckedComboBoxEdit checkedComboBoxCategories;
        private DevExpress.XtraEditors.CheckedComboBoxEdit checkedComboBoxStatus;
        private DevExpress.XtraEditors.LabelControl labelStatus;
    }
}

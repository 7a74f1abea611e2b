/*
 * Lets the user set which units a product uses and the conversion rates between them. On Load the
 * active units are loaded into three lookup editors, then the product's active unit rows and
 * conversions are copied into two BindingLists bound to the grids. Each conversion is stored as a
 * forward row and a reverse row, but only one of each pair is shown. Save deletes every stored row
 * for the product and rewrites them from the two lists in one SaveChanges call. ProductId must be
 * set before the form loads, because every query and the save filter on it.
 */
using DevExpress.XtraEditors;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Localization;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class ProductUnitManagementForm : XtraForm
    {
        /// <summary>
        /// Grid edits, including rows added from the bottom new-item row, land in this list, and
        /// btnSave_Click treats it as the complete set to store; the ID each row holds is not
        /// copied into the saved entities.
        /// </summary>
        private BindingList<ProductUnitViewModel> productUnits;
        /// <summary>
        /// Holds one row per conversion pair; the reverse direction is rebuilt on save rather than
        /// edited.
        /// </summary>
        private BindingList<ProductUnitConversionViewModel> productConversions;

        /// <summary>
        /// If this is left at 0, the form reads and writes rows whose ProductId is 0.
        /// </summary>
        public int ProductId { get; set; }

        public ProductUnitManagementForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// All three unit columns get the same caption here, which replaces the "1" and "="
        /// captions the designer gives the conversion columns.
        /// </summary>
        private void ApplyLocalization()
        {
            Text                                          = LanguageManager.T("Form.Product.UnitMgmtTitle");
            groupControlUnits.Text                        = LanguageManager.T("Form.Product.GroupUnits");
            groupControlConversions.Text                  = LanguageManager.T("Form.Product.UnitMgmtGroupConversions");
            colUnitId.Caption                             = LanguageManager.T("Form.Product.ColUnit");
            colIsBaseUnit.Caption                         = LanguageManager.T("Form.Product.ColBaseUnit");
            colFromUnitId.Caption                         = LanguageManager.T("Form.Product.ColUnit");
            colToUnitId.Caption                           = LanguageManager.T("Form.Product.ColUnit");
            colConversionRate.Caption                     = LanguageManager.T("Form.Product.ColConversionQuantity");
            colDescription.Caption                        = LanguageManager.T("Common.Description");
            btnSave.Text                                  = LanguageManager.T("Common.Save");
            btnCancel.Text                                = LanguageManager.T("Common.Cancel");
        }

        /// <summary>
        /// Units are loaded first so the lookup editors have their lists before the grids are bound
        /// to rows that hold unit IDs.
        /// </summary>
        private void ProductUnitManagementForm_Load(object sender, EventArgs e)
        {
            ApplyLocalization();
            LoadUnits();
            LoadProductUnits();
            LoadProductConversions();
        }

        private void LoadUnits()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The same list instance backs all three editors, and it holds only active units;
                // a stored row that points at an inactive unit has no matching entry.
                var units = context.units.Where(u => u.IsActive).OrderBy(u => u.Name).ToList();

                // Birim listesi
                repositoryItemLookUpEditUnit.DataSource = units;
                repositoryItemLookUpEditUnit.DisplayMember = "Name";
                repositoryItemLookUpEditUnit.ValueMember = "ID";

                // Dönüşüm tablosu için birim listeleri
                repositoryItemLookUpEditFromUnit.DataSource = units;
                repositoryItemLookUpEditFromUnit.DisplayMember = "Name";
                repositoryItemLookUpEditFromUnit.ValueMember = "ID";

                repositoryItemLookUpEditToUnit.DataSource = units;
                repositoryItemLookUpEditToUnit.DisplayMember = "Name";
                repositoryItemLookUpEditToUnit.ValueMember = "ID";
            }
        }

        private void LoadProductUnits()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Inactive rows are skipped here, yet the save still deletes them, because its
                // delete does not filter on IsActive.
                var units = context.productUnits
                    .Where(pu => pu.ProductId == ProductId && pu.IsActive)
                    .ToList();

                // The Select runs in memory after ToList, so each UnitName lookup is a separate
                // query on the still-open context; the grid binds only UnitId and IsBaseUnit.
                productUnits = new BindingList<ProductUnitViewModel>(
                    units.Select(pu => new ProductUnitViewModel
                    {
                        ID = pu.ID,
                        UnitId = pu.UnitId,
                        UnitName = context.units.FirstOrDefault(u => u.ID == pu.UnitId)?.Name,
                        IsBaseUnit = pu.IsBaseUnit
                    }).ToList()
                );

                gridControlUnits.DataSource = productUnits;
            }
        }

        private void LoadProductConversions()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var conversions = context.productUnitConversions
                    .Where(pc => pc.ProductId == ProductId && pc.IsActive)
                    .ToList();

                // Drops a row when an opposite-direction row with a lower ID exists. Example: ID 5
                // Koli→Paket 20 and ID 6 Paket→Koli 0.05 gives ID 6 dropped and ID 5 kept. A row
                // with no reverse row is always kept.
                productConversions = new BindingList<ProductUnitConversionViewModel>(
                    conversions.Where(c => !conversions.Any(o => o.FromUnitId == c.ToUnitId && o.ToUnitId == c.FromUnitId && o.ID < c.ID))
                    .Select(pc => new ProductUnitConversionViewModel
                    {
                        ID = pc.ID,
                        FromUnitId = pc.FromUnitId,
                        FromUnitName = context.units.FirstOrDefault(u => u.ID == pc.FromUnitId)?.Name,
                        ToUnitId = pc.ToUnitId,
                        ToUnitName = context.units.FirstOrDefault(u => u.ID == pc.ToUnitId)?.Name,
                        ConversionRate = pc.ConversionRate,
                        Description = pc.Description
                    }).ToList()
                );

                gridControlConversions.DataSource = productConversions;
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Mevcut ürün birimlerini sil
                    var existingUnits = context.productUnits.Where(pu => pu.ProductId == ProductId).ToList();
                    context.productUnits.RemoveRange(existingUnits);

                    // Yeni ürün birimlerini ekle
                    foreach (var unit in productUnits)
                    {
                        context.productUnits.Add(new ProductUnit
                        {
                            ProductId = ProductId,
                            UnitId = unit.UnitId,
                            IsBaseUnit = unit.IsBaseUnit,
                            IsActive = true,
                            CreatedDate = DateTime.Now
                        });
                    }

                    // Mevcut birim dönüşümlerini sil
                    var existingConversions = context.productUnitConversions.Where(pc => pc.ProductId == ProductId).ToList();
                    context.productUnitConversions.RemoveRange(existingConversions);

                    // Yeni birim dönüşümlerini ekle (ÇİFT YÖNLÜ)
                    foreach (var conversion in productConversions)
                    {
                        // İleri dönüşüm: 1 Koli = 20 Paket
                        context.productUnitConversions.Add(new ProductUnitConversion
                        {
                            ProductId = ProductId,
                            FromUnitId = conversion.FromUnitId,
                            ToUnitId = conversion.ToUnitId,
                            ConversionRate = conversion.ConversionRate,
                            Description = conversion.Description,
                            IsActive = true,
                            CreatedDate = DateTime.Now
                        });

                        // Ters dönüşüm: 1 Paket = 1/20 Koli = 0.05 Koli
                        context.productUnitConversions.Add(new ProductUnitConversion
                        {
                            ProductId = ProductId,
                            FromUnitId = conversion.ToUnitId,
                            ToUnitId = conversion.FromUnitId,
                            ConversionRate = 1 / conversion.ConversionRate,
                            Description = conversion.Description + " (Ters)",
                            IsActive = true,
                            CreatedDate = DateTime.Now
                        });
                    }

                    // Every delete and insert above is sent in this single call; an exception
                    // before it leaves the database untouched.
                    context.SaveChanges();
                }

                // DialogResult OK tells the caller that the rows were rewritten.
                BravatixMessageBox.Show(LanguageManager.T("Form.Product.UnitsSaved"), LanguageManager.T("MsgTitle.Success"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // The form stays open with the grid edits intact, so the user can correct them and
                // save again.
                BravatixMessageBox.Show(LanguageManager.T("MsgTitle.Error") + ": " + ex.Message,
                    LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Only btnSave_Click writes to the database, so closing here discards every grid edit.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}

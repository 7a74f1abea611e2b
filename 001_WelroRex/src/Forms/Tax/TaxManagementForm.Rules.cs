/*
 * Fills the tax rules tab. It loads the active company's tax rules and resolves zone, class and
 * customer category ids to names through dictionaries built first. It then binds the view models
 * to the rules grid and sets column captions, visibility and editability. Any failure is reported
 * in an error message box instead of being thrown.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Data;

namespace WelroRex.Forms.Tax
{
    public partial class TaxManagementForm
    {
        #region Tab 3: Tax Rules

        /// <summary>
        /// Each call rebinds a new list and reapplies the column settings.
        /// </summary>
        private void LoadRules()
        {
            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var zones = db.taxZones.Where(z => z.CompanyId == CompanyId).ToDictionary(z => z.ID, z => z.Name);
                    var classes = db.taxClasses.Where(c => c.CompanyId == CompanyId).ToDictionary(c => c.ID, c => c.Name);
                    // Unlike zones and classes, customer tax categories are read without a company
                    // filter.
                    var categories = db.customerTaxCategories.ToDictionary(c => c.ID, c => c.Name);

                    // Sorting by ids runs in the query, and ToList moves to memory so the
                    // dictionary lookups can run. An id with no matching entry yields a null name
                    // rather than an error.
                    var rules = db.taxRules
                        .Where(r => r.CompanyId == CompanyId)
                        .OrderBy(r => r.TaxZoneId).ThenBy(r => r.TaxClassId).ThenBy(r => r.CustomerTaxCategoryId)
                        .ToList()
                        .Select(r => new TaxRuleViewModel
                        {
                            ID = r.ID,
                            ZoneName = zones.TryGetValue(r.TaxZoneId, out var zone) ? zone : null,
                            ClassName = classes.TryGetValue(r.TaxClassId, out var cls) ? cls : null,
                            CategoryName = categories.TryGetValue(r.CustomerTaxCategoryId, out var category) ? category : null,
                            Rate = r.Rate,
                            IsReverseCharge = r.IsReverseCharge,
                            InvoiceText = r.InvoiceText,
                            IsActive = r.IsActive,
                            TaxZoneId = r.TaxZoneId,
                            TaxClassId = r.TaxClassId,
                            CustomerTaxCategoryId = r.CustomerTaxCategoryId
                        })
                        .ToList();
                    gridRules.DataSource = rules;

                    // Column lookups by name depend on the grid having generated columns from the
                    // bound view model properties. The id columns stay on each row but are hidden.
                    gridViewRules.Columns["ID"].Visible = false;
                    gridViewRules.Columns["TaxZoneId"].Visible = false;
                    gridViewRules.Columns["TaxClassId"].Visible = false;
                    gridViewRules.Columns["CustomerTaxCategoryId"].Visible = false;
                    gridViewRules.Columns["ZoneName"].Caption = "Bölge";
                    // Names come from the id lookups, so their columns are locked against editing.
                    gridViewRules.Columns["ZoneName"].OptionsColumn.AllowEdit = false;
                    gridViewRules.Columns["ClassName"].Caption = "Sınıf";
                    gridViewRules.Columns["ClassName"].OptionsColumn.AllowEdit = false;
                    gridViewRules.Columns["CategoryName"].Caption = "Müşteri Tipi";
                    gridViewRules.Columns["CategoryName"].OptionsColumn.AllowEdit = false;
                    gridViewRules.Columns["Rate"].Caption = "Oran (%)";
                    gridViewRules.Columns["IsReverseCharge"].Caption = "Ters Yükleme";
                    gridViewRules.Columns["InvoiceText"].Caption = "Fatura Metni";
                    gridViewRules.Columns["IsActive"].Caption = "Aktif";
                    gridViewRules.BestFitColumns();
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the grid keeps whatever it showed before the
                // failure.
                XtraMessageBox.Show("Kural yükleme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion
    }
}

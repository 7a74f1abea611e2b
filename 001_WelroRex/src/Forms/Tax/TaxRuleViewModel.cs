/*
 * A flat row for a tax-rule grid that carries the zone, class and category display names next to
 * their numeric IDs. A row can be shown by name and still be mapped back to its records by ID.
 */
namespace WelroRex.Forms.Tax
{
    /// <summary>
    /// Vergi kuralı için grid görünüm modeli
    /// </summary>
    internal class TaxRuleViewModel
    {
        public int ID { get; set; }

        public string? ZoneName { get; set; }
        
        public string? ClassName { get; set; }
        
        public string? CategoryName { get; set; }
        
        public decimal Rate { get; set; }
        
        public bool IsReverseCharge { get; set; }
        
        public string? InvoiceText { get; set; }
        
        public bool IsActive { get; set; }
        
        public int TaxZoneId { get; set; }
        public int TaxClassId { get; set; }
        public int CustomerTaxCategoryId { get; set; }
    }
}

/*
 * Result of a tax determination: rate, invoice text, reverse-charge flag, optional rule and class
 * IDs, customer category code and FallbackToDefault flag.
 */
namespace WelroRex.Core.Models
{
    public class TaxDeterminationResult
    {
        public decimal Rate { get; set; }
        public string InvoiceText { get; set; }
        public bool IsReverseCharge { get; set; }
        public int? TaxRuleId { get; set; }
        public int? TaxClassId { get; set; }
        public string CustomerTaxCategoryCode { get; set; }
        public bool FallbackToDefault { get; set; }
    }
}

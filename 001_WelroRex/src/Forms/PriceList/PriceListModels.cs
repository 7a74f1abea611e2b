/*
 * Plain data holders for price list editing: a line that prices a product or a service, an
 * assignment to a firm or a firm group, and a code and name pair for showing a product.
 */
namespace WelroRex.Forms.PriceList
{
    public class PriceListLineModel
    {
        public int ID { get; set; }
        public int? ProductId { get; set; }
        public int? ServiceId { get; set; }
        /// <summary>
        /// A line is created with ItemType 1 unless it is set otherwise.
        /// </summary>
        public int ItemType { get; set; } = 1;
        public decimal UnitPrice { get; set; }
        public decimal DiscountRate { get; set; }
    }

    public class PriceListAssignmentModel
    {
        public int ID { get; set; }
        [System.ComponentModel.DisplayName("Firma")] public int? FirmId { get; set; }
        [System.ComponentModel.DisplayName("Firma Grubu")] public string FirmGroup { get; set; }
    }

    internal class ProductDisplayInfo { public string Code { get; set; } public string Name { get; set; } }
}

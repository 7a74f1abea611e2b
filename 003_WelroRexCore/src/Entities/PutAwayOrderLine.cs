/*
 * One line of a put-away order: a product or variant quantity, the amount placed so far, and the
 * suggested and actual locations, each navigable as a WarehouseLocation.
 */
using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    public class PutAwayOrderLine
    {
        public int ID { get; set; }
        public int PutAwayOrderId { get; set; }
        public int LineNo { get; set; }
        public int ProductId { get; set; }
        public int? VariantId { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>
        /// Kept apart from Quantity so a line can be partly placed; for example Quantity 10 with
        /// PlacedQty 4 leaves 6 open.
        /// </summary>
        public decimal PlacedQty { get; set; }
        public int? SuggestedLocationId { get; set; }
        public int? ActualLocationId { get; set; }
        public string Description { get; set; }

        // Navigation Properties
        public virtual PutAwayOrder PutAwayOrder { get; set; }
        public virtual Product Product { get; set; }
        public virtual WarehouseLocation SuggestedLocation { get; set; }
        public virtual WarehouseLocation ActualLocation { get; set; }
    }
}

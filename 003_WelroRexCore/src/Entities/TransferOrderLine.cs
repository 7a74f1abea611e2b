/*
 * One line of a TransferOrder, joined through TransferOrderId, giving product, optional variant
 * and quantity. SourceLocationId and TargetLocationId are both optional and back the matching
 * WarehouseLocation navigations, so a line need not name a location.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    public class TransferOrderLine
    {
        public int ID { get; set; }
        public int TransferOrderId { get; set; }
        public int LineNo { get; set; }
        public int ProductId { get; set; }
        public decimal Quantity { get; set; }
        public string Description { get; set; }
        public int? VariantId { get; set; }
        public int? SourceLocationId { get; set; }
        public int? TargetLocationId { get; set; }

        public virtual TransferOrder TransferOrder { get; set; }
        public virtual Product Product { get; set; }
        public virtual WarehouseLocation SourceLocation { get; set; }
        public virtual WarehouseLocation TargetLocation { get; set; }
    }
}

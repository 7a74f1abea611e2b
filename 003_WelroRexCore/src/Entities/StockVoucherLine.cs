/*
 * One line of a StockVoucher, joined through VoucherId, carrying product, quantity, unit price and
 * optional variant. The two location IDs are both optional, so a line may name a source location,
 * a target location, both or neither.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    public class StockVoucherLine
    {
        public int ID { get; set; }
        public int VoucherId { get; set; }
        public int LineNo { get; set; }
        public int ProductId { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public string Description { get; set; }
        public int? VariantId { get; set; }
        public int? WarehouseLocationId { get; set; }
        public int? TargetWarehouseLocationId { get; set; }

        public virtual StockVoucher Voucher { get; set; }
        public virtual Product Product { get; set; }
        public virtual WarehouseLocation WarehouseLocation { get; set; }
        public virtual WarehouseLocation TargetWarehouseLocation { get; set; }
    }
}

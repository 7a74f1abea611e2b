/*
 * Holds the quantity of one product, and optionally one variant, at one warehouse location, with
 * the warehouse ID stored beside the location ID and the date of the last movement.
 */
using System;

namespace WelroRex.Core.Entities
{
    public class WarehouseLocationStock
    {
        public int ID { get; set; }
        public int ProductId { get; set; }
        public int? VariantId { get; set; }
        public int WarehouseId { get; set; }
        public int WarehouseLocationId { get; set; }
        public decimal Quantity { get; set; }
        public int CompanyId { get; set; }
        public DateTime LastMovementDate { get; set; }

        public virtual Product Product { get; set; }
        public virtual Warehouse Warehouse { get; set; }
        public virtual WarehouseLocation WarehouseLocation { get; set; }
    }
}

/*
 * Records one serial number of a product, optionally tied to a lot and a warehouse, with a
 * SerialNumberStatus, active flag, owning company and audit fields; the virtual navigations load
 * the related Product and ProductLot.
 */
using System;

namespace WelroRex.Core.Entities
{
    public class ProductSerialNumber
    {
        public int ID { get; set; }
        public int ProductId { get; set; }
        public string SerialNumber { get; set; }
        public int? LotId { get; set; } // Lot FK (nullable)
        public int? WarehouseId { get; set; } // Depo FK (nullable)
        public SerialNumberStatus Status { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public int CompanyId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }

        // Navigation properties
        public virtual Product Product { get; set; }
        public virtual ProductLot Lot { get; set; }
    }
}

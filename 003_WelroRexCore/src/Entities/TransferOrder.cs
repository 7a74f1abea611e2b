/*
 * A request to move stock from a source warehouse to a target warehouse, with status, requester,
 * approval and completion details, audit fields and its lines.
 */
using System;
using System.Collections.Generic;

namespace WelroRex.Core.Entities
{
    public class TransferOrder
    {
        public int ID { get; set; }
        public string OrderNo { get; set; }
        public DateTime OrderDate { get; set; }
        public TransferOrderStatus Status { get; set; }
        public string Description { get; set; }
        public int SourceWarehouseId { get; set; }
        public int TargetWarehouseId { get; set; }
        public string RequestedBy { get; set; }
        public string ApprovedBy { get; set; }
        /// <summary>
        /// Nullable, like CompletedDate, so an order can exist before either step is recorded.
        /// </summary>
        public DateTime? ApprovedDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        /// <summary>
        /// Optional link to a StockVoucher, mirrored by the StockVoucher navigation below; null
        /// while no voucher is attached.
        /// </summary>
        public int? StockVoucherId { get; set; }
        public int CompanyId { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string UpdatedBy { get; set; }

        public virtual Company Company { get; set; }
        public virtual Warehouse SourceWarehouse { get; set; }
        public virtual Warehouse TargetWarehouse { get; set; }
        public virtual StockVoucher StockVoucher { get; set; }
        public virtual ICollection<TransferOrderLine> Lines { get; set; }
    }
}

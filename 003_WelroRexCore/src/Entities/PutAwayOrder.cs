/*
 * Header of a put-away order for the warehouse given by WarehouseId, optionally linked to a source
 * invoice or waybill, tracked by PutAwayOrderStatus with completion user and date, company and
 * audit fields. Its PutAwayOrderLine entries are reached through Lines.
 */
using System;
using System.Collections.Generic;

namespace WelroRex.Core.Entities
{
    public class PutAwayOrder
    {
        public int ID { get; set; }
        public string OrderNo { get; set; }
        public DateTime OrderDate { get; set; }
        public PutAwayOrderStatus Status { get; set; }
        public string Description { get; set; }
        public int WarehouseId { get; set; }
        /// <summary>
        /// Both source ids are nullable, so an order can exist with no source document.
        /// </summary>
        public int? SourceInvoiceId { get; set; }
        public int? SourceWaybillId { get; set; }
        public string RequestedBy { get; set; }
        public string CompletedBy { get; set; }
        public DateTime? CompletedDate { get; set; }
        public int CompanyId { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string UpdatedBy { get; set; }

        // Navigation Properties
        public virtual Warehouse Warehouse { get; set; }
        public virtual Company Company { get; set; }
        public virtual ICollection<PutAwayOrderLine> Lines { get; set; }
    }
}

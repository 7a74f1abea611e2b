/*
 * Holds one order list row: numbers, order and delivery dates, type and status, the optional quote
 * it came from, joined firm, warehouse and currency names, and creation audit data.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using WelroRex.Core.Entities;

namespace WelroRex.Data.ViewModels
{
    /// <summary>
    /// Sipariş listesi için EF tarafından materialize edilen tip.
    /// </summary>
    public class OrderListViewModel
    {
        public int ID { get; set; }
        public string OrderNumber { get; set; }
        public string DocumentNumber { get; set; }
        public DateTime OrderDate { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public DocumentType DocumentType { get; set; }
        public OrderStatus Status { get; set; }
        public int? FirmId { get; set; }
        public int? WarehouseId { get; set; }
        /// <summary>
        /// Filled from the CurrencyId column and holding the currency id, not its name.
        /// </summary>
        [Column("CurrencyId")]
        public int? Currency { get; set; }
        public int? CompanyId { get; set; }
        public int? SourceQuoteId { get; set; }
        public string FirmName { get; set; }
        public string WarehouseName { get; set; }
        public string CurrencyName { get; set; }
        public string Description { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreatedBy { get; set; }

        /// <summary>
        /// NotMapped keeps this and UpdatedBy out of materialization, so both are null right after
        /// a query.
        /// </summary>
        [NotMapped]
        public DateTime? UpdateDate { get; set; }

        [NotMapped]
        public string UpdatedBy { get; set; }
    }
}

/*
 * Holds one flat row of the consignment receipt list: slip header fields, the firm's id and name,
 * an optional linked invoice, and audit fields.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using WelroRex.Core.Entities;

namespace WelroRex.Data.ViewModels
{
    /// <summary>
    /// Konsinye Giriş Liste.
    /// </summary>
    public class ConsignmentReceiptListViewModel
    {
        public int ID { get; set; }
        public string SlipNo { get; set; }
        public DateTime ReceiptDate { get; set; }
        public DateTime? DueDate { get; set; }
        public ConsignmentStatus Status { get; set; }
        public int FirmId { get; set; }
        public string FirmName { get; set; }
        public int? InvoiceId { get; set; }
        public string Notes { get; set; }
        public int? CompanyId { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// LineCount and the three quantity totals are plain values read with the row. Nothing here
        /// keeps TotalRemainingQty equal to TotalReceivedQty minus TotalDeliveredQty.
        /// </summary>
        public int LineCount { get; set; }
        public decimal TotalReceivedQty { get; set; }
        public decimal TotalDeliveredQty { get; set; }
        public decimal TotalRemainingQty { get; set; }
    }
}

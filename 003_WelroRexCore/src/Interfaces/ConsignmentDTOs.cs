/*
 * Plain data carriers for consignment receipts and deliveries. The load results pair a header
 * entity with its line entities, and the delivery result can also hold the receipt it is linked
 * to. The save models carry a header plus a list of line models to write. Delivery lines refer
 * back to receipt lines by ID.
 */
using System;
using System.Collections.Generic;

namespace WelroRex.Core.Interfaces
{
    public class ConsignmentReceiptLoadResult
    {
        public WelroRex.Core.Entities.ConsignmentReceipt Receipt { get; set; }
        public List<WelroRex.Core.Entities.ConsignmentReceiptLine> Lines { get; set; }
    }

    public class ConsignmentDeliveryLoadResult
    {
        public WelroRex.Core.Entities.ConsignmentDelivery Delivery { get; set; }
        public List<WelroRex.Core.Entities.ConsignmentDeliveryLine> Lines { get; set; }
        // Bagli cekme iade belgesi yuklenirken ust sepeti sinirlamak icin dolar.
        public WelroRex.Core.Entities.ConsignmentReceipt Receipt { get; set; }
    }

    public class ConsignmentReceiptSaveModel
    {
        public int? ReceiptId { get; set; }
        public string SlipNo { get; set; }
        public DateTime ReceiptDate { get; set; }
        public DateTime? DueDate { get; set; }
        public int FirmId { get; set; }
        public int? InvoiceId { get; set; }
        public string Notes { get; set; }
        public int? CompanyId { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// Lines starts as an empty list, so callers can add lines without creating it first; the
        /// setter can still replace it with null.
        /// </summary>
        public List<ConsignmentReceiptLineSaveModel> Lines { get; set; } = new List<ConsignmentReceiptLineSaveModel>();
    }

    public class ConsignmentReceiptLineSaveModel
    {
        public int? LineId { get; set; }
        public int ProductId { get; set; }
        public decimal ReceivedQty { get; set; }
        public int? UnitId { get; set; }
        public string Notes { get; set; }
    }

    public class ConsignmentDeliverySaveModel
    {
        public int? DeliveryId { get; set; }
        public string SlipNo { get; set; }
        public DateTime DeliveryDate { get; set; }
        /// <summary>
        /// A delivery is linked to a single receipt by this ID, and its lines point at receipt
        /// lines through ConsignmentReceiptLineId.
        /// </summary>
        public int ConsignmentReceiptId { get; set; }
        public string ReceivedBy { get; set; }
        public string Notes { get; set; }
        public int? CompanyId { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public List<ConsignmentDeliveryLineSaveModel> Lines { get; set; } = new List<ConsignmentDeliveryLineSaveModel>();
    }

    public class ConsignmentDeliveryLineSaveModel
    {
        /// <summary>
        /// A delivery line carries only the receipt line ID and a quantity; product and unit are
        /// not repeated here and would come from the referenced receipt line.
        /// </summary>
        public int ConsignmentReceiptLineId { get; set; }
        public decimal DeliveredQty { get; set; }
    }
}

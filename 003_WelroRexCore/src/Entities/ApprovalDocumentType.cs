using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Onaya gönderilebilecek belge tipleri
    /// </summary>
    public enum ApprovalDocumentType
    {
        /// <summary>
        /// Teklif
        /// </summary>
        [Description("Teklif")]
        Quote = 0,

        /// <summary>
        /// Sipariş
        /// </summary>
        [Description("Sipariş")]
        Order = 1,

        /// <summary>
        /// İrsaliye
        /// </summary>
        [Description("İrsaliye")]
        Waybill = 2,

        /// <summary>
        /// Fatura
        /// </summary>
        [Description("Fatura")]
        Invoice = 3
    }
}

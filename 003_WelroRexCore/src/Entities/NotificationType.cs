using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Bildirim tipi
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// Stok minimum seviye
        /// </summary>
        [Description("Stok Minimum Seviye")]
        StockMinLevel = 0,

        /// <summary>
        /// Çek/Senet vade hatırlatma
        /// </summary>
        [Description("Çek/Senet Vade Hatırlatma")]
        ChequeMaturity = 1,

        /// <summary>
        /// Cari bakiye uyarısı
        /// </summary>
        [Description("Cari Bakiye Uyarısı")]
        AccountBalanceWarning = 2,

        /// <summary>
        /// Fatura vade hatırlatma
        /// </summary>
        [Description("Fatura Vade Hatırlatma")]
        InvoiceDueDate = 3,

        /// <summary>
        /// Sipariş teslim tarihi
        /// </summary>
        [Description("Sipariş Teslim Tarihi")]
        OrderDeliveryDate = 4
    }
}

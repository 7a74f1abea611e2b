using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Transfer siparişi durumu (İş Akışı Faz 3 — Sevk ve Lojistik).
    /// </summary>
    public enum TransferOrderStatus
    {
        /// <summary>Taslak (henüz onaya sunulmadı)</summary>
        [Description("Taslak")]
        Draft = 0,

        /// <summary>Onay bekliyor (work-plan akışına konmuş)</summary>
        [Description("Onay Bekliyor")]
        PendingApproval = 1,

        /// <summary>Onaylandı (toplama hazır)</summary>
        [Description("Onaylandı")]
        Approved = 2,

        /// <summary>Tamamlandı (toplandı + yerleştirildi, StockAddressBalance güncellendi)</summary>
        [Description("Tamamlandı")]
        Completed = 3,

        /// <summary>İptal edildi</summary>
        [Description("İptal")]
        Cancelled = 4
    }
}

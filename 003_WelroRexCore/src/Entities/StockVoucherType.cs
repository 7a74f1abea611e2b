using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Stok fiş tipi (İş Akışı §6).
    /// </summary>
    public enum StockVoucherType
    {
        /// <summary>Sayım Eksiği - miktarı azaltır</summary>
        [Description("Sayım Eksiği")]
        SayimEksigi = 1,

        /// <summary>Sayım Fazlası - miktarı artırır</summary>
        [Description("Sayım Fazlası")]
        SayimFazlasi = 2,

        /// <summary>Fire Fişi - miktarı azaltır</summary>
        [Description("Fire Fişi")]
        FireFisi = 3,

        /// <summary>Üretimden Giriş - miktarı artırır</summary>
        [Description("Üretimden Giriş")]
        UretimdenGiris = 4,

        /// <summary>Depolar Arası Aktarım - kaynak azalır, hedef artar</summary>
        [Description("Depolar Arası Aktarım")]
        DepoAktarim = 5,

        /// <summary>Toplama Çıkışı - depodan çıkarır (toplama/sipariş çekme)</summary>
        [Description("Toplama Çıkışı")]
        ToplamaCikis = 6
    }
}

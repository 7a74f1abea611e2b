using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Hesap fişi tipleri
    /// </summary>
    public enum AccountSlipType
    {
        /// <summary>
        /// Borç fişi - Hesaba borç kaydı
        /// </summary>
        [Description("Borç Dekontu")]
        DebitNote = 1,

        /// <summary>
        /// Alacak fişi - Hesaba alacak kaydı
        /// </summary>
        [Description("Alacak Dekontu")]
        CreditNote = 2,

        /// <summary>
        /// Virman - Hesaptan hesaba aktarım
        /// </summary>
        [Description("Virman")]
        Transfer = 3,

        /// <summary>
        /// Gider makbuzu - Gider hesaplarına (770001, 770002 vb.)
        /// </summary>
        [Description("Gider Makbuzu")]
        GiderMakbuzu = 4,

        /// <summary>
        /// Gelir makbuzu - Gelir hesaplarına (600001, 600002 vb.)
        /// </summary>
        [Description("Gelir Makbuzu")]
        GelirMakbuzu = 5
    }
}

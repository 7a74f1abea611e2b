using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Banka fişi işlem tipleri.
    /// İş Akışı 9.2: Hem haneye hem evrake zorunlu alan. Yanlış haneye yazmayı önler.
    /// </summary>
    public enum BankSlipType
    {
        /// <summary>
        /// Gelen Havale (müşteriden): Cari haneye BORÇ, Banka haneye ALACAK
        /// </summary>
        [Description("Gelen Havale (Cari -> Banka)")]
        GelenHavale = 0,

        /// <summary>
        /// Giden Havale (tedarikçiye): Banka haneye BORÇ, Cari haneye ALACAK
        /// </summary>
        [Description("Giden Havale (Banka -> Cari)")]
        GidenHavale = 1,

        /// <summary>
        /// Bankadan Kasaya (para tahsil): Kasa BORÇ, Banka ALACAK; cari yok
        /// </summary>
        [Description("Bankadan Kasaya (Banka->Kasa)")]
        BankadanKasaya = 2,

        /// <summary>
        /// Kasadan Bankaya (para yatırma): Banka BORÇ, Kasa ALACAK; cari yok
        /// </summary>
        [Description("Kasadan Bankaya (Kasa->Banka)")]
        KasadanBankaya = 3,

        /// <summary>
        /// Bankadan Bankaya (para virman): Hedef Banka BORÇ, Kaynak Banka ALACAK; cari yok
        /// </summary>
        [Description("Bankadan Bankaya (Banka->Banka)")]
        BankadanBankaya = 4,

        /// <summary>
        /// Kasadan Kasaya (kasa virman): Hedef Kasa BORÇ, Kaynak Kasa ALACAK; cari yok
        /// </summary>
        [Description("Kasadan Kasaya (Kasa->Kasa)")]
        KasadanKasaya = 5
    }
}

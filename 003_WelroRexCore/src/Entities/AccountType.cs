namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Hesap tipleri
    /// </summary>
    public enum AccountType
    {
        /// <summary>
        /// Varlık (Aktif) hesabı - Borç bakiyesi verir
        /// </summary>
        Asset = 1,

        /// <summary>
        /// Yükümlülük (Pasif) hesabı - Alacak bakiyesi verir
        /// </summary>
        Liability = 2,

        /// <summary>
        /// Özkaynak hesabı
        /// </summary>
        Equity = 3,

        /// <summary>
        /// Gelir hesabı
        /// </summary>
        Revenue = 4,

        /// <summary>
        /// Gider hesabı
        /// </summary>
        Expense = 5
    }
}

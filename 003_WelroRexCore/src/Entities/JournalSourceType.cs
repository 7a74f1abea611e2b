namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Kaynak modül tipi
    /// </summary>
    public enum JournalSourceType
    {
        /// <summary>
        /// Manuel giriş
        /// </summary>
        Manual = 0,

        /// <summary>
        /// Fatura
        /// </summary>
        Invoice = 1,

        /// <summary>
        /// Kasa hareketi
        /// </summary>
        CashMovement = 2,

        /// <summary>
        /// Banka hareketi
        /// </summary>
        BankMovement = 3,

        /// <summary>
        /// Çek/Senet
        /// </summary>
        Cheque = 4,

        /// <summary>
        /// Dekont (hesap dekontu)
        /// </summary>
        AccountSlip = 5
    }
}

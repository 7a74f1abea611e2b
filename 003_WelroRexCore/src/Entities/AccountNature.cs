namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Hesap bakiye yönü
    /// </summary>
    public enum AccountNature
    {
        /// <summary>
        /// Borç bakiyeli
        /// </summary>
        Debit = 1,

        /// <summary>
        /// Alacak bakiyeli
        /// </summary>
        Credit = 2
    }
}

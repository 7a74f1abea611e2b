namespace WelroRex.Core.Numbering
{
    /// <summary>
    /// Belge numarası sayacının hangi periyotta sıfırlanacağını belirler.
    /// </summary>
    public enum DocumentNumberResetPolicy
    {
        /// <summary>
        /// Zero is None, so an unset value never resets the counter.
        /// </summary>
        None = 0,
        Yearly = 1,
        Monthly = 2,
        Daily = 3
    }
}

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Sabit tanım tipleri (Bravatix_FixedDefinitions.Type)
    /// </summary>
    public enum FixedDefinitionType
    {
        /// <summary>
        /// Para birimleri
        /// </summary>
        Currency = 3,

        /// <summary>
        /// Ödeme türleri
        /// </summary>
        PaymentMethod = 4
    }
}

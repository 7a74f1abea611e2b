namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Ürün izleme tipi
    /// </summary>
    public enum ProductTrackingType
    {
        /// <summary>
        /// Normal ürün (seri/lot takibi yok)
        /// </summary>
        None = 0,

        /// <summary>
        /// Seri numaralı ürün (her seri unique)
        /// </summary>
        Serial = 1,

        /// <summary>
        /// Lot/Parti takipli ürün
        /// </summary>
        Lot = 2
    }
}

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Seri numarası durumu
    /// </summary>
    public enum SerialNumberStatus
    {
        /// <summary>
        /// Stokta - Satılabilir
        /// </summary>
        InStock = 0,

        /// <summary>
        /// Satıldı
        /// </summary>
        Sold = 1,

        /// <summary>
        /// Rezerve edildi
        /// </summary>
        Reserved = 2,

        /// <summary>
        /// İade edildi
        /// </summary>
        Returned = 3,

        /// <summary>
        /// Hurda/Kayıptan düşüldü
        /// </summary>
        Scrapped = 4
    }
}

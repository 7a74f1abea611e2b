namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Öznitelik veri tipi
    /// </summary>
    public enum AttributeDataType
    {
        /// <summary>
        /// Metin
        /// </summary>
        Text = 0,

        /// <summary>
        /// Sayı (Integer)
        /// </summary>
        Number = 1,

        /// <summary>
        /// Ondalıklı sayı
        /// </summary>
        Decimal = 2,

        /// <summary>
        /// Evet/Hayır
        /// </summary>
        Boolean = 3,

        /// <summary>
        /// Tarih
        /// </summary>
        Date = 4,

        /// <summary>
        /// Liste (birden fazla seçenek)
        /// </summary>
        List = 5
    }
}

using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Fatura türleri (aynı belge tipleri ile aynı değerler)
    /// </summary>
    public enum InvoiceType
    {
        /// <summary>
        /// Satış faturası
        /// </summary>
        [Description("Satış Faturası")]
        Satis = 1,

        /// <summary>
        /// Satış iade faturası
        /// </summary>
        [Description("Satış İade Faturası")]
        SatisIade = 2,

        /// <summary>
        /// Alış faturası
        /// </summary>
        [Description("Alış Faturası")]
        Alis = 11,

        /// <summary>
        /// Alış iade faturası
        /// </summary>
        [Description("Alış İade Faturası")]
        AlisIade = 12
    }
}

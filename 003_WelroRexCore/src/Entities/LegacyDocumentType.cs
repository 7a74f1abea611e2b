using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    // =====================================================================
    // HAREKET TİPLERİ
    // =====================================================================

    /// <summary>
    /// Belge tipi - Satış (0-10) veya Alış (11-20) olabilir
    /// </summary>
    public enum DocumentType
    {
        // ===== SATIŞ HAREKETLERİ (0-10) =====
        /// <summary>
        /// Satış - Standart satış
        /// </summary>
        [Description("Satış")]
        Satis = 1,

        /// <summary>
        /// Satış İade
        /// </summary>
        [Description("Satış İade")]
        SatisIade = 2,

        // ===== ALIŞ HAREKETLERİ (11-20) =====
        /// <summary>
        /// Alış - Standart alış
        /// </summary>
        [Description("Alış")]
        Alis = 11,

        /// <summary>
        /// Alış İade
        /// </summary>
        [Description("Alış İade")]
        AlisIade = 12
    }
}

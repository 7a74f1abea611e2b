using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Depo adres konum tipi
    /// </summary>
    public enum WarehouseLocationType
    {
        /// <summary>
        /// Koridor
        /// </summary>
        [Description("Koridor")]
        Koridor = 1,

        /// <summary>
        /// Raf
        /// </summary>
        [Description("Raf")]
        Raf = 2,

        /// <summary>
        /// Bölme
        /// </summary>
        [Description("Bölme")]
        Bolme = 3,

        /// <summary>
        /// Hücre
        /// </summary>
        [Description("Hücre")]
        Hucre = 4
    }
}

using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Senkronizasyon yönü
    /// </summary>
    public enum MarketplaceSyncDirection
    {
        /// <summary>
        /// Pazaryerinden içeri aktarma
        /// </summary>
        [Description("İçe Aktarma")]
        Import = 1,

        /// <summary>
        /// Pazaryerine dışa aktarma
        /// </summary>
        [Description("Dışa Aktarma")]
        Export = 2
    }
}

using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Maliyetlendirme yöntemi
    /// </summary>
    public enum CostingMethod
    {
        /// <summary>
        /// Ağırlıklı ortalama maliyet
        /// </summary>
        [Description("Ağırlıklı Ortalama Maliyet")]
        WeightedAverage = 1,

        /// <summary>
        /// İlk giren ilk çıkar (FIFO)
        /// </summary>
        [Description("FIFO (İlk Giren İlk Çıkar)")]
        FIFO = 2
    }
}

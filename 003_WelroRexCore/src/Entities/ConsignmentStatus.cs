/*
 * Defines the states of a consignment record, each carrying a Turkish display label in its
 * Description attribute.
 */
using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Emanet Mal durumu
    /// </summary>
    public enum ConsignmentStatus
    {
        [Description("Bekliyor")]
        Waiting = 0,

        [Description("Kısmi Teslim")]
        PartialDelivery = 1,

        [Description("Tamamlandı")]
        Completed = 2,

        [Description("İptal")]
        Cancelled = 3
    }
}

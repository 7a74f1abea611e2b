/*
 * Returns a loaded manual offer together with its detail rows and its firm; Details has no
 * initializer, so it is null until set.
 */
using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Manuel teklif yükleme sonucu
    /// </summary>
    public class ManuelOfferLoadResult
    {
        public ManualOffer Offer { get; set; }
        public List<ManualOfferDetail> Details { get; set; }
        public Firm Firm { get; set; }
    }
}

using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Manuel Teklif servis interface'i.
    /// frmManuelOffer için koordinasyon mantığı.
    /// </summary>
    public interface IManuelOfferService
    {
        /// <summary>
        /// ID'ye göre mevcut manuel teklifi + detaylarını yükler.
        /// </summary>
        ManuelOfferLoadResult LoadManuelOffer(int offerId);

        /// <summary>
        /// Manuel teklifi kaydet — insert veya update.
        /// </summary>
        int SaveManuelOffer(int? offerId, int firmId, System.DateTime offerDate, List<ManualOfferDetail> details);

        /// <summary>
        /// Toplu fiyat değişimi uygula (% artır/azalt).
        /// </summary>
        List<ManualOfferDetail> ApplyPriceChange(List<ManualOfferDetail> details, decimal changePercent, bool isIncrease);
    }
}

using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Teklif servis interface'i.
    /// frmQuote ekranı için iş mantığı.
    /// </summary>
    public interface IQuoteService
    {
        /// <summary>ID'ye göre teklif yükler.</summary>
        QuoteLoadResult LoadQuote(int quoteId);

        /// <summary>Teklif kaydeder - Insert veya Update.</summary>
        QuoteSaveResult SaveQuote(QuoteSaveModel model);

        /// <summary>Teklif detayını siler.</summary>
        void DeleteQuoteDetail(int detailId);

        /// <summary>Validation yapar.</summary>
        List<string> ValidateQuote(QuoteSaveModel model);
    }
}

using WelroRex.Core.Models;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Teklif Servisi Interface'i
    /// Teklif işlemlerini yöneten servis arayüzü
    /// </summary>
    public interface IOfferService
    {
        /// <summary>
        /// Firma için teklif modeli oluşturur
        /// </summary>
        /// <param name="firmId">Firma ID</param>
        /// <returns>Teklif modeli</returns>
        OfferModel BuildOfferModelForFirm(int firmId);

        /// <summary>
        /// Mevcut teklifi yükler
        /// </summary>
        /// <param name="offerId">Teklif ID</param>
        /// <returns>Teklif modeli</returns>
        OfferModel LoadExistingOffer(int offerId);

        /// <summary>
        /// Teklifi kaydeder
        /// </summary>
        /// <param name="offerModel">Teklif modeli</param>
        /// <returns>Oluşan teklif ID'si</returns>
        int? SaveOffer(OfferModel offerModel);

        /// <summary>
        /// Mail gönderim bilgilerini günceller
        /// </summary>
        /// <param name="offerId">Teklif ID</param>
        /// <param name="emailAddress">Gönderilen email adresi</param>
        /// <param name="isManuelOffer">True ise ManuelOffers tablosunu, false ise Offers tablosunu günceller</param>
        void UpdateMailSendInfo(int offerId, string emailAddress, bool isManuelOffer = false);

        /// <summary>
        /// WhatsApp gönderim bilgilerini günceller
        /// </summary>
        /// <param name="offerId">Teklif ID</param>
        /// <param name="phoneNumber">Gönderilen telefon numarası</param>
        /// <param name="isManuelOffer">True ise ManuelOffers tablosunu, false ise Offers tablosunu günceller</param>
        void UpdateWhatsAppSendInfo(int offerId, string phoneNumber, bool isManuelOffer = false);
    }
}

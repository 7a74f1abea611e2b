/*
 * Holds one received e-document per row. Each row keeps identifiers, sender and receiver tax
 * numbers, header data as JSON text, a path to the stored content, read and response state,
 * amounts and an optional link to a matched invoice. Type, direction, read mark and response
 * status are stored as strings rather than enums.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// E-belge gelen kutusu entity — Birleşik (EFatura + EIrsaliye)
    /// </summary>
    [Table("Bravatix_EDocumentInboxes")]
    public class EDocumentInbox
    {
        public int ID { get; set; }

        [DisplayName("Belge Türü")]
        public string DocumentType { get; set; }

        [DisplayName("Belge UUID")]
        public string DocumentUuid { get; set; }

        [DisplayName("Belge No")]
        public string DocumentId { get; set; }

        [DisplayName("Yön")]
        public string Direction { get; set; }

        [DisplayName("Gönderen VKN")]
        public string SenderVkn { get; set; }

        [DisplayName("Alıcı VKN")]
        public string ReceiverVkn { get; set; }

        [DisplayName("Belge Tarihi")]
        public DateTime? IssueDate { get; set; }

        [DisplayName("Başlık JSON")]
        public string HeaderJson { get; set; }

        /// <summary>
        /// Stores where the document body lives, not the body itself.
        /// </summary>
        [DisplayName("İçerik Yolu")]
        public string ContentPath { get; set; }

        [DisplayName("Okundu Durumu")]
        public string ReadMarkStatus { get; set; }

        [DisplayName("Profil")]
        public string ProfileId { get; set; }

        [DisplayName("Yanıt Durumu")]
        public string ResponseStatus { get; set; }

        [DisplayName("Yanıt Tarihi")]
        public DateTime? ResponseDate { get; set; }

        /// <summary>
        /// ResponseStatus is free text and ResponseDate and ResponseDeadline are nullable, so a
        /// document with no response flow can leave all three empty.
        /// </summary>
        [DisplayName("Yanıt Son Tarihi")]
        public DateTime? ResponseDeadline { get; set; }

        [DisplayName("Gönderen Unvan")]
        public string SenderTitle { get; set; }

        /// <summary>
        /// Nullable amount paired with a free-text currency code.
        /// </summary>
        [DisplayName("Toplam Tutar")]
        public decimal? TotalAmount { get; set; }

        [DisplayName("Döviz")]
        public string CurrencyCode { get; set; }

        /// <summary>
        /// Null when no invoice is matched.
        /// </summary>
        [DisplayName("Eşleşen Fatura ID")]
        public int? MatchedInvoiceId { get; set; }

        [DisplayName("Son Hata")]
        public string LastError { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdateDate { get; set; }

        public int? CompanyId { get; set; }
    }
}

/*
 * Records status entries for e-documents. Each row pairs the application's own status code and
 * description with the GibStatusCode pair, plus a transaction number and the time the status
 * applied.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// E-belge durum geçmişi entity — Birleşik (EFatura + EIrsaliye)
    /// </summary>
    [Table("Bravatix_EDocumentStatusHistory")]
    public class EDocumentStatusHistory
    {
        public int ID { get; set; }

        [DisplayName("Belge Türü")]
        public string DocumentType { get; set; }

        /// <summary>
        /// Rows are linked to a document only by these string identifiers and Direction; there is
        /// no CompanyId or foreign key here.
        /// </summary>
        [DisplayName("Belge UUID")]
        public string DocumentUuid { get; set; }

        [DisplayName("Belge No")]
        public string DocumentId { get; set; }

        [DisplayName("Yön")]
        public string Direction { get; set; }

        [DisplayName("Durum")]
        public string StatusCode { get; set; }

        [DisplayName("Durum Açıklaması")]
        public string StatusDescription { get; set; }

        [DisplayName("GİB Durum Kodu")]
        public string GibStatusCode { get; set; }

        [DisplayName("GİB Durum Açıklaması")]
        public string GibStatusDescription { get; set; }

        [DisplayName("İşlem No")]
        public string IntTxnId { get; set; }

        /// <summary>
        /// StatusDate is when the status applied and CreateDate is when the row was written; the
        /// two can differ.
        /// </summary>
        [DisplayName("Durum Tarihi")]
        public DateTime StatusDate { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }
    }
}

/*
 * Tracks one outgoing e-document per row, tied back to its source record by nullable
 * SourceDocumentId. Each row carries a string status, retry bookkeeping, the last error code and
 * message, and the client and integrator transaction numbers.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// E-belge giden kutusu entity — Birleşik (EFatura + EIrsaliye)
    /// </summary>
    [Table("Bravatix_EDocumentOutboxes")]
    public class EDocumentOutbox
    {
        public int ID { get; set; }

        [DisplayName("Belge Türü")]
        public string DocumentType { get; set; }

        [DisplayName("Kaynak Belge ID")]
        public int? SourceDocumentId { get; set; }

        [DisplayName("Belge UUID")]
        public string DocumentUuid { get; set; }

        [DisplayName("Belge No")]
        public string DocumentId { get; set; }

        [DisplayName("Yön")]
        public string Direction { get; set; }

        [DisplayName("Durum")]
        public string Status { get; set; }

        /// <summary>
        /// RetryCount, NextRetryDate and LastAttemptDate together hold retry state; the two dates
        /// are nullable, so a row never attempted can leave both null.
        /// </summary>
        [DisplayName("Deneme Sayısı")]
        public int RetryCount { get; set; }

        [DisplayName("Sonraki Deneme")]
        public DateTime? NextRetryDate { get; set; }

        [DisplayName("Son Deneme")]
        public DateTime? LastAttemptDate { get; set; }

        [DisplayName("Hata Kodu")]
        public string ErrorCode { get; set; }

        [DisplayName("Son Hata")]
        public string LastError { get; set; }

        /// <summary>
        /// Per their labels, ClientTxnId is the local transaction number and IntTxnId is the
        /// integrator's.
        /// </summary>
        [DisplayName("İstemci İşlem No")]
        public string ClientTxnId { get; set; }

        [DisplayName("Entegratör İşlem No")]
        public string IntTxnId { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdateDate { get; set; }

        public int? CompanyId { get; set; }
    }
}

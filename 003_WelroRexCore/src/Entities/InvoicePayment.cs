/*
 * Records how much of an invoice one payment source settles, in Bravatix_InvoicePayments. The
 * source is identified by a source type plus source ID pair.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_InvoicePayments")]
    public class InvoicePayment
    {
        public int ID { get; set; }

        [DisplayName("Fatura")]
        public int InvoiceId { get; set; }

        /// <summary>
        /// SourceId has meaning only together with SourceType, because the same number can refer to
        /// records of different source kinds.
        /// </summary>
        [DisplayName("Kaynak Türü")]
        public PaymentSourceType SourceType { get; set; }

        [DisplayName("Kaynak ID")]
        public int SourceId { get; set; }

        [DisplayName("Eşleştirilen Tutar")]
        public decimal AllocatedAmount { get; set; }

        [DisplayName("Eşleştirme Tarihi")]
        public DateTime AllocationDate { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Oluşturan")]
        public string CreatedBy { get; set; }
    }
}

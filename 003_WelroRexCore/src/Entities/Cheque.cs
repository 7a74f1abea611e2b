/*
 * Records a cheque with its bank details, amount, dates, endorsement and status. Unlike its
 * neighbouring entities it has no Table attribute, so its table name follows the context's naming
 * convention. Type, status and currency are stored as bare ints.
 */
using System;
using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    public class Cheque
    {
        public int ID { get; set; }

        [DisplayName("Çek No")]
        public string ChequeNumber { get; set; }

        [DisplayName("Banka")]
        public string BankName { get; set; }

        [DisplayName("Şube")]
        public string BranchName { get; set; }

        [DisplayName("Hesap No")]
        public string AccountNumber { get; set; }

        /// <summary>
        /// Amount is a decimal paired with the int Currency code; no conversion happens here.
        /// </summary>
        [DisplayName("Tutar")]
        public decimal Amount { get; set; }

        [DisplayName("Para Birimi")]
        public int Currency { get; set; }

        [DisplayName("Vade Tarihi")]
        public DateTime DueDate { get; set; }

        [DisplayName("Düzenleme Tarihi")]
        public DateTime IssueDate { get; set; }

        [DisplayName("Çek Türü")]
        public int ChequeType { get; set; }

        [DisplayName("Durum")]
        public int Status { get; set; }

        [DisplayName("Firma")]
        public int? FirmId { get; set; }

        /// <summary>
        /// IsEndorsed and EndorsedTo are set independently; nothing here ties a true flag to a
        /// filled name.
        /// </summary>
        [DisplayName("Ciro")]
        public bool IsEndorsed { get; set; }

        [DisplayName("Ciro Edilen")]
        public string EndorsedTo { get; set; }

        [DisplayName("Ödeme Tarihi")]
        public DateTime? PaymentDate { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Güncellenme Tarihi")]
        public DateTime? UpdateDate { get; set; }

        [DisplayName("Kayıt Eden")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Shares the Şube label with BranchName; that one is free text, while this one is a
        /// nullable int key.
        /// </summary>
        [DisplayName("Şube")]
        public int? BranchId { get; set; }

        public int? CompanyId { get; set; }
    }
}

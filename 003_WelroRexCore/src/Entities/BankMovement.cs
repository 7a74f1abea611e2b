/*
 * Records one bank transaction against BankId: date, type, optional slip, amount with its
 * currency, and optional links to a cash box, a firm and another movement.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_BankMovements")]
    public class BankMovement
    {
        public int ID { get; set; }

        [DisplayName("Banka")]
        public int BankId { get; set; }

        /// <summary>
        /// Unlike CashBoxMovement, CompanyId is a non-nullable int here, so every bank movement
        /// carries a company value.
        /// </summary>
        [DisplayName("Şirket")]
        public int CompanyId { get; set; }

        [DisplayName("İşlem Tarihi")]
        public DateTime MovementDate { get; set; }

        [DisplayName("İşlem Tipi")]
        public int MovementType { get; set; }

        [DisplayName("Fiş Türü")]
        public int? SlipType { get; set; }

        [DisplayName("Fiş No")]
        public string SlipNumber { get; set; }

        [DisplayName("Tutar")]
        public decimal Amount { get; set; }

        [DisplayName("Para Birimi")]
        public string Currency { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        [DisplayName("Kasa")]
        public int? KasaId { get; set; }

        [DisplayName("Firma")]
        public int? FirmId { get; set; }

        /// <summary>
        /// This is a plain nullable integer rather than a navigation property, so pairing two
        /// movements is left to the code that writes them.
        /// </summary>
        [DisplayName("İlgili Hareket ID")]
        public int? RelatedMovementId { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Oluşturan")]
        public string CreatedBy { get; set; }
    }
}

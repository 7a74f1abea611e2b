/*
 * Records one cash-box transaction against KasaId: slip number, date, type, amount, description,
 * an optional firm and creation details.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_CashBoxMovements")]
    public class CashBoxMovement
    {
        public int ID { get; set; }

        [DisplayName("Fiş No")]
        public string SlipNumber { get; set; }

        [DisplayName("Kasa")]
        public int KasaId { get; set; }

        [DisplayName("İşlem Tarihi")]
        public DateTime MovementDate { get; set; }

        /// <summary>
        /// MovementType is a plain int, and unlike BankMovement this record has no Currency field;
        /// CompanyId is nullable here.
        /// </summary>
        [DisplayName("İşlem Tipi")]
        public int MovementType { get; set; }

        [DisplayName("Tutar")]
        public decimal Amount { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        [DisplayName("Firma")]
        public int? FirmId { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Oluşturan")]
        public string CreatedBy { get; set; }

        public int? CompanyId { get; set; }
    }
}

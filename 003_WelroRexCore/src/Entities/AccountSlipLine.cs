/*
 * One line of an account slip that posts a debit and/or credit amount against a firm. SlipId and
 * FirmId hold the keys, and the ForeignKey attributes bind the two navigation properties to them.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Cari hesap fişi satırı
    /// </summary>
    public class AccountSlipLine
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Fiş")]
        public int SlipId { get; set; }

        [DisplayName("Satır No")]
        public int LineNumber { get; set; }

        [DisplayName("Cari Hesap")]
        public int FirmId { get; set; }

        /// <summary>
        /// Debit and credit are separate non-nullable amounts, so a line with only one side leaves
        /// the other at 0.
        /// </summary>
        [DisplayName("Borç")]
        public decimal DebitAmount { get; set; }

        [DisplayName("Alacak")]
        public decimal CreditAmount { get; set; }

        [DisplayName("Açıklama")]
        [MaxLength(500)]
        public string Description { get; set; }

        // Navigation properties
        // AccountSlip.Lines'ın karşılığı: ilişki SlipId sütunu üzerinden kurulur
        [ForeignKey("SlipId")]
        public virtual AccountSlip Slip { get; set; }

        /// <summary>
        /// Virtual, like Slip, so EF can supply the related firm through FirmId without an explicit
        /// include.
        /// </summary>
        [ForeignKey("FirmId")]
        public virtual Firm Firm { get; set; }
    }
}

/*
 * Describes a cash box with name, code, currency, opening balance and ledger code, plus two
 * unmapped fields for a computed balance.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_CashBoxes")]
    public class CashBox
    {
        public int ID { get; set; }

        [DisplayName("Kasa Adı")]
        public string KasaName { get; set; }

        [DisplayName("Kasa Kodu")]
        public string KasaCode { get; set; }

        [DisplayName("Para Birimi")]
        public string Currency { get; set; }

        [DisplayName("Açılış Bakiyesi")]
        public decimal OpeningBalance { get; set; }

        [DisplayName("Durum")]
        public bool Status { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        [DisplayName("Muhasebe Hesap Kodu")]
        public string AccountCode { get; set; }

        [DisplayName("Şube")]
        public int? BranchId { get; set; }

        public int? CompanyId { get; set; }

        /// <summary>
        /// NotMapped keeps CurrentBalance and CurrentBalanceDisplay out of the table, so they are 0
        /// and null on load until code fills them; only OpeningBalance is stored.
        /// </summary>
        [NotMapped]
        public decimal CurrentBalance { get; set; }

        [NotMapped]
        public string CurrentBalanceDisplay { get; set; }
    }
}

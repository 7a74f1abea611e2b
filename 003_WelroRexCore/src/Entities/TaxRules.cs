/*
 * A tax rate for one combination of tax zone, tax class and customer tax category, with a
 * priority, a validity window, invoice text and a reverse-charge flag.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_TaxRules")]
    public class TaxRule
    {
        public int ID { get; set; }

        public int TaxZoneId { get; set; }
        public int TaxClassId { get; set; }
        public int CustomerTaxCategoryId { get; set; }

        /// <summary>
        /// The display label carries a percent sign for this value.
        /// </summary>
        [DisplayName("Oran (%)")]
        public decimal Rate { get; set; }

        /// <summary>
        /// Starts at 0 for a rule constructed without one.
        /// </summary>
        [DisplayName("Öncelik")]
        public int Priority { get; set; } = 0;

        /// <summary>
        /// Both bounds are nullable, leaving either end of the validity window open.
        /// </summary>
        [DisplayName("Geçerlilik Başlangıcı")]
        public DateTime? ValidFrom { get; set; }

        [DisplayName("Geçerlilik Bitişi")]
        public DateTime? ValidTo { get; set; }

        [DisplayName("Fatura Metni")]
        public string InvoiceText { get; set; }

        [DisplayName("Ters Yükleme")]
        public bool IsReverseCharge { get; set; }

        public int CompanyId { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; }
    }
}

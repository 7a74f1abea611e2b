/*
 * Stores one exchange rate between two currencies identified by int IDs, for a given day, rate
 * type and rate category. The row is optionally scoped to a company and carries create and update
 * audit fields.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_CurrencyExchangeRates")]
    public class CurrencyExchangeRate
    {
        public int ID { get; set; }

        [DisplayName("Kaynak Para Birimi")]
        public int SourceCurrencyId { get; set; }

        [DisplayName("Hedef Para Birimi")]
        public int TargetCurrencyId { get; set; }

        [DisplayName("Kur")]
        public decimal Rate { get; set; }

        /// <summary>
        /// Mapped to a SQL date column, so the time of day is dropped; rates entered at different
        /// hours of one day end up with the same RateDate.
        /// </summary>
        [DisplayName("Tarih")]
        [Column(TypeName = "date")]
        public DateTime RateDate { get; set; }

        [DisplayName("Kur Tipi")]
        public ExchangeRateType RateType { get; set; }

        [DisplayName("Kur Kategorisi")]
        public ExchangeRateCategory RateCategory { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Oluşturan")]
        public string CreatedBy { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdateDate { get; set; }

        [DisplayName("Güncelleyen")]
        public string UpdatedBy { get; set; }

        public int? CompanyId { get; set; }
    }
}

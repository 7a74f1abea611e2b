/*
 * Holds one trading-partner record: identity codes, contact people and phone numbers, tax and
 * registry identifiers, payment terms, e-document flags and routing identifiers, and an accounting
 * code. Each property has a DisplayName attribute that gives the Turkish label a bound grid or
 * form shows. No table attribute is set, so the mapped table name comes from whatever convention
 * or configuration the data layer applies. The two balance members are excluded from mapping. They
 * only carry a computed balance and its formatted text alongside the stored fields.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    public class Firm
    {
        public int ID { get; set; }

        [DisplayName("Kod")]
        public string Code { get; set; }

        [DisplayName("Unvan")]
        public string Definition { get; set; }

        [DisplayName("Kısa Ad")]
        public string ShortName { get; set; }

        [DisplayName("İlgili Kişi")]
        public string ContactPerson { get; set; }

        [DisplayName("Yetkili")]
        public string AuthorizedPerson { get; set; }

        [DisplayName("Yetkili Görevi")]
        public string AuthorizedTitle { get; set; }

        [DisplayName("E-Mail")]
        public string Email { get; set; }

        [DisplayName("Web")]
        public string WebAddress { get; set; }

        [DisplayName("Telefon")]
        public string GSM { get; set; }

        [DisplayName("Telefon 1")]
        public string Phone1 { get; set; }

        [DisplayName("Telefon 2")]
        public string Phone2 { get; set; }

        [DisplayName("Fax")]
        public string Fax { get; set; }

        [DisplayName("Vergi Dairesi")]
        public string TaxOffice { get; set; }

        [DisplayName("Vergi No")]
        public string TaxNumber { get; set; }

        [DisplayName("TCKN")]
        public string Tckn { get; set; }

        [DisplayName("Ticaret Sicil No")]
        public string TradeRegistryNo { get; set; }

        [DisplayName("Mersis No")]
        public string MersisNo { get; set; }

        [DisplayName("Para Birimi")]
        public string CurrencyCode { get; set; }

        /// <summary>
        /// Nullable, so a firm with no stored term is kept apart from one whose term is zero days.
        /// </summary>
        [DisplayName("Vade Günü")]
        public int? PaymentTermDays { get; set; }

        /// <summary>
        /// Nullable: null means no limit value is stored, which is not the same as a limit of zero.
        /// </summary>
        [DisplayName("Risk Limiti")]
        public decimal? RiskLimit { get; set; }

        [DisplayName("E-Fatura")]
        public bool IsEFaturaUser { get; set; }

        [DisplayName("E-Arşiv")]
        public bool IsEArsivUser { get; set; }

        /// <summary>
        /// The sender and receiver identifier/alias pairs are plain strings, and nothing in this
        /// class checks them against the e-invoice or e-archive flags above.
        /// </summary>
        [DisplayName("E-Belge Gönderici VKN/TCKN")]
        public string EDocumentSenderIdentifier { get; set; }
        [DisplayName("E-Belge Gönderici Etiket")]
        public string EDocumentSenderAlias { get; set; }
        [DisplayName("E-Belge Alıcı VKN/TCKN")]
        public string EDocumentReceiverIdentifier { get; set; }
        [DisplayName("E-Belge Alıcı Etiket")]
        public string EDocumentReceiverAlias { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        [DisplayName("Muhasebe Hesap Kodu")]
        public string AccountCode { get; set; }

        [DisplayName("Durum")]
        public bool Status { get; set; }

        /// <summary>
        /// The company link is nullable, so a firm row can exist without belonging to any company.
        /// </summary>
        public int? CompanyId { get; set; }

        [DisplayName("KDV Kimlik No")]
        public string VatId { get; set; }
        public int? CustomerTaxCategoryId { get; set; }

        /// <summary>
        /// NotMapped keeps this out of the database, and it stays zero unless the code that loads
        /// the firm fills it in.
        /// </summary>
        [NotMapped]
        [DisplayName("Bakiye")]
        public decimal BalanceAmount { get; set; }
        /// <summary>
        /// Shares the label of BalanceAmount, so a grid showing both has two columns with the same
        /// header; this one holds text and is null unless set.
        /// </summary>
        [NotMapped]
        [DisplayName("Bakiye")]
        public string BalanceDisplay { get; set; }
    }
}

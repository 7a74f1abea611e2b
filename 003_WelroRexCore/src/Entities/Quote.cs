using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Header of a quote. QuoteDetail, QuoteGeneralDiscount and QuoteGeneralExpense rows refer back
    /// to it only through QuoteId, with no navigation collection, so they have to be loaded by that
    /// key. BaseCurrencyAmount and ExchangeRate are stored values, not computed here, so they stay
    /// as written until something sets them again.
    /// </summary>
    [Table("Bravatix_Quotes")]
    public class Quote
    {
        /// <summary>
        /// Key by the ID naming convention; QuoteId in the child tables holds this value.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Teklif Numarası
        /// </summary>
        [DisplayName("Teklif No")]
        public string QuoteNumber { get; set; }

        /// <summary>
        /// Teklif Tarihi
        /// </summary>
        [DisplayName("Teklif Tarihi")]
        public DateTime QuoteDate { get; set; }

        /// <summary>
        /// Geçerlilik Tarihi
        /// </summary>
        [DisplayName("Geçerlilik Tarihi")]
        public DateTime? ValidUntilDate { get; set; }

        /// <summary>
        /// Belge Türü
        /// </summary>
        [DisplayName("Belge Türü")]
        public DocumentType DocumentType { get; set; }

        /// <summary>
        /// Firma ID
        /// </summary>
        [DisplayName("Firma")]
        public int? FirmId { get; set; }

        /// <summary>
        /// Para Birimi
        /// </summary>
        [DisplayName("Para Birimi")]
        public int? Currency { get; set; }

        /// <summary>
        /// Döviz Kuru
        /// </summary>
        [DisplayName("Döviz Kuru")]
        public decimal? ExchangeRate { get; set; }

        /// <summary>
        /// Baz Para Birimi Tutarı
        /// </summary>
        [DisplayName("Baz Para Birimi Tutarı")]
        public decimal? BaseCurrencyAmount { get; set; }

        /// <summary>
        /// Temsilci ID
        /// </summary>
        [DisplayName("Temsilci")]
        public int? RepresentativeId { get; set; }

        /// <summary>
        /// Açıklama
        /// </summary>
        [DisplayName("Açıklama")]
        public string Description { get; set; }

        /// <summary>
        /// Durum
        /// </summary>
        [DisplayName("Durum")]
        public QuoteStatus Status { get; set; }

        /// <summary>
        /// Oluşturma Tarihi
        /// </summary>
        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Oluşturan Kullanıcı
        /// </summary>
        [DisplayName("Oluşturan")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Güncelleme Tarihi
        /// </summary>
        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdateDate { get; set; }

        /// <summary>
        /// Güncelleyen Kullanıcı
        /// </summary>
        [DisplayName("Güncelleyen")]
        public string UpdatedBy { get; set; }

        /// <summary>
        /// Şirket ID
        /// </summary>
        public int? CompanyId { get; set; }
    }

    /// <summary>
    /// One line of a quote. ItemType picks ProductId or ServiceId, and only the matching one is
    /// meant to be read. LineNr orders lines within a quote and is not checked for uniqueness here.
    /// InvoiceTaxText is kept as text on the line, so later changes to the rule named by TaxRuleId
    /// do not alter it.
    /// </summary>
    [Table("Bravatix_QuoteDetails")]
    public class QuoteDetail
    {
        /// <summary>
        /// Key by naming convention; lines of one quote share QuoteId.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Teklif ID
        /// </summary>
        [DisplayName("Teklif ID")]
        public int QuoteId { get; set; }

        /// <summary>
        /// Satır Numarası
        /// </summary>
        [DisplayName("Satır No")]
        public int LineNr { get; set; }

        /// <summary>
        /// Kalem Türü (0: Ürün, 1: Hizmet)
        /// </summary>
        [DisplayName("Kalem Türü")]
        public int ItemType { get; set; }

        /// <summary>
        /// Ürün ID
        /// </summary>
        [DisplayName("Ürün")]
        public int? ProductId { get; set; }

        /// <summary>
        /// Hizmet ID
        /// </summary>
        [DisplayName("Hizmet")]
        public int? ServiceId { get; set; }

        /// <summary>
        /// Miktar
        /// </summary>
        [DisplayName("Miktar")]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Birim
        /// </summary>
        [DisplayName("Birim")]
        public int? Unit { get; set; }

        /// <summary>
        /// Birim Fiyat
        /// </summary>
        [DisplayName("Birim Fiyat")]
        public decimal UnitPrice { get; set; }


        /// <summary>
        /// KDV Oranı
        /// </summary>
        [DisplayName("KDV Oranı")]
        public decimal VatRate { get; set; }

        /// <summary>
        /// Açıklama
        /// </summary>
        [DisplayName("Açıklama")]
        public string Description { get; set; }

        /// <summary>
        /// Varyant ID (ürün varyantı için)
        /// </summary>
        [DisplayName("Varyant")]
        public int? VariantId { get; set; }

        /// <summary>
        /// Vergi kuralı FK (TaxRule)
        /// </summary>
        public int? TaxRuleId { get; set; }

        /// <summary>Faturada gösterilecek vergi metni (snapshot)</summary>
        public string InvoiceTaxText { get; set; }

        /// <summary>Tevkifat kapsamındaysa true</summary>
        public bool IsReverseCharge { get; set; }
    }

    /// <summary>
    /// A quote can have any number of these rows. DiscountRate is optional while DiscountAmount is
    /// not, so the amount is the one figure every row always carries.
    /// </summary>
    [Table("Bravatix_QuoteGeneralDiscounts")]
    public class QuoteGeneralDiscount
    {
        /// <summary>
        /// Key by naming convention.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Teklif ID
        /// </summary>
        [DisplayName("Teklif ID")]
        public int QuoteId { get; set; }

        /// <summary>
        /// İndirim Türü
        /// </summary>
        [DisplayName("İndirim Türü")]
        public int? DiscountType { get; set; }

        /// <summary>
        /// İndirim Oranı
        /// </summary>
        [DisplayName("İndirim Oranı")]
        public decimal? DiscountRate { get; set; }

        /// <summary>
        /// İndirim Tutarı
        /// </summary>
        [DisplayName("İndirim Tutarı")]
        public decimal DiscountAmount { get; set; }

        /// <summary>
        /// Açıklama
        /// </summary>
        [DisplayName("Açıklama")]
        public string Description { get; set; }
    }

    /// <summary>
    /// A quote can have any number of expense rows. ExpenseAmount is the only required figure, and
    /// ExpenseType is a plain nullable int, not an enum.
    /// </summary>
    [Table("Bravatix_QuoteGeneralExpenses")]
    public class QuoteGeneralExpense
    {
        /// <summary>
        /// Key by naming convention.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Teklif ID
        /// </summary>
        [DisplayName("Teklif ID")]
        public int QuoteId { get; set; }

        /// <summary>
        /// Masraf Türü
        /// </summary>
        [DisplayName("Masraf Türü")]
        public int? ExpenseType { get; set; }

        /// <summary>
        /// Masraf Tutarı
        /// </summary>
        [DisplayName("Masraf Tutarı")]
        public decimal ExpenseAmount { get; set; }

        /// <summary>
        /// Açıklama
        /// </summary>
        [DisplayName("Açıklama")]
        public string Description { get; set; }
    }
}

/*
 * Maps one order pulled from a marketplace store onto the Bravatix_MarketplaceOrders table through
 * data-annotation attributes, with no behaviour of its own. The row holds the store's own order
 * and package numbers, buyer, shipping and invoice details, money amounts and cargo data. It also
 * has nullable IDs that can later point at an internal order, invoice and firm. Its lines sit in
 * MarketplaceOrderLine rows that carry this ID, and MarketplaceStoreId refers to a
 * MarketplaceStore row by value only.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_MarketplaceOrders")]
    public class MarketplaceOrder
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Mağaza")]
        public int MarketplaceStoreId { get; set; }

        /// <summary>
        /// Required plus a 100-character cap: validation rejects a null, empty or whitespace-only
        /// number, and any number of 101 characters or more.
        /// </summary>
        [DisplayName("Pazaryeri Sipariş No")]
        [Required]
        [StringLength(100)]
        public string ExternalOrderNumber { get; set; }

        [DisplayName("Paket No")]
        [StringLength(100)]
        public string ExternalPackageNumber { get; set; }

        [DisplayName("Sipariş Tarihi")]
        public DateTime OrderDate { get; set; }

        [DisplayName("Pazaryeri Durum")]
        public MarketplaceOrderStatus ExternalStatus { get; set; }

        // Müşteri
        [DisplayName("Müşteri Adı")]
        [StringLength(200)]
        public string CustomerName { get; set; }

        [DisplayName("Müşteri Telefon")]
        [StringLength(50)]
        public string CustomerPhone { get; set; }

        [DisplayName("Müşteri E-Posta")]
        [StringLength(200)]
        public string CustomerEmail { get; set; }

        [DisplayName("Teslimat Adresi")]
        [StringLength(500)]
        public string ShippingAddress { get; set; }

        [DisplayName("İl")]
        [StringLength(100)]
        public string ShippingCity { get; set; }

        [DisplayName("İlçe")]
        [StringLength(100)]
        public string ShippingDistrict { get; set; }

        // Fatura
        [DisplayName("Fatura Adı")]
        [StringLength(200)]
        public string InvoiceName { get; set; }

        /// <summary>
        /// Capped at 20 characters, so a 21-character value fails validation.
        /// </summary>
        [DisplayName("TC/VKN")]
        [StringLength(20)]
        public string TaxNumber { get; set; }

        [DisplayName("Vergi Dairesi")]
        [StringLength(100)]
        public string TaxOffice { get; set; }

        [DisplayName("Fatura Adresi")]
        [StringLength(500)]
        public string InvoiceAddress { get; set; }

        // Tutarlar
        [DisplayName("Toplam Tutar")]
        public decimal TotalAmount { get; set; }

        [DisplayName("İndirim Tutarı")]
        public decimal DiscountAmount { get; set; }

        [DisplayName("Kargo Tutarı")]
        public decimal ShippingCost { get; set; }

        [DisplayName("Komisyon Tutarı")]
        public decimal CommissionAmount { get; set; }

        // Kargo
        [DisplayName("Kargo Firması")]
        [StringLength(100)]
        public string CargoCompany { get; set; }

        [DisplayName("Kargo Takip No")]
        [StringLength(100)]
        public string CargoTrackingNumber { get; set; }

        /// <summary>
        /// Nullable, so an order can be saved before any shipping deadline is known.
        /// </summary>
        [DisplayName("Son Kargolama Tarihi")]
        public DateTime? CargoDeadline { get; set; }

        // Entegrasyon
        [DisplayName("İç Sipariş ID")]
        public int? InternalOrderId { get; set; }

        /// <summary>
        /// Nullable like InternalOrderId above and FirmId below, so an imported order can exist
        /// before it is linked to an internal order, invoice or firm.
        /// </summary>
        [DisplayName("İç Fatura ID")]
        public int? InternalInvoiceId { get; set; }

        [DisplayName("Cari Hesap")]
        public int? FirmId { get; set; }

        /// <summary>
        /// An ntext column, so this text has no cap, unlike the 100 to 500 character limits on the
        /// strings above.
        /// </summary>
        [Column(TypeName = "ntext")]
        public string RawJson { get; set; }

        // Standard
        public int? CompanyId { get; set; }
        /// <summary>
        /// The audit columns are all nullable, and nothing in this class sets them.
        /// </summary>
        public DateTime? CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
    }
}

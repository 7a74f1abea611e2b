/*
 * Maps an order header onto Bravatix_Orders. Its lines, general discounts and general expenses
 * live in OrderDetail, OrderGeneralDiscount and OrderGeneralExpense rows that carry this ID in
 * OrderId. SourceQuoteId can name the quote the order came from.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_Orders")]
    public class Order
    {
        /// <summary>
        /// No [Key] attribute is declared, so the key is left to the mapping conventions or
        /// configuration.
        /// </summary>
        public int ID { get; set; }
        
        [DisplayName("Sipariş No")]
        public string OrderNumber { get; set; }
        
        [DisplayName("Belge No")]
        public string DocumentNumber { get; set; }
        
        [DisplayName("Sipariş Tarihi")]
        public DateTime OrderDate { get; set; }
        
        [DisplayName("Teslim Tarihi")]
        public DateTime? DeliveryDate { get; set; }
        
        [DisplayName("Belge Türü")]
        public DocumentType DocumentType { get; set; }
        
        [DisplayName("Firma")]
        public int? FirmId { get; set; }
        
        [DisplayName("Şirket")]
        public int? CompanyId { get; set; }
        
        [DisplayName("Depo")]
        public int? WarehouseId { get; set; }
        
        /// <summary>
        /// Currency is an int code, and ExchangeRate and BaseCurrencyAmount are nullable, so an
        /// order can be saved without any of them.
        /// </summary>
        [DisplayName("Para Birimi")]
        public int? Currency { get; set; }
        
        [DisplayName("Döviz Kuru")]
        public decimal? ExchangeRate { get; set; }
        
        [DisplayName("Baz Para Birimi Tutarı")]
        public decimal? BaseCurrencyAmount { get; set; }
        
        [DisplayName("Temsilci")]
        public int? RepresentativeId { get; set; }
        
        [DisplayName("Açıklama")]
        public string Description { get; set; }
        
        [DisplayName("Durum")]
        public OrderStatus Status { get; set; }
        
        [DisplayName("Kaynak Teklif ID")]
        public int? SourceQuoteId { get; set; }
        
        /// <summary>
        /// Not nullable, so every row has a creation time, while UpdateDate stays null until an
        /// update sets it.
        /// </summary>
        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }
        
        [DisplayName("Oluşturan")]
        public string CreatedBy { get; set; }
        
        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdateDate { get; set; }
        
        [DisplayName("Güncelleyen")]
        public string UpdatedBy { get; set; }
    }
}

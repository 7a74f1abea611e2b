/*
 * Describes one cost layer of stock for a product in a warehouse: a quantity taken in at a unit
 * cost, how much of it remains, and the source document and date it came from. The optional
 * currency fields keep the cost as first stated beside the stored UnitCost, and SourceType plus
 * SourceDocumentId tie the layer back to its document.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_StockCostLayers")]
    public class StockCostLayer
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Ürün")]
        public int ProductId { get; set; }

        [DisplayName("Depo")]
        public int WarehouseId { get; set; }

        [DisplayName("Birim Maliyet (Baz Döviz)")]
        public decimal UnitCost { get; set; }

        [DisplayName("Orijinal Birim Maliyet")]
        public decimal? OriginalUnitCost { get; set; }

        [DisplayName("Döviz Kodu")]
        [MaxLength(10)]
        public string CurrencyCode { get; set; }

        [DisplayName("Döviz Kuru")]
        public decimal? ExchangeRate { get; set; }

        [DisplayName("Orijinal Miktar")]
        public decimal OriginalQuantity { get; set; }

        /// <summary>
        /// Stored apart from OriginalQuantity; the class itself does not check that it stays
        /// between zero and the original amount.
        /// </summary>
        [DisplayName("Kalan Miktar")]
        public decimal RemainingQuantity { get; set; }

        [DisplayName("Kaynak Belge Türü")]
        [MaxLength(20)]
        public string SourceType { get; set; }

        [DisplayName("Kaynak Belge ID")]
        public int? SourceDocumentId { get; set; }

        [DisplayName("Hareket Tarihi")]
        public DateTime MovementDate { get; set; }

        [DisplayName("Şirket")]
        public int CompanyId { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }
    }
}

/*
 * Maps one connected marketplace account onto Bravatix_MarketplaceStores. It records which
 * marketplace this is, the seller ID and API credentials, a sandbox switch and the outcome of the
 * last connection. Three flags turn on automatic order import, stock sync and price sync. Orders,
 * product mappings and sync logs refer to a store through their MarketplaceStoreId columns.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_MarketplaceStores")]
    public class MarketplaceStore
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Pazaryeri")]
        public MarketplaceType MarketplaceType { get; set; }

        [DisplayName("Mağaza Adı")]
        [Required]
        [StringLength(200)]
        public string StoreName { get; set; }

        [DisplayName("Satıcı ID")]
        [StringLength(100)]
        public string SellerId { get; set; }

        /// <summary>
        /// ApiKey, ApiSecret and AdditionalCredential are each plain string columns of up to 500
        /// characters.
        /// </summary>
        [DisplayName("API Key")]
        [StringLength(500)]
        public string ApiKey { get; set; }

        [DisplayName("API Secret")]
        [StringLength(500)]
        public string ApiSecret { get; set; }

        [DisplayName("Ek Kimlik")]
        [StringLength(500)]
        public string AdditionalCredential { get; set; }

        [DisplayName("Test Modu")]
        public bool IsSandbox { get; set; }

        [DisplayName("Durum")]
        public MarketplaceConnectionStatus ConnectionStatus { get; set; }

        [StringLength(1000)]
        public string LastConnectionMessage { get; set; }

        [DisplayName("Son Bağlantı Tarihi")]
        public DateTime? LastConnectionDate { get; set; }

        [DisplayName("Varsayılan Depo")]
        public int? DefaultWarehouseId { get; set; }

        /// <summary>
        /// The three Auto flags are plain bools, so a new store starts with all of them false until
        /// they are set.
        /// </summary>
        [DisplayName("Otomatik Sipariş Çekme")]
        public bool AutoImportOrders { get; set; }

        [DisplayName("Otomatik Stok Güncelleme")]
        public bool AutoSyncStock { get; set; }

        [DisplayName("Otomatik Fiyat Güncelleme")]
        public bool AutoSyncPrice { get; set; }

        // Standard
        public int? CompanyId { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>
        /// Defaults to false, so a newly built store is not marked deleted.
        /// </summary>
        public bool IsDeleted { get; set; }
    }
}

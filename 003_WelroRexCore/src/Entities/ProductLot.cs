/*
 * A lot or batch of one product: its own lot number, the supplier's lot number, an optional expiry
 * date, an active flag and a company with a creation stamp.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Ürün lot / parti kaydı
    /// </summary>
    public class ProductLot
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Ürün")]
        public int ProductId { get; set; }

        [DisplayName("Lot No")]
        [MaxLength(100)]
        public string LotNumber { get; set; }

        /// <summary>
        /// Null means no expiry date is recorded for the lot.
        /// </summary>
        [DisplayName("Son Kullanma Tarihi")]
        public DateTime? ExpiryDate { get; set; }

        /// <summary>
        /// The supplier's own lot number, kept apart from LotNumber.
        /// </summary>
        [DisplayName("Tedarikçi Lot No")]
        [MaxLength(100)]
        public string SupplierLotNumber { get; set; }

        [DisplayName("Açıklama")]
        [MaxLength(500)]
        public string Description { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// A non-nullable int, so a lot whose company is never set carries 0.
        /// </summary>
        [DisplayName("Şirket")]
        public int CompanyId { get; set; }

        /// <summary>
        /// Filled with the local time when the object is constructed; CreatedBy has no default and
        /// stays null unless set.
        /// </summary>
        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreatedDate { get; set; } = DateTime.Now;

        [DisplayName("Oluşturan")]
        [MaxLength(100)]
        public string CreatedBy { get; set; }
    }
}

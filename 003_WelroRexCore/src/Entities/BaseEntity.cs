using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Warehouse ve WarehouseLocation için ortak alanlar (anahtar, kayıt izleri, silindi işareti).
    /// SuiteDbContext.OnBeforeSaveChanges Created*/Modified* alanlarını doldurur.
    /// Modelde kendi tablosu yoktur; alanları türeyen sınıfların tablolarına eşlenir.
    /// </summary>
    public abstract class BaseEntity
    {
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// Nullable, and this type assigns no value. The summary above names OnBeforeSaveChanges as
        /// the place they get filled.
        /// </summary>
        [DisplayName("Oluşturma Tarihi")]
        public DateTime? CreatedDate { get; set; }

        [DisplayName("Oluşturan")]
        [MaxLength(100)]
        public string CreatedBy { get; set; }

        [DisplayName("Değiştirme Tarihi")]
        public DateTime? ModifiedDate { get; set; }

        [DisplayName("Değiştiren")]
        [MaxLength(100)]
        public string ModifiedBy { get; set; }

        /// <summary>
        /// A delete flag kept on the row. Nothing in this type filters flagged rows.
        /// </summary>
        [DisplayName("Silindi")]
        public bool IsDeleted { get; set; }
    }
}

/*
 * A location inside a warehouse, arranged as a tree through ParentId, Parent and Children, with a
 * type, code, full path, sort order and optional capacity.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    public class WarehouseLocation : BaseEntity
    {
        [DisplayName("Şirket")]
        public int? CompanyId { get; set; }

        [DisplayName("Depo")]
        public int WarehouseId { get; set; }

        /// <summary>
        /// Null marks a location with no parent, that is, a top level of the tree.
        /// </summary>
        [DisplayName("Üst Lokasyon")]
        public int? ParentId { get; set; }

        [DisplayName("Lokasyon Tipi")]
        public WarehouseLocationType LocationType { get; set; }

        [DisplayName("Kod")]
        public string Code { get; set; }

        [DisplayName("Tam Yol")]
        public string FullPath { get; set; }

        [DisplayName("Ad")]
        public string Name { get; set; }

        [DisplayName("Sıralama")]
        public int SortOrder { get; set; }

        [DisplayName("Kapasite")]
        public int? Capacity { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; }

        public virtual Warehouse Warehouse { get; set; }
        public virtual WarehouseLocation Parent { get; set; }
        public virtual ICollection<WarehouseLocation> Children { get; set; }

        /// <summary>
        /// New locations start active with SortOrder 0, and Children gets an empty set so children
        /// can be added without a null check.
        /// </summary>
        public WarehouseLocation()
        {
            IsActive = true;
            SortOrder = 0;
            Children = new HashSet<WarehouseLocation>();
        }
    }
}

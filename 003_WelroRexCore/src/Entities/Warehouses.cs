/*
 * A warehouse or store record with code, name, contact details, description and optional company
 * and branch.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    public class Warehouse : BaseEntity
    {
        [DisplayName("Şirket")]
        public int? CompanyId { get; set; }

        /// <summary>
        /// Nullable like CompanyId, so a warehouse can exist without a branch.
        /// </summary>
        [DisplayName("Şube")]
        public int? BranchId { get; set; }

        [DisplayName("Depo Kodu")]
        public string Code { get; set; }

        [DisplayName("Depo Adı")]
        public string Name { get; set; }

        [DisplayName("Mağaza")]
        public bool IsStore { get; set; }

        [DisplayName("Adres")]
        public string Address { get; set; }

        [DisplayName("Telefon")]
        public string Phone { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; }

        /// <summary>
        /// New warehouses start active; IsStore is set to false explicitly, which is also the bool
        /// default.
        /// </summary>
        public Warehouse()
        {
            IsActive = true;
            IsStore = false;
        }
    }
}

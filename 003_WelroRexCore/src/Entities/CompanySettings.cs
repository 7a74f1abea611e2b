/*
 * Stores per-company feature switches for location tracking and picking order. The row is linked
 * to Company through CompanyId and the virtual Company navigation, and carries created and
 * modified audit fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_CompanySettings")]
    public class CompanySettings
    {
        public int ID { get; set; }

        public int CompanyId { get; set; }

        public bool LocationTrackingEnabled { get; set; }

        public bool PickingOrderEnabled { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public string ModifiedBy { get; set; }

        public virtual Company Company { get; set; }

        public CompanySettings()
        {
            // Local machine time, taken when the object is built; the false assignments below only
            // restate the bool defaults.
            CreatedDate = DateTime.Now;
            LocationTrackingEnabled = false;
            PickingOrderEnabled = false;
        }
    }
}

/*
 * Header of a stock count for one warehouse, with number, date, status flag and audit fields; its
 * counted lines hang off Satirlar as StockCountLine rows.
 */
using System;
using System.Collections.Generic;

namespace WelroRex.Core.Entities
{
    public class StockCount
    {
        public int ID { get; set; }
        public string FisNo { get; set; }
        public DateTime FisTarihi { get; set; }
        public string Aciklama { get; set; }
        public int WarehouseId { get; set; }
        public virtual Warehouse Warehouse { get; set; }

        public bool Durum { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// Nullable here, unlike the CompanyId on StockVoucher, so a count can be stored without a
        /// company.
        /// </summary>
        public int? CompanyId { get; set; }

        public virtual ICollection<StockCountLine> Satirlar { get; set; }
    }
}

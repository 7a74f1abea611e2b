using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Toplama Emri - Depo toplama operasyonu
    /// </summary>
    public class PickingOrder
    {
        /// <summary>Benzersiz ID</summary>
        public int ID { get; set; }
        
        /// <summary>Toplama emri numarası</summary>
        public string OrderNo { get; set; }
        
        /// <summary>Emir tarihi</summary>
        public DateTime OrderDate { get; set; }
        
        /// <summary>Durum</summary>
        public PickingOrderStatus Status { get; set; }
        
        /// <summary>Açıklama</summary>
        public string Description { get; set; }
        
        /// <summary>Depo ID</summary>
        public int WarehouseId { get; set; }
        
        /// <summary>Kaynak Sipariş ID (İsteğe bağlı)</summary>
        public int? SourceOrderId { get; set; }
        
        /// <summary>İsteyen kişi (kullanıcı adı)</summary>
        public string RequestedBy { get; set; }
        
        /// <summary>Tamamlayan kişi (kullanıcı adı)</summary>
        public string CompletedBy { get; set; }
        
        /// <summary>Tamamlanma tarihi</summary>
        public DateTime? CompletedDate { get; set; }
        
        /// <summary>Stok fişi ID (tamamlandığında oluşan)</summary>
        public int? StockVoucherId { get; set; }
        
        /// <summary>Şirket ID</summary>
        public int CompanyId { get; set; }
        
        /// <summary>Oluşturma tarihi</summary>
        public DateTime CreateDate { get; set; }
        
        /// <summary>Oluşturan (kullanıcı adı)</summary>
        public string CreatedBy { get; set; }
        
        /// <summary>Güncelleme tarihi</summary>
        public DateTime? UpdateDate { get; set; }
        
        /// <summary>Güncelleyen (kullanıcı adı)</summary>
        public string UpdatedBy { get; set; }
        
        // Navigation Properties
        public virtual Warehouse Warehouse { get; set; }
        /// <summary>
        /// Navigation properties are virtual so Entity Framework can load them lazily. Each one
        /// follows its matching id: WarehouseId, CompanyId and StockVoucherId.
        /// </summary>
        public virtual Entities.Company Company { get; set; }
        /// <summary>
        /// Null while StockVoucherId is null. The voucher is created when the picking order is
        /// completed.
        /// </summary>
        public virtual StockVoucher StockVoucher { get; set; }
        /// <summary>
        /// Lines of this picking order, linked by PickingOrderId. The collection is not initialised
        /// here, so it is null on a new instance until it is assigned or loaded.
        /// </summary>
        public virtual ICollection<PickingOrderLine> Lines { get; set; }
    }
    
    /// <summary>
    /// Toplama Emri Satırı
    /// </summary>
    public class PickingOrderLine
    {
        /// <summary>Benzersiz ID</summary>
        public int ID { get; set; }
        
        /// <summary>Toplama emri ID</summary>
        public int PickingOrderId { get; set; }
        
        /// <summary>Satır numarası</summary>
        public int LineNo { get; set; }
        
        /// <summary>Stok kartı ID</summary>
        public int ProductId { get; set; }
        
        /// <summary>Varyant ID (İsteğe bağlı)</summary>
        public int? VariantId { get; set; }
        
        /// <summary>İstenen miktar</summary>
        public decimal RequestedQty { get; set; }
        
        /// <summary>Toplanan miktar</summary>
        public decimal PickedQty { get; set; }
        
        /// <summary>Kaynak raf ID (Öneri - Suggester)</summary>
        public int? SourceLocationId { get; set; }
        
        /// <summary>Gerçekte toplanan raf ID</summary>
        public int? ActualLocationId { get; set; }
        
        /// <summary>Açıklama</summary>
        public string Description { get; set; }
        
        // Navigation Properties
        public virtual PickingOrder PickingOrder { get; set; }
        /// <summary>
        /// Follows ProductId. There is no variant navigation, so VariantId is available only as a
        /// plain id.
        /// </summary>
        public virtual Product Product { get; set; }
        /// <summary>
        /// There are two references to WarehouseLocation: the suggested source shelf and the shelf
        /// actually used. Each pairs with its own id by name (SourceLocationId, ActualLocationId).
        /// Either may be null.
        /// </summary>
        public virtual WarehouseLocation SourceLocation { get; set; }
        public virtual WarehouseLocation ActualLocation { get; set; }
    }
}

using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Offer header for a firm. Product prices are in OfferDetail, joined by OfferID.
    /// </summary>
    [Table("Bravatix_Offers")]
    public class Offer
    {
        /// <summary>
        /// The key is int?, so a new instance starts with a null ID rather than 0.
        /// </summary>
        [Key]
        public int? ID { get; set; }
        
        // Firma bilgisi (Cari hesap)
        public int FirmID { get; set; }
        
        /// <summary>
        /// Teklif Tarihi
        /// </summary>
        public DateTime OfferDate { get; set; }
        
        /// <summary>
        /// Bildirime eklendi mi? Null değilse eklenmiş demektir, ve
        /// mail gönderdiğimiz tarih var demektir.
        /// </summary>
        public DateTime? MailSendTime { get; set; }
        
        /// <summary>
        /// Mail Send To bilgisi
        /// </summary>
        public string MailSendTo { get; set; }
        
        /// <summary>
        /// Bildirime eklendi mi? Null değilse eklenmiş demektir, ve
        /// WhatsApp gönderdiğimiz tarih var demektir.
        /// </summary>
        public DateTime? WhatsAppSendTime { get; set; }
        
        /// <summary>
        /// WhatsApp Send To bilgisi
        /// </summary>
        public string WhatsAppSendTo { get; set; }
        
        /// <summary>
        /// Şirket ID (Company ID)
        /// </summary>
        public int? CompanyId { get; set; }
    }

    /// <summary>
    /// One product price within an Offer. Like the header, its key is int?.
    /// </summary>
    [Table("Bravatix_OfferDetails")]
    public class OfferDetail
    {
        [Key]
        public int? ID { get; set; }
        
        public int OfferID { get; set; }
        
        public int ProductID { get; set; }
        
        /// <summary>
        /// Null means no price is set for the product.
        /// </summary>
        public decimal? Price { get; set; }
    }
    
    /// <summary>
    /// Same fields as OfferDetail, but ID is a non-nullable int. Copying an entity whose ID is
    /// still null therefore needs a fallback value.
    /// </summary>
    public class OfferDetailDTO
    {
            
        public int ID { get; set; }
        public int OfferID { get; set; }
        public int ProductID { get; set; }
        public decimal? Price { get; set; }
    }
}

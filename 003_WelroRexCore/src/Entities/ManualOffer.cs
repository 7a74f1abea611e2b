/*
 * Header of a manually built price offer to a firm, stored in Bravatix_ManualOffers. It records
 * when and to whom the offer was sent by mail and by WhatsApp. Its items are ManualOfferDetail
 * rows that link back through OfferID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ManualOffers")]
    public class ManualOffer
    {
        [Key]
        public int ID { get; set; }
        public int FirmID { get; set; }
        public DateTime? OfferDate { get; set; }
        public int? Status { get; set; }
        public DateTime? MailSendTime { get; set; }
        public string MailSendTo { get; set; }
        public DateTime? WhatsAppSendTime { get; set; }
        public string WhatsAppSendTo { get; set; }
        public DateTime? CreateDate { get; set; }
        public int? CompanyId { get; set; }
    }
}

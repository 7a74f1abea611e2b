/*
 * The waybill header: numbers, dates, document type, firm, company, warehouse, currency details,
 * shipping address, representative, status, source order and audit fields. Lines, general
 * discounts and general expenses refer to it by WaybillId, and this class holds no navigation
 * properties to them, so they are found by that ID.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_Waybills")]
    public class Waybill
    {
        public int ID { get; set; }

        [DisplayName("İrsaliye No")]
        public string WaybillNumber { get; set; }

        [DisplayName("Belge No")]
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Required, while ShipmentDate is nullable.
        /// </summary>
        [DisplayName("İrsaliye Tarihi")]
        public DateTime WaybillDate { get; set; }

        [DisplayName("Sevk Tarihi")]
        public DateTime? ShipmentDate { get; set; }

        [DisplayName("Belge Türü")]
        public DocumentType DocumentType { get; set; }

        [DisplayName("Firma")]
        public int? FirmId { get; set; }

        [DisplayName("Şirket")]
        public int? CompanyId { get; set; }

        [DisplayName("Depo")]
        public int? WarehouseId { get; set; }

        /// <summary>
        /// Stored as a nullable int rather than a code; ExchangeRate and BaseCurrencyAmount are
        /// nullable alongside it.
        /// </summary>
        [DisplayName("Para Birimi")]
        public int? Currency { get; set; }

        [DisplayName("Döviz Kuru")]
        public decimal? ExchangeRate { get; set; }

        [DisplayName("Baz Para Birimi Tutarı")]
        public decimal? BaseCurrencyAmount { get; set; }

        [DisplayName("Sevk Adresi")]
        public string ShippingAddress { get; set; }

        [DisplayName("Temsilci")]
        public int? RepresentativeId { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        [DisplayName("Durum")]
        public WaybillStatus Status { get; set; }

        /// <summary>
        /// Optional order reference; lines carry a matching SourceOrderDetailId.
        /// </summary>
        [DisplayName("Kaynak Sipariş ID")]
        public int? SourceOrderId { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Oluşturan")]
        public string CreatedBy { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdateDate { get; set; }

        [DisplayName("Güncelleyen")]
        public string UpdatedBy { get; set; }
    }
}

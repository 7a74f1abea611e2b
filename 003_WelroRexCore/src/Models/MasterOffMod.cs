/*
 * View and data models for offers and product lists. OfferModel gathers a firm's contact data, an
 * offer date and seven fixed category slots, each a CategoryProductModel holding a category ID,
 * name and product list. ManualOfferModel and ProductListModel are flat rows whose DisplayName
 * attributes give the Turkish captions read by ComponentModel-aware controls.
 */
using WelroRex.Core.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace WelroRex.Core.Models
{
    public class OfferModel
    {
        public int FirmId { get; set; }
        public string FirmName { get; set; }

        // Email and phone
        public string EmailAdres { get; set; }
        public string FirmPhone { get; set; }
        /// <summary>
        /// Defaults to the local clock at the moment the model is constructed, not when it is saved
        /// or sent.
        /// </summary>
        public DateTime OfferDate { get; set; } = DateTime.Now;

        // Ürünler
        public CategoryProductModel Dana { get; set; } = new CategoryProductModel();
        public CategoryProductModel Kuzu { get; set; } = new CategoryProductModel();
        public CategoryProductModel KuzuSakatat { get; set; } = new CategoryProductModel();
        public CategoryProductModel IslenmisUrun { get; set; } = new CategoryProductModel();
        public CategoryProductModel Tavuk { get; set; } = new CategoryProductModel();
        public CategoryProductModel TumYag { get; set; } = new CategoryProductModel();
        public CategoryProductModel DanaSakatat { get; set; } = new CategoryProductModel();
    }
    public class CategoryProductModel //Tüm Ürünler Kategorileriyle Listelendi
    {
        public int CategoryID { get; set; }
        public string CategoryName { get; set; }
        /// <summary>
        /// The list is created empty with the model; products are added per category.
        /// </summary>
        public List<Product> products { get; set; } = new List<Product>();
       
    }
        public class ManualOfferModel //Manuel Teklif Görüntüleme Modeli
        {
        public int ID { get; set; }
        /// <summary>
        /// These DisplayName captions are what a grid or property view shows for the columns
        /// instead of the property names.
        /// </summary>
        [DisplayName("Firma Adı")]
        public string FirmName { get; set; }
        [DisplayName("Teklif Tarihi")]
        public DateTime? OfferDate { get; set; }
        [DisplayName("Teklif Gönderilme Zamanı")]
        public DateTime? MailSendTime { get; set; }
        [DisplayName("Kayıt Oluşturma Tarihi")]
        public DateTime? CreateDate { get; set; }
        }

    public class ProductListModel
    {
        public int ID { get; set; }
        [DisplayName("Ürün Adı")]
        public string Name { get; set; }
        [DisplayName("Fiyat")]
        public decimal? Price { get; set; }
        [DisplayName("Grup Adı")]
        public string GrupName { get; set; }
        [DisplayName("Durum")]
        public bool Status { get; set; }
    }
}

/*
 * Lists four invoice-style document kinds and adds extension helpers that classify them by sales
 * or purchase side, return status and stock movement, plus a mapping onto InvoiceType.
 */
using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Birleşik belge türü enum'u.
    /// Tüm e-belge modülleri (GIB, VEDOP, Gelen Kutusu, Giden Kutusu) bu enum'u kullanır.
    /// </summary>
    public enum DocumentType
    {
        [Description("Satış Faturası")]
        Satis = 1,

        [Description("Satış İade Faturası")]
        SatisIade = 2,

        [Description("Alış Faturası")]
        Alis = 11,

        [Description("Alış İade Faturası")]
        AlisIade = 12,
    }

    /// <summary>
    /// DocumentType enum'u için uzantı metodları
    /// </summary>
    public static class DocumentTypeExtensions
    {
        /// <summary>
        /// These are range checks rather than equality: any value from 1 to 10 counts as sales and
        /// 11 to 20 as purchase. So a cast such as (DocumentType)5 is sales even though no member
        /// has that number.
        /// </summary>
        public static bool IsSales(this DocumentType type) => type >= DocumentType.Satis && type <= (DocumentType)10;
        public static bool IsPurchase(this DocumentType type) => type >= DocumentType.Alis && type <= (DocumentType)20;
        public static bool IsReturn(this DocumentType type) => type == DocumentType.SatisIade || type == DocumentType.AlisIade;
        /// <summary>
        /// Stock leaves on a sale or a purchase return and enters on a purchase or a sales return;
        /// any other value is neither.
        /// </summary>
        public static bool IsStockOut(this DocumentType type) => type == DocumentType.Satis || type == DocumentType.AlisIade;
        public static bool IsStockIn(this DocumentType type) => type == DocumentType.Alis || type == DocumentType.SatisIade;

        /// <summary>DocumentType'ı InvoiceType'a dönüştürür</summary>
        public static InvoiceType ToInvoiceType(this DocumentType type)
        {
            switch (type)
            {
                case DocumentType.Satis: return InvoiceType.Satis;
                case DocumentType.SatisIade: return InvoiceType.SatisIade;
                case DocumentType.Alis: return InvoiceType.Alis;
                case DocumentType.AlisIade: return InvoiceType.AlisIade;
                // Any value outside the four members, such as (DocumentType)5, falls back to
                // InvoiceType.Satis.
                default: return InvoiceType.Satis;
            }
        }
    }
}

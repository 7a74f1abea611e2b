/*
 * Models a stock voucher with its lines, plus a helper that turns the voucher type into a label, a
 * stock multiplier, a number prefix and a document key. The four helper methods switch over the
 * same five named types, so adding a type means updating each switch; otherwise that type falls to
 * the default branch in all four at once.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System;

namespace WelroRex.Core.Entities
{
    public class StockVoucher
    {
        public int ID { get; set; }
        public StockVoucherType SlipType { get; set; }
        public string VoucherNo { get; set; }
        public DateTime VoucherDate { get; set; }
        public string Description { get; set; }
        public int WarehouseId { get; set; }
        /// <summary>
        /// Nullable counterpart of WarehouseId that backs the TargetWarehouse navigation; vouchers
        /// that involve one warehouse can leave it empty.
        /// </summary>
        public int? TargetWarehouseId { get; set; }
        public bool IsApproved { get; set; }
        public int CompanyId { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string UpdatedBy { get; set; }

        public virtual Company Company { get; set; }
        public virtual Warehouse Warehouse { get; set; }
        public virtual Warehouse TargetWarehouse { get; set; }
        public virtual ICollection<StockVoucherLine> Lines { get; set; }
    }

    public static class StockVoucherHelper
    {
        public static string GetFisTuruAdi(StockVoucherType turu)
        {
            switch (turu)
            {
                case StockVoucherType.SayimEksigi:   return "Sayım Eksiği";
                case StockVoucherType.SayimFazlasi:  return "Sayım Fazlası";
                case StockVoucherType.FireFisi:      return "Fire Fişi";
                case StockVoucherType.UretimdenGiris:return "Üretimden Giriş";
                case StockVoucherType.DepoAktarim:   return "Depolar Arası Aktarım";
                default:                             return "Stok Fişi";
            }
        }

        /// <summary>
        /// Returns the sign a quantity takes for the type: 1 for SayimFazlasi and UretimdenGiris,
        /// -1 for SayimEksigi, FireFisi and DepoAktarim, and 0 for anything else. A quantity of 5
        /// times this gives 5, -5 or 0 respectively, so an unlisted type yields no quantity change
        /// at all.
        /// </summary>
        public static decimal GetStokCarpani(StockVoucherType turu)
        {
            switch (turu)
            {
                case StockVoucherType.SayimFazlasi:    return  1m;
                case StockVoucherType.UretimdenGiris: return  1m;
                case StockVoucherType.SayimEksigi:    return -1m;
                case StockVoucherType.FireFisi:       return -1m;
                // DepoAktarim gets the same -1 sign as the two outgoing count and waste types.
                case StockVoucherType.DepoAktarim:    return -1m;
                default:                              return  0m;
            }
        }

        /// <summary>
        /// Each named type gets its own three-letter prefix; any other value shares STK, in step
        /// with the default label and key.
        /// </summary>
        public static string GetFisNoPrefix(StockVoucherType turu)
        {
            switch (turu)
            {
                case StockVoucherType.SayimEksigi:    return "SKE";
                case StockVoucherType.SayimFazlasi:   return "SKF";
                case StockVoucherType.FireFisi:       return "FIR";
                case StockVoucherType.UretimdenGiris: return "URG";
                case StockVoucherType.DepoAktarim:    return "AKT";
                default:                              return "STK";
            }
        }

        /// <summary>
        /// Keys are distinct for each of the five named types.
        /// </summary>
        public static string GetDocumentKey(StockVoucherType turu)
        {
            switch (turu)
            {
                case StockVoucherType.SayimEksigi:    return "STOK_SAYIM_EKSIK";
                case StockVoucherType.SayimFazlasi:   return "STOK_SAYIM_FAZLA";
                case StockVoucherType.FireFisi:       return "STOK_FIRE";
                case StockVoucherType.UretimdenGiris: return "STOK_URETIM_GIRIS";
                case StockVoucherType.DepoAktarim:    return "STOK_DEPO_AKTARIM";
                default:                              return "STOK_FIS";
            }
        }
    }
}

using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using System.Collections.Generic;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Stok Fişi (sayım eksiği/fazlası, fire, üretimden giriş, depo aktarım) servis interface'i.
    /// </summary>
    public interface IStockVoucherService
    {
        /// <summary>
        /// ID'ye göre stok fişi yükler (header + line + seri/lot atamaları ile).
        /// </summary>
        StockVoucher LoadVoucher(int voucherId);

        /// <summary>
        /// Stok fişi kaydeder (insert/update).
        /// </summary>
        /// <param name="header">Stok fişi başlık bilgisi</param>
        /// <param name="lines">Satırlar</param>
        /// <param name="approve">True ise fiş kaydedildikten sonra onaylanır ve bakiyeler güncellenir</param>
        /// <param name="serialLotData">Satır index'ine göre seri/lot atamaları (key = lines içindeki index)</param>
        int SaveVoucher(StockVoucher header, List<StockVoucherLineDto> lines, bool approve, Dictionary<int, SerialLotData> serialLotData);

        /// <summary>
        /// Kayıt öncesi validation.
        /// </summary>
        string ValidateVoucher(StockVoucher header, List<StockVoucherLineDto> lines);
    }
}

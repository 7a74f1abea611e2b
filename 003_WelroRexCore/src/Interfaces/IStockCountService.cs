using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using System.Collections.Generic;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Stok Sayımı servis interface'i (StockCount + StockCountLines).
    /// </summary>
    public interface IStockCountService
    {
        /// <summary>
        /// ID'ye göre stok sayım kaydı yükler.
        /// </summary>
        StockCount LoadStockCount(int countId);

        /// <summary>
        /// Stok sayım kaydını ve satırlarını kaydeder.
        /// </summary>
        int SaveStockCount(StockCount header, List<StockCountLineDto> lines, bool approve);

        /// <summary>
        /// Kayıt öncesi validation.
        /// </summary>
        string ValidateStockCount(StockCount header, List<StockCountLineDto> lines);
    }
}

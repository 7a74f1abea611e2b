/*
 * Returns a product with its units, barcodes, unit conversions and assigned firm IDs; no list is
 * initialized, so each is null until set.
 */
using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Ürün detay yükleme sonucu
    /// </summary>
    public class ProductLoadResult
    {
        public Product Product { get; set; }
        public List<ProductUnit> Units { get; set; }
        public List<ProductBarcode> Barcodes { get; set; }
        public List<ProductUnitConversion> UnitConversions { get; set; }
        public List<int> AssignedFirmIds { get; set; }
    }
}

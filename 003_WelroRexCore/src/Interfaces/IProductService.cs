using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Ürün servis interface'i
    /// </summary>
    public interface IProductService
    {
        /// <summary>
        /// ID'ye göre ürün yükler.
        /// </summary>
        ProductLoadResult LoadProduct(int productId);

        /// <summary>
        /// Yeni ürün kaydeder - Insert veya Update.
        /// </summary>
        int SaveProduct(Product product, List<int> assignedFirmIds, List<ProductUnit> units, List<ProductBarcode> barcodes);

        /// <summary>
        /// Kategori listesini getirir.
        /// </summary>
        List<Category> GetCategories();

        /// <summary>
        /// Firma listesini getirir.
        /// </summary>
        List<Firm> GetFirms();

        /// <summary>
        /// Validation yapar.
        /// </summary>
        List<string> ValidateProduct(Product product);
    }
}

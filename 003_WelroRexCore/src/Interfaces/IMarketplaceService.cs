using System;
using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Pazaryeri entegrasyonu servis interface'i
    /// </summary>
    public interface IMarketplaceService
    {
        /// <summary>
        /// Tum pazaryeri magazalarini getirir
        /// </summary>
        /// <returns>Magaza listesi</returns>
        List<MarketplaceStore> GetStores();

        /// <summary>
        /// ID'ye gore magaza getirir
        /// </summary>
        /// <param name="storeId">Magaza ID</param>
        /// <returns>Magaza veya null</returns>
        MarketplaceStore GetStore(int storeId);

        /// <summary>
        /// Magaza kaydeder (insert veya update)
        /// </summary>
        /// <param name="store">Magaza</param>
        /// <returns>Kaydedilen magaza ID</returns>
        int SaveStore(MarketplaceStore store);

        /// <summary>
        /// Magaza API baglantisini test eder
        /// </summary>
        /// <param name="storeId">Magaza ID</param>
        /// <returns>Baglanti basarili mi</returns>
        bool TestConnection(int storeId);

        #region ÜRÜN EŞLEŞTİRME

        /// <summary>
        /// Magazanin urun eslestirmelerini getirir
        /// </summary>
        /// <param name="storeId">Magaza ID</param>
        /// <returns>Urun eslestirme listesi</returns>
        List<MarketplaceProductMapping> GetProductMappings(int storeId);

        /// <summary>
        /// ID'ye gore urun eslestirmesi getirir
        /// </summary>
        /// <param name="mappingId">Eslestirme ID</param>
        /// <returns>Eslestirme veya null</returns>
        MarketplaceProductMapping GetProductMapping(int mappingId);

        /// <summary>
        /// Urun eslestirmesi kaydeder
        /// </summary>
        /// <param name="mapping">Eslestirme</param>
        /// <returns>Kaydedilen eslestirme ID</returns>
        int SaveProductMapping(MarketplaceProductMapping mapping);

        /// <summary>
        /// Urun eslestirmesi siler
        /// </summary>
        /// <param name="mappingId">Eslestirme ID</param>
        void DeleteProductMapping(int mappingId);

        /// <summary>
        /// Stok kodlarina gore otomatik esleme yapar
        /// </summary>
        /// <param name="storeId">Magaza ID</param>
        /// <returns>Eslestirilen urun sayisi</returns>
        int AutoMatchProducts(int storeId);

        #endregion

        #region SİPARİŞ YÖNETİMİ

        /// <summary>
        /// Magaza siparislerini getirir
        /// </summary>
        /// <param name="storeId">Magaza ID</param>
        /// <param name="startDate">Baslangic tarihi</param>
        /// <param name="endDate">Bitis tarihi</param>
        /// <param name="status">Durum filtresi</param>
        /// <returns>Siparis listesi</returns>
        List<MarketplaceOrder> GetOrders(int storeId, DateTime? startDate, DateTime? endDate, MarketplaceOrderStatus? status);

        /// <summary>
        /// ID'ye gore siparis getirir
        /// </summary>
        /// <param name="orderId">Pazaryeri siparis ID</param>
        /// <returns>Siparis veya null</returns>
        MarketplaceOrder GetOrder(int orderId);

        /// <summary>
        /// Siparis kalemlerini getirir
        /// </summary>
        /// <param name="orderId">Pazaryeri siparis ID</param>
        /// <returns>Siparis kalemi listesi</returns>
        List<MarketplaceOrderLine> GetOrderLines(int orderId);

        /// <summary>
        /// Pazaryerinden siparisleri ceker
        /// </summary>
        /// <param name="storeId">Magaza ID</param>
        /// <returns>Senkronizasyon log</returns>
        MarketplaceSyncLog ImportOrders(int storeId);

        /// <summary>
        /// Pazaryeri siparisini ERP siparisine donusturur
        /// </summary>
        /// <param name="marketplaceOrderId">Pazaryeri siparis ID</param>
        /// <returns>Olusturulan ERP siparis ID</returns>
        int ConvertToOrder(int marketplaceOrderId);

        /// <summary>
        /// Pazaryeri siparisini faturaya donusturur
        /// </summary>
        /// <param name="marketplaceOrderId">Pazaryeri siparis ID</param>
        /// <returns>Olusturulan fatura ID</returns>
        int ConvertToInvoice(int marketplaceOrderId);

        #endregion

        #region STOK VE FIYAT SENKRONİZASYONU

        /// <summary>
        /// Stok bilgilerini pazaryerine gonderir
        /// </summary>
        /// <param name="storeId">Magaza ID</param>
        /// <returns>Senkronizasyon log</returns>
        MarketplaceSyncLog SyncStock(int storeId);

        /// <summary>
        /// Fiyat bilgilerini pazaryerine gonderir
        /// </summary>
        /// <param name="storeId">Magaza ID</param>
        /// <returns>Senkronizasyon log</returns>
        MarketplaceSyncLog SyncPrices(int storeId);

        #endregion

        #region KARGO ENTEGRASYONU

        /// <summary>
        /// Siparis kargo bilgilerini gunceller
        /// </summary>
        /// <param name="marketplaceOrderId">Pazaryeri siparis ID</param>
        /// <param name="cargoCompany">Kargo firmasi</param>
        /// <param name="trackingNumber">Takip numarasi</param>
        /// <returns>Basarili mi</returns>
        bool UpdateShipment(int marketplaceOrderId, string cargoCompany, string trackingNumber);

        #endregion

        #region SENKRONİZASYON LOGLARI

        /// <summary>
        /// Senkronizasyon loglarini getirir
        /// </summary>
        /// <param name="storeId">Magaza ID</param>
        /// <param name="take">Getirilecek kayit sayisi</param>
        /// <returns>Log listesi</returns>
        List<MarketplaceSyncLog> GetSyncLogs(int storeId, int take = 50);

        #endregion
    }
}

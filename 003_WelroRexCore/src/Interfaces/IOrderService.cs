using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Sipariş servis interface'i.
    /// frmOrder ekranı için iş mantığı.
    /// </summary>
    public interface IOrderService
    {
        /// <summary>ID'ye göre sipariş yükler.</summary>
        OrderLoadResult LoadOrder(int orderId);

        /// <summary>Sipariş kaydeder - Insert veya Update.</summary>
        OrderSaveResult SaveOrder(OrderSaveModel model);

        /// <summary>Sipariş detayını siler.</summary>
        void DeleteOrderDetail(int detailId);

        /// <summary>Tekliften sipariş oluştur.</summary>
        OrderSaveResult ConvertFromQuote(int quoteId, string createdBy, int? companyId);

        /// <summary>Validation yapar.</summary>
        List<string> ValidateOrder(OrderSaveModel model);
    }
}

using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// İrsaliye servis interface'i.
    /// frmWaybill ekranı için iş mantığı.
    /// </summary>
    public interface IWaybillService
    {
        /// <summary>ID'ye göre irsaliye yükler.</summary>
        WaybillLoadResult LoadWaybill(int waybillId);

        /// <summary>İrsaliye kaydeder - Insert veya Update.</summary>
        WaybillSaveResult SaveWaybill(WaybillSaveModel model);

        /// <summary>İrsaliye detayını siler.</summary>
        void DeleteWaybillDetail(int detailId);

        /// <summary>Siparişten irsaliye oluştur.</summary>
        WaybillSaveResult ConvertFromOrder(int orderId, string createdBy, int? companyId);

        /// <summary>Validation yapar.</summary>
        List<string> ValidateWaybill(WaybillSaveModel model);
    }
}

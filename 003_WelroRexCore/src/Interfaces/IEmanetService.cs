using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Emanet Mal servis interface'i.
    /// frmConsignmentReceipt, frmConsignmentDelivery ve frmManuelInvoice emanet entegrasyonu
    /// için koordinasyon mantığı.
    /// </summary>
    public interface IEmanetService
    {
        /// <summary>ID'ye göre emanet giriş föyü yükler.</summary>
        ConsignmentReceiptLoadResult LoadReceipt(int receiptId);

        /// <summary>ID'ye göre emanet çıkış föyü yükler.</summary>
        ConsignmentDeliveryLoadResult LoadDelivery(int deliveryId);

        /// <summary>Emanet giriş föyünü kaydet.</summary>
        ConsignmentSaveResult SaveReceipt(ConsignmentReceiptSaveModel model);

        /// <summary>Emanet çıkış föyünü kaydet.</summary>
        ConsignmentSaveResult SaveDelivery(ConsignmentDeliverySaveModel model);

        /// <summary>Emanet giriş föyünü iptal et + ilişkili irsaliye/faturayı sil + stok hareketlerini geri al.</summary>
        ConsignmentSaveResult CancelReceipt(int receiptId, string updatedBy);

        /// <summary>Emanet giriş föyünü tamamen sil (iptal değil kalıcı silme).</summary>
        ConsignmentSaveResult DeleteReceipt(int receiptId);

        /// <summary>Emanet çıkış föyünü sil.</summary>
        ConsignmentSaveResult DeleteDelivery(int deliveryId, string updatedBy);

        /// <summary>Belirli bir emanet giriş satırının toplam teslim edilen miktarı.</summary>
        decimal GetDeliveredQty(int receiptLineId);

        /// <summary>Fatura emanet bağlantılı mı? (iptal/silme engellemek için)</summary>
        bool HasOpenConsignment(int invoiceId);

        /// <summary>Emanet giriş föyü validation.</summary>
        List<string> ValidateReceipt(ConsignmentReceiptSaveModel model);

        /// <summary>Emanet çıkış föyü validation.</summary>
        List<string> ValidateDelivery(ConsignmentDeliverySaveModel model);
    }
}

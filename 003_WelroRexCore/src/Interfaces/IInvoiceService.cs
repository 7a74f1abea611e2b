using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Fatura servis interface'i.
    /// frmManuelInvoice ekranı için iş mantığı.
    /// </summary>
    public interface IInvoiceService
    {
        /// <summary>ID'ye göre fatura yükler.</summary>
        InvoiceLoadResult LoadInvoice(int invoiceId);

        /// <summary>Fatura kaydeder - Insert veya Update.</summary>
        InvoiceSaveResult SaveInvoice(InvoiceSaveModel model);

        /// <summary>Fatura detayını siler.</summary>
        void DeleteInvoiceDetail(int detailId);

        /// <summary>İrsaliyeden fatura oluştur.</summary>
        InvoiceSaveResult ConvertFromWaybill(int waybillId, string createdBy, int? companyId);

        /// <summary>Validation yapar.</summary>
        List<string> ValidateInvoice(InvoiceSaveModel model);
    }
}

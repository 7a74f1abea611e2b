using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Fatura-Tahsilat/Ödeme eşleştirme (kapama) servisi.
    /// </summary>
    public interface IInvoicePaymentService
    {
        /// <summary>
        /// Bir ödeme/tahsilat hareketini bir faturaya eşleştirir.
        /// Sonrasında fatura PaidAmount ve OdemeDurumu otomatik güncellenir.
        /// </summary>
        InvoicePaymentResult AllocatePayment(InvoicePaymentModel model);

        /// <summary>
        /// Birden fazla ödeme/tahsilat eşleştirmesini toplu olarak uygular.
        /// </summary>
        BatchAllocationResult AllocatePaymentsBatch(List<InvoicePaymentModel> models);

        /// <summary>
        /// Bir fatura-ödeme eşleştirmesini kaldırır (iptal/düzeltme).
        /// </summary>
        InvoicePaymentResult DeallocatePayment(int invoicePaymentId);

        /// <summary>Bir faturanın tüm ödeme eşleştirmelerini getirir.</summary>
        List<InvoicePayment> GetPaymentsByInvoice(int invoiceId);

        /// <summary>Bir ödeme/tahsilatın hangi faturalara dağıldığını gösterir.</summary>
        List<InvoicePayment> GetPaymentsBySource(PaymentSourceType sourceType, int sourceId);

        /// <summary>
        /// Bir faturanın brüt toplamını döndürür (GrandTotal).
        /// </summary>
        decimal GetInvoiceGrandTotal(int invoiceId);

        /// <summary>
        /// Fatura PaidAmount ve OdemeDurumu'nu yeniden hesaplayıp veritabanına yazar.
        /// </summary>
        void RecalculatePaymentStatus(int invoiceId);

        /// <summary>
        /// Bir firmaya ait açık (FIFO) faturaları getirir.
        /// Ödeme durumu Ödenmedi veya KısmıÖdendi olanlar.
        /// </summary>
        List<OpenInvoiceDto> GetOpenInvoicesByFirm(int firmId, int companyId, bool isSales);

        /// <summary>
        /// Bir firmaya ait açık faturaları getirir.
        /// Mevcut bir ödeme/tahsilatı düzenlerken o ödemenin dağıtımını Kalan
        /// hesabından çıkarır.
        /// </summary>
        List<OpenInvoiceDto> GetOpenInvoicesByFirmExcludingSource(int firmId, int companyId, bool isSales, PaymentSourceType excludeSourceType, int excludeSourceId);

        /// <summary>
        /// Verilen tutarı açık faturalara FIFO sırasıyla dağıtır.
        /// Sadece önizleme — veritabanında HİÇBİR ŞEY oluşturmaz.
        /// AllocateAmount = önerilen otomatik dağıtım. Kullanıcı düzenleyebilir.
        /// </summary>
        List<OpenInvoiceDto> DistributeFIFO(List<OpenInvoiceDto> openInvoices, decimal amount);
    }
}
